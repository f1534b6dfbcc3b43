/*
 * Runs CFLink, CFCommand, CFFileSequence and SerialCom over a port to a far end. The far end is
 * either FarEnd.Card() or a shell command in which {0} stands for the far end's folder. Events
 * from the link and the sequence are put into BlockingCollections and taken one at a time with
 * Next. Each test therefore checks frames, results and end states in the order they arrive without
 * fixed sleeps. A missing event fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using CFCommand_File;
using CFCommandLib;
using CFLib;
using MelviLio;
using Xunit;

namespace CFFile.Tests
{
	/// <summary>
	/// The library's objects joined as frmCFFile's CFFile_Load and frmCFCommand's Load join them.
	/// </summary>
	public class LinkTests
	{
		/// <summary>
		/// Longer than CFLink's 3000 ms response timeout, so the timeout test can still see
		/// OnTimeOut.
		/// </summary>
		private static readonly TimeSpan WAIT = TimeSpan.FromSeconds(10);

		private static T Next<T>(BlockingCollection<T> events)
		{
			T item;
			Assert.True(events.TryTake(out item, WAIT), "no event came");
			return item;
		}

		private static string Text(byte[] bytes)
		{
			return Encoding.ASCII.GetString(bytes);
		}

		/// <summary>The sequence joined to the link as CFFile_Load joins it.</summary>
		private static CFFileSequence Sequence(CFLink link, BlockingCollection<CFFileSequence.EndSequenceInfo> ends)
		{
			CFCommand command = new CFCommand();
			CFFileSequence sequence = new CFFileSequence();
			sequence.OnEndSequence += (sender, info) => ends.Add(info);
			// The command is bound to the link before the sequence binds both, so the sequence's
			// handlers are on the link before any test adds its own.
			command.CFLinkBinding(link);
			sequence.BindCFCommand(command);
			sequence.BindCFLink(link);
			return sequence;
		}

		[Fact]
		public void CFFileSendsAFileToTheCardAndReceivesItBack()
		{
			using (FarEnd card = FarEnd.Card())
			using (CFLink link = new CFLink(new SerialPort(), card.Port, 9600, SerialCom.PARITY.None))
			{
				BlockingCollection<CFFileSequence.EndSequenceInfo> ends = new BlockingCollection<CFFileSequence.EndSequenceInfo>();
				CFFileSequence sequence = Sequence(link, ends);
				// The values wrap every 256 bytes, so a block that is lost or repeated shows up in
				// the final comparison.
				byte[] bytes = new byte[1300];
				for (int i = 0; i < bytes.Length; i++)
				{
					bytes[i] = (byte)i;
				}
				string sent = Path.Combine(card.Folder, "sent.bin"), received = Path.Combine(card.Folder, "received.bin");
				File.WriteAllBytes(sent, bytes);

				// 0 only means the transfer started; its outcome arrives later through
				// OnEndSequence.
				Assert.Equal(0, sequence.SendFile(sent, "a.bin"));
				Assert.Equal(CFFileSequence.END_STATES.OK, Next(ends).status);
				Assert.Equal(0, sequence.ReceiveFile(received, "a.bin"));
				Assert.Equal(CFFileSequence.END_STATES.OK, Next(ends).status);
				Assert.Equal(bytes, File.ReadAllBytes(received));

				// A file missing on the card still starts the transfer and is reported as
				// ERROR_SEND_FAULT through the event.
				Assert.Equal(0, sequence.ReceiveFile(received, "none.bin"));
				Assert.Equal(CFFileSequence.END_STATES.ERROR_SEND_FAULT, Next(ends).status);
				// A file missing on the PC gives -1 at once and no end event.
				Assert.Equal(-1, sequence.SendFile(Path.Combine(card.Folder, "none.bin"), "b.bin"));
			}
		}

		[Fact]
		public void CFFileReportsAFailedTransferOnceAndClosesThePCFile()
		{
			// The two reads around the refused block consume the PD header line and its four data
			// bytes "abc\n", which end in a newline of their own; "FFF0" is code -1 with no data,
			// and "0003\nabc" is code 0 with 3 bytes.
			using (FarEnd card = new FarEnd("sh {0}/replies"))
			{
				// One reply a line: open, refused block, close; open, "abc", refused block, close.
				File.WriteAllText(Path.Combine(card.Folder, "replies"),
					"read l; printf '0000\\n'; read l; read l; printf 'FFF0\\n'; read l; printf '0000\\n'\n" +
					"read l; printf '0000\\n'; read l; printf '0003\\nabc'; read l; printf 'FFF0\\n'; read l; printf '0000\\n'; sleep 60\n");
				using (CFLink link = new CFLink(new SerialPort(), card.Port, 9600, SerialCom.PARITY.None))
				{
					BlockingCollection<CFFileSequence.EndSequenceInfo> ends = new BlockingCollection<CFFileSequence.EndSequenceInfo>();
					CFFileSequence sequence = Sequence(link, ends);
					// Added after the sequence's handler, so a result is seen here once the sequence has handled it.
					BlockingCollection<CFLink.ResultCreatedInfo> results = new BlockingCollection<CFLink.ResultCreatedInfo>();
					link.OnResultCreated += (sender, info) => results.Add(info);
					string sent = Path.Combine(card.Folder, "sent.txt"), received = Path.Combine(card.Folder, "received.txt");
					File.WriteAllText(sent, "abc\n");

					Assert.Equal(0, sequence.SendFile(sent, "b.txt"));
					CFFileSequence.EndSequenceInfo end = Next(ends);
					Assert.Equal(CFFileSequence.END_STATES.ERROR_SEND_FAULT, end.status);
					Assert.Equal(CFFileSequence.SEQUENCE_STEP.SEND_SENDING, end.step);
					// Three results: the open, the refused block and the close; the empty check
					// then shows the close did not raise a second end.
					for (int i = 0; i < 3; i++)
					{
						Next(results);
					}
					Assert.Empty(ends);

					Assert.Equal(0, sequence.ReceiveFile(received, "c.txt"));
					end = Next(ends);
					Assert.Equal(CFFileSequence.END_STATES.ERROR_SEND_FAULT, end.status);
					Assert.Equal(CFFileSequence.SEQUENCE_STEP.RECEIVE_RECEIVING, end.step);
					// Four results: the open, "abc", the refused block and the close.
					for (int i = 0; i < 4; i++)
					{
						Next(results);
					}
					Assert.Empty(ends);
					// The three bytes received before the refusal stay in the PC file.
					Assert.Equal("abc", File.ReadAllText(received));
				}
			}
		}

		[Fact]
		public void CFCommandSendsEachFrameAndGetsTheCardsResults()
		{
			SerialPort port = new SerialPort();
			using (FarEnd card = FarEnd.Card())
			using (CFLink link = new CFLink(port, card.Port, 9600, SerialCom.PARITY.None))
			{
				CFCommand command = new CFCommand();
				// Before CFLinkBinding there is no link, so the command returns -1 without
				// sending.
				Assert.Equal(-1, command.Erase());
				command.CFLinkBinding(link);
				BlockingCollection<CFLink.ResultCreatedInfo> results = new BlockingCollection<CFLink.ResultCreatedInfo>();
				BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();
				link.OnResultCreated += (sender, info) => results.Add(info);
				link.OnDataSent += (sender, info) => frames.Add(info.data);

				Assert.Equal(0, command.WriteOpen("c.txt"));
				Assert.Equal("WOc.txt\n", Text(Next(frames)));
				// The write timeout is longer than the 8 bytes take at 9600 baud, 10 bits a byte.
				Assert.True(port.WriteTimeout * 9600 > 8 * 10 * 1000, "write timeout " + port.WriteTimeout + " ms");
				Assert.Equal(0, Next(results).result_code);
				Assert.Equal(0, command.PutData(new byte[] { 10, 0, 0x41 }));
				// PD sends its data raw after the hex length, so the bytes 10 and 0 pass through;
				// the length, not a terminator, marks the end.
				Assert.Equal("PD3\n\n\0A", Text(Next(frames)));
				Assert.Equal(0, Next(results).result_code);
				Assert.Equal(0, command.WriteClose());
				Assert.Equal(0, command.AppendWriteOpen("c.txt"));
				Assert.Equal(0, command.PutData(new byte[] { 0x42 }));
				Assert.Equal(0, command.WriteClose());
				Assert.Equal(0, command.ReadOpen("c.txt"));
				// The five calls before this line send without waiting for results, so their
				// frames and then their results are taken in order afterwards.
				Assert.Equal(new[] { "WC\n", "WAc.txt\n", "PD1\nB", "WC\n", "ROc.txt\n" },
					new[] { Text(Next(frames)), Text(Next(frames)), Text(Next(frames)), Text(Next(frames)), Text(Next(frames)) });
				for (int i = 0; i < 5; i++)
				{
					Assert.Equal(0, Next(results).result_code);
				}

				// 0x1F asks for up to 31 bytes; the file holds 3 written bytes plus 1 appended, so
				// the reply carries 4.
				Assert.Equal(0, command.GetData(0x1F));
				Assert.Equal("GD1F\n", Text(Next(frames)));
				CFLink.ResultCreatedInfo data = Next(results);
				Assert.Equal(0, data.result_code);
				Assert.Equal(4, data.data_length);
				Assert.Equal(new byte[] { 10, 0, 0x41, 0x42 }, data.binary);
				Assert.Equal(0, command.GetData(0x1F));
				// At end of file the card answers "D01", which sign-extends to -767.
				Assert.Equal(-767, Next(results).result_code);
				Assert.Equal(0, command.ReadClose());
				Assert.Equal(0, Next(results).result_code);

				Assert.Equal(0, command.Erase());
				Assert.Equal(0, Next(results).result_code);
				Assert.Equal(0, command.ReadOpen("c.txt"));
				// After Erase the file is gone, so the open fails with some negative code.
				Assert.True(Next(results).result_code < 0);

				link.Close();
				// Once the link is closed, a command returns -1.
				Assert.Equal(-1, command.Purge());
			}
		}

		[Fact]
		public void CFLinkTimesOutWhenTheFarEndNeverAnswers()
		{
			using (FarEnd silent = new FarEnd("sleep 60"))
			using (CFLink link = new CFLink(new SerialPort(), silent.Port, 9600, SerialCom.PARITY.None))
			{
				ManualResetEvent timed_out = new ManualResetEvent(false);
				link.OnTimeOut += (sender, info) => timed_out.Set();
				CFCommand command = new CFCommand();
				command.CFLinkBinding(link);

				// Purge returns 0 without any answer; the timer fires about 3000 ms later.
				Assert.Equal(0, command.Purge());
				Assert.True(timed_out.WaitOne(WAIT));
			}
		}

		[Fact]
		public void SerialComSendsAndReceivesAndTellsWhetherItIsClosed()
		{
			using (FarEnd echo = new FarEnd("tee {0}/got"))
			using (SerialCom com = new SerialCom())
			{
				BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
				com.OnDataReceive += (sender, info) => received.Add(info.data);
				Assert.True(com.Closed);
				com.Open(echo.Port);
				Assert.False(com.Closed);

				com.SendData(new byte[] { 0x61, 10, 0 });
				string echoed = "";
				// Echoed bytes may come in several reads, so they are joined until all three have
				// arrived.
				while (echoed.Length < 3)
				{
					echoed += Text(Next(received));
				}
				Assert.Equal("a\n\0", echoed);
				string got = Path.Combine(echo.Folder, "got");
				// Polls for up to 100 × 100 ms, that is 10 seconds, until tee has written all
				// three bytes.
				for (int i = 0; i < 100 && new FileInfo(got).Length < 3; i++)
				{
					Thread.Sleep(100);
				}
				Assert.Equal(new byte[] { 0x61, 10, 0 }, File.ReadAllBytes(got));

				com.Close();
				Assert.True(com.Closed);
			}
			// A program that ends after Open, without Close, still exits.
			using (FarEnd idle = new FarEnd("sleep 60"))
			{
				string program = Path.Combine(idle.Folder, "open.cs");
				File.WriteAllText(program, "new MelviLio.SerialCom().Open(\"" + idle.Port + "\");");
				using (Process csharp = Process.Start(new ProcessStartInfo("csharp", "-r:" + typeof(SerialCom).Assembly.Location + " " + program) { UseShellExecute = false }))
				{
					// The child is killed if it hangs, so a failing run does not leave the process
					// behind.
					bool exited = csharp.WaitForExit(10000);
					if (!exited)
					{
						csharp.Kill();
					}
					Assert.True(exited, "the program did not exit");
				}
			}
		}
	}
}
