/*
 * Provides lookups in code tables, sequence reads, DataSet queries over the base-class factories,
 * OLE DB, Access files and ODBC, and pass-through execution. Lookups and the simple calls go
 * through SqlHelper, which funnels into DbUniversalUtil, so they get its text screening and
 * logging. GetSqlDataSet, GetOleDataSet and GetOdbcDataSet here run the text without that
 * screening and return null on failure, whereas DbUniversalUtil.GetSqlDataSet returns an empty
 * DataSet.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.Common;
using CommonBasic.File;
using CommonBasic.Common;
using CommonBasic.Xml;
using CommonBasic.Config;
using CommonBasic.FormUtil;

namespace CommonBasic.Data
{
	/// <summary>
	/// 数据库访问工具类
	/// </summary>
	public class DbUtil:DbBaseUtil
	{
		public DbUtil()
		{
		}
		#region 辅助方法

		#region 取得数据字典指定字段的值
		public static string GetDictionaryNameByCode(string Code,string Text,string TableName,string CodeValue)
		{
			string result="";
			// Builds select Text from TableName where Code='CodeValue'. Column and table names go
			// in as given; only CodeValue has "&nbsp;" removed and single quotes doubled, so
			// "O'Neil&nbsp;" becomes "O''Neil". The result is the first column of the first row,
			// or "" when no row matches or anything throws, including a null DataSet from
			// SqlHelper.
			CodeValue=CodeValue.Replace("&nbsp;","");
			string strSql="select "+Text+" from "+TableName+" where "+Code+"='"+CodeValue.Replace("'","''")+"'";
			try
			{
				DataSet ds=SqlHelper.ExecuteDataset(strSql);
				if(ds.Tables[0].Rows.Count>0)
				{
					DataRow dr=ds.Tables[0].Rows[0];
					result=dr[0].ToString();
				}
				ds.Dispose();
				ds=null;
			}
			catch(Exception)
			{
				result="";
			}
			return result;
		}
		#endregion
        #region 取得数据字典指定字段的值转换为字符串
		public static string GetDictionaryNamesByCodeValue(string Code,string Text,string TableName,string CodeValue)
		{
			string result="";
			System.Collections.Generic.List<object> values=new System.Collections.Generic.List<object>();
			// The values list is filled by DbAutoUtil.ParamList from CodeValue while it produces
			// the IN-list text, and the same list is then passed to DbAutoUtil.ExecuteDataSet, so
			// both calls must share it.
			string strSql="select "+Text+" from "+TableName+" where "+Code+" in ("+DbAutoUtil.ParamList(values,CodeValue)+")";
			try
			{
				DataSet ds=DbAutoUtil.ExecuteDataSet(strSql,values,"");
				foreach(DataRow dr in ds.Tables[0].Rows)
				{
					// Each matching row adds its first column followed by a comma, for example
					// "A,B,", and the result then goes through StringUtil.GetLeftPart with the
					// comma.
					result=result+dr[0].ToString()+",";
				}
				ds.Dispose();
				ds=null;
			}
			catch(Exception)
			{
				result="";
			}
			result=StringUtil.GetLeftPart(result,",");
			return result;
		}
		#endregion
		#region 取得序列的当前值
		/// <summary>
		/// 取得序列的当前值
		/// </summary>
		/// <param name="SecquenceName">序列名称</param>
		/// <returns>序列的当前值</returns>
		public static int GetCurrentSequenceValue(string SecquenceName,int Switch)
		{
			string strId="";
			// Switch 0 reads currval and any other value reads nextval, both as select from dual.
			// SqlHelper.ExecuteScalar turns null into "", so a failed query makes Convert.ToInt32
			// throw FormatException.
			if(Switch==0)
				strId="select "+SecquenceName+".currval from dual ";
			else
				strId="select "+SecquenceName+".nextval from dual ";
			object id=SqlHelper.ExecuteScalar(strId);
			return System.Convert.ToInt32(id.ToString());
		}
		#endregion
        #region 执行链接拼接起来的SQL取得DataSet对象
		/// <summary>
		/// 执行链接拼接起来的SQL取得DataSet对象
		/// </summary>
		/// <param name="sqlStr">原始SQL语句</param>
		/// <returns>DataSet对象</returns>
		public static DataSet GetSqlDataSet(string[] sqlStr)
		{
			// Needs at least three elements, joined with single spaces; it runs with the default
			// table name and connection and no paging.
			String strSql=sqlStr[0]+" "+sqlStr[1]+" "+sqlStr[2];
			return GetSqlDataSet(strSql,"","");
		}
		#endregion
		#endregion

		#region 连接SQLServer相关方法
		/// <summary>
		/// 执行返回的Sql语句结果为SqlDataSet
		/// </summary>
		/// <param name="sqlString">需要执行的Sql语句</param>
		/// <param name="startRecord">执行Fill判断起始记录数</param>
		/// <param name="maxRecords">执行Fill判断需要取出记录数</param>
		/// <param name="tableName">指定Table的名称，可以为""，系统取默认的Table值</param>
		/// <returns>实质上执行的是全部Select的查询，DataSet对象进行了startRecord到maxRecords的指定</returns>
		public static DataSet GetSqlDataSet(string sqlString, int startRecord, int maxRecords, string tableName,string connString)
		{
			DataSet ds=new DataSet();
			string strConnectionInfoLocal="";
			// 得到连接串
			if (!connString.Equals("")) 
			{
				strConnectionInfoLocal=connString;
			} 
			else 
			{
                strConnectionInfoLocal=SystemConfig.GetDefaultConnectionString();
			}

			IDbConnection sqlConnectionRead=GetConnection(strConnectionInfoLocal);


			if (ValidateUtil.isBlank(tableName))
			{
				tableName = "Table";
			}
			try 
			{
				//定义数据集，赋值后返回
				DbDataAdapter sqlDataAdapter = (DbDataAdapter)GetDataAdapter(GetCommand(sqlString, sqlConnectionRead));
				//选择根据赋值执行分页的SQL方法
				if (startRecord>=0 && maxRecords>0)
				{
					// Paging requires startRecord >= 0 and maxRecords > 0; the overload at the end
					// of this region passes 0, 0, so all rows load.
					sqlDataAdapter.Fill(ds, startRecord, maxRecords,tableName);
				}
				else 
				{
					sqlDataAdapter.Fill(ds,tableName);
				}
				sqlDataAdapter=null;
			}
			catch (DbException e)
			{
				//选择错误信息写入Log，暂时将错误写入本地
				FileLog.WriteLog("CommonBasic.Data.DbUtil.GetSqlDataSet",sqlString+":"+e.Message);
				// Only DbException is caught and turned into null; other exceptions propagate
				// after the finally block disposes the connection.
				ds=null;
			}
			finally
			{
				sqlConnectionRead.Dispose();
			}
			return ds;
		}


        /// <summary>
        /// 执行返回的Sql语句结果为SqlDataSet
        /// </summary>
        /// <param name="sqlString">需要执行的Sql语句</param>
        /// <param name="tableName">指定Table的名称，可以为""，系统取默认的Table值</param>
        /// <returns>实质上执行的是全部Select的查询</returns>
        public static DataSet GetSqlDataSet(string sqlString, string tableName, string connString)
        {
            return GetSqlDataSet(sqlString, 0, 0, tableName, connString);
        }
		
		#endregion

		#region 连接Oledb
		/// <summary>
		/// 执行返回的Sql语句结果为SqlDataSet
		/// </summary>
		/// <param name="sqlString">需要执行的Sql语句</param>
		/// <param name="startRecord">执行Fill判断起始记录数</param>
		/// <param name="maxRecords">执行Fill判断需要取出记录数</param>
		/// <param name="tableName">指定Table的名称，可以为""，系统取默认的Table值</param>
		/// <returns>实质上执行的是全部Select的查询，DataSet对象进行了startRecord到maxRecords的指定</returns>
		public static DataSet GetOleDataSet(string sqlString, int startRecord, int maxRecords, string tableName,string connString)
		{
			// Here the connection is opened explicitly, and every exception is caught, logged and
			// turned into a null result.
			System.Data.OleDb.OleDbConnection conn=new OleDbConnection(connString);
			System.Data.OleDb.OleDbDataAdapter oledbDataAdapter	=null;
			DataSet ds=new DataSet();	

			if (ValidateUtil.isBlank(tableName))
			{
				tableName = "Table";
			}
			try 
			{
				//定义数据集，赋值后返回
				conn.Open();
				oledbDataAdapter = new OleDbDataAdapter(sqlString, conn);
				//选择根据赋值执行分页的SQL方法
				if (startRecord>=0 && maxRecords>0)
				{
					oledbDataAdapter.Fill(ds, startRecord, maxRecords,tableName);
				}
				else 
				{
					oledbDataAdapter.Fill(ds,tableName);
				}
				oledbDataAdapter=null;
			}
			catch (Exception e)
			{
				//选择错误信息写入Log，暂时将错误写入本地
				FileLog.WriteLog("CommonBasic.Data.DbUtil.GetOleDataSet",sqlString+":"+e.Message);
				ds=null;
			}
			finally
			{
				conn.Close();
			}
			return ds;
		} 

		/// <summary>
		/// 执行返回的Sql语句结果为OleDataSet
		/// </summary>
		/// <param name="sqlString">需要执行的Sql语句</param>
		/// <param name="tableName">指定Table的名称，可以为""，系统取默认的Table值</param>
		/// <returns>实质上执行的是全部Select的查询</returns>
		public static DataSet GetOleDataSet(string sqlString, string tableName,string connString)
		{
			return GetOleDataSet(sqlString,0,0,tableName,connString);
		}


		#endregion		
		#region 连接Access

		public static DataSet GetAccessDataSet(string sqlString,string sFilePath,string tableName)
		{
			// Builds a Jet 4.0 OLE DB connection string from the file path, then loads all rows.
			string connString="provider=microsoft.jet.oledb.4.0;data source="+sFilePath;
			return GetOleDataSet(sqlString,tableName,connString);

		}
		#endregion
		#region 连接Odbc
		/// <summary>
		/// 执行返回的Sql语句结果为OdbcDataSet
		/// </summary>
		/// <param name="sqlString">需要执行的Sql语句</param>
		/// <param name="startRecord">执行Fill判断起始记录数</param>
		/// <param name="maxRecords">执行Fill判断需要取出记录数</param>
		/// <param name="tableName">指定Table的名称，可以为""，系统取默认的Table值</param>
		/// <returns>实质上执行的是全部Select的查询，DataSet对象进行了startRecord到maxRecords的指定</returns>
		public static DataSet GetOdbcDataSet(string sqlString, int startRecord, int maxRecords, string tableName,string connString)
		{
			// Same flow as GetOleDataSet over an ODBC connection: explicit open, paging rule as
			// above, and null on any exception.
			System.Data.Odbc.OdbcConnection conn=new OdbcConnection(connString);
			OdbcDataAdapter odbcDataAdapter=null;
			DataSet ds=new DataSet();			

			if (ValidateUtil.isBlank(tableName))
			{
				tableName = "Table";
			}
			try 
			{
				//定义数据集，赋值后返回
				conn.Open();
				odbcDataAdapter = new OdbcDataAdapter(sqlString, conn);
				//选择根据赋值执行分页的SQL方法
				if (startRecord>=0 && maxRecords>0)
				{
					odbcDataAdapter.Fill(ds, startRecord, maxRecords,tableName);
				}
				else 
				{
					odbcDataAdapter.Fill(ds,tableName);
				}
				odbcDataAdapter=null;
			}
			catch (Exception e)
			{
				//选择错误信息写入Log，暂时将错误写入本地
				FileLog.WriteLog("CommonBasic.Data.DbUtil.GetOdbcDataSet",sqlString+":"+e.Message);
				ds=null;
			}
			finally
			{
				conn.Close();
			}
			return ds;
		} 
		#endregion		

		#region 增删改

		/// <summary>
		/// 执行带Sql语句形式的增、删、改操作
		/// </summary>
		/// <param name="sqlstr">Sql语句</param>
		/// <returns>返回状态码</returns>
		public static int ExecuteSQL(string sqlstr,string connString)
		{
			//返回值
			int iResult;
			// Unlike DbUniversalUtil.ExecuteSQL, every failure is logged and returns -1, while
			// refused text returns 0.
			IDbConnection cnn = null;
			IDbCommand cmd = null;

			sqlstr=StringUtil.ReplaceDBCChar(sqlstr);		
			//输出SQL语句到SQLLog.txt文件，提供出错跟踪
			if(DbBaseUtil.IsDevelopModal=="1")
			{
				FileLog.WriteLog("开发调试SQL：",sqlstr);
			}
			if (sqlstr.ToLower().IndexOf("<script")>-1||sqlstr.ToLower().IndexOf("=0x")>-1)
			{
				FileLog.WriteLog("可疑的SQL注入：",sqlstr);
				return 0;
			}
			try
			{
					cnn = GetConnection(connString);
					cmd = GetCommand(sqlstr, cnn);
					cmd.CommandTimeout=180;
					cnn.Open();
					iResult = cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				FileLog.WriteLog("数据库操作错误",sqlstr,e.Message);
				return -1;
			}finally
			{
				if (cmd != null) cmd.Dispose();
				if (cnn != null) cnn.Dispose();
			}
			return iResult;
		}


		public static int ExecuteSQL(string[] sqlStr)
		{
			// Joins the first two elements with one space; an array shorter than two throws
			// IndexOutOfRangeException.
			String strSql=sqlStr[0]+" "+sqlStr[1];
			return SqlHelper.ExecuteSQL(strSql);
		}


		public static bool ExecuteTransaction(string[] sqlArray)
		{
			// Returns the bool result from DbUniversalUtil.ExecuteTransaction.
			return DbUniversalUtil.ExecuteTransaction(sqlArray);
		}

		#endregion 

	}
}
