/*
 * Builds SQL WHERE fragments from a person search form and a user's data-scope settings, then
 * fills the SearchTable result set for that user. GetUserDataScopeCondition returns a string of "
 * and ..." clauses, and a caller can pass it to GetPersonListByInfo as strDataScope.
 * GetPersonListByInfo turns each non-empty field of a TPerson filter into a clause, wraps them in
 * an INSERT ... SELECT over Person, and runs it in one batch after deleting the user's earlier
 * rows. It then calls AddPersonComToSearchTable and GetSearchDataSet with the same user keys. Text
 * values are embedded through EscapeSqlText or ToSqlInList; numeric IDs go through
 * Convert.ToInt32.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using CommonBasic.Common;
using CommonBasic.Data;
using RenroRen.Business.SYS;
using RenroRen.Business;

namespace RenroRen.Business.Person
{
    public partial class TPerson : Entity
    {
        /// <summary>
        /// Doubles every single quote so the text reads back unchanged inside a '...' SQL literal,
        /// for example O'Neil becomes O''Neil. Null is returned as null, so concatenating the
        /// result adds nothing.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Splits a comma-separated list whose items may be wrapped in single quotes, then rebuilds
        /// it as a SQL IN list. For example "'Bei''jing', Shanghai" yields 'Bei''jing','Shanghai'.
        /// The input must not be null, because value.Length is read first.
        /// </summary>
        private static string ToSqlInList(string value)
        {
            List<string> items = new List<string>();
            StringBuilder item = new StringBuilder();
            // True while the scan is between an opening and a closing quote. Commas and spaces
            // inside that span belong to the item.
            bool quoted = false;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\'')
                {
                    // Inside a quoted item, two quotes in a row stand for one literal quote. The
                    // index skips the second quote so it does not close the item.
                    if (quoted && i + 1 < value.Length && value[i + 1] == '\'')
                    {
                        item.Append(c);
                        i++;
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                }
                else if (!quoted && c == ',')
                {
                    // Only a comma outside quotes ends an item. The builder is then cleared and
                    // reused for the next item.
                    items.Add(item.ToString());
                    item.Length = 0;
                }
                else if (quoted || !char.IsWhiteSpace(c))
                {
                    // Whitespace outside quotes is dropped, so an unquoted New York becomes
                    // NewYork, while a quoted 'New York' keeps its space.
                    item.Append(c);
                }
            }
            // The last item is always added, even if it is empty. A trailing comma therefore
            // produces an extra '' entry, and empty input produces ''.
            items.Add(item.ToString());

            StringBuilder list = new StringBuilder();
            foreach (string s in items)
            {
                if (list.Length > 0)
                {
                    list.Append(',');
                }
                // Items were unescaped while parsing, so each one is escaped again and quoted.
                // This means quote pairs from the input survive the round trip.
                list.Append('\'').Append(EscapeSqlText(s)).Append('\'');
            }
            return list.ToString();
        }

        /// <summary>
        /// 获取姓名用户数据范围条件
        /// </summary>
        /// <param name="UserID">
        /// 当前用户ID
        /// </param>
        /// <param name="UserType">
        /// 当前用户类型
        /// </param>
        /// <param name="strBox">
        /// 是否启用收件箱
        /// </param>
        /// <param name="UserDataScope">
        /// 用户数据范围
        /// </param>
        /// <param name="SeparateActorFromVisitor">
        /// 数据范围，演员与观众是否区分
        /// </param>
        /// <param name="AllowViewPublicData">
        /// 是否允许查看公共数据
        /// </param>
        /// <returns>
        /// string
        /// </returns>
        public static string GetUserDataScopeCondition(string UserID, string UserType, string strBox,
            bool bEnableDataVisibility, string DataOwnerID, string UserDataScope, string SeparateActorFromVisitor, string AllowViewPublicData)
        {

            // Each appended clause starts with " and", so the result can be attached straight
            // after an existing WHERE condition. It is empty when the inbox is off and visibility
            // is disabled.
            StringBuilder strWhere = new StringBuilder();
            //收件箱
            if (strBox == "1")//启用了收件箱
            {
                // Restricts PsnID to the records that GetUserDataBoxRecordSql selects for this
                // user. The "v" source tag is the same one GetPersonListByInfo writes into
                // SearchTable.
                strWhere.Append("  and PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID, UserType, "v") + ")");
            }
            //数据可见性
            if (bEnableDataVisibility)
            {
                // An empty DataOwnerID adds no visibility filter. The scope switch below still
                // runs, because it depends only on bEnableDataVisibility.
                if (DataOwnerID != "")
                {
                    switch (DataOwnerID)
                    {
                        case "0": //选择公共
                            // "0" selects rows with no visibility list at all, and a NULL value is
                            // treated as empty.
                            strWhere.Append(" and isnull(PsnVisibility,'') = '' ");
                            break;
                        default:
                            // PsnVisibility holds owner IDs delimited by semicolons. Matching
                            // ';id;' means owner 12 matches ";12;" but not ";112;". When the user
                            // filters on their own ID and AllowViewPublicData is "1", rows with an
                            // empty list are included too.
                            if (UserID == DataOwnerID && AllowViewPublicData == "1")
                            {
                                strWhere.Append(" and (isnull(PsnVisibility,'') like '%;" + EscapeSqlText(DataOwnerID) + ";%' or isnull(PsnVisibility,'')='')");
                            }
                            else
                            {
                                strWhere.Append(" and isnull(PsnVisibility,'') like '%;" + EscapeSqlText(DataOwnerID) + ";%' ");
                            }
                            break;
                    }
                }

                // The scope clauses are only added when data visibility is enabled, because this
                // switch sits inside that block.
                switch (UserDataScope)
                {
                    case "1":
                        strWhere.Append(" and ComID in (select distinct ComID from PersonJoin where  PsjJoinType in ('展商')");
                        // ExhOwner is a comma list of user IDs. Wrapping it in commas before the
                        // LIKE turns "3,5,8" into ",3,5,8,", so user 5 matches and user 15 does
                        // not.
                        strWhere.Append(" and PsjPreExhID in ( select ExhID from Exhibition where ','+ ExhOwner+',' like '%,"+EscapeSqlText(UserID)+",%'))");
                        break;
                    case "2":
                        // Scope "2" keeps a person who is in a project of an exhibition the user
                        // owns, or whose company is in one. Both subqueries sit in a single
                        // parenthesised OR group, so the OR does not escape the surrounding AND
                        // chain.
                        strWhere.Append(" and ( PsnID in (select distinct PsnID from PersonJoinProject where   ");
                        strWhere.Append(" ExhID in ( select ExhID from Exhibition where ','+ ExhOwner+',' like '%," + EscapeSqlText(UserID) + ",%'))");
                        strWhere.Append(" or ComID in  (select distinct ComID from CompanyJoinProject where ");
                        strWhere.Append(" ExhID in ( select ExhID from Exhibition where ','+ ExhOwner+',' like '%," + EscapeSqlText(UserID) + ",%')))");
                        break;
                    default:
                        // Any other scope value, including null or empty, falls here. It keeps
                        // people who joined an exhibition owned by the user with one of the two
                        // listed join types.
                        strWhere.Append(" and PsnID in (select distinct PsnID from PersonJoin where  PsjJoinType in ('现场观众','预登记') ");
                        strWhere.Append(" and PsjPreExhID in ( select ExhID from Exhibition where ','+ ExhOwner+',' like '%," + EscapeSqlText(UserID) + ",%'))");
                        if (SeparateActorFromVisitor == "1")
                        {
                            // When SeparateActorFromVisitor is "1", people whose company appears
                            // in Actor are excluded as well.
                            strWhere.Append(" and ComID not in (select distinct ComID from Actor)");
                        }
                        break;
                }
            }
            return strWhere.ToString();
        }
        /// <summary>
        /// GetPersonListByInfo
        /// </summary>
        /// <param name="strOrder">
        /// 排序
        /// </param>
        /// <param name="UserID">
        /// 当前用户ID
        /// </param>
        /// <param name="UserType">
        /// 当前用户类型
        /// </param>
        /// <param name="IsMain">
        /// 是否是主联系人
        /// </param>
        /// <param name="PjpType">
        /// 参加类型
        /// </param>
        /// <param name="ExhiSelected">
        /// 展览ID
        /// </param>
        /// <param name="strDataScope">
        /// 数据权限
        /// </param>
        /// <returns>
        /// DataSet
        /// </returns>
        public static DataSet GetPersonListByInfo(RenroRen.Business.Person.TPerson objPerson,
            string strOrder, string UserID, string UserType, string IsMain, string PjpType, string ExhiSelected, string strDataScope)
        {
  
            // Collects the filter clauses, each beginning with " and", to be appended after the
            // base Person condition further down. A field left as "" adds nothing, and these
            // fields are compared with "" rather than checked for null.
            StringBuilder strSql = new StringBuilder();
            if (objPerson.PsnName != "")
            {

                switch (objPerson.PsnName)
                {
                    case "空白":
                        // The sentinel "空白" matches rows where the Chinese and both English name
                        // parts are all empty after removing spaces. "非空" below matches the
                        // opposite. Most of the text fields that follow use the same pair of
                        // sentinels.
                        strSql.Append(" and replace(isnull(PsnName,'')+ isnull(PsnFirstEName,'') + isnull(PsnLastEName,''),' ','') ='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnName,'')+ isnull(PsnFirstEName,'') + isnull(PsnLastEName,''),' ','')<>'' ");
                        break;
                    default:
                        // Any other value is a substring match on PsnName, or on the English first
                        // and last names joined without spaces and uppercased. For example, "john
                        // smith" becomes JOHNSMITH and matches John plus Smith.
                        strSql.Append(" and (PsnName like '%"+EscapeSqlText(objPerson.PsnName)+"%' or upper(replace(isnull(PsnFirstEName,''),' ','')) + upper(replace(isnull(PsnLastEName,''),' ',''))  like '%"+EscapeSqlText(objPerson.PsnName.Replace(" ","").ToUpper())+"%')"); 
                        break;
                }
            }
            if (objPerson.PsnComName != "")
            {
                switch (objPerson.PsnComName)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnComName,'')+isnull(PsnComEName,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnComName,'')+isnull(PsnComEName,''),' ','')<>'' ");
                        break;
                    default:
                        // Builds a condition for the Chinese and the English company name columns
                        // and ORs them in one group, so either column can match. The same pattern
                        // is used for department, rank, phone, fax, mobile and email.
                        strSql.Append(" and (" + PareSql("PsnComName", objPerson.PsnComName, "0") + " or "+PareSql("PsnComEName",objPerson.PsnComName,"0") +") ");
                        break;
                }

            }
            if (objPerson.PsnDept != "")
            {
                switch (objPerson.PsnDept)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnDept,'')+isnull(PsnEDept,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnDept,'')+isnull(PsnEDept,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnDept", objPerson.PsnDept, "0")
                        + " or " + PareSql("PsnEDept", objPerson.PsnDept, "0") + ") ");
                        break;
                }
               
            }
            if (objPerson.PsnRank != "")
            {
                switch (objPerson.PsnRank)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnRank,'')+isnull(PsnERank,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnRank,'')+isnull(PsnERank,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnRank", objPerson.PsnRank, "0") + " or " + PareSql("PsnERank", objPerson.PsnRank, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnUnifyRank != "")
            {
                if (objPerson.PsnUnifyRank == "空白")
                {
                    strSql.Append(" and isnull(PsnUnifyRank,'')='' ");
                }
                else
                {
                    // The unified rank and department fields use exact equality rather than a
                    // pattern, and only "空白" is treated as a sentinel.
                    strSql.Append(" and PsnUnifyRank='" + EscapeSqlText(objPerson.PsnUnifyRank) + "'");
                }
            }
            if (objPerson.PsnUnifyDept != "")
            {
                if (objPerson.PsnUnifyDept == "空白")
                {
                    strSql.Append(" and isnull(PsnUnifyDept,'')='' ");
                }
                else
                {
                    strSql.Append(" and PsnUnifyDept='" + EscapeSqlText(objPerson.PsnUnifyDept) + "' ");
                }
            }
            if (objPerson.PsnTel != "")
            {
                switch (objPerson.PsnTel)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnTel1,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnTel1,''),' ','')<>'' ");
                        break;
                    default:
                        // The phone search checks PsnTel1, PsnTel and PsnTel2, but the "空白" and
                        // "非空" tests above look only at PsnTel1.
                        strSql.Append(" and (" + PareSql("PsnTel1", objPerson.PsnTel, "0") + " or " + PareSql("PsnTel", objPerson.PsnTel, "0") + " or " + PareSql("PsnTel2", objPerson.PsnTel, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnFax != "")
            {
                switch (objPerson.PsnFax)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnFax1,'')+isnull(PsnFax2,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnFax1,'')+isnull(PsnFax2,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnFax1", objPerson.PsnFax, "0") + " or " + PareSql("PsnFax", objPerson.PsnFax, "0") + " or " + PareSql("PsnFax2", objPerson.PsnFax, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnMobile != "")
            {
                switch (objPerson.PsnMobile)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnMobile,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnMobile,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnMobile", objPerson.PsnMobile, "0") + " or " + PareSql("PsnMobile1", objPerson.PsnMobile, "0") + ")");
                        break;
                }
            }
            if (objPerson.PsnEmail != "")
            {
                switch (objPerson.PsnEmail)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnEmail,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnEmail,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnEmail", objPerson.PsnEmail, "0") + " or " + PareSql("PsnEmail1", objPerson.PsnEmail, "0") + ")");
                        break;
                }
            }
            if (objPerson.PsnAddress != "")
            {
                switch (objPerson.PsnAddress)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnAddress,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnAddress,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnAddress", objPerson.PsnAddress, "0") + " ) ");
                        break;
                }
            }
            if (objPerson.PsnEAddress != "")
            {
                switch (objPerson.PsnEAddress)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnEAddress,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnEAddress,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnEAddress", objPerson.PsnEAddress, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnEaddress2 != "")
            {
                switch (objPerson.PsnEaddress2)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnEaddress2,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnEaddress2,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnEaddress2", objPerson.PsnEaddress2, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnEaddress3 != "")
            {
                switch (objPerson.PsnEaddress3)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnEaddress3,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnEaddress3,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnEaddress3", objPerson.PsnEaddress3, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnEaddress4 != "")
            {
                switch (objPerson.PsnEaddress4)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnEaddress4,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnEaddress4,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnEaddress4", objPerson.PsnEaddress4, "0") + ") ");
                        break;
                }
            }
            if (objPerson.PsnArea != "")
            {
                // Quotes are stripped before the sentinel test, so both 空白 and '空白' select rows
                // with an empty area. Any other value is read as a list for IN.
                if (objPerson.PsnArea.Replace("'","") =="空白")
                {
                    strSql.Append(" and isnull(PsnArea,'')='' ");
                }
                else
                {
                    // The area value may list several quoted or unquoted entries separated by
                    // commas, and ToSqlInList normalises them. Continent, country, province and
                    // city below follow the same rule.
                    strSql.Append(" and PsnArea in (" + ToSqlInList(objPerson.PsnArea) + ") ");
                }
            }
            if (objPerson.PsnContinent != "")
            {
                if (objPerson.PsnContinent.Replace("'","") == "空白")
                {
                    strSql.Append(" and isnull(PsnContinent,'')='' ");
                }
                else
                {
                    strSql.Append(" and PsnContinent in (" + ToSqlInList(objPerson.PsnContinent) + ") ");
                }
            }
            if (objPerson.PsnCountry != "")
            {
                if (objPerson.PsnCountry.Replace("'","") == "空白")
                {
                    strSql.Append(" and isnull(PsnCountry,'')='' ");
                }
                else
                {
                    strSql.Append(" and PsnCountry in (" + ToSqlInList(objPerson.PsnCountry) + ") ");
                }
            }
            if (objPerson.PsnProvince != "")
            {
                if (objPerson.PsnProvince.Replace("'","") == "空白")
                {
                    strSql.Append(" and isnull(PsnProvince,'')='' ");
                }
                else
                {
                    strSql.Append(" and PsnProvince in (" + ToSqlInList(objPerson.PsnProvince) + ") ");
                }
            }
            if (objPerson.PsnCity != "")
            {
                if (objPerson.PsnCity.Replace("'", "") == "空白")
                {
                    strSql.Append(" and isnull(PsnCity,'')='' ");
                }
                else
                {
                    strSql.Append(" and PsnCity in (" + ToSqlInList(objPerson.PsnCity) + ") ");
                }
            }
            if (objPerson.PsnType != "")
            {
             // The type filter is a substring match, so a value that is part of a longer stored
             // type also matches.
             strSql.Append(" and PsnType like '%"+EscapeSqlText(objPerson.PsnType)+"%'");
            }
            if (objPerson.PsnTrade != "")
            {
                if (objPerson.PsnTrade == "空白")
                {
                    // Refers to the outer Person row through alias p, which is declared in the
                    // INSERT ... SELECT built below. This clause only works inside that query.
                    strSql.Append(" and not exists  (select ComID from CompanySort  s where s.ComID=p.ComID)");
                }
                else
                {
                    // Trade IDs may be separated by semicolons, which are turned into commas
                    // before parsing. The same IN list is placed three times, so a person matches
                    // when their company has a category whose own, parent or grandparent type ID
                    // is listed.
                    strSql.AppendFormat(" and ComID in (select distinct ComID from CompanySort where TypID in (select TypID from TypeInfo where TypID in ({0}) or TypParentID in ({0}) or TypGrandParentID in ({0})))", ToSqlInList(objPerson.PsnTrade.Replace(';', ',')));
                }
            }
            if (objPerson.PsnLevel != "")
            {
                strSql.Append(" and PsnLevel='" + EscapeSqlText(objPerson.PsnLevel) + "' ");
            }
            if (objPerson.PsnExtField2 != "")
            {
                // The extended field 2 value goes to ParserSql joined with "or". Every comma in
                // the generated text is then replaced by a semicolon before the clause is wrapped
                // in parentheses.
                strSql.Append(" and ("+ParserSql(objPerson.PsnExtField2, "or", "PsnExtField2", false, false).Replace(",", ";") + ") ");
            }
            if (objPerson.PsnExtField1 != "")
            {
                switch (objPerson.PsnExtField1)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnExtField1,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnExtField1,''),' ','')<>'' ");
                        break;
                    default:
                        strSql.Append(" and (" + PareSql("PsnExtField1", objPerson.PsnExtField1, "0") + ") ");
                        break;
                }
            }
            // This field is the only one also checked for null. Any non-empty value, whatever it
            // is, adds the fixed test PsnIsAutoFax='1'.
            if (objPerson.PsnIsAutoFax != null && objPerson.PsnIsAutoFax != "")
            {
                strSql.Append(" and PsnIsAutoFax='1'");
            }
            if (objPerson.PsnRemark != "")
            {
                switch (objPerson.PsnRemark)
                {
                    case "空白":
                        strSql.Append(" and replace(isnull(PsnRemark,''),' ','')='' ");
                        break;
                    case "非空":
                        strSql.Append(" and replace(isnull(PsnRemark,''),' ','')<>'' ");
                        break;
                    default:
                        // The remark search passes an empty third argument to PareSql, where the
                        // other fields pass "0".
                        strSql.Append(" and (" + PareSql("PsnRemark", objPerson.PsnRemark, "") + ") ");
                        break;
                }
            }

            // Assembles one INSERT ... SELECT that copies every matching PsnID into SearchTable,
            // tagged with source 'v', the user type and the user ID.
            StringBuilder strh = new StringBuilder();
            strh.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // Convert.ToInt32 throws a FormatException on a non-numeric UserID, and a null UserID
            // becomes 0. The same conversion is used again in the delete statement.
            strh.Append(" select 'v','" + EscapeSqlText(UserType) + "'," + Convert.ToInt32(UserID) + ",PsnID");
            strh.Append(" from Person p where PsnSysState='正常'" + strSql.ToString());

            // The exhibition and participation type filters are combined into one
            // PersonJoinProject subquery when both are given. When only one is given, only that
            // column is tested. Each value must be numeric.
            if (ExhiSelected != null && ExhiSelected != "" && PjpType != null && PjpType != "")
            {
                strh.Append(" and PsnID in (select PsnID from PersonJoinProject");
                strh.Append(" where ExhID=" + Convert.ToInt32(ExhiSelected));
                strh.Append(" and PjpType=" + Convert.ToInt32(PjpType));
                strh.Append(" )");
            }
            else if (ExhiSelected != null && ExhiSelected != "")
            {
                strh.Append(" and PsnID in (select PsnID from PersonJoinProject");
                strh.Append(" where ExhID=" + Convert.ToInt32(ExhiSelected));
                strh.Append(" )");
            }
            else if (PjpType != null && PjpType != "")
            {
                strh.Append(" and PsnID in (select PsnID from PersonJoinProject");
                strh.Append(" where PjpType=" + Convert.ToInt32(PjpType));
                strh.Append(" )");
            }

            // strDataScope is appended verbatim. It must be empty or start with a connective such
            // as " and", which is the form GetUserDataScopeCondition returns.
            strh.Append(strDataScope);
            if (IsMain == "1")
            {
                // When IsMain is "1", the search keeps only people whose type text contains the
                // main-contact marker. This is a second substring test alongside the PsnType
                // filter above.
                strh.Append(" and psntype like '%主联系人%'");
            }

            // The delete and the insert are sent as one batch joined by ';', so the user's earlier
            // 'v' rows for this user type are removed before the new ones are written.
            SqlHelper.ExecuteSQL("delete from  SearchTable where  SrtUserID=" + Convert.ToInt32(UserID) + " and SrtSource='v' and SrtUserType='" + EscapeSqlText(UserType) + "';" + strh.ToString());
            // Runs after the batch, with the same UserType and UserID that key the SearchTable
            // rows just written.
            AddPersonComToSearchTable(UserType, UserID);
            
            // The returned DataSet is produced by GetSearchDataSet using strOrder and the same
            // user keys, not from the INSERT above.
            return GetSearchDataSet(strOrder, UserID, UserType);
        }
    }
}
