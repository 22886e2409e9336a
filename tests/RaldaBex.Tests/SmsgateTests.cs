using System.Linq;
using Xunit;
using static RaldaBex.Tests.Service;

namespace RaldaBex.Tests
{
    /// <summary>Smsgate.asmx's jobs.</summary>
    public class SmsgateTests
    {
        const string Gate = "Smsgate.asmx", Uid = "13800000002", Pwd = "222222";

        static string Send() => Text(Gate, "SendSms", "UserId", Uid, "Pwd", Pwd, "Phones", Mobile, "Msg", "hi", "SendTime", "", "SubPort", "01");

        [Fact]
        public void SendSmsReturnsTheMessageId()
        {
            Assert.Matches("^[0-9]{16}$", Send());
        }

        [Fact]
        public void GetSmsReturnsEachUplinkOnceThenNull()
        {
            Feed("cs", Uid, "13911111111", "first, with a comma");
            Feed("cs", Uid, "13922222222", "second");
            var first = Get(Gate, "GetSms", "UserId", Uid, "Pwd", Pwd);
            Assert.Equal(new[] { "13911111111", "1065701", "first, with a comma" },
                new[] { first.Element(Ns + "Src").Value, first.Element(Ns + "Des").Value, first.Element(Ns + "Msg").Value });
            Assert.Equal("second", Get(Gate, "GetSms", "UserId", Uid, "Pwd", Pwd).Element(Ns + "Msg").Value);
            // Each uplink is handed out once, in feed order, and a third call returns an empty
            // element.
            Assert.False(Get(Gate, "GetSms", "UserId", Uid, "Pwd", Pwd).HasElements);
        }

        [Fact]
        public void GetRepReturnsAndStoresTheReportsOfASend()
        {
            string id = Send();
            // GetRep can carry reports of other sends, so the one whose Src is this message id is
            // picked.
            var report = Get(Gate, "GetRep", "UserId", Uid, "Pwd", Pwd).Elements(Ns + "Report")
                .Single(r => r.Element(Ns + "Src").Value == id);
            Assert.Equal(new[] { "*", "0", "DELIVRD" }, new[] { "Des", "State", "Reson" }.Select(n => report.Element(Ns + n).Value));
            // Two entries: "OK" and the report GetRep just stored.
            Assert.Equal(2, Strings("MongateSmsGateway.asmx", "MongateCsGetStatusReportB", "userId", Uid, "password", Pwd,
                "MsgId", id, "pszsTime", "", "pszeTime", "").Length);
        }
    }
}
