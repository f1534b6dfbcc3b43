// Stand-in for the CF card device: reads CFCommand's command frames on standard input, answers
// on standard output, and keeps the card's files in the folder named on its command line.
// Written from the frames that CFCommandLib.CFCommand sends; see the README for how socat joins
// it to a pseudo-terminal.
using System;
using System.IO;
using System.Text;

namespace CFCard
{
	class Program
	{
		const string DONE = "000", END_OF_FILE = "D01", REFUSED = "FFF";

		static Stream input, output;
		static string folder;
		static FileStream write_file, read_file;
		static bool disabled;

		static void Main(string[] args)
		{
			folder = args[0];
			Directory.CreateDirectory(folder);
			input = Console.OpenStandardInput();
			output = Console.OpenStandardOutput();
			string line;
			while ((line = ReadLine()) != null)
			{
				string command = line.Length < 2 ? line : line.Substring(0, 2);
				string argument = line.Length < 2 ? "" : line.Substring(2);
				byte[] data = command == "PD" ? ReadBytes(Convert.ToInt32(argument, 16)) : null;
				if (disabled && command != "SE" && command != "SD")
				{
					Reply(REFUSED, null);
					continue;
				}
				try
				{
					Execute(command, argument, data);
				}
				catch (Exception)
				{
					Reply(REFUSED, null);
				}
			}
		}

		static void Execute(string command, string argument, byte[] data)
		{
			switch (command)
			{
				case "WO":
				case "WA":
					CloseFiles();
					write_file = new FileStream(Path.Combine(folder, argument), command == "WO" ? FileMode.Create : FileMode.Append);
					Reply(DONE, null);
					break;
				case "RO":
					CloseFiles();
					read_file = File.OpenRead(Path.Combine(folder, argument));
					Reply(DONE, null);
					break;
				case "PD":
					write_file.Write(data, 0, data.Length);
					Reply(DONE, null);
					break;
				case "GD":
					byte[] buffer = new byte[Convert.ToInt32(argument, 16)];
					int length = read_file.Read(buffer, 0, buffer.Length);
					Array.Resize(ref buffer, length);
					Reply(length == 0 ? END_OF_FILE : DONE, buffer);
					break;
				case "WC":
					write_file.Close();
					write_file = null;
					Reply(DONE, null);
					break;
				case "RC":
					read_file.Close();
					read_file = null;
					Reply(DONE, null);
					break;
				case "ER":
					CloseFiles();
					foreach (string file in Directory.GetFiles(folder))
					{
						File.Delete(file);
					}
					Reply(DONE, null);
					break;
				case "PG":
					CloseFiles();
					Reply(DONE, null);
					break;
				case "SD":
				case "SE":
					disabled = command == "SD";
					Reply(DONE, null);
					break;
				default:
					Reply(REFUSED, null);
					break;
			}
		}

		static void CloseFiles()
		{
			if (write_file != null) write_file.Close();
			if (read_file != null) read_file.Close();
			write_file = read_file = null;
		}

		static void Reply(string code, byte[] data)
		{
			if (data == null) data = new byte[0];
			byte[] header = Encoding.ASCII.GetBytes(code + data.Length.ToString("X") + "\n");
			output.Write(header, 0, header.Length);
			output.Write(data, 0, data.Length);
			output.Flush();
		}

		static string ReadLine()
		{
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = input.ReadByte()) != '\n')
			{
				if (b < 0) return null;
				line.Append((char)b);
			}
			return line.ToString();
		}

		static byte[] ReadBytes(int count)
		{
			byte[] data = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = input.Read(data, read, count - read);
				if (n <= 0) break;
				read += n;
			}
			return data;
		}
	}
}
