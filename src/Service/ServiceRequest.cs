/*
 * ServiceRequest is the base for requests. Its Process returns UNKNOWN_ERROR unless a subclass
 * overrides it. TemplateSyncRequest sends the template file names joined by FIELD_DELIMITER, for
 * example "atemplate.doc", the delimiter, then "btemplate.doc". It returns NO_TEMPLATES when the
 * list is empty, and any exception is rethrown as a service exception with the NO_TEMPLATES code.
 */
using System;
using System.Text;
using System.Collections;
using System.Diagnostics;
using GalvoZa.PccPlus.Core;

namespace GalvoZa.PccPlus.Service
{
	public class ServiceRequest
	{
		private PccPlusInstallation m_installation;

		public ServiceRequest( PccPlusInstallation anInstallation)
		{
			this.m_installation = anInstallation;
		}

		public virtual int Process(PccPlusConnection aConnection)
		{
			return ExitPccPlusPrintProtocol.UNKNOWN_ERROR;
		}

		public PccPlusInstallation Installation()
		{
			return m_installation;
		}
	}

	public class TemplateSyncRequest : ServiceRequest
	{

		public TemplateSyncRequest(PccPlusInstallation anInstallation)
			: base(anInstallation)
		{}
		
		public override int Process(PccPlusConnection aConnection)
		{
			try
			{
				ArrayList templateFiles = Installation().TemplateFiles();
				
				if (templateFiles.Count == 0)
				{
					return ExitPccPlusPrintProtocol.NO_TEMPLATES;
				}
				
				string responseString = GenerateResponseString( templateFiles );

				aConnection.SendResponse( responseString );
				
				return ExitPccPlusPrintProtocol.OK;
			}
			catch (Exception ex)
			{
				throw new PccPlusPrintServiceException( ex.Message, ExitPccPlusPrintProtocol.NO_TEMPLATES );
			}
		}

		private string GenerateResponseString(ArrayList aList)
		{
			StringBuilder result = new StringBuilder();
			Boolean first = true;
			
			foreach (string next in aList)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					result.Append(PccPlusProtocol.FIELD_DELIMITER);
				}
				result.Append( next );
			}

			return result.ToString();
		}

	}

}
