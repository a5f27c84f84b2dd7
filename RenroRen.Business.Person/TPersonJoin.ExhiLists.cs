/*
 * Builds and runs SQL over PersonJoin, which holds one participation row per person and
 * exhibition, for exports, per-exhibition lists, keyword and company searches, duplicate treatment
 * and automatic pre-registration. The search methods follow one pattern: they delete the caller's
 * earlier 'v' rows from SearchTable, insert matching PsnIDs keyed by user type and user ID, then
 * call AddPersonComToSearchTable and GetSearchDataSet on TPersonJoin or TPerson. The delete must
 * run before the insert, or old hits would mix with new ones. ID lists are checked by SqlIdList
 * and field names by SqlField before being spliced into SQL text. AutoPreRegistByPerson copies a
 * Person row into this instance, inserts it, and only then updates the person's exhibition list
 * and the potential-visitor record.
 */
namespace RenroRen.Business.Person
{
	using System;
	using System.Text;
	using RenroRen.Business.SYS;
	using CommonBasic;
	using CommonBasic.Common;
	using CommonBasic.Data;
	using System.Data;
	public partial class TPersonJoin : Entity
	{
		/// <summary>
		/// Returns export rows whose PsjSysState is '正常', with Chinese column aliases. One filter
		/// applies, in priority order: a non-empty PersonList selects by PsjID, otherwise a
		/// non-empty strExhiID selects by exhibition, otherwise strGroup is read as a comma list of
		/// batch names.
		/// </summary>
		public static DataSet GetExportData(string PersonList,String strExhiID,String strGroup) 
		{
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append(" select PsnID as 人员ID,PsjName as 中文姓名,PsjFirstEName as 英文名,");
			sbSql.Append("PsjLastEName as 英文姓,PsjGender as 称谓,PsjComName as 公司名称,PsjComEName as 公司英文,");
			sbSql.Append("PsjCountryCode 国家号码,");
			sbSql.Append("PsjCityCode as 城市区号,PsjContinent as 洲,PsjCountry as 国家,PsjArea as 区域,PsjProvince as 省份,");
			sbSql.Append("PsjCity as 城市,PsjWebUrl as 网址,PsjEmail as Email1,PsjEmail1 as Email2,");
			sbSql.Append("PsjAddress as 地址,PsjEAddress as 地址英文,PsjMobile as 手机,PsjMobile1 as 手机2");
			sbSql.Append(",PsjTel1 as 电话1,PsjTel2 as 电话2,PsjFax1 as 传真1,PsjFax2 as 传真2");
			sbSql.Append(",PsjQQ as QQ号码,PsjMsn as MSN帐号");
			sbSql.Append(",PsjOtherLinkInfo as 其他联系信息,PsjZipCode as 邮编,PsjRank as 职务,");
			sbSql.Append("PsjERank as 职务英文,PsjDept as 部门,PsjEDept as 部门英文,PsjUnifyRank as 岗位职责,");
			sbSql.Append("PsjType as 人员类别,PsjExtField1 as 标签1,PsjExtField2 as 标签2");
			sbSql.Append(",PsjUnifyDept as 工作性质,PsjIDCard as 身份证号,PsjRemark as 备注");
			sbSql.Append(",PsjGroup as 导入批次,PsjQuality as 数据质量,PsjSource as 数据来源,");
			sbSql.Append("ExhName as 所属展会,PsjVisitorCard as 现场卡号,PsjAnswer as 调查问题");
			sbSql.Append(",ComEmail as 公司Email");
			sbSql.Append(",ComTrade as 所属行业,ComProperty as 公司形态");
			sbSql.Append(",ComLevel as 公司级别,ComType as 公司性质,ComScope as 业务性质");
			sbSql.Append(",ComField1 as 公司标签1,ComField2 as 公司标签2,ComRemark as 公司备注");
			sbSql.Append(",PsjTel as 原始电话,PsjFax as 原始传真");
			// Left joins keep a person row even with no matching exhibition or company; those
			// columns then come back null.
			sbSql.Append(" from PersonJoin j left join Exhibition e on e.ExhID=j.PsjPreExhID ");
			sbSql.Append(" left join Company c on c.ComID=j.ComID");
			sbSql.Append(" where PsjSysState='正常' ");
			if (PersonList != "")
			{
				sbSql.Append(" and PsjID in (" + SqlIdList(PersonList) + ")");
			}
			else
				if(strExhiID != "")
				{
					sbSql.Append("  and PsjPreExhID=" + SqlIdList(strExhiID));
				}
				else
				{
					// The marker '零散数据' is removed rather than matched, so "A,零散数据" becomes "A,"
					// and, if EscapeSqlValue leaves it unchanged, ends up as PsjGroup in ('A',''),
					// which matches an empty batch name.
					strGroup = strGroup.Replace("零散数据","");
					// Commas become quote-comma-quote after escaping, so each name becomes its own
					// literal and the added quotes are not themselves escaped.
					sbSql.Append(" and PsjGroup in ('" + EscapeSqlValue(strGroup).Replace(",","','") + "')");
				}
			return SqlHelper.ExecuteDataset(sbSql.ToString());
		}
		/// <summary>
		/// Lists one exhibition's rows ordered by name; IsRepeat selects rows in state '失效' instead
		/// of '正常'. With an empty ExhiID no where clause is added at all and every PersonJoin row
		/// is returned.
		/// </summary>
		public static DataSet GetPersonListByExhi(String ExhiID,bool IsRepeat) 
		{
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append(" select PsjID,PsnID,PsjName,PsjComName,PsjRank ");
			sbSql.Append(",PsjDept,PsjTel1 as Tel,PsjFax1 as Fax,PsjEmail,PsjAddress,PsjMobile ");
			sbSql.Append(" from PersonJoin ");
			if (ExhiID != "")
			{
				if(IsRepeat)
				{
					sbSql.Append(" where PsjSysState='失效'");
				}
				else
				{
					sbSql.Append(" where PsjSysState='正常'");
				}
				sbSql.Append("  and PsjPreExhID=" + SqlIdList(ExhiID));
			}
			sbSql.Append(" order by PsjName ");
			DataSet ds = SqlHelper.ExecuteDataset(sbSql.ToString());
			return ds;
		}
		/// <summary>
		/// Like the two-argument overload but also filters on PsjGroup through
		/// TPerson.CheckboxParser, and always filters by exhibition. Here IsRepeat drops the state
		/// filter entirely instead of switching to '失效'.
		/// </summary>
		public static DataSet GetPersonListByExhi(String ExhiID,String strGroup,bool IsRepeat) 
		{
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append(" select PsjID,PsnID,PsjName,PsjComName,PsjRank ");
			sbSql.Append(",PsjDept,PsjTel1 as Tel,PsjFax1 as Fax,PsjEmail,PsjAddress,PsjMobile ");
			sbSql.Append(" from PersonJoin ");
			// The marker '零散数据' is turned into "0" before it reaches CheckboxParser, whereas
			// GetExportData deletes it.
			strGroup = strGroup.Replace("零散数据","0");
			if(IsRepeat)
			{
				// The 1=1 gives the appended CheckboxParser fragment and the later exhibition
				// clause a condition to follow.
				sbSql.Append(" where 1=1 " + TPerson.CheckboxParser(strGroup,"PsjGroup"));
			}
			else
			{
				sbSql.Append(" where PsjSysState='正常' " + TPerson.CheckboxParser(strGroup,"PsjGroup"));
			}
			sbSql.Append(" and PsjPreExhID=" + SqlIdList(ExhiID));
			sbSql.Append(" order by PsjName ");
			DataSet ds = SqlHelper.ExecuteDataset(sbSql.ToString());
			return ds;
		}
		/// <summary>
		/// Fills the caller's SearchTable rows with distinct PsnIDs whose FieldName matches any of
		/// the keys, limited to CurrentExhiID, then returns the search result. Exact "1" compares
		/// with '=', any other value uses like '%key%'. Keys are OR-ed: keys {"a","b"} exact on
		/// PsjRank give "PsjRank='a'  or PsjRank='b'".
		/// </summary>
		public static DataSet GetPersonListByUnitKey(string FieldName,string Exact,string[] keys,String CurrentExhiID,String oExhi,String Box,String strOrder,String UserID,String UserType,String Currview) 
		{
			// Both values are later spliced unquoted into SQL, so they are validated first; a
			// non-numeric item throws ArgumentException before any SQL runs.
			UserID = SqlIdList(UserID);
			CurrentExhiID = SqlIdList(CurrentExhiID);
			string WhereString = "";
			for (int i=0;i<keys.Length;i++)
			{
				if(WhereString != "") {WhereString += " or ";}
				string key = EscapeSqlValue(keys[i]);
				if(Exact=="1")
				{
					// PsjComTradeKey1 also searches PsjComTradeKey2, so a key matches either trade
					// slot; the whole WhereString is later wrapped in parentheses, which keeps
					// these inner ORs grouped.
					if(FieldName == "PsjComTradeKey1")
					{
						WhereString = WhereString + " PsjComTradeKey1 ='" + key + "' or PsjComTradeKey2='" + key + "' ";
					}
					else
					{
						// SqlField throws for any name with characters other than letters, digits
						// or underscore, because the name goes into the SQL unquoted.
						WhereString = WhereString + SqlField(FieldName) +"='" + key + "' ";
					}
				}
				else
				{
					if(FieldName == "PsjComTradeKey1")
					{
						WhereString = WhereString + " PsjComTradeKey1 like '%" + key + "%' or PsjComTradeKey2 like '%" + key + "%' ";
					} 
					else WhereString = WhereString + SqlField(FieldName) + " like '%" + key + "%' ";
				}
			}
			// Each row is stored under source 'v', the escaped user type and the user ID, the same
			// key the delete below and the Box subquery use.
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
			sbSql.Append(" select distinct 'v','" + EscapeSqlValue(UserType) + "'," + UserID + ",PsnID");
			// Only '删除' rows are excluded, so rows in other states such as '失效' are also found.
			sbSql.Append(" from PersonJoin j where PsjSysState!='删除' ");
			sbSql.Append(" and (" + WhereString + ") ");
			// Currview "0" limits to join type '现场观众' and "2" to '预登记'; any other value adds no
			// join-type filter.
			if(Currview=="0")
			{
				sbSql.Append(" and PsjJoinType='现场观众'");
			}
			else if(Currview=="2")
			{
				sbSql.Append(" and PsjJoinType='预登记'");
			}
			// Box "1" further limits to PsnIDs in the user's data box, using the SQL text from
			// TUserDataBox.GetUserDataBoxRecordSql.
			if(Box=="1")
			{
				sbSql.Append(" and PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID,UserType,"v") + ")");
			}
			// With "and" over two or more exhibitions, a person is kept only if they have a row in
			// every listed exhibition: the count of distinct exhibitions must equal the list length,
			// e.g. list "3,7" requires both exhibitions.
			if(oExhi=="and" && CurrentExhiID.Split(new Char[]{','}).Length>1)
			{
				sbSql.Append(" and exists ( ");
				sbSql.Append(" select distinct PsnID from PersonJoin s ");
				sbSql.Append(" where s.PsnID=j.PsnID and PsjSysState!='删除' ");
				sbSql.Append(" and PsjPreExhID in (" + CurrentExhiID + ")");
				sbSql.Append(" group by PsnID ");
				sbSql.Append(" having count(distinct PsjPreExhID)=" + CurrentExhiID.Split(new Char[]{','}).Length + ")");
			}
			else
			{
				// A single exhibition, or any oExhi other than "and", falls back to a plain IN
				// list, so one matching exhibition is enough.
				sbSql.Append(" and PsjPreExhID in (" + CurrentExhiID + ")");
			}
			
			// Only this user's earlier 'v' rows are cleared, so repeated searches replace the
			// result rather than add to it.
			SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + EscapeSqlValue(UserType) + "'");
			SqlHelper.ExecuteSQL(sbSql.ToString());
			// A non-empty Currview returns TPersonJoin's result scoped by exhibition and view; an
			// empty one returns TPerson's result ordered by strOrder.
			if (Currview!="")
			{
				TPersonJoin.AddPersonComToSearchTable(UserType,UserID);
				return TPersonJoin.GetSearchDataSet(UserID, UserType, CurrentExhiID,Currview);
			}
			else
			{
				TPerson.AddPersonComToSearchTable(UserType,UserID);
				return TPerson.GetSearchDataSet(strOrder,UserID,UserType);
			}
		}
		/// <summary>
		/// FieldName must hold at least two comma-separated field names, and only the first two are
		/// used; each key is matched exactly against either field, so "PsjRank,PsjDept" with key
		/// "x" gives "PsjRank='x'  or PsjDept='x'". The rows found feed SearchTable in the same way
		/// as GetPersonListByUnitKey.
		/// </summary>
		public static DataSet GetVisitorListByRankDept(string FieldName,string[] keys,String ExhiIDList,String oExhi,String Box,String strOrder,String UserID,String UserType,String Currview) 
		{
			UserID = SqlIdList(UserID);
			ExhiIDList = SqlIdList(ExhiIDList);
			string WhereString = "";
			string[] fieldlist = FieldName.Split(new Char[]{','});
			if(Box=="1")
			{
				// WhereString starts with " and", so both branches can append it after an existing
				// condition.
				WhereString = WhereString + " and PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID,UserType,"v") + ")";
			}
			string sqlstr = "";
			for (int i=0;i<keys.Length;i++)
			{
				if(sqlstr != "") {sqlstr += " or ";}
				sqlstr = sqlstr +  SqlField(fieldlist[0]) +"='" + EscapeSqlValue(keys[i]) + "' ";
				sqlstr += " or ";
				sqlstr = sqlstr +  SqlField(fieldlist[1]) +"='" + EscapeSqlValue(keys[i]) + "' ";
			}
			WhereString = WhereString + " and (" + sqlstr + ")";
			
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
			// For "and" over several exhibitions, distinct (PsnID, PsjPreExhID) pairs are counted
			// per person: with list "3,7", a person with rows in both has two pairs, 2 >= 2, and
			// is kept. The join-type filter applies inside this subquery, while the key and Box
			// conditions go on the outer select.
			if(oExhi=="and" && ExhiIDList.Split(new Char[]{','}).Length>1)
			{
				sbSql.Append(" select 'v','" + EscapeSqlValue(UserType) + "'," + UserID + ",PsnID ");
				sbSql.Append(" from PersonJoin where PsnID in (select PsnID from (");
				sbSql.Append(" select PsnID from (select distinct PsnID,PsjPreExhID from PersonJoin where PsjSysState!='删除' ");
				sbSql.Append(" and PsjPreExhID in (" + ExhiIDList + ")");
				if(Currview=="0")
				{
					sbSql.Append(" and PsjJoinType='现场观众'");
				}
				else if(Currview=="2")
				{
					sbSql.Append(" and PsjJoinType='预登记'");
				}
				sbSql.Append(" )as a  group by PsnID,PsjPreExhID) as aa group by PsnID having count(*)>=" + ExhiIDList.Split(new Char[]{','}).Length);
				sbSql.Append(" ) " + WhereString);
			}
			else
			{
				// An empty ExhiIDList splits into one item, so it always lands in this branch,
				// where it adds no exhibition filter and all exhibitions are searched.
				if (ExhiIDList != "")
				{
					WhereString = WhereString + " and PsjPreExhID in (" + ExhiIDList + ")";
				}
				sbSql.Append(" select distinct 'v','" + EscapeSqlValue(UserType) + "'," + UserID + ",PsnID ");
				sbSql.Append(" from PersonJoin where PsjSysState!='删除' " + WhereString);
				if(Currview=="0")
				{
					sbSql.Append(" and PsjJoinType='现场观众'");
				}
				else if(Currview=="2")
				{
					sbSql.Append(" and PsjJoinType='预登记'");
				}
			}
			
			SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + EscapeSqlValue(UserType) + "'");
			SqlHelper.ExecuteSQL(sbSql.ToString());
			// Unlike the other searches, this always returns TPersonJoin's result, whatever
			// Currview holds.
			TPersonJoin.AddPersonComToSearchTable(UserType,UserID);
			return TPersonJoin.GetSearchDataSet(UserID, UserType, ExhiIDList,Currview);
		}
		/// <summary>
		/// Concatenates every non-empty PsjGroup of one person in a T-SQL variable: groups A and B
		/// give ";A;B", and the leading ';' is stripped to "A;B". Repeated names across rows are
		/// kept, and the varchar(2000) variable caps the length.
		/// </summary>
		public static string GetPersonGroups(string strPsnID)
		{
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append(" declare @PsjGroups varchar(2000) ");
			sbSql.Append(" select @PsjGroups='' ");
			sbSql.Append(" select @PsjGroups=@PsjGroups+';'+PsjGroup ");
			sbSql.Append(" from PersonJoin where PsnID=" + SqlIdList(strPsnID));
			sbSql.Append(" and isnull(PsjGroup,'')<>'' ");
			sbSql.Append(" select @PsjGroups ");
			string ds = SqlHelper.ExecuteScalar(sbSql.ToString());
			// Only a non-empty result has a leading ';' to strip; an empty string is returned as
			// is.
			if(ds!="")
				{
				ds = ds.Substring(1);
				}
			return ds;
		}
		/// <summary>
		/// Reads the 'v' duplicate settings from RepeatSet and passes them, with this instance's
		/// fields, to sp_PersonJoin_TreatOne. Returns false only when RepeatSet has no such rows;
		/// otherwise it returns true whatever the procedure did. Unknown field names are ignored,
		/// and for a repeated name the last row wins.
		/// </summary>
		public bool TreatRepeat()
		{
			DataSet ds = SqlHelper.ExecuteDataset("select RpsFieldName,RpsPercent from RepeatSet where RpsType='v'");
			if(ds.Tables[0].Rows.Count==0) return false;
			string ScoreRate = "100";
			// Settings absent from RepeatSet stay "0" and the rate stays "100"; all are appended
			// unquoted, so each must be a numeric literal.
			string strPsnComName="0",strPsnTel="0",strPsnEmail="0",strPsnFax="0",strPsnMobile="0";
			string strPsnAddress="0",strPsnZipCode="0",strvEmail="0",strvMobile="0";
			string strinttype="0",strintUseVerify="0",strintFillLinkInfo = "0";
			foreach(DataRow dr in ds.Tables[0].Rows)
			{
				switch (dr["RpsFieldName"].ToString())
				{
					case "Rate": ScoreRate=dr["RpsPercent"].ToString(); break;
					case "PsnComName": strPsnComName=dr["RpsPercent"].ToString(); break;
					case "PsnTel": strPsnTel=dr["RpsPercent"].ToString(); break;
					case "PsnEmail": strPsnEmail=dr["RpsPercent"].ToString(); break;
					case "PsnFax": strPsnFax=dr["RpsPercent"].ToString(); break;
					case "PsnMobile": strPsnMobile=dr["RpsPercent"].ToString(); break;
					case "PsnAddress": strPsnAddress=dr["RpsPercent"].ToString(); break;
					case "PsnZipCode": strPsnZipCode=dr["RpsPercent"].ToString(); break;
					case "vEmail": strvEmail=dr["RpsPercent"].ToString(); break;
					case "vMobile": strvMobile=dr["RpsPercent"].ToString(); break;
					case "inttype": strinttype=dr["RpsPercent"].ToString(); break;
					case "intUseVerify": strintUseVerify=dr["RpsPercent"].ToString(); break;
					case "intFillLinkInfo": strintFillLinkInfo = dr["RpsPercent"].ToString(); break;
				}
			}
			// Without a PsjID, "0" is passed in this argument.
			string strPsnID="0";
			if(PsjID!=null) strPsnID = PsjID;

			StringBuilder sbSql = new StringBuilder();
			// Arguments are positional and must follow the procedure's parameter order: 20 quoted
			// text values, then the exhibition ID, this row's ID, the rate and the 12 field
			// settings.
			sbSql.Append(" Execute dbo.sp_PersonJoin_TreatOne '"+EscapeSqlValue(PsjName));
			sbSql.Append("','"+EscapeSqlValue(PsjFirstEName));
			sbSql.Append("','" + EscapeSqlValue(PsjLastEName));
			sbSql.Append("','" + EscapeSqlValue(PsjComName));
			sbSql.Append("','" + EscapeSqlValue(PsjComEName) + "'");
			// GetValue turns a null into an empty string for these optional fields before
			// escaping.
			sbSql.Append(",'" + EscapeSqlValue(GetValue(PsjComCityKey)) + "'");
			sbSql.Append(",'" + EscapeSqlValue(GetValue(PsjComNameKey)));
			sbSql.Append("','" + EscapeSqlValue(GetValue(PsjComTradeKey1)));
			sbSql.Append("','" + EscapeSqlValue(GetValue(PsjComTradeKey2)) + "'");
			sbSql.Append(",'"+EscapeSqlValue(PsjAddress));
			sbSql.Append("','"+EscapeSqlValue(PsjEAddress));
			sbSql.Append("','"+EscapeSqlValue(PsjZipCode));
			sbSql.Append("','"+EscapeSqlValue(PsjTel1));
			sbSql.Append("','"+EscapeSqlValue(PsjTel2) + "'");
			sbSql.Append(",'"+EscapeSqlValue(GetValue(PsjEmail1)));
			sbSql.Append("','"+EscapeSqlValue(PsjFax1));
			sbSql.Append("','"+EscapeSqlValue(GetValue(PsjFax2)));
			sbSql.Append("','"+EscapeSqlValue(GetValue(PsjMobile1)));
			sbSql.Append("','" + EscapeSqlValue(PsjEmail) + "'");
			sbSql.Append(",'"+EscapeSqlValue(PsjMobile));
			sbSql.Append("'," + SqlIdList(PsjPreExhID));
			sbSql.Append("," + SqlIdList(strPsnID));
			sbSql.Append("," + ScoreRate);
			sbSql.Append("," + strPsnComName);
			sbSql.Append("," + strPsnTel);
			sbSql.Append("," + strPsnEmail);
			sbSql.Append("," + strPsnFax);
			sbSql.Append("," + strPsnMobile);
			sbSql.Append("," + strPsnAddress);
			sbSql.Append("," + strPsnZipCode);
			sbSql.Append("," + strvEmail);
			sbSql.Append("," + strvMobile);
			sbSql.Append("," + strinttype);
			sbSql.Append("," + strintUseVerify);
			sbSql.Append("," + strintFillLinkInfo);
			int ttt = SqlHelper.ExecuteSQL(sbSql.ToString());
			return true;
		}
		/// <summary>
		/// Returns "" for null and the input unchanged otherwise.
		/// </summary>
		private string GetValue(string strSource)
		{
			if(strSource == null)
			{
				return "";
			}
			return strSource;
		}
		/// <summary>
		/// Checks that each comma-separated item, once trimmed, parses as a signed long under the
		/// invariant culture, and throws ArgumentException naming the whole input otherwise; "3,,7"
		/// fails on the empty item. The original string is returned untrimmed, so "3, 7" stays "3,
		/// 7". A null or blank input is returned unchanged without checks.
		/// </summary>
		private static string SqlIdList(string strSource)
		{
			if(strSource == null || strSource.Trim() == "")
			{
				return strSource;
			}
			foreach(string strItem in strSource.Split(','))
			{
				long lngValue;
				if(!long.TryParse(strItem.Trim(), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out lngValue))
				{
					throw new ArgumentException("Invalid ID value: " + strSource);
				}
			}
			return strSource;
		}
		/// <summary>
		/// Returns the trimmed name; "a.b" or "x y" throws ArgumentException, and null returns
		/// null. char.IsLetterOrDigit accepts Unicode letters and digits too.
		/// </summary>
		private static string SqlField(string strSource)
		{
			if(strSource == null)
			{
				return null;
			}
			string strName = strSource.Trim();
			foreach(char c in strName)
			{
				if(!char.IsLetterOrDigit(c) && c != '_')
				{
					throw new ArgumentException("Invalid field name: " + strSource);
				}
			}
			return strName;
		}
		/// <summary>
		/// Finds distinct PsnIDs with a row for any company in ComIDList within the given
		/// exhibitions, refreshes SearchTable and routes the result like GetPersonListByUnitKey.
		/// Exhibitions are always combined as an IN list here.
		/// </summary>
		public static DataSet GetPersonListByUnitList(String ComIDList,String CurrentExhiID,String oExhi,String Box,String strOrder,String UserID,String UserType,String Currview) 
		{
			UserID = SqlIdList(UserID);
			CurrentExhiID = SqlIdList(CurrentExhiID);
			ComIDList = SqlIdList(ComIDList);
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
			sbSql.Append(" select distinct 'v','" + EscapeSqlValue(UserType) + "'," + UserID + ",PsnID");
			sbSql.Append(" from PersonJoin v where PsjSysState!='删除' ");
			sbSql.Append(" and  ComID in (" + ComIDList + ") ");
			if(Box=="1")
			{
				sbSql.Append(" and PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID,UserType,"v") + ")");
			}
      sbSql.Append("and PsjPreExhID in("+CurrentExhiID+")");
			if(Currview=="0")
			{
				sbSql.Append(" and PsjJoinType='现场观众'");
			}
			else if(Currview=="2")
			{
				sbSql.Append(" and PsjJoinType='预登记'");
			}
			SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + EscapeSqlValue(UserType) + "'");
			SqlHelper.ExecuteSQL(sbSql.ToString());
			if (Currview!="")
			{
				TPersonJoin.AddPersonComToSearchTable(UserType,UserID);
				return TPersonJoin.GetSearchDataSet(UserID, UserType, CurrentExhiID,Currview);
			}
			else
			{
				TPerson.AddPersonComToSearchTable(UserType,UserID);
				return TPerson.GetSearchDataSet(strOrder,UserID,UserType);
			}
		}

		/// <summary>
		/// Loads the Person row through strCon, copies its fields into this instance, assigns a
		/// visitor card, inserts the row, then adds the exhibition to PsnExhIDs and marks the
		/// potential-visitor record '预登记'. Returns false if the person is missing, the insert
		/// affects no rows, or either later write fails.
		/// </summary>
		public bool AutoPreRegistByPerson(string strExhID,string strPsnID,string strSource,string strVoucherType,string strVoucherID,string strJoinType,string strExtField,string strCon)
		{
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append("select * ");
			sbSql.Append(" from Person");
			sbSql.Append(" where  PsnID =" + SqlIdList(strPsnID));
			DataSet dst = DbUtil.GetSqlDataSet(sbSql.ToString(),"psn",strCon);
			// Returns before changing any field when no person row is found.
			if(dst == null || dst.Tables[0].Rows.Count < 1) return false;

			TPerson eoPsn = new TPerson();
			eoPsn.FillObjByDataRow(dst.Tables[0].Rows[0]);
			//往PersonJoin表里复制
			PsnID = eoPsn.PsnID;
			PsjAddress = eoPsn.PsnAddress;
			PsjArea = eoPsn.PsnArea;
			PsjCity = eoPsn.PsnCity;
			PsjContinent = eoPsn.PsnContinent;
			PsjCountryCode = eoPsn.PsnCountryCode;
			PsjCityCode = eoPsn.PsnCityCode;
			PsjComEName = eoPsn.PsnComEName;
			PsjComName = eoPsn.PsnComName;
			PsjCountry = eoPsn.PsnCountry;
			PsjDept = eoPsn.PsnDept;
			PsjEAddress = eoPsn.PsnEAddress;
			PsjEDept = eoPsn.PsnEDept;
			PsjEmail = eoPsn.PsnEmail;
			PsjEmail1 = eoPsn.PsnEmail1;
			PsjERank = eoPsn.PsnERank;
			PsjUnifyDept = eoPsn.PsnUnifyDept;
			PsjUnifyRank = eoPsn.PsnUnifyRank;
			if(strExtField != "")
			{
				// Only with a non-empty strExtField: PsnExtField1 "A" and "B" give "A;B;".
				// Otherwise PsjExtField1 keeps whatever this instance held.
				PsjExtField1 = eoPsn.PsnExtField1 + ";" + strExtField + ";";
			}
			PsjComTradeKey1 = eoPsn.PsnComTradeKey1;
			PsjComTradeKey2 = eoPsn.PsnComTradeKey2;
			PsjComNameKey = eoPsn.PsnComNameKey;
			PsjComCityKey = eoPsn.PsnComCityKey;
			PsjComModelKey = eoPsn.PsnComModelKey;
			PsjSource = strSource;
			PsjVoucherType = strVoucherType;
			PsjVoucherID = strVoucherID;
			PsjIfTreatCom = "1";
			PsjIfTreatRepeat = "1";
			PsjIfTreatKey = "1";
			PsjFax1 = eoPsn.PsnFax1;
			PsjFax2 = eoPsn.PsnFax2;
			PsjFirstEName = eoPsn.PsnFirstEName;
			PsjGender = eoPsn.PsnGender;
			PsjIDCard = eoPsn.PsnIDCard;
			PsjLastEName = eoPsn.PsnLastEName;
			PsjLevel = eoPsn.PsnLevel;
			PsjMobile = eoPsn.PsnMobile;
			PsjMobile1 = eoPsn.PsnMobile1;
			PsjName = eoPsn.PsnName;
			PsjProvince = eoPsn.PsnProvince;
			PsjQuality = eoPsn.PsnQuality;
			PsjRank = eoPsn.PsnRank;
			PsjRemark = eoPsn.PsnRemark;
			// The row takes the person's own state, not a fixed one.
			PsjSysState = eoPsn.PsnSysState;
			PsjTel1 = eoPsn.PsnTel1;
			PsjTel2 = eoPsn.PsnTel2;
			PsjTrade = eoPsn.PsnTrade;
			PsjType = eoPsn.PsnType;
			PsjWebUrl = eoPsn.PsnWebUrl;
			PsjZipCode = eoPsn.PsnZipCode;
			ComID = eoPsn.ComID;
			//更改潜在观众表
			TPotentialVisitor eoPot = new TPotentialVisitor();
			// The record is keyed by strPsnID and strExhID; after GetOne, a null PtvID means no
			// record was found.
			eoPot.PsnID = strPsnID;
			eoPot.ExhID = strExhID;
			eoPot.GetOne();
			// An existing card is reused; otherwise the next card is drawn and stored on eoPot so
			// the later Insert or Update saves it.
			if(eoPot.PtvVisitorCard != null && eoPot.PtvVisitorCard != "")
			{
				PsjVisitorCard = eoPot.PtvVisitorCard;
			}
			else
			{
				PsjVisitorCard = GetNextVisitorCard(strExhID);
				eoPot.PtvVisitorCard = PsjVisitorCard;
			}

			PsjPreExhID = strExhID;
			PsjJoinType = strJoinType;
			//往PersonJoin表里插一条记录
			int intRet = 0;
			// An empty strCon uses the entity's own Insert; otherwise the generated insert SQL
			// runs on that connection.
			if(strCon == "")
			{
				intRet = this.Insert();
			}
			else
			{
				intRet = CommonBasic.Data.DbUtil.ExecuteSQL(this.GetInsertSql(),strCon);
			}
			if(intRet > 0)
			{
				//判断这个打算预登记的人的展会代码串中是不是已经有这个展会的代码了，如果没有要加上的再更新这个人员表
				string strPsnExhID = "," +  eoPsn.PsnExhIDs + ",";
				if(strPsnExhID.IndexOf("," + strExhID + ",") == -1)
				{
					// A new TPerson carrying only the ID, ModifierID "0" and the new list is used
					// for the update.
					eoPsn = new TPerson();
					eoPsn.PsnID = strPsnID;
					eoPsn.ModifierID = "0";
					
					// Trimming restores the original list; when it was empty, the exhibition ID
					// alone is stored.
					strPsnExhID = strPsnExhID.Trim(new char[]{','});

					if(strPsnExhID == "")
					{
						eoPsn.PsnExhIDs = strExhID;
					}
					else
					{
						eoPsn.PsnExhIDs = strPsnExhID + "," + strExhID;
					}
					
					if(strCon == "")
					{
						intRet = eoPsn.Update();
					}
					else
					{
						intRet = CommonBasic.Data.DbUtil.ExecuteSQL(eoPsn.GetUpdateSql(),strCon);
					}
					if(intRet < 1) 
					{
						//都没有修改成功 返回失败
						return false;
					}
				}
				
				//更新预登记记录表状态
				eoPot.PtvSysState = "预登记";
				// No record was found, so one is created with owner and creator "0".
				if(eoPot.PtvID == null)
				{
					eoPot.PtvOwnerID = "0";
					eoPot.PtvCreatorID = "0";
					intRet = eoPot.Insert();
				}
				else
				{
					intRet = eoPot.Update();
				}
				// Only a negative result counts as failure here, while the person update above
				// fails below 1.
				if(intRet < 0) 
				{
					return false;
				}
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Asks Spm_GetNextVisCard for the next card of the exhibition, with three empty strings as
		/// the other inputs, and reads the output parameter back through a select.
		/// </summary>
		private string GetNextVisitorCard(string strExhID)
		{
			string strSql = "declare @PsjVisitorCard nvarchar(50) " 
						+ " exec Spm_GetNextVisCard '" +  EscapeSqlValue(strExhID) + "','','','',@PsjVisitorCard output select @PsjVisitorCard";
			string strRetVal = CommonBasic.Data.SqlHelper.ExecuteScalar(strSql);
			if(strRetVal == "")
			{
				return "";
			}
			else
			{
				return strRetVal;
			}

		}
		/// <summary>
		/// Counts distinct persons with a row for the exhibition that is not '删除', returned as the
		/// scalar string.
		/// </summary>
		public static string GetExhPersonCount(string strExhID)
		{
			return CommonBasic.Data.SqlHelper.ExecuteScalar("select count(distinct PsnID) from PersonJoin where PsjPreExhID=" + SqlIdList(strExhID) + " and psjsysstate!='删除'");
		}
	}
}
