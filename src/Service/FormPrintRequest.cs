/*
 * Handles one form print request read from a connection. Process reads the announced number of
 * characters, and ParseRequest splits them on carets and builds the merge data list by pairing the
 * header file's first-line field names with the request pieces. Process then creates the template,
 * plug-in and mail merge and drives them in a fixed order: form setup, merge setup, merge, merge
 * teardown, print setup, print if required, and form teardown. A merge that was created is torn
 * down even when a step fails, and exceptions are rethrown as PccPlusPrintServiceException with a
 * response code.
 */
using System;
using System.IO;
using System.Text;
using GalvoZa.PccPlus.Core;
using log4net;

namespace GalvoZa.PccPlus.Service
{
	public class FormPrintRequest : ServiceRequest	
	{
		protected int m_mergeDataLength;
		protected string m_templateFileName;
		protected PccPlusTemplate m_template;
		protected MergeDataList m_mergeDataList;
		protected string m_headerFile;
		protected string m_templateFile;
		protected string m_documentFile;
		protected string m_dataFile;
		protected bool m_doSaveAsHtml;
		protected string patientNumber;
		protected string [] visitInfo;
		protected string printerGroupName;
		protected string [] printerGroupInfo;
		protected string visitId;
		protected string [] requestPeices;
		protected string [] plugInNames;
		protected string[] _mergeData;
		protected string templateName;
		
		public FormPrintRequest(PccPlusInstallation anInstallation)
			: base(anInstallation)
		{}

		/// <summary>
		/// A length text that does not parse sets -1, which Process rejects as a data start error.
		/// </summary>
		public FormPrintRequest(PccPlusInstallation anInstallation, string lenghtOfData)
			: base(anInstallation)
		{
			try
			{
				m_mergeDataLength = int.Parse(lenghtOfData);
			}
			catch (Exception)
			{
				m_mergeDataLength = -1;
			}
		}

		public override int Process(PccPlusConnection aConnection)
		{
			PccPlusMailMerge docMerge = null;
			try
			{
				
				// A zero or negative length, including the -1 from an unparsable length, returns
				// before anything is read from the connection.
				if(m_mergeDataLength <= 0)
				{
					return (int) PccPlusResponseCodes.DataStartError;
				}

				string printRequest = aConnection.ReadRequest(m_mergeDataLength);

				if(printRequest.Length == 0)
				{
					return (int) PccPlusResponseCodes.DataStartError;
				}

				if (! ParseRequest(printRequest))
				{
					return (int) PccPlusResponseCodes.DataStartError;
				}
           	  	PccPlusTemplate pccPlusTmpl = Installation().CreateTemplate(templateName);
				// The plug-in is built from the names in the request, and it receives the template
				// before the merge is created.
				PccTemplatePlugIn plugIn = Installation().CreatePlugIn(plugInNames);

				plugIn.FormSetup(pccPlusTmpl);
				docMerge = Installation().CreateMailMerge(pccPlusTmpl.TemplateFileName());
				docMerge.MergeData(m_mergeDataList);
				// MergeSetup runs after the merge data is attached and before SetUp and Merge, so
				// a plug-in can read fields and prepare files that the merge then uses.
				plugIn.MergeSetup(docMerge);
				docMerge.SetUp(pccPlusTmpl);
				docMerge.Merge();
				plugIn.MergeTearDown(docMerge);
				// PrintSetup runs even when RequiresPrint is false, but PrintTearDown runs only
				// after printing.
				plugIn.PrintSetup();
				if (plugIn.RequiresPrint())
				{
					docMerge.Print((Printer) null);
					plugIn.PrintTearDown();
				}
				plugIn.FormTearDown();

				return (int) PccPlusResponseCodes.Success;
			}
			catch (System.Runtime.InteropServices.COMException exc)
			{
				// COM failures map to the external print program code; every other exception is
				// rethrown with code -9.
				throw new PccPlusPrintServiceException(exc.Message, (int) PccPlusResponseCodes.ExternalPrintProgramError);
			}
			catch (Exception exc)
			{
				throw new PccPlusPrintServiceException(exc.Message, -9);
			}
			finally
			{
				if (docMerge != null)
				{
					docMerge.TearDown();
				}
			}
		}

		protected virtual bool ParseRequest(string aString)
		{
			// At least four caret pieces are needed: the header name, the template name,
			// percent-separated plug-in names, and printer and visit data at 3, which is split
			// both by percent and by semicolon.
			requestPeices = RpmsString.CarrotPeices(aString);
			
			if (requestPeices.Length < 4)
			{
                return false;
			}

			m_headerFile = requestPeices[0];
			templateName = requestPeices[1];
			plugInNames = RpmsString.PercentPeices(requestPeices[2]);
			printerGroupInfo = RpmsString.PercentPeices(requestPeices[3]);
			visitInfo = RpmsString.SemiColonPeices(requestPeices[3]);
			// The whole piece array, including the first four pieces, is kept as merge data.
			MergeData(requestPeices);
			// The header file's first line names the pieces, as in a header-file request.
			m_template = Installation().CreateTemplate(templateName);
			m_template.HeaderName(m_headerFile);
			m_mergeDataList = new MergeDataList();
			// The header file must have at least one line, or indexing its first line throws. A
			// header name that resolves outside the templates folder also throws here, and
			// Process's catch reports both cases.
			m_mergeDataList.AddAll(RpmsString.CarrotPeices(File.ReadAllLines(m_template.HeaderPath())[0]), requestPeices);
            
			return true;
		}

		protected virtual string WriteHeaderFile(PccPlusTemplate aTemplate)
		{
			// The name joins the template name with the current file time, and the header copy
			// overwrites any existing file with that name.
			string fileName = aTemplate.ResourcePath() + @"\" + aTemplate.Name() + ".job.head." + DateTime.Now.ToFileTime() + @".txt";
    		
			File.Copy(aTemplate.HeaderPath(), fileName, true);
            
			return fileName;
		}

		protected virtual string WriteDataFile(PccPlusTemplate aTemplate)
		{
			string fileName = aTemplate.ResourcePath() + @"\" + aTemplate.Name() + ".job.data." + DateTime.Now.ToFileTime() + @".txt";
			StreamWriter writer = new StreamWriter(fileName);
			bool firstPass = true;
			
			foreach (string s in MergeData())
			{
				if (firstPass)
				{
					firstPass = false;
				}
				else
				{
					writer.Write("^");
				}
				writer.Write(s);
			}
			writer.WriteLine("");
			
			// The second line holds one caret fewer than there are pieces, so 4 pieces give "^^^".
			StringBuilder builder = new StringBuilder(MergeData().Length - 1);
			builder.Append('^', MergeData().Length - 1);
			
			writer.WriteLine(builder.ToString());
			writer.Close();
			
			return fileName;
		}
		
		protected virtual string[] MergeData()
		{
			return _mergeData;
		}
		
		protected virtual void MergeData(string[] someData)
		{
			_mergeData = someData;
		}
	}
}
