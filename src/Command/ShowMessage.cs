/*
 * Asks the device to show a message box with two button labels. The constructor stores the layout
 * and the texts. Execute encodes the three strings with PCode.Text.ToBytes, packs them with Type,
 * Icon, Direction and Delay into one ShowMessageBox command, and sends it over a serial port
 * opened for this call. It then checks the single 12-byte acknowledge, where a DeviceBusy
 * confirmation becomes its own fault, 15, separate from the packet and data errors.
 */
using PRL0HA216V2.Packet;
using PRL0HA216V2.RS232;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace PRL0HA216V2.Command
{
    internal class ShowMessage : ICommand
    {
        public byte Icon { get; set; }
        public byte Type { get; set; }
        /// <summary>
        /// Besides being sent as a parameter, this value decides the flag passed to every ToBytes
        /// call in Execute.
        /// </summary>
        public byte Direction { get; set; }
        public byte Delay { get; set; }
        public string Text { get; set; }
        public string Button1Text { get; set; }
        public string Button2Text { get; set; }

        public Fault Fault { get; set; }

        public ShowMessage(byte Type, byte Icon, byte Direction, byte Delay, string Text, string Button1Text, string Button2Text) {
            this.Type = Type;
            this.Icon = Icon;
            this.Direction = Direction;
            this.Delay = Delay;
            this.Text = Text;
            this.Button1Text = Button1Text;
            this.Button2Text = Button2Text;
        }

        public bool Execute(uint Address, string Port, int BaudRate)
        {
            SerialPort _Port = null;
            try
            {
                _Port = new SerialPort(Port, BaudRate);
                _Port.Open();
                // All three strings are encoded before any packet is sent, and the second ToBytes
                // argument is true only when Direction is zero.
                List<byte> Button1 = PCode.Text.ToBytes(Button1Text, Direction == 0);
                List<byte> Button2 = PCode.Text.ToBytes(Button2Text, Direction == 0);
                List<byte> Message = PCode.Text.ToBytes(Text, Direction == 0);
                // Each button field is padded with zeros to 10 bytes, so the message length byte
                // lands at a fixed offset. A 3-byte button code gets 7 zeros, while a code of 10
                // or more bytes is left as it is and moves every later field.
                for (byte iIndex = (byte)Button1.Count; iIndex < 10; iIndex++)
                    Button1.Add(0x00);
                for (byte iIndex = (byte)Button2.Count; iIndex < 10; iIndex++)
                    Button2.Add(0x00);
                // Parameter layout: Type, Icon, Direction, Delay, 10 bytes of Button1, 10 bytes of
                // Button2, one count byte, then the message. With short buttons and a 5-byte
                // message that is 4 + 10 + 10 + 1 + 5 = 30 bytes.
                List<byte> Parameters = new List<byte>();
                Parameters.Add(Type);
                Parameters.Add(Icon);
                Parameters.Add(Direction);
                Parameters.Add(Delay);
                Parameters.AddRange(Button1);
                Parameters.AddRange(Button2);
                // The cast keeps only the low 8 bits, so a 300-byte message would be announced as
                // 44.
                Parameters.Add((byte)Message.Count);
                Parameters.AddRange(Message);
                Packet.Command Command = new Packet.Command(Defination.Header, Address, Identifier.Command, Instruction.ShowMessageBox, Parameters.ToArray());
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
                // Only WrongData, WrongPacket and DeviceBusy fail the call; any other confirmation
                // counts as success.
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
                // Every exception from the try, including any thrown while encoding the texts, is
                // reported as fault 1.
                Fault = new Fault(1, "Port is not exist.");
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // The port is closed on every exit path, early returns included.
                if (_Port != null && _Port.IsOpen)
                    _Port.Close();
                _Port = null;
            }
            return false;
        }
    }
}
