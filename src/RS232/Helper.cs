/*
 * Wraps SerialPort calls so that each returns true or false instead of throwing, printing any
 * exception message to the console. A caller opens a port with CreateAndOpen or ReOpen, can
 * discard pending data with Clear, sends with Write, and collects replies with one of the Read
 * overloads. Close releases the port.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace PRL0HA216V2.RS232
{
    public abstract class Helper
    {
        public static Boolean Write( SerialPort SerialPort, Int32 TimeOut, Byte[] Buffer )
        {
            try
            {
                // RTS and DTR are raised before every write.
                SerialPort.RtsEnable = true;
                SerialPort.DtrEnable = true;

                SerialPort.WriteTimeout = TimeOut;

                SerialPort.Write( Buffer, 0, Buffer.Length );

                // Spins without sleeping until the driver's output buffer is empty, so true means
                // the bytes have left that buffer, not merely been queued.
                while ( SerialPort.BytesToWrite > 0 )
                {

                }
                return true;
            }
            catch ( Exception E )
            {
                Console.WriteLine( E.Message );
            }

            return false;
        }

        /// <summary>
        /// Polls for up to TimeOut milliseconds, appending one byte at a time until Length bytes
        /// have arrived. If fewer arrive, it returns false with Buffer set to null. Any bytes
        /// beyond Length stay in the port for the next read.
        /// </summary>
        public static Boolean Read( SerialPort SerialPort, Int32 TimeOut, Int32 Length, out Byte[] Buffer )
        {
            try
            {
                Stopwatch Stopwatch = new Stopwatch();

                Stopwatch.Start();

                // Each ReadByte is called only when data is waiting, and this limits it to 10 ms.
                SerialPort.ReadTimeout = 10;
                Buffer = null;


                while ( Stopwatch.Elapsed.TotalMilliseconds < TimeOut )
                {
                    while ( SerialPort.BytesToRead > 0 )
                    {
                        Buffer = ( Buffer == null ) ? new byte[ 0 ] : Buffer;
                        Array.Resize( ref Buffer, Buffer.Length + 1 );
                        Buffer[ Buffer.Length - 1 ] = ( Byte ) SerialPort.ReadByte();
                        Length--;

                        if ( Length == 0 )
                        {
                            break;
                        }
                    }

                    if ( Length == 0 )
                    {
                        break;
                    }

                    // Sleeps 1 ms between polls so that waiting does not spin the CPU.
                    Thread.Sleep( 1 );
                }

                Stopwatch.Stop();

                if ( Length > 0 )
                {
                    Buffer = null;
                    return false;
                }

                return true;
            }
            catch ( Exception E )
            {
                Console.WriteLine( E.Message );
            }


            Buffer = null;
            return false;
        }

        /// <summary>
        /// Always waits the full TimeOut and returns whatever arrived. It returns true even when
        /// nothing came, in which case Buffer is null.
        /// </summary>
        public static Boolean Read( SerialPort SerialPort, Int32 TimeOut, out Byte[] Buffer )
        {
            try
            {
                Stopwatch Stopwatch = new Stopwatch();

                Stopwatch.Start();

                SerialPort.ReadTimeout = 10;
                Buffer = null;

                while ( Stopwatch.Elapsed.TotalMilliseconds < TimeOut )
                {
                    while ( SerialPort.BytesToRead > 0 )
                    {
                        Buffer = ( Buffer == null ) ? new byte[ 0 ] : Buffer;
                        Array.Resize( ref Buffer, Buffer.Length + 1 );
                        Buffer[ Buffer.Length - 1 ] = ( Byte ) SerialPort.ReadByte();
                    }

                    Thread.Sleep( 1 );
                }

                Stopwatch.Stop();

                return true;
            }
            catch ( Exception E )
            {
                Console.WriteLine( E.Message );
            }

            Buffer = null;
            return false;
        }
        /// <summary>
        /// Discards unread input and unsent output so that a following Read sees only new data.
        /// </summary>
        public static Boolean Clear( SerialPort SerialPort )
        {
            try
            {
                SerialPort.DiscardInBuffer();
                SerialPort.DiscardOutBuffer();
                return true;
            }
            catch ( Exception E )
            {
                Console.WriteLine( E.Message );
            }

            return false;
        }

        public static Boolean CreateAndOpen( String Port, Int32 BaudRate, out SerialPort SerialPort )
        {
            try
            {
                SerialPort = new SerialPort( Port, BaudRate );
                SerialPort.Open();

                return true;
            }
            catch ( Exception E )
            {
                Console.WriteLine( E.Message );
            }

            SerialPort = null;
            return false;
        }

        /// <summary>
        /// Creates and opens the port when the reference is null, reopens it when it is closed, and
        /// leaves an open port as it is. On any failure the caller's reference is set to null.
        /// </summary>
        public static Boolean ReOpen( String Port, Int32 BaudRate, ref SerialPort SerialPort )
        {
            try
            {
                if ( SerialPort == null )
                {
                    SerialPort = new SerialPort( Port, BaudRate );
                    SerialPort.Open();
                }
                else if ( !SerialPort.IsOpen )
                {
                    SerialPort.Close();
                    SerialPort.Open();
                }

                return true;
            }
            catch ( Exception E )
            {
                Console.WriteLine( E.Message );
            }

            SerialPort = null;
            return false;
        }

        /// <summary>
        /// Closes and then disposes the port. A null port throws inside the try, so the method
        /// returns false.
        /// </summary>
        public static Boolean Close( SerialPort SerialPort )
        {
            try
            {
                SerialPort.Close();
                SerialPort.Dispose();

                SerialPort = null;
                
                return true;
            }
            catch ( Exception E )
            {
                Console.WriteLine( E.Message );
            }

            return false;
        }
    }
}
