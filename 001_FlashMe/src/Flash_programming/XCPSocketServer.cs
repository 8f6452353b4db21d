/*
 * Bridges one local TCP client to an IIspConnection. StartServer fills the per-command timeout
 * table and starts a background thread, which binds the first free loopback port from Port upward,
 * accepts a single client and serves it until it disconnects. Each received chunk is one request:
 * its first four bytes are dropped, the rest is sent in the CAN direction, and the reply read
 * within the command's timeout is sent back behind a four-byte counter. A request that gets no
 * reply gets no answer.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FlashMe.Flash_programming
{
    class XCPSocketServer
    {
        /// <summary>
        /// Static and read by XCPIsp to build the tool's command line; the server thread raises it
        /// past ports that fail to bind.
        /// </summary>
        public static int Port = 10000;

        /// <summary>
        /// Counts answers actually sent, starting at 1; it is not taken from the request's own
        /// counter bytes.
        /// </summary>
        private int sendCounter = 1;

        /// <summary>
        /// Timeouts in milliseconds, passed to the tool as -t1..-t6 and used here as reply limits.
        /// </summary>
        public const int T1 = 1000;
        public const int T3 = 2000;
        public const int T4 = 10000;
        public const int T5 = 1000;
        public const int T6 = 100;

        private IIspConnection ispConnection;

        /// <summary>
        /// Maps the command byte at offset 4 of a request to how long its reply may take.
        /// </summary>
        private IDictionary<Byte, int> timeOuts;

        private byte[] ServerDataRecived(byte[] data)
        {
            // Fewer than five bytes leaves no command byte after the four counter bytes.
            if (data == null || data.Length < 5)
            {
                Console.WriteLine("Received incomplete XCP packet of {0} bytes", data == null ? 0 : data.Length);
                return null;
            }

            ispConnection.WriteData(data, 4, data.Length - 4, Packet.Directions.RightCAN);

            byte[] response = new byte[1024];
            try
            {
                int maxWaitTime;
                if (!timeOuts.TryGetValue(data[4], out maxWaitTime))
                {
                    Console.WriteLine("Unknown CAN command {0}", data[4]);
                    maxWaitTime = T1;
                }
                // 20 ms less than the command's limit, e.g. 9980 ms for a T4 command and 80 ms for
                // a T6 command.
                int actualWaitTime = maxWaitTime - 20;
                // Up to 1024 bytes are read in one call, and only the bytes actually returned are
                // copied into the answer.
                var numOfBytesRead = ispConnection.ReadData(response, 0, 1024, actualWaitTime, Packet.Directions.RightCAN);

                byte[] responseData = new byte[numOfBytesRead];
                Array.Copy(response, 0, responseData, 0, numOfBytesRead);

                return responseData;
            }
            catch 
            {
                // No min time need since the XCPonCAN is the one that needs to respect the timing.
                Console.WriteLine("Received from CAN: Nothing");
                return null;
            }
        }

        public void StartServer(IIspConnection ispConnection)
        {
            // Rebuilt on each StartServer call, so a second call replaces the table and does not
            // add duplicate keys.
            timeOuts = new Dictionary<byte, int>();
            timeOuts.Add(0xFF, T6);
            timeOuts.Add(0xFD, T1);
            timeOuts.Add(0xF8, T1);
            timeOuts.Add(0xF7, T1);
            timeOuts.Add(0xF6, T1);
            timeOuts.Add(0xF5, T1);
            timeOuts.Add(0xD2, T3);
            timeOuts.Add(0xD1, T4);
            timeOuts.Add(0xD0, T1);
            timeOuts.Add(0xCF, T1);
            timeOuts.Add(0xC9, T1);

            this.ispConnection = ispConnection;
            Thread startThread = new Thread(ServerThread);
            // In the background, so a server that no client connects to lets the program exit.
            startThread.IsBackground = true;
            startThread.Start();
        }

        public void ServerThread()
        {
            Socket serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            bool serverStarted = false;
            while (!serverStarted)
            {
                try
                {
                    serverSocket.Bind(new IPEndPoint(IPAddress.Loopback, Port));
                    serverStarted = true;
                }
                catch
                {
                    // Port is taken, try next port
                    Port++;
                }
            }
            // Backlog of one and a single Accept: only the first client is served, and once it
            // leaves both sockets are closed and the thread ends.
            serverSocket.Listen(1);

            Console.WriteLine("XCP server started. Waiting for a client to connect...");
            Socket clientSocket = serverSocket.Accept();
            Console.WriteLine("Client connected: {0}", clientSocket.RemoteEndPoint);

            HandleClient(clientSocket);

            clientSocket.Close();
            serverSocket.Close();
        }

        private void HandleClient(Socket clientSocket)
        {
            byte[] dataBuffer = new byte[1024];
            while (true)
            {
                try
                {
                    // Each Receive result is handled as exactly one request of at most 1024 bytes.
                    int recivedBytes = clientSocket.Receive(dataBuffer);
                    if (recivedBytes == 0)
                        break; // Client disconnected

                    // The first four bytes contans the counter for the request. 
                    // The following bytes are the actual command.
                    byte[] receivedData = new byte[recivedBytes];
                    Array.Copy(dataBuffer, 0, receivedData, 0, recivedBytes);
                    byte[] responseData = ServerDataRecived(receivedData);

                    if(responseData != null)
                    {
                        // Prepends the response with its connection counter and sends it back to the client.
                        byte[] toBeSent = new byte[4 + responseData.Length];
                        // BitConverter writes the counter in the host's byte order.
                        Buffer.BlockCopy(BitConverter.GetBytes(sendCounter), 0, toBeSent, 0, 4);
                        Buffer.BlockCopy(responseData, 0, toBeSent, 4, responseData.Length);
                        clientSocket.Send(toBeSent);

                        sendCounter++;
                    }
                }
                catch (SocketException)
                {
                    break; // Client timeout or disconnected
                }
            }
        }
    }
}
