/*
 * Runs the TCP front end of the print service. StartUp listens on the installation's port on all
 * interfaces and blocks, accepting one client at a time. It hands each connection to a new session
 * and closes the client once the session returns. Another thread stops the loop by calling
 * Shutdown, which clears the flag and stops the listener. Failed iterations are counted: a
 * completed session resets the count, and after 51 failures in a row the loop stops and the last
 * connection is sent a general error code.
 */
using System;
using System.Net;
using System.Net.Sockets;
using GalvoZa.PccPlus.Core;
using log4net;

namespace GalvoZa.PccPlus.Service {
    public class SocketServer {
        private readonly static ILog log = LogManager.GetLogger("Net");

        private TcpListener m_listener;
        private bool operational;
        private TcpClient m_activeClient;
        private PccPlusInstallation m_installation;
        private PccPlusConnection m_activeConnection;
        /// <summary>
        /// Counts failed loop iterations since the last session that completed without an
        /// exception.
        /// </summary>
        private int m_panicCount = 0;

        public SocketServer(PccPlusInstallation anInstallation) {
            m_installation = anInstallation;
        }

        public bool IsRunning() {
            return operational;
        }

        public void StartUp() {
            int port             = m_installation.ServicePort();
            IPAddress localaddr  = IPAddress.Any;
            IPEndPoint endpoint  = new IPEndPoint(localaddr, port);

            // Set before the loop starts so that a later Shutdown can clear it and end the loop.
            this.operational = true;
            this.m_listener  = new TcpListener(endpoint);
            m_listener.Start();

            while (operational) {
                //process a client connection.
                try {
                    log.Debug("Waiting for incoming connection");
                    // Blocks until a client connects, or until Shutdown stops the listener, which
                    // makes this call throw a SocketException.
                    m_activeClient = m_listener.AcceptTcpClient();
                    log.Debug("Incoming connection accepted");
                    m_activeConnection = new PccPlusConnection(m_activeClient.GetStream());
                    
                    PccPlusSession session = m_installation.CreateSession();
                    // The client is closed in the finally block as soon as this returns, so the
                    // session must be finished with the connection by then.
                    session.OpenOn(m_activeConnection);

                    Relax();
                } catch (SocketException ex) {
                    Panic();
                    // The flag is false when Shutdown caused the exception, and then the loop ends
                    // after this iteration.
                    if (operational) {
                        log.Debug("Main service socket is now invalid", ex);
                    } else {
                        log.Debug("Main service socket has shutdown.");
                    }
                } catch (Exception ex) {
                    Panic();
                    log.Debug("Main service loop problem", ex);
                } finally {
                    if (m_activeClient != null) {
                        m_activeClient.Close();
                        log.Debug("Connection closed");
                    }
                }
            }
        }

        public void Shutdown() {
            // Cleared before the listener stops, so the exception raised in the accept loop is
            // logged as a shutdown and the loop does not go round again.
            operational = false;
            log.Debug("Main service shutting down.");
            if (m_listener != null) {
                m_listener.Stop();
            }
        }

        private void Panic() {
            m_panicCount += 1;
            // The count must exceed 50, so the 51st failure in a row stops the service. For
            // example, 51 bad connects with no good session between them.
            if (m_panicCount > 50) {
                operational = false;
                try {
                    // Goes to the last connection, which may be closed already. It is null if no
                    // client ever connected, and the resulting exception is caught below.
                    m_activeConnection.WriteResponseCode((int) PccPlusResponseCodes.GeneralError);
                } catch (Exception ex) {
                    log.Debug("No connection to answer the general error on", ex);
                }
            } 
        }

        private void Relax() {
            // Called only after a session returns normally.
            m_panicCount = 0;
        }

    }
}
