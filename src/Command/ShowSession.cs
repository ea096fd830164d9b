/*
 * Asks the device to show a session box with a text and session details. Execute packs Direction,
 * Delay, Lock, LockDelay, the two-byte Session, Year and Cabinet values with Month and Day, then a
 * length byte and the encoded text, into one ShowSessionBox command. It sends this over a serial
 * port opened for this call and checks the single 12-byte acknowledge. The constructor only stores
 * values, so nothing is range-checked before it is sent.
 */
using PRL0HA216V2.Packet;
using PRL0HA216V2.PCode;
using PRL0HA216V2.RS232;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace PRL0HA216V2.Command
{
    internal class ShowSession : ICommand
    {
        public byte Direction { get; set; }
        public byte Delay { get; set; }
        public byte Lock { get; set; }
        public byte LockDelay { get; set; }
        /// <summary>
        /// Session, Year and Cabinet take two bytes each and are sent high byte first.
        /// </summary>
        public ushort Session { get; set; }
        public ushort Year { get; set; }
        public byte Month { get; set; }
        public byte Day { get; set; }
        public ushort Cabinet { get; set; }
        public string Text { get; set; }
        public Fault Fault { get; set; }

        public ShowSession(byte Direction, byte Delay, byte Lock, byte LockDelay, ushort Session, ushort Year, byte Month, byte Day, ushort Cabinet, string Text) {
            this.Direction = Direction;
            this.Delay = Delay;
            this.Lock = Lock;
            this.LockDelay = LockDelay;
            this.Session = Session;
            this.Year = Year;
            this.Month = Month;
            this.Day = Day;
            this.Cabinet = Cabinet;
            this.Text = Text;
        }

        public bool Execute(uint Address, string Port, int BaudRate)
        {
            SerialPort _Port = null;
            try
            {
                _Port = new SerialPort(Port, BaudRate);
                _Port.Open();
                // Twelve fixed bytes come first: Direction, Delay, Lock, LockDelay, Session (2),
                // Year (2), Month, Day and Cabinet (2). The text length byte and the text follow
                // at offset 12.
                List<byte> Parameters = new List<byte>();
                Parameters.Add(Direction);
                Parameters.Add(Delay);
                Parameters.Add(Lock);
                Parameters.Add(LockDelay);
                // Big-endian split: a Session of 300 (0x012C) becomes 0x01 then 0x2C, because the
                // byte cast on the second Add drops the high bits.
                Parameters.Add((byte)(Session >> 8));
                Parameters.Add((byte)(Session));
                Parameters.Add((byte)(Year >> 8));
                Parameters.Add((byte)(Year));
                Parameters.Add(Month);
                Parameters.Add(Day);
                Parameters.Add((byte)(Cabinet >> 8));
                Parameters.Add((byte)(Cabinet));
                // The text is encoded with the same Direction == 0 flag that the other display
                // commands pass.
                List<byte> Code = PCode.Text.ToBytes(Text, Direction == 0);
                // Cast to byte, so a code longer than 255 bytes is announced with only the low 8
                // bits of its length; for example, 260 is sent as 4.
                Parameters.Add((byte)Code.Count);
                Parameters.AddRange(Code);
                Packet.Command Command = new Packet.Command(Defination.Header, Address, Identifier.Command, Instruction.ShowSessionBox, Parameters.ToArray());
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
                // WrongData, WrongPacket and DeviceBusy fail with faults 8, 10 and 15; any other
                // confirmation counts as acceptance.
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
                else if (Acknowledge.Confirmation == Confirmation.DeviceBusy)
                {
                    Fault = new Fault(15, "Device is displaying message.");
                    return false;
                }
                Fault = null;
                return true;
            }
            catch (Exception ex)
            {
                // All exceptions from the try, whatever their source, become fault 1.
                Fault = new Fault(1, "Port is not exist.");
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // The port is closed on every return path.
                if (_Port != null && _Port.IsOpen)
                    _Port.Close();
                _Port = null;
            }
            return false;
        }
    }
}
