using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using RaldaBex.SmsService;

namespace RaldaBex
{
	/// <summary>
	/// Global 的摘要说明。
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		/// <summary> 
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Idle minutes before a pooled connection is dropped. It stays 2 unless Overtime parses.
		/// </summary>
		static int time=2;		
		long t_last;


		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{
			// Settings are stored in order, so an exception at one key leaves every later key
			// unset; the outer catch hides it.
			try{
				t_last=DateTime.Now.Ticks;	

				this.Application.Add("LastSocketime",t_last);

				this.Application.Add("SockList", SocketList.InitList());
				this.Application.Add("BlackIp",";");
				string[] serverip=System.Configuration.ConfigurationSettings.AppSettings["SMSserverIp"].Split(";".ToCharArray());
				// Only the first address is used at start; admin setup can switch to another
				// index.
				this.Application.Add("Serverip",serverip[0]);

				int port;
				try
				{
					port=Convert.ToInt32(System.Configuration.ConfigurationSettings.AppSettings["SMSserverPort"].ToString());
				}
				catch
				{
					port=MWGateway.serverport;
				}
				this.Application.Add("Serverport",port);
				time=Convert.ToInt32(System.Configuration.ConfigurationSettings.AppSettings["Overtime"].ToString());
			}
			catch{}
		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
			string Badip=(string)this.Application["BlackIp"];
			// BlackIp has the form ";a;b;", so wrapping the client address in semicolons matches
			// whole entries only: "a" does not match inside ";ab;".
			if(Badip!=null && Badip.IndexOf(";"+this.Request.UserHostAddress+";")>=0)
			{
				this.Response.Write("IP被禁用，请与管理员联系");
				Response.End();
			}
			SocketList list=null;
			try
			{
				t_last=(long)(this.Application["LastSocketime"]);
				// With time 2 the cut-off is now minus 1,200,000,000 ticks. The stamp is moved
				// forward before the sweep, so later requests skip it until the next interval.
				if(t_last<(DateTime.Now.Ticks-time*TimeSpan.TicksPerMinute))
				{

					list=(SocketList)(this.Application["SockList"]);
					this.Application.Lock();
					this.Application["LastSocketime"]=System.DateTime.Now.Ticks;
					list.ClearByTime(time);
					this.Application.UnLock();
				}
			}
			catch
			{
			}

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}
			

		#region Web 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
