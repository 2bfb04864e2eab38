/*
 * Runs the built service executable under mono as a separate process against the test folder, and
 * checks its answers. Start saves the installation as PccPlusService.xml, launches the process and
 * polls with PingService. The other tests cover the legacy printer database and the settings round
 * trip.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;
using GalvoZa.PccPlus.Core;
using GalvoZa.PccPlus.Util;

namespace GalvoZa.PccPlus.Tests
{
	/// <summary>
	/// The built PccPlusService.exe, started under mono as a user starts it, and its settings.
	/// </summary>
	public class StartTests : IDisposable
	{
		private TestService m_service = new TestService();
		private string m_exe = typeof(PccPlusInstallation).Assembly.Location;

		public void Dispose()
		{
			m_service.Dispose();
		}

		private Process Start()
		{
			m_service.AddGroup("1", "ready");
			// This must be saved before the process starts, because Main reads PccPlusService.xml
			// from the folder given as its argument.
			m_service.Installation.SaveToDocument(Path.Combine(m_service.Folder, "PccPlusService.xml"));
			Process process = Process.Start(new ProcessStartInfo("mono", "\"" + m_exe + "\" \"" + m_service.Folder + "\"") { UseShellExecute = false });
			PingService ping = new PingService();
			ping.Port = m_service.Installation.ServicePort();
			// Polls up to 300 times, 100 ms apart; if the service never answers, the loop still
			// ends quietly and the asserts that follow fail.
			for (int i = 0; i < 300 && ! ping.Ping(); i++)
			{
				System.Threading.Thread.Sleep(100);
			}
			return process;
		}

		[Fact]
		public void TheStartedServiceAnswersAboutAndItsGroupsWhilePingSeesItAlive()
		{
			Process process = Start();
			PingService ping = new PingService();
			ping.Port = m_service.Installation.ServicePort();
			ping.HostEntry.AddressList = new IPAddress[] { IPAddress.IPv6Loopback, IPAddress.Loopback };
			try
			{
				Assert.True(ping.Ping());
				// 9 is the length of "1|Group 1", the group that Start added.
				Assert.Equal("START^9\r\n1|Group 10\r\n", m_service.Send("PRINT_GRP_SYNC"));
				string version = AssemblyName.GetAssemblyName(m_exe).Version.ToString();
				Assert.Matches("^START\\^\\d+\r\nPCC\\+ Print Service~" + Regex.Escape(version) + "~[^~]+0\r\n$", m_service.Send("ABOUT"));
			}
			finally
			{
				process.Kill();
				process.WaitForExit();
			}
			// Once the process is killed and has exited, the ping is expected to fail.
			Assert.False(ping.Ping());
		}

		[Fact]
		public void TheStartAddsTheGroupsOfALegacyPrinterDatabase()
		{
			string mdb = Path.Combine(m_service.Folder, "IlcPrintSvc.mdb");
			// Builds the legacy database as an SQLite file with the sqlite3 tool; the printers go
			// in out of Priority order, so loading must sort them.
			Process.Start(new ProcessStartInfo("sqlite3", mdb + " \"CREATE TABLE ILC_PrinterGroups(GroupId, GroupDesc);"
				+ " CREATE TABLE ILC_Printers(GroupId, Name, Priority);"
				+ " INSERT INTO ILC_PrinterGroups VALUES ('7', 'Lab'), ('8', 'Clinic');"
				+ " INSERT INTO ILC_Printers VALUES ('7', 'second', 2), ('7', 'first', 1), ('8', 'front', 1);\"") { UseShellExecute = false }).WaitForExit();
			Process process = Start();
			try
			{
				// 24 covers "1|Group 1^7|Lab^8|Clinic", the saved group first and then the
				// database's groups.
				Assert.Equal("START^24\r\n1|Group 1^7|Lab^8|Clinic0\r\n", m_service.Send("PRINT_GRP_SYNC"));
			}
			finally
			{
				process.Kill();
				process.WaitForExit();
			}

			PrinterGroup lab = (PrinterGroup) new MdbPrinterInfoInterface().LoadFrom(mdb)[0];
			Assert.Equal(new object[] { new Printer("first"), new Printer("second") }, lab.Printers().ToArray());
			Assert.ThrowsAny<Exception>(() => new MdbPrinterInfoInterface().LoadFrom(mdb + ".missing"));
		}

		[Fact]
		public void SettingsKeepThePortAndTheGroupsPrintersInOrderAndAMalformedFileGivesNull()
		{
			string path = Path.Combine(m_service.Folder, "settings.xml");
			m_service.AddGroup("1", "b", "a");
			m_service.Installation.SaveToDocument(path);

			PccPlusInstallation loaded = PccPlusInstallation.LoadFromDocument(path);
			Assert.Equal(m_service.Installation.ServicePort(), loaded.ServicePort());
			PrinterGroup group = (PrinterGroup) Assert.Single(loaded.PrinterGroups());
			Assert.Equal("Group 1", group.Label());
			// Printers come back in the order they were added, b before a, not sorted by name.
			Assert.Equal(new object[] { new Printer("b"), new Printer("a") }, group.Printers().ToArray());

			File.WriteAllText(path, "<PccPlusService ServicePort=");
			// A truncated file gives null, which Main replaces with a default installation.
			Assert.Null(PccPlusInstallation.LoadFromDocument(path));
		}
	}
}
