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
			return new MO();
		}

		[WebMethod]
		public Report[] GetRep(string UserId,string Pwd)
		{
			Report[] r=null;
			return r;
		}

		[WebMethod]
		public string SendSms(string UserId,string Pwd,string Phones,string Msg,string SendTime,string SubPort)
		{
			return "Hello World";
		}
	}
}
