/*
 * Reads appSettings values; inside a hosted site a value starting with ~/ is turned into a
 * physical path through MapPath, otherwise returned as is; missing keys give null.
 */
using System.Configuration;
using System.Web.Hosting;

namespace CommonBasic.Config
{
	/// <summary>
	/// 配置工具
	/// </summary>
	public class ConfigUtil
	{
		/// <summary>
		/// 读取配置文件appSettings的值；网站中~/开头的值为站点目录下的路径
		/// </summary>
		public static string GetValueFromWebConfig(string key)
		{
			string value = ConfigurationManager.AppSettings[key];
			if (value != null && value.StartsWith("~/") && HostingEnvironment.IsHosted)
				value = HostingEnvironment.MapPath(value);
			return value;
		}
	}
}
