using System;
using System.Collections;
using System.Web;                     

namespace RaldaBex.SmsService
{
	/// <summary>
	/// SocketList 的摘要说明。
	/// </summary>
	public class Record
	{
		/// <summary>
		/// Both constructors read HttpContext.Current, so a Record can only be built during a
		/// request.
		/// </summary>
		public Record()
		{
			this.uid=null;
			this.pwd=null;
			this.sock=0;
			this.linktime=null;
            this.ip = System.Web.HttpContext.Current.Request.UserHostAddress;
		}
		public Record(string uid,string pwd,int sock)
		{
			this.uid=uid;
			this.pwd=pwd;
			this.sock=sock;
			// linktime uses a fixed-width, largest-first text form so that the string compare in
			// CloseConn follows time order. Changing the format breaks expiry.
			this.linktime=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            this.ip = System.Web.HttpContext.Current.Request.UserHostAddress;
		}

		public string uid;
		public string pwd;
		public int sock;
		public string linktime;
        public string ip;

		public void Update()
		{
			this.linktime=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
		public void Update(int sock)
		{			
			this.sock=sock;
			this.linktime=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
		public void Update(string uid,string pwd,int sock)
		{
			this.uid=uid;
			this.pwd=pwd;
			this.sock=sock;
			this.linktime=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}


	public class SocketList
	{
		public static SocketList InitList()
		{
			SocketList sl=new SocketList();
			sl.socket=new ArrayList();
			return(sl);
		}
		public ArrayList socket;

		public void Add(Record r)
		{
			this.socket.Add(r);
		}

		public void Insert(int index,Record r)
		{
			this.socket.Insert(index,r);
		}
		
		public void Refresh(Record r)
		{
			r.linktime=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// The cut-off, set by ClearByTime or Clear just before CloseConn runs.
		/// </summary>
		private string time;

		public void ClearByTime(int cleartime)
		{
			this.time=DateTime.Now.AddMinutes(-cleartime).ToString("yyyy-MM-dd HH:mm:ss");
			CloseConn();
		}

		public void CloseConn()
		{
			Record tempr=null;
			// i advances only when nothing is removed, because RemoveAt shifts the next record
			// into slot i.
			for(int i=0;i<this.socket.Count;)
			{
				tempr=(Record)this.socket[i];
				// A null linktime compares below any string, so a record from the default
				// constructor always expires.
				if(String.Compare(tempr.linktime,this.time)<=0)
				{
					MWGateway.MongateDisconnect(tempr.sock);
					this.socket.RemoveAt(i);
				}
				else
					i++;
			}
			GC.Collect();
		}

		public void Clear()
		{
			// A cut-off of now expires every record, so each socket is closed before the list is
			// emptied.
			this.time=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			CloseConn();
			this.socket.Clear();
			GC.Collect();

		}

		public bool Delete(string uid,string password)
		{
			Record tempr=null;
			int	i;
			for(i=0;i<this.socket.Count;i++)
			{
				tempr=(Record)this.socket[i];
				if(tempr.uid==uid && tempr.pwd== password)
				{
					MWGateway.MongateDisconnect(tempr.sock);
					this.socket.RemoveAt(i);
					return true;
				}
				
			}
			// Reached only when no record matched, so this always returns false.
			if(i>=this.socket.Count)
				return false;
			return true;
		}

		public bool Delete(int sock)
		{
			Record tempr=null;
			int	i;
			for(i=0;i<this.socket.Count;i++)
			{
				tempr=(Record)this.socket[i];
				if(tempr.sock==sock)
				{
					MWGateway.MongateDisconnect(tempr.sock);
					this.socket.RemoveAt(i);
					return true;
				}
				
			}
			if(i>=this.socket.Count)
				return false;
			return true;
		}

		public Record Search(string uid,string pass)
		{
			Record re=null;
			int i;
			for(i=0;i<this.socket.Count;i++)
			{
				re=(Record)this.socket[i];
				if(re.uid==uid && re.pwd==pass)
					break;
			}
			// The loop ends with i equal to Count when nothing matched. Testing i rather than re
			// keeps the last record from being returned.
			if(i>=this.socket.Count)
				return null;
			return re;
		}

		public Record Search(int sock)
		{
			Record re=null;
			int i;
			for(i=0;i<this.socket.Count;i++)
			{
				re=(Record)this.socket[i];
				if(re.sock==sock)
					break;
			}
			if(i>=this.socket.Count)
				return null;
			return re;
		}
		public string listall()
		{
			Record re=null;
            String s=null;
			for(int i=0;i<this.socket.Count;i++)
			{
				re=(Record)this.socket[i];
				// Lines are uid|linktime|ip; the result stays null when the list is empty.
				s=s+re.uid+"|"+re.linktime+"|"+re.ip+"\n";
			}
			return s;
		}







	}
}
