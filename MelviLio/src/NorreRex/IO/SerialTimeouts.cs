namespace NorreRex.IO
{
	/// <summary>
	/// Simple timestruct to hold serial timeout information
	/// </summary>
	public struct SerialTimeouts
	{
		/// <summary>
		/// Maximum time allowed to elapse before the arrival of the next byte on the comm line
		/// </summary>
		public int ReadIntervalTimeout;
		/// <summary>
		/// Used to calculate total timeout for reads
		/// </summary>
		public int ReadTotalTimeoutMultiplier;
		/// <summary>
		/// Used to calculate total timeout for reads
		/// </summary>
		public int ReadTotalTimeoutConstant;
		/// <summary>
		/// Used to calculate total timeout for writes
		/// </summary>
		public int WriteTotalTimeoutMultiplier;
		/// <summary>
		/// Used to calculate total timeout for writes
		/// </summary>
		public int WriteTotalTimeoutConstant;

		/// <summary>
		///  Serial Timeout Constructor
		/// </summary>
		/// <param name="r1">ReadIntervalTimeout</param>
		/// <param name="r2">ReadTotalTimeoutMultiplier</param>
		/// <param name="r3">ReadTotalTimeoutConstant</param>
		/// <param name="w1">WriteTotalTimeoutMultiplier</param>
		/// <param name="w2">WriteTotalTimeoutConstant</param>
		public SerialTimeouts(int r1, int r2, int r3, int w1, int w2)
		{
			// The constructor arguments map in order: r1 to r3 are the read values, w1 and w2 the
			// write values.
			this.ReadIntervalTimeout = r1;
			this.ReadTotalTimeoutMultiplier = r2;
			this.ReadTotalTimeoutConstant = r3;
			this.WriteTotalTimeoutMultiplier = w1;
			this.WriteTotalTimeoutConstant = w2;
		}

		/// <summary>
		/// Returns string definition of struct
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Gives one "Name: value" line per field. Every line, the last included, ends in CRLF.
			return "ReadIntervalTimeout: " + this.ReadIntervalTimeout + "\r\n" +
						  "ReadTotalTimeoutMultiplier: " + this.ReadTotalTimeoutMultiplier + "\r\n" +
						  "ReadTotalTimeoutConstant: " + this.ReadTotalTimeoutConstant + "\r\n" +
						  "WriteTotalTimeoutMultiplier: " + this.WriteTotalTimeoutMultiplier + "\r\n" +
						  "WriteTotalTimeoutConstant: " + this.WriteTotalTimeoutConstant + "\r\n";
		}
	}
}
