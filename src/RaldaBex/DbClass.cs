using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration ;
using RaldaBex.SmsService ;


namespace RaldaBex
{
	/// <summary>
	/// DbClass 的摘要说明。
	/// </summary>
	public class DbClass
	{
		private SqlConnection conn;
		/// <summary>
		/// Read once when the type is first used, so a missing ReportDbConn key throws then, not in
		/// the constructor.
		/// </summary>
		public static string connstr=System.Configuration.ConfigurationSettings.AppSettings["ReportDbConn"].ToString();
	
		public DbClass()
		{
			// A blank string leaves conn null, so AddReport returns 0 and GetSqlView returns null
			// without touching the database.
			if(connstr.Trim()=="")
				return;
			try{
				this.conn= new SqlConnection(connstr);

			}
			catch
			{
				this.conn=null;
			}
			
		}

		public int AddReport(string Uid,string[] report)
		{
			if(this.conn == null)
				return(0);
			SqlCommand command=new SqlCommand();
			string[] record=null;
			string sqlstr=null;

		
			command.Connection=this.conn;
			command.CommandType=CommandType.Text;
			try
			{
				this.conn.Open();
				for(int i=0;i<report.Length;i++)
				{
					// Fields 0 and 1 join into sTime and field 2 is the message id, e.g.
					// "d,t,42,x" gives sTime "d t". Fewer than three fields throws, and rows
					// already inserted stay, since there is no transaction.
					record=report[i].Split(",".ToCharArray());
					sqlstr="Insert into tb_report_temp(Userid,Msgid,sTime,report) values(@Userid,@Msgid,@sTime,@report)";

					command.CommandText=sqlstr;
					command.Parameters.Clear();
					command.Parameters.AddWithValue("@Userid",Uid==null?"":Uid);
					command.Parameters.AddWithValue("@Msgid",record[2]);
					command.Parameters.AddWithValue("@sTime",record[0]+" "+record[1]);
					command.Parameters.AddWithValue("@report",report[i]);
					command.ExecuteNonQuery();
				}
				conn.Close();
			}
			catch
			{
				if(conn.State==System.Data.ConnectionState.Open)
					conn.Close();
				return(-1);
			}
			
			return(0);
					
		}

		public DataView GetSqlView(string sql)
		{
			DataView dv=null;

			if(this.conn == null)
				return(null);
			
			SqlDataAdapter da=new SqlDataAdapter(sql,this.conn);
			DataSet ds=new DataSet("ds1");
			try{
				// A failed Fill is logged and gives null; an empty result still gives the first
				// table's view.
				da.Fill(ds);
			}
			catch (Exception e)
			{
				MWGateway.WriteLog(e.ToString());
				return(null);

			}
			dv=ds.Tables[0].DefaultView;
		
			return(dv);
					
		}
	}
}
