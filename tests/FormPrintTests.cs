/*
 * Drives whole START form requests through a running server. The constructor writes the form
 * template and starts the server. Each test sets up printer folders and groups, sends a form, and
 * checks the answer codes and the texts printed into each printer folder. Dispose clears
 * WORD_VERSION so that a Word version set in one test does not reach the next.
 */
using System;
using System.IO;
using Xunit;
using GalvoZa.PccPlus.Core;

namespace GalvoZa.PccPlus.Tests
{
	/// <summary>
	/// START requests, merged by the Word or Publisher stand-in and printed through the spooler
	/// stand-in on the printer folders.
	/// </summary>
	public class FormPrintTests : IDisposable
	{
		private TestService m_service = new TestService();

		public FormPrintTests()
		{
			m_service.Write("templates/form_template.doc", "Dear «Name», see «DOCTOR».");
			m_service.Start();
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("WORD_VERSION", null);
			m_service.Dispose();
		}

		private string SendForm(string aPatient, string aGroup = "1")
		{
			// The group is sent as "ward%1" and the patient as "100;7", so these tests pass only
			// if the service finds group 1 and patient 100 in them.
			return m_service.SendForm("TEMPLATE", "form", "GROUP", "ward%" + aGroup, "PRINTER", aPatient + ";7", "NAME", "Jane", "Doctor", "Dr Who");
		}

		[Fact]
		public void AKeyValueFormIsMergedAndPrintedOnTheFirstReadyPrinter()
		{
			// The group lists a printer with no folder, one with status 128, one whose jobs read 2
			// then 0, and one whose jobs read 0 then 2; only "ready" is expected to print.
			m_service.AddPrinter("offline", "128");
			m_service.AddPrinter("stuck", null, "2\n0");
			m_service.AddPrinter("ready", null, "0\n2");
			m_service.AddGroup("1", "missing", "offline", "stuck", "ready");

			// The 1 is the ready-to-receive code written before the request is read, and the 0 is
			// the outcome.
			Assert.Equal("1\r\n0\r\n", SendForm("100"));
			Assert.Equal(new string[] { "Dear Jane, see Dr Who." }, m_service.Printed("ready"));
			Assert.Empty(m_service.Printed("offline"));
			Assert.Empty(m_service.Printed("stuck"));
			Assert.True(File.Exists(Path.Combine(m_service.Folder, "data", "ILCFormsObjectData.txt")));
			Assert.True(File.Exists(Path.Combine(m_service.Folder, "data", "headdata.txt")));
		}

		[Fact]
		public void AHeaderFileFormTakesItsNamesFromTheHeaderFile()
		{
			m_service.AddPrinter("ready");
			m_service.AddGroup("1", "ready");
			m_service.Write("templates/visit_header.txt", "HEADER^TEMPLATE^GROUP^PRINTER^NAME^DOCTOR\r\n");
			// The header's names label the request's ^ pieces in order, so "visit" picks
			// visit_header.txt and "Dr No" fills DOCTOR.
			string request = "visit^form^1^100;7^Jane^Dr No\r\n";

			Assert.Equal("1\r\n0\r\n", m_service.Send("START^" + request.Length, request));
			Assert.Equal(new string[] { "Dear Jane, see Dr No." }, m_service.Printed("ready"));
		}

		[Fact]
		public void APatientsFormsStayOnThePrinterTheyUsedWhileItIsReady()
		{
			m_service.AddPrinter("first", "128");
			m_service.AddPrinter("second");
			m_service.AddPrinter("other");
			m_service.AddGroup("1", "first", "second");
			m_service.AddGroup("2", "other");
			// "first" is at status 128, so patient 100's first form is expected on "second".
			Assert.Equal("1\r\n0\r\n", SendForm("100"));

			m_service.AddPrinter("first", "0");
			// With "first" now ready, patient 100 still goes to "second", which then has two
			// prints, while a new patient 200 takes "first".
			Assert.Equal("1\r\n0\r\n", SendForm("100"));
			Assert.Equal(2, m_service.Printed("second").Length);
			Assert.Equal("1\r\n0\r\n", SendForm("200"));
			Assert.Single(m_service.Printed("first"));

			m_service.AddPrinter("second", "128");
			// Once "second" is at 128, patient 100 gets -11 instead of moving; group 9 does not
			// exist, which gives -3; and group 2's only printer at status 2 gives -2.
			Assert.Equal("1\r\n-11\r\n", SendForm("100"));
			Assert.Equal("1\r\n-3\r\n", SendForm("100", "9"));
			m_service.AddPrinter("other", "2");
			Assert.Equal("1\r\n-2\r\n", SendForm("300", "2"));
		}

		[Fact]
		public void ABadLengthOrPieceAnswersDataStartError()
		{
			Assert.Equal("-7\r\n", m_service.Send("START^0", ""));
			Assert.Equal("-7\r\n", m_service.Send("START^ten", ""));
			// Only 15 of the 18 characters are read, "TEMPLATE\x1Eform^o", which leaves a last
			// piece "o" with no key/value separator.
			Assert.Equal("1\r\n-7\r\n", m_service.Send("START^15", "TEMPLATE\x1E" + "form^oops"));
			Assert.Equal("1\r\n-7\r\n", m_service.Send("START^4", "oops"));
		}

		[Fact]
		public void Word2000ConvertsTheDataFileAndAnUnsupportedWordFails()
		{
			m_service.AddPrinter("ready");
			m_service.AddGroup("1", "ready");

			// At 9.0 the Word 2000 path is expected to leave a converted headdata.txt.doc; at 12.0
			// the form fails with -1 and nothing more is printed.
			Environment.SetEnvironmentVariable("WORD_VERSION", "9.0");
			Assert.Equal("1\r\n0\r\n", SendForm("100"));
			Assert.Equal(new string[] { "Dear Jane, see Dr Who." }, m_service.Printed("ready"));
			Assert.True(File.Exists(Path.Combine(m_service.Folder, "data", "headdata.txt.doc")));

			Environment.SetEnvironmentVariable("WORD_VERSION", "12.0");
			Assert.Equal("1\r\n-1\r\n", SendForm("100"));
			Assert.Single(m_service.Printed("ready"));
		}

		[Fact]
		public void APublisherFormIsMergedAndPrinted()
		{
			m_service.AddPrinter("ready");
			m_service.AddGroup("1", "ready");
			m_service.Write("templates/flyer.pub", "Flyer for «NAME»");

			Assert.Equal("1\r\n0\r\n", m_service.SendForm("TEMPLATE", "flyer.pub", "GROUP", "1", "PRINTER", "100", "NAME", "Jane"));
			Assert.Equal(new string[] { "Flyer for Jane" }, m_service.Printed("ready"));
		}

		[Fact]
		public void TheStickyPrinterVacuumForgetsJobsOlderThanTheAgeLimitAtTheCeiling()
		{
			PccPlusInstallation installation = m_service.Installation;
			installation.m_stickyJobVacuumCeiling = 2;
			installation.JobComplete(new PrintJob(new Printer("a"), "100"));
			installation.JobComplete(new PrintJob(new Printer("a"), "200"));
			Assert.NotNull(installation.LastJob("100"));

			// Two completed jobs fit under the ceiling of 2; with the age limit at 0 hours, the
			// third completion is expected to forget the older two and keep the new one.
			installation.m_stickyJobVacuumAgeInHours = 0;
			installation.JobComplete(new PrintJob(new Printer("a"), "300"));
			Assert.Null(installation.LastJob("100"));
			Assert.Null(installation.LastJob("200"));
			Assert.NotNull(installation.LastJob("300"));
		}
	}
}
