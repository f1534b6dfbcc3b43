using System;
using System.IO.Ports;

namespace NorreRex.IO
{
	/// <summary>
	/// Serial port stream over System.IO.Ports.SerialPort
	/// </summary>
	public class SerialStream
	{
		/// <summary>
		/// Flow control of the port
		/// </summary>
		public enum FlowControl { None };
		/// <summary>
		/// Parity of the port
		/// </summary>
		public enum Parity { None, Odd, Even, Mark, Space };

		private SerialPort port;
		private SerialTimeouts timeouts;

		/// <summary>
		/// Serial Stream Constructor with a port of its own
		/// </summary>
		public SerialStream() : this(new SerialPort())
		{
		}

		/// <summary>
		/// Serial Stream Constructor over the given port
		/// </summary>
		/// <param name="serial_port">port to use</param>
		public SerialStream(SerialPort serial_port)
		{
			this.port = serial_port;
		}

		/// <summary>
		/// Opens the named port
		/// </summary>
		/// <param name="port_name">port name, e.g. COM1 or /dev/ttyS0</param>
		public void Open(string port_name)
		{
			this.port.PortName = port_name;
			this.port.Open();
		}

		/// <summary>
		/// Sets baud rate and flow control, keeping the parity
		/// </summary>
		public void SetPortSettings(uint baudrate, FlowControl flow_control)
		{
			this.port.BaudRate = (int)baudrate;
			this.port.Handshake = Handshake.None;
		}

		/// <summary>
		/// Sets baud rate, flow control and parity
		/// </summary>
		/// <returns>true when the port took the settings</returns>
		public bool SetPortSettings(uint baudrate, FlowControl flow_control, Parity parity)
		{
			SetPortSettings(baudrate, flow_control);
			// The members of both enums stand in the same order.
			this.port.Parity = (System.IO.Ports.Parity)parity;
			return true;
		}

		/// <summary>
		/// Sets the timeouts, in milliseconds, as SerialTimeouts holds them
		/// </summary>
		public void SetTimeouts(int r1, int r2, int r3, int w1, int w2)
		{
			this.timeouts = new SerialTimeouts(r1, r2, r3, w1, w2);
			this.port.ReadTimeout = this.timeouts.ReadIntervalTimeout + this.timeouts.ReadTotalTimeoutConstant;
		}

		/// <summary>
		/// Reads what has come, up to count bytes
		/// </summary>
		/// <returns>bytes read; 0 when nothing came within the read timeout</returns>
		public int Read(byte[] buffer, int offset, int count)
		{
			try
			{
				return this.port.Read(buffer, offset, count);
			}
			catch (TimeoutException)
			{
				return 0;
			}
		}

		/// <summary>
		/// Writes the whole array
		/// </summary>
		public void Write(byte[] data)
		{
			this.port.WriteTimeout = this.timeouts.WriteTotalTimeoutMultiplier * data.Length + this.timeouts.WriteTotalTimeoutConstant;
			this.port.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Closes the port
		/// </summary>
		public void Close()
		{
			this.port.Close();
		}

		/// <summary>
		/// True when the port is not open
		/// </summary>
		public bool Closed
		{
			get { return !this.port.IsOpen; }
		}
	}
}
