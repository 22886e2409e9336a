using System;
using System.Linq;
using Xunit;
using static RaldaBex.Tests.Service;

namespace RaldaBex.Tests
{
    /// <summary>MongateSmsGateway.asmx's jobs, each through the running service.</summary>
    public class GatewayTests
    {
        const string Gw = "MongateSmsGateway.asmx", Uid = "13800000004", Pwd = "444444", Id = "^[0-9]{16}$";
        const string Two = Mobile + ",13912345679";

        static string[] As(string uid, string pwd, string[] args) => new[] { "userId", uid, "password", pwd }.Concat(args).ToArray();
        static string Call(string method, params string[] args) => Text(Gw, method, As(Uid, Pwd, args));
        static int Balance() => int.Parse(Call("MongateQueryBalance"));

        [Fact]
        public void LoginReturnsAHandleThatAdminLists()
        {
            Assert.True(int.Parse(Text(Gw, "MongateConnect", "uid", "13800000001", "pwd", "111111")) > 0);
            Assert.Contains("13800000001|", Text("admin.asmx", "Test", "parm1", "admin", "parm2", "list"));
        }

        [Fact]
        public void BalanceAndUsedFollowWhatASendCosts()
        {
            int balance = Balance(), used = int.Parse(Call("MongateQueryUsed"));
            Assert.Equal("1", Call("MongateSendSms", "ToPhone", Mobile, "msg", "hi"));
            Assert.Equal(balance - 1, Balance());
            Assert.Equal(used + 1, int.Parse(Call("MongateQueryUsed")));
        }

        [Fact]
        public void ChangedPasswordIsTheOneThatLogsIn()
        {
            // Passes only while account 13800000005 still holds 555555; once changed, that
            // password is refused with -10001 below.
            Assert.Equal("1", Text(Gw, "MongateChangePwd", "userId", "13800000005", "password", "555555", "NewPassWord", "5555550"));
            Assert.Equal("100", Text(Gw, "MongateQueryBalance", "userId", "13800000005", "password", "5555550"));
            Assert.Equal("-10001", Text(Gw, "MongateConnect", "uid", "13800000005", "pwd", "555555"));
        }

        [Fact]
        public void RechargeCardIsUsedOnce()
        {
            string[] account = { "userId", "13800000006", "password", "666666" };
            int balance = int.Parse(Text(Gw, "MongateQueryBalance", account));
            string[] card = account.Concat(new[] { "pszCardNo", "900001", "pszCardPwd", "123456" }).ToArray();
            Assert.Equal(balance + 50, int.Parse(Text(Gw, "MongateRecharge", card)));
            // Card 900001 must be unused before the run; a second use of it is refused with
            // -10048.
            Assert.Equal("-10048", Text(Gw, "MongateRecharge", card));
        }

        [Fact]
        public void SendIsWrittenToTodaysRunLog()
        {
            // The Guid keeps the message unique, so the log match cannot hit a line from an
            // earlier run.
            string msg = "log-" + Guid.NewGuid();
            Assert.Equal("1", Call("MongateSendSms", "ToPhone", Mobile, "msg", msg));
            // Log line layout: method:userId mobile count message.
            Assert.Contains($"MongateSendSms:{Uid} {Mobile} 1 {msg}", Log());
        }

        [Fact]
        public void CustomerServiceSendsReturnTheMessageId()
        {
            // pszSN goes in empty and comes back holding the 16-digit message id.
            var soap = Soap(Gw, "MongateCsSendSms", As(Uid, Pwd, new[] { "pszMobis", Two, "pszMsg", "hi", "iMobiCount", "2", "pszSN", "" }));
            Assert.Equal("2", soap.Part("MongateCsSendSmsResult"));
            Assert.Matches(Id, soap.Part("pszSN"));
            Assert.Matches(Id, Call("MongateCsSendSmsEx", "pszMobis", Two, "pszMsg", "hi", "iMobiCount", "2"));
            // ExEx answers "1" then the id even for two mobiles, where the plain form answers the
            // count 2.
            var exEx = Strings(Gw, "MongateCsSendSmsExEx", As(Uid, Pwd, new[] { "pszMobis", Two, "pszMsg", "hi", "iMobiCount", "2" }));
            Assert.Equal("1", exEx[0]);
            Assert.Matches(Id, exEx[1]);
        }

        [Fact]
        public void SubPortSendsReturnTheIdAndTheValidAndInvalidMobiles()
        {
            var soap = Soap(Gw, "MongateCsSPSendSms", As(Uid, Pwd, new[] { "pszMobis", Mobile, "pszMsg", "hi", "iMobiCount", "1", "pszSubPort", "01", "pszSN", "" }));
            Assert.Equal("1", soap.Part("MongateCsSPSendSmsResult"));
            Assert.Matches(Id, soap.Part("pszSN"));
            Assert.Matches(Id, Call("MongateCsSPSendSmsEx", "pszMobis", Mobile, "pszMsg", "hi", "iMobiCount", "1", "pszSubPort", "01"));
            // ExEx answers "1", the id, then the accepted mobile and the rejected "123".
            var exEx = Strings(Gw, "MongateCsSPSendSmsExEx", As(Uid, Pwd, new[] { "pszMobis", Mobile + ",123", "pszMsg", "hi", "pszSubPort", "" }));
            Assert.Equal(new[] { "1", exEx[1], Mobile, "123" }, exEx);
            Assert.Matches(Id, exEx[1]);
        }

        [Fact]
        public void LongMessageIsSentOnlyByTheLongFormAndChargedPerPart()
        {
            string text = new string('x', 100);
            int balance = Balance();
            // 100 characters are refused by the short form with -10011, while the long form sends
            // them as two parts, so the balance drops by 2 and the refusal costs nothing.
            Assert.Equal("-10011", Call("MongateCsSPSendSmsEx", "pszMobis", Mobile, "pszMsg", text, "iMobiCount", "1", "pszSubPort", "01"));
            Assert.Matches(Id, Call("MongateCsSpSendSmsNew", "pszMobis", Mobile, "pszMsg", text, "iMobiCount", "1", "pszSubPort", "01"));
            Assert.Equal(balance - 2, Balance());
        }

        [Fact]
        public void VasSendReachesEveryMobile()
        {
            Assert.Equal("2", Call("MongateVasSendSms", "pszFeeCode", "0", "pszServiceNo", "1065", "pszOperCode", "x",
                "pszMatchNo", "1", "pszMobis", Two, "pszMsg", "hi"));
        }

        [Fact]
        public void UplinksAreReceivedOnceEachAndVasOnesApart()
        {
            const string uid = "13800000007", pwd = "777777";
            string[] account = { "userId", uid, "password", pwd };
            // The comma in the body survives because the message is everything after the fifth
            // field.
            Feed("cs", uid, "13911111111", "one, with a comma");
            var soap = Soap(Gw, "MongateCsGetSms", account);
            Assert.Equal("1", soap.Part("MongateCsGetSmsResult"));
            Assert.Matches("^[0-9-]{10},[0-9:]{8},13911111111,1065701,\\*,one, with a comma$", soap.Parts("strMsg").Single());
            Feed("cs", uid, "13911111111", "two");
            Assert.EndsWith(",two;", Text(Gw, "MongateCsGetSmsEx", account));
            Feed("cs", uid, "13911111111", "three");
            Assert.EndsWith(",three", Strings(Gw, "MongateCsGetSmsExEx", account).Single());
            Feed("vas", uid, "13911111111", "four");
            // A vas uplink is not handed out by the cs calls, only by MongateVasGetSms.
            Assert.Equal("0", Text(Gw, "MongateCsGetSmsEx", account));
            Assert.EndsWith(",four", Soap(Gw, "MongateVasGetSms", account).Parts("strMsg").Single());
        }

        [Fact]
        public void StatusReportsAreFetchedStoredAndQueried()
        {
            const string uid = "13800000008", pwd = "888888";
            string[] account = { "userId", uid, "password", pwd };
            string Send() => Text(Gw, "MongateCsSendSmsEx", As(uid, pwd, new[] { "pszMobis", Mobile, "pszMsg", "hi", "iMobiCount", "1" }));
            string Report(string id) => $"^[0-9-]{{10}},[0-9:]{{8}},{id},\\*,0,DELIVRD$";
            string[] Query(string[] who, string id, string from, string to) =>
                Strings(Gw, "MongateCsGetStatusReportB", who.Concat(new[] { "MsgId", id, "pszsTime", from, "pszeTime", to }).ToArray());

            // Each send is followed by a fetch, so every fetch returns exactly that send's one
            // report.
            string id1 = Send();
            var soap = Soap(Gw, "MongateCsGetStatusReport", account);
            Assert.Equal("1", soap.Part("MongateCsGetStatusReportResult"));
            Assert.Matches(Report(id1), soap.Parts("Msg").Single());
            string id2 = Send();
            Assert.Matches(Report(id2), Text(Gw, "MongateCsGetStatusReportEx", account));
            string id3 = Send();
            Assert.Matches(Report(id3), Strings(Gw, "MongateCsGetStatusReportExEx", account).Single());

            var byId = Query(account, id1, "", "");
            Assert.Equal("OK", byId[0]);
            Assert.Matches(Report(id1), byId.Skip(1).Single());
            string today = DateTime.Now.ToString("yyyy-MM-dd"), tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            // "OK" plus the three reports above; assumes this account has no other reports today.
            Assert.Equal(4, Query(account, "", today, tomorrow).Length);
            // Another account asking for id1 gets only "OK".
            Assert.Equal(new[] { "OK" }, Query(new[] { "userId", "13800000001", "password", "111111" }, id1, "", ""));
            // A start time without an end time is refused.
            Assert.Equal(new[] { "参数非法" }, Query(account, "", today, ""));
        }
    }
}
