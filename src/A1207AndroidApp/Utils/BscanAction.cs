/*
 * Two B-scan actions, each paired with four directions, numbered 0 upward.
 */
namespace A1207AndroidApp.Utils
{
    public enum BscanAction
    {
        Move,
        Resize
    }

    public enum BscanActionDirection
    {
        Left,
        Right,
        Up,
        Down
    }
}
