/*
 * Doubles every single quote so a value can sit inside a SQL string literal, e.g. it's becomes
 * it''s; null becomes empty.
 */
namespace AlleVio.Models
{
    /// <summary>
    /// 字符串扩展
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// 过滤用于拼接SQL字符串常量的输入：单引号转义，空值为空串
        /// </summary>
        public static string StringFilterSql(this string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
