// Stand-in for Microsoft Publisher's interop assembly: Publisher is a host program that can't run
// here. Only the members MsPublisherMailMerge calls; publications are text (see TextMerge).
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using GalvoZa.PccPlus.Stubs;

namespace Microsoft.Office.Interop.Publisher
{
	public enum PbMailMergeDestination { pbMergeToNewPublication }

	public class Application
	{
		private ArrayList m_open = new ArrayList();

		public Document Open(string aFileName)
		{
			if (! File.Exists(aFileName))
			{
				throw new COMException("Publisher cannot open the file: " + aFileName);
			}
			return Add(File.ReadAllText(aFileName));
		}

		public Document Add(string aText)
		{
			Document result = new Document(this, aText);
			m_open.Add(result);
			return result;
		}

		public void Close(Document aDocument)
		{
			m_open.Remove(aDocument);
		}

		public void Quit()
		{
			m_open.Clear();
		}
	}

	public class ApplicationClass : Application
	{
	}

	public class Document
	{
		private Application m_application;
		private string m_text;
		private MailMerge m_mailMerge;
		private string m_activePrinter;

		public Document(Application anApplication, string aText)
		{
			m_application = anApplication;
			m_text = aText;
			m_mailMerge = new MailMerge(this);
		}

		public string Text()
		{
			return m_text;
		}

		public Application Application()
		{
			return m_application;
		}

		public MailMerge MailMerge
		{
			get { return m_mailMerge; }
		}

		public string ActivePrinter
		{
			get { return m_activePrinter; }
			set { TextMerge.PrinterFolder(value); m_activePrinter = value; }
		}

		public void PrintOut()
		{
			TextMerge.Print(m_activePrinter, m_text);
		}

		public void Close()
		{
			m_application.Close(this);
		}
	}

	public class MailMerge
	{
		private Document m_document;
		private Hashtable m_fields;

		public MailMerge(Document aDocument)
		{
			m_document = aDocument;
		}

		public void OpenDataSource(string aName)
		{
			m_fields = TextMerge.ReadDataSource(aName);
		}

		/// <summary>
		/// Merges to a new publication, which it returns.
		/// </summary>
		public Document Execute(bool aPause, PbMailMergeDestination aDestination)
		{
			// This stub ignores aPause and aDestination and never stops on a merge error, unlike
			// Publisher, where a true aPause makes the merge pause and report errors.
			return m_document.Application().Add(TextMerge.Merge(m_document.Text(), m_fields));
		}
	}
}
