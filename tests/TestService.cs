using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GalvoZa.PccPlus.Core;
using GalvoZa.PccPlus.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalvoZa.PccPlus.Tests
{
	/// <summary>
	/// A temporary application folder (data/, templates/) and printers folder (PRINTERS_DIR), and an
	/// installation on a free loopback port whose SocketServer runs once Start is called.
	/// </summary>
	public class TestService : IDisposable
	{
		public string Folder = Path.Combine(Path.GetTempPath(), "pccplus-" + Guid.NewGuid());
		public PccPlusInstallation Installation = new PccPlusInstallation();
		private SocketServer m_server;

		public TestService()
		{
			Directory.CreateDirectory(Path.Combine(Folder, "data"));
			Directory.CreateDirectory(Path.Combine(Folder, "templates"));
			Directory.CreateDirectory(Path.Combine(Folder, "printers"));
			Environment.SetEnvironmentVariable("PRINTERS_DIR", Path.Combine(Folder, "printers"));
			Environment.SetEnvironmentVariable("ODBCSYSINI", Path.GetDirectoryName(typeof(TestService).Assembly.Location));
			Installation.ApplicationPath(Folder);
			Installation.m_servicePort = FreePort();
			Installation.m_comRetryDelay = 10;
		}

		public void Dispose()
		{
			if (m_server != null)
			{
				m_server.Shutdown();
			}
			// The whole folder goes, printers included, whether or not Start was called.
			Directory.Delete(Folder, true);
		}

		public void Start()
		{
			m_server = Installation.CreateSocketServer();
			Thread thread = new Thread(m_server.StartUp);
			// A background thread, so a server still running in StartUp does not keep the test
			// process alive.
			thread.IsBackground = true;
			thread.Start();
		}

		public string Write(string aPath, string aText)
		{
			string path = Path.Combine(Folder, aPath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, aText);
			return path;
		}

		/// <summary>
		/// A printer folder, with its status and job status words when given.
		/// </summary>
		public Printer AddPrinter(string aName, string aStatus = null, string aJobs = null)
		{
			Directory.CreateDirectory(Path.Combine(Folder, "printers", aName));
			if (aStatus != null)
			{
				// Calling AddPrinter again overwrites these words, which is how a test changes a
				// printer's state mid-run.
				Write(Path.Combine("printers", aName, "status"), aStatus);
			}
			if (aJobs != null)
			{
				Write(Path.Combine("printers", aName, "jobs"), aJobs);
			}
			return new Printer(aName);
		}

		public PrinterGroup AddGroup(string anId, params string[] somePrinters)
		{
			PrinterGroup group = new PrinterGroup("Group " + anId, anId);
			foreach (string name in somePrinters)
			{
				group.AddPrinter(new Printer(name));
			}
			Installation.AddPrinterGroup(group);
			return group;
		}

		/// <summary>
		/// The texts printed to a printer, oldest first.
		/// </summary>
		public string[] Printed(string aPrinter)
		{
			string folder = Path.Combine(Folder, "printers", aPrinter, "printed");
			if (! Directory.Exists(folder))
			{
				return new string[0];
			}
			string[] files = Directory.GetFiles(folder);
			// Sorting by last write time puts the oldest print first.
			Array.Sort(files, (a, b) => File.GetLastWriteTimeUtc(a).CompareTo(File.GetLastWriteTimeUtc(b)));
			return Array.ConvertAll(files, File.ReadAllText);
		}

		public string Send(string aCommand, string aRequest = null)
		{
			return Send(Installation.ServicePort(), aCommand, aRequest);
		}

		/// <summary>
		/// A form request of key/value pieces: "key", "value", ...
		/// </summary>
		public string SendForm(params string[] someKeysAndValues)
		{
			StringBuilder request = new StringBuilder();
			for (int i = 0; i < someKeysAndValues.Length; i += 2)
			{
				// Keys and values are joined by \x1E and pairs by ^: ("A","1","B","2") gives
				// "A\x1E1^B\x1E2", length 7.
				request.Append(i == 0 ? "" : "^").Append(someKeysAndValues[i]).Append('\x1E').Append(someKeysAndValues[i + 1]);
			}
			return Send("START^" + request.Length, request.ToString());
		}

		/// <summary>
		/// Sends the command and, once the service answers 1, the request; returns all that the
		/// service wrote before it closed the connection.
		/// </summary>
		public static string Send(int aPort, string aCommand, string aRequest)
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					using (TcpClient client = new TcpClient("127.0.0.1", aPort))
					{
						NetworkStream stream = client.GetStream();
						Write(stream, aCommand);
						string answer = "";
						if (aRequest != null)
						{
							// Reads one byte at a time up to the first line end, so none of the
							// later answer is consumed. The request goes out only if that line is
							// exactly "1\r\n".
							while (! answer.EndsWith("\n"))
							{
								answer += (char) stream.ReadByte();
							}
							if (answer == "1\r\n")
							{
								Write(stream, aRequest);
							}
						}
						// ReadToEnd returns once the service closes the connection, so the result
						// is everything it wrote.
						return answer + new StreamReader(stream, Encoding.ASCII).ReadToEnd();
					}
				}
				catch (SocketException) when (attempt < 100)
				{
					// Refused connections are retried 100 times, 100 ms apart, to wait for a
					// server thread not yet listening; the 101st failure is thrown.
					Thread.Sleep(100);
				}
			}
		}

		private static void Write(Stream aStream, string aText)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(aText);
			aStream.Write(bytes, 0, bytes.Length);
		}

		public static int FreePort()
		{
			// Port 0 lets the system pick a free port, which is released at once so that the
			// service can bind it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
