/*
 * Runs SQL with positional parameters @p0, @p1…, each value's list index giving its name. Every
 * execute method goes through Execute, which opens a connection from DbBaseUtil, binds the values,
 * runs a delegate and turns any exception into a logged null; each wrapper maps that null to its
 * own failure value (null DataSet, empty string, -1). Param and ParamList help build the value
 * list while writing SQL, and ColumnType caches table schemas for Entity's conversions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CommonBasic.Common;
using CommonBasic.File;

namespace CommonBasic.Data
{
	/// <summary>
	/// 实体的自动存取：执行Entity生成的带参数SQL
	/// </summary>
	public class DbAutoUtil : DbBaseUtil
	{
		/// <summary>
		/// Schema cache keyed by table name, case-insensitive, shared by all callers and guarded by
		/// a lock in ColumnType.
		/// </summary>
		private static readonly Dictionary<string, DataColumnCollection> tableColumns = new Dictionary<string, DataColumnCollection>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// 按对象的标识字段修改记录（即Entity.Update）
		/// </summary>
		public static int UpdateFromObj(object entity)
		{
			return ((Entity)entity).Update();
		}

		/// <summary>
		/// 执行带参数@p0、@p1…的SQL
		/// </summary>
		/// <returns>scalar时为第一行第一列，否则为影响行数；出错时为null</returns>
		internal static object ExecuteSQL(string sql, IList<object> values, bool scalar)
		{
			// Uses the default connection and returns the raw result, so Entity can read either an
			// identity or a row count.
			return Execute(sql, values, "", cmd => scalar ? cmd.ExecuteScalar() : cmd.ExecuteNonQuery());
		}

		/// <summary>
		/// 在指定连接上（为空时用默认连接）执行带参数@p0、@p1…的增删改
		/// </summary>
		/// <returns>影响行数，出错时为-1</returns>
		public static int ExecuteSQL(string sql, IList<object> values, string connString)
		{
			object rows = Execute(sql, values, connString, cmd => cmd.ExecuteNonQuery());
			// -1 separates a failed statement from one that affected 0 rows.
			return rows == null ? -1 : (int)rows;
		}

		/// <summary>
		/// 在指定连接上（为空时用默认连接）执行带参数@p0、@p1…的查询
		/// </summary>
		/// <returns>DataSet，出错时为null</returns>
		public static DataSet ExecuteDataSet(string sql, IList<object> values, string connString)
		{
			return (DataSet)Execute(sql, values, connString, cmd => FillDataset(GetDataAdapter(cmd), 0, 0));
		}

		/// <summary>
		/// 在指定连接上（为空时用默认连接）执行带参数@p0、@p1…的查询
		/// </summary>
		/// <returns>第一行第一列的文本，无结果或出错时为""</returns>
		public static string ExecuteScalar(string sql, IList<object> values, string connString)
		{
			object obj = Execute(sql, values, connString, cmd => cmd.ExecuteScalar());
			// A NULL result also yields "", since DBNull converts to empty text.
			return obj == null ? "" : obj.ToString();
		}

		/// <summary>
		/// 把值加入参数表
		/// </summary>
		/// <returns>它的参数名@pN</returns>
		public static string Param(IList<object> values, object value)
		{
			values.Add(value);
			// With two values already listed, the new value becomes @p2.
			return "@p" + (values.Count - 1);
		}

		/// <summary>
		/// 把逗号分隔的各值（可带单引号，如'a','b'）逐个加入参数表，供in(…)使用
		/// </summary>
		/// <returns>参数名串"@pN,@pN+1…"</returns>
		public static string ParamList(IList<object> values, string list)
		{
			List<string> names = new List<string>();
			foreach (string value in list.Split(','))
			{
				string item = value.Trim();
				// Only fully quoted items lose their quotes: "'a','b''c', 3" gives the values a,
				// b'c and "3", all as strings.
				if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
					item = item.Substring(1, item.Length - 2).Replace("''", "'");
				names.Add(Param(values, item));
			}
			return string.Join(",", names.ToArray());
		}

		private static object Execute(string sql, IList<object> values, string connString, Func<IDbCommand, object> run)
		{
			if (DbBaseUtil.IsDevelopModal == "1")
				FileLog.WriteLog("开发调试SQL：", sql);
			try
			{
				using (IDbConnection cnn = GetConnection(connString))
				using (IDbCommand cmd = GetCommand(sql, cnn))
				{
					for (int i = 0; i < values.Count; i++)
					{
						IDbDataParameter p = cmd.CreateParameter();
						p.ParameterName = "@p" + i;
						// A null value is bound as DBNull.
						p.Value = values[i] ?? DBNull.Value;
						cmd.Parameters.Add(p);
					}
					// The connection opens only after all parameters are bound; both connection
					// and command are disposed when run returns or throws.
					cnn.Open();
					return run(cmd);
				}
			}
			catch (Exception e)
			{
				FileLog.WriteLog("数据库操作错误", sql, e.Message);
				// Every exception is swallowed after logging, so callers detect failure only
				// through the null result.
				return null;
			}
		}

		/// <summary>
		/// 表中某列的类型（读取一次表结构）
		/// </summary>
		internal static Type ColumnType(string table, string column)
		{
			DataColumnCollection columns;
			lock (tableColumns)
			{
				if (!tableColumns.TryGetValue(table, out columns))
				{
					// where 1=0 returns no rows but the full column list; a failed read is not
					// cached, so the next call tries again.
					DataSet ds = DbUniversalUtil.ExecuteDataSet("select * from " + table + " where 1=0");
					if (ds == null) return null;
					columns = ds.Tables[0].Columns;
					tableColumns[table] = columns;
				}
			}
			// An unknown column gives null, which makes Entity send that value as text.
			return columns.Contains(column) ? columns[column].DataType : null;
		}
	}
}
