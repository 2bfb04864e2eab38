// Part of the Word and Publisher stand-ins (the Office host programs can't run here): a document is
// text, a merge fills its «Field» markers, and a printer is a folder under PRINTERS_DIR into whose
// printed/ folder each printed document is written as a new text file.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace GalvoZa.PccPlus.Stubs
{
	internal class TextMerge
	{
		/// <summary>
		/// A data file: the field names on the first line, their values on the second, both split on '^'.
		/// </summary>
		public static Hashtable ReadDataSource(string aFileName)
		{
			string[] lines = File.ReadAllLines(aFileName);
			string[] names = lines[0].Split('^');
			string[] values = (lines.Length > 1) ? lines[1].Split('^') : new string[0];
			Hashtable fields = new Hashtable(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < names.Length; i++)
			{
				fields[names[i]] = (i < values.Length) ? values[i] : "";
			}
			return fields;
		}

		public static string Merge(string aText, Hashtable someFields)
		{
			return Regex.Replace(aText, "«([^»]*)»", delegate(Match aMatch)
			{
				string name = aMatch.Groups[1].Value;
				return someFields.ContainsKey(name) ? (string) someFields[name] : aMatch.Value;
			});
		}

		public static string PrinterFolder(string aPrinter)
		{
			string folder = Path.Combine(Environment.GetEnvironmentVariable("PRINTERS_DIR"), aPrinter);
			if (! Directory.Exists(folder))
			{
				throw new COMException("Printer not installed: " + aPrinter);
			}
			return folder;
		}

		public static void Print(string aPrinter, string aText)
		{
			string printed = Path.Combine(PrinterFolder(aPrinter), "printed");
			Directory.CreateDirectory(printed);
			File.WriteAllText(Path.Combine(printed, Guid.NewGuid() + ".txt"), aText);
		}
	}
}
