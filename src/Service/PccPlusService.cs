/*
 * Starts the service from its application folder. It loads the settings from PccPlusService.xml,
 * or falls back to a default installation, and turns on log4net console logging only when verbose
 * logging is set. It then merges printer groups from IlcPrintSvc.mdb when that file exists, and
 * runs the socket server.
 */
using System.IO;
using System.Reflection;
using GalvoZa.PccPlus.Core;
using log4net;
using log4net.Config;

namespace GalvoZa.PccPlus.Service
{
	/// <summary>
	/// Starts the print service: PccPlusService.exe [application folder], the exe's own folder by
	/// default.
	/// </summary>
	public class PccPlusService
	{
		private static readonly ILog log = LogManager.GetLogger("Service");

		public static void Main(string[] args)
		{
			string applicationPath = (args.Length > 0) ? args[0] : Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			PccPlusInstallation installation = PccPlusInstallation.LoadFromDocument(Path.Combine(applicationPath, "PccPlusService.xml"));

			if (installation == null)
			{
				installation = new PccPlusInstallation();
			}
			// This is set after loading, so both a loaded and a default installation use the
			// folder the service was started with.
			installation.ApplicationPath(applicationPath);

			if (installation.m_verboseLogging)
			{
				BasicConfigurator.Configure();
			}

			if (File.Exists(Path.Combine(applicationPath, "IlcPrintSvc.mdb")))
			{
				MdbPrinterInfoInterface.LoadPrintInfoInto(installation);
			}

			log.Debug("Starting the service on port " + installation.ServicePort());
			installation.CreateSocketServer().StartUp();
		}
	}
}
