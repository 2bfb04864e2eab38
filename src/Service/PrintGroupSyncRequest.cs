/*
 * Sends the installation's printer groups to the client as one line, or reports NoPrinterGroups
 * when there are none.
 */
using System;
using System.Collections;
using System.Text;

namespace GalvoZa.PccPlus.Service
{
	public class PrintGroupSyncRequest : ServiceRequest
	{
		public PrintGroupSyncRequest(Core.PccPlusInstallation anInstallation) : base(anInstallation)
		{
		}

		public override int Process(PccPlusConnection aConnection)
		{
			try 
			{// be silently forgiven here
				ArrayList defGroups = Installation().PrinterGroups();

				if (defGroups.Count == 0)
					return (int) PccPlusResponseCodes.NoPrinterGroups;

				String responseString = GenerateResponseString( defGroups );
				aConnection.SendResponse( responseString );
				return (int) PccPlusResponseCodes.Success;
			} 
			catch (Exception e) 
			{
				// Any failure is reported with the same NoPrinterGroups code as an empty list.
				throw new PccPlusPrintServiceException( e.Message, (int) PccPlusResponseCodes.NoPrinterGroups );
			}
		}

		private String GenerateResponseString( IList aList ) 
		{
			StringBuilder responseBuilder = new StringBuilder();
			bool isFirst = true;

			// Groups are joined with ^ and each one is written as ID|label, so two groups produce
			// A|First^B|Second.
			foreach ( Core.PrinterGroup aGroup in aList ) {
				
				if (isFirst) 
				{
					isFirst = false;
				} 
				else 
				{
					responseBuilder.Append("^");
				}
				
				responseBuilder.Append(aGroup.GroupId());
				responseBuilder.Append("|");
				responseBuilder.Append(aGroup.Label());
			}

			return responseBuilder.ToString();
		}
	}
}
