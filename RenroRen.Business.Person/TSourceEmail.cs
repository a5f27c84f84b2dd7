/*
 * Lists SourceEmail rows through DbAutoUtil, ordered by MailID and filtered by SysState when it is
 * set.
 */
using System.Data;
using CommonBasic.Data;

namespace RenroRen.Business.Common
{
	/// <summary>
	/// 发信邮箱SourceEmail：发送服务可用的发件邮箱
	/// </summary>
	public class TSourceEmail
	{
		public string MailID;
		public string SysState;

		public TSourceEmail(string TableEName)
		{
		}

		/// <summary>
		/// 按状态（为空时全部）列出发信邮箱
		/// </summary>
		public DataSet GetList()
		{
			// Only null lists every row; an empty SysState filters for SysState = ''.
			if (SysState == null)
				return DbAutoUtil.ExecuteDataSet("select * from SourceEmail order by MailID", new object[0], "");
			return DbAutoUtil.ExecuteDataSet("select * from SourceEmail where SysState=@p0 order by MailID", new object[] { SysState }, "");
		}
	}
}
