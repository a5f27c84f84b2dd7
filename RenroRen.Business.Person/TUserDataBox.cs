/*
 * Builds SQL text selecting the source IDs in one user's data box for one source type, with or
 * without distinct.
 */
using System;

namespace RenroRen.Business.SYS
{
	/// <summary>
	/// 数据箱UserDataBox：用户放入箱中的记录（来源类型v人员/c公司 + 来源ID）
	/// </summary>
	public class TUserDataBox
	{
		/// <summary>
		/// 用户箱中某类记录ID的子查询（不重复），供 in (...) 使用
		/// </summary>
		public static string GetUserDataBoxRecordSql(string UserID, string UserType, string Source)
		{
			return GetUserDataBoxRecordSql(UserID, UserType, Source, true);
		}

		/// <summary>
		/// 用户箱中某类记录ID的子查询；Distinct为false时不去重，调用方可接着写group by
		/// </summary>
		public static string GetUserDataBoxRecordSql(string UserID, string UserType, string Source, bool Distinct)
		{
			// Unlike TSearchTable, UserID comes first. Quotes are doubled, and UserID must be
			// numeric: ("5","v","c") gives "... UdbSource='c' and UdbUserType='v' and
			// UdbUserID=5".
			return "select " + (Distinct ? "distinct " : "") + "UdbSourceID from UserDataBox where UdbSource='" + Source.Replace("'", "''")
				+ "' and UdbUserType='" + UserType.Replace("'", "''") + "' and UdbUserID=" + Convert.ToInt32(UserID);
		}
	}
}
