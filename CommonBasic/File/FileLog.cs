/*
 * Appends one tab-separated line per call to a daily yyyyMMdd.log file in the log folder, creating
 * the folder if needed; the lock keeps concurrent lines whole, and any exception is swallowed.
 */
using System;
using System.Configuration;
using System.IO;

namespace CommonBasic.File
{
	/// <summary>
	/// 文本日志：写入配置项LogFolder所指目录（相对路径以程序目录为起点，未配置时为log）
	/// </summary>
	public class FileLog
	{
		private static readonly object locker = new object();

		public static string LogFolder
		{
			get
			{
				string folder = ConfigurationManager.AppSettings["LogFolder"];
				if (folder == null || folder.Trim() == "")
					folder = "log";
				return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
			}
		}

		public static void WriteLog(string title, string content)
		{
			WriteLog(title, content, "");
		}

		public static void WriteLog(string title, string sql, string errorMessage)
		{
			try
			{
				lock (locker)
				{
					Directory.CreateDirectory(LogFolder);
					// The error column is left out when errorMessage is the empty string.
					string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + title + "\t" + sql
						+ (errorMessage == "" ? "" : "\t" + errorMessage) + Environment.NewLine;
					System.IO.File.AppendAllText(Path.Combine(LogFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
