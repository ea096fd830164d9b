/*
 * Two-byte header that each sent command carries and that each received reply must match.
 */
namespace PRL0HA216V2.Command
{
    internal abstract class Defination
    {
        public static ushort Header = 0xEF01;
    }
}
