namespace CommonBasic.File
{
	/// <summary>
	/// 文件工具
	/// </summary>
	public class FileUtil
	{
		/// <summary>
		/// 路径中的文件名（\与/都作为目录分隔符）
		/// </summary>
		public static string GetFileName(string path)
		{
			if (path == null) return null;
			return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
		}
	}
}
