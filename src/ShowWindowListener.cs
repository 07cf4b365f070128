/*
 * Brings a form to the front on request over loopback TCP: StartListening runs an endless accept
 * loop on port 20801, and SendProgramToFront connects to that port and writes one "show" line.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.IO;

namespace MivaDex.PrinterUtility
{
    internal class ShowWindowListener
    {
        IMainForm toShow;


        public ShowWindowListener(IMainForm mainWindow)
        {
            toShow = mainWindow;

        }


        public void StartListening()
        {

            Thread listenThread = new Thread(BringWindowToFront);
            // A background thread does not keep the process alive, so this endless loop never
            // blocks exit.
            listenThread.IsBackground = true;
            listenThread.Start();

        }


        private void BringWindowToFront()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 20801);


            listener.Start();

            while (true)
            {
                // Connections are served one at a time, so a slow sender delays the next.
                Socket sock = listener.AcceptSocket();
                try
                {
                    NetworkStream stream = new NetworkStream(sock);
                    StreamReader reader = new StreamReader(stream);
                    string request = reader.ReadLine();
                    // Only the first line is read, and any letter case of "show" matches.
                    if (request != null && request.ToUpper() == "SHOW")
                    {
                        // This call runs on the listener thread, not on the form's own thread.
                        toShow.BringFront();

                    }
                    sock.Disconnect(false);
                }
                catch (IOException)
                {
                    // the caller reset or dropped the connection
                }
                catch (SocketException)
                {
                    // the same, found while disconnecting
                }
                finally
                {
                    // Runs even when reading or disconnecting throws, so each accepted socket is
                    // released.
                    sock.Close();
                }
            }

        }

        public static void SendProgramToFront()
        {


            //---data to send to the server---
            TcpClient client = new TcpClient("localHost", 20801);

            NetworkStream stream = client.GetStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.WriteLine("show");
            // Without this the buffered line would stay in the writer and Close would drop it
            // unsent.
            writer.Flush();
            client.Close();

        }


    }
}
