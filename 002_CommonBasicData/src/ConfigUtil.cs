using System.Configuration;

namespace CommonBasic.Config
{
	/// <summary>
	/// 配置工具
	/// </summary>
	public class ConfigUtil
	{
		/// <summary>
		/// 读取配置文件appSettings的值
		/// </summary>
		public static string GetValueFromWebConfig(string key)
		{
			return ConfigurationManager.AppSettings[key];
		}
	}
}
