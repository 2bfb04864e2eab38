/*
 * Sends commands that print nothing to a server started in the constructor. Each answer is either
 * a bare code or a START^length header, the text, and a trailing 0.
 */
using System;
using Xunit;
using GalvoZa.PccPlus.Core;

namespace GalvoZa.PccPlus.Tests
{
	/// <summary>
	/// The requests that print nothing, through a running SocketServer.
	/// </summary>
	public class RequestTests : IDisposable
	{
		private TestService m_service = new TestService();

		public RequestTests()
		{
			m_service.Start();
		}

		public void Dispose()
		{
			m_service.Dispose();
		}

		[Fact]
		public void PrintGroupSyncListsTheGroupsOrAnswersNoGroups()
		{
			Assert.Equal("-9\r\n", m_service.Send("PRINT_GRP_SYNC"));

			m_service.Installation.AddPrinterGroup(new PrinterGroup("Ward A", "1"));
			m_service.Installation.AddPrinterGroup(new PrinterGroup("Ward B", "2"));
			// 17 is the length of "1|Ward A^2|Ward B": each group as id|label, joined with ^.
			Assert.Equal("START^17\r\n1|Ward A^2|Ward B0\r\n", m_service.Send("PRINT_GRP_SYNC"));
		}

		[Fact]
		public void TemplateSyncListsTheTemplatesOrAnswersNoTemplates()
		{
			Assert.Equal("-10\r\n", m_service.Send("TEMPLATE_SYNC"));

			m_service.Write("templates/a_template.doc", "A");
			m_service.Write("templates/b_template.doc", "B");
			m_service.Write("templates/b_header.txt", "NAME");
			string answer = m_service.Send("TEMPLATE_SYNC");
			Assert.StartsWith("START^29\r\n", answer);
			Assert.EndsWith("0\r\n", answer);
			// Substring(10, 29) skips the 10 characters of "START^29\r\n"; the header file is
			// expected to be left out of the list.
			string[] names = answer.Substring(10, 29).Split('^');
			Array.Sort(names);
			Assert.Equal(new string[] { "a_template.doc", "b_template.doc" }, names);
		}

		[Fact]
		public void FileSendAnswersTheFilesTextOrFileNotFound()
		{
			string path = m_service.Write("data/out.txt", "hello");
			Assert.Equal("START^5\r\nhello0\r\n", m_service.Send("FILE_SEND^" + path));
			Assert.Equal("-8\r\n", m_service.Send("FILE_SEND^" + path + ".missing"));
		}

		[Fact]
		public void AnUnknownCommandAnswersZero()
		{
			Assert.Equal("0\r\n", m_service.Send("HELLO"));
		}
	}
}
