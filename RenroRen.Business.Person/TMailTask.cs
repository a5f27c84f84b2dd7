/*
 * Maps rows of FaxInfo.dbo.MailTask onto an entity whose fields are all strings, and builds SQL
 * text to read, insert and delete those rows through CommonBasic.Data.SqlHelper. GetOne and both
 * GetList overloads treat a null field as "no condition" and a non-null field as an equality
 * filter. Free text is quoted through SqlText, and any fragment that goes into SQL unquoted is
 * first passed through SqlIdList. The two-argument Insert writes a LinkRecord row and a MailTask
 * row in one batch and links them through ContactID. GetList(string) and Delete follow that same
 * LrdID = ContactID link back.
 */
using System;
using System.Data;
using System.Text;
using System.Globalization;
using CommonBasic.Common;
using CommonBasic.Data;
namespace RenroRen.Business.Person
{
	/// <summary>
	/// Entity for one mail task row. TableName, DatabaseColVsFieldName and IdColumnName come from
	/// the Entity base class and are filled in by InitializeObj.
	/// </summary>
	public class TMailTask:	CommonBasic.Common.Entity
	{
        /// <summary>
        /// Each field mirrors one MailTask column as text. When a field is null, GetList adds no
        /// filter for it. After GetOne, a database NULL becomes "", so reusing a loaded object as a
        /// GetList filter also matches on those empty strings.
        /// </summary>
        public string TaskID;
        public string TargetName;
        public string TargetMail;
        public string Subject;
        public string Content;
        public string AnnexFile;
        public string CreatorID;
        public string CreatorName;
        public string CreateTime;
        public string SysState;
        public string EmailType;
        public string EmailLevel;
        public string FailReason;
        public string SendTime;
        public string SourceEmail;
        public string SendSource;
        public string SendSourceIP;
        public string ContactID;
        public string Remark;
        public string SendTimes;
        public string SenderName;
        public string ReceiveMail;
        #region "构造函数"
		/// <summary>
		/// Every instance gets its table and column mapping set at construction, so base-class code
		/// can rely on it at once.
		/// </summary>
		public TMailTask()
		{
			InitializeObj();
		}
        /// <summary>
        /// TableEName is not used. This overload builds the same MailTask mapping as the
        /// parameterless constructor.
        /// </summary>
        public TMailTask(string TableEName)
		{
			InitializeObj();
		}
        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal. For example,
        /// O'Neil becomes O''Neil. A null value is returned as null, and string concatenation turns
        /// that into nothing, which gives ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns a comma-separated list of integers in canonical form, so it can be placed
        /// unquoted in SQL. Each piece is trimmed and parsed as a long, so " 12, 7" becomes "12,7".
        /// The method throws ArgumentException on null, on "" (Split yields one empty piece), on a
        /// trailing comma, on non-digits, and on numbers too large for a long.
        /// </summary>
        private static string SqlIdList(string value)
        {
            if (value == null)
                throw new ArgumentException("ID list is empty.");
            string[] parts = value.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                long n;
                // The invariant culture keeps the accepted forms the same on every server locale.
                // NumberStyles.Integer allows surrounding whitespace and a leading sign.
                if (!long.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                    throw new ArgumentException("Invalid ID list: " + value);
                // The value is written back from the parsed number, not from the input text, so
                // the SQL contains only digits and an optional minus sign.
                parts[i] = n.ToString(CultureInfo.InvariantCulture);
            }
            return string.Join(",", parts);
        }

        #region "初始化 DatabaseColVsFieldName,IdColumnName,TableName"
        /// <summary>
        /// Fills the base-class metadata. Each ';'-terminated entry lists the property name, the
        /// table, the column, four empty slots, a display label, the SQL type, a flag string and
        /// two empty slots.
        /// </summary>
        public void InitializeObj()
        {
            TableName = "MailTask";
            StringBuilder sReadName = new StringBuilder();
            // Only the TaskID entry carries SQLMV; every other entry carries QLMV.
            sReadName.Append("TaskID,MailTask,TaskID,,,,ID,int,SQLMV,,;");
            sReadName.Append("TargetName,MailTask,TargetName,,,,名称,nvarchar,QLMV,,;");
            sReadName.Append("TargetMail,MailTask,TargetMail,,,,邮件地址,nvarchar,QLMV,,;");
            sReadName.Append("Subject,MailTask,Subject,,,,项目,nvarchar,QLMV,,;");
            sReadName.Append("Content,MailTask,Content,,,,内容,varchar,QLMV,,;");
            sReadName.Append("AnnexFile,MailTask,AnnexFile,,,,文件,varchar,QLMV,,;");
            sReadName.Append("CreatorID,MailTask,CreatorID,,,,新建用户ID,int,QLMV,,;");
            sReadName.Append("CreatorName,MailTask,CreatorName,,,,新建用户姓名,nvarchar,QLMV,,;");
            sReadName.Append("CreateTime,MailTask,CreateTime,,,,新建时间,datetime,QLMV,,;");
            sReadName.Append("SysState,MailTask,SysState,,,,状态,varchar,QLMV,,;");
            sReadName.Append("EmailType,MailTask,EmailType,,,,邮件类型,varchar,QLMV,,;");
            sReadName.Append("EmailLevel,MailTask,EmailLevel,,,,发送数量,int,QLMV,,;");
            sReadName.Append("FailReason,MailTask,FailReason,,,,退回原因,varchar,QLMV,,;");
            sReadName.Append("SendTime,MailTask,SendTime,,,,发送时间,datetime,QLMV,,;");
            sReadName.Append("SourceEmail,MailTask,SourceEmail,,,,源邮件,varchar,QLMV,,;");
            sReadName.Append("SendSource,MailTask,SendSource,,,,发送源,varchar,QLMV,,;");
            sReadName.Append("SendSourceIP,MailTask,SendSourceIP,,,,发送机器IP,varchar,QLMV,,;");
            sReadName.Append("ContactID,MailTask,ContactID,,,,联系人ID,int,QLMV,,;");
            sReadName.Append("Remark,MailTask,Remark,,,,备注,varchar,QLMV,,;");
            sReadName.Append("SendTimes,MailTask,SendTimes,,,,发送时间1,int,QLMV,,;");
            sReadName.Append("SenderName,MailTask,SenderName,,,,发送人姓名,nvarchar,QLMV,,;");
            sReadName.Append("ReceiveMail,MailTask,ReceiveMail,,,,接受邮件地址,nvarchar,QLMV,,;");
            DatabaseColVsFieldName = sReadName.ToString();
            // Left empty here, unlike TObjectSort, which names OjsID.
            IdColumnName = "";
        }
        #endregion

        #region "获取实体一条记录 MailTask"
        /// <summary>
        /// Loads a single row into this object. Only TaskID is used as a filter. If TaskID is null,
        /// the query has no condition and the first row the server returns is loaded.
        /// </summary>
        public void GetOne()
        {
            StringBuilder sReadSql = new StringBuilder();
            sReadSql.Append("select  ");
            sReadSql.Append("	TaskID,TargetName,TargetMail,Subject,Content,AnnexFile,CreatorID,CreatorName,");
            // SQL Server style 120 is yyyy-mm-dd hh:mi:ss, and Char(10) keeps only its first ten
            // characters. So CreateTime and SendTime come back as date-only text, such as
            // 2020-01-31.
            sReadSql.Append(" Convert(Char(10),CreateTime,120) as CreateTime,SysState,EmailType,EmailLevel,FailReason,");
            sReadSql.Append(" Convert(Char(10),SendTime,120) as SendTime,SourceEmail,SendSource,SendSourceIP,ContactID,Remark,SendTimes,SenderName,ReceiveMail");
            sReadSql.Append(" from FaxInfo.dbo.MailTask");
            sReadSql.Append(" where  1=1 ");
            if (TaskID != null)
            {
                // TaskID is compared as a quoted literal, and the server converts it for the int
                // column.
                sReadSql.Append(" and TaskID = '" + SqlText(this.TaskID) + "' " );
            }
            DataSet dsResoult = CommonBasic.Data.SqlHelper.ExecuteDataset(sReadSql.ToString());
            // When no row matches, the method returns without touching any field, so the object
            // keeps whatever values it had before.
            if (dsResoult == null || dsResoult.Tables[0].Rows.Count < 1)
                return;
            DataRow dRow = dsResoult.Tables[0].Rows[0];
            // DataRow values go through ToString, so NULL columns become "" rather than null.
            this.TaskID = dRow["TaskID"].ToString();
            this.TargetName = dRow["TargetName"].ToString();
            this.TargetMail = dRow["TargetMail"].ToString();
            this.Subject = dRow["Subject"].ToString();
            this.Content = dRow["Content"].ToString();
            this.AnnexFile = dRow["AnnexFile"].ToString();
            this.CreatorID = dRow["CreatorID"].ToString();
            this.CreatorName = dRow["CreatorName"].ToString();
            this.CreateTime = dRow["CreateTime"].ToString();
            this.SysState = dRow["SysState"].ToString();
            this.EmailType = dRow["EmailType"].ToString();
            this.EmailLevel = dRow["EmailLevel"].ToString();
            this.FailReason = dRow["FailReason"].ToString();
            this.SendTime = dRow["SendTime"].ToString();
            this.SourceEmail = dRow["SourceEmail"].ToString();
            this.SendSource = dRow["SendSource"].ToString();
            this.SendSourceIP = dRow["SendSourceIP"].ToString();
            this.ContactID = dRow["ContactID"].ToString();
            this.Remark = dRow["Remark"].ToString();
            this.SendTimes = dRow["SendTimes"].ToString();
            this.SenderName = dRow["SenderName"].ToString();
            this.ReceiveMail = dRow["ReceiveMail"].ToString();
        }
        #endregion

        #region "获取 MailTask 实体记录列表"

        /// <summary>
        /// Builds one equality condition for each non-null field, joined with AND after the "1=1"
        /// seed. The seed lets every condition start with "and". Each condition ends with a tab so
        /// that the next clause, or the ORDER BY, stays separated. Result rows are sorted by TaskID
        /// in descending order.
        /// </summary>
        public DataSet GetList()
        {
            StringBuilder sReadSql = new StringBuilder();
            sReadSql.Append("select  ");
            sReadSql.Append("	TaskID,TargetName,TargetMail,Subject,Content,AnnexFile,CreatorID,CreatorName,");
            sReadSql.Append(" Convert(Char(10),CreateTime,120) as CreateTime,SysState,EmailType,EmailLevel,FailReason,");
            sReadSql.Append(" Convert(Char(10),SendTime,120) as SendTime,SourceEmail,SendSource,SendSourceIP,ContactID,Remark,SendTimes,SenderName,ReceiveMail");
            sReadSql.Append(" from FaxInfo.dbo.MailTask");
            sReadSql.Append(" where  1=1 ");
            if (TaskID != null)
            {
                sReadSql.Append("	and TaskID = '" + SqlText(this.TaskID) + "'	");
            }
            if (TargetName != null)
            {
                sReadSql.Append("	and TargetName = '" + SqlText(this.TargetName) + "'	");
            }
            if (TargetMail != null)
            {
                sReadSql.Append("	and TargetMail = '" + SqlText(this.TargetMail) + "'	");
            }
            if (Subject != null)
            {
                sReadSql.Append("	and Subject = '" + SqlText(this.Subject) + "'	");
            }
            if (Content != null)
            {
                sReadSql.Append("	and Content = '" + SqlText(this.Content) + "'	");
            }
            if (AnnexFile != null)
            {
                sReadSql.Append("	and AnnexFile = '" + SqlText(this.AnnexFile) + "'	");
            }
            if (CreatorID != null)
            {
                sReadSql.Append("	and CreatorID = '" + SqlText(this.CreatorID) + "'	");
            }
            if (CreatorName != null)
            {
                sReadSql.Append("	and CreatorName = '" + SqlText(this.CreatorName) + "'	");
            }
            if (CreateTime != null)
            {
                // CreateTime is matched against the stored datetime value, not against the
                // date-only text that the select list returns.
                sReadSql.Append("	and CreateTime = '" + SqlText(this.CreateTime) + "'	");
            }
            if (SysState != null)
            {
                sReadSql.Append("	and SysState = '" + SqlText(this.SysState) + "'	");
            }
            if (EmailType != null)
            {
                sReadSql.Append("	and EmailType = '" + SqlText(this.EmailType) + "'	");
            }
            if (EmailLevel != null)
            {
                sReadSql.Append("	and EmailLevel = '" + SqlText(this.EmailLevel) + "'	");
            }
            if (FailReason != null)
            {
                sReadSql.Append("	and FailReason = '" + SqlText(this.FailReason) + "'	");
            }
            if (SendTime != null)
            {
                sReadSql.Append("	and SendTime = '" + SqlText(this.SendTime) + "'	");
            }
            if (SourceEmail != null)
            {
                sReadSql.Append("	and SourceEmail = '" + SqlText(this.SourceEmail) + "'	");
            }
            if (SendSource != null)
            {
                sReadSql.Append("	and SendSource = '" + SqlText(this.SendSource) + "'	");
            }
            if (SendSourceIP != null)
            {
                sReadSql.Append("	and SendSourceIP = '" + SqlText(this.SendSourceIP) + "'	");
            }
            if (ContactID != null)
            {
                sReadSql.Append("	and ContactID = '" + SqlText(this.ContactID) + "'	");
            }
            if (Remark != null)
            {
                sReadSql.Append("	and Remark = '" + SqlText(this.Remark) + "'	");
            }
            if (SendTimes != null)
            {
                sReadSql.Append("	and SendTimes = '" + SqlText(this.SendTimes) + "'	");
            }
            if (SenderName != null)
            {
                sReadSql.Append("	and SenderName = '" + SqlText(this.SenderName) + "'	");
            }
            if (ReceiveMail != null)
            {
                sReadSql.Append("	and ReceiveMail = '" + SqlText(this.ReceiveMail) + "'	");
            }

            //添加排序 + " order by  xx"
            sReadSql.Append("ORDER BY TaskID DESC");
            // The DataSet from SqlHelper is handed back unchanged. The caller reads Tables[0].
            return CommonBasic.Data.SqlHelper.ExecuteDataset(sReadSql.ToString());
        }

        /// <summary>
        /// Like GetList(), but only returns tasks that have a LinkRecord row with TskType 'EMAIL'
        /// whose LrdID equals the task's ContactID. That is the pair the two-argument Insert
        /// creates. TskID, when given, filters on the LinkRecord side.
        /// </summary>
        public DataSet GetList(string TskID)
        {
            StringBuilder sReadSql = new StringBuilder();
            sReadSql.Append("select  ");
            sReadSql.Append("	mt.TaskID,mt.TargetName,mt.TargetMail,mt.Subject,mt.Content,mt.AnnexFile,mt.CreatorID,mt.CreatorName,");
            sReadSql.Append(" Convert(Char(10),mt.CreateTime,120) as CreateTime,mt.SysState,mt.EmailType,mt.EmailLevel,mt.FailReason,");
            sReadSql.Append(" Convert(Char(10),mt.SendTime,120) as SendTime,mt.SourceEmail,mt.SendSource,mt.SendSourceIP,mt.ContactID,mt.Remark,mt.SendTimes,mt.SenderName,mt.ReceiveMail");
            sReadSql.Append(" from FaxInfo.dbo.MailTask mt INNER JOIN LinkRecord lr ON lr.LrdID=mt.ContactID ");
            sReadSql.Append(" where  1=1 ");
            sReadSql.Append(" and lr.TskType='EMAIL' ");
            if (TskID != null)
            {
                // TskID is validated by SqlIdList and written unquoted after "=". Non-numeric
                // input throws before any query runs.
                sReadSql.Append("	and lr.TskID = " + SqlIdList(TskID));
            }
            if (TaskID != null)
            {
                sReadSql.Append("	and mt.TaskID = '" + SqlText(this.TaskID) + "'	");
            }
            if (TargetName != null)
            {
                sReadSql.Append("	and mt.TargetName = '" + SqlText(this.TargetName) + "'	");
            }
            if (TargetMail != null)
            {
                sReadSql.Append("	and mt.TargetMail = '" + SqlText(this.TargetMail) + "'	");
            }
            if (Subject != null)
            {
                sReadSql.Append("	and mt.Subject = '" + SqlText(this.Subject) + "'	");
            }
            if (Content != null)
            {
                sReadSql.Append("	and mt.Content = '" + SqlText(this.Content) + "'	");
            }
            if (AnnexFile != null)
            {
                sReadSql.Append("	and mt.AnnexFile = '" + SqlText(this.AnnexFile) + "'	");
            }
            if (CreatorID != null)
            {
                sReadSql.Append("	and mt.CreatorID = '" + SqlText(this.CreatorID) + "'	");
            }
            if (CreatorName != null)
            {
                sReadSql.Append("	and mt.CreatorName = '" + SqlText(this.CreatorName) + "'	");
                // A non-null CreatorName filters both tables, so the task creator and the
                // LinkRecord creator must both equal it.
                sReadSql.Append("	and lr.LrdCreator = '" + SqlText(this.CreatorName) + "'	");
            }
            if (CreateTime != null)
            {
                sReadSql.Append("	and mt.CreateTime = '" + SqlText(this.CreateTime) + "'	");
            }
            if (SysState != null)
            {
                sReadSql.Append("	and mt.SysState = '" + SqlText(this.SysState) + "'	");
            }
            if (EmailType != null)
            {
                sReadSql.Append("	and mt.EmailType = '" + SqlText(this.EmailType) + "'	");
            }
            if (EmailLevel != null)
            {
                sReadSql.Append("	and mt.EmailLevel = '" + SqlText(this.EmailLevel) + "'	");
            }
            if (FailReason != null)
            {
                sReadSql.Append("	and mt.FailReason = '" + SqlText(this.FailReason) + "'	");
            }
            if (SendTime != null)
            {
                sReadSql.Append("	and mt.SendTime = '" + SqlText(this.SendTime) + "'	");
            }
            if (SourceEmail != null)
            {
                sReadSql.Append("	and mt.SourceEmail = '" + SqlText(this.SourceEmail) + "'	");
            }
            if (SendSource != null)
            {
                sReadSql.Append("	and mt.SendSource = '" + SqlText(this.SendSource) + "'	");
            }
            if (SendSourceIP != null)
            {
                sReadSql.Append("	and mt.SendSourceIP = '" + SqlText(this.SendSourceIP) + "'	");
            }
            if (ContactID != null)
            {
                sReadSql.Append("	and mt.ContactID = '" + SqlText(this.ContactID) + "'	");
            }
            if (Remark != null)
            {
                sReadSql.Append("	and mt.Remark = '" + SqlText(this.Remark) + "'	");
            }
            if (SendTimes != null)
            {
                sReadSql.Append("	and mt.SendTimes = '" + SqlText(this.SendTimes) + "'	");
            }
            if (SenderName != null)
            {
                sReadSql.Append("	and mt.SenderName = '" + SqlText(this.SenderName) + "'	");
            }
            if (ReceiveMail != null)
            {
                sReadSql.Append("	and mt.ReceiveMail = '" + SqlText(this.ReceiveMail) + "'	");
            }

            //添加排序 + " order by  xx"
            sReadSql.Append("ORDER BY TaskID DESC");
            return CommonBasic.Data.SqlHelper.ExecuteDataset(sReadSql.ToString());
        }
        #endregion
        public int Insert(TMailTask ObjMailTask,TLinkRecord ObjLinkRecord)
        {
            StringBuilder sql = new StringBuilder();
            //-------------插入一个记录――――向交流周期表
            sql.Append("insert into LinkRecord (LrdSysState,LrdTarget,LrdRecordpath,LrdCreator,LrdSource,LrdLastLinkStfID,LrdGrade,TskType,TskID,PsnID,LrdLinkState,LrdPlanTime,LrdLastLinkTime,LrdIfNew,ComID)");
            // LrdLastLinkStfID, PsnID and ComID are concatenated unquoted and without SqlIdList.
            // The literal 'Person', 'EMAIL' and LrdIfNew = 1 are fixed values for every call.
            // 'EMAIL' is the TskType that GetList(string) filters on.
            sql.Append(" values('正常','" + SqlText(ObjLinkRecord.LrdTarget) + "','" + SqlText(ObjLinkRecord.LrdRecordpath) + "','" + SqlText(ObjLinkRecord.LrdCreator) + "','Person'," + ObjLinkRecord.LrdLastLinkStfID + ",'最优','EMAIL','" + SqlText(ObjLinkRecord.TskID) + "'," + ObjLinkRecord.PsnID + ",'" + SqlText(ObjLinkRecord.LrdLinkState) + "','" + SqlText(ObjLinkRecord.LrdPlanTime) + "','" + SqlText(ObjLinkRecord.LrdLastLinkTime) + "',1," + ObjLinkRecord.ComID + ")");
            //-------------插入一个记录――――向邮件任务表
            sql.Append(" insert into FaxInfo.dbo.MailTask (Subject,[TargetName],[TargetMail],[EmailLevel],[SysState],[Content],[EmailType],[CreatorName],[SendSource],[SendSourceIP],ContactID,CreatorID,SenderName,ReceiveMail,CreateTime) ");
            // In this overload, EmailLevel is always 2 and SysState always gets the same
            // pending-state literal, whatever the object holds.
            sql.Append(" values( '" + SqlText(ObjMailTask.Subject) + "','" + SqlText(ObjMailTask.TargetName) + "','" + SqlText(ObjMailTask.TargetMail) + "',2,'待发送'");
            // EmailType is always written as 'file' here.
            sql.Append("," + "'" + SqlText(ObjMailTask.Content) + "','file','" + SqlText(ObjMailTask.CreatorName) + "','" + SqlText(ObjMailTask.SendSource) + "'"); 
            // CreatorID is always 0 on this path, and the object's own ContactID and CreatorID
            // values are ignored.
            sql.Append(",'" + SqlText(ObjMailTask.SendSourceIP) + "',@@identity,0");
            sql.Append(",'" + SqlText(ObjMailTask.SenderName) + "','" + SqlText(ObjMailTask.ReceiveMail) + "','" +SqlText(ObjMailTask.CreateTime)+ "')");
            return CommonBasic.Data.SqlHelper.ExecuteSQL(sql.ToString());
        }
        /// <summary>
        /// Inserts only the MailTask row, with ContactID 0, so GetList(string) never returns it.
        /// EmailLevel defaults to 1, EmailType to 'file' and CreatorID to 0 when they are null.
        /// </summary>
        public int Insert(TMailTask ObjMailTask)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(" insert into FaxInfo.dbo.MailTask (Subject,[TargetName],[TargetMail],[EmailLevel],[SysState],[Content],[EmailType],[CreatorName],[SendSource],[SendSourceIP],ContactID,CreatorID,SenderName,ReceiveMail,CreateTime) ");
            // EmailLevel goes through SqlIdList. A non-numeric value throws before ExecuteSQL, and
            // nothing is written.
            sql.Append(" values( '" + SqlText(ObjMailTask.Subject) + "','" + SqlText(ObjMailTask.TargetName) + "','" + SqlText(ObjMailTask.TargetMail) + "'," + SqlIdList(ObjMailTask.EmailLevel ?? "1") + ",'待发送'");
            sql.Append("," + "'" + SqlText(ObjMailTask.Content) + "','" + SqlText(ObjMailTask.EmailType ?? "file") + "','" + SqlText(ObjMailTask.CreatorName) + "','" + SqlText(ObjMailTask.SendSource) + "'");
            // CreatorID is checked the same way, so "abc" throws, while null becomes 0.
            sql.Append(",'" + SqlText(ObjMailTask.SendSourceIP) + "',0," + SqlIdList(ObjMailTask.CreatorID ?? "0"));
            sql.Append(",'" + SqlText(ObjMailTask.SenderName) + "','" + SqlText(ObjMailTask.ReceiveMail) + "','" + SqlText(ObjMailTask.CreateTime) + "')");
            return CommonBasic.Data.SqlHelper.ExecuteSQL(sql.ToString());
        }

        /// <summary>
        /// First loads the task to find its ContactID. It then deletes the linked LinkRecord row
        /// and the MailTask row in one batch.
        /// </summary>
        public int Delete(string strTaskID)
        {
            StringBuilder strSql = new StringBuilder();
            TMailTask objMailTask = new TMailTask();
            objMailTask.TaskID = strTaskID;
            // GetOne runs on a separate object so this instance's fields are not overwritten.
            objMailTask.GetOne();
            // If the task is not found, ContactID stays null. If the column is NULL, ContactID is
            // "". In both cases only the MailTask delete is sent, and SqlIdList is never given an
            // empty value.
            if (objMailTask.ContactID != null && objMailTask.ContactID != "")
            {
                strSql.Append("DELETE FROM LinkRecord WHERE (LrdID=" + SqlIdList(objMailTask.ContactID) + ")");
            }
            // strTaskID must be integer text. A null or non-numeric value makes SqlIdList throw
            // after the lookup query but before the delete batch runs.
            strSql.Append(" DELETE FROM FaxInfo.dbo.MailTask WHERE (TaskID=" + SqlIdList(strTaskID) + ")");
            return CommonBasic.Data.SqlHelper.ExecuteSQL(strSql.ToString());
        }

	}
}
