namespace RaldaBex
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.Services;
	using SmsService;

	/// <summary>
	/// admin 的摘要说明。
	/// </summary>
	public class admin : System.Web.Services.WebService
	{
		/// <summary>
		/// These are static and are reloaded from Application by every constructor. A change made
		/// only here lasts until the next instance is created.
		/// </summary>
		static string ServerIp;
		static int ServerPort;
		private SocketList list;
		public admin()
		{
			//CODEGEN: 该调用是 ASP.NET Web 服务设计器所必需的
			InitializeComponent();
			try
			{
				// If a key is missing or has the wrong type, the catch leaves list null or keeps
				// the values from an earlier instance.
				list=(SocketList)this.Application["SockList"];
				ServerIp=(string)this.Application["Serverip"];
				ServerPort=(int)this.Application["Serverport"];
			}
			catch{}
			
		}

		#region 组件设计器生成的代码
		//Web 服务设计器所必需的
		private System.ComponentModel.IContainer components = null;
				
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		#endregion

		[WebMethod(Description="测试Web service 服务运行状态及短信服务器间连接")]
		public string TestService()
		{
			string s=null;

			s="Service OK, ";

			// A -10001 reply (login refused) is taken to mean the server answered. Any other
			// result tries the second address, so SMSserverIp must list at least two.
			int i=MWGateway.MongateConnect(ServerIp,ServerPort,"13600000000","888888");
			if(i==-10001)
			{
				s=s+"Connect SMS Server0 OK！";
				MWGateway.MongateDisconnect(i);
			}
			else
			{
				string[] serverip=System.Configuration.ConfigurationSettings.AppSettings["SMSserverIp"].Split(";".ToCharArray());
				// Only the static field changes. Application keeps the old address, so the next
				// instance goes back to it.
				ServerIp=serverip[1];
				i=MWGateway.MongateConnect(ServerIp,ServerPort,"13600000000","888888");
				if(i==-10001)
				{
					MWGateway.MongateDisconnect(i);
					s=s+"Connect SMS Server1 OK！";
				}
				else
				{
					s=s+"Connect SMS Server ERROR！";
				}
			}
			// This text repeats the codes in GetRet; keep the two in step.
			s=s+"\r\n-10:申请缓存空间失败;-11:电话号码中有非数字字符;-12:有异常电话号码;-13:电话号码个数与实际个数不相等;-14:实际号码个数超过1000;-101:发送消息等待超时;-102:发送或接收消息失败;-103:接收消息超时;-104:接收平台信息失败;-195:等待服务器连接握手失败;-196:connect成功,等待平台返回连接确认信息超时;-197:Connect连接服务器失败;-198:创建socket失败;-199:获取远程主机信息失败,原因:IP解析失败或无效的IP,或网络不通。;-200:与服务哭交互其他错误;-300:读取间隔不够;-10001:用户登陆不成功;-10002:提交格式不正确;-10003:用户余额不足;-10004:手机号码不正确;-10005:计费用户帐号错误;-10006:计费用户密码错;-10007:账号已经被停用;-10008:账号类型不支持该功能;-10009:其它错误;-10010:企业代码不正确;-10011:信息内容超长;-10012:不能发送联通号码;-10013:操作员权限不够;-10014:费率代码不正确;-10015:服务器繁忙;-10016:企业权限不够;-10017:此时间段不允许发送;-10018:经销商用户名或密码错;-10019:手机列表或规则错误;-10020:;-10021:没有开停户权限;-10022:没有转换用户类型的权限;-10023:没有修改用户所属经销商的权限;-10024:经销商用户名或密码错;-10025:操作员登陆名或密码错误;-10026:操作员所充值的用户不存在;-10027:操作员没有充值商务版的权限;-10028:该用户没有转正不能充值;-10029:此用户没有权限从此通道发送信息;-10030:不能发送移动号码;-10031:手机号码(段)非法;-10032:用户使用的费率代码错误;-10033:非法关键词;-10034:;-10035:不能发送多个手机;-10036:不能发送单个手机;-10037:单发相同的信息超过流量暂停;-10038:经销商权限不够;-10039:;-10040:重复注册;-10041:读取上行MO信息太快;-10042:读取状态报告太快;-10043:超过单个帐号的最大登陆数;-10044:该帐号没有扩展子端口权限;-10045:信息包编号小于旧编号错误;-10046:信息包编号大于旧编号错误;-10047:修改密码错误;-10048:卡号或密码错误;-10051:只能发送移动号码;-10052:只能发送联通号码;-10053:只能发送电信小灵通号码;-10054:定时编号不存在;-10099:其它错误;";
			return(s);
		}

		[WebMethod(Description="登陆")]
		public int MongateConnect(string uid,string pwd)
		{
			// Only a null or empty uid is refused; an empty password is passed on.
			if(uid==null||pwd==null||uid.Equals(""))
				return -1;
			try
			{
				int sock;
				sock=MWGateway.MongateConnect(ServerIp,ServerPort,uid,pwd);
				MWGateway.WriteLog("MongateConnect返回："+sock+" "+uid);
				// Only positive results are recorded as sockets. Zero and negative codes go back
				// to the caller as they are.
				if(sock>0)
				{
					this.Application.Lock();
					// One record per uid and password. Reconnecting closes the old socket and
					// reuses the record.
					Record r=list.Search(uid,pwd);
					if(r==null)
					{
						list.Add(new Record(uid,pwd,sock));
					}
					else
					{
						MWGateway.MongateDisconnect(r.sock);
						r.Update(sock);
					}
					this.Application.UnLock();
				}
				return sock;
			}
			catch(Exception e)
			{
				MWGateway.WriteLog("MongateConnect执行错误uid："+uid+" "+e.Message);
				return (-1);
			}
		}

		[WebMethod]
		public string Test(string parm1,string parm2)
		{
			String s=null;
			// The client address must match an AdminIp entry exactly; the list is split on ';'.
			if(Array.IndexOf(System.Configuration.ConfigurationSettings.AppSettings["AdminIp"].Split(";".ToCharArray()),this.Context.Request.UserHostAddress)<0)
				return "无管理权限";
			// An unknown parm1 or parm2 returns null.
			switch (parm1)
			{
				case "admin":
					switch(parm2)
					{
						case "list":
							s="服务器："+ServerIp+" 端口："+ServerPort+"\n";
							s+=list.listall();
							break;
						case "clear":
							this.Application.Lock();
							list.Clear();
							this.Application.UnLock();
							s="clear OK";
							break;
						
					}
					break;
				case "setup":
					try
					{
						s="服务器："+ServerIp+" 端口："+ServerPort+"\n";

						string[] serverip=System.Configuration.ConfigurationSettings.AppSettings["SMSserverIp"].Split(";".ToCharArray());
						// parm2 is an index into SMSserverIp. A non-number or an index out of
						// range lands in the catch, which returns the exception text.
						int ser=Convert.ToInt32(parm2);
						ServerIp=serverip[ser];
						ServerPort=Convert.ToInt32(System.Configuration.ConfigurationSettings.AppSettings["SMSserverPort"].ToString());
						this.Application.Lock();
	
						this.Application["Serverip"]=ServerIp;
						this.Application["Serverport"]=ServerPort;
						// Every pooled socket is closed, since it was opened on the earlier
						// server.
						list.Clear();
						this.Application.UnLock();
						s+="clear OK";
						s+="修改后：服务器："+ServerIp+" 端口："+ServerPort+"\n";
					}
					catch(Exception e)
					{
						s=e.ToString();
					}
					break;
				case "addblicklist":
					this.Application.Lock();
					// Matching ";entry;" keeps the ";a;b;" form that BeginRequest relies on and
					// never adds a duplicate.
					if(this.Application["BlackIp"].ToString().IndexOf(";"+parm2+";")<0)
						this.Application["BlackIp"]=this.Application["BlackIp"]+parm2+";";
					s=this.Application["BlackIp"].ToString();
					this.Application.UnLock();
					break;
				case "removeblicklist":
					this.Application.Lock();
					// Replacing ";entry;" with ";" keeps the separators on both sides of the
					// remaining entries.
					this.Application["BlackIp"]=this.Application["BlackIp"].ToString().Replace(";"+parm2+";",";");
					s=this.Application["BlackIp"].ToString();
					this.Application.UnLock();
					break;
			}
			return (s);
		}








	}

}
