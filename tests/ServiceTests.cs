using System.Collections.Concurrent;
using System.Reflection;
using Velsatec.Application.Service;
using Velsatec.Application.Service.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the service through its own OnStart and talks to it as the apps do, over localhost.
    /// </summary>
    public class ServiceTests
    {
        static ServiceTests()
        {
            var service = new VelsatecApplicationService();
            service.GetType().GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
        }

        [Fact]
        public void RequestIsAnsweredUnderTheAppsName()
        {
            TestEnvironment.Install("EasiSign", "1.0");
            TestEnvironment.Unpublish("EasiSign");
            var replies = new BlockingCollection<ComMessage>();
            using (var link = new SendMessageToService("EasiSign"))
            {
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

                client.SendMessage("this is not a message");
                client.SendMessage(JsonResolver.ToJsonString(new ComMessage { AppName = "EasiSign", MessageType = MessageType.VersionInfoRequest }));

                string reply;
                Assert.True(replies.TryTake(out reply, 30000));
                Assert.Equal("EasiSign", JsonResolver.ToObject<ComMessage>(reply).AppName);
            }
        }
    }
}
