/*
 * Static helpers that trim a string and then split it on one fixed delimiter each: semicolon,
 * percent, backslash, caret, tilde or pipe. Empty pieces are kept, so "a;;b" gives three pieces. A
 * null argument throws, because Trim is called before splitting.
 */
using System;
using log4net;

namespace GalvoZa.PccPlus.Core
{
	public class RpmsString
	{
		public RpmsString()
		{
		}
		
		public static string[] SemiColonPeices(string aString)
		{
			char pieceChar = ';';
			return aString.Trim().Split(pieceChar);
		}
		
		public static string[] PercentPeices(string aString)
		{
			char pieceChar = '%';
			return aString.Trim().Split(pieceChar);
		}
		
		public static string[] BackslashPeices(string aString)
		{
			char pieceChar = '\\';
			return aString.Trim().Split(pieceChar);
		}
		
		public static string[] CarrotPeices(string aString)
		{
			char pieceChar = '^';
			return aString.Trim().Split(pieceChar);
		}
		
		public static string[] TildaPeices(string aString)
		{
			char pieceChar = '~';
			return aString.Trim().Split(pieceChar);
		}


      public static string[] PipePeices(string aString)
      {
         char pieceChar = '|';
         return aString.Trim().Split(pieceChar);
      }
   }
}
