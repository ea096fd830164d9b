/*
 * Queries the device's version byte over a serial port that is opened only for this call. Execute
 * sends a GetVersion command with no parameters and then reads three replies in order: a 12-byte
 * acknowledge, a 14-byte acknowledge that must report ReadyToTransfer and carries the data length,
 * and a 12-byte end-of-data packet. Each reply must carry the expected header, the caller's
 * address and the expected packet type, and the first mismatch sets Fault and returns false. On
 * success Version holds the first data byte and Fault is null.
 */
using PRL0HA216V2.Packet;
using PRL0HA216V2.RS232;
using System;
using System.IO.Ports;

namespace PRL0HA216V2.Command
{
    internal class GetVersion : ICommand
    {
        /// <summary>
        /// Only a successful Execute sets this; a failed call keeps the earlier value.
        /// </summary>
        public byte Version { get; private set; }

        public Fault Fault { get; set; }

        public bool Execute(uint Address, string Port, int BaudRate)
        {
            SerialPort _Port = null;
            try
            {
                _Port = new SerialPort(Port, BaudRate);
                _Port.Open();
                Packet.Command Command = new Packet.Command(Defination.Header, Address, Identifier.Command, Instruction.GetVersion, null);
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
                // Only WrongData and WrongPacket end the call here; other confirmations, such as
                // DeviceBusy or DataNotExist, are passed over.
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
                // The acknowledge that announces the transfer is read as 14 bytes, and its first
                // two Parameters give the data length.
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
                if (Acknowledge2.Identifier != Identifier.Acknowledge)
                {
                    Fault = new Fault(7, "The received package is not an acknowledge package.");
                    return false;
                }
                if (Acknowledge2.Confirmation != Confirmation.ReadyToTransfer)
                {
                    Fault = new Fault(11, "The device is not ready to send data.");
                    return false;
                }
                // With 11 framing bytes around the values, a 12-byte end-of-data packet that Parse
                // accepts holds exactly one value byte.
                if (!Helper.Read(_Port, 1000, 12, out ReceiveBuffer) || ReceiveBuffer == null)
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
                // The length announced in Parameters, high byte first, must equal the value count,
                // so the device must announce 0 × 256 + 1 = 1 for the 12-byte packet above to
                // pass.
                if (Data.Values == null || (Data.Values != null && Data.Values.Length != ((Acknowledge2.Parameters[0] * 256) + Acknowledge2.Parameters[1])))
                {
                    Fault = new Fault(13, "The received package does not include data.");
                    return false;
                }
                // Only the first value byte is kept as the version.
                Version = Data.Values[0];
                Fault = null;
                return true;
            }
            catch (Exception ex)
            {
                Fault = new Fault(1, "Port is not exist.");
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // The finally block closes the port after every outcome, so each call starts with
                // a newly opened port.
                if (_Port != null && _Port.IsOpen)
                    _Port.Close();
                _Port = null;
            }
            return false;
        }
    }
}
