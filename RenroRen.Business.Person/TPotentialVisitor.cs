/*
 * Maps the PotentialVisitor table, which links people to exhibitions, and builds the SQL to load,
 * bulk-add, search, delete and tally those links. Instance methods treat every field that is not
 * null as an optional filter. The static methods share SearchTable as a per-user scratch area
 * keyed by SrtSource, SrtUserID and SrtUserType. Rows tagged 'v' hold the person ids of the latest
 * search and rows tagged 'c' hold their companies; the bulk-add methods read rows of whatever
 * source the caller passes. Numeric id lists pass through ToSqlIdList or ToSqlNumber, and free
 * text passes through EscapeSqlText, before being spliced into the SQL strings.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CommonBasic.Common;
using CommonBasic.Data;
using RenroRen.Business.Sys.Log;
using RenroRen.Business.SYS;

#endregion

namespace RenroRen.Business.Person {
    /// <summary>
    /// Every field is a string, including the integer, date and bit columns, so null means "not
    /// set" when a field is used as a filter, and values read back from the database come in as
    /// text.
    /// </summary>
    public class TPotentialVisitor : Entity {
        /// <summary>
        /// 主键标识
        /// </summary>
        public string PtvID;
        /// <summary>
        /// 展会ID
        /// </summary>
        public string ExhID;
        /// <summary>
        /// 人员ID
        /// </summary>
        public string PsnID;
        /// <summary>
        /// 加入人员
        /// </summary>
        public string PtvCreatorID;
        /// <summary>
        /// 加入时间
        /// </summary>
        public string PtvCreateTime;
        /// <summary>
        /// 潜在观众人员所有人ID
        /// </summary>
        public string PtvOwnerID;
        /// <summary>
        /// 是否到场
        /// </summary>
        public string PtvIfScence;
        /// <summary>
        /// 状态
        /// </summary>
        public string PtvSysState;
        /// <summary>
        /// 胸卡号
        /// </summary>
        public string PtvVisitorCard;

        public TPotentialVisitor() {
            // The mapping has to be built in every constructor, because the inherited TableName,
            // DatabaseColVsFieldName and IdColumnName are set nowhere else.
            InitializeObj();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="TableEName">表名</param>
        public TPotentialVisitor(string TableEName) {
            // Builds the same mapping as the parameterless constructor, so the resulting object is
            // configured identically.
            InitializeObj();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void InitializeObj() {
            // Fills the inherited table name, column description string and id column name that
            // the Entity base works from.
            TableName = "PotentialVisitor";
            // Each entry ends with ';' and is split into comma-separated slots that begin with
            // field name, table and column, followed by a caption, an SQL type and a flag string;
            // only PtvID carries flag letters beyond the shared QLMV.
            var strColNames = new StringBuilder();
            strColNames.Append("PtvID,PotentialVisitor,PtvID,,,,自动编号,int,PSQLMV,,;");
            strColNames.Append("ExhID,PotentialVisitor,ExhID,,,,展会ID,int,QLMV,,;");
            strColNames.Append("PsnID,PotentialVisitor,PsnID,,,,人员ID,int,QLMV,,;");
            strColNames.Append("PtvCreatorID,PotentialVisitor,PtvCreatorID,,,,创建人ID,int,QLMV,,;");
            strColNames.Append("PtvCreateTime,PotentialVisitor,PtvCreateTime,,,,加入时间,datetime,QLMV,,;");
            strColNames.Append("PtvOwnerID,PotentialVisitor,PtvOwnerID,,,,数据所有人ID,int,QLMV,,;");
            strColNames.Append("PtvSysState,PotentialVisitor,PtvSysState,,,,状态,nvarchar,QLMV,,;");
            strColNames.Append("PtvVisitorCard,PotentialVisitor,PtvVisitorCard,,,,胸卡号,nvarchar,QLMV,,;");
            strColNames.Append("PtvIfScence,PtvIfScence,PtvIfScence,,,,是否到场,bit,QLMV,,;");
            // Entries are appended in declaration order, and the whole string is assigned in one
            // step after the last one.
            DatabaseColVsFieldName = strColNames.ToString();
            // PtvID is the identity column, as its entry above also marks it as auto-numbered.
            IdColumnName = "PtvID";
        }

        /// <summary>
        /// 获取对象数据集
        /// </summary>
        public void GetOne() {
            // Loads at most one row into this object, filtering by whichever of PtvID, PsnID and
            // ExhID are not null.
            var strSql = new StringBuilder();
            strSql.Append("select  ");
            strSql.Append("\tPtvID,ExhID,PsnID,PtvCreatorID,PtvOwnerID,PtvIfScence,PtvSysState,PtvVisitorCard,Convert(Char(10),PtvCreateTime,120) as PtvCreateTime");
            strSql.Append(" from PotentialVisitor");
            // "1=1" lets every optional filter start with "and" whether or not an earlier filter
            // was added.
            strSql.Append(" where  1=1 ");
            // Each DbAutoUtil.Param call puts the text it returns into the SQL, and the same
            // values list is then handed to ExecuteDataSet together with that SQL.
            var values = new List<object>();
            if (PtvID != null) {
                strSql.Append("\tand PtvID = " + DbAutoUtil.Param(values, PtvID) + "\t");
            }
            if (PsnID != null) {
                strSql.Append("\tand PsnID =" + DbAutoUtil.Param(values, PsnID));
            }
            if (ExhID != null) {
                strSql.Append("\tand ExhID = " + DbAutoUtil.Param(values, ExhID));
            }
            // If all three filters are null, no condition is added, and the first row of the whole
            // table is the one that gets loaded.
            DataSet ds = DbAutoUtil.ExecuteDataSet(strSql.ToString(), values, "");
            // When nothing is found the method returns silently and leaves every field exactly as
            // the caller set it, so callers cannot tell a miss from a hit that matched the
            // filters.
            if (ds == null || ds.Tables[0].Rows.Count < 1) {
                return;
            }
            // Only the first row is used, so a filter that matches several rows, such as ExhID
            // alone, loads whichever row the database returns first.
            DataRow drData = ds.Tables[0].Rows[0];
            // ToString on a DBNull value gives an empty string, so a NULL column becomes "" here,
            // never null.
            PtvID = drData["PtvID"].ToString();
            ExhID = drData["ExhID"].ToString();
            PsnID = drData["PsnID"].ToString();
            PtvCreatorID = drData["PtvCreatorID"].ToString();
            // The select converts this column with style 120 into Char(10), so it arrives as
            // date-only text such as "2020-01-31" with no time part.
            PtvCreateTime = drData["PtvCreateTime"].ToString();
            PtvSysState = drData["PtvSysState"].ToString();
            PtvIfScence = drData["PtvIfScence"].ToString();
            PtvOwnerID = drData["PtvOwnerID"].ToString();
            PtvVisitorCard = drData["PtvVisitorCard"].ToString();
        }

        #region 批量转入潜在观众

        /// <summary>
        /// 选定记录新记录数
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="ExhID">展会ID</param>
        /// <param name="DataSource">数据来源</param>
        /// <param name="UserType">用户类型</param>
        /// <param name="SourceIDList">来源ID</param>
        /// <returns>选定记录新记录数</returns>
        public static string GetSelectedNewRecordCount(string UserID, string ExhID, string DataSource,
                                                       string UserType, string SourceIDList) {
            // Counts the rows that AppendToUserDataBox would insert, using exactly the same
            // SearchTable filters and the same exclusion of people already linked to the
            // exhibition.
            var strSql = new StringBuilder();
            var values = new List<object>();
            // DataSource and UserType are quoted literals with doubled single quotes, while UserID
            // and ExhID go through DbAutoUtil.Param.
            strSql.Append(" select count(*) from SearchTable where SrtSource='" + EscapeSqlText(DataSource) + "' ");
            strSql.Append(" and SrtUserID=" + DbAutoUtil.Param(values, UserID) + " and SrtUserType='" + EscapeSqlText(UserType) + "'");
            // An empty SourceIDList means "all of this user's rows for this source", not "no
            // rows".
            if (SourceIDList != "") {
                // ToSqlIdList reduces the list to plain integers, so " 12,'34',,5" becomes
                // "12,34,5"; any part that is not an integer makes long.Parse throw before the
                // query runs.
                strSql.Append(" and SrtSourceID in (" + ToSqlIdList(SourceIDList) + ")");
            }
            // Leaves out people who already have a PotentialVisitor row for this exhibition, so
            // the result is the number of new links.
            strSql.Append(" and  SrtSourceID not in (select PsnID from PotentialVisitor where ExhID=" + DbAutoUtil.Param(values, ExhID) + ")");
            // ExecuteScalar returns the count as a string, not as a number.
            return DbAutoUtil.ExecuteScalar(strSql.ToString(), values, "");
        }

        /// <summary>
        /// 选定记录总数
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="DataSource">数据来源</param>
        /// <param name="UserType">用户类型</param>
        /// <param name="SourceIDList">来源ID</param>
        /// <returns>记录数</returns>
        public static string GetSelectedCheckCount(string UserID, string DataSource, string UserType,
                                                   string SourceIDList) {
            // Builds the same query as GetSelectedNewRecordCount without the exhibition exclusion,
            // so it counts every selected row, whether or not it is already linked.
            var strSql = new StringBuilder();
            var values = new List<object>();
            strSql.Append(" select count(*) from SearchTable where SrtSource='" + EscapeSqlText(DataSource) + "' ");
            strSql.Append(" and SrtUserID=" + DbAutoUtil.Param(values, UserID) + " and SrtUserType='" + EscapeSqlText(UserType) + "'");
            if (SourceIDList != "") {
                strSql.Append(" and SrtSourceID in (" + ToSqlIdList(SourceIDList) + ")");
            }
            return DbAutoUtil.ExecuteScalar(strSql.ToString(), values, "");
        }

        /// <summary>
        /// 批量插入潜在观众
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="ExhID">展会ID</param>
        /// <param name="PtvCreateTime">加入时间</param>
        /// <param name="DataSource">数据来源(u,t,b)</param>
        /// <param name="UserType">用户类型(s,u)</param>
        /// <param name="SourceIDList">来源ID列表</param>
        /// <param name="PtvOwnerID">潜在观众所有人ID</param>
        /// <returns>影响行数</returns>
        public static int AppendToUserDataBox(string UserID, string ExhID, DateTime PtvCreateTime,
                                              string DataSource, string UserType, string SourceIDList,
                                              int PtvOwnerID) {
            // Copies the selected SearchTable rows into PotentialVisitor as new links, all in one
            // insert…select statement, and returns the affected row count.
            var strSql = new StringBuilder();
            var values = new List<object>();
            strSql.Append(" insert into PotentialVisitor(ExhID,PsnID,PtvCreatorID,PtvCreateTime,PtvSysState,PtvIfScence,PtvOwnerID)");
            // The creation time is inserted as DateTime.ToString() inside quotes, so its text
            // follows the current culture's format, which the database then has to parse.
            strSql.Append(" select " + DbAutoUtil.Param(values, ExhID) + ",SrtSourceID ," + DbAutoUtil.Param(values, UserID) + ",'" + PtvCreateTime +
                          "','潜在观众','0'," + PtvOwnerID);
            strSql.Append(" from SearchTable where SrtSource='" + EscapeSqlText(DataSource) + "' ");
            strSql.Append(" and SrtUserID=" + DbAutoUtil.Param(values, UserID) + " and SrtUserType='" + EscapeSqlText(UserType) + "'");
            if (SourceIDList != "") {
                strSql.Append(" and SrtSourceID in (" + ToSqlIdList(SourceIDList) + ")");
            }
            // Skips people already linked to this exhibition, so calling the method twice with the
            // same selection inserts nothing the second time.
            strSql.Append(" and SrtSourceID not in (select PsnID from PotentialVisitor where ExhID=" + DbAutoUtil.Param(values, ExhID) + ")");
            // The return value is the row count from ExecuteSQL, so 0 means nothing new was added.
            return DbAutoUtil.ExecuteSQL(strSql.ToString(), values, "");
        }

        /// <summary>
        /// Does the same insert as the overload above but leaves PtvOwnerID out of the column list,
        /// so that column takes whatever the table supplies on insert.
        /// </summary>
        public static int AppendToUserDataBox(string UserID, string ExhID, DateTime PtvCreateTime,
                                             string DataSource, string UserType, string SourceIDList)
        {
            var strSql = new StringBuilder();
            var values = new List<object>();
            // The column list has one entry fewer than the owner-setting overload, and the select
            // list below must match it position by position.
            strSql.Append(" insert into PotentialVisitor(ExhID,PsnID,PtvCreatorID,PtvCreateTime,PtvSysState,PtvIfScence)");
            strSql.Append(" select " + DbAutoUtil.Param(values, ExhID) + ",SrtSourceID ," + DbAutoUtil.Param(values, UserID) + ",'" + PtvCreateTime +
                          "','潜在观众','0'");
            strSql.Append(" from SearchTable where SrtSource='" + EscapeSqlText(DataSource) + "' ");
            strSql.Append(" and SrtUserID=" + DbAutoUtil.Param(values, UserID) + " and SrtUserType='" + EscapeSqlText(UserType) + "'");
            if (SourceIDList != "")
            {
                strSql.Append(" and SrtSourceID in (" + ToSqlIdList(SourceIDList) + ")");
            }
            // The same exhibition exclusion as the other overload, so rows are never duplicated
            // for a person and exhibition.
            strSql.Append(" and SrtSourceID not in (select PsnID from PotentialVisitor where ExhID=" + DbAutoUtil.Param(values, ExhID) + ")");
            return DbAutoUtil.ExecuteSQL(strSql.ToString(), values, "");
        }
        #endregion

        #region 分析用户数据箱

        /// <summary>
        /// 检索数据
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="ExhID">展会ID</param>
        /// <param name="IsDistinct">是否去掉重复</param>
        /// <returns>记录数</returns>
        public static string GetRecordCount(string UserID, string ExhID, bool IsDistinct) {
            // Counts PotentialVisitor rows for one exhibition; with IsDistinct, a person linked
            // twice counts once, so two rows for one person give 2 without distinct and 1 with it.
            string strDistinct = "";
            if (IsDistinct) {
                strDistinct = " distinct ";
            }
            var strSql = new StringBuilder();
            // The exhibition id is bound as the @p0 parameter instead of being written into the
            // text.
            strSql.Append(" select count(" + strDistinct + "PsnID) from PotentialVisitor where ExhID=@p0");
            return DbAutoUtil.ExecuteScalar(strSql.ToString(), new object[] { ExhID }, "");
        }

        /// <summary>
        /// 获取数据列表
        /// </summary>
        /// <returns>数据集</returns>
        public DataSet GetList() {
            // Returns every row that matches the fields that are not null; unlike GetOne, it
            // returns all matches and adds creator and creation-time filters.
            var strSql = new StringBuilder();
            strSql.Append("select  ");
            strSql.Append("\tPtvID,ExhID,PsnID,PtvCreatorID, Convert(Char(10),PtvCreateTime,120) as PtvCreateTime,PtvSysState,PtvVisitorCard,PtvIfScence");
            strSql.Append(" from PotentialVisitor");
            strSql.Append(" where  1=1 ");
            var values = new List<object>();
            if (PtvID != null) {
                strSql.Append("\tand PtvID = " + DbAutoUtil.Param(values, PtvID) + "\t");
            }

            //展会
            if (ExhID != null) {
                strSql.Append("\tand ExhID = " + DbAutoUtil.Param(values, ExhID) + "\t");
            }
            //人员
            if (PsnID != null) {
                strSql.Append("\tand PsnID = " + DbAutoUtil.Param(values, PsnID) + "\t");
            }
            //添加人员
            if (PtvCreatorID != null) {
                strSql.Append("\tand PtvCreatorID = " + DbAutoUtil.Param(values, PtvCreatorID) + "\t");
            }
            //添加时间
            if (PtvCreateTime != null) {
                // The column is compared with the raw string in PtvCreateTime, while the select
                // list shows the same column only as date-only text.
                strSql.Append("\tand PtvCreateTime = " + DbAutoUtil.Param(values, PtvCreateTime) + "\t");
            }
            // Returns the DataSet as given; an empty match gives an empty table, not a null.
            return DbAutoUtil.ExecuteDataSet(strSql.ToString(), values, "");
        }
        /// <summary>
        /// 查询潜在观众
        /// </summary>
        /// <param name="UserType">用户类型</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="CurrentExhID">当前展会ID</param>
        /// <param name="strDataScope">数据权限</param>
        /// <param name="PsnComName">公司名称</param>
        /// <param name="PsnName">人员姓名</param>
        /// <param name="PtvSysState">状态</param>
        /// <param name="PtvIfScence">到场状态</param>
        /// <param name="PtvOwnerID">数据所有人ID</param>
        /// <param name="Check">验证是否为空</param>
        /// <param name="IfHaveCard">是否有胸卡</param>
        /// <returns>数据集</returns>
        public static DataSet GetTableResult(string UserType, string UserID, string CurrentExhID, string strDataScope,
                                             string PsnComName, string PsnName, string PtvSysState,
                                             string PtvIfScence, string PtvOwnerID, string Check, string IfHaveCard) {
            // Clears this user's previous 'v' search rows first, so the insert below replaces the
            // old result instead of adding to it.
            SqlHelper.ExecuteSQL(" delete from SearchTable where SrtSource='v' and SrtUserID=" + UserID +
                                 " and SrtUserType='" + EscapeSqlText(UserType) + "' ");
            StringBuilder strSql = new StringBuilder();
            // Saves the matching person ids as 'v' rows for this user rather than returning them
            // directly; the result is read back through SearchTable at the end.
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // distinct keeps one row per person even when that person is linked to several of the
            // exhibitions in CurrentExhID.
            strSql.Append(" select distinct 'v','" + EscapeSqlText(UserType) + "'," + UserID + ",Person.PsnID ");
            strSql.Append(" from PotentialVisitor p,Person ");
            // CurrentExhID may hold several comma-separated exhibition ids, and ToSqlIdList turns
            // them into plain integers.
            strSql.Append(" where p.PsnID = Person.PsnID and  ExhID in (" + ToSqlIdList(CurrentExhID) + ")");
            // strDataScope is appended as it is, so it must be empty or a complete SQL fragment
            // that starts with "and".
            strSql.Append(" and  p.PsnID in (select PsnID from Person where PsnSysState='正常' " + strDataScope + ")");
            // '空白' keeps people whose Chinese and English company names, with spaces removed, are
            // both empty, and '非空' keeps those with any company name; any other non-empty text is
            // a substring match on either name.
            switch (PsnComName) {
                case ("空白"):
                    strSql.Append(" and replace(isnull(PsnComName,'')+isnull(PsnComEName,''),' ','')='' ");
                    break;
                case ("非空"):
                    strSql.Append(" and replace(isnull(PsnComName,'')+isnull(PsnComEName,''),' ','')<>'' ");
                    break;
                default:
                    if (PsnComName != "") {
                        strSql.Append(" and (" + PareSql("PsnComName", PsnComName, "0") + " or " +
                                      PareSql("PsnComEName", PsnComName, "0") + ") ");
                    }
                    break;
            }

            // The same keyword scheme as the company name, applied to the Chinese name and to the
            // first and last English names joined together.
            switch (PsnName) {
                case ("空白"):
                    strSql.Append(
                        " and replace(isnull(PsnName,'')+ isnull(PsnFirstEName,'') + isnull(PsnLastEName,''),' ','') ='' ");
                    break;
                case ("非空"):
                    strSql.Append(
                        " and replace(isnull(PsnName,'')+ isnull(PsnFirstEName,'') + isnull(PsnLastEName,''),' ','')<>'' ");
                    break;
                default:
                    if (PsnName != "") {
                        // The English match uppercases the search text and removes its spaces, so
                        // "john smith" can match a first name of John and a last name of Smith.
                        strSql.Append(" and (PsnName like '%" + EscapeSqlText(PsnName) + "%' or upper(replace(isnull(PsnFirstEName,''),' ',' ')) + upper(replace(isnull(PsnLastEName,''),' ',''))  like '%" +
                                      EscapeSqlText(PsnName).Replace(" ", "").ToUpper() + "%')");
                    }
                    break;
            }

            if (PtvSysState != "") {
                strSql.Append(" and p.PtvSysState='" + EscapeSqlText(PtvSysState) + "'");
            }
            if (PtvIfScence != "") {
                strSql.Append(" and p.PtvIfScence = '" + EscapeSqlText(PtvIfScence) + "'");
            }
            if (PtvOwnerID != "") {
                // Commas at either end are trimmed before normalising, so ",3,7," selects owners 3
                // and 7.
                strSql.Append(" and p.PtvOwnerID in(" + ToSqlIdList(PtvOwnerID.ToString().Trim(',')) + ")");
            }
            // When Check is "True" and no owner list is given, only rows whose owner is exactly 0
            // are kept.
            if (Check == "True" && PtvOwnerID == "") {
                strSql.Append(" and p.PtvOwnerID=0");
            }
            
            // "0" keeps links without a badge number and "1" keeps links with one; any other value
            // adds no filter.
            if (IfHaveCard != "") {
                if (IfHaveCard == "0") {
                    strSql.Append(" and isnull(p.PtvVisitorCard,'')='' ");
                }
                if (IfHaveCard == "1") {
                    strSql.Append(" and isnull(p.PtvVisitorCard,'')!='' ");
                }
                
            }
            // ExecuteDataset is used here only to run the insert; its return value is discarded.
            SqlHelper.ExecuteDataset(strSql.ToString());

            // Must run after the 'v' rows are written, because the company rows are derived from
            // them.
            AddPersonComToSearchTable(UserType, UserID);
            // The DataSet returned comes from TPerson.GetSearchDataSet, which reads the
            // SearchTable rows this method has just built.
            return TPerson.GetSearchDataSet("", UserID, UserType);
        }

        /// <summary>
        /// 查询潜在观众
        /// </summary>
        /// <param name="UserType">用户类型</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="CurrentExhID">当前展会ID</param>
        /// <param name="strDataScope">数据权限</param>
        /// <param name="PsnComName">公司名称</param>
        /// <param name="PsnName">人员姓名</param>
        /// <param name="PtvSysState">状态</param>
        /// <param name="PtvIfScence">到场状态</param>
        /// <param name="PtvOwnerID">数据所有人ID</param>
        /// <param name="Check">验证是否为空</param>
        /// <param name="IfHaveCard">是否有胸卡</param>
        /// <param name="sCardCode">胸卡开始号</param>
        /// <param name="eCardCode">胸卡结束号</param>
        /// <returns>数据集</returns>
        public static DataSet GetTableResult(string UserType, string UserID, string CurrentExhID, string strDataScope,string PsnComName, string PsnName, string PtvSysState, string PtvIfScence, string PtvOwnerID, string Check, string IfHaveCard, string sCardCode, string eCardCode) {
            // Works like the shorter overload, but also limits which owners a user can see and
            // adds filters on the badge-number range.
            SqlHelper.ExecuteSQL(" delete from SearchTable where SrtSource='v' and SrtUserID=" + UserID +
                                 " and SrtUserType='" + EscapeSqlText(UserType) + "' ");
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select distinct 'v','" + EscapeSqlText(UserType) + "'," + UserID + ",Person.PsnID ");
            strSql.Append(" from PotentialVisitor p,Person ");
            strSql.Append(" where p.PsnID = Person.PsnID and  ExhID in (" + ToSqlIdList(CurrentExhID) + ")");
            // Looks up the display name of the user's category through the stuff and dict tables,
            // where DctType is '用户类别'.
            string userGroup = SqlHelper.ExecuteScalar("select dctname from stuff,dict where stuff.stftype = dict.dctvalue and DctType='用户类别' and stfid=" + UserID);
            // Users whose category is not one of the three listed there see only links they own or
            // links with no owner; a NULL owner counts as 0 through isnull.
            if (userGroup != "项目经理" && userGroup != "领导" && userGroup != "系统管理员")
            {
                strSql.Append(" and (PtvOwnerID=" + UserID + " or isnull(PtvOwnerID,0)=0 )");
            }
            // Person filters start here and are the same as in the shorter overload.
            strSql.Append(" and  p.PsnID in (select PsnID from Person where PsnSysState='正常' " + strDataScope + ")");
            switch (PsnComName)
            {
                case ("空白"):
                    strSql.Append(" and replace(isnull(PsnComName,'')+isnull(PsnComEName,''),' ','')='' ");
                    break;
                case ("非空"):
                    strSql.Append(" and replace(isnull(PsnComName,'')+isnull(PsnComEName,''),' ','')<>'' ");
                    break;
                default:
                    if (PsnComName != "")
                    {
                        strSql.Append(" and (" + PareSql("PsnComName", PsnComName, "0") + " or " +
                                      PareSql("PsnComEName", PsnComName, "0") + ") ");
                    }
                    break;
            }

            switch (PsnName)
            {
                case ("空白"):
                    strSql.Append(
                        " and replace(isnull(PsnName,'')+ isnull(PsnFirstEName,'') + isnull(PsnLastEName,''),' ','') ='' ");
                    break;
                case ("非空"):
                    strSql.Append(
                        " and replace(isnull(PsnName,'')+ isnull(PsnFirstEName,'') + isnull(PsnLastEName,''),' ','')<>'' ");
                    break;
                default:
                    if (PsnName != "")
                    {
                        strSql.Append(" and (PsnName like '%" + EscapeSqlText(PsnName) + "%' or upper(replace(isnull(PsnFirstEName,''),' ',' ')) + upper(replace(isnull(PsnLastEName,''),' ',''))  like '%" +
                                      EscapeSqlText(PsnName).Replace(" ", "").ToUpper() + "%')");
                    }
                    break;
            }

            if (PtvSysState != "")
            {
                strSql.Append(" and p.PtvSysState='" + EscapeSqlText(PtvSysState) + "'");
            }
            if (PtvIfScence != "")
            {
                strSql.Append(" and p.PtvIfScence = '" + EscapeSqlText(PtvIfScence) + "'");
            }
            if (PtvOwnerID != "")
            {
                strSql.Append(" and p.PtvOwnerID in(" + ToSqlIdList(PtvOwnerID.ToString().Trim(',')) + ")");
            }
            if (Check == "True" && PtvOwnerID == "")
            {
                strSql.Append(" and p.PtvOwnerID=0");
            }

            if (IfHaveCard != "")
            {
                if (IfHaveCard == "0")
                {
                    strSql.Append(" and isnull(p.PtvVisitorCard,'')='' ");
                }
                if (IfHaveCard == "1")
                {
                    strSql.Append(" and isnull(p.PtvVisitorCard,'')!='' ");
                }

            }
            // When both start and end are given, the badge numbers are cast to int and compared as
            // a range, so start 100 and end 120 keep badges 100 through 120 inclusive.
            if (sCardCode != "" && eCardCode != "")
            {
                // A missing badge number becomes 0 before the cast, so it falls inside any range
                // that includes 0.
                strSql.Append(" and CAST(isnull(PtvVisitorCard,0) as int)>=" + ToSqlNumber(sCardCode) + " and CAST(isnull(PtvVisitorCard,0) as int)<=" + ToSqlNumber(eCardCode));

            }else if (sCardCode != "")
            {
                // With only a start value, the match is an exact text comparison, so "0100" does
                // not match a badge stored as "100"; an end value given alone adds no filter.
                strSql.Append(" and isnull(PtvVisitorCard,'0')='" + EscapeSqlText(sCardCode) + "'");
            }
            
            // As in the other overload, this only runs the insert into SearchTable.
            SqlHelper.ExecuteDataset(strSql.ToString());

            AddPersonComToSearchTable(UserType, UserID);
            return TPerson.GetSearchDataSet("", UserID, UserType);
        }


        /// <summary>
        /// 相似值sql
        /// </summary>
        /// <param name="Field">字段名</param>
        /// <param name="FieldValue">值</param>
        /// <param name="Exact">是否完全匹配</param>
        public static string PareSql(string Field, string FieldValue, string Exact) {
            // Always builds a substring LIKE match; the Exact argument has no effect on the SQL it
            // returns.
            string strSql = "";
            // For example, Field "PsnComName" and value "O'Neil" give: PsnComName like
            // '%O''Neil%'.
            strSql = Field + " like '%" + EscapeSqlText(FieldValue) + "%'";
            return strSql;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>转义后的值</returns>
        private static string EscapeSqlText(string value) {
            // Doubles every single quote so the value stays inside its quoted SQL literal; null
            // passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 规范化以逗号分隔的数字ID列表
        /// </summary>
        /// <param name="value">ID列表</param>
        /// <returns>数字ID列表</returns>
        private static string ToSqlIdList(string value) {
            // RemoveEmptyEntries drops empty parts, so "1,,2," gives ["1","2"], and an empty or
            // all-comma input gives an empty string.
            string[] parts = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++) {
                // Whitespace and then single quotes are trimmed from each part before parsing, so
                // " '07' " becomes "7"; text that is not numeric throws FormatException, and a
                // number too large for a long throws OverflowException.
                parts[i] = long.Parse(parts[i].Trim().Trim('\'')).ToString();
            }
            // The parts are joined again with plain commas and no spaces.
            return string.Join(",", parts);
        }

        /// <summary>
        /// 规范化数字值
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>数字值</returns>
        private static string ToSqlNumber(string value) {
            // Turns the value into a plain integer string, so " 0015 " becomes "15"; invalid input
            // throws, as in ToSqlIdList.
            return long.Parse(value.Trim()).ToString();
        }

        /// <summary>
        /// 得到选定结果集
        /// </summary>
        /// <param name="UserType">用户类型</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="CurrentExhID">当前展会ID</param>
        public static DataSet GetSearchResult(string UserType, string UserID, string CurrentExhID) {
            // Before reading, removes this user's 'v' rows whose person no longer has any
            // PotentialVisitor link in the '正常' person state, so stale hits drop out of the
            // result.
            SqlHelper.ExecuteSQL(" delete from SearchTable where SrtSource='v' and SrtUserID=" + UserID +
                                 " and SrtUserType='" + EscapeSqlText(UserType) +
                                 "' and not exists (select Person.PsnID from PotentialVisitor,Person where PsnSysState='正常' and PotentialVisitor.PsnID = Person.PsnID and  Person.PsnID=SearchTable.SrtSourceID)");
            var strSql = new StringBuilder();
            // The display name falls back to the English first and last names joined by a space
            // when the Chinese name is empty, and the company falls back to the English company
            // name in the same way.
            strSql.Append(" select PsnID,(case isnull(PsnName,'') when '' then isnull(PsnFirstEName,'')+' '+isnull(PsnLastEName,'') else PsnName end) as PsnName,PsnLevel,(case isnull(PsnComName,'') when '' then isnull(PsnComEName,'') else PsnComName end) as PsnComName,PsnRank,PsnDept,PsnTel1,PsnMobile,PsnEmail,PsnExhIDs,PsnVisibility,PsnAddress,PsnSysState,ComID");
            strSql.Append(" from Person ");
            // Reads only the rows the same user and user type saved under source 'v', which
            // GetTableResult fills.
            strSql.Append(" where PsnID in (select SrtSourceID from SearchTable where SrtUserID=" + UserID);
            strSql.Append(" and SrtSource='v' and SrtUserType='" + EscapeSqlText(UserType) + "')");
            // Sorting by city, then company, then id keeps the people of one company together
            // within a city.
            strSql.Append(" order by PsnCity,ComID,Person.PsnID");
            return SqlHelper.ExecuteDataset(strSql.ToString());
        }

        /// <summary>
        /// 将检索潜在观众从属公司加入检索表
        /// </summary>
        /// <param name="UserType">用户类型</param>
        /// <param name="UserID">用户ID</param>
        public static void AddPersonComToSearchTable(string UserType, string UserID) {
            // Rebuilds this user's 'c' rows from scratch, in three steps that must run in this
            // order: clear, insert, prune.
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='c' and SrtUserID=" + UserID +
                                 " and SrtUserType='" + EscapeSqlText(UserType) + "'");
            var strSql = new StringBuilder();
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // distinct gives one company row even when several of the found people work for the
            // same company.
            strSql.Append(" select distinct 'c','" + EscapeSqlText(UserType) + "'," + UserID + ",ComID ");
            // The PotentialVisitor join keeps only people who have at least one link, on top of
            // being among this user's 'v' rows.
            strSql.Append(" from PotentialVisitor,Person where Person.PsnID = PotentialVisitor.PsnID and Person.PsnID in ( ");
            strSql.Append(" select SrtSourceID from SearchTable where SrtUserID=" + UserID);
            strSql.Append(" and SrtSource='v' and SrtUserType='" + EscapeSqlText(UserType) + "')");
            SqlHelper.ExecuteSQL(strSql.ToString());
            strSql = new StringBuilder();
            // Removes company rows whose company is missing or not in the '正常' state; this
            // includes people whose ComID matches no Company row.
            strSql.Append("delete from SearchTable where SrtSource='c' and SrtUserID=" + UserID +
                          " and SrtUserType='" + EscapeSqlText(UserType) + "'");
            // The pruning has to run after the insert, because it checks the rows that the insert
            // just wrote.
            strSql.Append(" and not exists(select ComID from Company c where c.ComID= SearchTable.SrtSourceID and c.ComSysState='正常')");
            SqlHelper.ExecuteSQL(strSql.ToString());
        }

        /// <summary>
        /// 彻底删除
        /// </summary>
        /// <param name="PsnIDList">人员ID</param>
        /// <param name="ExhID">展会ID</param>
        /// <param name="UserID">操作人ID</param>
        /// <returns>影响行数</returns>
        public static int LogicDelete(string PsnIDList, string ExhID, string UserID) {
            // Deletes the PotentialVisitor rows themselves, not a status flag, for every pair made
            // from the given people and the given exhibitions.
            var strSql = new StringBuilder();
            strSql.Append(" delete v from PotentialVisitor v,Person p");
            // Both arguments may be comma-separated id lists, so people 1,2 and exhibitions 5,6
            // remove up to four links.
            strSql.Append(" where p.PsnID in (" + ToSqlIdList(PsnIDList) + ") and p.PsnID = v.PsnID");
            // The join with Person means only links whose person still exists in Person are
            // removed.
            strSql.Append(" and ExhID in (" + ToSqlIdList(ExhID) + ")");

            // The log entry records the SQL text and is written before the delete runs, so it is
            // saved even if the delete then fails.
            TOperationLog.SaveLog("删除", "删除潜在观众指定的人员信息", strSql.ToString(), UserID);
            // Returns the number of rows removed.
            return SqlHelper.ExecuteSQL(strSql.ToString());
        }
        #endregion
        #region 潜在观众分布统计
        /// <summary>
        /// 潜在观众分布统计
        /// </summary>
        /// <param name="KeyType">统计关键词类型</param>
        /// <param name="ExhiCode">多个展会编码</param>
        /// <param name="IsBox">是否为用户数据箱</param>
        /// <param name="IsOrderByeKey">是否按照关键词排序</param>
        /// <param name="UserType">用户类型</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="strMax">最大数量</param>
        /// <param name="strMin">最小数量</param>
        /// <param name="Export">是否输出</param>
        /// <returns>潜在观众分布统计一览数据集</returns>
        public static DataSet GetStatListByKey(string KeyType, string ExhiCode, bool IsBox, bool IsOrderByeKey, string UserType, string UserID, string strMax, string strMin, string Export) {
            // Groups linked people in the '正常' state by one attribute, chosen by KeyType, and
            // returns a charKey and StatCount pair for each value, filtered and sorted by count.
            var strSql = new StringBuilder();
            var strSqlWhere = new StringBuilder();
            // strSqlWhere holds the shared filters and is appended to every branch of the query,
            // including both halves of each union.
            if (ExhiCode != "") {
                strSqlWhere.Append(" and  PotentialVisitor.ExhID in (" + ToSqlIdList(ExhiCode) + ")");
            }
            if (IsBox) {
                // With IsBox, the statistics cover only the people in the user's data box, which
                // is selected by the SQL text that TUserDataBox returns for source 'v'.
                strSqlWhere.Append(" and Person.PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID, UserType, "v") + ")");
            }
            // strOut names the numeric column used for the min/max filter and the sort; branches
            // with a text StatCount switch it to PersonCount.
            string strOut = "StatCount";
            switch (KeyType) {

                //行业
                case "UnitKey":
                    // In company-based branches, StatCount is text in the form
                    // "people(companies)", so 12 people from 3 companies read "12(3)"; PersonCount
                    // keeps the plain number for filtering and sorting.
                    strSql.Append(" select charkey,StatCount from ( ");
                    strSql.Append(" select charKey,sum(PersonCount) as PersonCount, ");
                    strSql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount from ");
                    strSql.Append(" ( ");
                    // A person's company counts under both trade keys when both are set, and union
                    // all keeps both rows, so one person can appear under two industries.
                    strSql.Append(" select PsnComTradeKey1 as charKey,ComID,count(*) as PersonCount from Person,PotentialVisitor ");
                    strSql.Append("  where isnull(PsnComTradeKey1,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnComTradeKey1,ComID ");
                    strSql.Append(" union all ");
                    strSql.Append(" select PsnComTradeKey2 as charKey,ComID,count(*) as PersonCount from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnComTradeKey2,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnComTradeKey2,ComID ");
                    // The inner select groups by key and company, and this outer grouping sums the
                    // people and counts the companies per key.
                    strSql.Append(" )x group by charKey )z ");
                    strOut = "PersonCount";
                    break;
                
                //单位
                case "Unit":
                    strSql.Append(" select charKey, StatCount from (");
                    strSql.Append(" select PsnComNameKey as charKey,sum(PersonCount) as PersonCount, ");
                    strSql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strSql.Append(" from (  select PsnComNameKey ,ComID,count(*) as PersonCount from Person,PotentialVisitor  where isnull(PsnComNameKey,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnComNameKey,ComID)x");
                    strSql.Append(" group by PsnComNameKey ) z " );
                    strOut = "PersonCount";
                    break;

                //模式
                case "Mode":
                    strSql.Append(" select charKey, StatCount from (");
                    strSql.Append(" select PsnComModelKey as charKey,sum(PersonCount) as PersonCount, ");
                    strSql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strSql.Append(" from (  select PsnComModelKey ,ComID,count(*) as PersonCount from Person,PotentialVisitor  where isnull(PsnComModelKey,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnComModelKey,ComID)x");
                    strSql.Append(" group by PsnComModelKey ) z ");
                    strOut = "PersonCount";
                    break;

                //主办单位职务
                case "UnifyDept":
                    // Here StatCount is a plain count of people, so strOut stays "StatCount".
                    strSql.Append(" select * from (");
                    strSql.Append(" select PsnUnifyDept as charKey,count(*) as StatCount from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnUnifyDept,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnUnifyDept");
                    strSql.Append(" ) x ");
                    break;

                //主办单位级别
                case "UnifyRank":
                    strSql.Append(" select * from (");
                    strSql.Append(" select PsnUnifyRank as charKey,count(*) as StatCount from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnUnifyRank,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnUnifyRank");
                    strSql.Append(" ) x ");
                    break;
                
                //职务
                case "Rank":
                    strSql.Append(" select * from (");
                    // Chinese and English rank values are counted separately and then summed by
                    // text, so a person with both appears under each value, and equal text in both
                    // columns is merged.
                    strSql.Append("select charkey,sum(number) as StatCount from ");
                    strSql.Append("(");
                    strSql.Append(" select PsnRank as charkey,count(*) as number from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnRank,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnRank ");
                    strSql.Append(" union all ");
                    strSql.Append(" select PsnERank as charkey,count(*) as number from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnERank,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnERank ");
                    strSql.Append(") as a group by charKey");
                    strSql.Append(" ) x ");
                    break;

                //部门
                case "Dept":
                    // Same union-and-sum scheme as Rank, applied to the Chinese and English
                    // department.
                    strSql.Append(" select * from (");
                    strSql.Append("select charkey,sum(number) as StatCount from ");
                    strSql.Append("(");
                    strSql.Append(" select PsnDept as charkey,count(*) as number from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnDept,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnDept ");
                    strSql.Append(" union all ");
                    strSql.Append(" select PsnEDept as charkey,count(*) as number from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnEDept,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnEDept ");
                    strSql.Append(") as a group by charKey");
                    strSql.Append(" ) x ");
                    break;

                //城市
                case "City":
                    // City, Province, Area and Country all follow the "people(companies)" scheme
                    // with PersonCount as the numeric column.
                    strSql.Append(" select charKey, StatCount from (");
                    strSql.Append(" select psnCity as charKey,sum(PersonCount) as PersonCount, ");
                    strSql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strSql.Append(" from ( ");
                    strSql.Append(" select PsnCity ,ComID,count(*) as PersonCount from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnCity,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnCity,ComID)x ");
                    strSql.Append(" group by psnCity ) z");
                    strOut = "PersonCount";
                    break;
                
                //省份
                case "Province":
                    strSql.Append(" select charKey, StatCount from (");
                    strSql.Append(" select PsnProvince as charKey,sum(PersonCount) as PersonCount, ");
                    strSql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strSql.Append(" from ( ");
                    strSql.Append(" select PsnProvince ,ComID,count(*) as PersonCount from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnProvince,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnProvince,ComID)x ");
                    strSql.Append(" group by PsnProvince )z");
                    strOut = "PersonCount";
                    break;


                //地区
                case "Area":
                    strSql.Append(" select charKey, StatCount from (");
                    strSql.Append(" select PsnArea as charKey,sum(PersonCount) as PersonCount, ");
                    strSql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strSql.Append(" from ( ");
                    strSql.Append(" select PsnArea ,ComID,count(*) as PersonCount from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnArea,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnArea,ComID)x ");
                    strSql.Append(" group by PsnArea )z");
                    strOut = "PersonCount";
                    break;

                case "Country":
                    strSql.Append(" select charKey, StatCount from (");
                    strSql.Append(" select PsnCountry as charKey,sum(PersonCount) as PersonCount, ");
                    strSql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strSql.Append(" from ( ");
                    strSql.Append(" select PsnCountry,ComID,count(*) as PersonCount from Person,PotentialVisitor ");
                    strSql.Append(" where isnull(PsnCountry,'')<>'' and PsnSysState='正常' and Person.PsnId = PotentialVisitor.PsnID");
                    strSql.Append(strSqlWhere.ToString());
                    strSql.Append(" group by PsnCountry,ComID)x ");
                    strSql.Append(" group by PsnCountry )z");
                    strOut = "PersonCount";
                    break;
            }

            // The first bound opens a WHERE on the outer derived table; for example, strMin "5"
            // keeps keys with at least 5 people.
            if (strMin != "") {
                strSql.Append(" where " + strOut + ">=" + ToSqlNumber(strMin));
            }

            if (strMax != "") {
                // The max bound joins with "and" only when a min bound has already opened the
                // WHERE.
                strSql.Append((strMin != "" ? " and " : " where ") + strOut + "<=" + ToSqlNumber(strMax));
            }

            // Sorting by key is alphabetical; otherwise keys are sorted by count from highest to
            // lowest, with ties broken by key.
            if (IsOrderByeKey) {
                strSql.Append(" order by charkey");
            } else {
                strSql.Append(" order by " + strOut + " desc,charkey");
            }

            // Only the exact text "Export" writes an operation-log entry, which records the
            // KeyType and the final SQL.
            if (Export == "Export") {
                TOperationLog.SaveLog("导出", "导出信息一览中" + KeyType + "的全部列表", strSql.ToString(), UserID);
            }

            // Runs the assembled query and returns the DataSet from SqlHelper.
            return SqlHelper.ExecuteDataset(strSql.ToString());
        }
        #endregion
    }
}
