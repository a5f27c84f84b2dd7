/*
 * Builds SQL text selecting the source IDs of one user's stored search results of one type.
 */
using System;

namespace RenroRen.Business.SYS
{
	/// <summary>
	/// 查询结果表SearchTable：每个用户最近一次查询的结果（来源类型v人员/c公司/e展商 + 来源ID）
	/// </summary>
	public class TSearchTable
	{
		/// <summary>
		/// 用户某类查询结果ID的子查询，供 in (...) 使用
		/// </summary>
		public static string GetSearchResultSql(string UserType, string UserID, string Source)
		{
			// Quotes are doubled; UserID must be numeric or Convert.ToInt32 throws, and null gives
			// 0.
			return "select SrtSourceID from SearchTable where SrtSource='" + Source.Replace("'", "''") + "' and SrtUserType='"
				+ UserType.Replace("'", "''") + "' and SrtUserID=" + Convert.ToInt32(UserID);
		}
	}
}
