/*
 * TCP client for the local service. It reads newline-delimited replies on a background thread,
 * raising MessageReceived for each, and sends messages as single lines. ConnectServer must come
 * before Start or SendMessage.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 客户端：连接本机的服务，发送消息并接收回复（每行一条）
    /// </summary>
    public class Client : IDisposable
    {
        private readonly TcpClient _client = new TcpClient();

        public event Action<string> MessageReceived;

        public void ConnectServer()
        {
            _client.Connect(IPAddress.Loopback, Server.Port);
        }

        public void Start()
        {
            // The reader thread ends quietly once the connection closes, including after Dispose.
            new Thread(() => Server.ReadLines(_client, line =>
            {
                var handler = MessageReceived;
                if (handler != null) handler(line);
            })) { IsBackground = true }.Start();
        }

        public void SendMessage(string message)
        {
            Server.WriteLine(_client, message);
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}
