/*
 * Small string helpers: converting full-width characters to half-width, and cutting text at its
 * last separator.
 */
using System.Text;

namespace CommonBasic.Common
{
	/// <summary>
	/// 字符串工具
	/// </summary>
	public class StringUtil
	{
		/// <summary>
		/// 全角字符转为半角（DBC）字符
		/// </summary>
		public static string ReplaceDBCChar(string text)
		{
			if (text == null) return text;
			StringBuilder sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				// The ideographic space U+3000 becomes an ordinary space.
				if (c == '\u3000') sb.Append(' ');
				else if (c >= '\uFF01' && c <= '\uFF5E' && c != '\uFF07') sb.Append((char)(c - 0xFEE0));   // 全角单引号不转：调用方已转义过引号
				else sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// 取最后一个分隔符左边的部分（去掉末尾的分隔符）
		/// </summary>
		public static string GetLeftPart(string text, string separator)
		{
			int ix = text.LastIndexOf(separator);
			// "a,b,c" with "," gives "a,b"; text without the separator comes back unchanged.
			return ix >= 0 ? text.Substring(0, ix) : text;
		}
	}
}
