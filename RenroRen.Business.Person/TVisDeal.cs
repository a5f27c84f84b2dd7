/*
 * Normalises visitor data against ZipTel (province, city, area code, zip code), which is read once
 * per instance and kept until Clear. GetCity tries a city name in the address, then in the company
 * name, then the telephone or fax area code, then the first four zip digits. DealAddress strips a
 * leading province and city from an address. GetRows looks a city up in the cached rows, and the
 * title and surname lists are public fields for callers.
 */
using System;
using System.Data;
using CommonBasic.Data;

namespace RenroRen.Business.Person
{
	/// <summary>
	/// 观众资料规整：称谓、复姓与日本姓、由公司名/地址/电话/传真/邮编判断城市（区号邮编表ZipTel）、分解地址
	/// </summary>
	public class TVisDeal
	{
		/// <summary>中文称谓（从姓名中去掉并作为性别）</summary>
		public string[] NickKeyCn = { "先生", "女士", "小姐", "夫人" };
		/// <summary>英文称谓</summary>
		public string[] NickKeyEn = { "MRS", "MR", "MS", "MISS", "DR" };
		/// <summary>日本姓（不转拼音），以逗号开头分隔</summary>
		public string RiBen = ",渡边,山本,田中,中村,小林,加藤,吉田,山田,佐藤,铃木,高桥,伊藤,松本,井上,木村,山口,斋藤,清水,森田,池田,桥本,石川,前田,藤田,小川,冈田,村上,长谷,近藤,石井,坂本,远藤,青木,藤井,西村,福田,太田,三浦,藤原,松田,冈本,中岛,原田,小野,竹内,金子,和田,中野,上田,森本,";
		/// <summary>复姓</summary>
		public string[] FuXin = { "欧阳", "司马", "上官", "诸葛", "东方", "皇甫", "尉迟", "公孙", "慕容", "长孙", "宇文", "司徒", "夏侯", "轩辕", "令狐", "端木", "独孤", "南宫", "西门", "澹台" };
		/// <summary>复姓的拼音，与FuXin一一对应</summary>
		public string[] FuXinP = { "Ouyang", "Sima", "Shangguan", "Zhuge", "Dongfang", "Huangfu", "Yuchi", "Gongsun", "Murong", "Zhangsun", "Yuwen", "Situ", "Xiahou", "Xuanyuan", "Linghu", "Duanmu", "Dugu", "Nangong", "Ximen", "Tantai" };

		private DataTable zipTel;

		private DataTable ZipTel
		{
			get
			{
				// Only rows with a city are read; after Clear the next access queries the database
				// again.
				if (zipTel == null)
					zipTel = SqlHelper.ExecuteDataset("select ZptProvince,ZptCity,ZptArea,ZptCityCode,ZptZipCode from ZipTel where isnull(ZptCity,'')<>''").Tables[0];
				return zipTel;
			}
		}

		/// <summary>
		/// 城市：公司名或地址中出现的城市，否则电话、传真的区号所在城市，否则邮编所在城市
		/// </summary>
		public string GetCity(string ComName, string Address, string Tel, string Fax, string ZipCode)
		{
			// The address is tried before the company name; within one text the earliest match
			// wins, and a tie goes to the longer name, so A and AB both at index 0 give AB.
			foreach (string text in new string[] { Address, ComName })
			{
				string city = "";
				int at = int.MaxValue;
				foreach (DataRow row in ZipTel.Rows)
				{
					string name = row["ZptCity"].ToString().Trim();
					int ix = (text ?? "").IndexOf(name, StringComparison.Ordinal);
					if (ix >= 0 && (ix < at || ix == at && name.Length > city.Length)) { city = name; at = ix; }
				}
				if (city != "") return city;
			}
			foreach (string phone in new string[] { Tel, Fax })
			{
				string code = AreaCode(phone);
				if (code == "") continue;
				foreach (DataRow row in ZipTel.Rows)
					if (row["ZptCityCode"].ToString().Trim().TrimStart('0') == code) return row["ZptCity"].ToString().Trim();
			}
			string zip = (ZipCode ?? "").Trim();
			// Zip codes shorter than four characters skip this step; otherwise the first row
			// sharing the first four characters wins.
			if (zip.Length >= 4)
				foreach (DataRow row in ZipTel.Rows)
				{
					string z = row["ZptZipCode"].ToString().Trim();
					if (z.Length >= 4 && z.Substring(0, 4) == zip.Substring(0, 4)) return row["ZptCity"].ToString().Trim();
				}
			return "";
		}

		/// <summary>
		/// 电话号码中的区号（去掉国家号86与开头的0），如 "86-21-6888" 或 "021-6888" 得 "21"
		/// </summary>
		private static string AreaCode(string phone)
		{
			// Brackets and spaces become dashes: "+86 21 6888" gives 86, 21, 6888, so the code is
			// "21"; "86-6888" or an undivided number gives "".
			string[] parts = (phone ?? "").Replace("(", "-").Replace(")", "-").Replace(" ", "-").Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 2) return "";
			string code = parts[0].TrimStart('+');
			if (code == "86" || code == "0086") code = parts.Length > 2 ? parts[1] : "";
			return code.TrimStart('0');
		}

		/// <summary>
		/// 城市在ZipTel中的行
		/// </summary>
		public DataRow[] GetRows(string City)
		{
			// Quotes are doubled for DataTable.Select's filter syntax; no match gives an empty
			// array.
			return ZipTel.Select("ZptCity='" + (City ?? "").Trim().Replace("'", "''") + "'");
		}

		/// <summary>
		/// 分解地址：[0]为"省份|城市"，[1]为去掉省份与城市后的地址
		/// </summary>
		public string[] DealAddress(string Address)
		{
			string rest = (Address ?? "").Trim();
			string province = "", city = "";
			// For the province, the first row in table order whose province starts the address
			// wins, not the longest.
			foreach (DataRow row in ZipTel.Rows)
			{
				string p = row["ZptProvince"].ToString().Trim();
				if (p != "" && province == "" && rest.StartsWith(p)) province = p;
			}
			// At most one of 省, 自治区 or 市 is dropped, the first that matches in that order; given
			// rows for 广东 and 广州, "广东省广州市天河路" gives "广东|广州" and "天河路".
			if (province != "") rest = StripName(rest.Substring(province.Length), "省", "自治区", "市");
			foreach (DataRow row in ZipTel.Rows)
			{
				string c = row["ZptCity"].ToString().Trim();
				// The city is matched only at the start of what follows the province, and the
				// longest name wins.
				if (c != "" && c.Length > city.Length && rest.StartsWith(c)) city = c;
			}
			if (city != "") rest = StripName(rest.Substring(city.Length), "市");
			// With neither found, the result is "|" and the trimmed address.
			return new string[] { province + "|" + city, rest.Trim() };
		}

		private static string StripName(string text, params string[] suffixes)
		{
			foreach (string s in suffixes)
				if (text.StartsWith(s)) return text.Substring(s.Length);
			return text;
		}

		/// <summary>
		/// 释放区号邮编表
		/// </summary>
		public void Clear()
		{
			zipTel = null;
		}
	}
}
