namespace RaldaBex
{
	using System.ComponentModel;
	using System.Web;
	using System.Web.Services;

	/// <summary>
	/// Smsgate 的摘要说明。
	/// </summary>
	public class Smsgate : System.Web.Services.WebService
	{
		public Smsgate()
		{
			//CODEGEN: 该调用是 ASP.NET Web 服务设计器所必需的
			InitializeComponent();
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

		[WebMethod]
		public MO GetSms(string UserId,string Pwd)
		{
			//一次取回的上行信息按帐号和密码留待后续调用
			string key="MO "+UserId+" "+Pwd;
			System.Collections.Queue waiting;
			// The Application lock covers only finding or creating the queue. The lock on the
			// queue makes fetch and dequeue one step for that account.
			this.Application.Lock();
			waiting=(System.Collections.Queue)this.Application[key];
			if(waiting==null)
				this.Application[key]=waiting=new System.Collections.Queue();
			this.Application.UnLock();
			lock(waiting)
			{
				if(waiting.Count==0)
				{
					string[] msgs=new MongateSmsGateway().MongateCsGetSmsExEx(UserId,Pwd);
					if(msgs!=null)
						foreach(string m in msgs)
							waiting.Enqueue(m);
				}
				if(waiting.Count==0)
					return null;
				//日期,时间,手机号码,端口号,*,信息内容
				string[] f=((string)waiting.Dequeue()).Split(",".ToCharArray(),6);
				MO mo=new MO();
				mo.Time=f[0]+" "+f[1];
				mo.Src=f[2];
				mo.Des=f[3];
				mo.Msg=f[5];
				return mo;
			}
		}

		[WebMethod]
		public Report[] GetRep(string UserId,string Pwd)
		{
			// Stays null, not an empty array, when the gateway returns nothing.
			Report[] r=null;
			//日期,时间,信息编号,*,状态,状态详细信息
			string[] reps=new MongateSmsGateway().MongateCsGetStatusReportExEx(UserId,Pwd);
			if(reps!=null)
			{
				r=new Report[reps.Length];
				for(int i=0;i<reps.Length;i++)
				{
					// No split limit here, so Reson holds only the sixth field and text after a
					// further comma is dropped.
					string[] f=reps[i].Split(",".ToCharArray());
					r[i]=new Report();
					r[i].Time=f[0]+" "+f[1];
					r[i].Src=f[2];
					r[i].Des=f[3];
					r[i].State=f[4];
					r[i].Reson=f[5];
				}
			}
			return r;
		}

		[WebMethod]
		public string SendSms(string UserId,string Pwd,string Phones,string Msg,string SendTime,string SubPort)
		{
			// The number of comma-separated entries: "a,b,c" gives 3, and null Phones gives 0.
			int count=Phones==null?0:Phones.Split(",".ToCharArray()).Length;
			return new MongateSmsGateway().MongateCsSPSendSmsEx(UserId,Pwd,Phones,Msg,count,SubPort);
		}
	}
}
