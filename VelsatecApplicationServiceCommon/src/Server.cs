/*
 * Line-based messaging over loopback TCP. Start listens on Port, and a background thread accepts
 * clients; each client is read on its own thread, which raises MessageReceived per line.
 * SendMessage writes one line to each connected client, and Stop closes the listener and all
 * connections. The client list is shared by these threads and locked on each use. Client uses
 * ReadLines and WriteLine too, so both ends share the same UTF-8, newline-ended framing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 服务端：在本机接收客户端的消息（每行一条），并把回复发给所有客户端
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Client connects to this same constant, so both ends must agree on it.
        /// </summary>
        public const int Port = 18730;

        /// <summary>
        /// Connected clients; the accept, reader and sender threads all touch the list, so each
        /// access locks it.
        /// </summary>
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        private TcpListener _listener;

        /// <summary>
        /// Raised on the reading thread of whichever client sent the line, so handlers can run
        /// concurrently.
        /// </summary>
        public event Action<string> MessageReceived;

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    // AcceptTcpClient blocks; Stop makes it throw, which ends the loop through the
                    // catch below.
                    var client = _listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    new Thread(() => Read(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                //已停止监听
            }
        }

        /// <summary>
        /// 停止监听并关闭所有连接
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
            List<TcpClient> clients;
            // The copy is closed outside the lock, because closing wakes reader threads that then
            // lock the list to remove themselves.
            lock (_clients) clients = _clients.ToList();
            foreach (var client in clients)
            {
                client.Close();
            }
        }

        private void Read(TcpClient client)
        {
            try
            {
                ReadLines(client, line =>
                {
                    var handler = MessageReceived;
                    if (handler != null) handler(line);
                });
            }
            finally
            {
                // Removal happens however reading ends, so SendMessage stops writing to a closed
                // client.
                lock (_clients) _clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// 逐行读取直到连接关闭；处理一行时的异常只记录，不中断连接
        /// </summary>
        internal static void ReadLines(TcpClient client, Action<string> received)
        {
            try
            {
                // The reader is not disposed, since that would close the stream; closing is left
                // to whoever owns the client.
                var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
                string line;
                // ReadLine returns null when the peer closes its side, which ends the loop
                // normally.
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        received(line);
                    }
                    catch (Exception e)
                    {
                        Log.Write(e.ToString());
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                //连接已关闭
            }
        }

        internal static void WriteLine(TcpClient client, string message)
        {
            // A message containing a newline would arrive as several lines, so messages must be
            // single-line, as compact JSON is.
            var bytes = new UTF8Encoding(false).GetBytes(message + "\n");
            //进度与结果可能来自不同线程，一行须完整写出
            lock (client) client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void SendMessage(string message)
        {
            List<TcpClient> clients;
            lock (_clients) clients = _clients.ToList();
            foreach (var client in clients)
            {
                try
                {
                    // A failed write to one client is logged, and the remaining clients still get
                    // the line.
                    WriteLine(client, message);
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                }
            }
        }
    }
}
