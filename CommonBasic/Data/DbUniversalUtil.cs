/*
 * Runs SQL text through the connection, command and adapter factories inherited from DbBaseUtil,
 * returning affected row counts, readers, scalars or DataSets, and runs statement arrays inside
 * one transaction. Each query entry point lower-cases the text and refuses it, with a log line,
 * when it contains a script tag opener or an "=0x" sequence; when DbBaseUtil.IsDevelopModal is "1"
 * the text is also logged. Failures are caught and logged rather than thrown, so callers learn of
 * them only through sentinel results: 0 or -1, or null. Overloads fill in defaults and funnel into
 * one full-parameter version per operation. ExecuteDataSet and GetSqlDataSet resolve an empty
 * connection string from the session or configuration; the other methods hand it to GetConnection
 * as given.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Text;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data.Common;
using CommonBasic.File;
using CommonBasic.Common;
using CommonBasic.Config;
using CommonBasic.FormUtil;
namespace CommonBasic.Data
{
	/// <summary>
	/// Summary description for DbUniversalUtil.
	/// </summary>
	public class DbUniversalUtil : DbBaseUtil
	{
		public DbUniversalUtil()
		{
		}

		#region  ExecuteSQL方法

		/// <summary>
		/// 执行Insert，Update，Delete语句
		/// 系统SQL执行语句，将操作系统设计的标准SQL执行语句，供底层调用
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <returns>影响记录行数，当异常时返回0</returns>
		public static int ExecuteSQL(string cmdText)
		{
			// Defaults: failures are logged, 0 rather than -1 is returned on error, and the
			// connection string is empty.
			return ExecuteSQL(cmdText,true,false,"");
		}


		public static int ExecuteSQL(string cmdText,bool bLog,bool bReturnError)
		{
			// Same as the four-argument form with an empty connection string.
			return ExecuteSQL(cmdText, bLog,bReturnError,"");
		}
		/// <summary>
		/// 执行Insert，Update，Delete语句
		/// 系统SQL执行语句，将操作系统设计的标准SQL执行语句，供底层调用
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <returns>影响记录行数，当异常时bReturnError为true返回-1，否则返回0</returns>
		public static int ExecuteSQL(string cmdText,bool bLog,bool bReturnError,string strCon)
		{
			IDbConnection cnn = null;
			IDbCommand cmd = null;

			// The text goes through StringUtil.ReplaceDBCChar before it is logged, screened or
			// run, so the logged text is the text that executes.
			cmdText=StringUtil.ReplaceDBCChar(cmdText);


			//输出SQL语句到SQLLog.txt文件，提供出错跟踪
			if(DbBaseUtil.IsDevelopModal=="1")
			{
				FileLog.WriteLog("开发调试SQL：",cmdText);
			}
			// Screening is case-insensitive because the text is lower-cased, so "SET a=0X1F" is
			// refused just like "=0x1f". A refused statement returns 0, the same value as a
			// statement that matched no rows, even when bReturnError is true.
			if (cmdText.ToLower().IndexOf("<script")>-1||cmdText.ToLower().IndexOf("=0x")>-1)
			{
				FileLog.WriteLog("可疑的SQL注入：",cmdText);
				return 0;
			}
			try
			{
				using (cnn = GetConnection(strCon))
				{
					cmd = GetCommand(cmdText, cnn);
					// Every command built in this class gets a 180-second timeout.
					cmd.CommandTimeout=180;
					cnn.Open();
					int effectRows = cmd.ExecuteNonQuery();
					return effectRows;
				}
			}
			catch (Exception e)
			{
				if(bLog)				
				{
					FileLog.WriteLog("数据库操作错误",cmdText,e.Message);
				}
				// With bReturnError, -1 tells a database failure apart from a successful statement
				// that touched 0 rows.
				if(bReturnError) 
					return -1;
				else
					return 0;
			}
			finally
			{
				// Runs on success and failure alike; the null checks cover a throw from
				// GetConnection or GetCommand before the variables are assigned.
				if(cmd!=null)
					cmd.Dispose();
				if(cnn!=null)
					cnn.Dispose();

			}
		}

		/// <summary>
		/// 执行Insert，Update，Delete语句
		/// 系统SQL执行语句，将操作系统设计的标准SQL执行语句，供底层调用
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <param name="bLog">是否写日志</param>
		/// <returns>影响记录行数，当异常时返回0</returns>
		public static int ExecuteSQL(string cmdText,bool bLog)
		{
			// Returns 0, not -1, on failure.
			return ExecuteSQL(cmdText,bLog,false);
		}

		#endregion

		#region  ExecuteReader方法

		/// <summary>
		/// 执行返回IDataReader的查询语句
		/// 系统SQL返回语句，将操作系统设计的标准IDataReader返回，供底层调用
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <returns>IDataReader</returns>
		public static IDataReader ExecuteReader(string cmdText)
		{
			return ExecuteReader(cmdText,true);
		}

		/// <summary>
		/// 执行返回IDataReader的查询语句
		/// 系统SQL返回语句，将操作系统设计的标准IDataReader返回，供底层调用
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <param name="bLog">是否写日志</param>
		/// <returns>IDataReader</returns>
		public static IDataReader ExecuteReader(string cmdText,bool bLog)
		{
			return ExecuteReader(cmdText,bLog,"");
		}


		/// <summary>
		/// Unlike ExecuteSQL, the text is not passed through StringUtil.ReplaceDBCChar.
		/// </summary>
		public static IDataReader ExecuteReader(string cmdText,bool bLog,string strCon)
		{
			IDbConnection cnn = null;
			IDbCommand cmd = null;

			//输出SQL语句到SQLLog.txt文件，提供出错跟踪
			if(DbBaseUtil.IsDevelopModal=="1")
			{
				FileLog.WriteLog("开发调试SQL：",cmdText);
			}
			if (cmdText.ToLower().IndexOf("<script")>-1||cmdText.ToLower().IndexOf("=0x")>-1)
			{
				FileLog.WriteLog("可疑的SQL注入：",cmdText);
				return null;
			}
			try
			{
				cnn = GetConnection(strCon);
				cmd = GetCommand(cmdText, cnn);
				cmd.CommandTimeout=180;
				cnn.Open();
				// CommandBehavior.CloseConnection hands the open connection to the reader, which
				// closes it when the caller closes or disposes the reader. The caller must
				// therefore close the reader and must check for null, which signals refused text
				// or a failure.
				return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (Exception e)
			{
				if(bLog)				
				{
					FileLog.WriteLog("数据库操作错误",cmdText,e.Message);
				}
				// On failure no reader owns the connection, so it is disposed here.
				if(cnn!=null)
					cnn.Dispose();
				return null;
			}
			finally
			{
				if(cmd!=null)
					cmd.Dispose();
			}
		}
		#endregion

		#region ExecuteScalar方法

		/// <summary>
		/// 执行查询，并返回查询所返回的结果集中第一行的第一列。忽略额外的列或行。
		/// 系统SQL返回语句，将操作系统设计的标准查询返回第一行第一列结果，供底层调用
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <returns>查询所返回的结果集中第一行的第一列</returns>
		public static object ExecuteScalar(string cmdText)
		{
			return ExecuteScalar(cmdText,true);
		}

		/// <summary>
		/// 执行查询，并返回查询所返回的结果集中第一行的第一列。忽略额外的列或行。
		/// 系统SQL返回语句，将操作系统设计的标准查询返回第一行第一列结果，供底层调用
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <param name="bLog">是否写日志</param>
		/// <returns>查询所返回的结果集中第一行的第一列</returns>
		public static object ExecuteScalar(string cmdText,bool bLog)
		{
			return ExecuteScalar(cmdText,bLog,"");
		}


		public static object ExecuteScalar(string cmdText,bool bLog,string strCon)
		{
			IDbConnection cnn = null;
			IDbCommand cmd = null;
			//输出SQL语句到SQLLog.txt文件，提供出错跟踪
			if(DbBaseUtil.IsDevelopModal=="1")
			{
				FileLog.WriteLog("开发调试SQL：",cmdText);
			}
			// A null result is ambiguous: refused text, a caught failure and a query that returned
			// no rows all yield null. A NULL first cell comes back as DBNull.Value instead.
			if (cmdText.ToLower().IndexOf("<script")>-1||cmdText.ToLower().IndexOf("=0x")>-1)
			{
				FileLog.WriteLog("可疑的SQL注入：",cmdText);
				return null;
			}
			try
			{
				using (cnn = GetConnection(strCon))
				{
					cmd = GetCommand(cmdText, cnn);
					cmd.CommandTimeout=180;
					cnn.Open();
					object obj = cmd.ExecuteScalar();
					return obj;
				}
			}
			catch (Exception e)
			{
				if(bLog)				
				{
					FileLog.WriteLog("数据库操作错误",cmdText,e.Message);
				}
				return null;
			}
			finally
			{
				if(cmd!=null)
					cmd.Dispose();
				if(cnn!=null)
					cnn.Dispose();
			}
		}
		#endregion
		
		#region ExecuteDataSet

		/// <summary>
		/// 执行查询并返回DataSet
		/// 系统SQL返回语句，将操作系统设计的标准DataSet返回，供底层调用
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <returns>DataSet实例</returns>
		public static DataSet ExecuteDataSet(string cmdText)
		{
			// Text command, no paging (0, 0), logging on, and connection resolution left to the
			// full overload.
			return ExecuteDataSet(cmdText,CommandType.Text,0,0 ,true);
		}
		/// <summary>
		/// 执行查询并返回DataSet
		/// 系统SQL返回语句，将操作系统设计的标准DataSet返回，供底层调用
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <param name="bLog">是否写日志</param>
		/// <returns>DataSet实例</returns>
		public static DataSet ExecuteDataSet(string cmdText,bool bLog)
		{
			return ExecuteDataSet(cmdText,CommandType.Text,0,0,bLog);
		}
		/// <summary>
		/// 执行查询并返回DataSet
		/// 系统SQL返回语句，将操作系统设计的标准DataSet返回，供底层调用
		/// </summary>
		/// <param name="cmdText">Proc名称</param>
		/// <returns>DataSet实例</returns>
		public static DataSet ExecuteDataSetByProc(string cmdText)
		{
			return ExecuteDataSet(cmdText,CommandType.StoredProcedure,0,0 ,true);
		}
		/// <summary>
		/// 执行查询并返回DataSet
		/// 系统SQL返回语句，将操作系统设计的标准DataSet返回，供底层调用
		/// </summary>
		/// <param name="cmdText">Proc名称</param>
		/// <param name="bLog">是否写日志</param>
		/// <returns>DataSet实例</returns>
		public static DataSet ExecuteDataSetByProc(string cmdText,bool bLog)
		{
			return ExecuteDataSetByProc(cmdText,bLog,"");
		}
		/// <summary>
		/// 执行查询并返回DataSet
		/// 系统SQL返回语句，将操作系统设计的标准DataSet返回，供底层调用
		/// </summary>
		/// <param name="cmdText">Proc名称</param>
		/// <param name="bLog">是否写日志</param>
		/// <returns>DataSet实例</returns>
		public static DataSet ExecuteDataSetByProc(string cmdText,bool bLog,string connString)
		{
			return ExecuteDataSetByProc(cmdText,0,0,bLog,connString);
		}
		/// <summary>
		/// 执行查询并返回DataSet
		/// 系统SQL返回语句，将操作系统设计的标准DataSet返回，供底层调用
		/// </summary>
		/// <param name="cmdText">Proc名称</param>
		/// <param name="startRecord">开始记录数</param>
		/// <param name="maxRecords">取记录数</param>
		/// <param name="bLog">是否写日志</param>
		/// <returns>DataSet实例</returns>
		public static DataSet ExecuteDataSetByProc(string cmdText,int startRecord, int maxRecords ,bool bLog,string connString)
		{
			return ExecuteDataSet(cmdText,CommandType.StoredProcedure,startRecord , maxRecords , bLog, connString) ;
		}
		/// <summary>
		/// Text command with paging; startRecord and maxRecords are passed to FillDataset as given.
		/// </summary>
		public static DataSet ExecuteDataSet(string cmdText,int startRecord, int maxRecords )
		{
			return ExecuteDataSet(cmdText,CommandType.Text,startRecord , maxRecords , true) ;
		}
		
		/// <summary>
		/// 执行返回DataSet查询
		/// ！！！系统SQL返回语句，将操作系统设计的标准DataSet返回，供底层调用
		/// ！！！本方法慎用！！！！大数据量读取会造成内存溢出
		/// </summary>
		/// <param name="cmdText">SQL语句</param>
		/// <param name="cmdType">命令类型</param>
		/// <param name="startRecord">开始记录</param>
		/// <param name="maxRecords">取记录数</param>
		/// <returns>DataSet实例</returns>
		public static DataSet ExecuteDataSet(string cmdText, CommandType cmdType , int startRecord, int maxRecords , bool bLog)
		{
			return ExecuteDataSet(cmdText,cmdType,startRecord , maxRecords , bLog, "") ;
		}


		public static DataSet ExecuteDataSet(string cmdText, CommandType cmdType , int startRecord, int maxRecords , bool bLog, string connString)
		{
			// tracePoint records the last step reached and is prefixed to the error log message. A
			// log line starting with 8 means the failure came while opening the connection, 12
			// while filling, and 13 from a null fill result.
			int tracePoint=0;
			
			IDbConnection cnn = null;
			IDbCommand cmd = null;
			IDataAdapter da = null;
			DataSet ds = null;
			string connStringEx="";
            tracePoint=1;
			if (cmdText.ToLower().IndexOf("<script")>-1||cmdText.ToLower().IndexOf("=0x")>-1)
			{
				FileLog.WriteLog("可疑的SQL注入：",cmdText);
				return ds;
			}

			tracePoint=2;
			//输出SQL语句到SQLLog.txt文件，提供出错跟踪
			if(DbBaseUtil.IsDevelopModal=="1")
			{
				FileLog.WriteLog("开发调试SQL：",cmdText);
			}

			try
			{
				tracePoint=3;
				// Connection string precedence: the explicit argument; then, when SessionDbSwitch
				// is "1", the session string from PageParaGet; otherwise the configured default.
				// With the switch on and an empty session string, connStringEx stays empty and is
				// handed to GetConnection as is.
				if (!connString.Trim().Equals("")) 
				{
					connStringEx=connString;
				} 
				else 
				{
					tracePoint=4;

					if (DbBaseUtil.SessionDbSwitch.Equals("1") )
					{
						tracePoint=5;
						PageParaGet o_PageParaGet=new PageParaGet();
						if(!o_PageParaGet.SessionDBString.Equals(""))
							connStringEx=o_PageParaGet.SessionDBString;
					} 
					else 
					{
						tracePoint=6;
						connStringEx=SystemConfig.GetDefaultConnectionString();
					}
				}


				tracePoint=7;
				using (cnn = GetConnection(connStringEx))
				{
					tracePoint=8;
					cnn.Open();

					tracePoint=9;
					cmd = GetCommand(cmdText,cnn, cmdType);
					tracePoint=10;
					cmd.CommandTimeout=180;
					//!!下列语句会造成内存不足，处理大量数据时会有问题，有更改的可能
					tracePoint=11;
					da = GetDataAdapter(cmd);
					tracePoint=12;
					ds = FillDataset(da, startRecord, maxRecords);
					tracePoint=13;
					// A null DataSet from FillDataset becomes an exception, so it is logged under
					// trace point 13 and reported to the caller as null.
					if(ds==null)
					{
						throw new Exception();
					}
				}

			}
			catch (Exception e)
			{
				if(bLog)				
				{
					FileLog.WriteLog(tracePoint+"数据库操作错误",cmdText,e.Message);
				}

				// On any failure callers receive null, never a partially filled DataSet.
				return null;
			}
			finally
			{
				if(cmd!=null)
					cmd.Dispose();
				if(cnn!=null)
				{	 
					cnn.Dispose();
				}
			}
			return ds;
		}
		#endregion

		#region ExecuteTransaction

		/// <summary>
		/// 数据库事务处理开始
		/// 执行多条SQL语句，实现输入Insert，Update，Delete语句"串"，顺序执行，"事务"处理的方式。
		/// </summary>
		/// <param name="sqlArray">将要执行的SQL语句数组顺序执行，出错自动回滚整个事务"串"</param>
		/// <returns>true为成功执行，false为未成功执行</returns>
		public static bool ExecuteTransaction(string[] sqlArray)
		{
			// QueryNum 0 makes the core method return a boxed bool.
			return (bool)ExecuteTransaction(sqlArray,0 , true,"");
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
			return (bool)ExecuteTransaction(sqlArray,0 , true,strCon);
		}
		/// <summary>
		/// 数据库事务处理开始
		/// 执行多条SQL语句，实现输入Insert，Update，Delete语句"串"，顺序执行，"事务"处理的方式。
		/// </summary>
		/// <param name="sqlArray">将要执行的SQL语句数组顺序执行，出错自动回滚整个事务"串"</param>
		/// <returns>结果集：传回数组中最后一条SQL返回的结果集</returns>
		public static DataSet ExecuteDataSetTransaction(string[] sqlArray)
		{
			// Passing the array length makes the last element the statement whose rows are
			// returned. If that element is null or empty, no DataSet is filled and null is
			// returned even when every statement succeeds.
			return (DataSet)ExecuteTransaction(sqlArray,sqlArray.Length, true,"");
		}


		public static DataSet ExecuteDataSetTransaction(string[] sqlArray,string strCon)
		{
			return (DataSet)ExecuteTransaction(sqlArray,sqlArray.Length, true,strCon);
		}

		/// <summary>
		/// 数据库事务处理开始
		/// 执行多条SQL语句，实现输入Insert，Update，Delete语句"串"，顺序执行，"事务"处理的方式。
		/// </summary>
		/// <param name="sqlArray">将要执行的SQL语句数组顺序执行，出错自动回滚整个事务"串"</param>
		/// <param name="QueryNum">需要返回的查询数量，默认情况下为数据SQL语句数量</param>
		/// <param name="bLog">是否写日志</param>
		/// <returns>结果集：传回数组中最后1-QueryNum条SQL返回的结果集，QueryNum为0时返回TRUE或FALSE</returns>
		private static object ExecuteTransaction(string[] sqlArray,int QueryNum,bool bLog,string strCon)
		{
			// Statements run in array order on one connection and one transaction; null or empty
			// entries are skipped. The statement at 1-based position QueryNum is filled into the
			// DataSet and all others run through ExecuteNonQuery; with three statements and
			// QueryNum 3, two run as non-queries and the third's rows are returned. When QueryNum
			// is positive the result is the DataSet, null on failure; otherwise it is a bool.
			bool b_Result=false;
			IDbConnection cnn = null;
			IDbCommand cmd = null;
			IDataAdapter da = null;
			DataSet ds = null;
			IDbTransaction tran = null;
			try
			{
				cnn = GetConnection(strCon);
				cnn.Open();
				tran = cnn.BeginTransaction();
				for (int ix = 0; ix < sqlArray.Length; ix++)
				{
					//将传入的sql语句串中单个的SQL语句取出来
					if (sqlArray[ix] != null && sqlArray[ix] != "")
					{
						// The normalized text is written back into the caller's array.
						sqlArray[ix]=StringUtil.ReplaceDBCChar(sqlArray[ix]);

						if (sqlArray[ix].ToLower().IndexOf("<script")>-1||sqlArray[ix].ToLower().IndexOf("=0x")>-1)
						{
							FileLog.WriteLog("可疑的SQL注入：",sqlArray[ix]);
							// This early return skips Commit, so statements already run in this
							// transaction are not committed.
							return QueryNum > 0 ? null : (object)false;
						}

                        //输出SQL语句到SQLLog.txt文件，提供出错跟踪
                        if(DbBaseUtil.IsDevelopModal=="1")
						{
                            FileLog.WriteLog("开发调试SQL：",sqlArray[ix]);
						}

						//用传入的细节执行并返回DataSet对象，对于Insert，Update，Delete无返回
						cmd = GetCommand(sqlArray[ix],cnn, tran);
						cmd.CommandTimeout=180;
						if(QueryNum == (ix+1))
						{
							//如果是最后一段SQL语句则需要返回一个DataSet
							da = GetDataAdapter(cmd);
                            //!!下列语句会造成内存不足，处理大量数据时会有问题，有更改的可能
							ds = FillDataset(da, 0, 0);
						}
						else
						{
							cmd.ExecuteNonQuery();
						}
					}
				}
				// Commit happens only after every statement has run; any exception before it rolls
				// back the whole batch.
				tran.Commit();
				b_Result = true;
			}
			catch(Exception e)
			{
				//回滚事务
				if(tran!=null)
					tran.Rollback();
				//Log

				StringBuilder sb=new StringBuilder();

				// The error log lists every non-empty statement in the batch, one per line,
				// because the failing statement is not singled out.
				for (int ix = 0; ix < sqlArray.Length; ix++)
				{
					//将传入的sql语句串中单个的SQL语句取出来
					if (sqlArray[ix] != null && sqlArray[ix] != "")
					{
						sb.Append(sqlArray[ix]+"\r\n");
					}
				}
				if(bLog)				
				{
					FileLog.WriteLog("事务处理错误",sb.ToString(),e.Message);
				}
				b_Result = false;
			}
			finally
			{
				if(cnn.State == ConnectionState.Open)
					cnn.Close();
				if(cmd!=null)
					cmd.Dispose();
				if(cnn!=null)
					cnn.Dispose();
			}
			//根据QueryNum参数判断返回类型
			if (QueryNum > 0)
				return ds;
			else
				return b_Result;
		}
		#endregion

        #region 数据库连接管理
		/// <summary>
		/// Sql连接的产生
		/// </summary>
		/// <param name="connString">连接串</param>
		public static SqlConnection CreateSqlConnection(string connString)
		{
			// The connection is created but not opened; null is returned only if the constructor
			// throws SqlException.
			SqlConnection sqlConnection=null;
			try
			{
				sqlConnection = new SqlConnection(connString);
			}
			catch (SqlException e) 
			{
				//选择错误信息写入Log，暂时将错误写入本地
				FileLog.WriteLog("CommonBasic.Data.DbConn.CreateSqlConnection",e.Message);
			}
			return sqlConnection;
		}
		/// <summary>
		/// 关闭Sql连接
		/// </summary>
		public static void closeSqlConn(SqlConnection inputConn)
		{
			try
			{
				// A null argument is ignored, and a SqlException raised while closing is
				// swallowed.
				if (inputConn != null)
				{
					inputConn.Close();
					inputConn = null;
				}
			}
			catch (SqlException)
			{
				inputConn = null;
			}
			finally 
			{
				inputConn = null;   
			}
		}


		#endregion

		/// <summary>
		/// 获取数据集
		/// </summary>
		public static System.Data.DataSet GetSqlDataSet(string sqlString, int startRecord, int maxRecords, string tableName, string connString)
		{
			// Always returns a DataSet object: it is empty when the text is refused or the fill
			// throws DbException, so callers cannot tell failure from an empty result.
			if (DbBaseUtil.IsDevelopModal=="1")
			{
				FileLog.WriteLog("开发调试SQL：",sqlString);
			}
			System.Data.DataSet nullDataSet=new System.Data.DataSet();
			if (sqlString.ToLower().IndexOf("<script")>-1||sqlString.ToLower().IndexOf("=0x")>-1)
			{
				FileLog.WriteLog("可疑的SQL注入：",sqlString);
				return nullDataSet;
			}
			// Same connection precedence as ExecuteDataSet, except that a blank argument is
			// detected with ValidateUtil.isBlank.
			if (ValidateUtil.isBlank(connString)) 
			{
				if (DbBaseUtil.SessionDbSwitch.Equals("1"))
				{
					PageParaGet o_PageParaGet=new PageParaGet();
					if (!o_PageParaGet.SessionDBString.Equals("")) 
					{
						connString=o_PageParaGet.SessionDBString;
					}
				}
				else 
				{
					connString = SystemConfig.GetDefaultConnectionString();
				}
			} 
			using (IDbConnection sqlConnectionRead = GetConnection(connString))
			{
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
						// Paging applies only when startRecord >= 0 and maxRecords > 0: start 20
						// with max 10 loads rows 21 to 30 into the table named tableName, or
						// "Table" when it is blank. Otherwise all rows are loaded.
						sqlDataAdapter.Fill(nullDataSet, startRecord, maxRecords,tableName);
					}
					else 
					{
						sqlDataAdapter.Fill(nullDataSet,tableName);
					}
					sqlDataAdapter=null;
				}
				catch (DbException e)
				{
					//选择错误信息写入Log，暂时将错误写入本地
					FileLog.WriteLog("CommonBasic.Data.DbUniversalUtil.GetSqlDataSet",sqlString+":"+e.Message);
				}
				finally
				{
					// The connection is not opened here; DbDataAdapter.Fill opens a closed
					// connection for the length of the fill.
					sqlConnectionRead.Close();
				}
			}
			return nullDataSet;
		}
	}
}
