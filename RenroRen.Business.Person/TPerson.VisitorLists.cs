/*
 * Builds a per-user result set of person IDs (SrtSource 'v') or company IDs (SrtSource 'c') in the
 * shared SearchTable, which serves as a scratch list keyed by SrtUserID and SrtUserType. Each
 * search first deletes that user's earlier rows of the same source and then inserts fresh matches.
 * The matches come from SQL assembled by concatenating filter fragments; some methods pass
 * DbAutoUtil parameters collected in a values list instead. Most methods then call
 * AddPersonComToSearchTable and GetSearchDataSet, which read SearchTable, so they must run after
 * the insert. The two GetSearchDataSetPerjoin overloads return only a count, and
 * GenerateUnitListAndGetFirst returns a single company ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using BusinessWorkBench;

using RenroRen.Business.SYS;
using CommonBasic.Common;
using CommonBasic.Data;

namespace RenroRen.Business.Person
{
	#region TPerson
    public partial class TPerson:CommonBasic.Common.Entity
	{  
		#region  查找数据集
        /// <summary>
        /// Sends the delete and the insert as one batch, so the user's old 'v' rows are gone before
        /// the new matches go in. The returned DataSet holds a single count(*) row rather than
        /// person rows. The count covers only matched IDs whose Person row has PsnSysState '正常'.
        /// </summary>
        public static DataSet GetSearchDataSetPerjoin(string strOrder, string UserID, string UserType, TPersonJoin psj, string condition)
        {
            StringBuilder strSql = new StringBuilder();
            //---- 清空
            strSql.Append("delete from SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "' ");
            // Only PersonJoin rows with join type '预登记' that are not in state '删除' are taken.
            // distinct keeps one row per PsnID even when a person has several such joins.
            strSql.Append("insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID)");
            strSql.Append("select distinct 'v','" + UserType + "','" + UserID + "',PsnID from Personjoin where PsjSysstate!='删除' and PsjJoinType='预登记' ");
            // Name and company name are wrapped in % and match anywhere in the column. The fields
            // that follow are used as LIKE patterns exactly as given, so they match the whole
            // value unless the caller includes wildcards.
            if (psj.PsjName != string.Empty) strSql.Append(" and PsjName like '%" + EscapeLiteral(psj.PsjName) + "%' ");
            if (psj.PsjComName != string.Empty) strSql.Append(" and PsjComName like '%" + EscapeLiteral(psj.PsjComName) + "%' ");
            if (psj.PsjAddress != string.Empty)
                strSql.Append(" and PsjAddress like '" + EscapeLiteral(psj.PsjAddress) + "' ");
            if (psj.PsjTel != string.Empty) strSql.Append(" and PsjTel like '" + EscapeLiteral(psj.PsjTel) + "' ");
            if (psj.PsjEmail != string.Empty)
                strSql.Append(" and PsjEmail like '" + EscapeLiteral(psj.PsjEmail) + "' ");
            if (psj.PsjMobile != string.Empty)
                strSql.Append(" and PsjMobile like '" + EscapeLiteral(psj.PsjMobile) + "' ");
            if (psj.PsjRemark != string.Empty) strSql.Append(" and PsjRemark like '" + EscapeLiteral(psj.PsjRemark) + "' ");
            // A source of '空白' is treated like an empty one and adds no filter.
            if (psj.PsjSource != string.Empty && psj.PsjSource != "空白") strSql.Append(" and PsjSource='" + EscapeLiteral(psj.PsjSource) + "' ");
            // condition is appended unchanged after the built filters, so it must start with its
            // own " and " or be empty.
            strSql.Append(condition);
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSql.ToString());
            strSql = new StringBuilder();
            strSql.Append(" select count(*) from Person ");
            // TSearchTable.GetSearchResultSql supplies the subquery of this user's 'v' IDs that
            // are being counted here.
            strSql.Append(" where PsnSysState='正常' and PsnID in (" + TSearchTable.GetSearchResultSql(UserType, UserID, "v") + ")");
            return SqlHelper.ExecuteDataset(strSql.ToString());
        }

        /// <summary>
        /// 查找预登记人员
        /// </summary>
        public static DataSet GetSearchDataSetPerjoin(string strOrder, string UserID, string UserType)
        {
            // Inserts nothing. It only prunes the user's 'v' rows whose SrtSourceID no longer has
            // any PersonJoin row outside state '删除', and then returns the same single-row count as
            // the other overload.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            strSql.Append(" and not exists(select PsnID from PersonJoin p where p.PsnID = SearchTable.SrtSourceID and p.PsjSysState!='删除')");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSql.ToString());
            strSql = new StringBuilder();
            strSql.Append(" select count(*) from Person ");
            strSql.Append(" where PsnSysState='正常' and PsnID in (" + TSearchTable.GetSearchResultSql(UserType, UserID, "v") + ")");
            return SqlHelper.ExecuteDataset(strSql.ToString());
        }


        /// <summary>
        /// 根据参展单位ID查找参展人员
        /// </summary>
        public static DataSet GetSearchDataSetByunitname(string strOrder, string UserID, string UserType, string UnitID)
        {
            StringBuilder strSql = new StringBuilder();
            //---- 清空
            strSql.Append("delete from SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");

            // This first statement removes rows that no longer point to a Person in state '正常'. It
            // runs before the full clear at the later delete.
            strSql.Append(" and not exists(select PsnID from Person p where p.PsnID= SearchTable.SrtSourceID and p.PsnSysState='正常')");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSql.ToString());
            strSql = new StringBuilder();
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // UserID is placed without quotes here, so it must be numeric text, just as in the
            // delete statements.
            strSql.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID");
            strSql.Append(" from Person where PsnSysState='正常' ");
            if (UnitID != "")
            {
                // An empty UnitID adds no company filter, so every Person in state '正常' is
                // inserted.
                strSql.Append(" and ComID='" + EscapeLiteral(UnitID) + "'");
            }
            if (strOrder != "")
            {
                // strOrder is placed directly after "order by" and must be a valid column list for
                // Person.
                strSql.Append(" order by " + strOrder);
            }
            // Clears every 'v' row of this user immediately before the insert. Without this step
            // the old and new matches would mix.
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSql.ToString());

            // Runs after the insert because it works on the rows just stored. GetSearchDataSet
            // then reads the same rows back in strOrder order.
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);

        }

        public static DataSet GetVisitorListByTime(string group, string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSqlEx = new StringBuilder();
            StringBuilder strSqlPsj = new StringBuilder();
            bool SqlEx = false;
            // The list is wrapped in commas so that only a whole "0" item counts. For example,
            // "0,3" becomes ",0,3," and matches, while "10" becomes ",10," and does not. An empty
            // group never matches.
            if (("," + group + ",").IndexOf(",0,") >-1)
            {
                SqlEx = true;
            }
            if (group != "")
            {
                // CheckboxParser turns the group list into a PsjGroup condition. That condition is
                // appended after the PsjSysState test of the PersonJoin subquery.
                strSqlPsj.Append(CheckboxParser(group, "PsjGroup"));
                if (SqlEx)
                {
                    // Group 0 also selects people who have no PersonJoin row with a non-empty
                    // PsjGroup. These are added by the union below.
                    strSqlEx.Append(" and PsnID not in (select distinct PsnID from PersonJoin where PsjGroup<>'')");
                }
            }
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select distinct 'v','" + UserType + "'," + UserID + ",PsnID");
            strSQL.Append(" from Person where PsnSysState='正常' ");
            // strDataScope is appended raw after the state test, so it must begin with " and " or
            // be empty.
            strSQL.Append(strDataScope);
            strSQL.Append(" and PsnID in (select distinct PsnID ");
            strSQL.Append(" from PersonJoin where PsjSysState<>'删除'" + strSqlPsj.ToString());
            strSQL.Append(")");
            if (SqlEx)
            {
                // union removes duplicates, so a person who matches both halves is inserted once.
                strSQL.Append(" union ");
                strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID  ");
                strSQL.Append(" from Person where PsnSysState='正常'" + strSqlEx.ToString());
                strSQL.Append(strDataScope);
            }
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSQL.ToString());

            // Reads the rows just inserted, so it must follow the insert.
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);
        }
        /// <summary>
        /// 生成公司列表并获取排第一的公司ID
        /// </summary>
        public static string GenerateUnitListAndGetFirst(string ExhiIDList, string begintime, string endtime, string group, string oExhi, string Box, string strOrder, string UserID, string UserType)
        {
            StringBuilder strSqlPsj = new StringBuilder();
            // Box "1" limits the companies to those this user holds in UserDataBox under source
            // 'c'.
            if (Box == "1")
            {
                strSqlPsj.Append(" and ComID in (select UdbSourceID from UserDataBox where UdbSource='c' and UdbUserType='" + UserType + "' and UdbUserID=" + UserID + ")");
            }
            if (begintime != "")
            {
                // Both time bounds are inclusive and are compared as the literal text passed in.
                // An empty bound is skipped.
                strSqlPsj.Append(" and PsjCreateTime>='" + EscapeLiteral(begintime) + "' ");
            }
            if (endtime != "")
            {
                strSqlPsj.Append(" and PsjCreateTime<='" + EscapeLiteral(endtime) + "' ");
            }
            if (group != "")
            {
                strSqlPsj.Append(CheckboxParser(group, "PsjGroup"));
            }
            if (oExhi != "")
            {
                // ExhiParser is called only when oExhi is non-empty. An empty result from
                // ExhiParser adds no exhibition filter.
                string strExhi = ExhiParser(ExhiIDList);
                if (strExhi != "") strSqlPsj.Append(" and (" + strExhi + ") ");
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserID,SrtUserType,SrtSourceID) ");
            // In "and" mode a company must appear under at least as many distinct PsjPreExhID
            // values as there are items in ExhiIDList. The inner group by counts each
            // company/exhibition pair once. For example, with "3,5,8" the required count is 3, so
            // a company with joins under exhibitions 3 and 5 only gives 2 groups and is left out.
            if (oExhi == "and")
            {
                strSql.Append(" select 'c',"+UserID+",'"+UserType+"',ComID from ( ");
                strSql.Append(" select ComID from (");
                strSql.Append(" select ComID,");
                strSql.Append(" PsjPreExhID from PersonJoin where PsjSysState<>'删除' ");
                strSql.Append(strSqlPsj.ToString());
                strSql.Append(") as a  group by ComID,PsjPreExhID) as aa group by ComID ");
                strSql.Append(" having count(*)>="+ExhiIDList.Split(',').Length);
            }
            else
            {
                // Any other oExhi value, including empty, keeps every company with at least one
                // matching join.
                strSql.Append(" select distinct 'c',"+UserID+",'"+UserType+"',ComID ");
                strSql.Append(" from PersonJoin where PsjSysState<>'删除' ");
                strSql.Append(strSqlPsj.ToString());
            }

            // Only the user's 'c' rows are cleared, so the same user's 'v' results are left
            // untouched.
            SqlHelper.ExecuteSQL("delete from SearchTable where SrtSource='c' and  SrtUserType='" + UserType + "' and SrtUserID=" + UserID);
            SqlHelper.ExecuteSQL(strSql.ToString());
            // The first company by strOrder among the stored 'c' rows is returned. strOrder must
            // therefore name Company columns.
            string strSQL="select top 1 ComID from Company where ComID in (select SrtSourceID from SearchTable where SrtSource='c' and  SrtUserType='"+UserType+"' and SrtUserID="+UserID+") order by "+strOrder;
            return SqlHelper.ExecuteScalar(strSQL);
        }

        public static DataSet GetVisitorListByFull(string[] Items,string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSqlPsj = new StringBuilder();
            List<object> values = new List<object>();

            string strLength = "";
            // Each non-empty item must have the form "field,length". An item without a comma
            // throws when index 1 is read.
            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i] != "")
                {
                    string field = Items[i].Split(",".ToCharArray())[0];
                    string length = Items[i].Split(",".ToCharArray())[1];
                    // The field name goes through CheckColumnName before it is placed in the SQL.
                    // The length is added to values as a parameter.
                    strLength += " len(" + CheckColumnName(field) + ")>" + DbAutoUtil.Param(values, length) + " or";

                }
            }
            // Strips the trailing " or" left by the loop. For example, {"PsnName,2","PsnTel,6"}
            // yields " and ( len(PsnName)>p0 or len(PsnTel)>p1 ) ", where p0 and p1 stand for the
            // parameter tokens. With no usable items, no length filter is added.
            if (strLength.Trim() != "") strSqlPsj.Append(" and (" + strLength.TrimEnd('r', 'o') + ") ");

            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select distinct 'v','" + UserType + "'," + UserID + ",PsnID");
            strSQL.Append(" from Person where PsnSysState='正常'" + strSqlPsj.ToString());
            strSQL.Append(strDataScope);
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            // The values list is passed here so that the parameter tokens built in the loop
            // receive their values.
            DbAutoUtil.ExecuteSQL(strSQL.ToString(), values, "");

            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);
        }

        public static DataSet GetVisitorListByLink(string whereSql, string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select distinct 'v','" + UserType + "'," + UserID + ",a.PsnID as PsnID");
            // The where clause tests columns of b, so only persons with at least one LinkRecord
            // row in state '正常' qualify.
            strSQL.Append(" from Person a left join LinkRecord b on a.PsnID=b.PsnID");
            strSQL.Append(" where  b.LrdSysState='正常'");
            if (whereSql != "")
            {
                strSQL.Append(whereSql);
                // whereSql is appended raw and must start with " and ". strDataScope is applied
                // through the Person subquery only in this branch.
                strSQL.Append(" and a.PsnID in (select PsnID from Person where PsnSysstate='正常' " + strDataScope + ")");
            }
            else
            {
                // An empty whereSql forces an empty insert. The delete below still clears the
                // user's old rows, so the result comes back empty.
                strSQL.Append(" and 1=0 ");
            }
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSQL.ToString());

            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);
        }

        /// <summary>
        /// 获取基本问题结合业务问题查询的观众ListDataSet
        /// </summary>
        public static DataSet GetVisitorListByLinkQues(string Answer, string TskID, string QuesID, string strOrder, string UserID, string UserType, string strDataScope)
        {
            // Answer is a ';'-separated list of "QusID:AnsID:text" entries. Leading and trailing
            // semicolons are dropped first. Each entry needs all three parts. An empty Answer
            // gives one empty entry whose missing AnsID part throws.
            string[] Anss = Answer.TrimStart(';').TrimEnd(';').Split(';');

            string qus = "";
            StringBuilder strSqlPsj = new StringBuilder();
            List<object> values = new List<object>();
            for (int i = 0; i < Anss.Length; i++)
            {
                string[] va = Anss[i].Split(':');
                // Consecutive entries with the same QusID are ORed inside one subquery. A new
                // QusID closes the previous subquery with " ))" and opens another, so different
                // questions are ANDed. For example, "1:10:;1:11:x;2:20:" needs (answer 10, or
                // answer 11 with result text containing x) to question 1, and also answer 20 to
                // question 2. The same QusID appearing again later, not next to its first entry,
                // opens a separate ANDed subquery.
                if (va[0] != qus)
                {
                    if (qus != "")
                    {
                        strSqlPsj.Append(" ))");
                    }
                    strSqlPsj.Append(" and PsnID in ( select PsnID from PersonAnswers p left join AnswerAndQuestion a on a.PasID=p.PasID ");
                    strSqlPsj.Append(" where  QusID=" + DbAutoUtil.Param(values, va[0]) + " and (( AnsID=" + DbAutoUtil.Param(values, va[1]));
                    qus = va[0];
                }
                else
                {
                    strSqlPsj.Append(" or ( AnsID=" + DbAutoUtil.Param(values, va[1]));
                }
                // A non-empty third part also requires AaqResult to contain that text.
                if (va[2] != "")
                {
                    strSqlPsj.Append(" and AaqResult like '%" + EscapeLiteral(va[2]) + "%'");
                }
                strSqlPsj.Append(")");
            }
            // Closes the last open subquery. Every entry opens one "(" and closes it at the end of
            // the loop step, so only the subquery and group parentheses are left open here.
            strSqlPsj.Append(" ))");
            // Further limits the matches to persons with a LinkRecord on a task that belongs to
            // questionnaire QuesID and is also in the TskID list.
            strSqlPsj.AppendFormat(" and PsnID in (select PsnID from LinkRecord where TskID in (select TskID from Task where QtrID={0} and TskID in({1}))) ",DbAutoUtil.Param(values, QuesID),DbAutoUtil.ParamList(values, TskID));
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select distinct 'v','" + UserType + "'," + UserID + ",PsnID");
            strSQL.Append(" from Person where PsnSysState='正常'");
            strSQL.Append(strSqlPsj.ToString());
            strSQL.Append(strDataScope);
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            DbAutoUtil.ExecuteSQL(strSQL.ToString(), values, "");
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID,UserType);
        }
        /// <summary>
        /// 根据提填信息超链接查找
        /// </summary>
        public static DataSet GetVisitorListByLinkTy(string[] Links, string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSqlPsj = new StringBuilder();

            string Tsql = "";
            // Each entry has the form "fields:len1,len2", where fields is a comma list. Fields
            // within an entry are ORed, and separate entries are ANDed. An entry missing the ':'
            // or the second length throws on indexing.
            for (int i = 0; i < Links.Length; i++)
            {

                if (Links[i].Trim() != "")
                {
                    string fst = Links[i].Split(':')[0];//超链接至某字段
                    string scd = Links[i].Split(':')[1];//超链接提填信息长度

                    string[] fds = fst.Split(',');//超链接至某字段
                    string length1 = scd.Split(',')[0];//超链接提填信息长度1
                    string length2 = scd.Split(',')[1];//超链接提填信息长度2

                    Tsql += " ( ";

                    for (int j = 0; j < fds.Length; j++)
                    {
                        // PsnEName is replaced by the concatenation of the two English name
                        // columns. isnull keeps the concatenation from becoming NULL when one part
                        // is missing.
                        if (fds[j] == "PsnEName")//姓名由英文名和英文姓合并，并不是真实存在的字段
                        {
                            fds[j] = "isnull(PsnFirstEName,'')+isnull(PsnLastEName,'')";
                        }
                        // For PsnIf fields, length1 is used as the value to compare with equality
                        // rather than as a length.
                        if (fds[j].StartsWith("PsnIf"))
                        {
                            //如果是PsnIf开头的字段，则符合条件则pass，不是则continue
                            Tsql += " " + fds[j] + "=" + length1;
                        }
                        else
                        {
                            // A length of "0" means no bound on that side. For example,
                            // "PsnName:2,0" gives "( len(PsnName)>=2)" and "PsnName:0,5" gives "(
                            // len(PsnName)<=5)".
                            if (length1 != "0" || length2 != "0")
                            {
                                Tsql += " ( ";
                                if (length1 != "0")
                                {
                                    Tsql += "len(" + fds[j] + ")>=" + length1;
                                    if (length2 != "0")
                                    {
                                        Tsql += " and ";
                                    }
                                }
                                if (length2 != "0")
                                {
                                    Tsql += " len(" + fds[j] + ")<=" + length2;
                                }
                                Tsql += ")";
                            }
                        }
                        if (j < fds.Length - 1)
                        {
                            Tsql += " or ";
                        }
                    }
                    Tsql += ")";
                    Tsql += " and ";
                }
            }
            // Trim removes the trailing space, so TrimEnd then strips the final "and". Trimming
            // stops at the ")" that closes the last entry.
            Tsql = Tsql.Trim();
            if (Tsql != "")
            {
                Tsql = Tsql.TrimEnd('a', 'n', 'd');
                strSqlPsj.Append(" and " + Tsql + " ");
            }
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select distinct 'v','" + UserType + "'," + UserID + ",PsnID");
            strSQL.Append(" from Person where PsnSysState='正常'" + strSqlPsj.ToString());
            strSQL.Append(strDataScope);
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSQL.ToString());

            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID,UserType);
        }

        public static DataSet GetVisitorListByExhiQa(string Answer, string QuesID, string strOrder, string UserID, string UserType, string strDataScope)
        {
            // Parses Answer in the same way as GetVisitorListByLinkQues, with the same grouping of
            // consecutive QusID entries. It does not add the task restriction.
            string[] Anss = Answer.TrimStart(';').TrimEnd(';').Split(';');

            string qus = "";
            StringBuilder strSqlPsj = new StringBuilder();
            List<object> values = new List<object>();
            for (int i = 0; i < Anss.Length; i++)
            {

                string[] va = Anss[i].Split(':');
                if (va[0] != qus)
                {
                    if (qus != "")
                    {
                        strSqlPsj.Append(" ))");
                    }
                    strSqlPsj.Append(" and PsnID in ( select PsnID from PersonAnswers p left join AnswerAndQuestion a on a.PasID=p.PasID ");
                    strSqlPsj.Append(" where  QusID=" + DbAutoUtil.Param(values, va[0]) + " and (( AnsID=" + DbAutoUtil.Param(values, va[1]));
                    qus = va[0];
                }
                else
                {
                    strSqlPsj.Append(" or ( AnsID=" + DbAutoUtil.Param(values, va[1]));
                }
                if (va[2] != "")
                {
                    strSqlPsj.Append(" and AaqResult like '%" + EscapeLiteral(va[2]) + "%'");
                }
                strSqlPsj.Append(")");

            }
            strSqlPsj.Append(" ))");
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select distinct 'v','" + UserType + "'," + UserID + ",PsnID");
            strSQL.Append(" from Person where PsnSysState='正常'");
            strSQL.Append(strSqlPsj.ToString());
            strSQL.Append(strDataScope);
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            DbAutoUtil.ExecuteSQL(strSQL.ToString(), values, "");

            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);
        }


        /// <summary>
        /// 通过预登记人员ID查找人员
        /// </summary>
        /// <param name="ExhID">展会ID列表</param>
        /// <param name="strOrder">排序方式</param>
        public static DataSet GetPersonListFromReg(string ExhID, string strOrder, string UserID, string UserType)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID  ");
            // ExhID is placed inside in(...) as given, so it must be a comma list of IDs. Only
            // joins of type '预登记' that are not in state '删除' count. The Person state is not
            // checked here.
            strSQL.Append(" from Person  where PsnID in (select PsnID from personjoin where psjpreexhid in (" + ExhID + ") and psjjointype='预登记' and psjSysState<>'删除')");

            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSQL.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);
        }

        public static DataSet GetPersonListFromAtrJoin(string ExhID, string strOrder, string UserID, TActor objAtr, string UserType)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID  ");
            // Selects contacts whose join type is '展商' and whose psjtype contains '联系人', under the
            // given exhibitions.
            strSql.Append(" from Person  where PsnID in (select PsnID from personjoin where psjpreexhid in (" + ExhID + ") and psjjointype='展商' and psjtype like '%联系人%'");
            if (objAtr.AtrID != "")
            {
                // The three closing parentheses end the Actor, PersonJoin and Person subqueries in
                // turn. objAtr.AtrID is placed raw as a comma list.
                strSql.Append(" and ComID in (select ComID from Actor where ExhID in (" + ExhID + ") and AtrID in (" + objAtr.AtrID + "))) ");
            }
            else
            {
                // When AtrID is empty, the actors are taken from SearchTable rows with source 'e'
                // and user type 'u' for this UserID. Those rows must have been filled by an
                // earlier search, or nothing matches.
                strSql.Append(" and ComID in (select ComID from Actor where ExhID in (" + ExhID + ") and AtrID in (select SrtSourceID from SearchTable where SrtUserType='u' and SrtSource='e' and SrtUserID=" + UserID + "))) ");
            }
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSql.ToString());

            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);

        }

        /// <summary>
        /// 按职位查询
        /// </summary>
        public static DataSet GetVisitorListBySpot(string position, string whereSql, string ExhiIDList, string oExhi, string Box, string strOrder, bool ShowCurrentInfo, string UserID, string UserType)
        {
            string strSqlPsj = "";
            string strFiled = " PsnID ";
            // ShowCurrentInfo stores PsjID values in the SrtSourceID column in place of person
            // IDs. This applies only in the non-"and" branch below.
            if (ShowCurrentInfo)
            {
                strFiled = " PsjID as PsnID ";
            }

            //职位 or 关系 
            if (position != "")
            {
                // The ';'-separated positions become SalPosition equalities ORed in one
                // parenthesis and ANDed onto whereSql. whereSql must already be empty or start
                // with " and ".
                string[] positions = position.Split(';');
                whereSql += " and (";
                for (int i = 0; i < positions.Length; i++)
                {
                    if (i == 0) whereSql += " SalPosition='" + EscapeLiteral(positions[i]) + "'";
                    else whereSql += " or SalPosition='" + EscapeLiteral(positions[i]) + "'";

                }
                whereSql += ")";
            }
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            if (whereSql == "")
            {
                // With no condition at all, an empty insert is built. The user's old rows are
                // still deleted, so the result is empty.
                strSQL.Append("select 'v','" + UserType + "'," + UserID + ",PsnID from Person where 1=0");
            }
            else
            {
                strSqlPsj = "";
                if (Box == "1")
                {
                    strSqlPsj += " and PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID, UserType, "v") + ")";
                }
                if (oExhi != "")
                {
                    // Adds an exhibition filter on the SpotArrival side through ParserSql. It also
                    // adds one on the PersonJoin side through ExhiParser.
                    whereSql += " and (" + ParserSql(ExhiIDList, "or", "PsnExhIDs", true, false) + ")";
                    string strExhiIDListPsj = ExhiParser(ExhiIDList);
                    if (strExhiIDListPsj != "") strSqlPsj += " and (" + strExhiIDListPsj + ") ";
                }
                // Joins the two sides by visitor card. Only PersonJoin rows whose PsjVisitorCard
                // appears in a SpotArrival row that meets whereSql pass.
                strSqlPsj += " and PsjVisitorCard in (select SalVisitorCard from SpotArrival where 1=1 " + whereSql + ")";

                // "and" mode applies only when more than one exhibition is listed. A person must
                // then appear under at least that many distinct PsjPreExhID values, counted as in
                // GenerateUnitListAndGetFirst. This branch always stores PsnID and ignores
                // strFiled.
                if (oExhi == "and" && ExhiIDList.Split(',').Length > 1)
                {
                    strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID from ( ");
                    strSQL.Append(" select PsnID from ( ");
                    strSQL.Append(" select PsnID,PsjPreExhID from PersonJoin ");
                    strSQL.Append(" where PsjSysState<>'删除' " + strSqlPsj + ") as a ");
                    strSQL.Append(" group by PsnID,PsjPreExhID) as aa group by PsnID ");
                    strSQL.Append(" having count(*)>=" + ExhiIDList.Split(',').Length);
                }
                else
                {
                    strSQL.Append(" select distinct 'v','" + UserType + "'," + UserID + ",");
                    strSQL.Append(strFiled);
                    strSQL.Append(" from PersonJoin where PsjSysState<>'删除'" + strSqlPsj);
                }
            }
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="
                + UserID + " and SrtUserType='" + UserType + "'");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSQL.ToString());

            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);
        }

        /// <summary>
        /// Doubles each single quote so the value stays one SQL string literal. For example, O'Neil
        /// becomes O''Neil. null is returned as null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
		#endregion  成员方法
	}
	#endregion
}
