/*
 * Reads printer groups and their printers from a database file over ODBC and adds them to an
 * installation. LoadPrintInfoInto builds the file path from the installation's application folder
 * and calls LoadFrom. LoadFrom pulls both tables into memory and closes the connection before it
 * builds any objects. Each resulting PrinterGroup is then added to the installation in table
 * order, with its printers in the order of their Priority column.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.IO;

namespace GalvoZa.PccPlus.Core
{
	public class MdbPrinterInfoInterface
	{
		public MdbPrinterInfoInterface() {}

		public static void LoadPrintInfoInto( PccPlusInstallation anInstallation )
		{

			MdbPrinterInfoInterface mpii = new MdbPrinterInfoInterface();
			// The database file name is fixed and resolved against the installation's application
			// path.
			string printerDatabaseLocation = Path.Combine(anInstallation.ApplicationPath(), "IlcPrintSvc.mdb" );
			ArrayList printerGroups = mpii.LoadFrom( printerDatabaseLocation );
			
			foreach ( PrinterGroup aGroup in printerGroups ) 
				anInstallation.AddPrinterGroup(aGroup);
		}

		public ArrayList LoadFrom(string aDatabaseFileName) 
		{

			string connString = "Driver={Microsoft Access Driver (*.mdb)};Dbq=" + aDatabaseFileName;

			OdbcConnection aConnection = new OdbcConnection( connString );
			// Open runs before the try, so a failed Open throws without reaching the finally; once
			// the connection is open, it is closed even if either fill fails.
			aConnection.Open();

		    OdbcDataAdapter aDataAdapter = new OdbcDataAdapter();

			DataTable printerGroupsTable = new DataTable();
			DataTable printersTable = new DataTable();
			
			try
			{
				aDataAdapter.SelectCommand = new OdbcCommand("SELECT * FROM ILC_PrinterGroups", aConnection);
				aDataAdapter.Fill(printerGroupsTable);
			
				// Ordering by Priority sets each group's printer order, because the later filtered
				// Select on this table keeps the rows in the order they were added.
				aDataAdapter.SelectCommand = new OdbcCommand("SELECT * FROM ILC_Printers ORDER BY Priority", aConnection);
				aDataAdapter.Fill(printersTable);
			}
			finally
			{
				aConnection.Close();
			}

			ArrayList printerGroups = new ArrayList();
			PrinterGroup aGroup;

			foreach ( DataRow aRow in printerGroupsTable.Rows ) 
			{
				// GroupId is matched as text, and the filter below doubles any single quote so the
				// ID stays one literal, as in A'1 becoming 'A''1'.
				aGroup = new PrinterGroup(aRow["GroupDesc"].ToString(), aRow["GroupId"].ToString());

				// get the printers...
				foreach( DataRow aPrinter in printersTable.Select("GroupId='" + aGroup.GroupId().Replace("'", "''") + "'") ) 
				{
					// Only the Name column is used to build each Printer.
					aGroup.AddPrinter( new Printer( aPrinter["Name"].ToString() ) );
				}
				
				printerGroups.Add(aGroup);
			}

			return printerGroups;
		}
	}
}
