/*
 * Names the print outcome codes as int constants, each cast from a PccPlusResponseCodes member, so
 * they follow that enum's values and can be compared or written as plain numbers, as
 * WriteResponseCode writes them.
 */
namespace GalvoZa.PccPlus.Service
{
	/// <summary>
	/// The internal print result codes, one to one with PccPlusResponseCodes.
	/// </summary>
	public class ExitPccPlusPrintProtocol
	{
		public const int OK = (int) PccPlusResponseCodes.Success;
		public const int UNKNOWN_ERROR = (int) PccPlusResponseCodes.GeneralError;
		public const int NO_PRINTER_AVAILABLE = (int) PccPlusResponseCodes.PrinterUnavailable;
		public const int GROUP_NOT_FOUND = (int) PccPlusResponseCodes.InvalidPrinterGroup;
		public const int FILE_NOT_FOUND = (int) PccPlusResponseCodes.FileNotFoundError;
		public const int NO_TEMPLATES = (int) PccPlusResponseCodes.NoTemplateFiles;
		public const int SAME_PRINTER_NOT_AVAILABLE = (int) PccPlusResponseCodes.PrinterJobErrors;
	}
}
