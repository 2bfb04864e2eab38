/*
 * Answers a status request by sending one tilde-separated line that holds a fixed service title,
 * the entry assembly's version and the current local time, then reports success. Any failure while
 * building or sending the line is rethrown as a service exception carrying GeneralError.
 */
using System;
using System.Reflection;

namespace GalvoZa.PccPlus.Service
{
	public class PccPlusApplicationStatusRequest : ServiceRequest
	{
		public PccPlusApplicationStatusRequest(Core.PccPlusInstallation anInstallation) : base(anInstallation)
		{
		}

		public override int Process(PccPlusConnection aConnection)
		{
			try 
			{
				aConnection.SendResponse( GenerateResponseString() );
				return (int) PccPlusResponseCodes.Success;

			} 
			catch (Exception e) 
			{
				throw new PccPlusPrintServiceException( e.Message, (int) PccPlusResponseCodes.GeneralError );
			}
		}

		protected string GenerateResponseString() 
		{
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			
			string aResponseString = "PCC+ Print Service~" + 
				entryAssembly.GetName().Version.ToString() + "~" +
				System.DateTime.Now.ToString();

			return aResponseString;

		}
	}
}
