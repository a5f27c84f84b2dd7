using System.Web;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using CommonBasic.File;


namespace CommonBasic.Data
{
	// 数据库类
	public sealed class SqlHelper
	{
		/// <summary>
		/// 执行返回可查询的Sql语句结果为Dataset的方法
		/// </summary>
		/// <param name="sqlstr">Sql语句</param>
		/// <returns>返回DataSet</returns>
		public static DataSet ExecuteDataset(string sqlstr)
		{
			// Every member forwards to DbUniversalUtil. The only logic this class adds is the null
			// mapping in ExecuteScalar and the page arithmetic.
			return DbUniversalUtil.ExecuteDataSet(sqlstr);
		}

		/// <summary>
		/// 执行返回可查询的Sql语句结果为Dataset的方法
		/// </summary>
		/// <param name="sqlstr">Sql语句</param>
		/// <param name="strCon">连接串</param>
		/// <returns>返回DataSet</returns>
		public static DataSet ExecuteDataset(string sqlstr,string strCon)
		{
			return DbUniversalUtil.ExecuteDataSet(sqlstr,CommandType.Text,0,0,true,strCon);
		}
		

		public static DataSet ExecuteDataSetByProc(string sqlstr)
		{
			return DbUniversalUtil.ExecuteDataSetByProc(sqlstr);
		}
		public static DataSet ExecuteDataset(string sqlstr, int startRecord, int maxRecords)
		{
			// startRecord is a zero-based row offset and maxRecords is the row count, as
			// ExecuteDatasetPage computes them.
			return DbUniversalUtil.ExecuteDataSet(sqlstr , startRecord ,  maxRecords ); 
		}
		public static DataSet ExecuteDatasetPage(string sqlstr, int PageSize, int PageIndex)
		{
			// PageIndex is 1-based. With PageSize 20 and PageIndex 3, startRecord is 40 and
			// maxRecords is 20, which covers rows 41 to 60. A PageIndex of 0 or less gives a
			// negative startRecord.
			int startRecord = (PageIndex-1)*PageSize ;
			int maxRecords = PageSize ;
			return ExecuteDataset(sqlstr,startRecord ,  maxRecords ); 
		}

		/// <summary>
		/// 执行带Sql语句形式的增、删、改操作
		/// </summary>
		/// <param name="sqlstr">Sql语句</param>
		/// <returns>返回状态码</returns>
		public static int ExecuteSQL(string sqlstr)
		{
			return DbUniversalUtil.ExecuteSQL(sqlstr);
		}

		/// <summary>
		/// 执行带Sql语句形式的增、删、改操作
		/// </summary>
		/// <param name="sqlstr">Sql语句</param>
		/// <param name="strCon">连接串</param>
		/// <returns>返回状态码</returns>
		public static int ExecuteSQL(string sqlstr,string strCon)
		{
			return DbUniversalUtil.ExecuteSQL(sqlstr,true,true,strCon);
		}

		/// <summary>
		/// 执行带Sql语句形式的增、删、改操作
		/// </summary>
		/// <param name="sqlstr">Sql语句</param>
		/// <param name="bShowError">是否Debug</param>
		/// <returns>返回状态码</returns>
		public static int ExecuteSQL(string sqlstr,bool bShowError)
		{
			return DbUniversalUtil.ExecuteSQL(sqlstr,true,bShowError);
		}



		/// <summary>
		/// 执行返回第一条记录第一个字段值
		/// </summary>
		/// <param name="sqlstr">Sql语句</param>
		/// <returns>string类型的第一条记录第一个字段值</returns>
		public static string ExecuteScalar(string sqlstr)
		{
			object obj = DbUniversalUtil.ExecuteScalar(sqlstr);
			// A null result becomes an empty string, so callers cannot tell a missing row from an
			// empty value. A DBNull value also turns into an empty string through ToString.
			if (obj == null)return "";
			return obj.ToString();
		}


		/// <summary>
		/// 执行返回第一条记录第一个字段值
		/// </summary>
		/// <param name="sqlstr">Sql语句</param>
		/// <param name="strCon">连接串</param>
		/// <returns>string类型的第一条记录第一个字段值</returns>
		public static string ExecuteScalar(string sqlstr,string strCon)
		{
			object obj = DbUniversalUtil.ExecuteScalar(sqlstr,true,strCon);
			// This uses the same null-to-empty mapping as the overload without a connection
			// string.
			if (obj == null)return "";
			return obj.ToString();
		}

		/// <summary>
		/// 数据库事务处理开始
		/// 执行多条SQL语句，实现输入Insert，Update，Delete语句"串"，顺序执行，"事务"处理的方式。
		/// </summary>
		/// <param name="sqlArray">将要执行的SQL语句数组顺序执行，出错自动回滚整个事务"串"</param>
		/// <returns>true为成功执行，false为未成功执行</returns>
		public static bool ExecuteTransaction(string[] sqlArray)
		{
			return DbUniversalUtil.ExecuteTransaction(sqlArray);
		}


		/// <summary>
		/// 数据库事务处理开始
		/// 执行多条SQL语句，实现输入Insert，Update，Delete语句"串"，顺序执行，"事务"处理的方式。
		/// </summary>
		/// <param name="sqlArray">将要执行的SQL语句数组顺序执行，出错自动回滚整个事务"串"</param>
		/// <param name="strCon">连接串</param>
		/// <returns>true为成功执行，false为未成功执行</returns>
		public static bool ExecuteTransaction(string[] sqlArray,string strCon)
		{
			return DbUniversalUtil.ExecuteTransaction(sqlArray,strCon);
		}


		/// <summary>
		/// 数据库事务处理开始
		/// 执行多条SQL语句，实现输入Insert，Update，Delete语句"串"，顺序执行，"事务"处理的方式。
		/// </summary>
		/// <param name="sqlArray">将要执行的SQL语句数组顺序执行，出错自动回滚整个事务"串"</param>
		/// <returns>结果集：传回数组中最后一条SQL返回的结果集</returns>
		public static DataSet ExecuteDataSetTransaction(string[] sqlArray)
		{
			return DbUniversalUtil.ExecuteDataSetTransaction(sqlArray);
		}

		
	}
}
