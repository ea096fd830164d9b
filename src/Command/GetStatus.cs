/*
 * Reads one status snapshot from the device at a given address over a serial port. Execute follows
 * the same three-reply exchange as the card read: a 12-byte acknowledge, then a 14-byte
 * acknowledge that must say ReadyToTransfer and carries the data length, then a 30-byte data
 * packet. Only after every check passes are the first nineteen data values copied into the
 * properties. Any failure sets a numbered Fault and returns false without touching the properties,
 * and the port is closed in the finally block.
 */
using PRL0HA216V2.RS232;
using System;
using System.Linq;

namespace PRL0HA216V2.Command
{
    /// <summary>
    /// Declared without an access modifier, so it is internal and visible only inside this
    /// assembly.
    /// </summary>
    class GetStatus : ICommand
    {
        /// <summary>
        /// Every status property has a private setter and is written only on success. After a
        /// failed Execute, each one still holds the value from the last successful call, or its
        /// default if none succeeded.
        /// </summary>
        public bool ScreenBusy { get; private set; }
        public bool FingerPrintReceived { get; private set; }
        public bool CardReceived { get; private set; }
        public byte SelectionBoxResult { get; private set; }
        public byte MessageBoxResult { get; private set; }
        public bool Lock1IsOpen { get; private set; }
        public bool Lock2IsOpen { get; private set; }
        public bool Lock3IsOpen { get; private set; }
        public bool Lock4IsOpen { get; private set; }
        public bool Sensor1Detected { get; private set; }
        public bool Sensor2Detected { get; private set; }
        public bool Sensor3Detected { get; private set; }
        public bool Sensor4Detected { get; private set; }
        public byte Year { get; private set; }
        public byte Month { get; private set; }
        public byte Day { get; private set; }
        public byte Hour { get; private set; }
        public byte Minute { get; private set; }
        public byte Second { get; private set; }
        /// <summary>
        /// Null after success; otherwise it holds the code and message of the check that failed,
        /// with code 1 for any exception.
        /// </summary>
        public Fault Fault { get; set; }
        public bool Execute(uint Address, string Port, int BaudRate)
        {
            System.IO.Ports.SerialPort port = null;
            try
            {
                port = new System.IO.Ports.SerialPort(Port, BaudRate);
                port.Open();
                // GetStatus sends no parameters, so null is passed.
                Packet.Command commandPacket = new Packet.Command(Defination.Header, Address, Identifier.Command, Instruction.GetStatus, null);
                byte[] commandPacketByte;
                commandPacket.ToArray(out commandPacketByte);
                if (Helper.Write(port, 2000, commandPacketByte) == false)
                {
                    this.Fault = new Fault(2, "Packet failed to send.");
                    return false;
                }

                byte[] acknowledgeBytes;
                //read acknowledge packet
                if (Helper.Read(port, 2000, 12, out acknowledgeBytes) == false || acknowledgeBytes == null)
                {
                    this.Fault = new Fault(3, "No packet received from device.");
                    return false;
                }
                Packet.Acknowledge acknowledge;
                // Parsing failure and a null result are treated alike, both giving code 4.
                if (Packet.Acknowledge.Parse(acknowledgeBytes, out acknowledge) == false || acknowledge == null)
                {
                    this.Fault = new Fault(4, "The packet received is not correct.");
                    return false;
                }
                if (acknowledge.Header != Defination.Header)
                {
                    this.Fault = new Fault(5, "The header of the received packet is not correct.");
                    return false;
                }
                if (acknowledge.Address != Address)
                {
                    this.Fault = new Fault(6, "The packet has recived from another device.");
                    return false;
                }
                if (acknowledge.Identifier != Identifier.Acknowledge)
                {
                    this.Fault = new Fault(7, "The received package is not an acknowledge package.");
                    return false;
                }
                // This first acknowledge is rejected only for WrongData or WrongPacket. Unlike the
                // card read, there is no DataNotExist case here, so that confirmation would let
                // the exchange continue.
                if (acknowledge.Confirmation == Confirmation.WrongData)
                {
                    this.Fault = new Fault(8, "The data sent to the device is not correct.");
                    return false;
                }

                if (acknowledge.Confirmation == Confirmation.WrongPacket)
                {
                    this.Fault = new Fault(10, "The packet sent to the device is not correct.");
                    return false;
                }
                //read acknowledge packet
                if (Helper.Read(port, 1000, 14, out acknowledgeBytes) == false || acknowledgeBytes == null)
                {
                    this.Fault = new Fault(3, "No packet received from device.");
                    return false;
                }
                // Its Parameters are read again after the data packet arrives, to check how many
                // values were sent.
                Packet.Acknowledge acknowledgeParsed;
                if (Packet.Acknowledge.Parse(acknowledgeBytes, out acknowledgeParsed) == false || acknowledgeParsed == null)
                {
                    this.Fault = new Fault(4, "The packet received is not correct.");
                    return false;
                }
                if (acknowledgeParsed.Header != Defination.Header)
                {
                    this.Fault = new Fault(5, "The header of the received packet is not correct.");
                    return false;
                }
                if (acknowledgeParsed.Address != Address)
                {
                    this.Fault = new Fault(6, "The packet has recived from another device.");
                    return false;
                }
                if (acknowledgeParsed.Identifier != Identifier.Acknowledge)
                {
                    this.Fault = new Fault(7, "The received package is not an acknowledge package.");
                    return false;
                }
                // The data phase starts only when the device confirms ReadyToTransfer; any other
                // confirmation gives code 11.
                if (acknowledgeParsed.Confirmation != Confirmation.ReadyToTransfer)
                {
                    this.Fault = new Fault(11, "The device is not ready to send data.");
                    return false;
                }
                //read data packet
                byte[] dataPacketByte;
                // The data packet is read as 30 bytes, larger than the 23 used for a card, because
                // it carries nineteen status values.
                if (Helper.Read(port, 1000, 30, out dataPacketByte) == false || dataPacketByte == null)
                {
                    this.Fault = new Fault(3, "No packet received from device.");
                    return false;
                }
                Packet.Data dataPacket;
                if (Packet.Data.Parse(dataPacketByte, out dataPacket) == false || dataPacket == null)
                {
                    this.Fault = new Fault(4, "The packet received is not correct.");
                    return false;
                }
                if (dataPacket.Header != Defination.Header)
                {
                    this.Fault = new Fault(5, "The header of the received packet is not correct.");
                    return false;
                }
                if (dataPacket.Address != Address)
                {
                    this.Fault = new Fault(6, "The packet has recived from another device.");
                    return false;
                }
                if (dataPacket.Identifier != Identifier.EndOfData)
                {
                    this.Fault = new Fault(12, "The received package is not an data package.");
                    return false;
                }
                // The declared length is Parameters[0] * 256 + Parameters[1]; for example 0x00,
                // 0x13 gives 19. A value count that differs from it, or no values at all, gives
                // code 13.
                if (dataPacket.Values == null || (dataPacket.Values != null && dataPacket.Values.Length != ((acknowledgeParsed.Parameters[0] * 256) + acknowledgeParsed.Parameters[1])))
                {
                    this.Fault = new Fault(13, "The received package does not include data.");
                    return false;
                }
                //---------------------------------
                ScreenBusy = (dataPacket.Values[0] == 1 ? true : false);
                FingerPrintReceived = (dataPacket.Values[1] == 1 ? true : false);
                CardReceived = (dataPacket.Values[2] == 1 ? true : false);
                // The two box results are stored as raw bytes with no mapping to the Button enum.
                SelectionBoxResult = dataPacket.Values[3];
                MessageBoxResult = dataPacket.Values[4];
                // Values 5 to 8 are the four locks and values 9 to 12 the four sensors, each in
                // order.
                Lock1IsOpen = (dataPacket.Values[5] == 1 ? true : false);
                Lock2IsOpen = (dataPacket.Values[6] == 1 ? true : false);
                Lock3IsOpen = (dataPacket.Values[7] == 1 ? true : false);
                Lock4IsOpen = (dataPacket.Values[8] == 1 ? true : false);
                Sensor1Detected = (dataPacket.Values[9] == 1 ? true : false);
                Sensor2Detected = (dataPacket.Values[10] == 1 ? true : false);
                Sensor3Detected = (dataPacket.Values[11] == 1 ? true : false);
                Sensor4Detected = (dataPacket.Values[12] == 1 ? true : false);
                // The six clock fields are copied as raw bytes from values 13 to 18 with no range
                // check or conversion, so Year holds only what the device sends in one byte.
                Year = dataPacket.Values[13];
                Month = dataPacket.Values[14];
                Day = dataPacket.Values[15];
                Hour = dataPacket.Values[16];
                Minute = dataPacket.Values[17];
                Second = dataPacket.Values[18];
                this.Fault = null;
                return true;
            }
            catch (Exception exp)
            {
                // Every exception in the exchange is reported as code 1 and its message is written
                // to the console before the method returns false.
                this.Fault = new Fault(1, "Port is not exist.");
                Console.WriteLine(exp.Message);
            }
            finally
            {
                if (port != null)
                    if (port.IsOpen == true)
                        port.Close();
                port = null;
            }
            return false;
        }
    }
}
