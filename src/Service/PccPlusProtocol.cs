/*
 * Protocol command words and the field delimiter as public static strings. PRINT_FORM and
 * START_MSG share the text "START", and the "^" delimiter matches the caret splitting of requests.
 */
namespace GalvoZa.PccPlus.Service
{
	public class PccPlusProtocol	
	{
			public PccPlusProtocol()
			{}
			
			public static string PRINT_GRP_SYNC = "PRINT_GRP_SYNC";
			public static string TEMPLATE_SYNC = "TEMPLATE_SYNC";
			public static string FILE_SEND = "FILE_SEND";
			public static string PRINT_FORM = "START";
			public static string START_MSG = "START";
			public static string STOP_MSG = "STOP";
			public static string ABOUT = "ABOUT";
			public static string FIELD_DELIMITER = "^";
	}
}
