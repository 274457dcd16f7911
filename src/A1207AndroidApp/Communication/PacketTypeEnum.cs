/*
 * Three packet types, numbered 0 to 2.
 */
namespace A1207AndroidApp.Communication
{
    public enum PacketTypeEnum
    {
        NoVectorRealMode = 0,
        NoVectorAuto = 1,
        FullVectorRealMode = 2,
    }
}
