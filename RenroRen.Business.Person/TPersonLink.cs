/*
 * Maps the PersonLink table, contact records that tie a person to a target OjaID with reach,
 * intent and confirmation flags, and adds queries built on it. The public string fields act both
 * as loaded values and as optional filters: query methods append one and-clause per non-null field
 * after where 1=1. The block for target, flags, plan-time range and owner is repeated in GetList,
 * GetLinkRecordCount, GetComLinkList, GetPersonLikList and DeleteQueryRecords, so changing one
 * filter needs the same edit in each. GetPersonLikList also refreshes the caller's rows in
 * SearchTable before returning results. Static helpers copy people in from a task or a supplied
 * SQL text, read labels, owners and stored SQL, and delete by id list.
 */
using System;
using System.Data;
using CommonBasic.Common;
using CommonBasic.Data;
using System.Linq;
using System.Text;

namespace RenroRen.Business.Person
{
    /// <summary>
    /// TPersonLink:联系人联络记录表(PersonLink)
    /// </summary>
    public class TPersonLink : Entity
    {
        #region "属性"

        public string PlkID;    //自动编号
        public string PsnID;    //人员ID
        public string OjaID;    //联络目标ID
        public string PlkIfReach;    //联络状态
        public string PlkIfConnected;    //联络描述
        public string PlkIntent;    //意向报名
        public string PlkIfConfirm ;    //确认报名
        public string PlkReply;    //反馈信息
        public string PlkAnswer;    //调查问题答案
        public string PlkSysstate;    //记录状态
        public string PlkCreatorID;    //创建人
        public string PlkCreateTime;    //创建时间
        public string PlkOwnerID;    //任务所有人ID
        /// <summary>
        /// QueryBeginTime and QueryEndTime are not mapped columns; they bound PlkPlanTime
        /// inclusively in the filtering queries.
        /// </summary>
        public string QueryBeginTime;
        public string QueryEndTime;
        /// <summary>
        /// In GetComLinkList and GetPersonLikList this value is matched as one whole item of the
        /// semicolon-separated PlkLabel column.
        /// </summary>
        public string PlkLabel;  //标签
        #endregion

        #region "构造"

        /// <summary>
        /// 联系人联络记录表:PersonLink
        /// </summary>
        public TPersonLink()
        {
            InitializeObj();
        }

        public TPersonLink(string TableEName)
        {
            InitializeObj();
        }

        /// <summary>
        /// 初始化,从表PersonLink获取映像
        /// </summary>
        public void InitializeObj()
        {
            this.TableName = "PersonLink";
            StringBuilder strSql = new StringBuilder();
            // Has fourteen entries, with PlkID the only PSQLMV one. QueryBeginTime and
            // QueryEndTime have no entry because they are only used as filter inputs.
            strSql.Append("PlkID,PersonLink,PlkID,,,,自动编号,int,PSQLMV,,;");
            strSql.Append("PsnID,PersonLink,PsnID,,,,人员ID,int,QLMV,,;");
            strSql.Append("OjaID,PersonLink,OjaID,,,,联络目标ID,int,QLMV,,;");
            strSql.Append("PlkOwnerID,PersonLink,PlkOwnerID,,,,任务所有人ID,int,QLMV,,;");
            strSql.Append("PlkIfReach,PersonLink,PlkIfReach,,,,联络状态,bit,QLMV,,;");
            strSql.Append("PlkIfConnected,PersonLink,PlkIfConnected,,,,联络描述,bit,QLMV,,;");
            strSql.Append("PlkIntent,PersonLink,PlkIntent,,,,意向报名,bit,QLMV,,;");
            strSql.Append("PlkIfConfirm ,PersonLink,PlkIfConfirm ,,,,确认报名,bit,QLMV,,;");
            strSql.Append("PlkReply,PersonLink,PlkReply,,,,反馈信息,nvarchar,QLMV,,;");
            strSql.Append("PlkAnswer,PersonLink,PlkAnswer,,,,调查问题答案,nvarchar,QLMV,,;");
            strSql.Append("PlkSysstate,PersonLink,PlkSysstate,,,,记录状态,nvarchar,QLMV,,;");
            strSql.Append("PlkCreatorID,PersonLink,PlkCreatorID,,,,创建人,int,QLMV,,;");
            strSql.Append("PlkCreateTime,PersonLink,PlkCreateTime,,,,创建时间,datetime,QLMV,,;");
            strSql.Append("PlkLabel,PersonLink,PlkLabel,,,,联络标签,nvarchar,QLMV,,;");

            this.DatabaseColVsFieldName = strSql.ToString();  //定义数据库字段和对象属性之间的对应字符串；格式：对象属性,表,字段名;
            this.IdColumnName = "PlkID";   //标识字段名
        }

        #endregion

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated id list into quoted, escaped SQL literals; for example, " 1,
        /// 2,3" gives '1','2','3'. Items are trimmed but not dropped, so an empty string or a
        /// trailing comma yields a '' item. Null returns null.
        /// </summary>
        private static string QuoteIdList(string ids)
        {
            if (ids == null) return null;
            return string.Join(",", ids.Split(',').Select(id => "'" + EscapeSql(id.Trim()) + "'"));
        }

        #region "需重载"
        /// <summary>
        /// 获取一条记录；执行前先定义条件项
        /// </summary>
        public void GetOne()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  ");
            strSql.Append("	PlkID,PsnID,OjaID,PlkIfReach,PlkOwnerID,PlkIfConnected,PlkIntent,PlkIfConfirm,PlkReply,PlkAnswer,PlkSysstate,PlkCreatorID, Convert(Char(10),PlkCreateTime,120) as PlkCreateTime");
            strSql.Append(" from PersonLink");
            strSql.Append(" where  1=1 ");
            // Only PlkID filters here. PlkLabel is neither selected nor assigned, so GetOne leaves
            // it as it was.
            if (PlkID != null) strSql.Append("	and PlkID = '" + EscapeSql(PlkID) + "'	");

            DataSet ds = SqlHelper.ExecuteDataset(strSql.ToString());
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;

            DataRow dr = ds.Tables[0].Rows[0];

            PlkID = dr["PlkID"].ToString();
            PsnID = dr["PsnID"].ToString();
            OjaID = dr["OjaID"].ToString();
            PlkIfReach = dr["PlkIfReach"].ToString();
            PlkIfConnected = dr["PlkIfConnected"].ToString();
            PlkReply = dr["PlkReply"].ToString();
            PlkSysstate = dr["PlkSysstate"].ToString();
            PlkCreatorID = dr["PlkCreatorID"].ToString();
            PlkCreateTime = dr["PlkCreateTime"].ToString();
            PlkIntent = dr["PlkIntent"].ToString();
            PlkIfConfirm = dr["PlkIfConfirm"].ToString();
            PlkAnswer = dr["PlkAnswer"].ToString();
            PlkOwnerID = dr["PlkOwnerID"].ToString();

        }

        /// <summary>
        /// 获取记录集；执行前先定义条件项
        /// </summary>
        /// <returns></returns>
        public DataSet GetList()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  ");
            strSql.Append("	PlkID,PsnID,OjaID,PlkOwnerID,PlkIfReach,PlkIfConnected,PlkIntent,PlkIfConfirm,PlkReply,PlkAnswer,PlkSysstate,PlkCreatorID, Convert(Char(10),PlkCreateTime,120) as PlkCreateTime");
            strSql.Append(" from PersonLink");
            strSql.Append(" where  1=1 ");
            // The stored columns filter by equality. PlkAnswer and PlkLabel are never used as
            // filters in this method.
            if (PlkID != null) strSql.Append("	and PlkID = '" + EscapeSql(PlkID) + "'	");
            if (PsnID != null) strSql.Append("	and PsnID = '" + EscapeSql(PsnID) + "'	");
            if (OjaID != null) strSql.Append("	and OjaID = '" + EscapeSql(OjaID) + "'	");
            // Bit columns are compared with quoted text such as '1' or '0', which SQL Server
            // converts to the bit value.
            if (PlkIfReach != null) strSql.Append("	and PlkIfReach = '" + EscapeSql(PlkIfReach) + "'	");
            if (PlkIfConnected != null) strSql.Append("	and PlkIfConnected = '" + EscapeSql(PlkIfConnected) + "'	");
            if (PlkReply != null) strSql.Append("	and PlkReply = '" + EscapeSql(PlkReply) + "'	");
            if (PlkSysstate != null) strSql.Append("	and PlkSysstate = '" + EscapeSql(PlkSysstate) + "'	");
            if (PlkCreatorID != null) strSql.Append("	and PlkCreatorID = '" + EscapeSql(PlkCreatorID) + "'	");
            if (PlkCreateTime != null) strSql.Append("	and PlkCreateTime = '" + EscapeSql(PlkCreateTime) + "'	");

            if (PlkIntent != null)
            {
                strSql.Append(" and PlkIntent='" + EscapeSql(PlkIntent) + "'");
            }
            if (PlkIfConfirm != null)
            {
                strSql.Append(" and PlkIfConfirm='" + EscapeSql(PlkIfConfirm) + "'");
            }
            // The range is inclusive at both ends, and either end may be left null for an open
            // range. PlkPlanTime is read from the table even though no field maps it.
            if (QueryBeginTime != null)
            {
                strSql.Append(" and PlkPlanTime>='" + EscapeSql(QueryBeginTime) + "'");
            }
            if (QueryEndTime != null)
            {
                strSql.Append(" and PlkPlanTime<='" + EscapeSql(QueryEndTime) + "'");
            }
            if (PlkOwnerID != null)
            {
                strSql.Append(" and PlkOwnerID='" + EscapeSql(PlkOwnerID) + "'");
            }

            return SqlHelper.ExecuteDataset(strSql.ToString());
        }

        /// <summary>
        /// 联络记录数，该计划的联络数
        /// </summary>
        /// <returns></returns>
        public int GetLinkRecordCount()
        {
            StringBuilder strSql = new StringBuilder();

            // Counts LinkRecord rows, not PersonLink rows. The inner select picks the PlkIDs of
            // matching links, and the outer count totals the records attached to them; for
            // example, two matching links with three and one records give 4.
            strSql.Append("select count(*) from LinkRecord where PlkID in ( ");
            strSql.Append("	select PlkID from PersonLink ");
            strSql.Append(" where  1=1 ");
            // Uses only the shared filter block; PlkID, PsnID and PlkLabel are ignored here.
            if (OjaID != null) strSql.Append("	and OjaID = '" + EscapeSql(OjaID) + "'	");
            if (PlkIfReach != null) strSql.Append("	and PlkIfReach = '" + EscapeSql(PlkIfReach) + "'	");
            if (PlkIfConnected != null) strSql.Append("	and PlkIfConnected = '" + EscapeSql(PlkIfConnected) + "'	");
            if (PlkIntent != null)
            {
                strSql.Append(" and PlkIntent='" + EscapeSql(PlkIntent) + "'");
            }
            if (PlkIfConfirm != null)
            {
                strSql.Append(" and PlkIfConfirm='" + EscapeSql(PlkIfConfirm) + "'");
            }
            if (QueryBeginTime != null)
            {
                strSql.Append(" and PlkPlanTime>='" + EscapeSql(QueryBeginTime) + "'");
            }
            if (QueryEndTime != null)
            {
                strSql.Append(" and PlkPlanTime<='" + EscapeSql(QueryEndTime) + "'");
            }
            if (PlkOwnerID != null)
            {
                strSql.Append(" and PlkOwnerID='" + EscapeSql(PlkOwnerID) + "'");
            }
            strSql.Append(")");

            // SqlHelper.ExecuteScalar returns text here, and that text is parsed into the count.
            string strReturn = SqlHelper.ExecuteScalar(strSql.ToString());
            return int.Parse(strReturn);
        }

        /// <summary>
        /// 公司取得查询结果,包括公司名称，和PersonLink信息
        /// </summary>
        /// <returns></returns>
        public DataSet GetComLinkList()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  ");
            // Joins Company on the ComID stored in PersonLink, so links without a matching company
            // row are left out. ComID has no field or mapping entry in this class.
            strSql.Append("	PlkID,l.ComID,ComName,OjaID,PlkIfReach,PlkIfConnected,PlkIntent,PlkIfConfirm,PlkReply,PlkAnswer,PlkSysstate,PlkCreatorID, Convert(Char(10),PlkCreateTime,120) as PlkCreateTime");
            strSql.Append(" from PersonLink l inner join Company c on c.ComID=l.ComID");
            strSql.Append(" where  1=1 ");
            if (OjaID != null) strSql.Append("	and OjaID = '" + EscapeSql(OjaID) + "'	");
            if (PlkIfReach != null) strSql.Append("	and PlkIfReach = '" + EscapeSql(PlkIfReach) + "'	");
            if (PlkIfConnected != null) strSql.Append("	and PlkIfConnected = '" + EscapeSql(PlkIfConnected) + "'	");
            if (PlkIntent != null)
            {
                strSql.Append(" and PlkIntent='" + EscapeSql(PlkIntent) + "'");
            }
            if (PlkIfConfirm != null)
            {
                strSql.Append(" and PlkIfConfirm='" + EscapeSql(PlkIfConfirm) + "'");
            }
            if (QueryBeginTime != null)
            {
                strSql.Append(" and PlkPlanTime>='" + EscapeSql(QueryBeginTime) + "'");
            }
            if (QueryEndTime != null)
            {
                strSql.Append(" and PlkPlanTime<='" + EscapeSql(QueryEndTime) + "'");
            }
            if (PlkOwnerID != null)
            {
                strSql.Append(" and PlkOwnerID='" + EscapeSql(PlkOwnerID) + "'");
            }
            if (PlkLabel != null && PlkLabel != string.Empty)
            {
                // Wrapping both the column and the pattern in semicolons matches whole labels
                // only. A stored vip;new becomes ;vip;new; and matches %;new;%, but a search for
                // ne does not. An empty PlkLabel is skipped, while the other filters apply to any
                // non-null value.
                strSql.Append(" and ';'+PlkLabel+';' like '%;" + EscapeSql(PlkLabel) + ";%'");
            }

            return SqlHelper.ExecuteDataset(strSql.ToString());
        }

        /// <summary>
        /// 取得查询结果,包括人员名称，和PersonLink信息
        /// </summary>
        /// <returns></returns>
        public DataSet GetPersonLikList(string type, string userid)
        {
            // The select list and the from/where text are kept apart so the identical text in
            // temp_sql drives both the returned dataset and the SearchTable insert, giving the
            // same set of people in each.
            string sql = string.Empty;
            StringBuilder temp_sql = new StringBuilder();
            sql += "select  ";
            sql += "	PlkID,l.PsnID,PsnName,OjaID,PlkIfReach,PlkIfConnected,PlkIntent,PlkIfConfirm,PlkReply,PlkAnswer,PlkSysstate,PlkCreatorID, Convert(Char(10),PlkCreateTime,120) as PlkCreateTime";
            temp_sql.Append(" from PersonLink l inner join Person p on p.PsnID=l.PsnID");
            temp_sql.Append(" where  1=1 ");
            if (OjaID != null) temp_sql.Append("	and OjaID = '" + EscapeSql(OjaID) + "'	");
            if (PlkIfReach != null) temp_sql.Append("	and PlkIfReach = '" + EscapeSql(PlkIfReach) + "'	");
            if (PlkIfConnected != null) temp_sql.Append("	and PlkIfConnected = '" + EscapeSql(PlkIfConnected) + "'	");
            if (PlkIntent != null)
            {
                temp_sql.Append(" and PlkIntent='" + EscapeSql(PlkIntent) + "'");
            }
            if (PlkIfConfirm != null)
            {
                temp_sql.Append(" and PlkIfConfirm='" + EscapeSql(PlkIfConfirm) + "'");
            }
            if (QueryBeginTime != null)
            {
                temp_sql.Append(" and PlkPlanTime>='" + EscapeSql(QueryBeginTime) + "'");
            }
            if (QueryEndTime != null)
            {
                temp_sql.Append(" and PlkPlanTime<='" + EscapeSql(QueryEndTime) + "'");
            }
            if (PlkOwnerID != null)
            {
                temp_sql.Append(" and PlkOwnerID='" + EscapeSql(PlkOwnerID) + "'");
            }
            if (PlkLabel != null && PlkLabel != string.Empty)
            {
                temp_sql.Append(" and ';'+PlkLabel+';' like '%;" + EscapeSql(PlkLabel) + ";%'");
            }
            sql += temp_sql.ToString();
            //--------------------将查询结果存入搜索表中--------------------
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID='" + EscapeSql(userid) + "' and SrtUserType='" + EscapeSql(type) + "'");
            // The delete just above first clears this user's earlier rows for source v and this
            // type, so the insert leaves SearchTable holding only the current result. The distinct
            // keeps one row per PsnID even when a person has several links.
            string sql2 = string.Empty;
            sql2 += " insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ";
            sql2 += " select distinct 'v','" + EscapeSql(type) + "','" + EscapeSql(userid) + "',l.PsnID";
            sql2 += temp_sql.ToString();
            SqlHelper.ExecuteSQL(sql2);
            // Runs after the insert, so SearchTable is filled before the caller gets the rows. The
            // returned dataset is not reduced to distinct people.
            return SqlHelper.ExecuteDataset(sql);
        }

        /// <summary>
        /// 将任务中的人加入到联络记录
        /// </summary>
        /// <param name="TaskID"></param>
        /// <returns></returns>
        public static bool AddTaskPersonToPersonLink(string TaskID)
        {
            StringBuilder strSql = new StringBuilder();
            // Copies each LinkRecord of the task whose lrdsysstate is 正常 into PersonLink with all
            // four flags set to 0. The reply, creator and creation time come from the record.
            strSql.Append("insert into PersonLink(PsnID,OjaID,PlkIfReach,PlkIfConnected,PlkIntent,PlkIfConfirm,PlkReply,PlkCreator,PlkCreateTime)");
            strSql.Append(" select psnid,ojaid,0,0,0,0,LrdReply,LrdCreator,LrdCreateTime ");
            strSql.Append(" from linkrecord l inner join task t on t.tskid=l.tskid ");
            // These conditions sit in the inner join's on clause, which for an inner join filters
            // the same way a where clause would.
            strSql.Append(" and l.tskid='" + EscapeSql(TaskID) + "' and lrdsysstate='正常' ");
            // Skips a person who already has a PersonLink row for the task's OjaID, so rerunning
            // for the same task adds nobody who is already linked.
            strSql.Append(" and not exists(select p.psnid from PersonLink p where p.PsnID=l.PsnID ");
            strSql.Append(" and p.OjaID=t.OjaID) ");
            int result = SqlHelper.ExecuteSQL(strSql.ToString());
            return true;
        }

        /// <summary>
        /// 添加查询结果到PersonLink中
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="strOjaID"></param>
        /// <returns></returns>
        public static int AddToPersonLinkFromSql(string strSql, string strOjaID, string CreatorName)
        {
            //--向personlink表中插入人员
            StringBuilder strbuf = new StringBuilder();
            // strSql is embedded unchanged as derived table x and must expose a PsnID column.
            // People are read from Person, so ComID comes from the person row.
            strbuf.Append("insert into PersonLink(PsnID,ComID,OjaID,PlkCreator,PlkCreateTime)");
            strbuf.Append(" select psnid,ComID,'" + EscapeSql(strOjaID) + "','" + EscapeSql(CreatorName) + "',getdate()");
            strbuf.Append(" from person where PsnID in (select PsnID from ");
            strbuf.Append("  (" + strSql + ") x)");
            // Excludes people already linked to this OjaID, so repeated calls with the same query
            // add only new people.
            strbuf.Append(" and PsnID not in (select PsnID from PersonLink ");
            strbuf.Append(" where OjaID='" + EscapeSql(strOjaID) + "')");

            // Returns the SqlHelper.ExecuteSQL result for the insert.
            return SqlHelper.ExecuteSQL(strbuf.ToString(), true);
        }

        /// <summary>
        /// 根据sqlid查询样本md里的sql
        /// </summary>
        /// <param name="strSqlID"></param>
        /// <returns></returns>
        public static string GetSqlBySqlID(string strSqlID)
        {
            // Returns the MdsSql text stored for this id, exactly as SqlHelper.ExecuteScalar gives
            // it.
            string strReturn = SqlHelper.ExecuteScalar("select MdsSql from ModalSql where MdsID='" + EscapeSql(strSqlID) + "'");
            return strReturn;
        }

        /// <summary>
        /// 获取联系人的联络记录中的负责人
        /// </summary>
        /// <param name="strOjaID"></param>
        /// <returns></returns>
        public static DataSet GetPersonLinkStuff(string strOjaID)
        {
            StringBuilder strSql = new StringBuilder();
            // distinct reduces the list to one row per staff member, however many links that
            // member owns for the target. Links whose PlkOwnerID matches no Stuff row do not
            // appear.
            strSql.Append(" select distinct StfFullName,StfID ");
            strSql.Append(" from personlink p inner join Stuff s on s.StfID=p.PlkOwnerID ");
            strSql.Append(" where OjaID='" + EscapeSql(strOjaID) + "'");
            return SqlHelper.ExecuteDataset(strSql.ToString());
        }

        /// <summary>
        /// 取得联络标签（to pageloadjs）
        /// </summary>
        /// <param name="strPlkID"></param>
        /// <returns></returns>
        public static string GetPersonLinkLabel(string strPlkID)
        {
            // Returns the raw PlkLabel text of one link as SqlHelper.ExecuteScalar gives it.
            return SqlHelper.ExecuteScalar(" select PlkLabel from PersonLink where PlkID='" + EscapeSql(strPlkID) + "'");
        }

        /// <summary>
        /// 按条件删除查询结果
        /// </summary>
        /// <returns></returns>
        public int DeleteQueryRecords()
        {
            StringBuilder strSql = new StringBuilder();
            // Uses the same filter block as GetLinkRecordCount. With none of those fields set, the
            // statement is just where 1=1 and removes every PersonLink row. PlkID, PsnID and
            // PlkLabel do not limit the delete.
            strSql.Append(" delete from PersonLink where  1=1 ");
            if (OjaID != null) strSql.Append("	and OjaID = '" + EscapeSql(OjaID) + "'	");
            if (PlkIfReach != null) strSql.Append("	and PlkIfReach = '" + EscapeSql(PlkIfReach) + "'	");
            if (PlkIfConnected != null) strSql.Append("	and PlkIfConnected = '" + EscapeSql(PlkIfConnected) + "'	");
            if (PlkIntent != null)
            {
                strSql.Append(" and PlkIntent='" + EscapeSql(PlkIntent) + "'");
            }
            if (PlkIfConfirm != null)
            {
                strSql.Append(" and PlkIfConfirm='" + EscapeSql(PlkIfConfirm) + "'");
            }
            if (QueryBeginTime != null)
            {
                strSql.Append(" and PlkPlanTime>='" + EscapeSql(QueryBeginTime) + "'");
            }
            if (QueryEndTime != null)
            {
                strSql.Append(" and PlkPlanTime<='" + EscapeSql(QueryEndTime) + "'");
            }
            if (PlkOwnerID != null)
            {
                strSql.Append(" and PlkOwnerID='" + EscapeSql(PlkOwnerID) + "'");
            }
            return SqlHelper.ExecuteSQL(strSql.ToString());
        }

        /// <summary>
        /// 按条件删除查询结果
        /// </summary>
        /// <param name="strPlkIDs"></param>
        /// <returns></returns>
        public static int DeleteRecords(string strPlkIDs)
        {
            // QuoteIdList turns, for example, 4,7 into '4','7'. The return value is the
            // SqlHelper.ExecuteSQL result.
            return SqlHelper.ExecuteSQL(" delete from PersonLink where PlkID in (" + QuoteIdList(strPlkIDs) + ")");
        }
        #endregion

    }
}
