using System.Web;

namespace RaldaBex
{
	/// <summary>
	/// MO 的摘要说明。
    /// 短信收发接口类
	/// </summary>
	public class MO
	{
        /// <summary>
        /// 短信息
        /// </summary>
        public string Time;
        /// <summary>
        /// From GetSms: Src is the phone number and Des the port number.
        /// </summary>
        public string Msg;
        public string Src;
        public string Des;
	}

    public class Report
    {
        /// <summary>
        /// 状态报告
        /// </summary>
        public string Time;        
        /// <summary>
        /// From GetRep: Src is the message number, and Des is the fourth field.
        /// </summary>
        public string Src;       
        public string Des;        
        public string State;       //状态
        public string Reson;       
    }
}
