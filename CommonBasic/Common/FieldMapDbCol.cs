/*
 * Parses the mapping string used by Entity: entries are split on ';', parts on ','; only part 0
 * (object field), part 2 (database column) and part 8 (text kind) are kept.
 */
using System.Collections;

namespace CommonBasic.Common
{
	/// <summary>
	/// 对象属性与数据库字段的对应：DatabaseColVsFieldName中的一项
	/// [FieldEName],[TableEName],[FieldName],[DefaultValue],[Max],[Min],[FieldCName],[FieldVarType],[TextKind],[IsFk],[ICollectionValues];
	/// </summary>
	public class FieldMapDbCol
	{
		/// <summary>对象属性名</summary>
		public string FieldName;
		/// <summary>数据库字段名</summary>
		public string DbColName;
		/// <summary>文本类型，含P为自动编号（标识）字段</summary>
		public string TextKind;

		public bool IsIdentity
		{
			// A 'P' anywhere in TextKind marks the identity column; Entity skips it when writing
			// values.
			get { return TextKind.IndexOf('P') >= 0; }
		}

		/// <summary>
		/// 将对应字符串解析为FieldMapDbCol对象的列表
		/// </summary>
		public static ArrayList StringToObjects(string databaseColVsFieldName)
		{
			ArrayList list = new ArrayList();
			foreach (string item in databaseColVsFieldName.Split(';'))
			{
				string[] parts = item.Split(',');
				// Entries with fewer than nine parts or an empty first part are skipped, so a
				// trailing ';' does no harm.
				if (parts.Length < 9 || parts[0].Trim() == "") continue;
				FieldMapDbCol col = new FieldMapDbCol();
				col.FieldName = parts[0].Trim();
				col.DbColName = parts[2].Trim();
				col.TextKind = parts[8].Trim();
				list.Add(col);
			}
			return list;
		}
	}
}
