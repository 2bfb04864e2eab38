/*
 * Records which printer served a reference string, stamped with local time at creation. The time
 * is what the sticky-job pruning ages against.
 */
using System;

namespace GalvoZa.PccPlus.Core
{
	public class PrintJob
	{
		private Printer m_printer;
		private string m_referenceString;
		private DateTime m_timeStamp;

		public PrintJob(Printer aPrinter, string aReferenceString)
		{
			m_printer = aPrinter;
			m_referenceString = aReferenceString;
			m_timeStamp = DateTime.Now;
		}

		public DateTime TimeStamp()
		{
			return m_timeStamp;
		}

		public Printer Printer()
		{
			return m_printer;
		}

		public string ReferenceString()
		{
			return m_referenceString;
		}
	}
}
