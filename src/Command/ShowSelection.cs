/*
 * Asks the device to show a selection list built from Items. Execute writes the item count,
 * Direction and Delay, then each item's encoded text padded to 10 bytes, and sends them as one
 * ShowSelectionBox command over a serial port opened for this call. It checks the one 12-byte
 * acknowledge that follows. WrongData, WrongPacket and DeviceBusy are reported as faults 8, 10 and
 * 15, and any other confirmation is success.
 */
using PRL0HA216V2.Packet;
using PRL0HA216V2.PCode;
using PRL0HA216V2.RS232;
using System;
using System.Collections.Generic;
using System.IO.Ports;
namespace PRL0HA216V2.Command
{
    internal class ShowSelection : ICommand
    {
        public byte Direction { get; set; }
        public byte Delay { get; set; }
        /// <summary>
        /// Must not be null: Execute reads Items.Count inside its try, so a null list ends as fault
        /// 1.
        /// </summary>
        public List<string> Items { get; set; }

        public Fault Fault { get; set; }

        public ShowSelection(byte Direction, byte Delay, List<string> Items)
        {
            this.Direction = Direction;
            this.Delay = Delay;
            this.Items = Items;
        }

        public bool Execute(uint Address, string Port, int BaudRate)
        {
            SerialPort _Port = null;
            try
            {
                _Port = new SerialPort(Port, BaudRate);
                _Port.Open();
                List<byte> Parameters = new List<byte>();
                // The count is a single byte. Three items give a count of 3 and, if each encodes
                // to at most 10 bytes, 3 + 3 × 10 = 33 parameter bytes.
                Parameters.Add((byte)Items.Count);
                Parameters.Add(Direction);
                Parameters.Add(Delay);
                // The loop bound is also cast to byte, so the number of items sent is Items.Count
                // modulo 256, the same value as the count byte.
                for (byte iIndex = 0; iIndex < (byte)Items.Count; iIndex++)
                {
                    List<byte> Code = PCode.Text.ToBytes(Items[iIndex], Direction == 0);
                    // Each item is padded to 10 bytes so items sit at fixed 10-byte steps; an item
                    // that encodes longer is sent in full and moves the items after it.
                    for (byte jIndex = (byte)Code.Count; jIndex < 10; jIndex++)
                        Code.Add(0x00);
                    Parameters.AddRange(Code);
                }
                Packet.Command Command = new Packet.Command(Defination.Header, Address, Identifier.Command, Instruction.ShowSelectionBox, Parameters.ToArray());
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
                if (Acknowledge.Confirmation == Confirmation.WrongData)
                {
                    Fault = new Fault(8, "The data sent to the device is not correct.");
                    return false;
                }
                // This if and the one above test the same byte, so at most one of the three faults
                // can apply.
                if (Acknowledge.Confirmation == Confirmation.WrongPacket)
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
                // Any exception in the try becomes fault 1, and its message is printed to the
                // console.
                Fault = new Fault(1, "Port is not exist.");
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Runs after every return in the try, so the port is closed even when a check
                // fails.
                if (_Port != null && _Port.IsOpen)
                    _Port.Close();
                _Port = null;
            }
            return false;
        }
    }
}
