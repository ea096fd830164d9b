/*
 * Reads a 400-byte fingerprint template from the device over a serial port that is opened just for
 * this call. Execute sends a GetFinger command with no parameters and then expects three replies
 * in order: a 12-byte acknowledge that must not report an error, a 14-byte acknowledge that must
 * report ReadyToTransfer and gives the data length in its first two parameter bytes, and a
 * 431-byte end-of-data packet. Each reply is checked for header, address and type before the next
 * one is read, and the first failed check sets Fault and returns false. On success Template holds
 * the extracted bytes and Fault is null.
 */
using PRL0HA216V2.Packet;
using PRL0HA216V2.RS232;
using System;
using System.IO.Ports;

namespace PRL0HA216V2.Command
{
    internal class GetFinger: ICommand
    {
        /// <summary>
        /// Only a successful Execute sets this; a failed call leaves the previous value in place.
        /// </summary>
        public byte[] Template { get; private set; }

        public Fault Fault { get; set; }

        /// <summary>
        /// Address must match the address echoed in each of the three replies. The port is opened
        /// and closed inside this call, so calls share no connection state.
        /// </summary>
        public bool Execute(uint Address, string Port, int BaudRate)
        {
            SerialPort _Port = null;
            try
            {
                _Port = new SerialPort(Port, BaudRate);
                _Port.Open();
                Packet.Command Command = new Packet.Command(Defination.Header, Address, Identifier.Command, Instruction.GetFinger, null);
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
                // Only WrongData, DataNotExist and WrongPacket stop the call here; any other
                // confirmation, DeviceBusy included, lets the exchange continue.
                if (Acknowledge.Confirmation == Confirmation.WrongData)
                {
                    Fault = new Fault(8, "The data sent to the device is not correct.");
                    return false;
                }
                else if (Acknowledge.Confirmation == Confirmation.DataNotExist)
                {
                    Fault = new Fault(9, "Finger Print in the device memory.");
                    return false;
                }
                else if (Acknowledge.Confirmation == Confirmation.WrongPacket)
                {
                    Fault = new Fault(10, "The packet sent to the device is not correct.");
                    return false;
                }
                // The second acknowledge is read as 14 bytes rather than 12, and its Parameters
                // supply the length checked below.
                if (!Helper.Read(_Port, 1000, 14, out ReceiveBuffer) || ReceiveBuffer == null)
                {
                    Fault = new Fault(3, "No packet received from device.");
                    return false;
                }
                Packet.Acknowledge Acknowledge2 = null;
                if (!Packet.Acknowledge.Parse(ReceiveBuffer, out Acknowledge2) || Acknowledge2 == null)
                {
                    Fault = new Fault(4, "The packet received is not correct.");
                    return false;
                }
                if (Acknowledge2.Header != Defination.Header)
                {
                    Fault = new Fault(5, "The header of the received packet is not correct.");
                    return false;
                }
                if (Acknowledge2.Address != Address)
                {
                    Fault = new Fault(6, "The packet has recived from another device.");
                    return false;
                }
                if (Acknowledge2.Confirmation != Confirmation.ReadyToTransfer)
                {
                    Fault = new Fault(11, "The device is not ready to send data.");
                    return false;
                }
                if (!Helper.Read(_Port, 1000, 431, out ReceiveBuffer) || ReceiveBuffer == null)
                {
                    Fault = new Fault(3, "No packet received from device.");
                    return false;
                }
                Packet.Data Data = null;
                if (!Packet.Data.Parse(ReceiveBuffer, out Data) || Data == null)
                {
                    Fault = new Fault(4, "The packet received is not correct.");
                    return false;
                }
                if (Data.Header != Defination.Header)
                {
                    Fault = new Fault(5, "The header of the received packet is not correct.");
                    return false;
                }
                if (Data.Address != Address)
                {
                    Fault = new Fault(6, "The packet has recived from another device.");
                    return false;
                }
                if (Data.Identifier != Identifier.EndOfData)
                {
                    Fault = new Fault(12, "The received package is not an data package.");
                    return false;
                }
                // The announced length is big-endian: Parameters 0x01 and 0xA4 give 1 × 256 + 164
                // = 420. A 431-byte buffer that Parse accepts holds exactly 420 values (431 minus
                // 11 framing bytes), so the indices up to 419 used below exist.
                if (Data.Values == null || (Data.Values != null && Data.Values.Length != ((Acknowledge2.Parameters[0] * 256) + Acknowledge2.Parameters[1])))
                {
                    Fault = new Fault(13, "The received package does not include data.");
                    return false;
                }
                // When these four marker bytes don't match, the values hold no template.
                if (Data.Values[0] == 2 && Data.Values[1] == 64 && Data.Values[12] == 144 && Data.Values[13] == 1)
                {
                    int iSum = 0;
                    // The template occupies bytes 20 to 419, and Values[19] must equal the low
                    // byte of their sum; for example, a sum of 51,300 (0xC864) needs 0x64.
                    for (int iIndex = 20; iIndex < 420; iIndex++)
                        iSum += Data.Values[iIndex];
                    if (Data.Values[19] != (iSum & 0xFF))
                    {
                        // A sum mismatch returns false and clears Fault instead of setting a code.
                        Fault = null;
                        return false;
                    }
                    Template = new byte[400];
                    // Copies the 400 bytes after the sum byte, so Template holds the template
                    // alone, without the marker bytes or the sum byte.
                    Array.Copy(Data.Values, 20, Template, 0, 400);
                    Fault = null;
                    return true;
                }
                Fault = new Fault(13, "The received package does not include data.");
            }
            catch (Exception ex)
            {
                // Any exception inside the try ends up here as fault 1, not just a port that
                // cannot be opened, and its message is written to the console.
                Fault = new Fault(1, "Port is not exist.");
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Runs on every exit, early returns included, so the port is released before
                // Execute returns.
                if (_Port != null && _Port.IsOpen)
                    _Port.Close();
                _Port = null;
            }
            return false;
        }
    }
}
