/*
 * Reads a card number from the device at a given address over a serial port. Execute sends a
 * GetCard command and then expects three replies in order. The first is a 12-byte acknowledge of
 * the command. The second is a 14-byte acknowledge that must report ReadyToTransfer and whose
 * first two parameters give the data length. The last is a 23-byte data packet whose values must
 * be exactly that long, and its first ten values become Number. Each failed check stores a
 * numbered Fault and returns false, and the finally block closes the port on every path.
 */
using PRL0HA216V2.Packet;
using PRL0HA216V2.RS232;
using System;
using System.Linq;

namespace PRL0HA216V2.Command
{
    public class GetCard : ICommand
    {

        /// <summary>
        /// Set only after every check passes, so a failed call leaves whatever an earlier
        /// successful call stored.
        /// </summary>
        public string Number { get; private set; }
        /// <summary>
        /// Null after a successful Execute; otherwise it holds the code and message of the check
        /// that failed, with code 1 for any exception.
        /// </summary>
        public Fault Fault { get; set; }
        public bool Execute(uint Address, string Port, int BaudRate)
        {
            // Declared outside the try so the finally block can reach a port opened before an
            // exception or an early return.
            System.IO.Ports.SerialPort port = null;
            try
            {
                port = new System.IO.Ports.SerialPort(Port, BaudRate);
                port.Open();
                // GetCard carries no parameters, so null is passed for them.
                Packet.Command commandPacket = new Packet.Command(Defination.Header, Address, Identifier.Command, Instruction.GetCard, null);
                byte[] commandPacketByte;
                commandPacket.ToArray(out commandPacketByte);
                // A return inside the try still runs the finally block, so the port is closed on
                // this and every other early exit.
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
                // Header, address and identifier are checked after parsing, so a well-formed reply
                // from another address or of another kind is rejected before its confirmation is
                // read.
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
                // Only these three confirmations abort here; any other value lets the exchange go
                // on to the second acknowledge.
                if (acknowledge.Confirmation == Confirmation.WrongData)
                {
                    this.Fault = new Fault(8, "The data sent to the device is not correct.");
                    return false;
                }
                // Code 9 appears only in this command and covers the device reporting no stored
                // card.
                if (acknowledge.Confirmation == Confirmation.DataNotExist)
                {
                    this.Fault = new Fault(9, "No cards in the device memory.");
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
                // Kept in its own variable because its Parameters are needed again after the data
                // packet arrives, to check the data length.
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
                // Unlike the first acknowledge, this one must confirm ReadyToTransfer exactly; any
                // other confirmation stops with code 11.
                if (acknowledgeParsed.Confirmation != Confirmation.ReadyToTransfer)
                {
                    this.Fault = new Fault(11, "The device is not ready to send data.");
                    return false;
                }
                //read data packet
                byte[] dataPacketByte;
                if (Helper.Read(port, 1000, 23, out dataPacketByte) == false || dataPacketByte == null)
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
                // The expected length is a big-endian 16-bit value from the second acknowledge.
                // For example, parameters 0x00 and 0x0A give 0 * 256 + 10 = 10 values, and a
                // packet with any other count or with no values gives code 13.
                if (dataPacket.Values == null || (dataPacket.Values != null && dataPacket.Values.Length != ((acknowledgeParsed.Parameters[0] * 256) + acknowledgeParsed.Parameters[1])))
                {
                    this.Fault = new Fault(13, "The received package does not include data.");
                    return false;
                }
                //---------------------------------
                Number = "";
                // Each of the first ten values is cast to a char and appended, so values 0x31,
                // 0x32, 0x33 begin the string "123".
                for (byte i = 0; i < 10; i++)
                    Number = Number + (((char)dataPacket.Values[i]).ToString());
                //---------------------------------
                this.Fault = null;
                return true;
            }
            catch (Exception exp)
            {
                // Any exception from opening the port, writing, reading or parsing lands here with
                // code 1, and its message is printed to the console. Execution then falls through
                // to return false.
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
