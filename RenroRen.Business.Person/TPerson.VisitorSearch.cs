/*
 * Turns visitor search criteria into SQL and records the matching person IDs, per user, in a
 * shared SearchTable, then reports how many matching persons there are. GetVisitorListByInfo and
 * GetVisitorListByExhiLink build a WHERE fragment from the filled properties of a TPerson and
 * embed it in an insert-select into SearchTable. GetPersonSearchResult does the same from a
 * caller-supplied ID query. Each path first deletes the user's earlier visitor rows (source 'v'),
 * then inserts the new ones, then calls AddPersonComToSearchTable to derive company rows (source
 * 'c') from them, and finally calls GetSearchDataSet. Text values reach the SQL through ToSqlText
 * and ToSqlTextList, which quote them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using CommonBasic.Data;
using CommonBasic.Common;
using RenroRen.Business.SYS;
namespace RenroRen.Business.Person
{
    /// <summary>
    /// TPerson 的说明,对应Person表
    /// </summary>
    public partial class TPerson : Entity
    {
        /// <summary>
        /// 将文本值转为SQL字符串常量
        /// </summary>
        /// <param name="value">文本值</param>
        /// <returns>SQL字符串常量</returns>
        private static string ToSqlText(string value)
        {
            // A null value is treated as an empty string, so the result is always a single-quoted
            // constant built from EscapeSqlText's output and never the bare word null.
            return "'" + EscapeSqlText(value ?? string.Empty) + "'";
        }
        /// <summary>
        /// 将逗号分隔的值列表（可带单引号）转为SQL字符串常量列表
        /// </summary>
        /// <param name="values">值列表</param>
        /// <returns>SQL字符串常量列表</returns>
        private static string ToSqlTextList(string values)
        {
            // Splits only on commas, so a quoted element that itself contains a comma is cut into
            // two elements. Null or empty input still yields one element, which becomes one quoted
            // constant.
            string[] items = (values ?? string.Empty).Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i].Trim();
                // An element is unquoted only if it is at least two characters long and both
                // starts and ends with a single quote. A lone "'" is therefore left as is and
                // quoted in full.
                if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
                {
                    // Strips the outer quotes and collapses doubled quotes back to one, so each
                    // element is quoted exactly once below. Example: "'A', B ,'C''D'" becomes the
                    // raw values A, B and C'D, and each is then passed to ToSqlText and the
                    // results are joined with commas.
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                }
                items[i] = ToSqlText(item);
            }
            return string.Join(",", items);
        }
        #region 观众管理列表
        /// <summary>
        /// 根据查询条件获取观众列表
        /// </summary>
        /// <param name="objPerson">联系人对象</param>
        /// <param name="CurrentExhiID">当前展览ID</param>
        /// <param name="strOrder">排序方式</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="UserType">用户类型</param>
        /// <returns>数据集</returns>
        public static DataSet GetVisitorListByInfo(TPerson objPerson, string CurrentExhiID, string strOrder,
                                                    string UserID, string UserType, string IsMain, string PerJoinType, string strDataScope)
        {
            // Collects AND clauses that run against PersonJoin rows (alias s) inside the final IN
            // subquery. An empty property adds no clause, so with nothing filled in, every
            // non-deleted join of a normal person matches. Most text filters accept two reserved
            // words: "空白" (blank) matches rows whose named columns, joined together with spaces
            // removed and NULL read as empty, are empty, and "非空" (non-empty) matches the
            // opposite.
            StringBuilder stbCondition = new StringBuilder();
            int pos;
            if (objPerson.PsnName != "")
            {
                switch (objPerson.PsnName)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjName,'')+ isnull(PsjFirstEName,'') + isnull(PsjLastEName,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjName,'')+ isnull(PsjFirstEName,'') + isnull(PsjLastEName,''),' ','')<>'' ");
                        break;
                    default:
                        // The search text is matched as a substring of the Chinese name. It is
                        // also matched, with its spaces removed and in upper case, against the
                        // upper-cased first and last English names joined together, so "john
                        // smith" can match JOHN + SMITH.
                        stbCondition.Append(" and (PsjName like '%" + EscapeSqlText(objPerson.PsnName) + "%' "
                                            + "or upper(replace(isnull(PsjFirstEName,''),' ',' ')) + upper(replace(isnull(PsjLastEName,''),' ',''))  like '%" + EscapeSqlText(objPerson.PsnName.Replace(" ", "").ToUpper()) + "%')");
                        break;
                }
            }
            if (objPerson.PsnComName != "")
            {
                switch (objPerson.PsnComName)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjComName,'')+isnull(PsjComEName,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjComName,'')+isnull(PsjComEName,''),' ','')<>'' ");
                        break;
                    default:
                        // Any other value is matched against both the Chinese and the English
                        // company name through PareSql, and a row passes if either column matches.
                        stbCondition.Append(" and (" + PareSql("PsjComName", objPerson.PsnComName, "0") + " or "
                                                    + PareSql("PsjComEName", objPerson.PsnComName, "0") + ") ");
                        break;
                }
            }

            //通行证只能输入3位数字的范围进行查询，例如”，，，001，，”表示查询前缀为001的所有证件号
            if (objPerson.PsnVisitorCard != "")
            {
                // A comma after the first character switches to range mode. Without a comma, the
                // value is a plain substring match on the card number.
                pos = objPerson.PsnVisitorCard.IndexOf(",");
                if (pos > 0)
                {
                    // The input is read by position: three prefix characters, the lower bound up
                    // to the comma, and the upper bound after skipping the comma and three more
                    // characters. Example: "001005,001020" gives pos 6, prefix 001, min 005 and
                    // max 020, and the second prefix is ignored. With fewer than three characters
                    // before the comma, Substring throws.
                    string strMin = objPerson.PsnVisitorCard.Substring(3, pos - 3);
                    string strMax = objPerson.PsnVisitorCard.Substring(pos + 4);
                    string strPrefix = objPerson.PsnVisitorCard.Substring(0, 3);
                    stbCondition.Append(" and left(isnull(PsjVisitorCard,''),3) = '" + EscapeSqlText(strPrefix) + "' ");
                    // The numeric part of a card is everything after its first three characters,
                    // converted to int. Cards shorter than three characters count as 0. The quoted
                    // bounds are compared to that int value.
                    stbCondition.Append(" and Convert(int,(case when len(isnull(PsjVisitorCard,''))<3 then '0' else Right(PsjVisitorCard,len(isnull(PsjVisitorCard,''))-3) end))>=" + ToSqlText(strMin));
                    stbCondition.Append(" and Convert(int,(case when len(isnull(PsjVisitorCard,''))<3 then '0' else Right(PsjVisitorCard,len(isnull(PsjVisitorCard,''))-3) end))<=" + ToSqlText(strMax));
                }
                else
                {
                    stbCondition.Append(" and isnull(PsjVisitorCard,'') like '%" + EscapeSqlText(objPerson.PsnVisitorCard) + "%' ");
                }
            }
            if (objPerson.PsnDept != "")
            {
                switch (objPerson.PsnDept)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjDept,'')+isnull(PsjEDept,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjDept,'')+isnull(PsjEDept,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjDept", objPerson.PsnDept, "0") + " or "
                                                    + PareSql("PsjEDept", objPerson.PsnDept, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnRank != "")
            {
                switch (objPerson.PsnRank)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjRank,'')+isnull(PsjERank,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjRank,'')+isnull(PsjERank,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjRank", objPerson.PsnRank, "0") + " or "
                                                    + PareSql("PsjERank", objPerson.PsnRank, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnUnifyRank != "")
            {
                // For these unified fields only "空白" is reserved. Any other value, including "非空",
                // is compared for exact equality.
                if (objPerson.PsnUnifyRank == "空白")
                {
                    stbCondition.Append(" and isnull(PsjUnifyRank,'')='' ");
                }
                else
                {
                    stbCondition.Append(" and PsjUnifyRank='" + EscapeSqlText(objPerson.PsnUnifyRank) + "'");
                }
            }
            if (objPerson.PsnUnifyDept != "")
            {
                if (objPerson.PsnUnifyDept == "空白")
                {
                    stbCondition.Append(" and isnull(PsjUnifyDept,'')='' ");
                }
                else
                {
                    stbCondition.Append(" and PsjUnifyDept='" + EscapeSqlText(objPerson.PsnUnifyDept) + "' ");
                }
            }
            if (objPerson.PsnTel != "")
            {
                switch (objPerson.PsnTel)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjTel1,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjTel1,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjTel1", objPerson.PsnTel, "0") + " or "
                                                    + PareSql("PsjTel", objPerson.PsnTel, "0") + " or "
                                                    + PareSql("PsjTel2", objPerson.PsnTel, "0") + ")");
                        break;
                }
            }
            if (objPerson.PsnFax != "")
            {
                switch (objPerson.PsnFax)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjFax1,'')+isnull(PsjFax2,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjFax1,'')+isnull(PsjFax2,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjFax1", objPerson.PsnFax, "0") + " or "
                                                    + PareSql("PsjFax2", objPerson.PsnFax, "0") + " or "
                                                    + PareSql("PsjFax", objPerson.PsnFax, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnMobile != "")
            {
                switch (objPerson.PsnMobile)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjMobile,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjMobile,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjMobile", objPerson.PsnMobile, "0") + " or "
                                                    + PareSql("PsjMobile1", objPerson.PsnMobile, "0") + ")");
                        break;
                }
            }
            if (objPerson.PsnEmail != "")
            {
                switch (objPerson.PsnEmail)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjEmail,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjEmail,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjEmail", objPerson.PsnEmail, "0") + " or "
                                                    + PareSql("PsjEmail1", objPerson.PsnEmail, "0") + ")");
                        break;
                }
            }
            if (objPerson.PsnAddress != "")
            {
                switch (objPerson.PsnAddress)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjAddress,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjAddress,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjAddress", objPerson.PsnAddress, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnEAddress != "")
            {
                switch (objPerson.PsnEAddress)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjEAddress,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjEAddress,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjEAddress", objPerson.PsnEAddress, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnEaddress2 != "")
            {
                switch (objPerson.PsnEaddress2)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjEAddress2,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjEAddress2,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjEAddress2", objPerson.PsnEaddress2, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnEaddress3 != "")
            {
                switch (objPerson.PsnEaddress3)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjEAddress3,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjEAddress3,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjEAddress3", objPerson.PsnEaddress3, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnEaddress4 != "")
            {
                switch (objPerson.PsnEaddress4)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjEAddress4,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjEAddress4,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjEAddress4", objPerson.PsnEaddress4, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnArea != "")
            {
                // Quotes are removed before the check, so both 空白 and '空白' select rows with an
                // empty or NULL area. The same rule holds for continent, country, province and
                // city below.
                if (objPerson.PsnArea.Replace("'", "") == "空白")
                {
                    stbCondition.Append(" and isnull(PsjArea,'')='' ");
                }
                else
                {
                    // The property may hold several comma-separated values, with or without
                    // quotes. ToSqlTextList turns them into an IN list, so any one of them
                    // matches.
                    stbCondition.Append(" and PsjArea in (" + ToSqlTextList(objPerson.PsnArea) + ") ");
                }
            }
            if (objPerson.PsnContinent != "")
            {
                if (objPerson.PsnContinent.Replace("'", "") == "空白")
                {
                    stbCondition.Append(" and isnull(PsjContinent,'')='' ");
                }
                else
                {
                    stbCondition.Append(" and PsjContinent in (" + ToSqlTextList(objPerson.PsnContinent) + ") ");
                }
            }
            if (objPerson.PsnCountry != "")
            {
                if (objPerson.PsnCountry.Replace("'", "") == "空白")
                {
                    stbCondition.Append(" and isnull(PsjCountry,'')='' ");
                }
                else
                {
                    stbCondition.Append(" and PsjCountry in (" + ToSqlTextList(objPerson.PsnCountry) + ") ");
                }
            }
            if (objPerson.PsnProvince != "")
            {
                if (objPerson.PsnProvince.Replace("'", "") == "空白")
                {
                    stbCondition.Append(" and isnull(PsjProvince,'')='' ");
                }
                else
                {
                    stbCondition.Append(" and PsjProvince in (" + ToSqlTextList(objPerson.PsnProvince) + ") ");
                }
            }
            if (objPerson.PsnCity != "")
            {
                if (objPerson.PsnCity.Replace("'", "") == "空白")
                {
                    stbCondition.Append(" and isnull(PsjCity,'')='' ");
                }
                else
                {
                    stbCondition.Append(" and PsjCity in (" + ToSqlTextList(objPerson.PsnCity) + ") ");
                }
            }
            if (objPerson.PsnType != "")
            {
                stbCondition.Append(" and PsjType='" + EscapeSqlText(objPerson.PsnType) + "'");
            }
            if (objPerson.PsnTrade != "")
            {
                // Here the clause refers to p, the outer Person alias, so the trade filter works
                // on the person's company and not on the join row. "空白" matches persons whose
                // company has no CompanySort row.
                if (objPerson.PsnTrade == "空白")
                {
                    stbCondition.Append(" and not exists  (select ComID from CompanySort  s where s.ComID=p.ComID)");
                }
                else
                {
                    // Semicolon-separated trade IDs are turned into an IN list first. A company
                    // matches if any of its sort rows points to a type whose own ID, parent ID or
                    // grandparent ID is in the list, so choosing a category also pulls in types
                    // two levels below it.
                    stbCondition.AppendFormat(" and ComID in (select distinct ComID from CompanySort where TypID in (select TypID from TypeInfo where TypID in ({0}) or TypParentID in ({0}) or TypGrandParentID in ({0})))", ToSqlTextList(objPerson.PsnTrade.Replace(';', ',')));
                }
            }
            if (objPerson.PsnExtField2 != "")
            {
                // The clause comes from ParserSql with "or" as its connector, and commas in the
                // generated text are then replaced by semicolons.
                stbCondition.Append(" and (" + ParserSql(objPerson.PsnExtField2, "or", "PsjExtField2", false, false).Replace(",", ";") + ") ");
            }
            if (objPerson.PsnExtField1 != "")
            {
                switch (objPerson.PsnExtField1)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjExtField1,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjExtField1,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjExtField1", objPerson.PsnExtField1, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnLinkLabel != "")
            {
                string strWhere = string.Empty;
                // Several labels may be given, separated by semicolons. Each non-blank one adds an
                // OR test.
                string[] strLabelArray = objPerson.PsnLinkLabel.Split(';');
                foreach (string str in strLabelArray)
                {
                    // Wrapping plklabel in semicolons lets a label match only a whole entry of the
                    // stored semicolon list. Example: ";VIP;Press;" contains ";VIP;" but not
                    // ";VI;". The blank check trims the label, but the pattern uses it untrimmed.
                    if (str.Trim() != string.Empty)
                        strWhere += " or ';'+plklabel+';' like '%;" + EscapeSqlText(str) + ";%'";
                }
                // After the outer Trim, Trim('o','r') removes the leading "or" left by the first
                // OR test. The text ends in "%'", so nothing is stripped from the end.
                strWhere = strWhere.Trim().Trim('o', 'r');
                if (strWhere.Trim() != string.Empty)
                {
                    // A person passes if at least one personlink row of theirs belongs to an
                    // activity of the current exhibition and carries any of the labels.
                    stbCondition.Append(" and (select count(1) from personlink where 1=1 and psnid=p.psnid and ojaid in(select ojaid from ObjectActive where exhid='"
                        + EscapeSqlText(CurrentExhiID) + "')" + "  and (" + strWhere + ")" + ")<>0 ");
                }
            }
            if (objPerson.PsnRemark != "")
            {
                switch (objPerson.PsnRemark)
                {
                    case "空白":
                        stbCondition.Append(" and replace(isnull(PsjRemark,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition.Append(" and replace(isnull(PsjRemark,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition.Append(" and (" + PareSql("PsjRemark", objPerson.PsnRemark, "0") + ") ");
                        break;
                }
            }
            if (objPerson.DataSource != "")
            {
                if (objPerson.DataSource == "空白")
                {
                    stbCondition.Append(" and isnull(PsjSource,'')='' ");
                }
                else
                {
                    stbCondition.Append(" and PsjSource='" + EscapeSqlText(objPerson.DataSource) + "' ");
                }
            }
            if (objPerson.PsnQuality != "")
            {
                if (objPerson.PsnQuality == "空白")
                {
                    stbCondition.Append(" and isnull(PsjQuality,'')='' ");
                }
                else
                {
                    stbCondition.Append(" and PsjQuality='" + EscapeSqlText(objPerson.PsnQuality) + "'");
                }
            }
            if (PerJoinType != "")
            {
                // These three join types are stored directly in PsjJoinType. Any other value is
                // treated as a category name and looked up in the Dict table below.
                if (PerJoinType == "现场观众" || PerJoinType == "预登记" || PerJoinType == "展商")
                {
                    stbCondition.Append(" and  PsjJoinType='" + PerJoinType + "' ");
                }
                else
                {
                    // The name is resolved through Dict entries of type '参会类别', matched against
                    // the person's PersonJoinProject rows for the same exhibition as the join row
                    // (PsjPreExhID).
                    stbCondition.Append(" and  Exists (select PsnID from PersonJoinProject pjp left join Dict d on d.DctValue=pjp.PjpType ");
                    stbCondition.Append(" where pjp.PsnID=s.PsnID and pjp.ExhID=s.PsjPreExhID and d.DctType='参会类别' and DctName='" + EscapeSqlText(PerJoinType) + "') ");
                }
            }
            if (CurrentExhiID != "")
            {
                // CurrentExhiID may list several exhibition IDs separated by commas. A join row
                // matches if it belongs to any of them.
                stbCondition.Append(" and PsjPreExhID in (" + ToSqlTextList(CurrentExhiID) + ") ");
            }
            if (objPerson.PsnIsAutoFax != null && objPerson.PsnIsAutoFax != "")
            {
                // Any non-empty value turns this filter on, whatever it is, and it then requires
                // the person's PsnIsAutoFax to be '1'.
                stbCondition.Append(" and (select PsnIsAutoFax from person where psnid=s.psnid)='1' ");
            }

            StringBuilder stbSql = new StringBuilder();
            // Each match becomes one row tagged 'v' for this user type and user ID. Persons with
            // several matching join rows are still inserted once, because the outer select reads
            // Person and the join conditions sit inside an IN subquery.
            stbSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
                stbSql.Append("select 'v'," + ToSqlText(UserType) + "," + ToSqlText(UserID) + ",PsnID  ");
                stbSql.Append(" from  Person p  where PsnSysState='正常' ");
                if (objPerson.PsnLevel != "")
                {
                    stbSql.Append(" and PsnLevel='" + EscapeSqlText(objPerson.PsnLevel) + "'");
                }
                // Only the exact value "1" adds this filter. It keeps persons whose psntype
                // contains '主联系人' anywhere.
                if (IsMain == "1")
                {
                    stbSql.Append(" and psntype like '%主联系人%'");
                }
                // The join conditions collected above go inside this subquery. PsnLevel and the
                // main-contact test apply to Person itself.
                stbSql.Append(" and PsnID in ( select distinct PsnID from PersonJoin s where PsjSysState!='删除' ");
                stbSql.Append(stbCondition.ToString());
                stbSql.Append(")");
                // strDataScope is appended after the subquery's closing parenthesis, so it filters
                // the outer Person p query and must begin with its own " and ".
                stbSql.Append(strDataScope);
            //删除
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + ToSqlText(UserID) + " and SrtUserType=" + ToSqlText(UserType));
            // This insert runs after the delete of the user's old 'v' rows, so the table holds
            // only the current result. AddPersonComToSearchTable then reads these rows, so it must
            // run after this call.
            CommonBasic.Data.SqlHelper.ExecuteSQL(stbSql.ToString());

            //往检索表中插入相关的公司检索记录
            AddPersonComToSearchTable(UserType, UserID);
            // The result is the count produced by GetSearchDataSet, not the person rows
            // themselves.
            return GetSearchDataSet(strOrder, UserID, UserType);
        }
        /// <summary>
        /// 按照展览联动条件检索数据
        /// </summary>
        /// <param name="objPerson">查询对象</param>
        /// <param name="CurrentExhiID">展览ID</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="UserType">用户类型</param>
        /// <param name="psjType">观众类型</param>
        /// <returns></returns>
        public static DataSet GetVisitorListByExhiLink(TPerson objPerson, string CurrentExhiID, string UserID, string UserType, string psjType, string strDataScope)
        {
            // The Person-level conditions are the normal state and the caller's data scope, and
            // they go straight into the outer WHERE clause.
            StringBuilder stbCondition = new StringBuilder();
            stbCondition.Append(" and PsnSysState='正常' " + strDataScope);

            StringBuilder stbCondition1 = new StringBuilder();
            // Only non-deleted exhibitor joins count, and only for persons with a
            // PersonJoinProject row of type '3' in one of the listed exhibitions. This clause is
            // added even when CurrentExhiID is empty, and ToSqlTextList then yields a one-element
            // list.
            stbCondition1.Append(" and PsjSysState!='删除' and PsjJoinType='展商' and PsnID in (select PsnID from PersonJoinProject where PjpType='3' and ExhID in (" + ToSqlTextList(CurrentExhiID) + ")) ");
            if (objPerson.PsnName != "")
            {
                switch (objPerson.PsnName)
                {
                    case "空白":
                        stbCondition1.Append(" and replace(isnull(PsjName,'')+ isnull(PsjFirstEName,'') + isnull(PsjLastEName,''),' ','') ='' ");
                        break;
                    case "非空":
                        stbCondition1.Append(" and replace(isnull(PsjName,'')+ isnull(PsjFirstEName,'') + isnull(PsjLastEName,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition1.Append(" and (PsjName like '%" + EscapeSqlText(objPerson.PsnName) + "%' "
                                                    + "or upper(replace(isnull(PsjFirstEName,''),' ',' ')) + upper(replace(isnull(PsjLastEName,''),' ',''))  like '%" + EscapeSqlText(objPerson.PsnName.Replace(" ", "").ToUpper()) + "%')");
                        break;
                }
            }
            if (objPerson.PsnComName != "")
            {
                switch (objPerson.PsnComName)
                {
                    case "空白":
                        stbCondition1.Append(" and replace(isnull(PsjComName,'')+isnull(PsjComEName,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition1.Append(" and replace(isnull(PsjComName,'')+isnull(PsjComEName,''),' ','')<>'' ");
                        break;
                    default:
                        // Unlike GetVisitorListByInfo, these filters use plain substring LIKE
                        // tests. Telephone and mobile each check one column.
                        stbCondition1.Append(" and (PsjComName like '%" + EscapeSqlText(objPerson.PsnComName) + "%' "
                                                    + "or PsjComEName like '%" + EscapeSqlText(objPerson.PsnComName) + "%') ");
                        break;
                }
            }
            if (objPerson.PsnTel != "")
            {
                switch (objPerson.PsnTel)
                {
                    case "空白":
                        stbCondition1.Append(" and replace(isnull(PsjTel1,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition1.Append(" and replace(isnull(PsjTel1,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition1.Append(" and PsjTel1 like '%" + EscapeSqlText(objPerson.PsnTel) + "%' ");
                        break;
                }
            }
            if (objPerson.PsnFax != "")
            {
                switch (objPerson.PsnFax)
                {
                    case "空白":
                        stbCondition1.Append(" and replace(isnull(PsjFax1,'')+isnull(PsjFax2,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition1.Append(" and replace(isnull(PsjFax1,'')+isnull(PsjFax2,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition1.Append(" and (PsjFax1 like '%" + EscapeSqlText(objPerson.PsnFax) + "%' "
                                            + "or PsjFax2 like '%" + EscapeSqlText(objPerson.PsnFax) + "%') ");
                        break;
                }
            }
            if (objPerson.PsnMobile != "")
            {
                switch (objPerson.PsnMobile)
                {
                    case "空白":
                        stbCondition1.Append(" and replace(isnull(PsjMobile,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition1.Append(" and replace(isnull(PsjMobile,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition1.Append(" and PsjMobile like '%" + EscapeSqlText(objPerson.PsnMobile) + "%' ");
                        break;
                }
            }
            if (objPerson.PsnEmail != "")
            {
                switch (objPerson.PsnEmail)
                {
                    case "空白":
                        stbCondition1.Append(" and replace(isnull(PsjEmail,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition1.Append(" and replace(isnull(PsjEmail,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition1.Append(" and PsjEmail like '%" + EscapeSqlText(objPerson.PsnEmail) + "%' ");
                        break;
                }
            }
            if (objPerson.PsnAddress != "")
            {
                switch (objPerson.PsnAddress)
                {
                    case "空白":
                        // Here a blank or non-blank address tests the Chinese and English address
                        // columns together.
                        stbCondition1.Append(" and replace(isnull(PsjAddress,'')+isnull(PsjEAddress,''),' ','')='' ");
                        break;
                    case "非空":
                        stbCondition1.Append(" and replace(isnull(PsjAddress,'')+isnull(PsjEAddress,''),' ','')<>'' ");
                        break;
                    default:
                        stbCondition1.Append(" and (PsjAddress like '%" + EscapeSqlText(objPerson.PsnAddress) + "%' "
                                                    + "or PsjEAddress like '%" + EscapeSqlText(objPerson.PsnAddress) + "%') ");
                        break;
                }
            }
            if (CurrentExhiID != "")
            {
                // This repeats the exhibition filter on the join row itself, so the join and the
                // project must both belong to the listed exhibitions.
                stbCondition1.Append(" and PsjPreExhID in (" + ToSqlTextList(CurrentExhiID) + ")");
            }
            if (psjType != "")
            {
                // Wrapping PsjType in commas makes psjType match only a whole entry of the
                // comma-separated type list.
                stbCondition1.Append(" and ','+PsjType+',' like '%," + EscapeSqlText(psjType) + ",%' ");
            }
            StringBuilder stbSql = new StringBuilder();
            stbSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            stbSql.Append(" select 'v'," + ToSqlText(UserType) + "," + ToSqlText(UserID) + ",PsnID  ");
            // StringBuilder values are concatenated through ToString, so the condition text is
            // inserted as built.
            stbSql.Append(" from Person where 1=1 " + stbCondition + " ");
            stbSql.Append(" and PsnID in (select PsnID from PersonJoin where 1=1 " + stbCondition1 + ") ");
            // Same order as in GetVisitorListByInfo: delete this user's 'v' rows, insert the new
            // ones, derive company rows, then count.
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + ToSqlText(UserID) + " and SrtUserType=" + ToSqlText(UserType));
            CommonBasic.Data.SqlHelper.ExecuteSQL(stbSql.ToString());

            //往检索表中插入相关的公司检索记录
            AddPersonComToSearchTable(UserType, UserID);

            // An empty order string is passed because this path takes no sort argument.
            return GetSearchDataSet("", UserID, UserType);
        }
        #endregion
        #region 检索记录
        /// <summary>
        /// 将联系人检索结果保存到检索表中
        /// </summary>
        /// <param name="strSql">联系人ID列表语句</param>
        /// <param name="UserType">用户类型 User Jour</param>
        /// <param name="UserID">用户ID</param>
        /// <returns></returns>
        public static int GetPersonSearchResult(string strSql, string UserType, string UserID)
        {
            // strSql must be SQL text that returns PsnID values. It is embedded as is inside the
            // IN clause.
            StringBuilder stbSql = new StringBuilder();
            stbSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            stbSql.Append(" select distinct 'v'," + ToSqlText(UserType) + "," + ToSqlText(UserID) + ",PsnID ");
            stbSql.Append(" from Person where PsnSysState='正常' and PsnID in (" + strSql + ")");

            // The delete and the insert are sent as one batch separated by a semicolon. n is
            // whatever ExecuteSQL reports for that batch.
            int n = CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + ToSqlText(UserID) + " and SrtUserType=" + ToSqlText(UserType) + ";" + stbSql.ToString());
            //往检索表中插入相关的公司检索记录
            AddPersonComToSearchTable(UserType, UserID);

            return n;
        }
        /// <summary>
        /// 往检索表添加公司联系人列表相关记录
        /// </summary>
        /// <param name="UserType"></param>
        /// <param name="UserID"></param>
        public static void AddPersonComToSearchTable(string UserType, string UserID)
        {
            StringBuilder stbSql = new StringBuilder();
            //删除已有的公司记录
            string userIdText = ToSqlText(UserID);
            string userTypeText = ToSqlText(UserType);
            // Removes this user's company rows ('c'), limited by the NOT EXISTS test built from
            // Person joined to SearchTable and to Company in the normal state.
            stbSql.Append(" delete from  SearchTable where SrtUserID=" + userIdText + " and SrtSource='c' and SrtUserType=" + userTypeText + " ");
            stbSql.Append(" and not exists(");
            stbSql.Append(" select distinct c.ComID  from Person  ");
            stbSql.Append(" inner join SearchTable ON SearchTable.SrtSourceID=Person.PsnID ");
            stbSql.Append(" inner join Company c ON  c.ComID= Person.comId ");
            stbSql.Append(" where SrtUserID=" + userIdText + " and c.ComSysState='正常'  and SrtSource='v' and SrtUserType=" + userTypeText + " and SearchTable.SrtSourceID=c.ComID ");
            stbSql.Append(" );");

            //插入新的公司记录
            stbSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // Adds one row per distinct company of the persons in this user's 'v' rows. Companies
            // not in the normal state are left out.
            stbSql.Append(" select distinct 'c'," + userTypeText + "," + userIdText + ",c.ComID  from Person  ");
            stbSql.Append(" inner join SearchTable ON SearchTable.SrtSourceID=Person.PsnID ");
            stbSql.Append(" inner join Company c ON  c.ComID= Person.comId ");
            stbSql.Append(" where SrtUserID=" + userIdText + " and c.ComSysState='正常'  and SrtSource='v' and SrtUserType=" + userTypeText);
            stbSql.Append(" and not exists(");
            // Skips companies already recorded as 'c' rows for this user, so running the method
            // again does not duplicate them.
            stbSql.Append(" select SrtSourceID from  SearchTable where SrtUserID=" + userIdText + " and SrtSource='c' and SrtUserType=" + userTypeText + " and SearchTable.SrtSourceID=c.ComID ");
            stbSql.Append(" );");
            // The delete and the insert run as one batch, so the delete always comes first. This
            // method reads the 'v' rows, so callers run it after refreshing them.
            CommonBasic.Data.SqlHelper.ExecuteSQL(stbSql.ToString());
        }
        /// <summary>
        /// 得到检索结果集
        /// </summary>
        /// <param name="strOrder">排序方式</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="UserType">用户类型</param>
        /// <returns></returns>
        public static DataSet GetSearchDataSet(string strOrder, string UserID, string UserType)
        {
            StringBuilder stbSql = new StringBuilder();
            // Returns a single count value in the dataset, not the person rows.
            stbSql.Append("select count(*) from Person ");
            // The ID list comes from the SQL that TSearchTable.GetSearchResultSql builds for this
            // user's 'v' rows. Persons no longer in the normal state are excluded again here.
            stbSql.Append(" where PsnSysState='正常' and PsnID in (" + RenroRen.Business.SYS.TSearchTable.GetSearchResultSql(UserType, UserID, "v") + ")");
            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(stbSql.ToString());
            return ds;
        }
        #endregion
    }
}
