using Xunit;
using static RaldaBex.Tests.Service;

namespace RaldaBex.Tests
{
    /// <summary>The error paths that MongateSmsGateway's jobs rest on.</summary>
    public class ErrorTests
    {
        const string Gw = "MongateSmsGateway.asmx";

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // Each send form reports a bad password its own way: -1 as text or SOAP result, or a
            // text in the first array element.
            Assert.Equal("-1", Text(Gw, "MongateQueryBalance", "userId", "13800000004", "password", "bad"));
            Assert.Equal("登陆失败", Strings(Gw, "MongateCsSPSendSmsExEx", "userId", "13800000004", "password", "bad",
                "pszMobis", Mobile, "pszMsg", "hi", "pszSubPort", "")[0]);
            Assert.Equal("-1", Soap(Gw, "MongateCsSendSms", "userId", "13800000004", "password", "bad",
                "pszMobis", Mobile, "pszMsg", "hi", "iMobiCount", "1", "pszSN", "").Part("MongateCsSendSmsResult"));
            Assert.Equal("-1", Text(Gw, "MongateVasSendSms", "userId", "13800000004", "password", "bad", "pszFeeCode", "0",
                "pszServiceNo", "1065", "pszOperCode", "x", "pszMatchNo", "1", "pszMobis", Mobile, "pszMsg", "hi"));
        }

        [Fact]
        public void NullAndEmptyParametersAreNamed()
        {
            // Null goes through SOAP and empty through Strings, and each is named by its own text.
            var soap = Soap(Gw, "MongateCsSPSendSmsExEx", "userId", "13800000004", "password", "444444",
                "pszMobis", null, "pszMsg", "hi", "pszSubPort", "");
            Assert.Equal("传入参数值有null值", soap.Parts("MongateCsSPSendSmsExExResult")[0]);
            Assert.Equal("传入参数值有空值", Strings(Gw, "MongateCsSPSendSmsExEx", "userId", "13800000004", "password", "444444",
                "pszMobis", "", "pszMsg", "hi", "pszSubPort", "")[0]);
        }

        [Fact]
        public void PlatformRefusalsComeBackAsTheirCodes()
        {
            // An iMobiCount of 3 for two mobiles is refused with -13.
            Assert.Equal("-13", Text(Gw, "MongateCsSendSmsEx", "userId", "13800000004", "password", "444444",
                "pszMobis", Mobile + ",13912345679", "pszMsg", "hi", "iMobiCount", "3"));
            // The count of 2 matches the two mobiles, so this refusal comes from the account.
            Assert.Equal("-10003", Text(Gw, "MongateCsSendSmsEx", "userId", "13800000009", "password", "999999",
                "pszMobis", Mobile + ",13912345679", "pszMsg", "hi", "iMobiCount", "2"));
        }
    }
}
