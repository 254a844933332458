/*
 * xUnit builds a new instance for each test, so every test gets its own service, started through
 * its non-public OnStart and stopped through OnStop in Dispose. Each test installs EasiSign and
 * removes its release, so a version request is answered with IsNewest and needs no package. The
 * tests talk to the service in three ways: a raw TcpClient, SendMessageToService, and Client. Each
 * message is one line of JSON.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Velsatec.Application.Service;
using Velsatec.Application.Service.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the service through its own OnStart for each test, talks to it as the apps do, over
    /// localhost, and stops it through OnStop.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private readonly VelsatecApplicationService _service = new VelsatecApplicationService();

        public ServiceTests()
        {
            // The empty string array is wrapped in an object array. Passed directly, it would bind
            // as the params array itself, and OnStart would be invoked with no arguments.
            Call("OnStart", new object[] { new string[0] });
        }

        public void Dispose()
        {
            Call("OnStop");
        }

        private void Call(string method, params object[] args)
        {
            // Looks the method up by name among non-public instance methods and invokes it on this
            // test's service.
            _service.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_service, args);
        }

        [Fact]
        public void StopClosesTheLinkAndThePort()
        {
            TestEnvironment.Install("EasiSign", "1.0");
            TestEnvironment.Unpublish("EasiSign");
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, Server.Port);
                client.GetStream().ReadTimeout = 10000;
                var reader = new StreamReader(client.GetStream());
                // One JSON line per message. The reply is read back as one line.
                new StreamWriter(client.GetStream()) { AutoFlush = true }.WriteLine(
                    JsonResolver.ToJsonString(new ComMessage { AppName = "EasiSign", MessageType = MessageType.VersionInfoRequest }));
                Assert.NotNull(reader.ReadLine());

                Call("OnStop");

                // A null from ReadLine means the service closed the connection. The failed connect
                // that follows shows the port is no longer listening.
                Assert.Null(reader.ReadLine());
                Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, Server.Port));
            }
        }

        [Fact]
        public void RequestIsAnsweredUnderTheAppsName()
        {
            TestEnvironment.Install("EasiSign", "1.0");
            TestEnvironment.Unpublish("EasiSign");
            var replies = new BlockingCollection<ComMessage>();
            using (var link = new SendMessageToService("EasiSign"))
            {
                // Replies arrive on another thread, so they go into a blocking collection that the
                // test waits on for up to 30 seconds.
                link.MessageReceived += message => replies.Add(JsonResolver.ToObject<ComMessage>(message));
                link.Send(MessageType.VersionInfoRequest);

                ComMessage reply;
                Assert.True(replies.TryTake(out reply, 30000));
                Assert.Equal("EasiSign", reply.AppName);
                Assert.Equal(UpdateResult.IsNewest, reply.EventArgs.Result);
            }
        }

        [Fact]
        public void LineThatIsNotAMessageDoesNotStopTheService()
        {
            TestEnvironment.Install("EasiSign", "1.0");
            TestEnvironment.Unpublish("EasiSign");
            var replies = new BlockingCollection<string>();
            using (var client = new Client())
            {
                client.ConnectServer();
                client.Start();
                client.MessageReceived += replies.Add;

                // A line that is not JSON goes first. The service must still answer the valid
                // request after it under the app's name.
                client.SendMessage("this is not a message");
                client.SendMessage(JsonResolver.ToJsonString(new ComMessage { AppName = "EasiSign", MessageType = MessageType.VersionInfoRequest }));

                string reply;
                Assert.True(replies.TryTake(out reply, 30000));
                Assert.Equal("EasiSign", JsonResolver.ToObject<ComMessage>(reply).AppName);
            }
        }
    }
}
