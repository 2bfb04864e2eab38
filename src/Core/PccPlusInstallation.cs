/*
 * Holds the service settings that XmlSerializer reads from and writes to an XML document, and acts
 * as the factory for templates, sessions, socket servers, mail merges and requests. Public fields
 * marked XmlAttribute or XmlArray are persisted. The application path, storage path and sticky-job
 * table live only in memory. Printer selection uses the printer groups plus a "sticky" table that
 * maps a reference string to its last completed PrintJob. That table sends later jobs for the same
 * reference to the same printer, and it is pruned by age once it reaches a size ceiling.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using GalvoZa.PccPlus.Service;
using log4net;

namespace GalvoZa.PccPlus.Core
{	
	[XmlRoot("PccPlusService",Namespace="",IsNullable=false)]
	public class PccPlusInstallation
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger("Core");

		/// <summary>
		/// Persisted as a PrintGroups element with one PrinterGroup child per entry. This list is
		/// the only place the group lookups search.
		/// </summary>
		[XmlArrayItem("PrinterGroup",typeof(PrinterGroup))][XmlArray("PrintGroups")]
		public ArrayList m_printerGroups = new ArrayList();
		
		[XmlAttribute("AutoStart")]
		public bool m_autoStart = false;
		
		[XmlAttribute("VerboseLogging")]
		public bool m_verboseLogging = false;

		[XmlIgnore]
		private string m_applicationPath;
		
		/// <summary>
		/// Entry count at which JobComplete starts pruning the sticky-job table.
		/// </summary>
		[XmlAttribute("StickyJobVacuumCeiling")]
		public int m_stickyJobVacuumCeiling = 2000;

		/// <summary>
		/// Sticky jobs older than this are dropped when a prune runs.
		/// </summary>
		[XmlAttribute("StickyJobVacuumAgeInHours")]
		public int m_stickyJobVacuumAgeInHours = 4;
		
		[XmlAttribute("CleanMsWord")]
		public bool m_cleanMsWord = true;

		[XmlAttribute("SaveToDirectory")]
		public string m_saveToDirectory = @"c:\";
		
		[XmlAttribute("ServicePort")]
		public int m_servicePort = 5143;
		
		/// <summary>
		/// Word automation retry limit and delay in milliseconds, read by MsWordMailMerge.SetUp.
		/// </summary>
		[XmlAttribute("ComRetryMax")]
		public int m_comRetryMax = 4;
		
		[XmlAttribute("ComRetryDelay")]
		public int m_comRetryDelay = 2000;
		
		[XmlIgnore]
		private string m_storagePath = "";
		
		/// <summary>
		/// Reference string to last PrintJob. Only this process holds it, and it is empty after
		/// every load.
		/// </summary>
		[XmlIgnore]
		private Hashtable _stickyPrinters = new Hashtable();
		
		public PccPlusInstallation(){}
		
		private void StoragePath(string aString)
		{
			m_storagePath = aString;
		}

		public bool SaveToDocument(string anXmlFile)
		{
			log.Debug("Saving settings to" + anXmlFile);
			StoragePath(anXmlFile);
			return SaveToDocument();
		}

		public log4net.ILog Log()
		{
			return log;
		}

		/// <summary>
		/// Serializes to the path last set by a load or a save. Any failure, including an empty
		/// path, is logged and returned as false rather than thrown.
		/// </summary>
		public bool SaveToDocument()
		{
			TextWriter writer = null;
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(PccPlusInstallation));
				writer = new StreamWriter(m_storagePath);
				serializer.Serialize(writer,this);
				log.Debug("Saved settings to" + m_storagePath);
				return true;
			}
			catch (Exception ex)
			{
				log.Debug("Unable to save settings to" + m_storagePath, ex);
				return false;
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Returns null instead of throwing when the file is missing or invalid. The reader ignores
		/// DTDs and has no resolver, so external entities are not fetched. On success, the stored
		/// path is kept so the parameterless SaveToDocument writes back to the same file.
		/// </summary>
		public static PccPlusInstallation LoadFromDocument(string XMLFilePathName)
		{
			TextReader reader = null;
			try
			{
				log.Debug("Reading settings from" + XMLFilePathName);
				XmlSerializer serializer = new XmlSerializer(typeof(PccPlusInstallation));
				reader = new StreamReader(XMLFilePathName);
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Ignore;
				settings.XmlResolver = null;
				PccPlusInstallation installation = (PccPlusInstallation) serializer.Deserialize(XmlReader.Create(reader, settings));
				installation.StoragePath(XMLFilePathName);
				return installation;
			}
			catch (Exception ex)
			{
				log.Debug("Unable to load settings to" + XMLFilePathName, ex);
				return null;
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// ApplicationPath is not serialized and must be set after loading. Otherwise this returns
		/// "\\data".
		/// </summary>
		public string ResourcePath()
		{
			return ApplicationPath() + "\\data";
		}


		/// <summary>
		/// Only the exact, case-sensitive name "pedb" adds a plugin. Other names are logged and
		/// skipped, so the collection can be empty.
		/// </summary>
		public PccTemplatePlugIn CreatePlugIn(string[] plugInNames)
		{
			PccPlugPlugInCollection pluginCollection = new PccPlugPlugInCollection();

			foreach(string nextString in plugInNames)
			{
				log.Debug("Building Plugins:  " + nextString);
			}

			foreach(string nextString in plugInNames)
			{
				if ("pedb".Equals(nextString))
				{
					pluginCollection.AddPlugIn(new GalvoZa.PccPlus.Extensions.Pedb());
				}
			}
			return pluginCollection;
		}

		public string DocumentPath()
		{
			return m_storagePath;
		}
 
		public PccTemplatePlugIn CreateDefaultTemplatePlugIn()
		{
			return new PccDefaultFormProcessor();
		}

        public PccPlusTemplate CreateTemplate(string aTemplateName)
		{
			PccPlusTemplate result = new PccPlusTemplate(this);
			result.Name( aTemplateName );

            log.Debug("Created Template:  " + aTemplateName);
			return result;
		}

		public virtual Service.PccPlusSession CreateSession()
		{
			log.Debug("Created Session");
			return new Service.PccPlusSession(this);
		}
		
		public int ServicePort()
		{
			return m_servicePort;
		}
		
		public virtual SocketServer CreateSocketServer()
		{
			SocketServer result = new SocketServer(this);
			log.Debug("Created SocketServer");
			return result;
		}

		/// <summary>
		/// Chooses the merge engine by extension, ignoring case: ".doc" gets Word and ".pub" gets
		/// Publisher. Any other extension throws.
		/// </summary>
		public virtual PccPlusMailMerge CreateMailMerge(string aTemplateFileName)
		{
			string lower = aTemplateFileName.ToLower();
			log.Debug("Creating MailMerge for " + aTemplateFileName);
			if (lower.EndsWith(".doc"))
			{
				log.Debug("Created MsWordMailMerge for " + aTemplateFileName);
				return new MsWordMailMerge();
			}

			if (lower.EndsWith(".pub"))
			{
				log.Debug("Created MsPublisherMailMergefor " + aTemplateFileName);
				return new MsPublisherMailMerge();
			}

			log.Debug("Unable to create MailMerge for " + aTemplateFileName);
			throw new Exception("Mail Merge Document Type not supported :: " + lower);

		}

		/// <summary>
		/// The first piece names the request. A location is taken only when there are exactly two
		/// pieces, so with three or more it stays "". No pieces or an unknown name gives a
		/// NoOpServiceRequest.
		/// </summary>
		public virtual ServiceRequest CreateRequest(string anRpmsString)
		{
			string[] peices = RpmsString.CarrotPeices(anRpmsString);
			string name = "";
			string location = "";
			bool result = false;

			if (log.IsDebugEnabled)
			{
				log.Debug("Creating Request: " + anRpmsString);
			}
			
			if (peices.Length == 0)
			{

				log.Debug("NoOpServiceRequest service created");
				return new NoOpServiceRequest(this);
			}

			name = peices[0];
			result = false;

			if ( peices.Length == 2 )
			{
				location = peices[1];
			}

			if (PccPlusProtocol.PRINT_GRP_SYNC.Equals(name))
			{
				log.Debug("PrintGroupSyncRequest service created");
				return new PrintGroupSyncRequest( this );
			}
	
			if (PccPlusProtocol.TEMPLATE_SYNC.Equals(name))
			{
				log.Debug("TemplateSyncRequest service created");
				return new TemplateSyncRequest( this );
			}
	
			if (PccPlusProtocol.ABOUT.Equals(name))
			{
				log.Debug("AboutRequest service created");
				return new PccPlusApplicationStatusRequest( this );
			}

			if (PccPlusProtocol.FILE_SEND.Equals(name))
			{
				log.Debug("FileSendRequest service created");
				return new FileSendRequest( this, location );
			}

			if (PccPlusProtocol.PRINT_FORM.Equals(name))
			{
				log.Debug("FormPrintRequest service created");
				if (result == false)
				{
					return new FormPrintRequestV25( this, location );
				}
				return new FormPrintRequest( this, location );
			}
			log.Debug("Unsupported request");
			return new NoOpServiceRequest( this );
		}

		

		public PrinterGroup CreatePrinterGroup(string aName, string aCode)
		{
			log.Debug("Create Printer Group:  " + aName + " ," + aCode);
			return new PrinterGroup(aName,aCode);
		}

		public Printer CreatePrinter(string aString)
		{
			log.Debug("Create Printer:  " + aString);
			return new Printer(aString);
		}
	
		public string DataPath()
		{
			return ApplicationPath() + "\\data";
		}
	
		public string TemplatesPath()
		{
			return ApplicationPath() + "\\templates";
		}
	
		public string ExpandTempateFileName(string aFileName)
		{
			return TemplatesPath() + "\\" + aFileName;
		}
	
		public ArrayList TemplateFiles()
		{
			ArrayList result = new ArrayList();
			
			// Returns bare file names, for example "invoicetemplate.doc", not full paths.
			foreach (string next in Directory.GetFiles(TemplatesPath(),"*template.doc"))
			{
				result.Add( Path.GetFileName(next) );
			}

			return result;
		}
	
		public string ApplicationPath()
		{
			return m_applicationPath;
		}

		public void ApplicationPath(string aString)
		{
			m_applicationPath = aString;
		}

		public ArrayList Templates()
		{
			ArrayList result = new ArrayList();

			foreach(string next in TemplateFiles())
			{
				result.Add( CreateTemplate(next) );
			}

			return result;
		}

		/// <summary>
		/// Returns the first group in list order whose printers include aPrinter, or null.
		/// </summary>
		public PrinterGroup PrintersGroup(Printer aPrinter)
		{
			foreach (PrinterGroup next in PrinterGroups())
			{
				if ( next.Printers().Contains(aPrinter) )
					return next;
			}
			return null;
		}

		/// <summary>
		/// Chooses a printer from the named group, excluding ignoreThesePrinters. If this
		/// reference's last job went to a printer in the same group, only that printer may be used.
		/// It must still be in the group, not ignored, and available, otherwise this throws. With
		/// no usable sticky job, it returns the first printer that is both installed and available,
		/// and throws when none is.
		/// </summary>
		public Printer FindServicingPrinter(string groupName, string referenceString, ArrayList ignoreThesePrinters) 
		{
			PrinterGroup group = FindPrinterGroup(groupName);

			log.Debug("Find Servicing Printer");

			if (group == null)
			{
				throw new PccPlusPrintServiceException("No group named " + groupName,ExitPccPlusPrintProtocol.GROUP_NOT_FOUND);
			}

			// Copying the list keeps the Remove calls below from changing the group itself.
			ArrayList availablePrinters = new ArrayList( group.Printers() );

			foreach (Printer nextPrinter in ignoreThesePrinters)
			{
				availablePrinters.Remove( nextPrinter );
			}

			PrintJob lastJob = LastJob(referenceString);

			if (lastJob != null)
			{
				PrinterGroup aGroup = PrintersGroup(lastJob.Printer()); 
				// A sticky job is discarded when its printer now belongs to no group or to a
				// different group, so selection falls back to the first-available search.
				if (aGroup == null)
				{
					// attempt to print to a printer that is not in a group.  
					lastJob = null;
				}
				else if ( ! aGroup.GroupId().Equals( groupName ) )
				{
					lastJob = null;
				}
			}
			
			if (lastJob == null)
			{
				if (availablePrinters.Count == 0)
				{
					throw new PccPlusPrintServiceException("No printer available.",ExitPccPlusPrintProtocol.NO_PRINTER_AVAILABLE);
				}

				foreach(Printer nextPrinter in availablePrinters)
				{
					if (nextPrinter.IsInstalled() && nextPrinter.IsAvailableToPrint() )
					{
						return nextPrinter;
					}					
				}

				throw new PccPlusPrintServiceException("No printer available.", ExitPccPlusPrintProtocol.NO_PRINTER_AVAILABLE);
			}

			if ( availablePrinters.Contains( lastJob.Printer() ) )
			{
				Printer printerCheck = lastJob.Printer();
				if (! printerCheck.IsAvailableToPrint())
				{
					throw new PccPlusPrintServiceException("Printer available.", ExitPccPlusPrintProtocol.SAME_PRINTER_NOT_AVAILABLE);
				}
				return printerCheck;
			}

			throw new PccPlusPrintServiceException("Same printer not available.", ExitPccPlusPrintProtocol.NO_PRINTER_AVAILABLE);

		}

		public PrinterGroup FindPrinterGroup(string aString)
		{
			log.Debug("Find Printer Group");

			foreach (PrinterGroup next in PrinterGroups())
			{
				if ( next.GroupId().Equals(aString) )
				{
					return next;
				}
			}
			return null;
		}

		public PrintJob LastJob(string referenceString)
		{
			if ( _stickyPrinters.ContainsKey(referenceString) )
			{
				log.Debug("Found last job: " + referenceString);
				return _stickyPrinters[ referenceString ] as PrintJob;
			}
			return null;
		}

		/// <summary>
		/// Prunes before storing, then overwrites any earlier job for the same reference, so only
		/// the latest job per reference is kept.
		/// </summary>
		public void JobComplete(PrintJob aJob)
		{
			VacuumStickyPrinters();
			_stickyPrinters[ aJob.ReferenceString() ] = aJob;
			log.Debug("Set last job: " + aJob.ReferenceString());
		}

		private void VacuumStickyPrinters()
		{
			// Runs only at or above the ceiling. With the default of 2000, the first 1999 entries
			// are never pruned.
			if (_stickyPrinters.Count < m_stickyJobVacuumCeiling)
			{
				return;
			}
			
			log.Debug("Vacuumming Jobs: " + _stickyPrinters.Count );
			
			long now = System.DateTime.Now.Ticks;
			// Converts hours to 100-ns ticks. The default 4 hours is 14400 seconds, or
			// 144,000,000,000 ticks.
			long agedOutAt = m_stickyJobVacuumAgeInHours * 60 * 60;
			agedOutAt *= 10000000;
			
			ICollection values = _stickyPrinters.Values;
			// The table is rebuilt from the old values, keeping only jobs younger than the cutoff,
			// rather than removing entries during enumeration.
			_stickyPrinters = new Hashtable();

			foreach (PrintJob aJob in values)
			{
				if ( ( now - aJob.TimeStamp().Ticks ) < agedOutAt )
				{
					_stickyPrinters[aJob.ReferenceString()] = aJob;
				}
			}
			log.Debug("Vacuumming done, sticky jobs remaining: " + _stickyPrinters.Count );

		}

		public void AddPrinterGroup(PrinterGroup aGroup)
		{
			m_printerGroups.Add(aGroup);
		}

		public void RemovePrinterGroup(PrinterGroup aGroup)
		{
			m_printerGroups.Remove(aGroup);
		}

		public ArrayList PrinterGroups()
		{
			return m_printerGroups;
		}

		public ArrayList PrintJobs()
		{
			return new ArrayList();
		}

		public bool IsDebugMode()
		{
			return true;
		}




	}
}
