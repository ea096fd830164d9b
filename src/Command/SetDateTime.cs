/*
 * Sends a date and time to the device as six bytes and then waits for one acknowledge. The
 * constructor stores the values. Execute opens the serial port and sends a SetDateTime command
 * whose parameters are Year, Month, Day, Hour, Minute and Second in that order. It then reads a
 * 12-byte acknowledge, checks its header, address, type and confirmation, and closes the port; no
 * further packets are read.
 */
using PRL0HA216V2.Packet;
using PRL0HA216V2.RS232;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace PRL0HA216V2.Command
{
    internal class SetDateTime : ICommand
    {
        /// <summary>
        /// Each part is one byte, so Year must also fit in 0 to 255. The values are sent exactly as
        /// stored, with no range checks.
        /// </summary>
        public byte Year { get; set; }
        public byte Month { get; set; }
        public byte Day { get; set; }
        public byte Hour { get; set; }
        public byte Minute { get; set; }
        public byte Second { get; set; }

        public Fault Fault { get; set; }

        public SetDateTime(byte Year, byte Month, byte Day, byte Hour, byte Minute, byte Second)
        {
            this.Year = Year;
            this.Month = Month;
            this.Day = Day;
            this.Hour = Hour;
            this.Minute = Minute;
            this.Second = Second;
        }

        public bool Execute(uint Address, string Port, int BaudRate)
        {
            SerialPort _Port = null;
            try
            {
                _Port = new SerialPort(Port, BaudRate);
                _Port.Open();
                // The order of these six Add calls sets the byte order the device receives.
                List<byte> Parameters = new List<byte>();
                Parameters.Add(Year);
                Parameters.Add(Month);
                Parameters.Add(Day);
                Parameters.Add(Hour);
                Parameters.Add(Minute);
                Parameters.Add(Second);
                Packet.Command Command = new Packet.Command(Defination.Header, Address, Identifier.Command, Instruction.SetDateTime, Parameters.ToArray());
                byte[] Buffer = null;
                Command.ToArray(out Buffer);
                if (!Helper.Write(_Port, 2000, Buffer))
                {
                    Fault = new Fault(2, "Packet failed to send.");
                    return false;
                }
                byte[] ReceiveBuffer = null;
                if (!Helper.Read(_Port, 2000, 12, out ReceiveBuffer) || ReceiveBuffer == null)
                {
                    Fault = new Fault(3, "No packet received from device.");
                    return false;
                }
                Packet.Acknowledge Acknowledge = null;
                if (!Packet.Acknowledge.Parse(ReceiveBuffer, out Acknowledge) || Acknowledge == null)
                {
                    Fault = new Fault(4, "The packet received is not correct.");
                    return false;
                }
                if (Acknowledge.Header != Defination.Header)
                {
                    Fault = new Fault(5, "The header of the received packet is not correct.");
                    return false;
                }
                if (Acknowledge.Address != Address)
                {
                    Fault = new Fault(6, "The packet has recived from another device.");
                    return false;
                }
                if (Acknowledge.Identifier != Identifier.Acknowledge)
                {
                    Fault = new Fault(7, "The received package is not an acknowledge package.");
                    return false;
                }
                // Only WrongData and WrongPacket count as refusals; any other confirmation value
                // returns true.
                if (Acknowledge.Confirmation == Confirmation.WrongData)
                {
                    Fault = new Fault(8, "The data sent to the device is not correct.");
                    return false;
                }
                else if (Acknowledge.Confirmation == Confirmation.WrongPacket)
                {
                    Fault = new Fault(10, "The packet sent to the device is not correct.");
                    return false;
                }
                Fault = null;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception in the try is reported as fault 1, including one thrown while
                // building or sending the packet.
                Fault = new Fault(1, "Port is not exist.");
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Because this runs in finally, the port is closed on every return path, early
                // failures included.
                if (_Port != null && _Port.IsOpen)
                    _Port.Close();
                _Port = null;
            }
            return false;
        }
    }
}
