// Stand-in for System.Management (WMI is a host service that isn't here). Only what
// Printer.InstalledPrinters calls: "SELECT * FROM Win32_Printer" answers one object per printer
// folder, the sub-folders of PRINTERS_DIR, each object's Name the folder's name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
	public class ManagementObjectSearcher
	{
		private string m_query;

		public ManagementObjectSearcher(string aQuery)
		{
			m_query = aQuery;
		}

		public ArrayList Get()
		{
			if (! m_query.Equals("SELECT * FROM Win32_Printer", StringComparison.OrdinalIgnoreCase))
			{
				throw new NotSupportedException("Only Win32_Printer is answered here: " + m_query);
			}
			ArrayList result = new ArrayList();
			foreach (string folder in Directory.GetDirectories(Environment.GetEnvironmentVariable("PRINTERS_DIR")))
			{
				result.Add(new ManagementObject(Path.GetFileName(folder)));
			}
			return result;
		}
	}

	public class ManagementObject
	{
		public Dictionary<string, PropertyData> Properties = new Dictionary<string, PropertyData>();

		public ManagementObject(string aName)
		{
			Properties["Name"] = new PropertyData(aName);
		}
	}

	public class PropertyData
	{
		public object Value;

		public PropertyData(object aValue)
		{
			Value = aValue;
		}
	}
}
