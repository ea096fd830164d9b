/*
 * Instruction codes placed in a command packet to select the device operation; the command classes
 * here send GetFinger, GetVersion, SetDateTime, ShowMessageBox, ShowSelectionBox and
 * ShowSessionBox, each with its own parameter layout.
 */
namespace PRL0HA216V2.Command
{
    internal abstract class Instruction
    {
        public static byte GetCard = 0x01;
        public static byte GetFinger = 0x02;
        public static byte GetVersion = 0x03;
        public static byte GetStatus = 0x04;
        public static byte GetMaster = 0x05;
        public static byte SetDateTime= 0x06;
        public static byte SetMaster = 0x07;
        public static byte ShowMessageBox = 0x08;
        public static byte ShowSelectionBox = 0x09;
        public static byte ShowSessionBox = 0x0A;
        public static byte OpenLock = 0x0B;
    }
}
