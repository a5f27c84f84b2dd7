/*
 * Treats null, empty and whitespace-only strings as blank.
 */
namespace CommonBasic.Common
{
	/// <summary>
	/// 校验工具
	/// </summary>
	public class ValidateUtil
	{
		public static bool isBlank(string value)
		{
			return value == null || value.Trim() == "";
		}
	}
}
