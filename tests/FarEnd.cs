using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CFFile.Tests
{
	/// <summary>
	/// The far end of a serial line: socat joins a pseudo-terminal, linked at Port, to a command.
	/// Each one has a folder of its own in a temporary folder.
	/// </summary>
	public sealed class FarEnd : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		public string Port { get { return Path.Combine(Folder, "port"); } }
		private readonly Process socat;

		/// <summary>The card stand-in, keeping its files in Folder/card.</summary>
		public static FarEnd Card()
		{
			return new FarEnd("mono " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CFCard.exe") + " {0}/card");
		}

		/// <param name="command">run by socat; {0} stands for Folder</param>
		public FarEnd(string command)
		{
			Directory.CreateDirectory(Folder);
			socat = Process.Start(new ProcessStartInfo("socat", string.Format(
				"PTY,link={0},raw,echo=0,wait-slave \"EXEC:{1}\"", Port, string.Format(command, Folder))) { UseShellExecute = false });
			for (int i = 0; i < 100 && !File.Exists(Port); i++)
			{
				Thread.Sleep(100);
			}
		}

		public void Dispose()
		{
			try { socat.Kill(); } catch (Exception) { }
			socat.WaitForExit();
			Directory.Delete(Folder, true);
		}
	}
}
