using System.IO;
using System.Text;

namespace GalvoZa.PccPlus.Service
{
	/// <summary>
	/// The client's connection: ASCII text read from and written to its stream.
	/// </summary>
	public class PccPlusConnection
	{
		private Stream m_stream;

		public PccPlusConnection(Stream aStream)
		{
			m_stream = aStream;
		}

		/// <summary>
		/// What one read of the stream returns; empty when the peer has closed.
		/// </summary>
		public string ReadBlock()
		{
			byte[] buffer = new byte[4096];
			int count = m_stream.Read(buffer, 0, buffer.Length);
			return Encoding.ASCII.GetString(buffer, 0, count);
		}

		public void Write(string aString)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(aString);
			m_stream.Write(bytes, 0, bytes.Length);
			m_stream.Flush();
		}

		/// <summary>
		/// Tells the client to send its request, then reads aLength bytes of it, or less when the
		/// peer closes first.
		/// </summary>
		public string ReadRequest(int aLength)
		{
			WriteResponseCode((int) PccPlusResponseCodes.ReadyToReceiveData);
			byte[] buffer = new byte[aLength];
			int total = 0;
			int count = -1;
			while (total < aLength && count != 0)
			{
				count = m_stream.Read(buffer, total, aLength - total);
				total += count;
			}
			return Encoding.ASCII.GetString(buffer, 0, total);
		}

		public void SendResponse(string aResponse)
		{
			Write(PccPlusProtocol.START_MSG + "^" + aResponse.Length + "\r\n");
			Write(aResponse);
		}

		public void WriteResponseCode(int aCode)
		{
			Write(aCode.ToString() + "\r\n");
		}
	}
}
