using System.Diagnostics;
using System.Net;
using System.Threading;
using Xunit;
using static RaldaBex.Tests.Service;

namespace RaldaBex.Tests
{
    /// <summary>admin.asmx's jobs, and Global's list of connections and blacklist.</summary>
    public class AdminTests
    {
        /// <summary>
        /// Runs even when an assert fails, putting server 0 back so TestService and later logins
        /// keep the first server.
        /// </summary>
        const string Admin = "admin.asmx";

        static string Test(string parm1, string parm2) => Text(Admin, "Test", "parm1", parm1, "parm2", parm2);

        [Fact]
        public void TestServiceReachesTheFirstServer()
        {
            Assert.StartsWith("Service OK, Connect SMS Server0 OK", Text(Admin, "TestService"));
        }

        [Fact]
        public void AdminLoginIsListedUntilCleared()
        {
            Assert.True(int.Parse(Text(Admin, "MongateConnect", "uid", "13800000003", "pwd", "333333")) > 0);
            Assert.Contains("13800000003|", Test("admin", "list"));
            var other = Client(IPAddress.Parse("127.0.0.2"));
            // A client from another address is refused, and the list below shows nothing was
            // cleared.
            Assert.Contains("无管理权限", other.GetStringAsync("admin.asmx/Test?parm1=admin&parm2=clear").Result);
            Assert.Contains("13800000003|", Test("admin", "list"));
            Assert.Equal("clear OK", Test("admin", "clear"));
            Assert.DoesNotContain("13800000003|", Test("admin", "list"));
        }

        [Fact]
        public void SetupMovesLoginsToTheSecondServer()
        {
            try
            {
                Assert.Contains("修改后：服务器：127.0.0.2", Test("setup", "1"));
                Assert.True(int.Parse(Text("MongateSmsGateway.asmx", "MongateConnect", "uid", "13800000003", "pwd", "333333")) > 0);
                Assert.StartsWith("服务器：127.0.0.2 ", Test("admin", "list"));
            }
            finally
            {
                Assert.Contains("修改后：服务器：127.0.0.1", Test("setup", "0"));
            }
        }

        [Fact]
        public void BlacklistedAddressIsRefusedUntilRemoved()
        {
            var client = Client(IPAddress.Parse("127.0.0.2"));
            // GetAsync reads the body whatever the status code, where GetStringAsync would throw
            // on a refusal sent with an error status.
            string Answer() => client.GetAsync("admin.asmx/TestService").Result.Content.ReadAsStringAsync().Result;
            try
            {
                Assert.Contains(";127.0.0.2;", Test("addblicklist", "127.0.0.2"));
                Assert.StartsWith("IP被禁用", Answer());
            }
            finally
            {
                Assert.Equal(";", Test("removeblicklist", "127.0.0.2"));
            }
            Assert.Contains("Service OK", Answer());
        }

        [Fact]
        public void IdleConnectionIsDroppedOnceOvertimeHasPassed()
        {
            Assert.True(int.Parse(Text(Admin, "MongateConnect", "uid", "13800000001", "pwd", "111111")) > 0);
            var clock = Stopwatch.StartNew();
            // Polls every 5 s for at most 180 s, so the idle overtime must be under about three
            // minutes.
            while (Test("admin", "list").Contains("13800000001|") && clock.Elapsed.TotalSeconds < 180)
                Thread.Sleep(5000);
            Assert.DoesNotContain("13800000001|", Test("admin", "list"));
        }
    }
}
