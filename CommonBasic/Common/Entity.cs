/*
 * Maps an object's public fields to a table row and runs insert, update or delete on it through
 * DbAutoUtil with @pN parameters. DatabaseColVsFieldName is parsed by FieldMapDbCol on each call;
 * each entry pairs a field with a column, and a 'P' in its TextKind marks the identity column.
 * Values are converted to the column's real type from a schema read once per table. GetInsertSql
 * and GetUpdateSql build the same statements with values written as literal text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using CommonBasic.Data;

namespace CommonBasic.Common
{
	/// <summary>
	/// 实体基类：按DatabaseColVsFieldName的对应，将公有字段写入TableName表（新增、修改、删除）
	/// </summary>
	public class Entity
	{
		/// <summary>表名</summary>
		public string TableName;
		/// <summary>字段与对象属性的对应字符串</summary>
		public string DatabaseColVsFieldName;
		/// <summary>标识字段名</summary>
		public string IdColumnName;
		/// <summary>附加条件</summary>
		public string ElseString;

		/// <summary>
		/// 新增：写入所有非空字段（标识字段除外）
		/// </summary>
		/// <returns>新记录的标识值；表无标识字段时为影响行数</returns>
		public virtual int Insert()
		{
			List<object> values = new List<object>();
			string sql = BuildInsert(values);
			if (!HasIdentity())
			{
				object rows = DbAutoUtil.ExecuteSQL(sql, values, false);
				// Without an identity column the affected-row count is returned; a failed
				// statement gives 0.
				return rows == null ? 0 : (int)rows;
			}
			// The identity is read in the same batch as the insert, as the scalar result of select
			// @@identity.
			object id = DbAutoUtil.ExecuteSQL(sql + " select @@identity", values, true);
			return id == null ? 0 : Convert.ToInt32(id);
		}

		/// <summary>
		/// 按标识字段修改：写入所有非空字段
		/// </summary>
		/// <returns>影响行数</returns>
		public virtual int Update()
		{
			List<object> values = new List<object>();
			object rows = DbAutoUtil.ExecuteSQL(BuildUpdate(values), values, false);
			return rows == null ? 0 : (int)rows;
		}

		/// <summary>
		/// 按标识字段删除
		/// </summary>
		/// <returns>影响行数</returns>
		public virtual int Delete()
		{
			List<object> values = new List<object>();
			// The key value is looked up through the mapping first, then through a field named
			// like the key column.
			values.Add(ToDbValue(IdColumnName, IdValue()));
			object rows = DbAutoUtil.ExecuteSQL("delete from " + TableName + " where " + IdColumnName + "=@p0", values, false);
			return rows == null ? 0 : (int)rows;
		}

		/// <summary>
		/// Insert所执行的SQL（值写为文本），供在其他连接上执行
		/// </summary>
		public string GetInsertSql()
		{
			// Unlike Insert, this text has no select @@identity appended.
			return Literal(BuildInsert, new List<object>());
		}

		/// <summary>
		/// Update所执行的SQL（值写为文本），供在其他连接上执行
		/// </summary>
		public string GetUpdateSql()
		{
			return Literal(BuildUpdate, new List<object>());
		}

		private string BuildInsert(List<object> values)
		{
			StringBuilder cols = new StringBuilder(), pars = new StringBuilder();
			foreach (FieldMapDbCol col in FieldMapDbCol.StringToObjects(DatabaseColVsFieldName))
			{
				object value = FieldValue(col.FieldName);
				// Null fields are left out of the column list, so those columns get their table
				// defaults rather than NULL.
				if (col.IsIdentity || value == null) continue;
				cols.Append(cols.Length > 0 ? "," : "").Append(col.DbColName);
				// The parameter index equals the list count before adding, so names run @p0, @p1…
				// in list order.
				pars.Append(pars.Length > 0 ? "," : "").Append("@p" + values.Count);
				values.Add(ToDbValue(col.DbColName, value));
			}
			return "insert into " + TableName + "(" + cols + ") values (" + pars + ")";
		}

		private string BuildUpdate(List<object> values)
		{
			StringBuilder sets = new StringBuilder();
			foreach (FieldMapDbCol col in FieldMapDbCol.StringToObjects(DatabaseColVsFieldName))
			{
				object value = FieldValue(col.FieldName);
				// The key column is never put in SET; its value is appended last and used in
				// WHERE.
				if (col.IsIdentity || value == null || col.DbColName.Equals(IdColumnName, StringComparison.OrdinalIgnoreCase)) continue;
				sets.Append(sets.Length > 0 ? "," : "").Append(col.DbColName + "=@p" + values.Count);
				values.Add(ToDbValue(col.DbColName, value));
			}
			values.Add(ToDbValue(IdColumnName, IdValue()));
			// With two set columns the statement reads set A=@p0,B=@p1 where Id=@p2.
			return "update " + TableName + " set " + sets + " where " + IdColumnName + "=@p" + (values.Count - 1);
		}

		/// <summary>SQL中的@pN替换为其值的转义文本</summary>
		private static string Literal(Func<List<object>, string> build, List<object> values)
		{
			string sql = build(values);
			// Replacing from the highest index down keeps @p1 from matching inside @p10: with
			// eleven values, @p10 is already replaced when @p1 is handled.
			for (int i = values.Count - 1; i >= 0; i--)
			{
				object v = values[i];
				// DBNull becomes null, strings are quoted with inner quotes doubled, dates use a
				// fixed format, and other values use invariant culture.
				string text = v == DBNull.Value ? "null"
					: v is string ? "'" + ((string)v).Replace("'", "''") + "'"
					: v is DateTime ? "'" + ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff") + "'"
					: Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
				sql = sql.Replace("@p" + i, text);
			}
			return sql;
		}

		private bool HasIdentity()
		{
			foreach (FieldMapDbCol col in FieldMapDbCol.StringToObjects(DatabaseColVsFieldName))
				if (col.IsIdentity) return true;
			return false;
		}

		private object FieldValue(string fieldName)
		{
			FieldInfo field = GetType().GetField(fieldName);
			// Only public fields are found; properties or missing names give null and are skipped
			// like empty values.
			return field == null ? null : field.GetValue(this);
		}

		private object IdValue()
		{
			foreach (FieldMapDbCol col in FieldMapDbCol.StringToObjects(DatabaseColVsFieldName))
				if (col.DbColName.Equals(IdColumnName, StringComparison.OrdinalIgnoreCase)) return FieldValue(col.FieldName);
			return FieldValue(IdColumnName);
		}

		/// <summary>
		/// 字段值按表中该列的类型转换（如SQL Server：数字列的空串为0，日期列的空串为空）
		/// </summary>
		private object ToDbValue(string column, object value)
		{
			if (value == null) return DBNull.Value;
			Type type = DbAutoUtil.ColumnType(TableName, column);
			// Dates are turned into text in a fixed format, so every value is converted from its
			// text form.
			string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff") : value.ToString();
			// An unknown column type, or a failed schema read, sends the value as text.
			if (type == typeof(string) || type == null) return text;
			if (type == typeof(DateTime)) return text.Trim() == "" ? (object)DBNull.Value : DateTime.Parse(text);
			if (type == typeof(bool)) return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
			// For numeric columns blank text becomes 0 and true or false become 1 or 0; e.g. "3"
			// for an int column parses as decimal 3 and ChangeType yields int 3.
			if (text.Trim() == "") text = "0";
			else if (text.Equals("true", StringComparison.OrdinalIgnoreCase)) text = "1";
			else if (text.Equals("false", StringComparison.OrdinalIgnoreCase)) text = "0";
			return Convert.ChangeType(decimal.Parse(text, System.Globalization.CultureInfo.InvariantCulture), type);
		}
	}
}
