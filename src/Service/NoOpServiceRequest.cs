/*
 * A request that reads nothing from the connection and reports success.
 */
using GalvoZa.PccPlus.Core;
using log4net;

namespace GalvoZa.PccPlus.Service
{
	public class NoOpServiceRequest : ServiceRequest	
	{
		public NoOpServiceRequest(PccPlusInstallation anInstallation)
			: base(anInstallation)
		{ }

		public override int Process( PccPlusConnection aConnection)
		{
         return (int) PccPlusResponseCodes.Success;
      }
	}
}
