/*
 * Builds a visitor search from a filled-in TPersonJoin filter, stores the matching person IDs for
 * one user in SearchTable, and then reads the matching rows back. GetVisitorListByInfo turns each
 * non-empty filter property into an " and ..." predicate and wraps them in an insert...select that
 * writes SearchTable rows with source 'v'. Before that insert it deletes the user's earlier 'v'
 * rows. It then calls AddPersonComToSearchTable to derive company rows with source 'c', and
 * GetSearchDataSet to return the result. SearchTable rows keyed by SrtSource, SrtUserID and
 * SrtUserType are the state these methods share, so the delete, insert, company step and read must
 * run in that order. PareSql, ParserSql, ExhiParser and QuoteSqlList build the individual
 * predicates.
 */
using System;
using System.Text;
using System.Data;
using CommonBasic.Data;
using CommonBasic.Common;
using RenroRen.Business.SYS;
using System.Reflection;

namespace RenroRen.Business.Person
{
	/// <summary>
	/// TPersonJoin 的摘要说明。
	/// </summary>
	public partial class TPersonJoin:Entity
	{

		/// <summary>
		/// 查询参观商
		/// </summary>
		/// <param name="QueryType">查询类型:PsjName 姓名,PsjComName 公司名称,PsjVisitorCard 预登记号</param>
		/// <param name="Exact">精确查询</param>
		/// <param name="objPsnJoin"></param>
		/// <param name="CurrentExhiID"></param>
		/// <param name="oExhi"></param>
		/// <param name="ShowCurrentInfo"></param>
		/// <returns></returns>
		public static DataSet GetVisitorListByInfo(string QueryType, string Exact,TPersonJoin objPsnJoin,string CurrentExhiID ,string oExhi,bool ShowCurrentInfo,string UserID,string UserType,string DataType ,string IsMain,string Box)
		{
			// s holds only predicate fragments, each starting with " and ", so the whole text can
			// be appended after a WHERE condition. When s is empty, only the base conditions of
			// the insert apply.
			StringBuilder s = new StringBuilder();
			// With Box "1", only person IDs returned by the user's data-box subquery for source
			// "v" can match.
			if(Box=="1"){//数据箱
				s.Append("  and PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID,UserType,"v")+")");
			}
			// A null or empty PsjVisibility skips this filter. "0" requires the column to be null
			// or empty. Any other value must appear between semicolons in the column: "12" matches
			// ';3;12;' but not ';112;'. The stored value therefore needs leading and trailing
			// semicolons for its first and last entries to match.
			if (objPsnJoin.PsjVisibility!=null) 
			{
				if (objPsnJoin.PsjVisibility != "")
				{
					if (objPsnJoin.PsjVisibility == "0")
						s.Append(" and isnull(PsjVisibility,'') = '' ");
					else
						s.Append(" and isnull(PsjVisibility,'') like '%;"+EscapeSqlValue(objPsnJoin.PsjVisibility)+";%' ");
				}
			}
			// Text fields use the same sentinels. "空白" matches rows whose Chinese and English name
			// parts together are empty once spaces are removed. "非空" matches the opposite. Any
			// other value is compared. A null PsjName passes the != "" test and reaches default,
			// where PsjName.Replace throws NullReferenceException, so callers must set unused
			// filter properties to "".
			if (objPsnJoin.PsjName != "")
			{
				switch(objPsnJoin.PsjName)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjName,'')+ isnull(PsjFirstEName,'') + isnull(PsjLastEName,''),' ','') ='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjName,'')+ isnull(PsjFirstEName,'') + isnull(PsjLastEName,''),' ','')<>'' ");
						break;
					default:
						// Exact "1" compares for equality and any other value does a contains
						// match. For the English side, spaces are stripped from the input and it
						// is upper-cased. For example, "John Smith" becomes "JOHNSMITH" and is
						// compared with the upper-cased first name plus last name.
						if (Exact == "1")
							s.Append(" and (PsjName='"+EscapeSqlValue(objPsnJoin.PsjName)+"' or upper(replace(isnull(PsjFirstEName,''),' ',' ')) + upper(replace(isnull(PsjLastEName,''),' ',''))  ='"+EscapeSqlValue(objPsnJoin.PsjName.Replace(" ","").ToUpper())+"')");
						else
							s.Append(" and (PsjName like '%"+EscapeSqlValue(objPsnJoin.PsjName)+"%' or upper(replace(isnull(PsjFirstEName,''),' ',' ')) + upper(replace(isnull(PsjLastEName,''),' ',''))  like '%"+EscapeSqlValue(objPsnJoin.PsjName.Replace(" ","").ToUpper())+"%')");
						break;
				}
			}
			if (objPsnJoin.PsjComName != "")
			{
				switch(objPsnJoin.PsjComName)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjComName,'')+isnull(PsjComEName,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjComName,'')+isnull(PsjComEName,''),' ','')<>'' ");
						break;
					default:
						// The company filter always passes "0", so it is a contains match whatever
						// Exact is. The value may match either the Chinese or the English company
						// column.
						s.Append(" and ("+PareSql("PsjComName",objPsnJoin.PsjComName ,"0") +" or "+PareSql("PsjComEName",objPsnJoin.PsjComName ,"0")+") ");
						break;
				}
			}
			if (objPsnJoin.PsjVisitorCard != "")
			{
                // A range input such as "ABC100,ABC200" gives loc = 6. It passes the test because
                // 6 >= 3 and its length of 13 is at least 6 + 4.
                int loc = objPsnJoin.PsjVisitorCard.IndexOf(",");
				// No comma, or a part shorter than three characters, falls through to a plain
				// substring match.
				if (loc >= 3 && objPsnJoin.PsjVisitorCard.Length >= loc + 4)
				{
					// Continuing "ABC100,ABC200": sStart = Substring(3, 3) = "100", sEnd =
					// Substring(10) = "200", and sL3 = "ABC". The three characters after the comma
					// are skipped and taken as the prefix again.
					string sStart=objPsnJoin.PsjVisitorCard.Substring(3, loc-3);
					string sEnd =objPsnJoin.PsjVisitorCard.Substring(loc+4);
					string sL3=objPsnJoin.PsjVisitorCard.Substring(0, 3);
					s.Append(" and left(isnull(PsjVisitorCard,''),3) = '" +EscapeSqlValue(sL3) + "' ");
					// The part of the stored card after its first three characters is converted to
					// int, with cards shorter than three characters counted as 0. SQL Server
					// converts the quoted bound to int for the comparison, so "100" to "200" is an
					// inclusive numeric range. A stored suffix that is not numeric makes the
					// conversion raise an error when the query runs.
					s.Append(" and Convert(int,(case when len(isnull(PsjVisitorCard,''))<3 then '0' else Right(PsjVisitorCard,len(isnull(PsjVisitorCard,''))-3) end))>='" + EscapeSqlValue(sStart) + "'");
					s.Append(" and Convert(int,(case when len(isnull(PsjVisitorCard,''))<3 then '0' else Right(PsjVisitorCard,len(isnull(PsjVisitorCard,''))-3) end))<='" + EscapeSqlValue(sEnd) + "'");
				}
				else
					s.Append(" and isnull(PsjVisitorCard,'') like '%"+EscapeSqlValue(objPsnJoin.PsjVisitorCard)+"%' ");
			}
			// Department, rank, phone, fax, mobile and e-mail follow the company pattern but
			// honour Exact. The value matches either of the two paired columns.
			if (objPsnJoin.PsjDept != "")
			{
				switch(objPsnJoin.PsjDept)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjDept,'')+isnull(PsjEDept,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjDept,'')+isnull(PsjEDept,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjDept",objPsnJoin.PsjDept,Exact)+" or "+PareSql("PsjEDept",objPsnJoin.PsjDept,Exact)+") ");
						break;
				}
			}
			if (objPsnJoin.PsjRank != "")
			{
				switch(objPsnJoin.PsjRank)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjRank,'')+isnull(PsjERank,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjRank,'')+isnull(PsjERank,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjRank",objPsnJoin.PsjRank,Exact)+" or "+PareSql("PsjERank",objPsnJoin.PsjRank,Exact)+") ");
						break;
				}
			}
			// Unified rank and department have no "非空" case. Any value other than "空白" is an exact
			// match.
			if (objPsnJoin.PsjUnifyRank != "")
			{
				if (objPsnJoin.PsjUnifyRank == "空白")
					s.Append(" and isnull(PsjUnifyRank,'')='' ");
				else
					s.Append(" and PsjUnifyRank='"+EscapeSqlValue(objPsnJoin.PsjUnifyRank)+"'");
			}
			if (objPsnJoin.PsjUnifyDept != "")
			{
				if (objPsnJoin.PsjUnifyDept == "空白")
					s.Append(" and isnull(PsjUnifyDept,'')='' ");
				else
					s.Append(" and PsjUnifyDept='"+EscapeSqlValue(objPsnJoin.PsjUnifyDept)+"' ");
			}
			if (objPsnJoin.PsjTel != "")
			{
				switch(objPsnJoin.PsjTel)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjTel1,'')+isnull(PsjTel2,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjTel1,'')+isnull(PsjTel2,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjTel1",objPsnJoin.PsjTel,Exact)+" or "+PareSql("PsjTel2",objPsnJoin.PsjTel,Exact)+") ");
						break;
				}
			}
			if (objPsnJoin.PsjFax != "")
			{
				switch(objPsnJoin.PsjFax)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjFax1,'')+isnull(PsjFax2,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjFax1,'')+isnull(PsjFax2,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjFax1",objPsnJoin.PsjFax,Exact)+" or "+PareSql("PsjFax2",objPsnJoin.PsjFax,Exact)+") ");
						break;
				}
			}
			if (objPsnJoin.PsjMobile != "")
			{
				switch(objPsnJoin.PsjMobile)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjMobile,'')+isnull(PsjMobile1,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjMobile,'')+isnull(PsjMobile1,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjMobile",objPsnJoin.PsjMobile,Exact)+" or "+PareSql("PsjMobile1",objPsnJoin.PsjMobile,Exact)+") ");
						break;
				}
			}
			if (objPsnJoin.PsjEmail != "")
			{
				switch(objPsnJoin.PsjEmail)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjEmail,'')+isnull(PsjEmail1,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjEmail,'')+isnull(PsjEmail1,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjEmail",objPsnJoin.PsjEmail,Exact)+" or "+PareSql("PsjEmail1",objPsnJoin.PsjEmail,Exact)+") ");
						break;
				}
			}
			// Each address column is filtered on its own, with the same blank, non-blank and
			// compare cases.
			if (objPsnJoin.PsjAddress != "")
			{
				switch(objPsnJoin.PsjAddress)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjAddress,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjAddress,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjAddress",objPsnJoin.PsjAddress,Exact)+") ");
						break;
				}
			}
			if (objPsnJoin.PsjEAddress != "")
			{
				switch(objPsnJoin.PsjEAddress)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjEAddress,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjEAddress,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjEAddress",objPsnJoin.PsjEAddress,Exact)+") ");
						break;
				}
			}
			if (objPsnJoin.PsjEAddress2 != "")
			{
				switch(objPsnJoin.PsjEAddress2)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjEAddress2,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjEAddress2,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjEAddress2",objPsnJoin.PsjEAddress2,Exact)+") ");
						break;
				}
			}
            if (objPsnJoin.PsjEAddress3 != "")
            {
                switch (objPsnJoin.PsjEAddress3)
                {
                    case "空白":
                        s.Append(" and replace(isnull(PsjEAddress3,''),' ','')='' ");
                        break;
                    case "非空":
                        s.Append(" and replace(isnull(PsjEAddress3,''),' ','')<>'' ");
                        break;
                    default:
                        s.Append(" and (" + PareSql("PsjEAddress3", objPsnJoin.PsjEAddress3, Exact) + ") ");
                        break;
                }
            }
            if (objPsnJoin.PsjEAddress4 != "")
            {
                switch (objPsnJoin.PsjEAddress4)
                {
                    case "空白":
                        s.Append(" and replace(isnull(PsjEAddress4,''),' ','')='' ");
                        break;
                    case "非空":
                        s.Append(" and replace(isnull(PsjEAddress4,''),' ','')<>'' ");
                        break;
                    default:
                        s.Append(" and (" + PareSql("PsjEAddress4", objPsnJoin.PsjEAddress4, Exact) + ") ");
                        break;
                }
            }
			// Join type is always an exact match.
			if (objPsnJoin.PsjJoinType != "")
			{
				s.Append(" and PsjJoinType='"+EscapeSqlValue(objPsnJoin.PsjJoinType)+"'");
			}
			// Area, continent, country, province and city take a comma-separated list that may
			// already be quoted. Quotes are stripped before the "空白" check, so "'空白'" also selects
			// blank rows. Any other value becomes an IN list.
			if (objPsnJoin.PsjArea != "")
			{
				if (objPsnJoin.PsjArea.Replace("'","") == "空白")
					s.Append(" and isnull(PsjArea,'')='' ");
				else
					s.Append(" and PsjArea in ("+QuoteSqlList(objPsnJoin.PsjArea)+") ");
			}
			if (objPsnJoin.PsjContinent != "")
			{
				if (objPsnJoin.PsjContinent.Replace("'","") == "空白")
					s.Append(" and isnull(PsjContinent,'')='' ");
				else
					s.Append(" and PsjContinent in ("+QuoteSqlList(objPsnJoin.PsjContinent)+") ");
			}
			if (objPsnJoin.PsjCountry != "")
			{
				if (objPsnJoin.PsjCountry.Replace("'","") == "空白")
					s.Append(" and isnull(PsjCountry,'')='' ");
				else
					s.Append(" and PsjCountry in ("+QuoteSqlList(objPsnJoin.PsjCountry)+") ");
			}
			if (objPsnJoin.PsjProvince != "")
			{
				if (objPsnJoin.PsjProvince.Replace("'","") == "空白")
					s.Append(" and isnull(PsjProvince,'')='' ");
				else
					s.Append(" and PsjProvince in ("+QuoteSqlList(objPsnJoin.PsjProvince)+") ");
			}
			if (objPsnJoin.PsjCity != "")
			{
				if (objPsnJoin.PsjCity.Replace("'","") == "空白")
					s.Append(" and isnull(PsjCity,'')='' ");
				else
					s.Append(" and PsjCity in ("+QuoteSqlList(objPsnJoin.PsjCity)+") ");
			}
			// Both branches build the same equality, so Exact does not change the type filter.
			if (objPsnJoin.PsjType != "")
			{
				if (objPsnJoin.PsjType == "空白")
					s.Append(" and isnull(PsjType,'')='' ");
				else
				{
					if (Exact == "1")
						s.Append(" and PsjType='"+EscapeSqlValue(objPsnJoin.PsjType)+"' ");
					else
						s.Append(" and PsjType='"+EscapeSqlValue(objPsnJoin.PsjType)+"' ");
				} 
			}
			// With "空白", the company must have no CompanySort row. Otherwise semicolons become
			// commas, and a company qualifies when any of its sort types equals a listed ID or has
			// one as its parent or grandparent. {0} is reused in all three places.
			if (objPsnJoin.PsjTrade != "")
			{
				if (objPsnJoin.PsjTrade == "空白")
					s.Append(" and not exists  (select ComID from CompanySort  s where s.ComID=PersonJoin.ComID)");
				else
					s.AppendFormat(" and ComID in (select distinct ComID from CompanySort where TypID in (select TypID from TypeInfo where TypID in ({0}) or TypParentID in ({0}) or TypGrandParentID in ({0})))",QuoteSqlList(objPsnJoin.PsjTrade.Replace(';',',')));
			}
			if (objPsnJoin.PsjLevel != "")
			{
				if (Exact == "1")
					s.Append(" and PsjLevel='"+EscapeSqlValue(objPsnJoin.PsjLevel)+"' ");
				else
					s.Append(" and PsjLevel='"+EscapeSqlValue(objPsnJoin.PsjLevel)+"'");
			}
			// ParserSql with Exact and Reverse false builds one whole-element like per item,
			// joined by "or". Replacing "," afterwards turns the generated "','+ PsjExtField2+','
			// like '%,a,%'" into "';'+ PsjExtField2+';' like '%;a;%'". The column is therefore
			// matched as a semicolon-delimited list.
			if (objPsnJoin.PsjExtField2 != "")
			{
				s.Append(" and (" + ParserSql(objPsnJoin.PsjExtField2,"or","PsjExtField2",false,false).Replace(",",";")+") ");
			}
			if (objPsnJoin.PsjExtField1 != "")
			{
				switch(objPsnJoin.PsjExtField1)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjExtField1,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjExtField1,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjExtField1",objPsnJoin.PsjExtField1,Exact)+") ");
						break;
				}
			}
			// The remark filter follows the single-column pattern used for the addresses.
			if (objPsnJoin.PsjRemark != "")
			{
				switch (objPsnJoin.PsjRemark)
				{
					case "空白":
						s.Append(" and replace(isnull(PsjRemark,''),' ','')='' ");
						break;
					case "非空":
						s.Append(" and replace(isnull(PsjRemark,''),' ','')<>'' ");
						break;
					default:
						s.Append(" and ("+PareSql("PsjRemark",objPsnJoin.PsjRemark,Exact)+") ");
						break;
				}
			}
			// Source is an equality match whether or not Exact is "1".
			if (objPsnJoin.PsjSource != "")
			{
				if (objPsnJoin.PsjSource == "空白")
					s.Append(" and isnull(PsjSource,'')='' ");
				else
				{
					if (Exact == "1")
						s.Append(" and PsjSource='"+EscapeSqlValue(objPsnJoin.PsjSource)+"' ");
					else
						s.Append(" and (PsjSource='"+EscapeSqlValue(objPsnJoin.PsjSource)+"') ");
				}
			}
			if (objPsnJoin.PsjQuality != "")
			{
				if (objPsnJoin.PsjQuality == "空白")
					s.Append(" and isnull(PsjQuality,'')='' ");
				else
					s.Append(" and PsjQuality='"+EscapeSqlValue(objPsnJoin.PsjQuality)+"'");					
			}
			// The exhibition filter applies only when both oExhi and CurrentExhiID are non-empty.
			// It matches rows from any listed exhibition, including in the "and" mode below.
			if (oExhi != "")
			{
				if (CurrentExhiID != "")
				{
					s.Append(" and PsjPreExhID in ("+QuoteSqlList(CurrentExhiID)+") ");
				}
			}
				// Any non-null, non-empty IsAutoFax requires the person's PsnIsAutoFax to be '1'.
				// The correlated subquery is used as a scalar, so it must return at most one
				// person row per PsnID.
				if (objPsnJoin.IsAutoFax!=null)
					if (objPsnJoin.IsAutoFax!="")
						s.Append(" and (select PsnIsAutoFax from person where psnid=PersonJoin.PsnID)='1' ");
			StringBuilder query = new StringBuilder();

			// Each inserted row records source 'v', the user type, the user ID and the matched
			// PsnID.
			query.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");

			// ss counts the comma-separated exhibitions: "'1','2'" gives 2, and an empty string
			// gives 1.
			string[] ss = CurrentExhiID.Split(new char[] {','});

			// The "and" mode with two or more exhibitions keeps people who have records in every
			// listed exhibition, not just in one of them.
			if (oExhi == "and" && ss.Length > 1)
			{
				// For "'1','2'" this yields " PsjPreExhID='1' or  PsjPreExhID='2'", which is used
				// inside the grouping subquery.
				string ExhiIDSearchString = ExhiParser(CurrentExhiID);
					query.Append(" select distinct 'v','")
						.Append(EscapeSqlValue(UserType)).Append("','")
						.Append(EscapeSqlValue(UserID))
						.Append("',PsnID")
						.Append(" from PersonJoin where PsjSysState!='删除'")
						.Append(s.ToString());
					// Unlike the other branch, an empty DataType adds no join-type restriction
					// here.
					if (DataType != "")
						query.Append(" and PsjJoinType='预登记' ");
					// Inner grouping reduces each person to distinct exhibition pairs, and HAVING
					// count(*) >= ss.Length keeps people seen in at least that many exhibitions. A
					// person with rows in 1 and 2 has count 2 and passes. A repeated ID such as
					// "'1','1'" can never reach 2, so nobody matches.
					query.Append(" and (PsnID in (select PsnID from (select PsnID,PsjPreExhID from PersonJoin where PsjSysState!='删除' and (" + ExhiIDSearchString)
						.Append(") group by PsnID,PsjPreExhID) as aa group by PsnID having count(*)>=")
						.Append(ss.Length.ToString()).Append(")");
					// This closes the "(PsnID in" group opened above. The parentheses at 420 close
					// the IN subquery.
					query.Append(")");
				// In this branch the main-contact filter is an exact match. The other branch uses
				// a contains match.
				if (IsMain == "1")
				{
					query.Append(" and psjtype='主联系人'");
				}
			}
			else
			{
				query.Append(" select distinct 'v','")
					.Append(EscapeSqlValue(UserType)).Append("','")
					.Append(EscapeSqlValue(UserID))
					.Append("',PsnID");
				// This branch limits to on-site visitors, or to pre-registered ones when DataType is set.
				query.Append(" from PersonJoin where PsjSysState!='删除'")
					.Append(DataType != "" ? " and PsjJoinType='预登记' " : " and PsjJoinType='现场观众'")
					.Append(s.ToString());
				if (IsMain == "1")
				{
					query.Append(" and psjtype like '%主联系人%'");
				}
			}
			// The delete must run before the insert, or the user's earlier 'v' results would
			// remain mixed with the new ones. Rows of other users, user types and sources are
			// untouched.
			SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID='"+EscapeSqlValue(UserID)+"' and SrtUserType='"+EscapeSqlValue(UserType)+"'");

			SqlHelper.ExecuteSQL(query.ToString());

			// This must follow the insert because it derives companies from the 'v' rows just
			// written.
			AddPersonComToSearchTable(UserType,UserID);

			// Currview "2" matches the pre-registration restriction used when DataType is set, and
			// "0" matches the on-site restriction.
			if (DataType != "")
			{
                //增加类型参数2
				return GetSearchDataSet(UserID,UserType,CurrentExhiID ,"2");
			}
			else
			{
                //增加类型参数0
				return GetSearchDataSet(UserID,UserType,CurrentExhiID,"0");
			}
		}
		/// <summary>
		/// Runs three statements. It clears the user's 'c' rows, inserts the distinct ComIDs of the
		/// user's 'v' persons, then removes 'c' rows whose company has no Company row in state
		/// '正常'.
		/// </summary>
		public static void AddPersonComToSearchTable(string UserType,string UserID)
		{
			SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='c' and SrtUserID='"+EscapeSqlValue(UserID)+"' and SrtUserType='"+EscapeSqlValue(UserType)+"'");
			//检索公司档案
			StringBuilder query = new StringBuilder();
			query.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
			query.Append(" select distinct 'c','"+EscapeSqlValue(UserType)+"','"+EscapeSqlValue(UserID)+"',ComID ");
			// The join is on PsnID alone, so every PersonJoin row of a matched person supplies its
			// ComID. That includes rows from other exhibitions and deleted rows, and only the
			// later company-state delete filters them.
			query.Append(" from PersonJoin where PsnID in ( ");
			query.Append(" select SrtSourceID from SearchTable where SrtUserID='"+EscapeSqlValue(UserID)+"'");
			query.Append(" and SrtSource='v' and SrtUserType='"+EscapeSqlValue(UserType)+"')");
			SqlHelper.ExecuteSQL(query.ToString());

			query = new StringBuilder();
			query.Append("delete from SearchTable where SrtSource='c' and SrtUserID='"+EscapeSqlValue(UserID)+"' and SrtUserType='"+EscapeSqlValue(UserType)+"'");
			query.Append(" and not exists(select ComID from Company c where c.ComID= SearchTable.SrtSourceID and c.ComSysState='正常')");
			SqlHelper.ExecuteSQL(query.ToString());

		}

        //增加参数Currview 2：预登记 0：现场观众
		public static DataSet GetSearchDataSet(string UserID,string UserType,string CurrentExhiID,string Currview)
		{
			// First prunes 'v' rows whose person has no non-deleted PersonJoin row left, so the IN
			// subqueries below see only live persons.
			StringBuilder s = new StringBuilder();
			s.Append("delete from SearchTable where SrtSource='v' and SrtUserID='"+EscapeSqlValue(UserID)+"' and SrtUserType='"+EscapeSqlValue(UserType)+"'");
			s.Append(" and not exists(select PsnID from PersonJoin p where p.PsnID= SearchTable.SrtSourceID and p.PsjSysState!='删除')");
			SqlHelper.ExecuteSQL(s.ToString());



			s = new StringBuilder();
			// Shows the Chinese name when it is non-empty, otherwise "First Last". When both
			// English parts are empty, that yields a single space. The company name falls back the
			// same way.
			s.Append("select (case isnull(PsjName,'') when '' then isnull(PsjFirstEName,'')+' '+isnull(PsjLastEName,'') else PsjName end) as PsjName");
			s.Append(" ,PsjLevel,(case isnull(PsjComName,'') when '' then isnull(PsjComEName,'') else PsjComName end) as PsjComName,PsjTel1,PsjTel2");
			s.Append(" ,PsjQQ,PsjFax1,PsjFax2,PsjOtherLinkInfo,PsjAddress,PsjZipCode,PsjEmail,PsjMobile,PsjCity,PsjVisitorCard");
			s.Append(" ,PsjSysState,PsjID,PsjPreExhID,PsjVisibility,PsjProvince,PsjArea,ComID,PsjCreateTime,PsjMsn,PsjRank,PsjDept,PsnID");
			s.Append(" from PersonJoin as a ");
			// The PsjPreExhID filter is applied here, so the returned rows are limited to the
			// listed exhibitions even though the SearchTable rows are not.
			s.Append(" where PsjSysState!='删除' and PsnID in ("+TSearchTable.GetSearchResultSql(UserType,UserID,"v")+") and PsjPreExhID in ("+QuoteSqlList(CurrentExhiID)+")");
            // A Currview other than "0" or "2" adds no join-type filter.
            if (Currview == "0")
                s.Append(" and PsjJoinType='现场观众'");
            else if (Currview == "2")
                s.Append(" and PsjJoinType='预登记'");

			// The first query returns rows with some name. The second, identical except for this
			// condition, returns rows with no name at all.
			s.Append(" and (isnull(PsjName,'')<>'' or isnull(PsjFirstEName,'')<>'' or isnull(PsjLastEName,'')<>'')");
			s.Append(" order by PsnID");

			DataSet ds = SqlHelper.ExecuteDataset(s.ToString());

			s = new StringBuilder();
			s.Append("select (case isnull(PsjName,'') when '' then isnull(PsjFirstEName,'')+' '+isnull(PsjLastEName,'') else PsjName end) as PsjName");
			s.Append(" ,PsjLevel,(case isnull(PsjComName,'') when '' then isnull(PsjComEName,'') else PsjComName end) as PsjComName,PsjTel1,PsjTel2");
			s.Append(" ,PsjQQ,PsjFax1,PsjFax2,PsjOtherLinkInfo,PsjAddress,PsjZipCode,PsjEmail,PsjMobile,PsjCity,PsjVisitorCard");
			s.Append(" ,PsjSysState,PsjID,PsjPreExhID,PsjVisibility,PsjProvince,PsjArea,ComID,PsjCreateTime,PsjMsn,PsjRank,PsjDept,PsnID");
			s.Append(" from PersonJoin as a ");
			//增加类型处理 v 1.0.9.5 修改
			s.Append(" where PsjSysState!='删除' and PsnID in ("+TSearchTable.GetSearchResultSql(UserType,UserID,"v")+") and PsjPreExhID in ("+QuoteSqlList(CurrentExhiID)+")");
            // This must match the first query's join-type filter so both parts cover the same
            // records.
            if (Currview == "0")
                s.Append(" and PsjJoinType='现场观众'");
            else if (Currview == "2")
                s.Append(" and PsjJoinType='预登记'");
			s.Append(" and isnull(PsjName,'')='' and isnull(PsjFirstEName,'')='' and isnull(PsjLastEName,'')=''");
			s.Append(" order by PsnID");

			DataSet des = SqlHelper.ExecuteDataset(s.ToString());
			// Unnamed rows are appended after the named ones, iterating backwards. The first table
			// thus holds named rows by ascending PsnID, then unnamed rows by descending PsnID.
			for (int i = des.Tables[0].Rows.Count - 1; i > -1; i--)
			{
				// A DataRow belongs to one table, so each source row is copied into a new row of
				// ds by column index. This relies on both selects listing the same columns in the
				// same order.
				DataRow r = ds.Tables[0].NewRow();
				for (int j = 0; j < des.Tables[0].Columns.Count; j++)
				{
					r[j] = des.Tables[0].Rows[i][j];
				}
				ds.Tables[0].Rows.Add(r);
			}

			return ds;
		}

		

		/// <summary>
		/// Empty input or "''" returns " 1=1 ". Otherwise each comma item except "''" becomes an
		/// equality joined by " or ", quoted through QuoteSqlList. For example, "1,'2'" gives "
		/// PsjPreExhID='1' or  PsjPreExhID='2'".
		/// </summary>
		public static string ExhiParser(string ExhiIDList)
		{
			if (ExhiIDList == "" || ExhiIDList == "''") return " 1=1 ";
			string[] ss = ExhiIDList.Split(',');
			string sReturn = "";
			for (int i = 0; i < ss.Length; i++)
			{
				if (ss[i] != "''")
				{
					if (sReturn != "")
					{
						sReturn += " or ";
					}
					sReturn = sReturn + " PsjPreExhID="+QuoteSqlList(ss[i]);
				}
			}
			return sReturn;
		}
		/// <summary>
		/// Empty input or "''" returns " 1=1 ". Each other comma item has its single quotes
		/// removed. It becomes = or &lt;&gt; when Exact is set, and otherwise a like or not like on
		/// the field wrapped in commas, so "a" matches ",x,a,y,". connect is inserted without
		/// spaces, but each predicate starts and ends with a space, so "or" still separates the
		/// tokens.
		/// </summary>
		public static string ParserSql(string Value,string connect,string Field,bool Exact,bool Reverse)
		{
			if (Value == "" || Value == "''") return " 1=1 ";
			string[] ss = Value.Split(',');
			string sReturn = "";
			for (int i = 0; i < ss.Length; i++)
			{
				if (ss[i] != "''")
				{
					if (sReturn != "")
					{
						sReturn += connect;
					}
					if (Exact)
					{
						if (Reverse)
							sReturn = sReturn + " "+Field+"<>'" + ss[i].Replace("'", "")+"' ";
						else
							sReturn = sReturn + " "+Field+"='" + ss[i].Replace("'", "")+"' ";
					}
					else
					{
						if (Reverse)
							sReturn = sReturn + " ','+ "+Field+"+',' not like '%,"+ ss[i].Replace("'", "")+",%' ";
						else
							sReturn = sReturn + " ','+ "+Field+"+',' like '%,"+ ss[i].Replace("'", "")+",%' ";
					}
				}
			}
			return sReturn;
		}
		/// <summary>
		/// Exact "1" gives an equality and any other value gives a contains match. Field is
		/// inserted verbatim, so it must be a column name; only FieldValue goes through
		/// EscapeSqlValue.
		/// </summary>
		public static string PareSql(string Field, string FieldValue, string Exact)
		{
			string sSql = "";
			if (Exact=="1")
				sSql = Field + " ='"+EscapeSqlValue(FieldValue)+"'";
			else
				sSql = Field + " like '%"+EscapeSqlValue(FieldValue)+"%'";
			return sSql;
		}


		/// <summary>
		/// Splits on commas and trims each item. It strips one pair of surrounding single quotes
		/// and turns doubled quotes back into single ones, then quotes the item again. As a result
		/// "a,b" and "'a','b'" reduce to the same items and pre-quoted input is not quoted twice. A
		/// comma inside a quoted item still splits it.
		/// </summary>
		private static string QuoteSqlList(string list)
		{
			string[] items = list.Split(',');
			for (int i = 0; i < items.Length; i++)
			{
				string item = items[i].Trim();
				if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
					item = item.Substring(1, item.Length - 2).Replace("''", "'");
				items[i] = "'" + EscapeSqlValue(item) + "'";
			}
			return string.Join(",", items);
		}

	}
}
