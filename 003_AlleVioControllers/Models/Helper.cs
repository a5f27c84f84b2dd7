using CommonBasic.Config;
using CommonBasic.Data;

namespace AlleVio.Models
{
    /// <summary>
    /// 站点公用方法
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// 将Web.config中的数据访问设置交给数据层
        /// </summary>
        public static void InitialConfig()
        {
            DbBaseUtil.IsDevelopModal = GetWebConfig("IsDevelopModal") ?? "0";
            DbBaseUtil.SessionDbSwitch = GetWebConfig("SessionDbSwitch") ?? "0";
        }

        /// <summary>
        /// 读取Web.config中appSettings的值
        /// </summary>
        public static string GetWebConfig(string key)
        {
            return ConfigUtil.GetValueFromWebConfig(key);
        }
    }
}
