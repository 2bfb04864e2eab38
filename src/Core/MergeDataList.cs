/*
 * Collects merge fields as an ordered key list (_array) plus a key-to-value lookup (_dictionary)
 * and writes them out as '^'-delimited text files or as a one-row DataTable. Add, AddAll and Put
 * set both structures; Update only changes a value. Every writer walks Keys in order and reads
 * each value back through Get, so column order is insertion order. The text files are written into
 * the template's resource directory for a mail merge to read.
 */
using System.Collections.Specialized;
using System.IO;
using System.Data;

namespace GalvoZa.PccPlus.Core
{
	public class MergeDataList
	{
		/// <summary>
		/// Key-to-value lookup. StringDictionary keys ignore letter case, so "Name" and "NAME"
		/// share one value.
		/// </summary>
		StringDictionary _dictionary = new StringDictionary();

		/// <summary>
		/// Ordered keys in insertion order, including repeats and the blank slots that Put fills
		/// in. It drives every writer and Count.
		/// </summary>
		StringCollection _array = new StringCollection();

		/// <summary>
		/// Field separator for all written rows.
		/// </summary>
		char _delimiter = '^';

		public MergeDataList()
		{
	
		}

		/// <summary>
		/// Returns false and adds nothing when the arrays differ in length. Otherwise it adds pairs
		/// in index order, so for a repeated key the later value wins.
		/// </summary>
		public bool AddAll(string[] keys, string[] values)
		{
			if (keys.Length != values.Length)
			{
				return false;
			}
			for (int i = 0; i < keys.Length; i++)
			{
				Add(keys[i],values[i]);
			}
			return true;
		}

		/// <summary>
		/// Writes the key row, a line break and a row of bare delimiters, for example "A^B^C", then
		/// "^^". The file is overwritten if it exists, uses the system default encoding, and its
		/// full path is returned.
		/// </summary>
		public string WriteHeaderFile(PccPlusTemplate aTemplate)
		{	
			string file = aTemplate.ResourcePath()+"\\head.txt";
			
			StreamWriter sw = new StreamWriter(file,false,System.Text.Encoding.Default);
			
			WriteKeys( sw );
			sw.Write( sw.NewLine );
			WriteDelimiterRow( sw );
			
			sw.Close();
			return file;
		}

		public string WriteDataFile(PccPlusTemplate aTemplate)
		{	
			string file = aTemplate.ResourcePath()+"\\data.txt";
			
			StreamWriter sw = new StreamWriter(file,false,System.Text.Encoding.Default);
						
			WriteValues( sw );
			sw.Write("\r\n");
			WriteDelimiterRow(sw);
			
			sw.Close();
			return file;
		}

		/// <summary>
		/// Writes the key row, "\r\n", then the value row, with no trailing line break and no
		/// delimiter row. MsWordMailMerge uses this file as its data source.
		/// </summary>
		public string WriteDataWithHeaderFile(PccPlusTemplate aTemplate)
		{	
			string file = aTemplate.ResourcePath() + "\\headdata.txt";
			
			StreamWriter sw = new StreamWriter(file,false,System.Text.Encoding.Default);

			WriteKeys( sw );
			sw.Write("\r\n");
			WriteValues( sw );

			sw.Close();

			return file;
		}

		/// <summary>
		/// Creates a single-row DataTable holding the merge data, one column per key.
		/// </summary>
		public DataTable AsDataTable()
		{
			DataTable table = new DataTable("MergeData");

			foreach (string nextName in this.Keys)
			{
				// A key added twice, or in another letter case, shares one value, so it gets one column.
				if (! table.Columns.Contains(nextName))
				{
					table.Columns.Add(nextName);
				}
			}

			DataRow row = table.NewRow();
			foreach (DataColumn column in row.Table.Columns)
			{
				row[column.ColumnName] = Get(column.ColumnName);
			}
			table.Rows.Add(row);

			return table;
		}

		/// <summary>
		/// Writes keys joined by the delimiter with no trailing newline. Keys {A,B,C} give "A^B^C",
		/// and an empty list writes nothing.
		/// </summary>
		public void WriteKeys(StreamWriter aWriter)
		{
			bool first = true;
			foreach (string next in Keys)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					aWriter.Write(_delimiter);
				}
				aWriter.Write(next);
			}
		}

		public void WriteValues(StreamWriter aWriter)
		{
			bool first = true;
			foreach (string next in Keys)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					aWriter.Write(_delimiter);
				}

				// Blank keys left by Put write no value, so the row keeps one empty field in that
				// position.
				if (next.Length != 0)
				{
					aWriter.Write( this.Get(next) );
				}
			}
		}

		/// <summary>
		/// Writes Count - 1 delimiters and then a newline, so three keys give "^^". With zero keys
		/// the loop does not run and only the newline is written.
		/// </summary>
		public void WriteDelimiterRow(StreamWriter aWriter)
		{
			for (int i = 0; i < Keys.Count - 1; i++)
			{
				aWriter.Write(_delimiter);
			}
			aWriter.Write(aWriter.NewLine);
		}

		/// <summary>
		/// Counts key entries, including duplicates and blanks, not distinct keys.
		/// </summary>
		public int Count
		{
			get
			{
				return _array.Count;
			}
		}

		/// <summary>
		/// The value is overwritten on a repeated key, but the key is appended again, so it appears
		/// twice in every written row.
		/// </summary>
		public void Add(string key, string value)
		{
			_dictionary[key] = value;
			_array.Add(key);
		}

		public StringCollection Keys
		{
			get
			{
				return _array;
			}
		}

		public void Put(int anIndex, string aKey, string aValue)
		{

			// Pads with empty keys until anIndex is a valid position. On an empty list, Put(2,
			// "C", v) gives keys {"", "", "C"}.
			while (_array.Count -1 <  anIndex)
			{
				_array.Add("");
			}
			_array[anIndex] = aKey;

			_dictionary[aKey] = aValue;
		}

		public string Get(int anIndex)
		{
			return Get( Keys[ anIndex ] );
		}

		/// <summary>
		/// Returns null for a key that was never stored.
		/// </summary>
		public string Get(string aKey)
		{
			return _dictionary[aKey];
		}

		/// <summary>
		/// Scans the keys in order and returns the first match ignoring case, or "" when none
		/// matches.
		/// </summary>
		public string GetCaseInsensitive(string aKey)
		{

			foreach (string next in _array)
			{
				if ( string.Compare(aKey, next, true) == 0)
				{
					return Get( next );
				}
			}
			return "";
		}

		/// <summary>
		/// Only the value changes, so a key not already in Keys is never written by the row
		/// writers.
		/// </summary>
		public void Update(string aKey, string aValue)
		{
			_dictionary[aKey] = aValue;
		}
	}
}
