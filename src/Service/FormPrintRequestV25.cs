/*
 * Handles a print request by parsing its merge data, running a mail merge on the template and,
 * when a plug-in asks for it, printing the result and recording the job. Process reads the request
 * text from the connection and hands it to ParseRequest. ParseRequest fills the merge data list,
 * the template, the patient number and the printer group name, which Process then uses. Process
 * drives the plug-in and the mail merge through a fixed sequence: form setup, merge setup, merge,
 * print setup, an optional print, then teardown in reverse. Failures are logged and rethrown as
 * PccPlusPrintServiceException carrying a response code.
 */
using System;
using System.IO;
using System.Data;
using System.Xml.XPath;
using System.Collections;
using System.Text;
using GalvoZa.PccPlus.Core;
using log4net;

namespace GalvoZa.PccPlus.Service {
	public class FormPrintRequestV25 : FormPrintRequest { 
		public FormPrintRequestV25(PccPlusInstallation anInstallation, string lenghtOfData) : base(anInstallation, lenghtOfData)  {}

		/// <summary>
		/// Returns a PccPlusResponseCodes value. It returns DataStartError for a non-positive
		/// length, empty text or a failed parse, and Success once every step has run.
		/// </summary>
		public override int Process(PccPlusConnection aConnection) {
			log.Debug("Process FormPrintRequestV25");
			PccTemplatePlugIn processor = null;
			PccPlusMailMerge mailMerge = null;
			if (m_mergeDataLength <= 0) {
				return (int) PccPlusResponseCodes.DataStartError;
			} try {
				string requestString = aConnection.ReadRequest(m_mergeDataLength);
				if (requestString.Length == 0) {
					return (int) PccPlusResponseCodes.DataStartError;
				} if (! ParseRequest(requestString)) {
					return (int) PccPlusResponseCodes.DataStartError;
				}
				// The plug-in list is reset on each request, so a "pedb" entry left from an
				// earlier request does not carry over.
				plugInNames = new String[0];	
				AddPedbPlugSpecificationInIfRequired();
				log.Debug("Creating Plugins"); 
				processor = Installation().CreatePlugIn(plugInNames);		
				log.Debug("Creating IlcFormsObjectDataFile"); 
				// The object data file is written before any plug-in setup call, so it already
				// exists when FormSetup runs.
				CopyMergeDataToIlcFormsObjectDataFile();		
				log.Debug("Processor FormSetup");
				processor.FormSetup(m_template);
				log.Debug("Creating MailMerge");
				mailMerge  = Installation().CreateMailMerge(m_template.TemplateFileName());
				mailMerge.MergeData(m_mergeDataList);
				log.Debug("Processor MergeSetup");
				processor.MergeSetup(mailMerge);
				log.Debug("MailMerge Setup");
				mailMerge.SetUp(m_template);
				log.Debug("MailMerge Merge");
				mailMerge.Merge();		
				log.Debug("Processor PrintSetup");
				processor.PrintSetup();
				// Finding a printer, printing and completing the job only happen when the plug-in
				// asks for a print; the merge and form teardowns run either way.
				if (processor.RequiresPrint()) {
					ArrayList printerErrors = new ArrayList();
					log.Debug("Finding Printer");
					Printer printer = Installation().FindServicingPrinter(printerGroupName, patientNumber, printerErrors);
					log.Debug("MailMerge Print");
					mailMerge.Print(printer);
					PrintJob job = new PrintJob(printer, patientNumber);
					log.Debug("Competing Job");
					Installation().JobComplete(job);
					log.Debug("Processor PrintTearDown");
					processor.PrintTearDown();
				} log.Debug("Processor MergeTearDown");
				processor.MergeTearDown(mailMerge);
				log.Debug("Processor FormTearDown");
				processor.FormTearDown();
				return (int) PccPlusResponseCodes.Success;
			} catch (System.Runtime.InteropServices.COMException comException) {
			    log.Debug("Failed to process due to COM problem.", comException);
				throw new PccPlusPrintServiceException(comException.Message, (int) PccPlusResponseCodes.ExternalPrintProgramError);
			} catch (PccPlusPrintServiceException e) {
				throw new PccPlusPrintServiceException(e.Message, e.ErrorCode());
			} catch (System.Reflection.ReflectionTypeLoadException e) {
				StringBuilder buffer = new StringBuilder();
				buffer.Append(e);
				buffer.Append("\n\n");
				// Each loader exception is added to the log text, because the outer exception
				// alone does not show which types failed to load.
				foreach (Exception loaderException in e.LoaderExceptions) {
					buffer.Append(loaderException);
					buffer.Append("\n\n");
				} log.Debug("Failed to load assembly :" + buffer.ToString());
				throw new PccPlusPrintServiceException(e.Message, (int) PccPlusResponseCodes.GeneralError);
			} catch (Exception e) {
				StringBuilder buffer = new StringBuilder();
				buffer.Append(e);
				buffer.Append("\n\n");
				Exception inner = e.InnerException;
				for (; inner != null; inner = inner.InnerException) {
					buffer.Append(inner);
					buffer.Append("\n\n");
				} log.Debug("Failed to process:" + buffer.ToString());
				throw new PccPlusPrintServiceException(e.Message, (int) PccPlusResponseCodes.GeneralError);
			} finally {
				if (mailMerge != null) {
					mailMerge.TearDown();
				}
			}
		}
		
		private void AddPedbPlugSpecificationInIfRequired() {	
			// A non-blank "b1" value selects the "pedb" plug-in; a blank one leaves the list
			// empty.
			if (m_mergeDataList.GetCaseInsensitive("b1").Trim().Length > 0) {
				plugInNames = new String[] { "pedb" };
			}
		}
		
		private void CopyMergeDataToIlcFormsObjectDataFile() { 
			// Fields 509 and 1255 carry the "b1" and "u90" values into a file with a fixed name
			// under the resource path. Each request rewrites this file.
			StreamWriter dataWriter = new StreamWriter(Installation().ResourcePath() + "\\" + "ILCFormsObjectData.txt");
			MergeDataList xferData = new MergeDataList();
			xferData.Put(509, "Ped Data", m_mergeDataList.GetCaseInsensitive("b1"));
			xferData.Put(1255, "OCX Data", m_mergeDataList.GetCaseInsensitive("u90"));
			xferData.WriteValues(dataWriter);
			dataWriter.Close();
		}

		/// <summary>
		/// Takes one of two formats, depending on whether the text contains the character with byte
		/// value 30.
		/// </summary>
		protected override bool ParseRequest(string aString) {
			byte[] fieldSeperator = new byte[] {30};
			char[] charSeperator = Encoding.ASCII.GetChars(fieldSeperator);
			
			if (aString.IndexOfAny(charSeperator) == -1) {
				// Only the first line is used. Piece 0 names the header, piece 1 names the
				// template, and the first line of the header file gives the keys that are matched
				// with the pieces.
				string[] requestLines =  aString.Split('\n');
				requestPeices = RpmsString.CarrotPeices(requestLines[0].Trim());
				if (requestPeices.Length < 2) {
					return false;
				}
				m_template = Installation().CreateTemplate(requestPeices[1]);
				m_template.HeaderName(requestPeices[0]);
				StreamReader headerReader = new StreamReader(m_template.HeaderPath());
				string headerFileLine1 = headerReader.ReadLine();
				headerReader.Close();	
				string[] headerKeys  =  RpmsString.CarrotPeices(headerFileLine1);
				m_mergeDataList = new MergeDataList();
				m_mergeDataList.AddAll(headerKeys, requestPeices);
			}  else {
				m_mergeDataList = new MergeDataList();
				String noCRRequestString = aString.Replace("\r\n", "");
				
				// Each piece must hold exactly one separator, splitting it into a key and a value.
				// Any other count throws DataStartError.
				String[] keyValuePairs = RpmsString.CarrotPeices(noCRRequestString);
				foreach (String keyValuePair in keyValuePairs) {
					String[] pair = keyValuePair.Split(charSeperator);
					if (pair.Length != 2) {
						throw new PccPlusPrintServiceException("Two many keyValue peices", (int) PccPlusResponseCodes.DataStartError);
					} m_mergeDataList.Add(pair[0].Trim(), pair[1].Trim());
				}
			} 
			printerGroupInfo = RpmsString.PercentPeices(m_mergeDataList.GetCaseInsensitive("group"));
			visitInfo = RpmsString.SemiColonPeices(m_mergeDataList.GetCaseInsensitive("printer"));
			// Both formats end here, and this template from the "template" key replaces any
			// template created above.
			m_template = Installation().CreateTemplate(m_mergeDataList.GetCaseInsensitive("template") );
			// The patient number is the first piece of "printer", and the group name is the last
			// piece of "group".
			patientNumber = visitInfo[0];
			printerGroupName = printerGroupInfo[printerGroupInfo.Length - 1];
			return true;
		}


		protected override string WriteHeaderFile(PccPlusTemplate aTemplate) {
			// The file time in the name gives each call its own header file, and the matching data
			// file holds the values in place of the keys.
			string fileName =   aTemplate.ResourcePath() + "\\" + aTemplate.Name() + ".job.head." + DateTime.Now.ToFileTime() + ".txt";
			StreamWriter writer = new StreamWriter(fileName);
			m_mergeDataList.WriteKeys(writer);
			writer.Close();
			return fileName;
		}

		protected override string WriteDataFile(PccPlusTemplate aTemplate) {
			string fileName = aTemplate.ResourcePath() + "\\" + aTemplate.Name() + ".job.data." + DateTime.Now.ToFileTime() + ".txt";
			StreamWriter writer = new StreamWriter(fileName);
			m_mergeDataList.WriteValues(writer);
			writer.Close();
			return fileName;
		}
		private static readonly ILog log = LogManager.GetLogger("WorkflowSteps");
	}// FormPrintRequestV25
}// Service
