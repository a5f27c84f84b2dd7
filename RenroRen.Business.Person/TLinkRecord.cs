/*
 * Maps rows of the LinkRecord table, each tying a person to a task along with its contact state,
 * result, plan time and owner, onto a string-field entity and runs the SQL around them. Instance
 * methods read filters or values from the object's own fields, while static helpers take their
 * inputs as parameters. Every query is built by string concatenation, with each value passed
 * through EscapeSql, or through QuoteSqlList for comma-separated ID lists, and then handed to
 * SqlHelper. Skip expects LrdID, PlkID and LrdLinkState to be loaded first, for example by GetOne,
 * because it reads them from the instance.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;

using CommonBasic.Data;
using CommonBasic.Common;

namespace RenroRen.Business.Person
{
    /// <summary>
    /// Entity holding one LinkRecord row; the base class supplies the table and column metadata set
    /// in InitializeObj, GetInsertSql and the shared SqlHelper access.
    /// </summary>
    public class TLinkRecord : Entity
    {
        /// <summary>
        /// Every column is held as a string, including int, bit and datetime values, and null is
        /// meaningful: GetList skips a filter whose field is null, and GetOne uses LrdID only when
        /// it is not null.
        /// </summary>
        public string LrdID;
        public string TskID;
        public string PsnID;
        public string TskType;
        public string LrdGrade;
        public string LrdResult;
        public string LrdCreator;
        public string LrdLinkState;
        public string LrdHistory;
        public string LrdReason;
        public string LrdPlanTime;
        public string LrdNextTime;
        public string LrdRecordpath;
        public string LrdTarget;
        public string LrdAnswer;
        public string LrdLastLinkTime;
        public string LrdLastLinkStfID;
        public string LrdIfBack;
        public string LrdTimes;
        public string LrdSysState;
        public string LrdReplyTime;
        public string LrdRemark;
        public string LrdSource;
        public string LrdName;
        public string ComID;
        public string ExhID;
        public string PlkID;
        public string LrdOwnerID;        
        public string AtrID;
        /// <summary>
        /// Initialized to an empty string rather than null, unlike the other fields.
        /// </summary>
        public string FunctionCode = "";
        public string SourceOfPortal = "";
        public TLinkRecord()
        {
            // Both constructors only load the table metadata, so every data field starts as null
            // apart from the two initialized ones.
            InitializeObj();
        }
        public TLinkRecord(string TableEName)
        {
            InitializeObj();
        }
        /// <summary>
        /// Sets the base Entity table name, the column map and the key column; both constructors
        /// call it, so the metadata is always present before any SQL helper on the base runs.
        /// </summary>
        public void InitializeObj()
        {
            //基本信息 ***
            TableName = "LinkRecord";		//表名称
            // Semicolon-separated entries, each a comma-separated record that starts with the
            // field name, table and column and later holds a label, a SQL type and a flag code;
            // the LrdID entry's flag code differs from all the others.
            DatabaseColVsFieldName = "LrdID,LinkRecord,LrdID,,,,流水号,int,QLMVPS,;" +
                "TskID,LinkRecord,TskID,,,,任务ID,int,QLMVE,;" +
                "PsnID,LinkRecord,PsnID,,,,观众ID,int,QLMVE,;" +
                "ComID,LinkRecord,ComID,,,,公司ID,int,QLMVE,;" +
                "ExhID,LinkRecord,ExhID,,,,展会ID,int,QLMVE,;" +
                "PlkID,LinkRecord,PlkID,,,,联络目标ID,int,QLMVE,;" +
                "LrdOwnerID,LinkRecord,LrdOwnerID,,,,任务所有人ID,int,QLMVE,;" +

                "TskType,LinkRecord,TskType,,,,联络类型,varchar,QLMVE,;" +
                "LrdGrade,LinkRecord,LrdGrade,,,,联络任务等级,varchar,QLMVE,;" +
                "LrdCreator,LinkRecord,LrdCreator,,,,任务提交者,varchar,QLMVE,;" +
                "LrdResult,LinkRecord,LrdResult,,,,联络结果,varchar,QLMVE,;" +
                "LrdLinkState,LinkRecord,LrdLinkState,,,,联络状态,varchar,QLMVE,;" +

                "LrdHistory,LinkRecord,LrdHistory,,,,联络历史,varchar,QLMVE,;" +
                "LrdReason,LinkRecord,LrdReason,,,,出错原因,varchar,QLMVE,;" +
                "LrdPlanTime,LinkRecord,LrdPlanTime,,,,计划联络时间,datetime,QLMVE,;" +
                "LrdNextTime,LinkRecord,LrdNextTime,,,,下次联络时间,datetime,QLMVE,;" +
                "LrdRecordpath,LinkRecord,LrdRecordpath,,,,录音文件路径,nvarchar,QLMVE,;" +     
    
                "LrdTarget,LinkRecord,LrdTarget,,,,联络信息,varchar,QLMVE,;" +
                "LrdAnswer,LinkRecord,LrdAnswer,,,,调查,nvarchar,QLMVE,;" +
                "LrdLastLinkTime,LinkRecord,LrdLastLinkTime,,,,最后联络时间,datetime,QLMVE,;" +
                "LrdLastLinkStfID,LinkRecord,LrdLastLinkStfID,,,,最后联络人,int,QLMVE,;" +
                "LrdIfBack,LinkRecord,LrdIfBack,,,,是否回答了调查问题,bit,QLMVE,;" +     

                "LrdTimes,LinkRecord,LrdTimes,,,,联络次数,int,QLMVE,;" +
                "LrdSysState,LinkRecord,LrdSysState,,,,状态,varchar,QLMVE,;" +
                "LrdReplyTime,LinkRecord,LrdReplyTime,,,,反馈时间,datetime,QLMVE,;" +
                "LrdRemark,LinkRecord,LrdRemark,,,,备注,varchar,QLMVE,;" +
                "LrdSource,LinkRecord,LrdSource,,,,数据来源,varchar,QLMVE,;" ;

            // Marks LrdID as the key column in the base Entity settings.
            IdColumnName = "LrdID";
        }

        /// <summary>
        /// Loads one record into this instance: by LrdID when it is set, otherwise by the TskID and
        /// PsnID pair; when several rows match, the first one in the ordering wins.
        /// </summary>
        public void GetOne()
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select  ");
            sbSql.Append(" LrdID,TskID,PlkID,PsnID,ComID,ExhID,TskType,LrdOwnerID,LrdGrade,LrdCreator,LrdResult,LrdLinkState,LrdHistory,LrdReason,LrdPlanTime,LrdNextTime,LrdRecordpath,LrdTarget,LrdAnswer,LrdLastLinkTime,LrdLastLinkStfID,LrdIfBack,LrdTimes,LrdReplyTime,LrdRemark,LrdSource,LrdSysState");
            sbSql.Append(" from LinkRecord");
            sbSql.Append(" where  1=1 ");
            if (LrdID != null) { sbSql.Append(" and LrdID = '" + EscapeSql(LrdID) + "' "); }
            else
            {
                // If TskID or PsnID is null, EscapeSql returns null, and C# concatenation turns it
                // into an empty quoted literal, so the filter becomes a comparison with ''.
                sbSql.Append(" and TskID = '" + EscapeSql(TskID) + "' ");
                sbSql.Append(" and PsnID = '" + EscapeSql(PsnID) + "' ");
            }
            // Sorts by LrdReplyTime ascending, then by LrdLastLinkTime descending, so the row read
            // below is the one with the earliest reply time.
            sbSql.Append(" order by LrdReplyTime,LrdLastLinkTime desc");

            DataSet DsOne = SqlHelper.ExecuteDataset(sbSql.ToString());
            // When there is no row, the method returns with every field left as it was, so callers
            // cannot tell a miss from a hit by the fields alone.
            if (DsOne == null || DsOne.Tables[0].Rows.Count < 1) return;

            DataRow row;
            row = DsOne.Tables[0].Rows[0];
            LrdID = row["LrdID"].ToString();
            TskID = row["TskID"].ToString();
            PsnID = row["PsnID"].ToString();
            LrdLinkState = row["LrdLinkState"].ToString();
            TskType = row["TskType"].ToString();
            LrdGrade = row["LrdGrade"].ToString();
            LrdResult = row["LrdResult"].ToString();
            LrdHistory = row["LrdHistory"].ToString();
            LrdReason = row["LrdReason"].ToString();
            LrdPlanTime = row["LrdPlanTime"].ToString();
            LrdNextTime = row["LrdNextTime"].ToString();
            LrdRecordpath = row["LrdRecordpath"].ToString();
            LrdTarget = row["LrdTarget"].ToString();
            LrdAnswer = row["LrdAnswer"].ToString();
            LrdLastLinkTime = row["LrdLastLinkTime"].ToString();
            LrdLastLinkStfID = row["LrdLastLinkStfID"].ToString();
            LrdIfBack = row["LrdIfBack"].ToString();
            LrdTimes = row["LrdTimes"].ToString();
            LrdReplyTime = row["LrdReplyTime"].ToString();
            LrdRemark = row["LrdRemark"].ToString();
            LrdCreator = row["LrdCreator"].ToString();
            ComID = row["ComID"].ToString();
            ExhID = row["ExhID"].ToString();
            LrdOwnerID = row["LrdOwnerID"].ToString();
            PlkID = row["PlkID"].ToString();
        }

        /// <summary>
        /// Builds a filter from each non-null field, combined with AND; an empty string is not
        /// null, so an empty field still filters, on equality with ''.
        /// </summary>
        public DataSet GetList()
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select  ");
            sbSql.Append(" LrdID,TskID,PsnID,PlkID,ComID,ExhID,LrdOwnerID,TskType,LrdGrade,LrdCreator,LrdResult,LrdLinkState,LrdHistory,LrdReason,LrdPlanTime,LrdNextTime,LrdRecordpath,LrdTarget,LrdAnswer,LrdLastLinkTime,LrdLastLinkStfID,LrdIfBack,LrdTimes,LrdReplyTime,LrdRemark,LrdSource,LrdSysState");
            sbSql.Append(" from LinkRecord");
            sbSql.Append(" where  1=1 ");
            if (LrdID != null) { sbSql.Append(" and LrdID = '" + EscapeSql(LrdID) + "' "); }
            if (TskID != null) { sbSql.Append(" and TskID = '" + EscapeSql(TskID) + "' "); }
            if (PsnID != null) { sbSql.Append(" and PsnID = '" + EscapeSql(PsnID) + "' "); }
            
            if (LrdResult != null) { sbSql.Append(" and LrdResult = '" + EscapeSql(LrdResult) + "' "); }
            if (LrdLinkState != null) { sbSql.Append(" and LrdLinkState = '" + EscapeSql(LrdLinkState) + "' "); }
            // Plan time is a strict upper bound: records planned before the given time match, and
            // a record planned exactly at it does not.
            if (LrdPlanTime != null) { sbSql.Append(" and LrdPlanTime < '" + EscapeSql(LrdPlanTime) + "' "); }
            if (LrdOwnerID != null) { sbSql.Append(" and LrdOwnerID='" + EscapeSql(LrdOwnerID) + "' "); }
            if (PlkID != null) { sbSql.Append(" and PlkID='" + EscapeSql(PlkID) + "' "); }
            
            sbSql.Append(" order by LrdPlanTime DESC");
            return SqlHelper.ExecuteDataset(sbSql.ToString());
        }

        /// <summary>
        /// 获取联络目标的联络记录数
        /// </summary>
        public static string GetRecordCountByPlkID(string strPlkID)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select count(*) ");
            sbSql.Append(" from LinkRecord");
            sbSql.Append(" where  PlkID='" + EscapeSql(strPlkID) + "'");
            return SqlHelper.ExecuteScalar(sbSql.ToString());
        }

        /// <summary>
        /// 通过联络目标ID获取联络记录
        /// </summary>
        public static DataSet GetListByPlkID(string strPlkID,string strOjaType)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select  ");
            if (strOjaType == "人员")
            {
                sbSql.Append(" LrdID,r.TskID,TskName,PsnID,PlkID,ComID,r.ExhID,r.TskType,LrdResult,LrdReason,LrdPlanTime,LrdReply");
                sbSql.Append(" from LinkRecord r inner join Task t on t.TskID=r.TskID");
                sbSql.Append(" where r.TskType<>'其它' and PlkID='" + EscapeSql(strPlkID) + "'");
            }
            else
            {
                sbSql.Append(" LrdID,t.TskID,TskName,r.PsnID,l.PlkID,p.PsnName,l.ComID,r.ExhID,t.TskType,LrdResult,LrdReason,LrdPlanTime,LrdReply");
                sbSql.Append(" from personlink l left join task t  on t.ojaid=l.ojaid ");
                sbSql.Append(" left join LinkRecord r on r.PlkID=l.PlkID and r.TskID=t.TskID ");
                sbSql.Append(" left join Person p on p.PsnID=r.PsnID ");
                // Because the TskType test sits in WHERE, rows whose task join found no match have
                // a NULL TskType and are dropped, even though the join itself is a left join.
                sbSql.Append(" where l.plkid='" + EscapeSql(strPlkID) + "' and t.TskType<>'其它' ");
            }
            sbSql.Append(" order by LrdCreateTime DESC");
            return SqlHelper.ExecuteDataset(sbSql.ToString());
        }

        /// <summary>
        /// 检查观众是否已在任务中
        /// </summary>
        public static Boolean CheckIsVisiotrInTask(string VisitorID, string TaskID)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(" select count(*) from LinkRecord ");
            sbSql.Append(" where PsnID='" + EscapeSql(VisitorID) + "'");
            sbSql.Append(" and TskID='" + EscapeSql(TaskID) + "'");
            String strCount = SqlHelper.ExecuteScalar(sbSql.ToString());
            if (strCount == "0")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 解锁联络记录
        /// </summary>
        public static void UnlockLinkRecord()
        {
            // Rows with a NULL lrdlastlinktime give a NULL difference, the comparison is not true,
            // and they are never reset by this statement.
            SqlHelper.ExecuteSQL("update linkrecord  set lrdlinkstate='0' where lrdlinkstate='1' and datediff(n,lrdlastlinktime,getdate())>30 ");
        }

        /// <summary>
        /// 通过优先表更改联络记录所有人
        /// </summary>
        public static int SetLinkRecordOwnerByPotential(string strTsk, string strPsnIDs)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(" update LinkRecord set LrdOwnerID = ISNULL(p.ptvOwnerID,0) ");
            sbSql.Append(" from LinkRecord l left join PotentialVisitor p on p.PsnID=l.PsnID and p.ExhID=l.ExhID");
            sbSql.Append(" where TskID='" + EscapeSql(strTsk) + "' and l.PsnID in (" + QuoteSqlList(strPsnIDs) + ")");
            return SqlHelper.ExecuteSQL(sbSql.ToString());
        }

        /// <summary>
        /// 将观众添加到任务中（如果观众已存在于任务中，不生成新的联络记录；返回联络ID）
        /// </summary>
        public static string AddVisitorToTask(string TaskType, string PersonID,string TaskID, string ExhID,string strInfo, string UserName, string UserID)
        {
            //判断观众是否在联络列表中
            string LinkRecordID=SqlHelper.ExecuteScalar("select top 1 LrdID from LinkRecord where PsnID='" + EscapeSql(PersonID) + "' and TskID='" + EscapeSql(TaskID) + "'");
            if (LinkRecordID != "")
                return LinkRecordID;

            //获取公司ID
            String strComID = SqlHelper.ExecuteScalar("select ComID from Person where PsnID='" + EscapeSql(PersonID) + "'");
            
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(" insert into LinkRecord(LrdSysState,LrdCreator,LrdSource,LrdLastLinkStfID,LrdGrade,TskType,TskID");
            // The ExhID column and its value are added under the same condition, so the column
            // list and the values list stay aligned; any change to one must be mirrored in the
            // other.
            if (ExhID != "")
            {
                sbSql.Append(",ExhID");
            }
            sbSql.Append(",PsnID,LrdLinkState,LrdPlanTime,LrdIfNew,LrdTarget,ComID)");
            // New records start with system state '正常', source 'Person', grade '优先', and the
            // creating user as both creator and last link staff.
            sbSql.Append(" values ('正常','"+EscapeSql(UserName)+"','Person','"+EscapeSql(UserID)+"','优先','"+EscapeSql(TaskType)+"','"+EscapeSql(TaskID)+"'");
            if (ExhID != "")
            {
                sbSql.Append(",'" + EscapeSql(ExhID) + "'");
            }
            // Link state '1', plan time set to the current server time and LrdIfNew set to 1 mark
            // the record as new and due now.
            sbSql.Append(",'" + EscapeSql(PersonID) + "','1',getdate(),1,'" + EscapeSql(strInfo) + "','" + EscapeSql(strComID) + "')");
            // Running the identity select in the same batch makes the scalar result the LrdID of
            // the row just inserted.
            sbSql.Append(" select @@identity ");
            
            return SqlHelper.ExecuteScalar(sbSql.ToString());
        }

        /// <summary>
        /// 获取任务的反馈情况（Planner）
        /// </summary>
        public static DataSet GetReturnedTaskList(string TaskID)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(" select LrdID,l.PsnID,LrdResult,LrdReason,LrdTarget,LrdReply,");
            // Uses PsnName when it is neither null nor empty, otherwise the English first and last
            // names joined by a space.
            sbSql.Append("(case isnull(v.PsnName,'') when '' then v.PsnFirstEName+' '+ v.PsnLastEName else v.PsnName end) as PersonName ");
            sbSql.Append(" from LinkRecord l left join Person v on v.PsnID=l.PsnID");
            sbSql.Append(" where isnull(LrdReply,'')<>'' ");

            sbSql.Append(" and TskID='" + EscapeSql(TaskID) + "'");
            return SqlHelper.ExecuteDataset(sbSql.ToString());
        }

        /// <summary>
        /// Picks one summary for a person across a comma-separated list of tasks by ranking records
        /// into seven groups by result and by whether LrdAnswer is filled, and returning the
        /// best-ranked one.
        /// </summary>
        public static string GetLinkResult(string PersonID, string TaskIDList)
        {
            StringBuilder strsql = new StringBuilder();
            PersonID = "'" + EscapeSql(PersonID) + "'";
            // Both inputs are turned into quoted SQL literals once here and then reused unchanged
            // in every branch of the union.
            TaskIDList = QuoteSqlList(TaskIDList);
            strsql.Append(" select top 1 LinkResult from ( ");

            // ShowOrder encodes priority, where a lower value wins: for example, if one record is
            // '失败' with an answer (4) and another is '待联络' without one (3), the '待联络' text is
            // returned.
            strsql.Append(" select LrdResult+':'+LrdReason as LinkResult,0 as ShowOrder,LrdLastLinkTime  from LinkRecord");
            strsql.Append(" where PsnID=" + PersonID + " and TskID in (" + TaskIDList + ") and LrdResult='已联络' and isnull(LrdAnswer,'')<>''");
            strsql.Append(" union ");
            strsql.Append(" select LrdResult+':'+LrdReason as LinkResult,1 as ShowOrder,LrdLastLinkTime  from LinkRecord");
            strsql.Append(" where PsnID=" + PersonID + " and TskID in (" + TaskIDList + ") and LrdResult='已联络' and isnull(LrdAnswer,'')=''");
            strsql.Append(" union ");         
            
            strsql.Append(" select LrdResult+':'+LrdReason as LinkResult,2 as ShowOrder,LrdLastLinkTime  from LinkRecord");
            strsql.Append(" where PsnID=" + PersonID + " and TskID in (" + TaskIDList + ") and LrdResult='待联络' and isnull(LrdAnswer,'')<>''");
            strsql.Append(" union ");
            strsql.Append(" select LrdResult+':'+LrdReason as LinkResult,3 as ShowOrder,LrdLastLinkTime  from LinkRecord");
            strsql.Append(" where PsnID=" + PersonID + " and TskID in (" + TaskIDList + ") and LrdResult='待联络' and isnull(LrdAnswer,'')=''");
            strsql.Append(" union ");

            strsql.Append(" select LrdResult+':'+LrdReason as LinkResult,4 as ShowOrder,LrdLastLinkTime  from LinkRecord");
            strsql.Append(" where PsnID=" + PersonID + " and TskID in (" + TaskIDList + ") and LrdResult='失败' and isnull(LrdAnswer,'')<>''");
            strsql.Append(" union ");
            strsql.Append(" select LrdResult+':'+LrdReason as LinkResult,5 as ShowOrder,LrdLastLinkTime  from LinkRecord ");
            strsql.Append(" where PsnID=" + PersonID + " and TskID in (" + TaskIDList + ") and LrdResult='失败' and isnull(LrdAnswer,'')='' ");
            strsql.Append(" union ");
            // Records whose LrdResult is NULL or '未联络' fall into the lowest rank and yield the
            // fixed text '未联络'; records with any other result value match no branch at all.
            strsql.Append(" select '未联络' as LinkResult,6 as ShowOrder,LrdLastLinkTime  from LinkRecord");
            strsql.Append(" where PsnID=" + PersonID + " and TskID in (" + TaskIDList + ") and isnull(LrdResult,'未联络')='未联络'");
            // Only ShowOrder is sorted, so between two records in the same rank the one returned
            // is not fixed; UNION also drops rows that are identical in all three columns.
            strsql.Append(" ) x order by ShowOrder ");
            return SqlHelper.ExecuteScalar(strsql.ToString());
        }


        /// <summary>
        /// Sets the same result and reason on every record whose ID is in the comma-separated list;
        /// returns the value SqlHelper.ExecuteSQL gives.
        /// </summary>
        public static int SetLinkResult(string RecordIDList, string LinkResult, string strReason)
        {
            StringBuilder strsql = new StringBuilder();
            strsql.Append(" update LinkRecord set LrdResult='" + EscapeSql(LinkResult) + "'");
            strsql.Append(" ,LrdReason='"+EscapeSql(strReason)+"' ");
            strsql.Append(" where LrdID in ("+ QuoteSqlList(RecordIDList) + ")");
            return SqlHelper.ExecuteSQL(strsql.ToString());
        }

        /// <summary>
        /// 获取某个观众的被分配任务
        /// </summary>
        public static DataSet GetPersonTaskList(string PersonID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" select l.LrdID,l.TskID,t.TskName,l.LrdLastLinkTime ");
            strSql.Append(" from LinkRecord l left join Task t ");
            strSql.Append(" on t.TskID=l.TskID ");
            strSql.Append(" where l.PsnID= '" + EscapeSql(PersonID) + "'");
            DataSet ds = SqlHelper.ExecuteDataset(strSql.ToString());
            return ds;
        }

        /// <summary>
        /// 检查观众是否已在任务中
        /// </summary>
        public  Boolean CheckVisiotrInTask(string LrdTarget, string TaskID)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(" select count(*) from LinkRecord ");
            sbSql.Append(" where upper(LrdTarget)='" + EscapeSql(LrdTarget.Trim().ToUpper()) + "' ");
            sbSql.Append(" and TskID='" + EscapeSql(TaskID) + "'");
            String strCount = SqlHelper.ExecuteScalar(sbSql.ToString());
            if (strCount == "0")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 添加后取得流水号
        /// </summary>
        public string InsertRetID()
        {
            string strSql = GetInsertSql();
             strSql +="  select @@identity  ";
            return SqlHelper.ExecuteScalar(strSql);
        }

        /// <summary>
        /// Fills the passed object from the row with its LrdID and returns that same object; with
        /// no match it returns a fresh empty instance instead, not the argument.
        /// </summary>
        public TLinkRecord GetOneActorLinkRecordObj(TLinkRecord ObjVisLink)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select  ");
            sbSql.Append(" LrdID,PsnID,TskType,LrdCreator,LrdResult,LrdLinkState,LrdPlanTime,");
            sbSql.Append("LrdNextTime,LrdSysState,LrdRemark,LrdName");
            sbSql.Append(" from LinkRecord");
            sbSql.Append(" where  1=1 ");
            // If the argument's LrdID is null, there is no filter, and the first row of the whole
            // table by latest LrdPlanTime is used.
            if (ObjVisLink.LrdID != null) { sbSql.Append(" and LrdID = '" + EscapeSql(ObjVisLink.LrdID) + "' "); }
            sbSql.Append(" order by LrdPlanTime desc");

            DataSet DsOne = SqlHelper.ExecuteDataset(sbSql.ToString());
            if (DsOne == null || DsOne.Tables[0].Rows.Count < 1) return new TLinkRecord();

            DataRow row;
            row = DsOne.Tables[0].Rows[0];
            ObjVisLink.LrdID = row["LrdID"].ToString();
            ObjVisLink.PsnID = row["PsnID"].ToString();
            ObjVisLink.TskType = row["TskType"].ToString();
            ObjVisLink.LrdCreator = row["LrdCreator"].ToString();
            ObjVisLink.LrdResult = row["LrdResult"].ToString();
            ObjVisLink.LrdLinkState = row["LrdLinkState"].ToString();
            ObjVisLink.LrdPlanTime = row["LrdPlanTime"].ToString();
            ObjVisLink.LrdNextTime = row["LrdNextTime"].ToString();
            ObjVisLink.LrdSysState = row["LrdSysState"].ToString();
            ObjVisLink.LrdRemark = row["LrdRemark"].ToString();
            ObjVisLink.LrdName = row["LrdName"].ToString();
            return ObjVisLink;
        }

        /// <summary>
        /// Inserts a record marked '已联络' and '正常' from the given object and returns true only when
        /// exactly one row is affected.
        /// </summary>
        public bool AddOneRecord(TLinkRecord ObjRecord)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("insert LinkRecord  ");
            sbSql.Append("	(PsnID,LrdName,LrdPlanTime,LrdNextTime,TskType,LrdCreator,AtrID,LrdRemark,LrdSysState,LrdLinkState,PlkID)");
            // In an INSERT ... SELECT the "Name='value'" items are column aliases, so values go in
            // by position; their order must match the column list above.
            sbSql.Append(" select ");
            sbSql.Append(" PsnID='" + EscapeSql(ObjRecord.PsnID) + "' ");
            sbSql.Append(",LrdName='" + EscapeSql(ObjRecord.LrdName) + "' ");
            sbSql.Append(",LrdPlanTime='" + EscapeSql(ObjRecord.LrdPlanTime) + "' ");
            sbSql.Append(",LrdNextTime='" + EscapeSql(ObjRecord.LrdNextTime) + "' ");
            sbSql.Append(",TskType='" + EscapeSql(ObjRecord.TskType) + "' ");
            sbSql.Append(",LrdCreator='" + EscapeSql(ObjRecord.LrdCreator) + "' ");
            sbSql.Append(",AtrID='" + EscapeSql(ObjRecord.AtrID) + "' ");
            sbSql.Append(",LrdRemark='" + EscapeSql(ObjRecord.LrdRemark) + "' ");
            sbSql.Append(",LrdSysState='正常' ");
            sbSql.Append(",LrdLinkState='已联络' ");
            sbSql.Append(",PlkID='" + EscapeSql(ObjRecord.PlkID) + "'");

            int i = SqlHelper.ExecuteSQL(sbSql.ToString());

            if (i == 1) return true; else return false;
        }

        /// <summary>
        /// Overwrites the editable columns of the record with the object's LrdID and resets
        /// LrdSysState to '正常'; PlkID and LrdLinkState are left unchanged. True means exactly one
        /// row matched.
        /// </summary>
        public bool ModifyOneRecord(TLinkRecord ObjRecord)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(" Update LinkRecord ");
            sbSql.Append(" set ");
            sbSql.Append(" PsnID='" + EscapeSql(ObjRecord.PsnID) + "' ");
            sbSql.Append(",LrdName='" + EscapeSql(ObjRecord.LrdName) + "' ");
            sbSql.Append(",LrdPlanTime='" + EscapeSql(ObjRecord.LrdPlanTime) + "' ");
            sbSql.Append(",LrdNextTime='" + EscapeSql(ObjRecord.LrdNextTime) + "' ");
            sbSql.Append(",TskType='" + EscapeSql(ObjRecord.TskType) + "' ");
            sbSql.Append(",LrdCreator='" + EscapeSql(ObjRecord.LrdCreator) + "' ");
            sbSql.Append(",AtrID='" + EscapeSql(ObjRecord.AtrID) + "' ");
            sbSql.Append(",LrdRemark='" + EscapeSql(ObjRecord.LrdRemark) + "' ");
            sbSql.Append(",LrdSysState='正常' ");
            sbSql.Append(" where 1=1 ");
            sbSql.Append(" and LrdID='" + EscapeSql(ObjRecord.LrdID) + "' ");

            int i = SqlHelper.ExecuteSQL(sbSql.ToString());

            if (i == 1) return true; else return false;
        }

        /// <summary>
        /// 跳过
        /// </summary>
        public void Skip()
        {
            string[] ArrSql= new string[2];
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" update LinkRecord set LrdPlanTime=dateadd(d,1,LrdPlanTime) ");
            // The choice follows the in-memory LrdLinkState, not the database value, so the
            // instance must be loaded first; when it is "1", both rows are also released to state
            // 0.
            if (LrdLinkState == "1")
            {
                strSql.Append(",LrdLinkState='0'");
                ArrSql[1] = "update PersonLink set PlkLinkState=0,PlkPlanTime=dateadd(d,1,PlkPlanTime) where PlkID='" + EscapeSql(PlkID) + "'";
            }
            else
            {
                ArrSql[1] = "update PersonLink set PlkPlanTime=dateadd(d,1,PlkPlanTime) where PlkID='" + EscapeSql(PlkID) + "'";
            }
            strSql.Append(" where LrdID='" + EscapeSql(LrdID) + "'");
            // The LinkRecord update is slot 0 and the PersonLink update is slot 1; both are passed
            // to SqlHelper.ExecuteTransaction in one call.
            ArrSql[0] = strSql.ToString();
            SqlHelper.ExecuteTransaction(ArrSql);
        }

        /// <summary>
        /// Writes the instance's PlkID onto its record and returns the value SqlHelper.ExecuteSQL
        /// gives for the statement.
        /// </summary>
        public int UpdatePlkID()
        {
            string strSql = string.Format("update linkrecord set plkid='{0}' where LrdID='{1}'",
                EscapeSql(this.PlkID), EscapeSql(this.LrdID));

            return SqlHelper.ExecuteSQL(strSql);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted SQL literal, for example O'Neil
        /// becomes O''Neil; null is passed through unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns "1, 2,3" into '1','2','3' for use in an IN list: each item is trimmed, escaped and
        /// quoted; an empty string gives '' and null stays null.
        /// </summary>
        private static string QuoteSqlList(string values)
        {
            if (values == null) return null;
            return string.Join(",", values.Split(',').Select(v => "'" + EscapeSql(v.Trim()) + "'"));
        }
    }
}
