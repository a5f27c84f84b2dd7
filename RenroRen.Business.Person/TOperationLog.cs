/*
 * Entity for the OperationLog table: the constructor gives the Entity base the table name, the
 * column map and the id column, and SaveLog fills a new instance stamped with the current time and
 * inserts it.
 */
using System;
using CommonBasic.Common;

namespace RenroRen.Business.Sys.Log
{
	/// <summary>
	/// 操作日志OperationLog
	/// </summary>
	public class TOperationLog : Entity
	{
		public string OplID;
		public string OplType;
		public string OplDescription;
		public string OplSql;
		public string OplUserID;
		public string OplCreateTime;

		public TOperationLog()
		{
			TableName = "OperationLog";
			// One ;-terminated entry for each of the six fields above, in declared order.
			DatabaseColVsFieldName = "OplID,OperationLog,OplID,,,,自动编号,int,PSQLMV,,;"
				+ "OplType,OperationLog,OplType,,,,操作类型,nvarchar,QLMV,,;"
				+ "OplDescription,OperationLog,OplDescription,,,,操作说明,nvarchar,QLMV,,;"
				+ "OplSql,OperationLog,OplSql,,,,执行的SQL,nvarchar,QLMV,,;"
				+ "OplUserID,OperationLog,OplUserID,,,,操作人ID,int,QLMV,,;"
				+ "OplCreateTime,OperationLog,OplCreateTime,,,,操作时间,datetime,QLMV,,;";
			IdColumnName = "OplID";
		}

		/// <summary>
		/// 记录一条操作日志
		/// </summary>
		public static void SaveLog(string Type, string Description, string Sql, string UserID)
		{
			TOperationLog log = new TOperationLog();
			log.OplType = Type;
			log.OplDescription = Description;
			log.OplSql = Sql;
			log.OplUserID = UserID;
			// The time is stored as text on a 24-hour clock.
			log.OplCreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			log.Insert();
		}
	}
}
