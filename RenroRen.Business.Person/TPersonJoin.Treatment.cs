/*
 * Builds and runs SQL Server queries over PersonJoin, the per-exhibition person records, for the
 * person-data processing screens and the statistics reports. Most instance methods pass their
 * arguments to GetTreatResultSearchCondition, which turns four things into one WHERE clause: the
 * processing state, the data-box flag, the time range and exhibition list, and the filter values
 * held in this entity's own Psj* properties. List, count, export, delete and reset methods then
 * wrap that clause in their own select, delete or update. Numeric inputs go through SqlNumberList
 * before concatenation, text through EscapeSqlValue or QuoteSqlList. Deletes and resets go as
 * statement arrays to SqlHelper.ExecuteTransaction, and several are recorded with
 * TOperationLog.SaveLog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Globalization;
using CommonBasic.Common;
using RenroRen.Business.SYS;
using RenroRen.Business.Sys.Log;
using CommonBasic.Data;

namespace RenroRen.Business.Person
{
    /// <summary>
    /// 人员参展表
    /// </summary>
    public partial class TPersonJoin : Entity
    {

        /// <summary>
        /// 校验数值或逗号分隔的数值列表
        /// </summary>
        private static string SqlNumberList(string value)
        {
            // Null or empty input is returned unchanged, so callers must test for "" themselves
            // before building a clause around the result.
            if (string.IsNullOrEmpty(value)) return value;
            // Each comma-separated item must parse as a plain decimal. Surrounding spaces, a sign
            // and a decimal point are allowed, but thousands separators and exponents are not, and
            // the invariant culture keeps "." as the decimal point whatever the server culture.
            NumberStyles styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
            // Example: "12, -3.5" splits into "12" and " -3.5", both parse, and the original
            // string is returned. "12,,3" fails on the empty middle item, and "1e5" fails because
            // exponents are not allowed.
            foreach (string item in value.Split(','))
            {
                decimal number;
                if (!decimal.TryParse(item, styles, CultureInfo.InvariantCulture, out number))
                {
                    // The whole input, not just the bad item, goes into the message, and no
                    // partial list is returned.
                    throw new ArgumentException("Invalid numeric value: " + value);
                }
            }
            // The validated text itself is returned, not a reformatted number, so spaces and
            // leading zeros reach the SQL exactly as given.
            return value;
        }

        /// <summary>
        /// Returns the display rows of unprocessed records (state null, empty or '0'). As a side
        /// effect it refreshes the SearchTable rows with source 'v' for this user so they hold the
        /// distinct PsnIDs of those same records. The data-box filter is not applied here because
        /// IsBox is fixed to "0".
        /// </summary>
        public DataSet GetUnTreatList(string ExhiCode, string UserID, string UserType, string BeginTime, string EndTime)
        {
            // Clearing first keeps SearchTable from accumulating duplicates across calls; the
            // delete is scoped to source 'v', this user ID and this user type.
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + SqlNumberList(UserID) + " and SrtUserType='" + EscapeSqlValue(UserType) + "'");
            StringBuilder strsql = new StringBuilder();
            strsql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // Distinct stops a person with several unprocessed PersonJoin rows from being stored
            // more than once.
            strsql.Append(" select distinct 'v','" + EscapeSqlValue(UserType) + "'," + SqlNumberList(UserID) + ",PsnID ");
            strsql.Append(" from PersonJoin j ");
            // The same condition is built for the insert and for the select below, so the saved
            // IDs and the returned rows describe the same set, provided no rows change between the
            // two statements.
            strsql.Append(this.GetTreatResultSearchCondition("未处理", "0", ExhiCode, UserID, UserType, BeginTime, EndTime));
            SqlHelper.ExecuteSQL(strsql.ToString());
            strsql = new StringBuilder();
            strsql.Append(" select PsjID,PsjTel as Tel,PsjFax as Fax ");
            // The Chinese name is used when it is not empty. Otherwise the English first and last
            // names are joined by a space, and when both are empty that join is a single space,
            // shown as '空白'. A NULL Chinese name matches neither branch of the outer case and
            // comes through as NULL.
            strsql.Append(",(case PsjName when '' then (case PsjFirstEName+' '+PsjLastEName when ' ' then '空白' else PsjFirstEName+' '+PsjLastEName end) else PsjName end) as VisitorName");
            strsql.Append(",(case PsjComName when '' then PsjComEName else PsjComName end) as ComName");
            // isnull turns a missing trade key into an empty string so one missing key does not
            // make the whole concatenation NULL.
            strsql.Append(",isnull(PsjComTradeKey1,'')+'  '+isnull(PsjComTradeKey2,'') as ComKey");
            // Rank and department fall back to their English columns only when the Chinese value
            // is exactly empty, not when it is NULL.
            strsql.Append(",(case PsjRank when '' then PsjERank else PsjRank end) as PsnRank ");
            strsql.Append(",(case PsjDept when '' then PsjEDept else PsjDept end) as PsnDept ");
            strsql.Append(" from PersonJoin j ");
            strsql.Append(this.GetTreatResultSearchCondition("未处理", "0", ExhiCode, UserID, UserType, BeginTime, EndTime));
            return SqlHelper.ExecuteDataset(strsql.ToString());
        }
        /// <summary>
        /// 获取处理后的人员记录列表
        /// </summary>
        /// <returns></returns>
        public DataSet GetTreatResultList(string DataType, string IsBox, string ExhiCode, string UserID, string UserType, string BeginTime, string EndTime)
        {
            StringBuilder strsql = new StringBuilder();
            // Same display columns as GetUnTreatList but for any processing state, and PsnID is
            // included so callers can act on the underlying person.
            strsql.Append(" select PsjID,PsnID," + "PsjTel as Tel,PsjFax as Fax ");
            strsql.Append(",(case PsjName when '' then (case PsjFirstEName+' '+PsjLastEName when ' ' then '空白' else PsjFirstEName+' '+PsjLastEName end) else PsjName end) as VisitorName");
            strsql.Append(",(case PsjComName when '' then PsjComEName else PsjComName end) as ComName");
            strsql.Append(",isnull(PsjComTradeKey1,'')+'  '+isnull(PsjComTradeKey2,'') as ComKey");
            strsql.Append(",(case PsjRank when '' then PsjERank else PsjRank end) as PsjRank ");
            strsql.Append(",(case PsjDept when '' then PsjEDept else PsjDept end) as PsjDept ");
            strsql.Append(" from PersonJoin j ");
            // All filtering, including the entity's own Psj* filter properties, comes from the
            // shared condition builder.
            strsql.Append(this.GetTreatResultSearchCondition(DataType, IsBox, ExhiCode, UserID, UserType, BeginTime, EndTime));
            return SqlHelper.ExecuteDataset(strsql.ToString());
        }
        /// <summary>
        /// 获取处理后的人员记录列表
        /// </summary>
        /// <returns></returns>
        public DataSet GetTreatResultExportData(string DataType, string IsBox, string ExhiCode, string UserID, string UserType, string BeginTime, string EndTime)
        {
            StringBuilder strsql = new StringBuilder();
            // Exports the full record with Chinese column aliases. Left joins add the exhibition
            // name and company attributes, so records without a matching exhibition or company
            // still appear, with nulls in those columns.
            strsql.Append(" select PsjID as 记录ID,PsnID as 人员ID,PsjName as 中文姓名,PsjFirstEName as 英文名,");
            strsql.Append("PsjLastEName as 英文姓,PsjGender as 性别,PsjComName as 公司中文名,PsjComEName as 公司英文名,");
            strsql.Append("PsjTrade as 行业,PsjLevel 信用等级,PsjType as 人员类别,PsjCountryCode 国家号码,");
            strsql.Append("PsjCityCode as 城市区号,PsjContinent as 洲,PsjCountry as 国家,PsjArea as 区域,PsjProvince as 省份,");
            strsql.Append("PsjCity as 城市,PsjWebUrl as 网址,PsjEmail as 电子邮箱,PsjEmail1 as 电子邮箱2,");
            strsql.Append("PsjAddress as 中文地址,PsjEAddress as 英文地址,PsjMobile as 手机,PsjMobile1 as 手机2,");
            strsql.Append("PsjTel as 原始电话,PsjTel1 as 电话1,PsjTel2 as 电话2,PsjFax as 原始传真,");
            strsql.Append("PsjFax1 as 传真1,PsjFax2 as 传真2,PsjZipCode as 邮编,PsjRank as 职务,");
            strsql.Append("PsjERank as 职务英文,PsjDept as 部门,PsjEDept as 部门英文,PsjUnifyRank as 岗位职责,");
            strsql.Append("PsjUnifyDept as 工作性质,PsjIDCard as 身份证号,PsjRemark as 备注,PsjExtField1 as 扩展字段1,");
            strsql.Append("PsjExtField2 as 扩展字段2,PsjGroup as 导入批次,PsjQuality as 数据质量,PsjSource as 数据来源,");
            strsql.Append("ExhName as 所属展会,PsjVisitorCard as 现场卡号,PsjAnswer as 调查问题,PsjOtherLinkInfo as 其他联络信息");
            strsql.Append(",c.ComID as 公司ID,ComTrade as 所属行业,ComProperty as 资金性质");
            strsql.Append(",ComLevel as 公司等级,ComType as 公司性质");
            // Alias j is required because the shared condition's exists subqueries refer to
            // j.PsjID and j.PsnID.
            strsql.Append(" from PersonJoin j left join Exhibition e on e.ExhID=j.PsjPreExhID ");
            strsql.Append(" left join Company c on c.ComID=j.ComID");
            strsql.Append(this.GetTreatResultSearchCondition(DataType, IsBox, ExhiCode, UserID, UserType, BeginTime, EndTime));
            // The generated SQL text is logged under the given user ID before the query runs, so
            // the log entry exists even if the query then fails.
            TOperationLog.SaveLog("导出", "导出人员信息管理处理的数据", strsql.ToString(), UserID);
            return SqlHelper.ExecuteDataset(strsql.ToString());
        }
        /// <summary>
        /// 获取处理后的人员记录数量
        /// </summary>
        /// <returns></returns>
        public string GetTreatResultPersonCount(string DataType, string IsBox, string ExhiCode, string UserID, string UserType, string BeginTime, string EndTime)
        {
            StringBuilder strsql = new StringBuilder();
            // Counts distinct persons, not PersonJoin rows, so a person with several matching
            // records counts once.
            strsql.Append(" select count(distinct PsnID) ");
            strsql.Append(" from PersonJoin j ");
            strsql.Append(this.GetTreatResultSearchCondition(DataType, IsBox, ExhiCode, UserID, UserType, BeginTime, EndTime));
            // ExecuteScalar's result is returned directly as the method's string result.
            return SqlHelper.ExecuteScalar(strsql.ToString());
        }
        /// <summary>
        /// 人员数据处理搜索条件
        /// </summary>
        /// <returns></returns>
        private string GetTreatResultSearchCondition(string DataType, string IsBox, string ExhiCode, string UserID, string UserType, string BeginTime, string EndTime)
        {
            StringBuilder strsql = new StringBuilder();
            // The clause always starts with " where " plus a state predicate. Every later filter,
            // and any text a caller appends, can therefore start with " and ".
            strsql.Append(" where ");
            // DataType selects the processing state. Any value other than the three named cases is
            // matched literally against PsjSysState, for example '失效' or '删除'.
            switch (DataType)
            {

                case "正常":
                    // '正常' keeps normal records whose person appears in no other PersonJoin row.
                    // The subquery refers to the outer row through alias j and excludes that row
                    // itself by PsjID.
                    strsql.Append(" PsjSysState='正常' and not exists ");
                    strsql.Append(" (select t.PsnID from PersonJoin t where t.PsjID<>j.PsjID and t.PsnID=j.PsnID) ");
                    break;
                case "正常且有重复":
                    // The other half of the normal records: at least one other PersonJoin row
                    // shares the same PsnID.
                    strsql.Append(" PsjSysState='正常' and exists ");
                    strsql.Append(" (select t.PsnID from PersonJoin t  where  t.PsjID<>j.PsjID and t.PsnID=j.PsnID) ");
                    break;
                case "未处理":
                    // Unprocessed means the state is NULL, empty or '0'. NULL and empty are mapped
                    // to '0' so one comparison covers all three.
                    strsql.Append(" (case isnull(PsjSysState,'') when '' then '0' else PsjSysState end)='0' ");
                    break;
                default:
                    strsql.Append(" PsjSysState='" + EscapeSqlValue(DataType) + "'");
                    break;
            }
            //是否只显示箱内的数据
            if (IsBox == "1")
            {
                // Restricts to persons in the caller's data box, using the subquery text
                // TUserDataBox builds from the user ID, user type and 'v'. Any IsBox value other
                // than "1" skips this filter.
                strsql.Append(" and PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID, UserType, "v") + ")");
            }
            //接收时间
            if (BeginTime != "")
            {
                // Both time bounds are inclusive and passed as text for the server to convert; an
                // empty string means no bound.
                strsql.Append(" and PsjCreateTime>='" + EscapeSqlValue(BeginTime) + "'");
            }
            if (EndTime != "")
            {
                strsql.Append(" and PsjCreateTime<='" + EscapeSqlValue(EndTime) + "'");
            }
            if (ExhiCode != "")
            {
                // ExhiCode may be a comma-separated list of exhibition IDs; for example, "3,7"
                // yields PsjPreExhID in (3,7).
                strsql.Append(" and PsjPreExhID in (" + SqlNumberList(ExhiCode) + ")");
            }
            //姓名
            if (PsjName != "")
            {
                // From here on, the filters come from this entity's properties rather than the
                // arguments, so callers set them on the instance before calling any method that
                // builds this condition. The name filter matches a substring of the Chinese name,
                // English first name and English last name run together.
                strsql.Append(" and (PsjName + isnull(PsjFirstEName,'')+' '+ isnull(PsjLastEName,'')) like '%" + EscapeSqlValue(PsjName) + "%'");
            }
            //单位
            if (PsjComName != "")
            {
                // Without isnull here, a NULL in either company column makes the concatenation
                // NULL, and the row cannot match.
                strsql.Append(" and (PsjComName+PsjComEName) like '%" + EscapeSqlValue(PsjComName) + "%'");
            }
            //电话
            if (PsjTel != "")
            {
                // The three phone columns are joined with spaces so one pattern searches all of
                // them, and isnull keeps one missing column from turning the whole string NULL.
                strsql.Append(" and (isnull(PsjTel,'')+' '+ isnull(PsjTel1,'')+' ' + isnull(PsjTel2,'')) like '%" + EscapeSqlValue(PsjTel) + "%'");
            }
            //传真
            if (PsjFax != "")
            {
                strsql.Append(" and (isnull(PsjFax,'')+' '+ isnull(PsjFax1,'')+' ' + isnull(PsjFax2,'')) like '%" + EscapeSqlValue(PsjFax) + "%'");
            }
            //手机
            if (PsjMobile != "")
            {
                strsql.Append(" and (isnull(PsjMobile,'')+' '+ isnull(PsjMobile1,'')) like '%" + EscapeSqlValue(PsjMobile) + "%'");
            }
            //电子邮箱
            if (PsjEmail != "")
            {
                strsql.Append(" and (isnull(PsjEmail,'')+' '+ isnull(PsjEmail1,'')) like '%" + EscapeSqlValue(PsjEmail) + "%'");
            }
            //地址
            if (PsjAddress != "")
            {
                strsql.Append(" and (isnull(PsjAddress,'')+' '+ isnull(PsjEAddress,'')) like '%" + EscapeSqlValue(PsjAddress) + "%'");
            }
            //扩展字段1
            if (PsjExtField1 != "")
            {
                strsql.Append(" and PsjExtField1 like '%" + EscapeSqlValue(PsjExtField1) + "%'");
            }
            //扩展字段2
            if (PsjExtField2 != "")
            {
                strsql.Append(" and PsjExtField2 like '%" + EscapeSqlValue(PsjExtField2) + "%'");
            }
            //备注
            if (PsjRemark != "")
            {
                strsql.Append(" and PsjRemark like '%" + EscapeSqlValue(PsjRemark) + "%'");
            }
            //批次
            if (PsjGroup != "")
            {
                // Batch, area, province and city take multi-value input, which QuoteSqlList
                // renders into an in list, unlike the substring filters above.
                strsql.Append(" and PsjGroup in (" + QuoteSqlList(PsjGroup) + ")");
            }
            //地区
            if (PsjArea != "")
            {
                strsql.Append(" and PsjArea in(" + QuoteSqlList(PsjArea) + ")");
            }
            //省
            if (PsjProvince != "")
            {
                strsql.Append(" and PsjProvince in(" + QuoteSqlList(PsjProvince) + ")");
            }
            //城市
            if (PsjCity != "")
            {
                strsql.Append(" and PsjCity in(" + QuoteSqlList(PsjCity) + ")");
            }
            //信用等级
            if (PsjLevel != "")
            {
                // Credit level is a single quoted value even though it sits inside in(...).
                strsql.Append(" and PsjLevel in('" + EscapeSqlValue(PsjLevel) + "')");
            }
            return strsql.ToString();
        }

        /// <summary>
        /// 检查参观人员是否有任务
        /// </summary>
        /// <returns></returns>
        public string CheckPersonTask(string SelectedPerson, string DataType, string IsBox, string ExhiCode, string UserID, string UserType, string BeginTime, string EndTime)
        {
            // Only the two normal states have their tasks checked; for any other DataType an empty
            // string is returned without a query.
            if (DataType.IndexOf("正常") < 0)
            {
                return "";
            }
            else
            {
                string Condition = "";
                // An explicit comma-separated PsnID selection replaces the whole search condition
                // rather than narrowing it.
                if (SelectedPerson == "") { Condition = GetTreatResultSearchCondition(DataType, IsBox, ExhiCode, UserID, UserType, BeginTime, EndTime); }
                else { Condition = " where PsnID in (" + SqlNumberList(SelectedPerson) + ")"; }
                StringBuilder strsql = new StringBuilder();
                strsql.Append(" declare @TaskName varchar(1000)");
                strsql.Append(" select @TaskName='' ");
                // The T-SQL variable is extended once per task row, giving a comma-led list such
                // as ",Task A,Task B".
                strsql.Append(" select @TaskName=@TaskName+','+TskName ");
                strsql.Append(" from Task ");
                // Tasks are found through the LinkRecord rows of the matched persons, and the in
                // over TskID lists each task once.
                strsql.Append(" where TskID in ( ");
                strsql.Append(" select distinct TskID from LinkRecord");
                strsql.Append(" where PsnID in ( ");
                strsql.Append(" select PsnID from PersonJoin j ");
                strsql.Append(Condition);
                strsql.Append("))");
                strsql.Append(" select @TaskName ");
                string TaskName = SqlHelper.ExecuteScalar(strsql.ToString());
                // The leading comma is removed, so ",Task A,Task B" becomes "Task A,Task B". An
                // empty result means none of the persons has a task.
                if (TaskName != "")
                {
                    TaskName = TaskName.Substring(1);
                }
                return TaskName;
            }
        }

        /// <summary>
        /// 人员数据处理，指定展会记录清零，确保没有留下左右信息
        /// </summary>
        public static int DeletePerson(string SelectedPerson, bool DelPerson, string ExhiID, string strGroup, bool IsRepeat)
        {
            // Both ID inputs are validated before concatenation. An empty selection passes through
            // as "" and is replaced below by a subquery.
            SelectedPerson = SqlNumberList(SelectedPerson);
            ExhiID = SqlNumberList(ExhiID);
            // IsRepeat deletes only PersonJoin rows: either the explicit PsjID list or, when none
            // is given, every '失效' row of the exhibition. It returns what ExecuteSQL returns
            // rather than a pre-count.
            if (IsRepeat)
            {
                if (SelectedPerson == "") { SelectedPerson = " select PsjID from PersonJoin where PsjSysState='失效' and PsjPreExhID=" + ExhiID; }
                return SqlHelper.ExecuteSQL(" delete from PersonJoin where PsjID in (" + SelectedPerson + ")");
            }
            else
            {
                if (SelectedPerson == "")
                {
                    if (ExhiID == "")
                    {
                        // '零散数据' in the group list is replaced with "0" before
                        // TPerson.CheckboxParser builds the PsjGroup condition, so those records
                        // are matched by group 0.
                        strGroup = strGroup.Replace("零散数据", "0");
                        SelectedPerson = " select PsjID from PersonJoin where 1=1 " + TPerson.CheckboxParser(strGroup, "PsjGroup");
                    }
                    else
                    {
                        // With an exhibition given, every PersonJoin row of that exhibition is
                        // selected, whatever its state.
                        SelectedPerson = " select PsjID from PersonJoin where PsjPreExhID=" + ExhiID;
                    }
                }
                // The count is taken before the transaction because the selected rows are gone
                // afterwards. It counts only the selected PersonJoin rows, so with DelPerson the
                // returned number leaves out other rows of the same persons that are also removed.
                string PersonCount = SqlHelper.ExecuteScalar("select count(*) from PersonJoin where PsjID in (" + SelectedPerson + ")");
                // Four slots are always filled; unused ones get " select 1" so the array holds no
                // nulls.
                string[] Sqls = new string[4];
                if (DelPerson)
                {
                    // With DelPerson the whole person is removed: change history, the Person row,
                    // exhibition project links, and every PersonJoin row of each affected PsnID,
                    // not only the selected ones.
                    Sqls[0] = " delete from DataChangeHistory where DchSource='person' and DchSourceID in (select distinct PsnID from PersonJoin where PsjID in (" + SelectedPerson + "))";
                    Sqls[1] = " delete from Person where PsnID in (select distinct PsnID from PersonJoin where PsjID in (" + SelectedPerson + "))";
                    // The PersonJoin delete sits in the last slot because the other three
                    // statements find their PsnIDs through PersonJoin.
                    Sqls[3] = " delete from PersonJoin where PsnID in (select distinct PsnID from PersonJoin where PsjID in (" + SelectedPerson + "))";
                    // Project links are removed only for the given exhibition; without one, that
                    // slot stays " select 1".
                    if (ExhiID != "" && !IsRepeat)
                        Sqls[2] = " delete from PersonjoinProject where PsnID in (select distinct PsnID from PersonJoin where PsjID in (" + SelectedPerson + ")) and ExhID = " + ExhiID;
                    else
                        Sqls[2] = " select 1";
                }
                else
                {
                    // Without DelPerson only the selected PersonJoin rows are removed, and Person
                    // and its history stay.
                    Sqls[0] = " delete from PersonJoin where PsjID in (" + SelectedPerson + ")";
                    Sqls[1] = " select 1";
                    Sqls[2] = " select 1";
                    Sqls[3] = " select 1";
                }
                // On success the pre-count is returned. A failed transaction returns -1, which
                // callers must tell apart from a count of 0.
                bool result = SqlHelper.ExecuteTransaction(Sqls);
                if (result)
                {
                    return int.Parse(PersonCount);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// 人员数据处理，删除全部失效和重复
        /// </summary>
        /// <param name="SelectedPerson"></param>
        public bool DeletePersonInfo(string SelectedPerson, bool DelPerson, string DataType, string IsBox, string ExhiCode, string UserID, string UserType, string BeginTime, string EndTime)
        {
            // Unlike the other methods, an explicit PsnID selection is added to the search
            // condition with and, so it narrows the filtered set rather than replacing it.
            string Condition = GetTreatResultSearchCondition(DataType, IsBox, ExhiCode, UserID, UserType, BeginTime, EndTime);
            if (SelectedPerson != "") { Condition += " and PsnID in (" + SqlNumberList(SelectedPerson) + ")"; }
            bool result = false;
            StringBuilder strsql = new StringBuilder();
            // Whole-person deletion happens only for the two normal states with DelPerson; every
            // other combination removes only the matching PersonJoin rows.
            if ((DataType == "正常且有重复" || DataType == "正常") && DelPerson)
            {
                string[] Sqls = new string[3];
                // History comes first, then Person, then PersonJoin last, because the first two
                // statements find their PsnIDs through PersonJoin rows matching the condition.
                strsql.Append(" delete from DataChangeHistory  ");
                strsql.Append(" where DchSource='person' and DchSourceID in ( ");
                strsql.Append(" select PsnID from PersonJoin j ");
                strsql.Append(Condition);
                strsql.Append(")");
                Sqls[0] = strsql.ToString();
                strsql = new StringBuilder();
                strsql.Append(" delete from Person  ");
                strsql.Append(" where PsnID in ( ");
                strsql.Append(" select PsnID from PersonJoin j ");
                strsql.Append(Condition);
                strsql.Append(")");
                Sqls[1] = strsql.ToString();
                // This removes every PersonJoin row of each matched person, including rows outside
                // the filter, such as rows for other exhibitions.
                Sqls[2] = " delete from PersonJoin where PsnID in (select PsnID from PersonJoin j " + Condition + ")";
                result = SqlHelper.ExecuteTransaction(Sqls);
                // The log is written after the transaction, whatever its result, with the three
                // statements joined by "|".
                TOperationLog.SaveLog("删除", "人员数据管理，删除人员信息，则先删除VisitorChange，再删除Person，然后删除PeronJoin", Sqls[0].ToString() + "|" + Sqls[1].ToString() + "|" + Sqls[2].ToString(), UserID);
            }
            else
            {
                // In this branch the log is written before the delete runs.
                TOperationLog.SaveLog("删除", "人员数据管理，删除状态为“删除”或“失效”的记录，只删除“参观历史”数据", "delete from PersonJoin where PsjID in (select PsjID from PersonJoin j " + Condition + ")", UserID);
                int sqlResult = SqlHelper.ExecuteSQL(" delete from PersonJoin where PsjID in (select PsjID from PersonJoin j " + Condition + ")");
                // Zero deleted rows is reported as false, the same as a failure.
                if (sqlResult > 0) result = true;
            }
            return result;
        }
        /// <summary>
        /// 人员数据处理，设置为有效数据
        /// </summary>
        /// <param name="SelectedPerson"></param>
        public int SetPersonAvailable(string SelectedPerson, string DataType, string IsBox, string ExhiCode, string UserID, string UserType, string BeginTime, string EndTime)
        {
            // Puts persons back into the unprocessed state so they can be processed again. An
            // explicit PsnID selection replaces the search condition.
            string Condition = "";
            if (SelectedPerson == "") { Condition = GetTreatResultSearchCondition(DataType, IsBox, ExhiCode, UserID, UserType, BeginTime, EndTime); }
            else { Condition = " where PsnID in (" + SqlNumberList(SelectedPerson) + ")"; }
            string[] Sqls = new string[2];
            StringBuilder strsql = new StringBuilder();
            // Person is updated first because the second statement sets PsnID to 0, which would
            // break the link this subquery uses.
            strsql.Append(" Update Person Set PsnSysState='正常' ");
            strsql.Append(" where PsnID in ( ");
            strsql.Append(" select PsnID from PersonJoin j ");
            strsql.Append(Condition);
            strsql.Append(")");
            Sqls[0] = strsql.ToString();
            strsql = new StringBuilder();
            // PsjSysState '0' is what the '未处理' condition treats as unprocessed, and PsnID 0
            // detaches the record from its person.
            strsql.Append(" update PersonJoin set PsjIfTreatRepeat=0,PsnID=0,PsjSysState='0' ");
            strsql.Append(" where PsnID in ( ");
            strsql.Append(" select PsnID from PersonJoin j ");
            strsql.Append(Condition);
            strsql.Append(")");
            Sqls[1] = strsql.ToString();
            // The count is taken before the transaction because afterwards these rows have PsnID 0
            // and no longer match.
            string PersonCount = SqlHelper.ExecuteScalar(" select count(*) from PersonJoin where PsnID in ( select PsnID from PersonJoin j " + Condition + ")");
            // Returns the pre-count on success and -1 when the transaction fails.
            return SqlHelper.ExecuteTransaction(Sqls) ? int.Parse(PersonCount) : -1;
        }



        /// <summary>
        /// Returns every PersonJoin row with all columns, unfiltered.
        /// </summary>
        public DataSet GetPersonJoinList()
        {
            DataSet mySet = SqlHelper.ExecuteDataset("select * from PersonJoin where 1=1");
            return mySet;
        }
        /// <summary>
        /// 获取现场观众。（预登记观众和现场观众的表现不一样）
        /// </summary>
        /// <returns></returns>
        public DataSet GetResgorVisitor()
        {
            //find vistor of onsite regestration
            StringBuilder sbSql = new StringBuilder();
            // Unlike the treatment condition, these filters apply whenever a property is not null,
            // so an empty string still adds an equality test against ''.
            sbSql.Append("select  ");
            // PsjCreateTime is converted with style 120 into char(10), which keeps only the
            // yyyy-mm-dd date part.
            sbSql.Append("	PsjID,PsnID,PsjName,PsjFirstEName,PsjLastEName,PsjGender,PsjComName,PsjComEName,PsjTrade,PsjLevel,PsjType,PsjCountryCode,PsjCityCode,PsjContinent,PsjCountry,PsjArea,PsjProvince,PsjCity,PsjDistrict,PsjWebUrl,PsjEmail,PsjEmail1,PsjAddress,PsjEAddress,PsjMobile,PsjMobile1,PsjTel,PsjTel1,PsjTel2,PsjFax,PsjFax1,PsjFax2,PsjJoinType,PsjZipCode,PsjRank,PsjERank,PsjDept,PsjEDept,PsjUnifyRank,PsjUnifyDept,PsjIDCard,PsjRemark,PsjExtField1,PsjExtField2,CreatorID,ModifierID,DeleterID,PsjGroup,PsjQuality,PsjSource,PsjPreExhID,PsjRestDay,PsjRestTime,PsjVisibility,PsjVisitorCard,PsjAnswer,PsjComTradeKey1,PsjComTradeKey2,PsjComNameKey,PsjComCityKey,PsjComModelKey,PsjSysState, Convert(Char(10),PsjCreateTime,120) as PsjCreateTime,PsjIfTreatKey,PsjIfTreatRepeat,PsjIfTreatCom,ComID,AtrID");
            sbSql.Append(" from PersonJoin pj");
            sbSql.Append(" where  1=1 ");
            // values is handed to DbAutoUtil.ParamList with the city filter and later to
            // ExecuteDataSet, so whatever ParamList adds travels with this query.
            List<object> values = new List<object>();
            if(PsjName != null){
			sbSql.Append("	and PsjName = '" + EscapeSqlValue(PsjName) + "'	");
			}
            //城市
            if(PsjCity != null){
			sbSql.Append("	and PsjCity in(" + DbAutoUtil.ParamList(values, PsjCity) + ")	");
			}
            if(PsjPreExhID != null){
			sbSql.Append("	and PsjPreExhID = '" + EscapeSqlValue(PsjPreExhID) + "'	");
            }
            if (PsjTrade != null)
            {
                // Trade is matched against the company's ComTrade, not the record's own PsjTrade
                // column.
                sbSql.Append("and ComID in (select ComID from Company where ComTrade='" + EscapeSqlValue(PsjTrade) + "')");
            }

            // Only records with an empty or NULL actor ID whose Person has a non-empty login
            // password are returned.
            sbSql.Append(" and isnull(AtrID,'')='' and exists (select PsnID from Person P where isnull(PsnLoginPwd,'')<>'' and pj.PsnID=P.PsnID)");
            sbSql.Append(ElseString);

            return DbAutoUtil.ExecuteDataSet(sbSql.ToString(), values, "");
        }
        /// <summary>
        /// Counts with the same property filters as GetResgorVisitor, and the count comes back as
        /// the single cell of a DataSet rather than as a scalar.
        /// </summary>
        public DataSet GetResgorVisitorCount()
        {
            //find vistor of onsite regestration
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select  ");
            sbSql.Append("	count(1)");
            sbSql.Append(" from PersonJoin pj");
            sbSql.Append(" where  1=1 ");
            List<object> values = new List<object>();
            if (PsjName != null)
            {
                sbSql.Append("	and PsjName = '" + EscapeSqlValue(PsjName) + "'	");
            }
            //城市
            if (PsjCity != null)
            {
                sbSql.Append("	and PsjCity in(" + DbAutoUtil.ParamList(values, PsjCity) + ")	");
            }
            if (PsjPreExhID != null)
            {
                sbSql.Append("	and PsjPreExhID = '" + EscapeSqlValue(PsjPreExhID) + "'	");
            }
            if (PsjTrade != null)
            {
                sbSql.Append("and ComID in (select ComID from Company where ComTrade='" + EscapeSqlValue(PsjTrade) + "')");
            }

            // The same actor and login-password restriction as the list query.
            sbSql.Append(" and isnull(AtrID,'')='' and exists (select PsnID from Person P where isnull(PsnLoginPwd,'')<>'' and pj.PsnID=P.PsnID)");

            return DbAutoUtil.ExecuteDataSet(sbSql.ToString(), values, "");
        }

        /// <summary>
        /// Returns the AtrID of the person's record at the given exhibition, as the string
        /// ExecuteScalar yields; both IDs must be numeric or SqlNumberList throws.
        /// </summary>
        public static string GetPersonActorCode(string PersonID, string ExhiID)
        {
            StringBuilder strsql = new StringBuilder();
            strsql.Append(" select AtrID from PersonJoin where PsnID=" + SqlNumberList(PersonID));
            strsql.Append(" and PsjPreExhID=" + SqlNumberList(ExhiID));
            return SqlHelper.ExecuteScalar(strsql.ToString());
        }

        /// <summary>
        /// 检查该展会下，是否存在该人员。有演员ID就连演员ID（现场也可以有参观人员的）
        /// </summary>
        /// <param name="ExhiID"></param>
        /// <param name="PersonID"></param>
        /// <param name="AtrID"></param>
        /// <returns></returns>
        public static bool CheckPerson(string ExhiID, string PersonID, string AtrID)
        {
            // If either ID is empty, no query runs and the result is false.
            if (ExhiID == "" || PersonID == "")
            {
                return false;
            }
            StringBuilder strsql = new StringBuilder();
            strsql.Append(" select count(*) from PersonJoin ");
            strsql.Append(" where PsjPreExhID=" + SqlNumberList(ExhiID) + " and PsnID=" + SqlNumberList(PersonID));
            // An empty AtrID matches only rows whose AtrID is NULL, so rows carrying an actor ID
            // are not counted when none is given.
            if (AtrID != "") { strsql.Append(" and AtrID=" + SqlNumberList(AtrID)); }
            else { strsql.Append(" and AtrID is null"); }
            string count = SqlHelper.ExecuteScalar(strsql.ToString());
            // Any count other than empty or "0" means the person exists at that exhibition.
            if (count == "" || count == "0") { return false; }
            return true;
        }

        #region 用于统计报表中的相关
        /// <summary>
        /// 获取基于关键字的统计列表
        /// </summary>
        /// <returns></returns>
        public static DataSet GetStatListByKey(string KeyType, string ExhiCode, bool IsBox, bool IsOrderByeKey, string UserType, string UserID, string strMax, string strMin,string currview, string Export)
        {
            // Builds one statistics query per key type over PersonJoin, filtered by exhibitions,
            // data box and view, with optional minimum and maximum bounds and a choice of
            // ordering.
            StringBuilder strsql = new StringBuilder();
            StringBuilder strNum = new StringBuilder();
            if (ExhiCode != "")
            {
                // strNum collects the filters shared by every branch below and is pasted into each
                // subquery after its non-empty key test, which is why each of its clauses starts
                // with " and ". TPerson.ParserSql builds the exhibition predicate from ExhiCode
                // with 'or', and the parentheses keep it as one and-term.
                strNum.Append(" and (" + TPerson.ParserSql(ExhiCode, "or", "PsjPreExhID", true, false) + ")");
            }
            //权限控制
            if (IsBox)
            {
                strNum.Append(" and PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID, UserType, "v") + ")");
            }
            // currview "0" counts onsite visitors ('现场观众'), any other value counts pre-registered
            // ones ('预登记'), and deleted records are excluded either way.
            if (currview == "0")
            {
                strNum.Append(" and PsjJoinType='现场观众' and PsjSysState!='删除' ");
            }
            else if (currview == "2")
            {
                strNum.Append(" and PsjJoinType='预登记' and PsjSysState<>'删除' ");
            }
            else
            {
                strNum.Append(" and PsjJoinType='预登记' and PsjSysState<>'删除' ");
            }
            // Field names the numeric column used by the bounds and the sort. Branches whose
            // StatCount is a text label switch it to PersonCount.
            string Field = "StatCount";
            switch (KeyType)
            {

                case "UnitKey":
                    // Trade keys 1 and 2 are stacked with union all, so a record with both keys
                    // counts under each of them.
                    strsql.Append(" select charkey,StatCount from ( " );
                    strsql.Append(" select charKey,sum(PersonCount) as PersonCount, ");
                    // Inner groups are key plus company; the outer sum gives persons and count(*)
                    // gives companies. So 3 persons in one company and 2 in another under the same
                    // key show as "5(2)".
                    strsql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount from ");
                    strsql.Append(" ( ");
                    strsql.Append(" select PsjComTradeKey1 as charKey,ComID,count(*) as PersonCount from PersonJoin ");
                    strsql.Append("  where isnull(PsjComTradeKey1,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjComTradeKey1,ComID ");
                    strsql.Append(" union all ");
                    strsql.Append(" select PsjComTradeKey2 as charKey,ComID,count(*) as PersonCount from PersonJoin ");
                    strsql.Append(" where isnull(PsjComTradeKey2,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjComTradeKey2,ComID ");
                    // The grouped query is wrapped as z so a where on PersonCount can be appended
                    // after the switch, even though PersonCount is not in the final column list.
                    strsql.Append(" )x group by charKey )z ");
                    Field = "PersonCount";
                    break;
                case "Unit":
                    strsql.Append(" select charKey, StatCount from (");
                    // The company-name key uses the same persons(companies) label as the trade
                    // keys, grouped on PsjComNameKey.
                    strsql.Append(" select PsjComNameKey as charKey,sum(PersonCount) as PersonCount, ");
                    strsql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strsql.Append(" from (  select PsjComNameKey ,ComID,count(*) as PersonCount from PersonJoin  where isnull(PsjComNameKey,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjComNameKey,ComID)x");
                    strsql.Append(" group by PsjComNameKey ) z ");
                    Field = "PersonCount";
                    break;
                case "Mode":
                    strsql.Append(" select charKey, StatCount from (");
                    strsql.Append(" select PsjComModelKey as charKey,sum(PersonCount) as PersonCount, ");
                    strsql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strsql.Append(" from (  select PsjComModelKey ,ComID,count(*) as PersonCount from PersonJoin  where isnull(PsjComModelKey,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjComModelKey,ComID)x");
                    strsql.Append(" group by PsjComModelKey ) z ");
                    Field = "PersonCount";
                    break;
                case "UnifyDept":
                    strsql.Append(" select * from (");
                    // The unified department and rank branches count records directly, so
                    // StatCount is already numeric and Field stays "StatCount".
                    strsql.Append(" select PsjUnifyDept as charKey,count(*) as StatCount from PersonJoin ");
                    strsql.Append(" where isnull(PsjUnifyDept,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjUnifyDept");
                    strsql.Append(" ) x ");
                    break;
                case "UnifyRank":
                    strsql.Append(" select * from (");
                    strsql.Append(" select PsjUnifyRank as charKey,count(*) as StatCount from PersonJoin ");
                    strsql.Append(" where isnull(PsjUnifyRank,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjUnifyRank");
                    strsql.Append(" ) x ");
                    break;
                case "Rank":
                    strsql.Append(" select * from (");
                    // Chinese and English ranks are merged: per-column counts are stacked with
                    // union all and summed per key, so a record with both values counts once under
                    // each.
                    strsql.Append("select charkey,sum(number) as StatCount from ");
                    strsql.Append("(");
                    strsql.Append(" select PsjRank as charkey,count(*) as number from PersonJoin ");
                    strsql.Append(" where isnull(PsjRank,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjRank ");
                    strsql.Append(" union all ");
                    strsql.Append(" select PsjERank as charkey,count(*) as number from PersonJoin ");
                    strsql.Append(" where isnull(PsjERank,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjERank ");
                    strsql.Append(") as a group by charKey");
                    strsql.Append(" ) x ");
                    break;
                case "Dept":
                    strsql.Append(" select * from (");
                    strsql.Append("select charkey,sum(number) as StatCount from ");
                    strsql.Append("(");
                    strsql.Append(" select PsjDept as charkey,count(*) as number from PersonJoin ");
                    strsql.Append(" where isnull(PsjDept,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjDept ");
                    strsql.Append(" union all ");
                    strsql.Append(" select PsjEDept as charkey,count(*) as number from PersonJoin ");
                    strsql.Append(" where isnull(PsjEDept,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjEDept ");
                    strsql.Append(") as a group by charKey");
                    strsql.Append(" ) x ");
                    break;
                case "City":
                    // City, province, area and country follow the same persons(companies) pattern
                    // as the company-name branch.
                    strsql.Append(" select charKey, StatCount from (");
                    strsql.Append(" select PsjCity as charKey,sum(PersonCount) as PersonCount, ");
                    strsql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strsql.Append(" from ( ");
                    strsql.Append(" select PsjCity,ComID,count(*) as PersonCount from PersonJoin ");
                    strsql.Append(" where isnull(PsjCity,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjCity,ComID)x");
                    strsql.Append(" group by PsjCity ) y ");
                    Field = "PersonCount";
                    break;
                case "Province":
                    strsql.Append(" select charKey, StatCount from (");
                    strsql.Append(" select PsjProvince as charKey,sum(PersonCount) as PersonCount, ");
                    strsql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strsql.Append(" from ( ");
                    strsql.Append(" select PsjProvince,ComID,count(*) as PersonCount from PersonJoin ");
                    strsql.Append(" where isnull(PsjProvince,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjProvince,ComID)x");
                    strsql.Append(" group by PsjProvince ) y ");
                    Field = "PersonCount";
                    break;
                case "Area":
                    strsql.Append(" select charKey, StatCount from (");
                    strsql.Append(" select PsjArea as charKey,sum(PersonCount) as PersonCount, ");
                    strsql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strsql.Append(" from ( ");
                    strsql.Append(" select PsjArea,ComID,count(*) as PersonCount from PersonJoin ");
                    strsql.Append(" where isnull(PsjArea,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjArea,ComID)x");
                    strsql.Append(" group by PsjArea ) y ");
                    Field = "PersonCount";
                    break;
                case "Country":
                    strsql.Append(" select charKey, StatCount from (");
                    strsql.Append(" select PsjCountry as charKey,sum(PersonCount) as PersonCount, ");
                    strsql.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    strsql.Append(" from ( ");
                    strsql.Append(" select PsjCountry,ComID,count(*) as PersonCount from PersonJoin ");
                    strsql.Append(" where isnull(PsjCountry,'')<>'' ");
                    strsql.Append(strNum.ToString());
                    strsql.Append(" group by PsjCountry,ComID)x");
                    strsql.Append(" group by PsjCountry ) y ");
                    Field = "PersonCount";
                    break;
            }
           
            // Bounds are inclusive. The where keyword is added only once, and the maximum bound
            // uses "and" when a minimum bound has already opened the clause.
            if (strMin != "")
            {
                strsql.Append(" where " + Field + ">=" + SqlNumberList(strMin));
            }
            if (strMax != "")
            {
                strsql.Append((strMin != "" ? " and " : " where ") + Field + "<=" + SqlNumberList(strMax));
            }
            // Results are ordered either by key alone, or by the numeric field descending with the
            // key breaking ties.
            if (IsOrderByeKey)
            {
                strsql.Append(" order by charkey");
            }
            else
            {
                strsql.Append(" order by " + Field + " desc,charkey");
            }
            // Only an Export value of exactly "Export" logs the SQL under the user ID, and it does
            // so before the query runs.
            if (Export == "Export")
            {
                TOperationLog.SaveLog("导出", "导出信息一览中" + KeyType + "的全部列表", strsql.ToString(), UserID);
            }
            return SqlHelper.ExecuteDataset(strsql.ToString());
        }
        #endregion
    }
}
