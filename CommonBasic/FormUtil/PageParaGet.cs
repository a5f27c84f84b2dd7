/*
 * Copies the session's connection string at construction; it stays empty without a request, a
 * session or that entry.
 */
using System.Web;

namespace CommonBasic.FormUtil
{
	/// <summary>
	/// 页面参数：当前会话的数据库连接串（Session["SessionDBString"]）
	/// </summary>
	public class PageParaGet
	{
		public string SessionDBString = "";

		public PageParaGet()
		{
			HttpContext context = HttpContext.Current;
			if (context != null && context.Session != null && context.Session["SessionDBString"] != null)
				SessionDBString = context.Session["SessionDBString"].ToString();
		}
	}
}
