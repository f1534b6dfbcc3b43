/*
 * Opens a serial port through NorreRex.IO.SerialStream, applies a baud rate (and optionally
 * parity), derives read and write timeouts from that baud rate, and starts one background thread
 * that reads in a loop and raises OnDataReceive with a fresh copy of each chunk. Open must come
 * before SendData, SetPortSettings or SetDefaultTimeOut, because those use serial_stream, which is
 * null until Open runs. Close and Dispose run the same teardown: they abort the thread, then close
 * the stream and null both fields. Event handlers run on the receive thread, not the caller's.
 */
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;

namespace MelviLio
{
    /// <summary>
    /// Wraps one NorreRex.IO.SerialStream and one background receive thread. Incoming bytes reach
    /// listeners through OnDataReceive.
    /// </summary>
    public class SerialCom : IDisposable
    {
        private const uint DEFAULT_BAUDRATE = 9600;
        private const uint TIMEOUT_COEFFICIENT = 3;
        /// <summary>
        /// Null before Open and after Close or Dispose; Closed relies on this.
        /// </summary>
        protected NorreRex.IO.SerialStream serial_stream = null;
        private Thread receive_thread = null;
        /// <summary>
        /// Backing delegate for OnDataReceive. The add and remove accessors are Synchronized, so
        /// they lock on this instance and concurrent subscriptions are not lost.
        /// </summary>
        private DataReceive OnDataReceiveImpl;
        /// <summary>
        /// SetPortSettings maps these names one by one to SerialStream.Parity; their numbers are
        /// not passed through.
        /// </summary>
        public enum PARITY { None = 0, Odd = 1, Even = 2, Mark = 3, Space = 4 };
        private bool disposed = false;
        public SerialCom()
        {
        }

        /// <summary>
        /// Dispose(bool) runs the same steps for either value of disposing, so the finalizer also
        /// aborts the thread and closes the stream.
        /// </summary>
        ~SerialCom()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // The disposed flag turns a second Dispose into a no-op. Close does not set it, but a
            // Dispose after Close finds both fields null and does nothing.
            if (!disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }
        protected virtual void Dispose(bool disposing) 
        {
            if (this.receive_thread != null)
            {
                this.receive_thread.Abort();
                this.receive_thread = null;
            }

            if (this.serial_stream != null)
            {
                this.serial_stream.Close();
                this.serial_stream = null;
            }
        }
        
        public class DataReceiveInfo : System.EventArgs
        {
            /// <summary>
            /// The receive loop hands over a new array exactly data_length long, so a handler may
            /// keep it after returning.
            /// </summary>
            public readonly byte[] data = null;
            public readonly int data_length = 0;

            public DataReceiveInfo(byte[] d, int length)
            {
                data = d;
                data_length = length;
            }
        }
        public delegate void DataReceive(object sender, DataReceiveInfo info);
        
        public event DataReceive OnDataReceive
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnDataReceiveImpl += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnDataReceiveImpl -= value;
            }
        }
        
        private void NotifyDataReceive(byte[] data, int length)
        {
            // Copying to a local means a remove on another thread between the null check and the
            // call cannot leave a null delegate to invoke.
            DataReceive handler = OnDataReceiveImpl;
            if (handler != null)
            {
                DataReceiveInfo info = new DataReceiveInfo(data, length);
                // Runs synchronously, so the next Read waits until every handler returns.
                handler(this, info);
            }
        }

        private void SerialReceiveThread_Run()
        {
            // Each Read fills at most these 100 bytes, so a 250-byte burst can arrive as three
            // events of 100, 100 and 50 bytes.
            byte[] data = new byte[100];
            try
            {
                while (true)
                {
                    // EndOfStreamException is caught inside the loop, so reading resumes.
                    // ThreadAbortException and IOException are caught outside it and end the
                    // thread.
                    try
                    {
                        int length = serial_stream.Read(data, 0, data.Length);

                        // A read that returns 0 bytes raises no event.
                        if (length != 0)
                        {
                            // The copy is needed because data is reused by the next Read and would
                            // overwrite what a listener still holds.
                            byte[] buffer = new byte[length];
                            Array.Copy(data, buffer, length);
                            NotifyDataReceive(buffer, length);
                        }
                        // Pauses 10 ms after every read, whether or not bytes arrived.
                        Thread.Sleep(10);
                    }
                    catch (System.IO.EndOfStreamException)
                    {
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }            
            catch (System.IO.IOException)
            {
                // A failed read (e.g. the device was unplugged) ends the receive thread instead
                // of the process.
            }
        }

        public void SendData(byte[] data)
        {
            // Throws NullReferenceException if called before Open or after Close.
            serial_stream.Write(data);
        }
        
        /// <summary>
        /// Uses DEFAULT_BAUDRATE 9600 and no parity argument, which gives 2 ms timeouts.
        /// </summary>
        public void Open(string port_name)
        {
            // Calling Open again without Close reuses the existing stream object.
            if (serial_stream == null)
            {
                serial_stream = new NorreRex.IO.SerialStream();
            }

            serial_stream.Open(port_name);
            serial_stream.SetPortSettings(DEFAULT_BAUDRATE, NorreRex.IO.SerialStream.FlowControl.None);

            //  Set timeouts based on uart settings
            SetDefaultTimeOut(DEFAULT_BAUDRATE);

            // A repeated Open keeps the running thread, so one instance never has more than one
            // receive thread.
            if (receive_thread == null)
            {
                receive_thread = new Thread(new ThreadStart(this.SerialReceiveThread_Run));
                // A background thread does not keep the process alive after the program ends
                // without Close or Dispose.
                receive_thread.IsBackground = true;
                receive_thread.Start();
            }
        }

        public void Open(string port_name, uint baudrate)
        {
            if (serial_stream == null)
            {
                serial_stream = new NorreRex.IO.SerialStream();
            }

            serial_stream.Open(port_name);
            serial_stream.SetPortSettings(baudrate, NorreRex.IO.SerialStream.FlowControl.None);

            //  Set timeouts based on uart settings
            SetDefaultTimeOut(baudrate);

            if (receive_thread == null)
            {
                receive_thread = new Thread(new ThreadStart(this.SerialReceiveThread_Run));
                receive_thread.IsBackground = true;
                receive_thread.Start();
            }
        }

        /// <summary>
        /// Parity goes through SetPortSettings below. Its bool result is not used here.
        /// </summary>
        public void Open(string port_name, uint baudrate, PARITY parity)
        {
            if (serial_stream == null)
            {
                serial_stream = new NorreRex.IO.SerialStream();
            }

            serial_stream.Open(port_name);
            SetPortSettings(baudrate, parity);

            //  Set timeouts based on uart settings
            SetDefaultTimeOut(baudrate);

            if (receive_thread == null)
            {
                receive_thread = new Thread(new ThreadStart(this.SerialReceiveThread_Run));
                receive_thread.IsBackground = true;
                receive_thread.Start();
            }
        }

        //  Calculates timeout based on current baud rate
        //  with TIMEOUT_COEFFICIENT (multiplier)
        protected void SetDefaultTimeOut(uint baudrate)
        {
            // The formula is milliseconds per byte, taking 8 bits per byte, times 3, multiplied
            // out before the one division so nothing is cut first. At 2400: 24000/2400=10 ms; at
            // 9600: 24000/9600=2 ms.
            uint readTimeOut = 1000 * 8 * TIMEOUT_COEFFICIENT / baudrate;
            // Above 24000 baud the integer division yields 0, e.g. 115200. The clamp raises that
            // to 1 ms.
            readTimeOut = ((readTimeOut > 0) ? readTimeOut : 1);

            // Same formula and 1 ms floor as the read timeout, so the two values are always equal.
            uint writeTimeOut = 1000 * 8 * TIMEOUT_COEFFICIENT / baudrate;
            writeTimeOut = ((writeTimeOut > 0) ? writeTimeOut : 1);

            // Only the first and fourth arguments are set; the other three are passed as 0.
            serial_stream.SetTimeouts((int)readTimeOut, 0, 0, (int)writeTimeOut, 0);
        }

        /// <summary>
        /// Needs an open stream. If the PARITY value matches no case, parityCode stays None.
        /// </summary>
        public bool SetPortSettings(uint baudrate, PARITY parity)
        {
            NorreRex.IO.SerialStream.Parity parityCode = NorreRex.IO.SerialStream.Parity.None;
            switch (parity)
            {
                case PARITY.Even:
                    parityCode = NorreRex.IO.SerialStream.Parity.Even;
                    break;
                case PARITY.Mark:
                    parityCode = NorreRex.IO.SerialStream.Parity.Mark;
                    break;
                case PARITY.None:
                    parityCode = NorreRex.IO.SerialStream.Parity.None;
                    break;
                case PARITY.Odd:
                    parityCode = NorreRex.IO.SerialStream.Parity.Odd;
                    break;
                case PARITY.Space:
                    parityCode = NorreRex.IO.SerialStream.Parity.Space;
                    break;
            }
            return serial_stream.SetPortSettings(baudrate, NorreRex.IO.SerialStream.FlowControl.None, parityCode);
        }

        /// <summary>
        /// Stopping the thread first keeps it from calling Read on serial_stream after the field is
        /// nulled. The loop does not catch the NullReferenceException that would follow.
        /// </summary>
        public void Close()
        {
            if (this.receive_thread != null)
            {
                this.receive_thread.Abort();
                this.receive_thread = null;
            }

            if (this.serial_stream != null)
            {
                this.serial_stream.Close();
                this.serial_stream = null;
            }
        }

        /// <summary>
        /// True before Open, after Close or Dispose, or when the underlying stream reports itself
        /// closed.
        /// </summary>
        public bool Closed
        {
            get
            {
                if (this.serial_stream == null)
                {
                    return true;
                }
                else
                {
                    if (this.serial_stream.Closed)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
    }
}
