/*
 * Holds a named, identified list of printers whose list position is their priority order, and
 * serializes them to XML as attributes plus a Printers element. The priority methods move a
 * printer one place, and GetAvailablePrinter steps from the printer last used to the next one.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;

namespace GalvoZa.PccPlus.Core
{
	public class PrinterGroup
	{
		// ------------- default members ----------
		[XmlAttribute("Name")] public string m_label;
		[XmlAttribute("GroupID")] public string m_groupId;

		[XmlArray("Printers"), XmlArrayItem("Printer", typeof(Printer))]
		public ArrayList m_printers = new ArrayList();

		// ------------------ Constructors -------------------

		public PrinterGroup(){}

		public PrinterGroup(String aLabel, String anId) 
		{
			Label( aLabel );
			GroupId( anId );
		}

		public void RemovePrinter(Printer aPrinter) 
		{
			m_printers.Remove(aPrinter);
		}

		public void DecreasePriority(Printer aPrinter) 
		{
			// Moves the printer one place toward the end, and Math.Min keeps a printer that is
			// already last in last place. A printer not in the list gets index -1 and is inserted
			// at 0.
			int currIndex = m_printers.IndexOf(aPrinter);
			m_printers.Remove(aPrinter);
			m_printers.Insert(Math.Min(currIndex + 1, m_printers.Count), aPrinter);
		}

		public void IncreasePriority(Printer aPrinter) 
		{
			// For example, the printer at index 2 is reinserted at 1, and one at 0 stays at 0
			// because of Math.Max.
			int currIndex = m_printers.IndexOf(aPrinter);
			m_printers.Remove(aPrinter);
			m_printers.Insert(Math.Max(currIndex - 1, 0), aPrinter);
		}

		public void AddPrinter(Printer aPrinter) 
		{
			m_printers.Add(aPrinter);
		}

		public ArrayList Printers() 
		{
			return m_printers;
		}

		// -------------------- Mutators ---------------------

		public void Label(String aString) 
		{
			m_label = aString;
		}

		// ---------------------- Accessors -----------------

		public String Label() 
		{
			return m_label;
		}

		public string GroupId() 
		{
			return m_groupId;
		}

		public void GroupId( String aString ) 
		{
			m_groupId = aString;
		}

		public Printer GetAvailablePrinter( Printer lastPrinterUsed ) 
		{
			// A null or unknown last printer gives index -1, so the first printer is returned.
			// With three printers and the third as last used, index 3 is not below Count, so the
			// result is null.
			int lastPrinterIndex = Printers().IndexOf( lastPrinterUsed );
			int currPrinterIndex = lastPrinterIndex + 1;

			return (Printers().Count <= currPrinterIndex)
				? null 
				: Printers()[ currPrinterIndex ] as Printer;
		}
	}
}
