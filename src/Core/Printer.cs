/*
 * Represents one printer by name and checks, through the Windows spooler API and WMI, whether it
 * exists and can take work. Equality and hashing rest on the name alone, so two instances with the
 * same name are interchangeable in a group's printer list. IsAvailableToPrint combines
 * IsPrinterInError, which reads status flags from ActiveStatus, with IsJobInError, which looks at
 * the first job from ActiveJobs. Both of those open a spooler handle by name, size and fill an
 * unmanaged buffer, copy it into managed structures, then free the buffer and close the handle.
 */
using System;
using System.Collections;
using System.Management;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

namespace GalvoZa.PccPlus.Core
{
	public class Printer
	{

		/// <summary>
		/// Serialized as the Name attribute; Name() and Descriptor() read this same field.
		/// </summary>
		[XmlAttribute("Name")] public string m_descriptor;

		public Printer(){}

		public override bool Equals(object obj) 
		{
			// Compares names with string.Equals, which is case-sensitive; an instance needs a
			// non-null name for Equals and GetHashCode to work.
			return (obj is Printer) && Name().Equals(((Printer) obj).Name());
		}
		public override int GetHashCode()
		{
			return Name().GetHashCode();
		}

		public Printer(string aName) 
		{
			m_descriptor = aName;
		}
		public string Name() 
		{
			return m_descriptor;
		}

		/// <summary>
		/// Bound explicitly to the ANSI entry point, which matches the LPStr marshalling on the
		/// string fields of PRINTER_STATUS_INFO.
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint="GetPrinterA",
			SetLastError=true, CharSet=CharSet.Ansi,
			ExactSpelling=true,CallingConvention=CallingConvention.StdCall)]
		private static extern bool
			GetPrinter(IntPtr hPrinter,
			int dwLevel,
			IntPtr pPrinter,
			int dwBuf,
			out int dwNeeded
			);

		[DllImport("winspool.drv", CharSet=CharSet.Auto)]
		public static extern bool
			OpenPrinter(string pPrinterName,
			out IntPtr phPrinter,
			IntPtr pDefault);

		[DllImport("winspool.drv", CharSet=CharSet.Auto)]
		public static extern bool 
			ClosePrinter(IntPtr hPrinter);

		[DllImport("winspool.drv", CharSet=CharSet.Auto)]
		public static extern int
			EnumJobs(IntPtr hPrinter,
			int FirstJob,
			int NoJobs,
			int Level,
			IntPtr pInfo,
			int cdBuf,
			out int pcbNeeded,
			out int pcReturned);

		/// <summary>
		/// Mirrors the spooler's level-2 printer information layout field for field. It is a class
		/// so that Marshal.PtrToStructure can fill an existing instance, and a fresh instance with
		/// Status 0 serves as the unknown-status result.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public class PRINTER_STATUS_INFO
		{
			[MarshalAs(UnmanagedType.LPStr)] public string pServerName;
			[MarshalAs(UnmanagedType.LPStr)] public string pPrinterName;
			[MarshalAs(UnmanagedType.LPStr)] public string pShareName;
			[MarshalAs(UnmanagedType.LPStr)] public string pPortName;
			[MarshalAs(UnmanagedType.LPStr)] public string pDriverName;
			[MarshalAs(UnmanagedType.LPStr)] public string pComment;
			[MarshalAs(UnmanagedType.LPStr)] public string pLocation;
			public IntPtr pDevMode;
			[MarshalAs(UnmanagedType.LPStr)] public string pSepFile;
			[MarshalAs(UnmanagedType.LPStr)] public string pPrintProcessor;
			[MarshalAs(UnmanagedType.LPStr)] public string pDatatype;
			[MarshalAs(UnmanagedType.LPStr)] public string pParameters;
			public IntPtr pSecurityDescriptor;
			public int Attributes;
			public int Priority;
			public int DefaultPriority;
			public int StartTime;
			public int UntilTime;
			/// <summary>
			/// Bit flags that IsPrinterInError tests against PRINTER_STATUS values.
			/// </summary>
			public int Status;
			public int cJobs;
			public int AveragePPM;
		} 

		/// <summary>
		/// Laid out as the level-1 job record that EnumJobs returns; ActiveJobs reads these back to
		/// back, using Marshal.SizeOf as the step between records.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct PRINT_JOB_INFO 
		{
			public int JobId;
			public string pPrinterName;
			public string pMachineName;
			public string pUserName;
			public string pDocument;
			public string pDatatype;
			public string pStatus;
			public int Status;
			public int Priority;
			public int Position;
			public int TotalPages;
			public int PagesPrinted;
			public SYSTEMTIME Submitted;
		}

		/// <summary>
		/// Eight 16-bit fields in Win32 SYSTEMTIME order, embedded inline in PRINT_JOB_INFO.
		/// </summary>
		public struct SYSTEMTIME
		{
			public short wYear;
			public short wMonth;
			public short wDayOfWeek;
			public short wDay;
			public short wHour;
			public short wMinute;
			public short wSecond;
			public short wMilliseconds;
		}


		/**
		 * 
		 * Queries the WMI for a list of locally installed printers.
		 */
		public static ArrayList InstalledPrinters() 
		{
			ArrayList installedPrinters = new ArrayList();

			string query = "SELECT * FROM Win32_Printer";
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
			// Each Win32_Printer instance yields one Printer named after its Name property, in the
			// order WMI enumerates them.
			foreach(ManagementObject printerMo in searcher.Get()) 
			{
				installedPrinters.Add(new Printer( printerMo.Properties["Name"].Value.ToString() ));
			}

			return installedPrinters;
		}

		public void Descriptor(string aString) 
		{
			m_descriptor = aString;
		}

		public string Descriptor()
		{
			return m_descriptor;
		}

		public bool IsAvailableToPrint() 
		{

			// Printer-level faults are checked first, and the job queue is only queried when the
			// printer itself reports none.
			if ( IsPrinterInError() )
				return false;

			if ( IsJobInError() )
				return false;

			return true;
		}

		public bool IsPrinterInError() 
		{
			// see if the printer is accessible
			PRINTER_STATUS_INFO printerStatus = ActiveStatus();
			// Any one of these flags marks the printer as in error; for example, a Status with
			// only the OFFLINE bit set gives a non-zero AND, so the method returns true. An
			// unknown status has Status 0 and counts as not in error.
			int printerErrorCode = (int) (PRINTER_STATUS.ERROR | PRINTER_STATUS.PAPER_JAM | PRINTER_STATUS.PAPER_OUT
				| PRINTER_STATUS.PAPER_PROBLEM | PRINTER_STATUS.OFFLINE | PRINTER_STATUS.OUTPUT_BIN_FULL
				| PRINTER_STATUS.NOT_AVAILABLE | PRINTER_STATUS.NO_TONER | PRINTER_STATUS.PAGE_PUNT
				| PRINTER_STATUS.USER_INTERVENTION | PRINTER_STATUS.OUT_OF_MEMORY | PRINTER_STATUS.DOOR_OPEN
				| PRINTER_STATUS.SERVER_UNKNOWN);
			
			return ((printerStatus.Status & printerErrorCode) != 0);
		}

		public bool IsJobInError()
		{
			// see if the printer is accessible
			PRINT_JOB_INFO[] printerJobs = ActiveJobs();
			// With no jobs returned there is no job fault to report.
			if (printerJobs.Length == 0) 
				return false;

			// Only the first returned job is examined.
			return ((printerJobs[0].Status & (int) (JOB_STATUS.PAUSED | JOB_STATUS.ERROR | JOB_STATUS.OFFLINE
				| JOB_STATUS.PAPEROUT | JOB_STATUS.BLOCKED_DEVQ | JOB_STATUS.USER_INTERVENTION)) != 0);
		}


		public bool IsInstalled() 
		{
			IntPtr printerHandle = IntPtr.Zero;
			// The return value is ignored, and success is judged by whether a non-zero handle came
			// back; only such a handle is closed.
			OpenPrinter(Name(), out printerHandle, IntPtr.Zero);
			bool wasSuccessful = ( printerHandle != (IntPtr.Zero) );
			
			if (wasSuccessful)
				ClosePrinter(printerHandle);

			return wasSuccessful;
		}
		
		/**
		 * 
		 * Enumerates the first jobs queued on the printer.
		 */
		public PRINT_JOB_INFO[] ActiveJobs() 
		{
			IntPtr printerHandle;
			int firstJob  = 0;
			// Asks the spooler for at most two jobs starting at position 0, and IsJobInError uses
			// only the first of them.
			int numberOfJobs = 2;

			string name = Name();

			OpenPrinter(name, out printerHandle, IntPtr.Zero);

			// determine sizing
			int structureSize;
			int currJobCount;

			// The first call passes no buffer, so the spooler only reports the byte count it needs
			// in structureSize; the second call fills a buffer of that size and sets currJobCount.
			EnumJobs(printerHandle, firstJob, numberOfJobs, 1, IntPtr.Zero, 0, out structureSize, out currJobCount);

			IntPtr structPointer = Marshal.AllocHGlobal( structureSize );
			EnumJobs(printerHandle, firstJob, numberOfJobs, 1, structPointer, structureSize, out structureSize, out currJobCount);

			PRINT_JOB_INFO[] printerJobs = new PRINT_JOB_INFO[currJobCount];

			// Walks the buffer as consecutive records; PtrToStructure copies the strings they
			// point at, so the results stay valid after the buffer is freed.
			long address = structPointer.ToInt64();
			for(int structCopied = 0; structCopied < currJobCount; structCopied ++)
			{
				printerJobs[structCopied] = (PRINT_JOB_INFO)Marshal.PtrToStructure(new IntPtr(address), typeof(PRINT_JOB_INFO));
				address = address + Marshal.SizeOf( printerJobs[structCopied].GetType() );
			}

			Marshal.FreeHGlobal(structPointer);
			ClosePrinter(printerHandle);
			return printerJobs;
		}
		
		/**
		 * 
		 * Gets the printers current status, or an empty status if it could not be determined.
		 */
		public PRINTER_STATUS_INFO ActiveStatus() 
		{
			IntPtr printerHandle;
			int structureSize;
			string name = Name();
			// Uses the same two-call pattern as ActiveJobs, where the first GetPrinter with a null
			// buffer only reports the required size.
			OpenPrinter(name, out printerHandle, IntPtr.Zero);

			// determine sizing
			GetPrinter(printerHandle, 2, IntPtr.Zero, 0, out structureSize);
			
			if (structureSize == 0) // failed to get Printer info, don't assume it's there
			{
				ClosePrinter(printerHandle);
				return new PRINTER_STATUS_INFO();
			}

			IntPtr structPointer = Marshal.AllocHGlobal(structureSize);
			GetPrinter(printerHandle, 2, structPointer, structureSize, out structureSize);
			PRINTER_STATUS_INFO printerInfo = new PRINTER_STATUS_INFO();
			// Copies the fixed fields and each LPStr string into the managed object, so it stays
			// valid after the buffer is freed below.
			Marshal.PtrToStructure(structPointer, printerInfo);

			Marshal.FreeHGlobal(structPointer);
			ClosePrinter(printerHandle);

			return printerInfo;
		}
	}
}
