using System;
using System.Net;
using log4net;
using System.Net.Sockets;
using GalvoZa.PccPlus.Service;

namespace GalvoZa.PccPlus.Util
{
	/// <summary>
	/// Checks whether the service answers on a local port by sending TestCommand and matching the
	/// reply prefix.
	/// </summary>
	public class PingService
	{
		private static readonly ILog log = LogManager.GetLogger("Util");

		private int _port = 5143;
		/// <summary>
		/// Resolved once when the object is built; Ping connects to the first IPv4 address in this
		/// list, as the service listens on IPv4.
		/// </summary>
		private IPHostEntry _hostEntry = Dns.GetHostEntry("localhost");
		private string _testCommand = "ABOUT";
		private string _testResultPrefix = "START";


		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}
		public IPHostEntry HostEntry
		{
			get { return _hostEntry; }
			set { _hostEntry = value; }
		}
		public string TestCommand
		{
			get { return _testCommand; }
			set { _testCommand = value; }
		}
		public string TestResultPrefix
		{
			get { return _testResultPrefix; }
			set { _testResultPrefix = value; }
		}

		public bool Ping()
		{
			// need to ping the service here and see what we get.
			TcpClient aClient = new TcpClient();

			// Any failure, whether connect, write, read or a missing address, makes Ping return
			// false rather than throw.
			try
			{
				IPEndPoint anEndPoint = new IPEndPoint(Array.Find(HostEntry.AddressList, anAddress => anAddress.AddressFamily == AddressFamily.InterNetwork), Port);

				// One-second limits keep a hung service from blocking the caller; a timeout throws
				// and is reported as not alive.
				aClient.ReceiveTimeout = 1000;
				aClient.SendTimeout = 1000;
				aClient.Connect(anEndPoint);

				PccPlusConnection aConnection = new PccPlusConnection(aClient.GetStream());
				aConnection.Write(TestCommand);
				string pingResponse = aConnection.ReadBlock();

				return pingResponse.StartsWith(TestResultPrefix);
			}
			catch 
			{
				log.Debug("Ping response exceptioned/failed");
				return false;
			}
			finally
			{
				if (aClient != null)
					aClient.Close();
			}
		}
	}
}
