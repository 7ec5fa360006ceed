using System.Collections.Generic;
using CalvaBex.Common;
using Newtonsoft.Json;
using Xunit;

namespace CalvaBex.Common.Tests
{
    public class MessageTests
    {
        [Fact]
        public void BrokerMessageIsParsedAndBuilt()
        {
            var details = new MessageDetails();
            details.Set("startHost", new Dictionary<string, string> { { "machineId", "M1" }, { "udp", "true" }, { "port", "443" } });
            Assert.Equal("startHost?machineId=M1&udp=true&port=443", details.msg);

            var send = new SendMessageModel { message_type = "MESSAGE_TO", message_details = details, to_machine_id = "M1", to_username = "host" };
            string json = JsonConvert.SerializeObject(send);
            Assert.DoesNotContain("viewer_username", json);

            var received = new ReceiveMessageModel { msg = details.msg, from_machine_id = "M1", from_username = "host", viewer_topicid = "topic7" };
            Assert.True(received.isValid());
            Assert.Equal("startHost", received.getCommand());
            Assert.Equal("topic7", received.getReplyToUserName());
            var p = received.getParams();
            Assert.True(ReceiveMessageModel.GetBoolParam(p, "udp"));
            Assert.Equal(443, ReceiveMessageModel.GetIntParam(p, "port"));
            Assert.Equal("M1", ReceiveMessageModel.GetStringParam(p, "machineId"));
            Assert.Equal("dflt", ReceiveMessageModel.GetStringParam(p, "missing", "dflt"));
        }

        [Fact]
        public void ParamsAreAddedAndRemovedAnywhere()
        {
            var m = new ReceiveMessageModel { msg = "startHost?a=1&b=2&c=3" };
            m.AddParam("d", "4");
            Assert.Equal("4", m.getParams()["d"]);

            m.RemoveParam("b");
            Assert.Equal("startHost?a=1&c=3&d=4", m.msg);
            m.RemoveParam("a");
            Assert.Equal("startHost?c=3&d=4", m.msg);
            m.RemoveParam("d");
            Assert.Equal("startHost?c=3", m.msg);
            m.RemoveParam("c");
            Assert.False(m.IsKeyExists("c"));
            Assert.Equal("startHost", m.getCommand());
        }

        [Fact]
        public void ValueHoldingEqualsSignIsKeptWhole()
        {
            var p = MessageParser.getParams("cmd?token=abc==&x=1");
            Assert.Equal("abc==", p["token"]);
            Assert.Equal(string.Empty, MessageParser.getCommand(""));
        }
    }
}
