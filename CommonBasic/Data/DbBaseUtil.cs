/*
 * Builds ADO.NET connections, commands and data adapters from the provider factory that
 * SystemConfig names, so derived classes use the interfaces and not a fixed database. The factory
 * is looked up again on each use. A connection takes the given string, or SystemConfig's default
 * when ValidateUtil.isBlank accepts it. Commands bind to a connection and, optionally, a
 * transaction. An adapter wraps a command as its select command, and FillDataset runs it,
 * optionally a page at a time.
 */
using System;
using System.Data;
using System.Data.Common;
using CommonBasic.Config;
using CommonBasic.Common;

namespace CommonBasic.Data
{
	/// <summary>
	/// 数据库访问基类：按配置的Provider创建连接、命令与适配器
	/// </summary>
	public class DbBaseUtil
	{
		/// <summary>开发模式（"1"时记录所有SQL）</summary>
		public static string IsDevelopModal = "0";
		/// <summary>"1"时使用Session中的连接串</summary>
		public static string SessionDbSwitch = "0";

		protected static DbProviderFactory Factory
		{
			// Not cached; GetFactory throws when the provider name is not registered.
			get { return DbProviderFactories.GetFactory(SystemConfig.GetDefaultProviderName()); }
		}

		protected static IDbConnection GetConnection(string connString)
		{
			IDbConnection cnn = Factory.CreateConnection();
			cnn.ConnectionString = ValidateUtil.isBlank(connString) ? SystemConfig.GetDefaultConnectionString() : connString;
			return cnn;
		}

		protected static IDbCommand GetCommand(string cmdText, IDbConnection cnn)
		{
			return GetCommand(cmdText, cnn, CommandType.Text);
		}

		protected static IDbCommand GetCommand(string cmdText, IDbConnection cnn, CommandType cmdType)
		{
			IDbCommand cmd = Factory.CreateCommand();
			cmd.CommandText = cmdText;
			cmd.CommandType = cmdType;
			cmd.Connection = cnn;
			return cmd;
		}

		protected static IDbCommand GetCommand(string cmdText, IDbConnection cnn, IDbTransaction tran)
		{
			IDbCommand cmd = GetCommand(cmdText, cnn, CommandType.Text);
			cmd.Transaction = tran;
			return cmd;
		}

		protected static IDataAdapter GetDataAdapter(IDbCommand cmd)
		{
			DbDataAdapter da = Factory.CreateDataAdapter();
			// The cast holds for commands made by Factory.CreateCommand.
			da.SelectCommand = (DbCommand)cmd;
			return da;
		}

		protected static DataSet FillDataset(IDataAdapter da, int startRecord, int maxRecords)
		{
			DataSet ds = new DataSet();
			// Paging needs both values: start 0 and max 20 fill the first 20 rows into a table
			// named "Table"; max 0 or a negative start fills every row.
			if (startRecord >= 0 && maxRecords > 0)
				((DbDataAdapter)da).Fill(ds, startRecord, maxRecords, "Table");
			else
				da.Fill(ds);
			return ds;
		}
	}
}
