/*
 * Business helpers: query wrappers, string checks, pinyin conversion, and the queuing of SMS, fax
 * and email messages. Each send reads the target address from a named row column and returns
 * without queuing when it is missing or blank. Otherwise it inserts a "待发送" task through
 * DbAutoUtil and, when a row was inserted, has Linked mark the LinkRecord row "已联络". MergeEmail
 * fills $column$ placeholders from the row for both SMS and email text, and PY reads an embedded
 * pinyin table on its first call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using CommonBasic.Data;

namespace RenroRen.Business.Common
{
	/// <summary>
	/// 公用方法
	/// </summary>
	public class CommonFunction
	{
		/// <summary>
		/// 在指定连接上执行查询（连接串为空时用默认连接）
		/// </summary>
		public static DataSet GetSqlDataSet(string sql, string strCon)
		{
			return SqlHelper.ExecuteDataset(sql, strCon);
		}

		/// <summary>
		/// 在指定连接上执行增删改（连接串为空时用默认连接），出错返回-1
		/// </summary>
		public static int ExecuteSql(string sql, string strCon)
		{
			return SqlHelper.ExecuteSQL(sql, strCon);
		}

		/// <summary>
		/// 截取到指定长度
		/// </summary>
		public static string CheckStringLength(string text, int maxLength)
		{
			// Null passes through; a negative maxLength makes Substring throw for any non-null
			// text.
			if (text == null || text.Length <= maxLength) return text;
			return text.Substring(0, maxLength);
		}

		/// <summary>
		/// 是否含有汉字
		/// </summary>
		public static bool IfChinese(string text)
		{
			// Only U+4E00 to U+9FA5 counts, so CJK characters outside that range give false; null
			// is read as empty.
			foreach (char c in text ?? "")
				if (c >= '\u4e00' && c <= '\u9fa5') return true;
			return false;
		}

		/// <summary>
		/// 转为SQL文本（去掉首尾空格，单引号转义）
		/// </summary>
		public static string strSQL(string text)
		{
			// Null gives "", not null; " O'Neil " gives "O''Neil".
			return text == null ? "" : text.Trim().Replace("'", "''");
		}

		/// <summary>
		/// 连接串中的数据库名（为空时取默认连接串）
		/// </summary>
		public static string GetDbNameFromConnection(string strCon)
		{
			if (strCon == null || strCon.Trim() == "") strCon = CommonBasic.Config.SystemConfig.GetDefaultConnectionString();
			// A pair counts only with exactly one '=', and the key ignores case and spaces:
			// "Server=x;Database=Expo" gives "Expo"; no such key gives "".
			foreach (string part in strCon.Split(';'))
			{
				string[] kv = part.Split('=');
				string key = kv[0].Trim().ToLower();
				if (kv.Length == 2 && (key == "database" || key == "initial catalog")) return kv[1].Trim();
			}
			return "";
		}

		/// <summary>
		/// 随机文件名（时间加随机数）
		/// </summary>
		public static string getRandomFildName(string extension)
		{
			// Millisecond timestamp followed by a number from 1000 to 9998, because Next's upper
			// bound is exclusive.
			return DateTime.Now.ToString("yyyyMMddHHmmssfff") + random.Next(1000, 9999) + extension;
		}

		private static readonly Random random = new Random();

		/// <summary>
		/// 合并邮件：标题与内容中的$字段名$换为该行的值
		/// </summary>
		/// <returns>[0]标题，[1]内容</returns>
		public static string[] MergeEmail(string email, string title, string content, string dbName, string exhID, string lrdID, DataRow row, string remark)
		{
			// Null title or content become "". Each column's $Name$ becomes the value's ToString
			// (DBNull gives ""), matched case-sensitively: "Dear $姓名$" with 姓名 "Li" gives "Dear
			// Li"; unknown placeholders stay.
			string[] merged = { title ?? "", content ?? "" };
			foreach (DataColumn dc in row.Table.Columns)
				for (int i = 0; i < merged.Length; i++)
					merged[i] = merged[i].Replace("$" + dc.ColumnName + "$", row[dc].ToString());
			return merged;
		}

		/// <summary>
		/// 短信排入发送队列MessageTask（由项目外的发送服务发出），并记入联络记录
		/// </summary>
		/// <returns>是否排入（无手机号码时为否）</returns>
		public static bool SendSMS(DataRow row, bool ifShare, string message, string lrdID, string remark, string senderName, string dbName,
			string senderIP, string grade, string taskStatus, string linkServer, string strCon, string planTime, bool isSkip)
		{
			// Field returns "" for a missing column or a blank value, so no mobile number means no
			// task and false.
			string mobile = Field(row, "手机");
			if (mobile == "") return false;
			// Only the merged content ([1]) is used; the title slot is passed empty.
			string content = MergeEmail("", "", message, dbName, "", lrdID, row, remark)[1];
			// A blank planTime schedules the message for now; any other value must parse, or
			// DateTime.Parse throws.
			object plan = planTime == null || planTime.Trim() == "" ? (object)DateTime.Now : DateTime.Parse(planTime);
			int rows = DbAutoUtil.ExecuteSQL("insert into MessageTask(Grade,SysState,Mobile,content,CreateTime,charSender,charSource,charSourceIP,ContactID,dtPlanTime,intTimes)"
				+ " values (@p0,@p1,@p2,@p3,getdate(),@p4,@p5,@p6,@p7,@p8,0)",
				new object[] { grade, "待发送", mobile, content, senderName, dbName, senderIP, LinkID(lrdID), plan }, strCon);
			// && skips the link update when no task row was inserted; Linked itself reports true
			// when lrdID is not a number.
			return rows > 0 && Linked(lrdID, mobile, content, strCon);
		}

		/// <summary>
		/// 传真排入发送队列FaxInfo.dbo.FaxTask（由项目外的发送服务发出），并记入联络记录
		/// </summary>
		public static void SendFax(DataRow row, bool ifShare, string faxFile, string lrdID, string remark, string senderID, string senderName,
			string dbName, string statusFile, string localCode, string linkServer, string strCon)
		{
			// faxFile must not be null; backslashes become the local separator, so on Linux
			// "fax\a.tif" becomes "fax/a.tif".
			string fax = Field(row, "传真");
			if (fax == "") return;
			faxFile = faxFile.Replace('\\', Path.DirectorySeparatorChar);
			int rows = DbAutoUtil.ExecuteSQL("insert into FaxInfo.dbo.FaxTask(TargetName,TargetFax,FaxFile,LocalCode,StatusFile,SysState,CreatorID,CreatorName,CreateTime,ContactID,SendSource)"
				+ " values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,getdate(),@p8,@p9)",
				new object[] { Field(row, "姓名"), fax, faxFile, localCode, statusFile, "待发送", LinkID(senderID), senderName, LinkID(lrdID), dbName }, strCon);
			// Unlike SendSMS, the result of Linked is not returned.
			if (rows > 0) Linked(lrdID, fax, faxFile, strCon);
		}

		/// <summary>
		/// 邮件排入发送队列FaxInfo.dbo.MailTask（由项目外的发送服务发出），并记入联络记录。
		/// 模板合并后写为folder下的html文件；共用文件时模板原样存入folder，每封邮件都发送这一个文件
		/// </summary>
		public static void SendEmail(DataRow row, string template, bool isSharedFile, string title, string lrdID, string remark, string senderName,
			string dbName, string senderIP, string grade, string taskStatus, string folder, string mailSender, string rxMail, string linkServer,
			string strCon, string exhID, string wizard, string sourceEmail)
		{
			string email = Field(row, "Email");
			if (email == "") return;
			string file;
			folder = folder.Replace('\\', Path.DirectorySeparatorChar);   // 任务目录按Windows写法拼接，换成本机的分隔符
			Directory.CreateDirectory(folder);
			if (isSharedFile)
			{
				// Shared mode copies the template once into the folder and points every task at
				// that copy, with the title left unmerged.
				file = Path.Combine(folder, Path.GetFileName(template));
				// An existing file of that name is kept as it is, even if the template has since
				// changed.
				if (!File.Exists(file)) File.Copy(template, file);
			}
			else
			{
				string[] merged = MergeEmail(email, title, File.ReadAllText(template, Encoding.GetEncoding("gb2312")), dbName, exhID, lrdID, row, remark);
				title = merged[0];
				// Each recipient gets its own randomly named .html file, written in the template's
				// gb2312 encoding.
				file = Path.Combine(folder, getRandomFildName(".html"));
				File.WriteAllText(file, merged[1], Encoding.GetEncoding("gb2312"));
			}
			// Content holds the file path, not the HTML, with EmailType "file". grade goes through
			// LinkID as a number or DBNull, and CreatorID is fixed at 1.
			int rows = DbAutoUtil.ExecuteSQL("insert into FaxInfo.dbo.MailTask(Subject,TargetName,TargetMail,EmailLevel,SysState,Content,EmailType,CreatorName,SendSource,SendSourceIP,ContactID,CreatorID,SenderName,ReceiveMail,CreateTime)"
				+ " values (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,1,@p11,@p12,getdate())",
				new object[] { title, Field(row, "姓名"), email, LinkID(grade), "待发送", file, "file", senderName, dbName, senderIP, LinkID(lrdID), mailSender, rxMail }, strCon);
			if (rows > 0) Linked(lrdID, email, title, strCon);
		}

		private static string Field(DataRow row, string column)
		{
			// DBNull.ToString() gives "", so null cells read as blank, like missing columns.
			return row.Table.Columns.Contains(column) ? row[column].ToString().Trim() : "";
		}

		private static object LinkID(string id)
		{
			int value;
			// "12" gives 12; null, "" or "abc" give DBNull.Value.
			return int.TryParse(id, out value) ? (object)value : DBNull.Value;
		}

		/// <summary>联络记录：已联络，联络对象与内容</summary>
		private static bool Linked(string lrdID, string target, string content, string strCon)
		{
			// DBNull.Value is a single instance, so this reference test finds a non-numeric lrdID;
			// with no record to update, the link counts as done.
			if (LinkID(lrdID) == DBNull.Value) return true;
			// Any count of zero or more, including 0 when no row has that LrdID, counts as
			// success.
			return DbAutoUtil.ExecuteSQL("update LinkRecord set LrdLinkState='已联络',LrdLastLinkTime=getdate(),LrdTarget=@p0,LrdContent=@p1 where LrdID=@p2",
				new object[] { target, content, LinkID(lrdID) }, strCon) >= 0;
		}

		/// <summary>
		/// Character-to-pinyin table, null until the first PY call builds it, then shared by all
		/// callers.
		/// </summary>
		private static Dictionary<char, string> pinyin;

		/// <summary>
		/// 汉字转拼音，每个字首字母大写：mode 1 为“姓 名”（第一个字与其余之间空一格），mode 2 为连写
		/// </summary>
		public static string PY(string chinese, int mode)
		{
			if (pinyin == null)
			{
				Dictionary<char, string> table = new Dictionary<char, string>();
				// The resource must be embedded under exactly this name; otherwise the stream is
				// null and the StreamReader constructor throws.
				using (Stream s = typeof(CommonFunction).Assembly.GetManifestResourceStream("RenroRen.Business.Person.PinYin.txt"))
				using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						// Each line holds a syllable, a space, then the characters read that way;
						// lines starting with # or having no space are skipped.
						if (line.StartsWith("#") || line.IndexOf(' ') < 0) continue;
						// "li 李里" maps both characters to "Li"; a character listed on several
						// lines keeps the last reading.
						string py = char.ToUpper(line[0]) + line.Substring(1, line.IndexOf(' ') - 1);
						foreach (char c in line.Substring(line.IndexOf(' ') + 1)) table[c] = py;
					}
				}
				pinyin = table;
			}
			StringBuilder sb = new StringBuilder();
			// chinese must not be null. Characters missing from the table are copied unchanged.
			for (int i = 0; i < chinese.Length; i++)
			{
				string py;
				// With 明 mapped to "ming", PY("李明", 1) gives "Li Ming" and mode 2 gives "Liming";
				// any other mode behaves like 2.
				if (mode == 1 && i == 1) sb.Append(' ');
				bool wordStart = i == 0 || mode == 1 && i == 1;
				sb.Append(pinyin.TryGetValue(chinese[i], out py) ? (wordStart ? py : py.ToLower()) : chinese[i].ToString());
			}
			return sb.ToString();
		}
	}
}
