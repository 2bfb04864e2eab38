// Stand-in for Microsoft Word's interop assembly: Word is a host program that can't run here.
// Only the members MsWordMailMerge calls; documents are text (see TextMerge). The Version comes
// from the environment variable WORD_VERSION, 11.0 when it is not set.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using GalvoZa.PccPlus.Stubs;

namespace Microsoft.Office.Interop.Word
{
	public enum WdAlertLevel { wdAlertsNone }
	public enum WdSaveFormat { wdFormatDocument }
	public enum WdOpenFormat { wdOpenFormatText }
	public enum WdMergeSubType { wdMergeSubTypeOther }

	public abstract class _Application
	{
		public abstract void Quit(
			ref object aSaveChanges, ref object anOption2, ref object anOption3);
	}

	public class Application : _Application
	{
		public bool Visible;
		public WdAlertLevel DisplayAlerts;
		public Options Options = new Options();
		private Documents m_documents;
		private string m_activePrinter;

		public Application()
		{
			m_documents = new Documents(this);
		}

		public string Version
		{
			// Here the version comes from WORD_VERSION or is fixed at "11.0", unlike Word, which
			// reports its installed release.
			get { return Environment.GetEnvironmentVariable("WORD_VERSION") ?? "11.0"; }
		}

		public Documents Documents
		{
			get { return m_documents; }
		}

		public Document ActiveDocument
		{
			get { return m_documents.Active(); }
		}

		public string ActivePrinter
		{
			get { return m_activePrinter; }
			set { TextMerge.PrinterFolder(value); m_activePrinter = value; }
		}

		public override void Quit(
			ref object aSaveChanges, ref object anOption2, ref object anOption3)
		{
			// This stub ignores aSaveChanges and only forgets the open documents, unlike Word,
			// which saves or discards changes as that argument says.
			m_documents.CloseAll();
		}
	}

	public class ApplicationClass : Application
	{
	}

	public class Options
	{
		public bool UpdateLinksAtOpen;
		public bool UpdateLinksAtPrint;
	}

	/// <summary>
	/// The open documents; the last of them is the active one.
	/// </summary>
	public class Documents
	{
		private Application m_application;
		private ArrayList m_open = new ArrayList();

		public Documents(Application anApplication)
		{
			m_application = anApplication;
		}

		public Document Open(
			ref object aFileName, ref object anOption2, ref object anOption3, ref object anOption4,
			ref object anOption5, ref object anOption6, ref object anOption7, ref object anOption8,
			ref object anOption9, ref object anOption10, ref object anOption11, ref object anOption12,
			ref object anOption13, ref object anOption14, ref object anOption15, ref object anOption16)
		{
			// This stub ignores every option but the file name and reads the file as plain text,
			// whatever format Word would be told to use.
			return Open((string) aFileName);
		}

		public Document Open2000(
			ref object aFileName, ref object anOption2, ref object anOption3, ref object anOption4,
			ref object anOption5, ref object anOption6, ref object anOption7, ref object anOption8,
			ref object anOption9, ref object anOption10, ref object anOption11, ref object anOption12)
		{
			return Open((string) aFileName);
		}

		private Document Open(string aFileName)
		{
			if (! File.Exists(aFileName))
			{
				throw new COMException("This file could not be found: " + aFileName);
			}
			return Add(File.ReadAllText(aFileName));
		}

		public Application Application()
		{
			return m_application;
		}

		public Document Add(string aText)
		{
			Document result = new Document(this, aText);
			m_open.Add(result);
			return result;
		}

		public Document Active()
		{
			if (m_open.Count == 0)
			{
				throw new COMException("This command is not available because no document is open.");
			}
			return (Document) m_open[m_open.Count - 1];
		}

		public void Activate(Document aDocument)
		{
			m_open.Remove(aDocument);
			m_open.Add(aDocument);
		}

		public void Close(Document aDocument)
		{
			m_open.Remove(aDocument);
		}

		public void CloseAll()
		{
			m_open.Clear();
		}
	}

	public class _Document
	{
		protected Documents m_documents;
		protected string m_text;
		private MailMerge m_mailMerge;

		public _Document(Documents someDocuments, string aText)
		{
			m_documents = someDocuments;
			m_text = aText;
			m_mailMerge = new MailMerge(this);
		}

		public string Text()
		{
			return m_text;
		}

		public Documents Documents()
		{
			return m_documents;
		}

		public MailMerge MailMerge
		{
			get { return m_mailMerge; }
		}

		public void Activate()
		{
			m_documents.Activate((Document) this);
		}

		public void SaveAs2000(
			ref object aFileName, ref object anOption2, ref object anOption3, ref object anOption4,
			ref object anOption5, ref object anOption6, ref object anOption7, ref object anOption8,
			ref object anOption9, ref object anOption10, ref object anOption11)
		{
			// This stub writes the plain text and ignores the format argument, where Word saves in
			// the format it is given.
			File.WriteAllText((string) aFileName, m_text);
		}

		public void Close(
			ref object aSaveChanges, ref object anOption2, ref object anOption3)
		{
			// aSaveChanges is ignored here, so nothing is saved.
			m_documents.Close((Document) this);
		}

		public void PrintOut(
			ref object aBackground, ref object anOption2, ref object anOption3, ref object anOption4,
			ref object anOption5, ref object anOption6, ref object anOption7, ref object anOption8,
			ref object anOption9, ref object anOption10, ref object anOption11, ref object anOption12,
			ref object anOption13, ref object anOption14, ref object anOption15, ref object anOption16,
			ref object anOption17, ref object anOption18)
		{
			TextMerge.Print(m_documents.Application().ActivePrinter, m_text);
		}

		public void PrintOut2000(
			ref object aBackground, ref object anOption2, ref object anOption3, ref object anOption4,
			ref object anOption5, ref object anOption6, ref object anOption7, ref object anOption8,
			ref object anOption9, ref object anOption10, ref object anOption11, ref object anOption12,
			ref object anOption13, ref object anOption14, ref object anOption15, ref object anOption16,
			ref object anOption17, ref object anOption18)
		{
			TextMerge.Print(m_documents.Application().ActivePrinter, m_text);
		}
	}

	public class Document : _Document
	{
		public Document(Documents someDocuments, string aText) : base(someDocuments, aText)
		{
		}
	}

	public class MailMerge
	{
		private _Document m_document;
		private Hashtable m_fields;

		public MailMerge(_Document aDocument)
		{
			m_document = aDocument;
		}

		public void OpenDataSource(string aName,
			ref object aFormat, ref object anOption2, ref object anOption3, ref object anOption4,
			ref object anOption5, ref object anOption6, ref object anOption7, ref object anOption8,
			ref object anOption9, ref object anOption10, ref object anOption11, ref object anOption12,
			ref object anOption13, ref object anOption14, ref object anOption15)
		{
			m_fields = TextMerge.ReadDataSource(aName);
		}

		public void OpenDataSource2000(string aName,
			ref object aFormat, ref object anOption2, ref object anOption3, ref object anOption4,
			ref object anOption5, ref object anOption6, ref object anOption7, ref object anOption8,
			ref object anOption9, ref object anOption10, ref object anOption11, ref object anOption12,
			ref object anOption13)
		{
			m_fields = TextMerge.ReadDataSource(aName);
		}

		/// <summary>
		/// Merges to a new document, which becomes the active one.
		/// </summary>
		public void Execute(ref object aPause)
		{
			m_document.Documents().Add(TextMerge.Merge(m_document.Text(), m_fields));
		}
	}
}
