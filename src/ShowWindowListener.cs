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
            listenThread.IsBackground = true;
            listenThread.Start();

        }


        private void BringWindowToFront()
        {
            IPAddress ipAd = IPAddress.Parse("127.0.0.1");

            TcpListener myList = new TcpListener(ipAd, 20801);


            myList.Start();

            while (true)
            {
                Socket sock = myList.AcceptSocket();
                try
                {
                    NetworkStream stream = new NetworkStream(sock);
                    StreamReader sr = new StreamReader(stream);
                    string toShowString = sr.ReadLine();
                    if (toShowString != null && toShowString.ToUpper() == "SHOW")
                    {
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
                    sock.Close();
                }
            }

        }

        public static void SendProgramToFront()
        {


            //---data to send to the server---
            TcpClient tcpclnt = new TcpClient("localHost", 20801);

            NetworkStream stream = tcpclnt.GetStream();
            StreamWriter data = new StreamWriter(stream);
            data.WriteLine("show");
            data.Flush();
            tcpclnt.Close();

        }


    }
}
