/*
 * Asks the device at a given address to open one lock. The lock number and delay set in the
 * constructor are sent as a two-byte parameter list in a single command packet. Unlike the read
 * commands, only one 12-byte acknowledge is awaited, with no data phase. Each failed check sets a
 * numbered Fault and returns false, and the port is closed in the finally block.
 */
using PRL0HA216V2.RS232;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace PRL0HA216V2.Command
{
    class OpenLock : ICommand
    {
        /// <summary>
        /// Sent unchanged as the first parameter byte; the public setter lets it be changed between
        /// calls.
        /// </summary>
        public byte Number { get; set; }
        public byte Delay { get; set; }
        public Fault Fault { get; set; }
        /// <summary>
        /// Stores both bytes for later use; nothing is sent until Execute runs.
        /// </summary>
        public OpenLock(byte Number, byte Delay)
        {
            this.Number = Number;
            this.Delay = Delay;
        }
        public bool Execute(uint Address, string Port, int BaudRate)
        {
            System.IO.Ports.SerialPort port = null;
            try
            {
                port = new System.IO.Ports.SerialPort(Port, BaudRate);
                port.Open();
                // The order matters: Number goes first and Delay second, so new OpenLock(2, 0)
                // sends the parameters {2, 0}.
                List<Byte> parameters = new List<byte>();
                parameters.Add(Number);
                parameters.Add(Delay);
                Packet.Command commandPacket = new Packet.Command(Defination.Header, Address, Identifier.Command, Instruction.OpenLock, parameters.ToArray());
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
                if (Packet.Acknowledge.Parse(acknowledgeBytes, out acknowledge) == false || acknowledge == null)
                {
                    this.Fault = new Fault(4, "The packet received is not correct.");
                    return false;
                }
                // Header, address and identifier must match before the confirmation is looked at.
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
                // Only WrongData and WrongPacket count as a rejection; any other confirmation is
                // taken as success.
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

                // Success is declared after the single acknowledge, without waiting for the lock
                // to report its state.
                this.Fault = null;
                return true;
            }
            catch (Exception exp)
            {
                // Any exception during the exchange is reported as code 1, and its message is
                // printed to the console.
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
