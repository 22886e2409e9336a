using System;
using System.Runtime.InteropServices;
using System.IO;


namespace RaldaBex.SmsService
{

/// <summary>
	/// 封装了sdk的函数原型
	/// </summary>
	public class MWGateway
	{
		#region 系统变量

		#region 

		/// <summary>
		/// A ref byte passes the address of a single byte, so marshalling checks no length. Callers
		/// must pass the first element of an array large enough for what the library writes. String
		/// arguments are marshalled as ANSI, which is the DllImport default.
		/// </summary>
		[DllImport("MWGateway.dll", EntryPoint = "MongateCsSPSendSmsEx")]
			public static extern int MongateCsSPSendSmsEx( int sock ,
			String pszMobis , 
			String pszMsg,
			int iMobiCount,
			String pszSubPort,
			ref byte pszSN,
			ref byte pszValid,
			ref byte pszInvalid);

		/// <summary>
		/// The marshaller copies the returned native string into a managed string.
		/// </summary>
		[DllImport("MWGateway.dll", EntryPoint = "MongateGetVer")]
		public static extern string MongateGetVer();

		/// <summary>
		/// admin treats a positive result as a socket handle and anything else as an error code
		/// listed in GetRet.
		/// </summary>
		[DllImport("MWGateway.dll", EntryPoint = "MongateConnect")]	
		public static extern int MongateConnect(String pszIP , int iPort , String pszAccount , String pszPwd) ;
		
		[DllImport("MWGateway.dll", EntryPoint = "MongateDisconnect")]	
		public static extern void MongateDisconnect(int sock) ;
				
		[DllImport("MWGateway.dll", EntryPoint = "MongateQueryBalance")]
		public static extern int MongateQueryBalance(int sock) ;
				
		[DllImport("MWGateway.dll", EntryPoint = "MongateQueryUsed")]
		public static extern int MongateQueryUsed(int sock) ;

        [DllImport("MWGateway.dll", EntryPoint = "MongateTestConn")]
		public static extern int MongateTestConn(int sock) ;
				
		[DllImport("MWGateway.dll", EntryPoint = "MongateChangePwd")]
		public static extern int MongateChangePwd(int sock , String pszAccount , String pszOldPwd, String pszNewPwd) ;

		[DllImport("MWGateway.dll", EntryPoint = "MongateRecharge")]
		public static extern int MongateRecharge(int sock , String pszCardNo , String pszCardPwd) ;
        
		[DllImport("MWGateway.dll", EntryPoint = "MongateSendSms")]
		public static extern int MongateSendSms(int sock , String pszMobi , String pszMsg) ;
			
		/// <summary>
		/// The same buffer rule as above applies to every ref byte output from here on.
		/// </summary>
		[DllImport("MWGateway.dll", EntryPoint = "MongateGetSmsEx")]
		public static extern int MongateGetSmsEx(int sock , ref byte strMsg ) ; 

		[DllImport("MWGateway.dll", EntryPoint = "MongateCsSendSms")]
		public static extern int MongateCsSendSms(int sock , String pszMobis , String pszMsg,
			int iMobiCount, ref byte pszSN) ;

		[DllImport("MWGateway.dll", EntryPoint = "MongateCsSPSendSms")]
		public static extern int MongateCsSPSendSms(int sock , String pszMobis , String pszMsg,
			int iMobiCount, String pszSubPort, ref byte pszSN) ;
		
		[DllImport("MWGateway.dll", EntryPoint = "MongateCsGetSms")]
		public static extern int MongateCsGetSms(int sock , ref byte strMsg ) ; 

		[DllImport("MWGateway.dll", EntryPoint = "MongateCsGetSmsEx")]
		public static extern int MongateCsGetSmsEx(int sock , ref byte strMsg ) ; 
				
		[DllImport("MWGateway.dll", EntryPoint = "MongateCsGetStatusReport")]
		public static extern int MongateCsGetStatusReport(int sock , ref byte strMsg ) ; 
		
		[DllImport("MWGateway.dll", EntryPoint = "MongateCsGetStatusReportEx")]
		public static extern int MongateCsGetStatusReportEx(int sock , ref byte strMsg ) ; 
		
		[DllImport("MWGateway.dll", EntryPoint = "MongateVasSendSms")]
		public static extern int MongateVasSendSms(int sock , String pszFeeCode ,
			String pszServiceNo , String pszOperCode , String pszMatchNo ,
			String pszMobis , String pszMsg, int iMobiCounts) ;
		
		[DllImport("MWGateway.dll", EntryPoint = "MongateVasGetSms")]
		public static extern int MongateVasGetSms(int sock , ref byte strMsg ) ; 
		
		[DllImport("MWGateway.dll", EntryPoint = "MGhexChrTosrcStr")]
		public static extern int MGhexChrTosrcStr( String srcMsg, ref byte retMsg);

		[DllImport("MWGateway.dll", EntryPoint = "MongateCsSPSendSmsNew")]
		public static extern int MongateCsSPSendSmsNew( int nSocket ,
			String pszMobis , 
			String pszMsg,
			int iMobiCount,
			String pszSubPort,
			ref byte pszSN);


		#endregion

		public static string[] serverip=new string[]{"203.0.113.10","203.0.113.11"};

		/// <summary>
		/// Used by Application_Start when SMSserverPort is missing or not an integer.
		/// </summary>
		public static int serverport=8018;	

		#endregion

		#region 一般方法 以下定义了各种函数功能

		/// <summary>
		/// Returns null for any code not listed, including success values. Some listed codes map to
		/// an empty string. -10049 and -10050 are here but not in the TestService text.
		/// </summary>
		public static string GetRet(int result)
		{
			String s=null;
			switch(result)
			{
                case -10: s="申请缓存空间失败";break;
                case -11: s="电话号码中有非数字字符";break;
                case -12: s="有异常电话号码";break;
                case -13: s="电话号码个数与实际个数不相等";break;
                case -14: s="实际号码个数超过1000";break;
                case -101: s="发送消息等待超时";break;
                case -102: s="发送或接收消息失败";break;
                case -103: s="接收消息超时";break;
                case -104: s="接收平台信息失败";break;
                case -195: s="等待服务器连接握手失败";break;
                case -196: s="connect成功,等待平台返回连接确认信息超时";break;
                case -197: s="Connect连接服务器失败";break;
                case -198: s="创建socket失败";break;
                case -199: s="获取远程主机信息失败,原因:IP解析失败或无效的IP,或网络不通。";break;
                case -200: s="与服务哭交互其他错误";break;
                case -300: s="读取间隔不够";break;



                case -10001:s="用户登陆不成功";break;
                case -10002:s="提交格式不正确";break;
                case -10003:s="用户余额不足";break;
                case -10004:s="手机号码不正确";break;
                case -10005:s="计费用户帐号错误";break;
                case -10006:s="计费用户密码错";break;
                case -10007:s="账号已经被停用";break;
                case -10008:s="账号类型不支持该功能";break;
                case -10009:s="其它错误";break;
                case -10010:s="企业代码不正确";break;
                case -10011:s="信息内容超长";break;
                case -10012:s="不能发送联通号码";break;
                case -10013:s="操作员权限不够";break;
                case -10014:s="费率代码不正确";break;
                case -10015:s="服务器繁忙";break;
                case -10016:s="企业权限不够";break;
                case -10017:s="此时间段不允许发送";break;
                case -10018:s="经销商用户名或密码错";break;
                case -10019:s="手机列表或规则错误";break;
                case -10020:s="";break;
                case -10021:s="没有开停户权限";break;
                case -10022:s="没有转换用户类型的权限";break;
                case -10023:s="没有修改用户所属经销商的权限";break;
                case -10024:s="经销商用户名或密码错";break;
                case -10025:s="操作员登陆名或密码错误";break;
                case -10026:s="操作员所充值的用户不存在";break;
                case -10027:s="操作员没有充值商务版的权限";break;
                case -10028:s="该用户没有转正不能充值";break;
                case -10029:s="此用户没有权限从此通道发送信息";break;
                case -10030:s="不能发送移动号码";break;
                case -10031:s="手机号码(段)非法";break;
                case -10032:s="用户使用的费率代码错误";break;
                case -10033:s="非法关键词";break;
                case -10034:s="";break;
                case -10035:s="不能发送多个手机";break;
                case -10036:s="不能发送单个手机";break;
                case -10037:s="单发相同的信息超过流量暂停";break;
                case -10038:s="经销商权限不够";break;
                case -10039:s="";break;
                case -10040:s="重复注册";break;
                case -10041:s="读取上行MO信息太快";break;
                case -10042:s="读取状态报告太快";break;
                case -10043:s="超过单个帐号的最大登陆数";break;
                case -10044:s="该帐号没有扩展子端口权限";break;
                case -10045:s="信息包编号小于旧编号错误";break;
                case -10046:s="信息包编号大于旧编号错误";break;
				case -10047:s="修改密码错误";break;
				case -10048:s="卡号或密码错误";break;
                case -10049:s="";break;
                case -10050:s="";break;
                case -10051:s="只能发送移动号码";break;
				case -10052:s="只能发送联通号码";break; 
                case -10053:s="只能发送电信小灵通号码";break;
				case -10054:s="定时编号不存在";break;
				
				

		
				case -10099:s="其它错误";break;			
				default:break;
			}
			return s;
		}

		#endregion

		#region 记录运行日志
		/// <summary>
		/// Cached after the first read. A blank value makes every call read the setting again.
		/// </summary>
		private static string LogingPath=null;

		public static void WriteLog(string str)
		{
			StreamWriter sw=null;	
            String logpath=null;
			try
			{
                if(LogingPath==null || LogingPath.Trim()=="")
                {
				    // A missing key throws here; the outer catch drops the entry without a trace.
				    LogingPath=System.Configuration.ConfigurationSettings.AppSettings["LogingPath"].ToString();
                }
				// One file per local day, named in yyyy-MM-dd.log form; a date change starts a new
				// file.
				logpath=System.IO.Path.Combine(LogingPath,System.DateTime.Now.ToString("yyyy-MM-dd")+".log");
			
				// The Application lock serialises appends from concurrent requests, so their lines
				// do not interleave. It needs HttpContext.Current, so a call outside a request
				// writes nothing.
				System.Web.HttpContext.Current.Application.Lock();
				try
				{
					// true appends to the file if it exists.
					using(sw = new StreamWriter(logpath, true))
					{
						// Each line starts with the client address and the local time, then a tab
						// and the text.
						sw.Write(System.Web.HttpContext.Current.Request.UserHostAddress+" "+System.DateTime.Now.ToString()+"\t");
						sw.WriteLine(str);
					}
				}
				finally
				{
					System.Web.HttpContext.Current.Application.UnLock();
				}
			}
			catch{}
			
		}
		#endregion
	}
}
