/*
 * An exception that carries a numeric response code beside its message, which is read back with
 * ErrorCode.
 */
using System;
namespace GalvoZa.PccPlus.Service
{
	public class PccPlusPrintServiceException : Exception
	{
		private int m_errorCode;

		public PccPlusPrintServiceException(string aMessage, int errorCode)
			: base(aMessage)
		{
			m_errorCode = errorCode;
		}
		
		public int ErrorCode()
		{
			return m_errorCode;
		}
	}
}
