/*
 * Wraps a Client for one program. The constructor connects, forwards each received line through
 * its own MessageReceived, and starts reading. Send writes a ComMessage holding only the program
 * name and type as one JSON line.
 */
using System;

namespace Velsatec.Application.Service.Common
{
    /// <summary>
    /// 以软件的名义向服务发送请求，并转发服务的回复
    /// </summary>
    public class SendMessageToService : IDisposable
    {
        private readonly string _appName;

        private readonly Client _client = new Client();

        public event Action<string> MessageReceived;

        public SendMessageToService(string appName)
        {
            _appName = appName;
            // Connecting here makes construction throw when no service is listening.
            _client.ConnectServer();
            _client.MessageReceived += message =>
            {
                var handler = MessageReceived;
                if (handler != null) handler(message);
            };
            // Lines arriving before a caller subscribes to MessageReceived are dropped, since
            // reading starts inside the constructor.
            _client.Start();
        }

        public void Send(MessageType messageType)
        {
            _client.SendMessage(JsonResolver.ToJsonString(new ComMessage { AppName = _appName, MessageType = messageType }));
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
