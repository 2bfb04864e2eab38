/*
 * Answers a client request by sending back the whole text of one file. Process reads the file
 * named at construction and sends its contents over the connection. Any failure, in reading or in
 * sending, is turned into a print service exception carrying the file-not-found response code.
 */
using System;
using System.IO;
using GalvoZa.PccPlus.Core;

namespace GalvoZa.PccPlus.Service {

    /// <summary>
    /// Possible responses
    ///   error
    ///   output file not found
    /// </summary>    
    public class FileSendRequest : ServiceRequest {
        /// <summary>
        /// Stays null when the one-argument constructor is used, and File.OpenText then throws.
        /// That exception is reported as file-not-found.
        /// </summary>
        private string m_fileName;

        public FileSendRequest(PccPlusInstallation anInstallation)
            : base(anInstallation) { }

        public FileSendRequest(PccPlusInstallation anInstallation, string fileName)
            : base(anInstallation) {
            m_fileName = fileName;
        }

        public override int Process(PccPlusConnection aConnection) {
            try {
                string responseString = GenerateResponseString(m_fileName);
                aConnection.SendResponse(responseString);

                return (int) PccPlusResponseCodes.Success;
            } catch (Exception ex) {
                // Only the message of the original exception is kept, and the code is
                // FileNotFoundError even when the send failed.
                throw new PccPlusPrintServiceException(ex.Message, (int) PccPlusResponseCodes.FileNotFoundError);
            }
        }

        /// <summary>
        /// Slurp the entire text file so it can be sent back to the client.
        /// </summary>
        private string GenerateResponseString(string aFilePath) {
            // File.OpenText reads the file as UTF-8 text.
            StreamReader reader = File.OpenText(aFilePath);
            string responseString = reader.ReadToEnd();
            reader.Close();
            return responseString;
        }
    }
}
