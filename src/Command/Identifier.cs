/*
 * Packet type bytes: commands are sent as Command, and replies are checked as Acknowledge or
 * EndOfData.
 */
namespace PRL0HA216V2.Command
{
    internal abstract class Identifier
    {
        public static byte Command = 0x01;
        public static byte Acknowledge = 0x02;
        public static byte Data = 0x03;
        public static byte EndOfData = 0x04;
    }
}
