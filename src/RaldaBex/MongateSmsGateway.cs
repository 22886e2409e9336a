/*
 * Exposes an SMS platform as ASP.NET web methods. Each method logs in through
 * SmsService.MWGateway, forwards one request on the socket it gets back, and turns the gateway's
 * integer result and byte buffers into ints, strings or string arrays. Sockets are cached per user
 * name and password in a SocketList kept in Application state, so requests for the same account
 * share one connection. Connect reuses that cache, while MongateConnect always logs in again and
 * replaces the cached socket. Most methods run in the same order: check arguments, Connect, call
 * the gateway, and on a result from -200 to -100 call MongateConnect and retry once.
 * Zero-terminated buffers are decoded with the default encoding, and fetched status reports are
 * also stored through DbClass.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Text;
using RaldaBex;

namespace RaldaBex
{
    /// <summary>
    /// A new instance is created for each web request, so anything that must last between calls
    /// lives in the static fields or in Application state, not in instance fields.
    /// </summary>
    public class MongateSmsGateway : System.Web.Services.WebService
    {
        /// <summary>
        /// Static, so it is shared by every instance; each constructor overwrites it from
        /// Application["Serverip"] before any gateway call uses it.
        /// </summary>
        private static string ServerIp;    //平台IP
        /// <summary>
        /// Read from Application["Serverport"] with an unboxing cast, so the stored value must be a
        /// boxed int; anything else throws and is swallowed by the constructor's catch.
        /// </summary>
        private static int ServerPort;     //平台端口 

        //客户端口列表
        RaldaBex.SmsService.SocketList list;
        /// <summary>
        /// Binds this instance to the shared socket list and platform address held in Application
        /// state under "SockList", "Serverip" and "Serverport". These entries must have been stored
        /// before the first request arrives. If a cast throws, the empty catch hides it and the
        /// remaining assignments are skipped.
        /// </summary>
        public MongateSmsGateway()
        {
            InitializeComponent();
            try
            {
                // This assignment runs first; if it throws, neither static field is refreshed by
                // this instance and they keep whatever an earlier instance stored.
                list = (RaldaBex.SmsService.SocketList)Application["SockList"];
                ServerIp = (string)Application["Serverip"];  //平台IP
                ServerPort = (int)Application["Serverport"];     //平台端口  
            }
            catch
            {
            }
        }

        private System.ComponentModel.IContainer components = null;

        //以下是 Web 服务设计器所必需的
        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Standard designer dispose: components is never assigned here, so in practice only the
        /// base WebService disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //CODEGEN:此过程是 Web 服务设计器所必需的
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 连网关内部函数
        /// </summary>
        /// <param name="uid">用户名</param>
        /// <param name="pwd">密码</param>
        /// <returns></returns>
        private int Connect(string uid, string pwd)
        {
            // Connect rejects a null user name, a null password or an empty user name with -1. An
            // empty password is not rejected. Otherwise it returns a cached socket for the pair if
            // one exists, or logs in and caches the new socket.
            if (uid == null || pwd == null || uid.Equals(""))
            {
                return -1;
            }
            // The lock covers only the list lookup, so the slow login call below runs without
            // holding the application-wide lock and other requests are not blocked meanwhile.
            Application.Lock();
            RaldaBex.SmsService.Record r = list.Search(uid, pwd);     //从在线列表中根据用户名密码查找
            Application.UnLock();
            if (r != null)
            {
                // The cached socket is returned without any liveness check; callers find a dead
                // connection through a gateway result between -200 and -100 and then call
                // MongateConnect.
                return r.sock; //在线，返回连接
            }
            else
            {
                int sock;
                try
                {
                    // Any exception from the login call is turned into -1 here without being
                    // logged, unlike the public MongateConnect.
                    sock = SmsService.MWGateway.MongateConnect(ServerIp, ServerPort, uid, pwd); //重新登陆
                }
                catch
                {
                    return -1;
                }
                RaldaBex.SmsService.MWGateway.WriteLog("Connect返回：" + sock + " " + uid);
                // Only positive socket values are cached; zero or a negative gateway code is
                // returned unchanged, and every caller treats a value of zero or below as a failed
                // login.
                if (sock > 0)
                {
                    Application.Lock();
                    // The list is searched a second time under the lock because another request
                    // may have logged in the same account after the first lookup. Example: two
                    // requests both miss, then get sockets 7 and 9; the first adds 7, the second
                    // finds that record, disconnects 9 and returns 7. The list thus keeps one
                    // socket per account.
                    r = list.Search(uid, pwd);    //其间已登陆的连接留用，本次连接断开
                    if (r == null)
                        list.Add(new RaldaBex.SmsService.Record(uid, pwd, sock));
                    else
                    {
                        SmsService.MWGateway.MongateDisconnect(sock);
                        sock = r.sock;
                    }
                    Application.UnLock();
                }
                return sock;
            } 
        }
        #region  客户识别码接口函数
        /// <summary>
        ///  连接平台   建立和平台的连接，uid 和pwd相同时只建立一次连接
        ///  </summary>
        ///  <param name="uid">用户名</param>
        ///  <param name="pwd">密码</param>
        /// <returns>大于-1的值表示成功，socket;负值表示错误</returns>
        [WebMethod(Description = "登陆")]
        public int MongateConnect(string uid, string pwd)
        {
            // Unlike Connect, this always opens a fresh connection even when one is cached. That
            // is why the retry branches in the other methods call it: it replaces a socket that
            // the gateway has reported as unusable.
            if (uid == null || pwd == null || uid.Equals(""))
            {
                return -1;
            }
            int sock; //socket
            try
            {
                // Any exception from this call, including from the list operations below, is
                // logged with the user name and answered with -1.
                sock = SmsService.MWGateway.MongateConnect(ServerIp, ServerPort, uid, pwd);  //用户名定长20，密码定长20 
                RaldaBex.SmsService.MWGateway.WriteLog("MongateConnect返回：" + sock + " " + uid);
                // Zero and negative results skip the cache and are returned to the caller as the
                // raw gateway code.
                if (sock > 0)
                {
                    Application.Lock();
                    RaldaBex.SmsService.Record r = list.Search(uid, pwd);
                    if (r == null)
                    {
                        list.Add(new RaldaBex.SmsService.Record(uid, pwd, sock));
                    }
                    else
                    {
                        // The old socket is closed before the record takes the new one, so later
                        // Connect calls for this account get the new socket. A concurrent request
                        // still holding the old value will be using a disconnected socket.
                        SmsService.MWGateway.MongateDisconnect(r.sock);  //断开原有连接
                        r.Update(sock);
                    }
                    Application.UnLock();
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateConnect执行错误uid：" + uid + " " + e.Message);
                return -1;
            }
            // Returns the raw login result: a positive socket on success, or the gateway's own
            // non-positive code.
            return sock;
        }

        /// <summary>
        /// 查询帐号余额
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>大于-1的值表示成功，余额数量;负值表示错误</returns>
        [WebMethod(Description = "查询余额条数")]
        public int MongateQueryBalance(string userId, string password)
        {
            // An empty user name passes this check but is then rejected by Connect, which also
            // returns -1.
            if (userId == null || password == null)
            {
                return -1;
            }
            // The log records the socket that Connect returned, so a failed login shows up as a
            // non-positive value next to the user name.
            int sock = Connect(userId, password);
            RaldaBex.SmsService.MWGateway.WriteLog("MongateQueryBalance返回：" + sock + " " + userId);
            if (sock <= 0)
            {
                return -1;
            }
            else
            {
                int ret;
                try
                {
                    ret = SmsService.MWGateway.MongateQueryBalance(sock);
                    // A result from -200 to -100 inclusive triggers one forced relogin and a
                    // second query. For example, -150 is retried while -99 or -201 is returned as
                    // is. Whatever the second attempt returns is final; there is no further retry.
                    if (ret <= -100 && ret >= -200)
                    {
                        //连接失效，重新登陆再发送
                        sock = MongateConnect(userId, password);
                        if (sock <= 0)
                        {
                            return -1;
                        }
                        ret = SmsService.MWGateway.MongateQueryBalance(sock);
                    }
                }
                catch (Exception e)
                {
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateQueryBalance执行错误uid：" + userId + " " + e.Message);
                    // -999 marks an exception, which keeps it apart from the -1 used for argument
                    // and login failures.
                    return -999;
                }
                return ret;
            }
        }

        /// <summary>
        /// 查询帐号已使用条数
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>大于-1的值表示成功，已使用数量;负值表示错误</returns>
        [WebMethod(Description = "查询已使用条数")]
        public int MongateQueryUsed(string userId, string password)
        {
            if (userId == null || password == null)
            {
                return -1;
            }
            int sock = Connect(userId, password);
            if (sock <= 0)
            {
                return -1;
            }
            else
            {
                int ret;
                try
                {
                    ret = SmsService.MWGateway.MongateQueryBalance(sock);
                    ret = SmsService.MWGateway.MongateQueryUsed(sock);
                    // Same retry rule as the balance query: only a result from -200 to -100 leads
                    // to a relogin and one repeated used-count query.
                    if (ret <= -100 && ret >= -200)
                    {
                        //连接失效，重新登陆再发送
                        sock = MongateConnect(userId, password);
                        if (sock <= 0)
                        {
                            return -1;
                        }
                        ret = SmsService.MWGateway.MongateQueryUsed(sock);
                    }
                }
                catch (Exception e)
                {
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateQueryUsed执行错误uid：" + userId + " " + e.Message);
                    return -999;
                }
                return ret;
            }
        }

        /// <summary>
        /// 修改用户密码
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="NewPassWord">新密码</param>
        /// <returns></returns>
        [WebMethod(Description = "修改密码")]
        public int MongateChangePwd(string userId, string password, string NewPassWord)
        {
            if (userId == null || password == null || NewPassWord == null)
            {
                return -1;
            }
            int sock = Connect(userId, password);
            if (sock <= 0)
            {
                return -1;
            }
            else
            {
                int ret;
                try
                {
                    // The current password is sent along with the new one, and the same socket
                    // cached for the old credentials is used.
                    ret = SmsService.MWGateway.MongateChangePwd(sock, userId, password, NewPassWord);
                    if (ret <= -100 && ret >= -200)
                    {
                        //连接失效，重新登陆再发送
                        sock = MongateConnect(userId, password);
                        if (sock <= 0)
                        {
                            return -1;
                        }
                        // For exactly -200 the method reports 1 after a successful relogin and
                        // does not send the change again. For -199 to -100 the change is re-sent
                        // on the new socket. Example: -200 becomes 1, while -150 leads to a second
                        // MongateChangePwd call whose result is returned.
                        if (ret == -200)
                        {
                            ret = 1;
                        }
                        else
                        {
                            ret = SmsService.MWGateway.MongateChangePwd(sock, userId, password, NewPassWord);
                        }
                    }
                }
                catch (Exception e)
                {
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateChangePwd执行错误uid：" + userId + " " + e.Message);
                    return -999;
                }
                return ret;
            }
        }

        /// <summary>
        /// 单发函数只能用于单个号码测试发送不收取状态报告
        /// 除用户名和密码外的其它参数均用字符型，
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="ToPhone">收信手机号码，以英文逗号分隔的字符串 1000个/次 </param>
        /// <param name="msg">短信的内容以英文逗号分隔的字符串 70字符/次</param> 
        /// <returns>大于-1的值表示成功，余额数量;负值表示错误</returns>
        [WebMethod(Description = "单发函数只能用于单个号码测试发送不收取状态报告")]
        public int MongateSendSms(string userId, string password, string ToPhone, string msg)
        {
            if (userId == null || password == null || ToPhone == null || msg == null)
            {
                return -1;
            }
            int sock = Connect(userId, password);
            if (sock <= 0)
            {
                return -1;
            }
            int ret;
            try
            {
                // The phone list and text are passed to the gateway unchanged; no count or length
                // check is made here.
                ret = SmsService.MWGateway.MongateSendSms(sock, ToPhone, msg);
                // One log line per gateway attempt, holding the user, numbers, result and text;
                // the retry below logs its own line.
                RaldaBex.SmsService.MWGateway.WriteLog("MongateSendSms:" + userId + " " + ToPhone + " " + ret + " " + msg);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        return -1;
                    }
                    ret = SmsService.MWGateway.MongateSendSms(sock, ToPhone, msg);
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateSendSms:" + userId + " " + ToPhone + " " + ret + " " + msg);
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateSendSms执行错误uid：" + userId + " " + e.Message);
                return -999;
            }
            return ret;
        }

        /// <summary>
        /// 客服双向发送函数，号码中间以英文逗号分隔
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="pszMobis">收信手机号码，以英文逗号分隔的字符串</param>
        /// <param name="pszMsg">短信的内容以英文逗号分隔的字符串 70字符/次</param>
        /// <param name="iMobiCount">手机号码数目</param>
        /// <param name="pszSN">返回序列标识给调用者(返回参数)</param>
        /// <returns>大于-1的值表示成功，余额数量;负值表示错误</returns>
        [WebMethod(Description = "客服双向发送函数，号码中间以英文逗号分隔")]
        public int MongateCsSendSms(string userId, string password, string pszMobis, string pszMsg, int iMobiCount, ref string pszSN)
        {
            // A 50-byte buffer for the serial number. The call receives a reference to its first
            // byte so the gateway can write into it.
            byte[] b = new byte[50];
            // Cleared before any check, so every early return leaves the caller with an empty
            // serial number.
            pszSN = "";
            // Only a count of zero is rejected; a negative count is passed on to the gateway.
            if (userId == null || password == null || pszMobis == null || pszMsg == null || iMobiCount == 0)
            {
                return -1;
            }
            int sock = Connect(userId, password);
            if (sock <= 0)
            {
                return -1;
            }
            int ret;
            try
            {
                 ret= SmsService.MWGateway.MongateCsSendSms(sock, pszMobis, pszMsg, iMobiCount, ref b[0]);
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSendSms:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        return -1;
                    }
                    ret = SmsService.MWGateway.MongateCsSendSms(sock, pszMobis, pszMsg, iMobiCount, ref b[0]);
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSendSms:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                }
                // The serial number is read only on a positive result by scanning to the first
                // zero byte. Example: bytes 'A','B',0 give "AB". Without a zero in the 50 bytes,
                // the scan runs past the array end and the resulting exception is answered with
                // -999.
                if (ret > 0)
                {
                    int i = 0;
                    for (; b[i] != 0; i++) ;
                    // On .NET Framework, Encoding.Default is the system's ANSI code page, so the
                    // bytes are decoded the way the host machine's locale defines.
                    pszSN = System.Text.Encoding.Default.GetString(b, 0, i);
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSendSms执行错误uid：" + userId + " " + e.Message);
                return -999;
            }
            return ret;
        }

        /// <summary>
        /// 客服网关，群发信息
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="pszMobis">收信手机号码，以英文逗号分隔的字符串</param>
        /// <param name="pszMsg">短信的内容以英文逗号分隔的字符串 70字符/次</param>
        /// <param name="iMobiCount">手机号码数目</param>
        /// <returns>大于-1的值表示成功,余额数量;负值表示错误；返回sn为空串连接错误</returns>
        [WebMethod(Description = "客服网关，群发信息")]
        public string MongateCsSendSmsEx(string userId, string password, string pszMobis, string pszMsg, int iMobiCount)
        {
            byte[] b = new byte[50];
            int ret, sock;
            // Starts as "-1" so that argument and login failures return that text, while gateway
            // errors later return their own number as text.
            string sn = "-1";
            if (userId == null || password == null || pszMobis == null || pszMsg == null || iMobiCount == 0)
            {
                return sn;
            }
            sock = Connect(userId, password);
            if (sock <= 0)
            {
                return sn;
            }
            try
            {
                ret = SmsService.MWGateway.MongateCsSendSms(sock, pszMobis, pszMsg, iMobiCount, ref b[0]);
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSendSmsEx:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        return sn;
                    }
                    // For exactly -200 the send is not repeated after a successful relogin and ret
                    // becomes 1. The serial number read below then comes from whatever the first
                    // call left in b.
                    if (ret == -200)
                    {
                        ret = 1;
                    }
                    else
                    {
                        ret = SmsService.MWGateway.MongateCsSendSms(sock, pszMobis, pszMsg, iMobiCount, ref b[0]);
                        RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSendSmsEx:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                    }

                }
                if (ret > 0)
                {
                    int i = 0;
                    for (; b[i] != 0; i++) ;
                    sn = System.Text.Encoding.Default.GetString(b, 0, i);
                }
                else
                {
                    // A non-positive gateway code is returned as decimal text, for example 0
                    // becomes "0"; the caller tells serial numbers from codes by this.
                    sn = ret.ToString();
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSendSmsEx执行错误uid：" + userId + " " + e.Message);
                // Exceptions give the fixed text "-999", matching the integer code used by the
                // int-returning methods.
                return "-999";
            }
            b = null;
            return sn;
        }


        /// <summary>
        /// 客服子端口发送
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="pszMobis">收信手机号码，以英文逗号分隔的字符串</param>
        /// <param name="pszMsg">短信的内容以英文逗号分隔的字符串 70字符/次</param>
        /// <param name="iMobiCount">手机号码数目</param>
        /// <param name="pszSubPort">子端口号</param>
        /// <returns>大于-1的值表示成功,余额数量;负值表示错误；返回sn为空串连接错误</returns>
        /// <remarks>uid和pwd相同时共用一个连接, 两次调用间隔不小于100 ms, 返回值大于0时第一个字节表示批发个数,如果返回值等于-1, 表示连接失败请重新连接,其他负值表示错误.</remarks>   
        [WebMethod(Description = "客服子端口发送")]
        public string MongateCsSPSendSmsEx(string userId, string password, string pszMobis, string pszMsg, int iMobiCount, string pszSubPort)
        {
            byte[] b = new byte[50];
            int ret,sock;
            string sn = "";
            // A null sub-port is rejected, but an empty one is passed to the gateway as is;
            // MongateCsSPSendSmsExEx substitutes "*" instead.
            if (userId == null || password == null || pszMobis == null || pszMsg == null || iMobiCount == 0 || pszSubPort == null)
            {
                return "-1";
            }
            sock = Connect(userId, password);
            if (sock <= 0)
            {
                return "-1";
            }
            try
            {
                // Same call shape as the plain send, with the sub-port added; the serial number
                // lands in b from its first byte.
                ret = SmsService.MWGateway.MongateCsSPSendSms(sock, pszMobis, pszMsg, iMobiCount, pszSubPort, ref b[0]);
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSmsEx:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        return "-1";
                    }
                    ret = SmsService.MWGateway.MongateCsSPSendSms(sock, pszMobis, pszMsg, iMobiCount, pszSubPort, ref b[0]);
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSmsEx:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                }
                // A positive result yields the zero-terminated serial from b; zero or a negative
                // code is returned as its decimal text.
                if (ret > 0)
                {
                    int i = 0;
                    for (; b[i] != 0; i++) ;
                    sn = System.Text.Encoding.Default.GetString(b, 0, i);
                }
                else
                {
                    sn = ret.ToString();
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSmsEx执行错误uid：" + userId + " " + e.Message);
                return "-999";
            }
            return sn;
        }

        /// <summary>
        /// 客服子端口发送
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="pszMobis">收信手机号码，以英文逗号分隔的字符串</param>
        /// <param name="pszMsg">短信的内容以英文逗号分隔的字符串 70字符/次</param>
        /// <param name="iMobiCount">手机号码数目</param>
        /// <param name="pszSubPort">子端口号</param>
        /// <param name="pszSN">返回值表示成功时用作更新本地数据库，返回序列标识给调用者(返回参数)</param>
        /// <returns></returns>
        [WebMethod(Description = "客服子端口发送")]
        public int MongateCsSPSendSms(string userId, string password, string pszMobis, string pszMsg, int iMobiCount, string pszSubPort, ref string pszSN)
        {
            byte[] b = new byte[50];
            int ret, sock;
            // Set to empty before the checks, so the pszSN == null test below never fires and
            // early returns leave an empty serial.
            pszSN = "";
            if (userId == null || password == null || pszMobis == null || pszMsg == null || iMobiCount == 0 || pszSubPort == null || pszSN == null)
            {
                return -1;
            }
            sock = Connect(userId, password);
            if (sock <= 0)
            {
                return -1;
            }
            try
            {
                // Unlike MongateCsSPSendSmsEx, the raw integer is returned and the serial travels
                // back through the ref parameter.
                ret = SmsService.MWGateway.MongateCsSPSendSms(sock, pszMobis, pszMsg, iMobiCount, pszSubPort, ref b[0]);
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSms:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        return -1;
                    }
                    ret = SmsService.MWGateway.MongateCsSPSendSms(sock, pszMobis, pszMsg, iMobiCount, pszSubPort, ref b[0]);
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSms:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                }
                // The serial is filled only for a positive result; otherwise pszSN stays empty and
                // the code is returned.
                if (ret > 0)
                {
                    int i = 0;
                    for (; b[i] != 0; i++) ;
                    pszSN = System.Text.Encoding.Default.GetString(b, 0, i);
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSms执行错误uid：" + userId + " " + e.Message);
                return -999;
            }
            return ret;
        }


        /// <summary>
        /// 发送增值通道信息
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="pszFeeCode">收费代码</param>
        /// <param name="pszServiceNo">服务号</param>
        /// <param name="pszOperCode">业务代码</param>
        /// <param name="pszMatchNo">匹配关键字</param>
        /// <param name="pszMobis">收信手机号码，以英文逗号分隔的字符串</param>
        /// <param name="pszMsg">短信的内容以英文逗号分隔的字符串 70字符/次</param>
        /// <returns>大于-1的值表示成功,余额数量;负值表示错误；</returns>
        [WebMethod(Description = "发送增值通道信息函数")]
        public int MongateVasSendSms(string userId, string password, string pszFeeCode, string pszServiceNo, string pszOperCode, string pszMatchNo, string pszMobis, string pszMsg)
        {   //输入的参数均为字符串型
            if (userId == null || password == null || pszFeeCode == null || pszServiceNo == null || pszOperCode == null || pszMatchNo == null || pszMobis == null || pszMsg == null)
            {
                return -1;
            }

            int ret, sock;
            // The number count is derived by splitting on commas rather than taken from the
            // caller. "a,b,c" gives 3, an empty string gives 1, and a trailing comma adds an empty
            // entry to the count.
            int iMobiCount = pszMobis.Split(new char[] { ',' }).Length;
            try
            {
                // Connect runs inside the try here, so an exception during login becomes -999
                // instead of leaving the method.
                sock = Connect(userId, password);
                if (sock <= 0)
                {
                    return -1;
                }
                ret = SmsService.MWGateway.MongateVasSendSms(sock, pszFeeCode, pszServiceNo, pszOperCode, pszMatchNo, pszMobis, pszMsg, iMobiCount);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        // Returns the non-positive login result itself rather than -1, so the
                        // caller may see a gateway code here.
                        return sock;
                    }
                    ret = SmsService.MWGateway.MongateVasSendSms(sock, pszFeeCode, pszServiceNo, pszOperCode, pszMatchNo, pszMobis, pszMsg, iMobiCount);
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateVasSendSms执行错误uid：" + userId + " " + e.Message);
                return -999;
            }
            return ret;
        }

        /// <summary>
        /// 接收增值通道上行信息
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="strMsg">消息内容（返回参数）</param>
        /// <returns>大于-1的值表示成功,余额数量;负值表示错误；</returns>
        [WebMethod(Description = "接收增值通道上行信息函数")]
        public int MongateVasGetSms(string userId, string password, ref string[] strMsg)
        {
            int sock, ret, n, k, i;
            // 127500 bytes hold exactly 500 records at the 255-byte stride used below.
            byte[] b = new byte[127500];
            // Stays null on every path except a positive result.
            strMsg = null;
            if (userId == null || password == null) { return -1; }
            sock = Connect(userId, password);
            if (sock <= 0)
            {
                return -1;
            }
            try
            {
                ret = SmsService.MWGateway.MongateVasGetSms(sock, ref b[0]);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        return -1;
                    }
                    ret = SmsService.MWGateway.MongateVasGetSms(sock, ref b[0]);
                }
                if (ret > 0)
                {
                    // ret is the number of records. Record i starts at i * 255, so ret = 3 reads
                    // from offsets 0, 255 and 510, each up to its first zero byte. A count above
                    // 500 would index past the buffer and end in -999.
                    strMsg = new string[ret];
                    for (i = 0; i < ret; i++)
                    {
                        n = i * 255;
                        k = 0;
                        // The inner scan finds the length of the zero-terminated text inside one
                        // 255-byte slot.
                        for (; b[n + k] != 0; k++) ;
                        strMsg[i] = System.Text.Encoding.Default.GetString(b, n, k);
                    }
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateVasGetSms执行错误uid：" + userId + " " + e.Message);
                return -999;
            }
            return ret;
        }

        /// <summary>
        /// 接收上行信息
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="strMsg">消息内容（返回参数）</param>
        /// <returns></returns>
        [WebMethod(Description = "接收上行信息函数")]
        public int MongateCsGetSms(string userId, string password, ref string[] strMsg)
        {
            int sock, ret, n, k, i;
            // Same 500 slots of 255 bytes as MongateVasGetSms, filled by the customer-service
            // receive call instead of the value-added one.
            byte[] b = new byte[127500];
            strMsg = null;
            if (userId == null || password == null) { return -1; }
            sock = Connect(userId, password);
            if (sock <= 0)
            {
                return -1;
            }
            try
            {
                ret = SmsService.MWGateway.MongateCsGetSms(sock, ref b[0]);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        return -1;
                    }
                    ret = SmsService.MWGateway.MongateCsGetSms(sock, ref b[0]);
                }
                // Decoding mirrors MongateVasGetSms: one string per record, each read from its own
                // 255-byte slot up to the first zero.
                if (ret > 0)
                {
                    strMsg = new string[ret];
                    for (i = 0; i < ret; i++)
                    {
                        n = i * 255;
                        k = 0;
                        for (; b[n + k] != 0; k++) ;
                        strMsg[i] = System.Text.Encoding.Default.GetString(b, n, k);
                    }
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsGetSms执行错误uid：" + userId + " " + e.Message);
                return -999;
            }
            return ret;
        }

        /// <summary>
        /// 接收状态报告
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="Msg">状态报告</param>
        /// <returns>0：没有短信状态报告接收；大于0：具体返回条数;负值表示错误</returns>
        [WebMethod(Description = "接收状态报告函数")]
        public int MongateCsGetStatusReport(string userId, string password, ref string[] Msg)
        {
            // Starts as a one-element array so the error paths can put a description in Msg[0]; on
            // success it is replaced with ret entries.
            Msg = new string[1];
            int sock;
            int ret;
            // 128000 bytes give 501 full 255-byte slots, one more than the 127500-byte buffers
            // elsewhere.
            byte[] b = new byte[128000];
            if (userId == null || password == null)
            {
                Msg[0] = "参数为null";
                return -1;
            }
            try
            {
                // Login happens inside the try, so its exceptions are logged and answered with
                // -999 and "服务器未知错误".
                sock = Connect(userId, password);
                if (sock <= 0)
                {
                    Msg[0] = "登陆失败";
                    return -1;
                }
                ret = SmsService.MWGateway.MongateCsGetStatusReport(sock, ref b[0]);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        Msg[0] = "登陆失败";
                        return -1;
                    }
                    ret = SmsService.MWGateway.MongateCsGetStatusReport(sock, ref b[0]);
                }
                // Zero (no reports) or a negative code returns a one-element array whose text
                // comes from GetRet for that code. Reports are neither decoded nor stored in that
                // case.
                if (ret <= 0)
                {
                    Msg[0] = SmsService.MWGateway.GetRet(ret);
                    return ret;
                }
                int i = 0;
                // On success the array grows to ret entries, each decoded from its 255-byte slot
                // exactly as in MongateCsGetSms.
                Msg = new string[ret];
                int n, k;
                for (n = 0; n < ret; n++)
                {
                    k = n * 255;
                    i = 0;
                    for (; b[k + i] != 0; i++) ;
                    Msg[n] = System.Text.Encoding.Default.GetString(b, k, i);
                }
                //加入数据库
                DbClass db = new DbClass();
                // Reports are stored under the user id before returning. If storage throws, the
                // catch overwrites Msg[0] of the already decoded array and returns -999, although
                // the reports have been fetched from the gateway.
                db.AddReport(userId, Msg);
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsGetStatusReport执行错误uid：" + userId + " " + e.Message);
                Msg[0] = "服务器未知错误";
                return -999;
            }
            return ret;
        }

        /// <summary>
        /// 接收状态报告  返回字符串型
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>参数或登陆错误返回-1，负数为发送错误编号;
        /// 正常返回格式如：2009-05-18,15:41:32,0518154127116007,*,0,DELIVRD,2009-05-18,15:41:32,0518154127116004,*,0,DELIVRD </returns>
        [WebMethod(Description = "接收状态报告函数,返回字符串型 参数或登陆错误返回-1，负数为发送错误编号;\r\n正常返回格式如：2009-05-18,15:41:32,0518154127116007,*,0,DELIVRD……多条以英文分号(;)分隔" )]
        public string MongateCsGetStatusReportEx(string userId, string password)
        {
            // This method has no try/catch, so an exception from login, the gateway or the
            // database leaves the web method unhandled.
            int sock;
            int ret;
            string Msg = "0";
            byte[] b = new byte[128000];
            if (userId == null || password == null)
            {
                return "-1";
            }
            sock = Connect(userId, password);
            if (sock <= 0)
            {
                return "-1";
            }
            // This variant fills the buffer with a single zero-terminated string from offset 0,
            // not with 255-byte slots.
            ret = SmsService.MWGateway.MongateCsGetStatusReportEx(sock, ref b[0]);
            if (ret <= -100 && ret >= -200)
            {
                //连接失效，重新登陆再发送
                sock = MongateConnect(userId, password);
                if (sock <= 0)
                {
                    return "-1";
                }
                ret = SmsService.MWGateway.MongateCsGetStatusReportEx(sock, ref b[0]);
            }
            if (ret <= 0)
            {
                // Zero or a negative code comes back as its decimal text, so "0" means no reports.
                Msg = ret.ToString();
            }
            else
            {
                int i = 0;
                for (; b[i] != 0; i++) ;
                Msg = System.Text.Encoding.Default.GetString(b, 0, i);

                // The stored entries come from splitting on ';', while the caller gets the unsplit
                // text. If the text ends with ';', the split adds an empty last entry: "a;b;"
                // gives "a", "b" and "".
                string[] str = Msg.Split(new char[] { ';' });  //分解回复信息成回复条数
                DbClass db = new DbClass();
                db.AddReport(userId, str);    //将状态报告入库

            }

            return Msg;
        }

        /// <summary>
        /// 接收上行信息    返回字符串
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>参数或登陆错误返回-1，负数为发送错误编号,
        /// 正常返回以英文逗号分隔的上行信息，
        /// 多条以英文分号(;)分隔</returns>
        [WebMethod(Description = "接收上行信息函数")]
        public string MongateCsGetSmsEx(string userId, string password)
        {
            int sock;
            int ret;
            byte[] b = new byte[128000];
            // Preset to "0"; it is replaced on every path that reaches the end, either by the
            // result code or by the joined records.
            string Msg = "0";
            if (userId == null || password == null)
            {
                return "-1";
            }
            sock = Connect(userId, password);
            if (sock <= 0)
            {
                return "-1";
            }
            // Uses the slot-based receive call, so the records are joined below from 255-byte
            // slots rather than read as one string.
            ret = SmsService.MWGateway.MongateCsGetSms(sock, ref b[0]);
            if (ret <= -100 && ret >= -200)
            {
                //连接失效，重新登陆再发送
                sock = MongateConnect(userId, password);
                if (sock <= 0)
                {
                    return "-1";
                }
                ret = SmsService.MWGateway.MongateCsGetSms(sock, ref b[0]);
            }
            if (ret <= 0)
            {
                Msg = ret.ToString();
            }
            else
            {
                int i = 0;
                // Starts at null because C# string concatenation treats null as empty. Records "x"
                // and "y" become "x;y;", and every record, including the last, is followed by ';'.
                Msg = null;
                for (int n = 0; n < ret; n++)
                {
                    int k = n * 255;
                    i = 0;
                    for (; b[k + i] != 0; i++) ;
                    Msg = Msg + System.Text.Encoding.Default.GetString(b, k, i) + ';';
                }

            }

            return Msg;
        }

        /// <summary>
        /// 帐户充值
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="pszCardNo">充值卡号</param>
        /// <param name="pszCardPwd">充值卡密码</param>
        /// <returns>负值表示错误</returns>
        [WebMethod(Description = "帐户充值")]
        public int MongateRecharge(string userId, string password, string pszCardNo, string pszCardPwd)
        {
            // All four values must be non-null; empty strings pass through to the gateway.
            if (userId == null || password == null || pszCardNo == null || pszCardPwd == null)
            {
                return -1;
            }
            int sock = Connect(userId, password);
            if (sock <= 0)
            {
                return -1;
            }
            // No try/catch here, so an exception from the recharge call or the relogin leaves the
            // web method unhandled.
            int ret = SmsService.MWGateway.MongateRecharge(sock, pszCardNo, pszCardPwd);
            if (ret <= -100 && ret >= -200)
            {
                //连接失效，重新登陆再发送
                sock = MongateConnect(userId, password);
                if (sock <= 0)
                {
                    return -1;
                }
                ret = SmsService.MWGateway.MongateRecharge(sock, pszCardNo, pszCardPwd);
            }
            return ret;
        }

        /// <summary>
        /// 客服双向发送函数，返回字符串数组
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="pszMobis">收信手机号码，以英文逗号分隔的字符串</param>
        /// <param name="pszMsg">短信的内容 70字符/次</param>
        /// <param name="iMobiCount">手机号码数目</param>
        /// <returns>0维错误编号(成功时为1);1维信息编号(错误时为null)</returns>
        [WebMethod(Description = "客服双向发送函数ExEx返回二维字符串：0维错误编号(成功时为1);1维信息编号(错误时为null)")]
        public string[] MongateCsSendSmsExEx(string userId, string password, string pszMobis, string pszMsg, int iMobiCount)
        {
            byte[] b = new byte[50];
            // Slot 1 stays null unless the send succeeds, so callers read the code in slot 0
            // first.
            string[] result = new string[2];
            if (userId == null || password == null || pszMobis == null || pszMsg == null || iMobiCount == 0)
            {
                result[0] = "-1";
                return result;
            }
            int sock = Connect(userId, password);
            if (sock <= 0)
            {
                result[0] = "-1";
                return result;
            }
            int ret;
            try
            {
                ret = SmsService.MWGateway.MongateCsSendSms(sock, pszMobis, pszMsg, iMobiCount, ref b[0]);
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSendSmsExEx:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        result[0] = "-1";
                        return result;
                    }
                    ret = SmsService.MWGateway.MongateCsSendSms(sock, pszMobis, pszMsg, iMobiCount, ref b[0]);
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSendSmsExEx:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                }
                // Success is reported as "1" in slot 0 with the serial in slot 1; otherwise slot 0
                // holds the gateway code as text.
                if (ret > 0)
                {
                    int i = 0;
                    for (; b[i] != 0; i++) ;
                    result[0] = "1";
                    result[1] = System.Text.Encoding.Default.GetString(b, 0, i);
                }
                else
                {
                    result[0] = ret.ToString();
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSendSmsExEx执行错误uid：" + userId + " " + e.Message);
                // Exceptions put "-999" in slot 0 and leave slot 1 null.
                result[0] = "-999";
                return result;
            }
            return result;
        }

        /// <summary>
        /// 接收上行信息    返回字符数组
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>参数错误、登陆错误、无上行内容或处理错误返回null;
        /// 否则每一项为一条以英文逗号分隔的上行信息</returns>
        [WebMethod(Description = "接收上行信息函数")]
        public string[] MongateCsGetSmsExEx(string userId, string password)
        {
            int sock;
            int ret;
            byte[] b = new byte[127500];
            // Stays null on every failure and also when ret is zero, so a null reply does not tell
            // "no messages" apart from an error.
            string[] Msg = null;
            if (userId == null || password == null)
            {
                return null;
            }
            sock = Connect(userId, password);
            if (sock <= 0)
            {
                return null;
            }

            try
            {
                ret = SmsService.MWGateway.MongateCsGetSms(sock, ref b[0]);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        return null;
                    }
                    ret = SmsService.MWGateway.MongateCsGetSms(sock, ref b[0]);
                }
                // Same 255-byte slot decoding as MongateCsGetSms; there are only as many entries
                // as the gateway reported.
                if (ret > 0)
                {
                    int i = 0;
                    Msg = new string[ret];
                    for (int n = 0; n < ret; n++)
                    {
                        int k = n * 255;
                        i = 0;
                        for (; b[k + i] != 0; i++) ;
                        Msg[n] = System.Text.Encoding.Default.GetString(b, k, i);
                    }
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsGetSmsExEx执行错误uid：" + userId + " " + e.Message);
                return null;
            }
            return Msg;
        }



        /// <summary>
        /// 接收状态报告函数,返回字符串数组
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>返回：参数错误、登陆错误、无状态报告返回null;
        /// 正常返回格式:日期,时间,信息编号,*,状态,状态详细信息(0接收成功 1发送暂缓 2接收失败)
        /// 如：2009-05-18,15:41:32,0518154127116007,*,0,DELIVRD
        /// </returns>
        [WebMethod(Description =  "接收状态报告函数,返回字符串数组 返回：参数错误、登陆错误、无状态报告返回null;\r\n正常返回格式:日期,时间,信息编号,*,状态,状态详细信息(0接收成功 1发送暂缓 2接收失败)\r\n如：2009-05-18,15:41:32,0518154127116007,*,0,DELIVRD")]
        public string[] MongateCsGetStatusReportExEx(string userId, string password)
        {
            int sock;
            int ret;
            // Uses the 127500-byte, 500-slot buffer, unlike MongateCsGetStatusReport, which
            // allocates 128000 bytes for the same call.
            byte[] b = new byte[127500];
            DbClass db = null;
            string[] Msg = null;
            if (userId == null || password == null)
            {
                return null;
            }
            sock = Connect(userId, password);
            if (sock <= 0)
            {
                return null;
            }
            try
            {
                ret = SmsService.MWGateway.MongateCsGetStatusReport(sock, ref b[0]);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        return null;
                    }
                    ret = SmsService.MWGateway.MongateCsGetStatusReport(sock, ref b[0]);
                }
                // Only a positive count decodes and stores reports; zero, negative codes and login
                // failures all return null.
                if (ret > 0)
                {
                    int i = 0;
                    Msg = new string[ret];
                    int n, k;
                    for (n = 0; n < ret; n++)
                    {
                        k = n * 255;
                        i = 0;
                        for (; b[k + i] != 0; i++) ;
                        Msg[n] = System.Text.Encoding.Default.GetString(b, k, i);
                    }
                    //加入数据库
                    db = new DbClass();
                    // Reports are stored before being returned; if storage throws, the caller gets
                    // null even though the reports were fetched.
                    db.AddReport(userId, Msg);
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsGetStatusReportExEx执行错误uid：" + userId + " " + e.Message);
                return null;
            }

            return Msg;
        }

        /// <summary>
        /// 子端口发送函数，正确返回值四维字符串数组
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="pszMobis">发送的对应手机号码，个数应与 pszMsg相同</param>
        /// <param name="pszMsg">短信的内容以英文逗号分隔的字符串 70字符/次</param>
        /// <param name="pszSubPort">子端口号</param>
        /// <returns>0维无描述;1维信息编号;2维正确号码;3维错误号码</returns>
        /// <remarks>正确返回时0维为错误描述为空</remarks>
        [WebMethod(Description = "子端口发送函数，正确返回值四维字符串数组,(0维 错误描述-正确返回空串;1维信息编号;2维正确号码;3维错误号码)")]
        public string[] MongateCsSPSendSmsExEx(string userId, string password, string pszMobis, string pszMsg, string pszSubPort)
        {
            int sock;
            int ret;
            int num;
            byte[] sn = null;
            byte[] smobis = null;
            byte[] fmobis = null;
            // Four slots: description or "1", serial, successful numbers and failed numbers. Early
            // returns fill only slot 0 and leave the rest null.
            string[] strMsg = new string[4];  //声明返回信息变量
            string state = "";  //声明状态变量
            string smob = "";   //声明成功的手机号码变量
            string fmob = "";   //声明发送失败的手机号码变量
            if (userId == null || password == null || pszMobis == null || pszMsg == null || pszSubPort == null)
            {
                strMsg[0] = "传入参数值有null值";
                return strMsg;
            }
            // Empty user, password, numbers or text are rejected; an empty sub-port is allowed and
            // replaced by "*" further down.
            if (userId == "" || password == "" || pszMobis == "" || pszMsg == "")
            {
                strMsg[0] = "传入参数值有空值";
                return strMsg;
            }
            // The number list is capped at 17000 characters and the text at 70 characters; the
            // message names 1000 numbers as the meaning of the first cap.
            if (pszMobis.Length > 17000 || pszMsg.Length > 70)
            {
                strMsg[0] = "号码个数超过1000或者信息长度超过70";
                return strMsg;
            }
            try
            {
                // Login is inside the try, so its exceptions end in "服务器处理错误".
                sock = Connect(userId, password);
                if (sock <= 0)
                {
                    strMsg[0] = "登陆失败";
                    return strMsg;
                }
                // The count is derived from commas, as in MongateVasSendSms; a trailing comma adds
                // one to it.
                num = pszMobis.Split(new char[] { ',' }).Length;


                sn = new byte[50];
                // The success and failure number buffers are the same 17000 size as the cap on
                // pszMobis.
                smobis = new byte[17000];
                fmobis = new byte[17000];

                if (pszSubPort == "")
                {
                    // An empty sub-port is sent as "*".
                    pszSubPort = "*";
                }
                // One call returns three zero-terminated results: the serial into sn, the accepted
                // numbers into smobis and the rejected numbers into fmobis.
                ret = SmsService.MWGateway.MongateCsSPSendSmsEx(sock, pszMobis, pszMsg, num, pszSubPort, ref sn[0], ref smobis[0], ref fmobis[0]);
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSmsExEx:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                if (ret <= -100 && ret >= -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        strMsg[0] = "服务器错误";
                        return strMsg;
                    }
                    ret = SmsService.MWGateway.MongateCsSPSendSmsEx(sock, pszMobis, pszMsg, num, pszSubPort, ref sn[0], ref smobis[0], ref fmobis[0]);
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSmsExEx:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                }
                // On a result of zero or below, state, smob and fmob stay empty, and the check
                // below reports a failure with the code.
                if (ret > 0)
                {
                    int i = 0;
                    for (; sn[i] != 0; i++) ;
                    state = System.Text.Encoding.Default.GetString(sn, 0, i);     //返回的状态
                    i = 0;
                    for (; smobis[i] != 0; i++) ;
                    smob = System.Text.Encoding.Default.GetString(smobis, 0, i);  //返回成功的号码
                    i = 0;
                    for (; fmobis[i] != 0; i++) ;
                    fmob = System.Text.Encoding.Default.GetString(fmobis, 0, i);  //返回失败的号码
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSmsExEx执行错误uid：" + userId + " " + e.Message);
                strMsg[0] = "服务器处理错误";
                return strMsg;
            }
            // Success depends on whether any accepted number came back, not on ret alone. Example:
            // ret is 1 but smobis is empty, so slot 0 becomes "发送失败：1".
            if (smob.Trim() == "")
            {
                strMsg[0] = "发送失败：" + ret;
            }
            else
            {
                strMsg[0] = "1";
            }
            // The serial and both number lists are returned even on failure, holding empty text
            // when the gateway gave none.
            strMsg[1] = state;
            strMsg[2] = smob;
            strMsg[3] = fmob;
            return strMsg;
        }

        /// <summary>
        /// 根据信息编号或者时间段查询状态报告
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <param name="MsgId"></param>
        /// <param name="pszsTime">开始时间yyyy-mm-dd,如2009-05-01</param>
        /// <param name="pszeTime">结束时间yyyy-mm-dd,如2009-05-31，不包含此日期</param>
        /// <returns></returns>
        [WebMethod(Description = "根据信息编号或者时间段查询状态报告")]
        public string[] MongateCsGetStatusReportB(string userId, string password, string MsgId, string pszsTime, string pszeTime)
        { 
            // No null checks of its own: Connect returns -1 for a null user or password, so userId
            // is non-null by the time it is escaped in the query.
            string[] str = null;

            int sock;
            string strSql = null;
            DbClass db = null;
            try
            {
                sock=Connect(userId, password);
                if (sock <= 0)
                {
                    str = new string[1];
                    str[0] = "登陆失败";
                    return str;
                }
                // A message id takes priority over the date range and matches as a prefix through
                // LIKE. Single quotes are doubled so the value stays one SQL string literal.
                if (MsgId != null && MsgId.Trim() != "")
                {
                    MsgId = MsgId.Replace("'", "''");
                    strSql = " MsgId like '" + MsgId + "%'";
                }
                else if (pszsTime != null && pszsTime.Trim()!="" && pszeTime != null && pszeTime.Trim()!="")
                {
                    pszsTime = pszsTime.Replace("'", "''");
                    pszeTime = pszeTime.Replace("'", "''");
                    // Both dates must be non-blank for this branch, and both are quote-escaped the
                    // same way as the message id.
                    strSql = " sTime between '" + pszsTime + "' and '" + pszeTime + "'";
                }
                else
                {
                    str = new string[1];
                    str[0] = "参数非法";
                    return str;
                }

                db = new DbClass();
                // The static connection string is checked only after a DbClass has been
                // constructed; an empty value ends the request with "数据库连接错误".
                if (DbClass.connstr == "")
                {
                    str = new string[1];
                    str[0] = "数据库连接错误";
                    return str;
                }
                // At most 1000 rows are read, filtered by the escaped user id plus the clause
                // built above.
                System.Data.DataView dv = db.GetSqlView("select top 1000 report from tb_report_temp where Userid='" + userId.Replace("'", "''") + "' and " + strSql);
                if (dv == null)
                {
                    str = new string[1];
                    str[0] = "服务器错误";
                    return str;
                }
                // Slot 0 holds "OK" and the rows follow: three rows give an array of length 4, and
                // no rows give just "OK".
                str = new string[dv.Table.Rows.Count + 1];
                str[0] = "OK";
                int i;
                for (i = 0; i < dv.Table.Rows.Count; i++)                    //返回筛选出的条数
                {
                    str[i + 1] = dv.Table.Rows[i][0].ToString();
                }
            }
            catch (Exception e)
            {
                // Logs the full exception text, not the short message with the user id that the
                // other methods write.
                SmsService.MWGateway.WriteLog(e.ToString());
                str = new string[1];
                str[0] = "服务器错误";
                return str;
            }
            return str;
        }
        /// <summary>
        /// 客服子端口发送
        /// </summary>
        /// <param name="userId">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="pszMobis">收信手机号码，以英文逗号分隔的字符串</param>
        /// <param name="pszMsg">短信的内容以英文逗号分隔的字符串 简体中文发送70字符/次 英文发送140字符/次</param>
        /// <param name="iMobiCount">手机号码数目</param>
        /// <param name="pszSubPort">子端口号</param>
        /// <returns>支持长信息，空串连接错误，错误编号，成功返回流水号</returns>
        [WebMethod(Description = "支持长信息")]
        public string MongateCsSpSendSmsNew(string userId, string password, string pszMobis, string pszMsg, int iMobiCount, string pszSubPort)
        {
            byte[] b = new byte[50];
            string sn = null;
            // The sub-port is not null-checked here and is passed to the gateway as is.
            if (userId == null || password == null || pszMobis == null || pszMsg == null || iMobiCount == 0)
            {
                sn = "-1";
                return sn;
            }
            int sock = Connect(userId, password);
            if (sock <= 0)
            {
                sn = "-1";
                return sn;
            }
            int ret;
            try
            {
                ret = SmsService.MWGateway.MongateCsSPSendSmsNew(sock, pszMobis, pszMsg, iMobiCount, pszSubPort, ref b[0]);
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSmsNew:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                // Here the relogin range is -199 to -100, so -200 is returned as "-200" without a
                // retry, unlike the inclusive range in the other methods.
                if (ret <= -100 && ret > -200)
                {
                    //连接失效，重新登陆再发送
                    sock = MongateConnect(userId, password);
                    if (sock <= 0)
                    {
                        sn = "-1";
                        return sn;
                    }
                    ret = SmsService.MWGateway.MongateCsSPSendSmsNew(sock, pszMobis, pszMsg, iMobiCount, pszSubPort, ref b[0]);
                    RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSmsNew:" + userId + " " + pszMobis + " " + ret + " " + pszMsg);
                }
                // A positive result returns the zero-terminated serial from b; otherwise the code
                // is returned as text, and exceptions give "-999".
                if (ret > 0)
                {
                    int i = 0;
                    for (; b[i] != 0; i++) ;
                    sn = System.Text.Encoding.Default.GetString(b, 0, i);
                }
                else
                {
                    sn = ret.ToString();
                }
            }
            catch (Exception e)
            {
                RaldaBex.SmsService.MWGateway.WriteLog("MongateCsSPSendSmsNew执行错误uid：" + userId + " " + e.Message);
                sn="-999";
                return sn;
            }
            return sn;
        }

        #endregion

    }
}
