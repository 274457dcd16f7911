/*
 * Communication states; None is -1, Connecting 1 and Connected 2.
 */
namespace A1207AndroidApp.Utils
{
    public enum CommunicationState
    {
        None = -1,
        Connecting = 1,
        Connected = 2
    }
}
