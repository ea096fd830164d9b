/*
 * Byte values the device returns in an acknowledge's Confirmation field, which the command classes
 * compare to choose a fault code.
 */
namespace PRL0HA216V2.Command
{
    internal abstract class Confirmation
    {
        public static byte CommadExecutionComplete = 0x00;
        public static byte WrongPacket = 0x01;
        public static byte WrongData = 0x02;
        public static byte ReadyToTransfer = 0x03;
        public static byte DataNotExist = 0x04;
        public static byte DeviceBusy = 0x05;
    }
}
