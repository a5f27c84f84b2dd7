/*
 * Reads the "ConnectionString" entry of connectionStrings: a missing entry gives an empty
 * connection string, and a missing or empty provider name falls back to System.Data.SqlClient.
 */
using System.Configuration;

namespace CommonBasic.Config
{
	/// <summary>
	/// 系统配置：默认连接串与其Provider取自配置文件connectionStrings中的"ConnectionString"
	/// </summary>
	public class SystemConfig
	{
		public static string GetDefaultConnectionString()
		{
			ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["ConnectionString"];
			return cs == null ? "" : cs.ConnectionString;
		}

		public static string GetDefaultProviderName()
		{
			ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["ConnectionString"];
			return cs == null || cs.ProviderName == "" ? "System.Data.SqlClient" : cs.ProviderName;
		}
	}
}
