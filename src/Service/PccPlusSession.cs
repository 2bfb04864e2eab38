/*
 * Runs one request over a connection. It reads a command block, asks the installation to turn it
 * into a ServiceRequest, lets that request process the connection, and then writes a numeric
 * response code. Service exceptions supply their own code, while any other exception is logged and
 * reported as GeneralError.
 */
using System;
using log4net;
using GalvoZa.PccPlus.Core;

namespace GalvoZa.PccPlus.Service
{
	public class PccPlusSession
	{
        private static readonly ILog log = LogManager.GetLogger("Net");

		private ServiceRequest m_request;
		private PccPlusConnection m_connection;
		private PccPlusInstallation m_installation;

		public PccPlusSession(PccPlusInstallation anInstallation) 
		{
			m_installation = anInstallation;
		}

		public void OpenOn(PccPlusConnection aConnection) 
		{
			m_connection = aConnection;
			int exitCode = (int) PccPlusResponseCodes.GeneralError;

			try 
			{
				m_request = CreateRequest(aConnection.ReadBlock());
				exitCode = m_request.Process(aConnection);
			}
			catch (PccPlusPrintServiceException ppe) 
			{
				exitCode = ppe.ErrorCode();
			}
			catch (Exception e) 
			{
				log.Debug("Trying to starting new session", e);
				exitCode = (int) PccPlusResponseCodes.GeneralError;
			}

			// Written after the try/catch, so a code is sent whether the request succeeded, failed
			// with its own code or threw any other exception.
			aConnection.WriteResponseCode( exitCode );
		}

		private void exit(int anExitCode) 
		{
			log.Debug("Exiting session: " + anExitCode.ToString());
			Connection().WriteResponseCode( anExitCode );
		}

		private ServiceRequest CreateRequest(string aCommand) 
		{
			return Installation().CreateRequest(aCommand);
		}

		public PccPlusConnection Connection() 
		{
			return m_connection;
		}

		public PccPlusInstallation Installation() 
		{
			return m_installation;
		}

	}
}
