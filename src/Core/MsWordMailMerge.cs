/*
 * Runs a mail merge through Word COM automation: SetUp, then Merge, Print and TearDown. SetUp
 * launches a hidden Word, maps its version string to one of three version codes and writes the
 * merge data to a text file. On Word 2000 it also converts that file to .doc, then opens the
 * template. Merge attaches DataFilePath as the data source and executes the merge. Print and
 * TearDown act on word.ActiveDocument, so they work on whatever document is active after Merge.
 * The word, doc, wordVersion and DataFilePath fields carry state between these calls. A
 * COMException while opening files makes SetUp sleep and call itself again, up to a limit.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using Word = Microsoft.Office.Interop.Word;
using System.Diagnostics;
using GalvoZa.PccPlus.Service;

namespace GalvoZa.PccPlus.Core
{
	public class MsWordMailMerge : PccPlusMailMerge
	{
		/// <summary>
		/// Version codes stored in wordVersion that pick the API variant for each call.
		/// </summary>
		public const int Word2000 = 1;
		public const int Word2002 = 2;
		public const int Word2003 = 3;
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger("Core");

		/// <summary>
		/// Passed by reference for every optional COM argument left unset.
		/// </summary>
		protected object nil = Missing.Value;
		/// <summary>
		/// Booleans boxed as objects because the interop methods take arguments as ref object.
		/// </summary>
		protected object refTrue = true;
		protected object refFalse = false;

		private string _headerFilePath;
		private string _dataFilePath;
		protected string templateFilePath;

		protected Word.Application word;
		protected Word.Document doc;

		protected int wordVersion;
		
		/// <summary>
		/// Set on the first COM failure in SetUp. While set, each later SetUp kills Word processes
		/// and temp files first. Nothing here resets it to false.
		/// </summary>
		public bool InRetry = false;
		public int RetryCount = 0;

		public MsWordMailMerge()
		{
			
		}

		public string HeaderFilePath
		{
			get
			{
				return _headerFilePath;
			}
			set
			{
				_headerFilePath = value;
			}
		}

		public string DataFilePath
		{
			get
			{
				return _dataFilePath;
			}
			set
			{
				_dataFilePath = value;
			}
		}

		/// <summary>
		/// Kills every process named WINWORD on the machine, not just ones this class started. It
		/// then deletes files starting with "~" in the templates directory. Each phase has its own
		/// try, so a failure ends only that phase's loop and is only logged.
		/// </summary>
		public void CleanUpWordExeTemps(PccPlusInstallation anInstallation)
		{

			try
			{
				log.Debug("Begin WINWORD.EXE Kill");
				int word = 0;
				Process[] pList = Process.GetProcessesByName("WINWORD");
				foreach (Process p in pList)
				{
					p.Kill();
					++word;
				}
				log.Debug("End WINWORD.EXE Kill, " + word + " WINWORD.EXE processes killed");
			}
			catch (Exception ex)
			{
				log.Debug("Unabled to complete WINWORD.EXE", ex);
			}

			try
			{
				log.Debug("Begin removing tmp ~*.* files");
				int count = 0;
				string[] deleteTheseFiles = Directory.GetFiles(anInstallation.TemplatesPath(), "~*.*");
				foreach (string mstemp in deleteTheseFiles)
				{
					File.Delete(mstemp);
					++count;
				}
				log.Debug("End removing tmp ~.doc files, " + count + " temp ~*.* files removed");
			}
			catch (Exception ex)
			{
				log.Debug("Unabled to complete removing tmp files", ex);
			}
		}

		public override bool SetUp(PccPlusTemplate aTemplate)
		{
			// The cleanup runs when the installation enables it (true by default) or during a
			// retry. During a retry it also kills the Word instance the previous attempt left
			// open.
			if (aTemplate.Installation().m_cleanMsWord || InRetry)
			{
				CleanUpWordExeTemps(aTemplate.Installation());
			}

			Template(aTemplate);

			log.Debug("Open MS Word");
			word = new Word.ApplicationClass();
			word.Visible = false;
			word.DisplayAlerts = Word.WdAlertLevel.wdAlertsNone;
			log.Debug("Found MS Word version " + word.Version);

			// Matches on the version prefix: "9" is 2000, "10" is 2002 and "11" is 2003. Any other
			// version, such as "12.0", closes Word and throws.
			if (word.Version.StartsWith("9"))
			{
				wordVersion = Word2000;
			}
			else if (word.Version.StartsWith("10"))
			{
				wordVersion = Word2002;
			}
			else if (word.Version.StartsWith("11"))
			{
				wordVersion = Word2003;
			}
			else
			{
				log.Debug("Unable to Open MS Word");
				((Word._Application) word).Quit(ref refFalse, ref nil, ref nil);
				throw new Exception("Problem");
			}
			
			try
			{
				switch (wordVersion)
				{
					case Word2000:
					case Word2002:
					case Word2003:
						log.Debug("Writing merge data");
						// Overwrites DataFilePath with the path of the key-row-plus-value-row
						// file. Any write failure is rethrown as a GeneralError service exception.
						DataFilePath = MergeData().WriteDataWithHeaderFile(aTemplate);
						log.Debug("Wrote merge data to:  " + DataFilePath);
						break;
					default:
						log.Debug("Unsupport Word Version, unabhle to write merge files");
						break;
				}
			}
			catch (Exception ex)
			{
				throw new PccPlusPrintServiceException(ex.Message, (int) PccPlusResponseCodes.GeneralError);
			}

			object filename = Template().TemplatePath();

			try
			{
				switch (wordVersion)
				{
					case Word2000:
						log.Debug("Translating input data to doc format form Word2000");
						object origdataFile = DataFilePath;
						object dataFile = DataFilePath + ".doc";
						object _format = Word.WdSaveFormat.wdFormatDocument;

						// For Word 2000, the text data file is opened as a document and saved as a
						// .doc next to it, for example headdata.txt becomes headdata.txt.doc. The
						// text file is then deleted and DataFilePath points to the .doc.
						Word.Document mydoc = word.Documents.Open2000(
							ref origdataFile,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil);
						
						mydoc.SaveAs2000(
							ref dataFile,
							ref _format,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil);
						
						mydoc.Close(
							ref refFalse,
							ref nil,
							ref nil);
						
						if ( File.Exists( DataFilePath ) )
						{
							File.Delete( DataFilePath );
						}

						DataFilePath += ".doc";
						log.Debug("Translated input data to doc format form Word2000");

						filename = Template().TemplatePath();
						log.Debug("Opening Word2000 " + filename);
						doc = word.Documents.Open2000(
							ref filename,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil);
						break;
					case Word2002:
					case Word2003:
						log.Debug("Opening Word2002/2003 " + filename);
						// The seventh argument is Revert=true and the twelfth is Visible=false, so
						// the template opens in the hidden instance.
						doc = word.Documents.Open(
							ref filename,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref refTrue,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref refFalse,
							ref nil,
							ref nil,
							ref nil,
							ref nil);
						break;
				}
			}
			catch (System.Runtime.InteropServices.COMException cex)
			{
				// Retry trace with ComRetryMax 4: the first failure sets RetryCount to 1, and
				// later failures raise it to 5. The next failure sees 5 > 4, quits Word and
				// rethrows. That gives six attempts in all, each separated by ComRetryDelay
				// milliseconds.
				if (InRetry)
				{
					// in retry
					log.Debug("Word automation retry failed.");
					if (RetryCount > aTemplate.Installation().m_comRetryMax)
					{
						log.Debug("Ending word automation retries.");
						((Word._Application) word).Quit(ref refFalse, ref nil, ref nil);
						throw cex;
					}
				}
				else
				{
					InRetry = true;
					RetryCount = 0;
					log.Debug("Starting word automation retries");
				}
				RetryCount++;
				log.Debug("Retry " + RetryCount);
				Thread.Sleep(aTemplate.Installation().m_comRetryDelay);
				// Recursion restarts setup from the beginning, which relaunches Word and rewrites
				// the data file.
				return SetUp(aTemplate);
			}

			doc.Activate();
			word.Options.UpdateLinksAtOpen = true;
			word.Options.UpdateLinksAtPrint = true;
			log.Debug("Activated document");
			return true;
		}

		public override bool Merge()
		{
			// Re-reads the template path and stops with FILE_NOT_FOUND before touching Word if the
			// file is gone.
			templateFilePath = Template().TemplatePath();
			log.Debug("Merging data");
			if (! File.Exists(templateFilePath))
			{
				throw new PccPlusPrintServiceException("Can't find::" + templateFilePath, ExitPccPlusPrintProtocol.FILE_NOT_FOUND);
			}

			object objFormat;
			object objRevert;
			object objConfirmConversions;
			object res; // For unknown objects
			object objUseFormatting;
			object objConnection; // For unknown objects
			object objSQLStatement; // For unknown objects
			object objSQLStatement1; // For unknown objects
			object objSource;
			object objSubType;
			object objMergeSubType;

			// Both branches open DataFilePath as a text source positionally and then execute the
			// merge. Only Word 2002/2003 passes a merge subtype and keeps a copy of the data on
			// failure.
			switch(wordVersion)
			{
				case Word2000:
					objFormat = Word.WdOpenFormat.wdOpenFormatText;
					objRevert = refFalse;
					objConfirmConversions = refTrue;
					res = refFalse;
					objUseFormatting = refFalse;
					objConnection = nil;
					objSQLStatement = nil;
					objSQLStatement1= refFalse;
					objSource= nil;
					objSubType = nil;
					//Open data source using Word file format
					log.Debug("Merging data with MS Word 2000:  " + DataFilePath);
					((Word._Document) word.ActiveDocument).MailMerge.OpenDataSource2000(
						DataFilePath,
						ref objFormat,
						ref objRevert,
						ref objConfirmConversions,
						ref res,
						ref objUseFormatting,
						ref objConnection,
						ref objSQLStatement,
						ref objSQLStatement1,
						ref objSource,
						ref objSubType,
						ref nil,
						ref nil,
						ref nil);
					((Word._Document) word.ActiveDocument).MailMerge.Execute(ref nil);
					log.Debug("Merging MS Word 2000 executed");
					break;
				case Word2002:
				case Word2003:
					objFormat = Word.WdOpenFormat.wdOpenFormatText; 
					objRevert = refFalse;
					objConfirmConversions = refTrue;
					res = refFalse;
					objUseFormatting = refFalse;
					objConnection = nil;
					objSQLStatement = nil;
					objSQLStatement1= refFalse;
					objSource= nil;
					objSubType = nil;
					objMergeSubType = Word.WdMergeSubType.wdMergeSubTypeOther;
					log.Debug("Merging data with MS Word 2002/2003:  " + DataFilePath);

					try
					{
						((Word._Document) word.ActiveDocument).MailMerge.OpenDataSource(
							DataFilePath,
							ref objFormat,
							ref objRevert,
							ref objConfirmConversions,
							ref res,
							ref objUseFormatting,
							ref objConnection,
							ref objSQLStatement,
							ref objSQLStatement1,
							ref objSource,
							ref objSubType,
							ref nil,
							ref nil,
							ref nil,
							ref nil,
							ref objMergeSubType);
					}
					catch (Exception ex)
					{
						// copy the file befor we throw the exception
						try
						{
							// Before the original exception is rethrown, the data file is copied
							// to a name ending in the current tick count so it survives teardown.
							// If the copy itself fails, the exception thrown wraps the copy
							// failure instead.
							File.Copy(DataFilePath, (DataFilePath + DateTime.Now.Ticks) );
						}
						catch (Exception ex2)
						{
							throw new Exception("Unable to copy debug head date",ex2);
						}
						throw ex;

					}
					((Word._Document) word.ActiveDocument).MailMerge.Execute(ref nil);
					log.Debug("Merging MS Word 2002/2003 executed");
					break;
			}
			return true;
		}

		public override void Print(Printer aPrinter)
		{
			// The printer must be selected on the Word application before PrintOut, which always
			// prints the active document.
			word.ActivePrinter = aPrinter.Descriptor();

			switch(wordVersion)
			{
				case Word2000:
					log.Debug("Printing MS Word 2000");
					((Word._Document) word.ActiveDocument).PrintOut2000(
						ref refFalse,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil);
					log.Debug("Printed MS Word 2000");
					break;
				case Word2002:
				case Word2003:
					log.Debug("Printing MS Word 2002/2003");
					((Word._Document) word.ActiveDocument).PrintOut(
						ref refFalse,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil,
						ref nil);
					log.Debug("Printed MS Word 2002/2003");
					break;

			}
		}

		public override bool TearDown()
		{
			log.Debug("Closing MS Word document");
			((Word._Document) word.ActiveDocument).Close(ref refFalse, ref nil, ref nil);
			log.Debug("Quiting MS Word");
			((Word._Application) word).Quit(ref refFalse, ref nil, ref nil);
			try
			{
				// The merge files are removed only outside debug mode, after a 250 ms pause. Any
				// failure here is logged and TearDown still returns true.
				if ( Template().Installation().IsDebugMode() == false )
				{
					Thread.Sleep(250);
					if ( File.Exists( HeaderFilePath ) )
					{
						File.Delete( HeaderFilePath );
					}

					if (File.Exists( DataFilePath ) )
					{
						File.Delete( DataFilePath );
					}
				}
			
			}
			catch (Exception trashit)
			{
				log.Debug("Trying to clean up", trashit);
			}
			return true;
		}
	}
}
