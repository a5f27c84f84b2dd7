/*
 * Adds person-list operations to the partial TPerson class: merging rows into a text template,
 * granting and revoking staff visibility, and filling the per-user SearchTable from several
 * filters. MergeTemplate works only on the DataSet it is given plus a Dict lookup. The other
 * methods build SQL strings, escaping text with ToSqlLiteral and validating numeric lists with
 * ToSqlIdList before any statement runs. Each filter method follows the same order: delete this
 * user's 'v' rows from SearchTable, insert the matching PsnIDs, call AddPersonComToSearchTable,
 * then return GetSearchDataSet. Grant and revoke edit a semicolon-delimited staff ID list in
 * PsnVisibility and write an operation log when the update result is not negative.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using CommonBasic.Common;
using CommonBasic.Data;
using RenroRen.Business.Common;
using RenroRen.Business.Sys.Log;

namespace RenroRen.Business.Person
{
    public partial class TPerson : Entity
    {
        #region  合并模板
        /// <summary>
        /// Writes a merged text for each row into a new ReturnInfo column. Placeholders take the
        /// form $Column$: those whose column has a '链接域' Dict entry become links, and the rest
        /// become plain escaped values. Returns false if the first table has no columns or the Dict
        /// query returns null, and true otherwise, even when no Dict entries match.
        /// </summary>
        public static bool MergeTemplate(DataSet dsSource, string strTemplate, string strCon)
        {
            string strFields = "";
            foreach (DataColumn dc in dsSource.Tables[0].Columns)
            {
                strFields = strFields + "," + dc.ColumnName;
            }
            // A table with no columns returns false before the DataSet is changed.
            if (strFields == "")
                return false;
            // The column is added before the Dict query, so it remains even if the method then
            // returns false. Calling the method a second time on the same DataSet fails, because
            // Columns.Add throws DuplicateNameException for an existing name.
            dsSource.Tables[0].Columns.Add("ReturnInfo", typeof(string));
            strFields = strFields.Substring(1);
            // Substring(1) drops the leading comma, and the comma replacement turns the list into
            // quoted items. For example, columns PsnName,PsnEmail become in
            // ('PsnName','PsnEmail').
            string strDatSql = "select DctName,DctCode from Dict where DctType='链接域' and DctName in ('" + ToSqlLiteral(strFields).Replace(",", "','") + "')";
            DataSet dsDat = CommonFunction.GetSqlDataSet(strDatSql, strCon);
            if (dsDat == null)
                return false;
            foreach (DataRow dr in dsSource.Tables[0].Rows)
            {
                string strT = strTemplate;
                foreach (DataRow drDat in dsDat.Tables[0].Rows)
                {
                    string strON = drDat["DctName"].ToString();
                    string strNN = drDat["DctCode"].ToString();
                    // The lookup checks the original template, so Dict entries with no placeholder
                    // in it are skipped for every row.
                    if (strTemplate.IndexOf("$" + strON + "$") > -1)
                    {
                        // The regex captures the text between "($" and "$)" in the Dict code. For
                        // example, a code containing ($PsnID$) yields PsnID, and that token is
                        // replaced with the row's PsnID value, such as 42. strNN is re-read from
                        // the Dict row on each pass, so one row's substitutions never carry over
                        // to the next.
                        Regex reg = new Regex(@"(?<=\(\$)[^\$]*(?=\$\))");
                        for (Match mch = reg.Match(strNN); mch.Success; mch = mch.NextMatch())
                        {
                            string strR = mch.Value.ToString();
                            if (dsSource.Tables[0].Columns.Contains(strR))
                            {
                                // Values are URL-escaped with Uri.EscapeDataString, so a space
                                // becomes %20. Tokens that name no column are removed.
                                strNN = strNN.Replace("($" + strR + "$)", Uri.EscapeDataString(dr[strR].ToString()));
                            }
                            else
                            {
                                strNN = strNN.Replace("($" + strR + "$)", "");
                            }
                        }
                        // The link text is XML-escaped by SecurityElement.Escape, so characters
                        // such as < and & become entities, while the built code goes into href as
                        // it is.
                        strT = strT.Replace(("$" + strON + "$"), "<a href=\"" + strNN + "\" target=\"_blank\">" + System.Security.SecurityElement.Escape(dr[strON].ToString()) + "</a>");
                    }
                }
                // This loop must run after the link loop. Every Dict name is also a column name,
                // so running it first would turn those placeholders into plain text and the links
                // would never be inserted. ReturnInfo is a column here and still holds DBNull, so
                // $ReturnInfo$ becomes an empty string.
                foreach (DataColumn dc in dsSource.Tables[0].Columns)
                {
                    strT = strT.Replace(("$" + dc.ColumnName + "$"), System.Security.SecurityElement.Escape(dr[dc.ColumnName].ToString()));
                }
                dr["ReturnInfo"] = strT;
            }
            return true;
        }
        #endregion

        private static string ToSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Validates a comma-separated list of integers and returns it unchanged. Null or empty
        /// input passes through as is. For example, "1, 2,3" passes, while "1,a" and "1,,2" throw
        /// ArgumentException, because an empty item doesn't parse as long.
        /// </summary>
        private static string ToSqlIdList(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            foreach (string item in value.Split(','))
            {
                long n;
                if (!long.TryParse(item.Trim(), out n))
                    throw new ArgumentException("Invalid numeric value: " + value);
            }
            return value;
        }

        /// <summary>
        /// Writes the current PsnBBsID into PsnBBSID for the row whose psnid equals PsnID. Both
        /// values are inserted unquoted, so they must render as SQL numbers. Returns ExecuteSQL's
        /// result.
        /// </summary>
        public int UpDateByBBsID()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" update person ");
            strSql.Append(" set PsnBBSID=" + PsnBBsID);
            strSql.Append(" where psnid=" + PsnID);
            return SqlHelper.ExecuteSQL(strSql.ToString());
        }

        #region 分配人员给某工作人员

        /**//// <summary>
        /// 分配人员给某工作人员
        /// </summary>
        /// <param name="StfID">工作人员</param>
        /// <param name="SourceIDList">分配对象ID串</param>
        /// <param name="UserId">分配人</param>
        /// <returns></returns>
        public static int GrantPersonToUser(string StfID, string SourceIDList, string UserId)
        {
            // ToSqlIdList runs while the SQL is being built, so an invalid ID list throws before
            // anything executes and before any log is written.
            StringBuilder strSql = new StringBuilder();
            string strStf = ToSqlLiteral(StfID);
            // PsnVisibility holds staff IDs wrapped in semicolons. A null or empty list becomes
            // ";7;", and an existing ";3;" becomes ";3;7;" when granting 7.
            strSql.Append(" Update Person set PsnVisibility=(case isnull(PsnVisibility,'') when '' then ';" + strStf + ";' else PsnVisibility+'" + strStf + ";' end)");
            strSql.Append(" where PsnID in (" + ToSqlIdList(SourceIDList) + ")");
            // Rows that already contain ";ID;" are skipped, so granting twice never duplicates an
            // ID.
            strSql.Append(" and isnull(PsnVisibility,'') not like '%;" + strStf + ";%'");
            int result = SqlHelper.ExecuteSQL(strSql.ToString());
            // The log stores the full SQL text together with the acting user.
            if (result > -1)
            {
                //添加分配记录
                TOperationLog.SaveLog("数据分配", "将所选的人员分配给指定的工作人员", strSql.ToString(), UserId);
            }
            return result;
        }
        #endregion

        #region 从某工作人员中撤销分配人员

        /**//// <summary>
        /// 从某工作人员中撤销分配人员
        /// </summary>
        /// <param name="StfID">工作人员</param>
        /// <param name="SourceIDList">分配对象ID串</param>
        /// <param name="UserId">分配人</param>
        /// <returns></returns>
        public static int RevokePerson(string StfID, string SourceIDList, string UserId)
        {
            StringBuilder strSql = new StringBuilder();
            string strStf = ToSqlLiteral(StfID);
            // A list that is exactly ";7;" becomes '' rather than ";", matching the empty form
            // that the grant checks for. Otherwise the ID is collapsed out of the list, so
            // ";3;7;9;" revoking 7 becomes ";3;9;".
            strSql.Append(" Update Person set PsnVisibility=(case PsnVisibility when ';" + strStf + ";' then '' else replace(PsnVisibility, ';" + strStf + ";',';') end)");
            strSql.Append(" where PsnID in (" + ToSqlIdList(SourceIDList) + ")");
            // Only rows whose list contains ";ID;" are touched.
            strSql.Append(" and isnull(PsnVisibility,'') like '%;" + strStf + ";%'");
            int result = SqlHelper.ExecuteSQL(strSql.ToString());
            if (result > -1)
            {
                //添加分配记录
                TOperationLog.SaveLog("数据分配", "将所选的人员从指定的工作人员中撤销分配", strSql.ToString(), UserId);
            }
            return result;
        }
        #endregion

        #region 指定工作人员的分配记录数

        /**//// <summary>
        /// 指定工作人员的分配记录数
        /// </summary>
        /// <param name="StfID">工作人员ID</param>
        /// <returns></returns>
        public static string GetStuffPersonCount(string StfID)
        {
            // Counts people whose visibility list contains ";ID;". The delimiters keep ID 7 from
            // matching inside 17. Returns the scalar as SqlHelper gives it.
            return SqlHelper.ExecuteScalar(" select count(*) from Person where isnull(PsnVisibility,'') like '%;" + ToSqlLiteral(StfID) + ";%'");
        }
        #endregion

        #region 按参加次数过滤观众

        /// <summary>
        /// Collects visible people, in the normal state, who attended between NumberS and NumberB
        /// of the listed exhibitions, and stores them as this user's 'v' rows in SearchTable.
        /// </summary>
        public static DataSet GetPersonListByJoinNum(string NumberS, string NumberB, string CurrentExhiID,
            string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSql = new StringBuilder();
            string strUserType = ToSqlLiteral(UserType);
            // UserID must be numeric because it is written unquoted, both as an inserted value and
            // in the delete filter.
            string strUserID = ToSqlIdList(UserID);
            //准备参展名单
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select 'v','" + strUserType + "'," + strUserID + ",PsnID ");
            strSql.Append(" from Person ");
            strSql.Append(" where PsnSysState='正常'");
            // strDataScope is appended raw after a condition, so it must be empty or begin with a
            // connective such as " and".
            strSql.Append(strDataScope);
            strSql.Append(" and PsnID in ( select PsnID from (");
            // The inner group by collapses repeat joins to the same exhibition, so the outer
            // count(*) counts distinct exhibitions per person, not join rows.
            strSql.Append(" select PsnID,PsjPreExhID from PersonJoin ");
            strSql.Append(" where PsjSysState!='删除' and PsjJoinType='现场观众'");
            strSql.Append(" and PsjPreExhID in (" + ToSqlIdList(CurrentExhiID) + ") ");
            strSql.Append(" group by PsnID,PsjPreExhID) as aa ");
            strSql.Append(" group by PsnID ");
            strSql.Append(" having ");
            // With NumberS "2" and NumberB "3" the clause is having count(*)>=2 and count(*)<=3.
            // With only NumberB "3" it is count(*)<=3, and with only NumberS "2" there is no upper
            // bound.
            if (NumberS != "")
            {
                strSql.Append(" count(*)>=" + ToSqlIdList(NumberS));
                if (NumberB != "")
                {
                    strSql.Append(" and count(*)<=" + ToSqlIdList(NumberB));
                }
            }
            else
            {
                strSql.Append(" count(*)<=" + ToSqlIdList(NumberB));
            }
            strSql.Append(")");
            // The old rows are deleted before the insert, so the new result replaces the user's
            // previous one. All validation happens while the SQL is built, so a bad ID throws
            // before this delete runs.
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + strUserID + " and SrtUserType='" + strUserType + "'");
            SqlHelper.ExecuteSQL(strSql.ToString());
            // This call receives the raw UserType and UserID, not the escaped copies used above.
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet("", UserID, UserType);
        }

        #endregion

        #region 发送任务过滤

        /// <summary>
        /// Selects people, in the normal state, linked to an EmailUnSubscribe record for the task's
        /// LinkRecords. Here tskID goes through ToSqlIdList and is written unquoted, unlike the
        /// quoted tskID in the methods below.
        /// </summary>
        public static DataSet GetPersonListByTaskEmailUnSubscribe(string tskID,
            string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSql = new StringBuilder();
            string strUserType = ToSqlLiteral(UserType);
            string strUserID = ToSqlIdList(UserID);
            //准备参展名单
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select 'v','" + strUserType + "'," + strUserID + ",PsnID ");
            strSql.Append(" from Person ");
            strSql.Append(" where PsnSysState='正常'");
            strSql.Append(strDataScope);
            strSql.Append(" and PsnID in ( ");
            strSql.Append(" select PsnID from LinkRecord lrd inner join EmailUnSubscribe eus on lrd.LrdID=eus.LrdID where TskID=" + ToSqlIdList(tskID));
            strSql.Append(")");
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + strUserID + " and SrtUserType='" + strUserType + "'");
            SqlHelper.ExecuteSQL(strSql.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet("", UserID, UserType);
        }

        /// <summary>
        /// Follows the task's LinkRecords to MonitorRecord rows with MrdOperate 'o', then through
        /// PersonJoin to PsnID.
        /// </summary>
        public static DataSet GetPersonListByTaskEmailOpenCount(string tskID,
            string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSql = new StringBuilder();
            string strUserType = ToSqlLiteral(UserType);
            string strUserID = ToSqlIdList(UserID);
            //准备参展名单
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select 'v','" + strUserType + "'," + strUserID + ",PsnID ");
            strSql.Append(" from Person ");
            strSql.Append(" where PsnSysState='正常'");
            strSql.Append(strDataScope);
            strSql.Append(" and PsnID in ( ");
            strSql.Append(string.Format("select psnid from personjoin where psjid in(select psjid from MonitorRecord where LrdID in (select LrdID from LinkRecord l where l.TskID='{0}') and MrdOperate='o')", ToSqlLiteral(tskID)));
            strSql.Append(")");
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + strUserID + " and SrtUserType='" + strUserType + "'");
            SqlHelper.ExecuteSQL(strSql.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet("", UserID, UserType);
        }
        /// <summary>
        /// Takes people whose LinkRecord for the task has LrdResult '待联络' or '已联络'.
        /// </summary>
        public static DataSet GetPersonListByTaskEmailSuccessCount(string tskID,
            string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSql = new StringBuilder();
            string strUserType = ToSqlLiteral(UserType);
            string strUserID = ToSqlIdList(UserID);
            //准备参展名单
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select 'v','" + strUserType + "'," + strUserID + ",PsnID ");
            strSql.Append(" from Person ");
            strSql.Append(" where PsnSysState='正常'");
            strSql.Append(strDataScope);
            strSql.Append(" and PsnID in ( ");
            strSql.Append(string.Format("select psnid from LinkRecord s where s.TskID='{0}' and s.LrdResult in ('待联络','已联络')", ToSqlLiteral(tskID)));
            strSql.Append(")");
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + strUserID + " and SrtUserType='" + strUserType + "'");
            SqlHelper.ExecuteSQL(strSql.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet("", UserID, UserType);
        }

        /// <summary>
        /// Same chain as the open-count filter, but for MonitorRecord rows with MrdOperate '预登记'.
        /// </summary>
        public static DataSet GetPersonListByTaskEmailPreRegistCount(string tskID,
            string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSql = new StringBuilder();
            string strUserType = ToSqlLiteral(UserType);
            string strUserID = ToSqlIdList(UserID);
            //准备参展名单
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select 'v','" + strUserType + "'," + strUserID + ",PsnID ");
            strSql.Append(" from Person ");
            strSql.Append(" where PsnSysState='正常'");
            strSql.Append(strDataScope);
            strSql.Append(" and PsnID in ( ");
            strSql.Append(string.Format("select psnid from personjoin where psjid in(select psjid from MonitorRecord where LrdID in (select LrdID from LinkRecord l where l.TskID='{0}') and MrdOperate='预登记')", ToSqlLiteral(tskID)));
            strSql.Append(")");
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + strUserID + " and SrtUserType='" + strUserType + "'");
            SqlHelper.ExecuteSQL(strSql.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet("", UserID, UserType);
        }
        /// <summary>
        /// Uses where 1=1 instead of PsnSysState='正常', so this filter includes people in any state
        /// who have a LinkRecord for the task.
        /// </summary>
        public static DataSet GetPersonListByTaskEmailTskCount(string tskID,
            string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSql = new StringBuilder();
            string strUserType = ToSqlLiteral(UserType);
            string strUserID = ToSqlIdList(UserID);
            //准备参展名单
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select 'v','" + strUserType + "'," + strUserID + ",PsnID ");
            strSql.Append(" from Person ");
            strSql.Append(" where 1=1 ");
            strSql.Append(strDataScope);
            strSql.Append(" and PsnID in ( ");
            strSql.Append(string.Format("select psnid from linkrecord where tskid='{0}'",ToSqlLiteral(tskID)));
            strSql.Append(")");
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + strUserID + " and SrtUserType='" + strUserType + "'");
            SqlHelper.ExecuteSQL(strSql.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet("", UserID, UserType);
        }
        /// <summary>
        /// Selects people with an email-task LinkRecord that has a click on the given ElkID. There
        /// is no PsnSysState filter, and strDataScope is appended after the closing parenthesis, so
        /// it applies to the outer Person query.
        /// </summary>
        public static DataSet GetPersonListByEmailLinkClick(string strElkID,
            string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSql = new StringBuilder();
            string strUserType = ToSqlLiteral(UserType);
            string strUserID = ToSqlIdList(UserID);
            //准备参展名单
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select 'v','" + strUserType + "'," + strUserID + ",PsnID ");
            strSql.Append(" from Person where psnid in (select distinct PsnID from LinkRecord l ");
            strSql.Append(" inner join EmailLinkClick c on c.LrdID=l.LrdID ");
            strSql.Append(" where TskType='email' and ElkID=" + ToSqlIdList(strElkID) + ")");
            strSql.Append(strDataScope);
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + strUserID + " and SrtUserType='" + strUserType + "'");
            SqlHelper.ExecuteSQL(strSql.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet("", UserID, UserType);
        }
        #endregion
    }
}
