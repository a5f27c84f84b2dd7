/*
 * Maps two tables, PersonJoinProject and Schedule, onto Entity subclasses whose public string
 * fields serve both as record values and as query filters. Each constructor calls InitializeObj,
 * which sets the table name, the id column and a semicolon-separated descriptor string on the
 * inherited members. GetOne and GetList build a select with one equality test for each non-null
 * field, quoting values after EscapeSql doubles single quotes. GetOne then copies the first
 * returned row back into the same fields, so a caller sets filter fields, calls GetOne and reads
 * the fields. Static helpers insert participation rows straight from Exhibition and delete
 * schedules by id, and AddToMailTask turns a loaded schedule into a TMailTask row.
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
    /// TPersonJoinProject:人员参展信息(PersonJoinProject)
    /// </summary>
    public class TPersonJoinProject : Entity
    {
        #region "属性"
        /// <summary>
        /// Every field is a string. A null field is left out of the where clause in GetOne and
        /// GetList. After a load, a database NULL comes back as an empty string from DataRow
        /// ToString, not as null, so reusing a loaded object as a GetList filter matches on every
        /// field.
        /// </summary>
        public string PjpID;
        public string PsnID;
        public string ExhID;
        public string EpjID;
        public string PjpYear;
        public string PjpType;
        public string PjpCreateTime;

        #endregion

        #region "构造"

        /// <summary>
        /// 人员参展信息:PersonJoinProject
        /// </summary>
        public TPersonJoinProject()
        {
            InitializeObj();
        }

        /// <summary>
        /// Builds the same mapping as the parameterless constructor.
        /// </summary>
        public TPersonJoinProject(string TableEName)
        {
            InitializeObj();
        }

        /// <summary>
        /// 初始化,从表PersonJoinProject获取映像
        /// </summary>
        public void InitializeObj()
        {
            this.TableName = "PersonJoinProject";
            StringBuilder strSql = new StringBuilder();
            // Each entry holds the property, table and column name, three empty slots, a label,
            // the SQL type and a flag string, then two commas and a semicolon. Only the identity
            // column PjpID carries PSQLMV; the other columns carry QLMV.
            strSql.Append("PjpID,PersonJoinProject,PjpID,,,,自动编号,int,PSQLMV,,;");
            strSql.Append("PsnID,PersonJoinProject,PsnID,,,,人员ID,int,QLMV,,;");
            strSql.Append("ExhID,PersonJoinProject,ExhID,,,,展会ID,int,QLMV,,;");
            strSql.Append("EpjID,PersonJoinProject,EpjID,,,,展会项目ID,int,QLMV,,;");
            strSql.Append("PjpYear,PersonJoinProject,PjpYear,,,,展览年份,int,QLMV,,;");
            strSql.Append("PjpType,PersonJoinProject,PjpType,,,,参会类别,int,QLMV,,;");
            strSql.Append("PjpCreateTime,PersonJoinProject,PjpCreateTime,,,,创建时间,datetime,QLMV,,;");

            this.DatabaseColVsFieldName = strSql.ToString();  //定义数据库字段和对象属性之间的对应字符串；格式：对象属性,表,字段名;
            this.IdColumnName = "PjpID";   //标识字段名
        }

        #endregion

        /// <summary>
        /// Doubles each single quote so the value stays inside the '...' literal it is concatenated
        /// into; for example ab'c becomes ab''c. Null stays null, and callers test the raw field
        /// for null before calling this.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region "需重载"
        /// <summary>
        /// 获取一条记录；执行前先定义条件项
        /// </summary>
        public void GetOne()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  ");
            // Style 120 formats the datetime as yyyy-mm-dd hh:mi:ss, and the 10-character width
            // keeps only yyyy-mm-dd, so PjpCreateTime is loaded as a date without its time.
            strSql.Append("	PjpID,PsnID,ExhID,EpjID,PjpYear,PjpType, Convert(Char(10),PjpCreateTime,120) as PjpCreateTime");
            strSql.Append(" from PersonJoinProject");
            // 1=1 lets every optional filter below begin with and, whether or not an earlier
            // filter was added.
            strSql.Append(" where  1=1 ");
            // GetOne filters only on PjpID, PsnID and ExhID. When all three are null the query
            // selects the whole table and the first row returned is loaded. Int columns are
            // compared with quoted text, which SQL Server converts implicitly.
            if (PjpID != null) strSql.Append("	and PjpID = '" + EscapeSql(PjpID) + "'	");
            if (PsnID != null) strSql.Append(" and PsnID = '" + EscapeSql(PsnID) + "'");
            if (ExhID != null) strSql.Append(" and Exhid = '" + EscapeSql(ExhID) + "'");

            DataSet ds = SqlHelper.ExecuteDataset(strSql.ToString());
            // A null dataset or an empty result leaves every field as it was. To tell a miss from
            // a hit, check a field that was left null before the call, such as PjpID after a
            // lookup by PsnID.
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;

            DataRow dr = ds.Tables[0].Rows[0];

            // Overwrites the filter fields as well, so the object now holds the stored values.
            PjpID = dr["PjpID"].ToString();
            PsnID = dr["PsnID"].ToString();
            ExhID = dr["ExhID"].ToString();
            EpjID = dr["EpjID"].ToString();
            PjpYear = dr["PjpYear"].ToString();
            PjpType = dr["PjpType"].ToString();
            PjpCreateTime = dr["PjpCreateTime"].ToString();

        }

        /// <summary>
        /// 获取记录集；执行前先定义条件项
        /// </summary>
        /// <returns></returns>
        public DataSet GetList()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  ");
            strSql.Append("	PjpID,PsnID,ExhID,EpjID,PjpYear,PjpType, Convert(Char(10),PjpCreateTime,120) as PjpCreateTime");
            strSql.Append(" from PersonJoinProject");
            strSql.Append(" where  1=1 ");
            // Unlike in GetOne, every field here can narrow the list.
            if (PjpID != null) strSql.Append("	and PjpID = '" + EscapeSql(PjpID) + "'	");
            if (PsnID != null) strSql.Append("	and PsnID = '" + EscapeSql(PsnID) + "'	");
            if (ExhID != null) strSql.Append("	and ExhID = '" + EscapeSql(ExhID) + "'	");
            if (EpjID != null) strSql.Append("	and EpjID = '" + EscapeSql(EpjID) + "'	");
            if (PjpYear != null) strSql.Append("	and PjpYear = '" + EscapeSql(PjpYear) + "'	");
            if (PjpType != null) strSql.Append("	and PjpType = '" + EscapeSql(PjpType) + "'	");
            if (PjpCreateTime != null) strSql.Append("	and PjpCreateTime = '" + EscapeSql(PjpCreateTime) + "'	");

            // Returns the SqlHelper dataset as is; no fields of this object change.
            return SqlHelper.ExecuteDataset(strSql.ToString());
        }
        #endregion

        /// <summary>
        /// 添加参展人员情况
        /// </summary>
        /// <param name="PsnID"></param>
        /// <param name="PjpType">参会类型</param>
        public static void Add(int ExhID, int PsnID, int PjpType)
        {
            // Inserts at most one row. The select reads the Exhibition row with this ExhID, takes
            // PjpYear from the year of ExhBTime and EpjID from ExhProject, and yields nothing when
            // no such exhibition exists.
            StringBuilder str = new StringBuilder();
            str.Append(" insert into PersonJoinProject(ExhID,PsnID,PjpType,PjpYear,EpjID,PjpCreateTime) ");
            // The int arguments are formatted straight into the text and need no quoting. For
            // example, PsnID 15 and PjpType 2 give select e.ExhID,15,2,year(e.ExhBTime).
            str.AppendFormat(" select e.ExhID,{0},{1},year(e.ExhBTime), ", PsnID, PjpType);
            // A NULL or empty ExhProject becomes 0, so EpjID always receives a value.
            str.Append(" case isnull(e.ExhProject,'') when '' then 0 else e.ExhProject end, ");
            str.Append(" getdate() ");
            str.Append(" from Exhibition e ");
            str.AppendFormat(" where ExhID={0} ", ExhID);
            // Skips the insert when the same person already has a row of the same type for this
            // exhibition, so repeating a call with identical arguments adds nothing. A different
            // PjpType still adds a second row.
            str.AppendFormat(" and not exists (select * from PersonJoinProject where ExhID=e.ExhID and PsnID={0} and PjpType={1}) ", PsnID, PjpType);
            SqlHelper.ExecuteSQL(str.ToString());
        }
    }
    /// <summary>
    /// TSchedule:工作日程(Schedule)
    /// </summary>
    public class TSchedule : Entity
    {
        #region "属性"
        /// <summary>
        /// Follows the same convention as TPersonJoinProject: a null field is no filter, and a
        /// loaded NULL becomes an empty string. SchBeginTime and SchEndTime hold text, and
        /// SchChkDay maps to an int column.
        /// </summary>
        public string SchID;
        public string SchPsnID;
        public string SchTitle;
        public string SchContent;
        public string SchCatagory;
        public string SchLinkType;
        public string SchStatus;
        public string SchBeginTime;
        public string SchEndTime;
        public string SchLinkMan;		//联系人
        public string SchLinkTool;		//联系电话或邮箱
        public string SchCompanyName;
        public string SchChkDay;
        public string SchLevel;
        public string SchSendContent;		//邮件发送内容
        #endregion

        #region "构造"

        /// <summary>
        /// 工作日程:Schedule
        /// </summary>
        public TSchedule()
        {
            InitializeObj();
        }

        public TSchedule(string TableEName)
        {
            InitializeObj();
        }

        /// <summary>
        /// 初始化,从表Schedule获取映像
        /// </summary>
        public void InitializeObj()
        {
            this.TableName = "Schedule";
            StringBuilder strSql = new StringBuilder();
            // Uses the same descriptor layout as TPersonJoinProject, with SchID as the only PSQLMV
            // entry.
            strSql.Append("SchID,Schedule,SchID,,,,自动编号,int,PSQLMV,,;");
            strSql.Append("SchPsnID,Schedule,SchPsnID,,,,人员ID,int,QLMV,,;");
            strSql.Append("SchTitle,Schedule,SchTitle,,,,日程名称,nvarchar,QLMV,,;");
            strSql.Append("SchContent,Schedule,SchContent,,,,日程内容,nvarchar,QLMV,,;");
            strSql.Append("SchCatagory,Schedule,SchCatagory,,,,日程类型,nvarchar,QLMV,,;");
            strSql.Append("SchLinkType,Schedule,SchLinkType,,,,日程联系类型,nvarchar,QLMV,,;");
            strSql.Append("SchStatus,Schedule,SchStatus,,,,日程状态,nvarchar,QLMV,,;");
            strSql.Append("SchBeginTime,Schedule,SchBeginTime,,,,日程开始时间,datetime,QLMV,,;");
            strSql.Append("SchEndTime,Schedule,SchEndTime,,,,日程结束时间,datetime,QLMV,,;");
            strSql.Append("SchLinkMan,Schedule,SchLinkMan,,,,联系人,nvarchar,QLMV,,;");
            strSql.Append("SchLinkTool,Schedule,SchLinkTool,,,,联系电话,nvarchar,QLMV,,;");
            strSql.Append("SchCompanyName,Schedule,SchCompanyName,,,,日程公司名称,nvarchar,QLMV,,;");
            strSql.Append("SchChkDay,Schedule,SchChkDay,,,,是否全天,int,QLMV,,;");
            strSql.Append("SchLevel,Schedule,SchLevel,,,,日程等级,nvarchar,QLMV,,;");
            strSql.Append("SchSendContent,Schedule,SchSendContent,,,,发送内容,nvarchar,QLMV,,;");

            this.DatabaseColVsFieldName = strSql.ToString();  //定义数据库字段和对象属性之间的对应字符串；格式：对象属性,表,字段名;
            this.IdColumnName = "SchID";   //标识字段名
        }


        #endregion

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region "需重载"
        /// <summary>
        /// 获取一条记录；执行前先定义条件项
        /// </summary>
        public void GetOne()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  ");
            // The char(10) conversion cuts both times to yyyy-mm-dd, so a loaded schedule loses
            // its clock times.
            strSql.Append("	SchID,SchPsnID,SchTitle,SchContent,SchCatagory,SchLinkType,SchStatus, Convert(Char(10),SchBeginTime,120) as SchBeginTime, Convert(Char(10),SchEndTime,120) as SchEndTime,SchLinkMan,SchLinkTool,SchCompanyName,SchChkDay,SchLevel,SchSendContent");
            strSql.Append(" from Schedule");
            strSql.Append(" where  1=1 ");
            // Only SchID is a filter here. With SchID null, the first row of the whole Schedule
            // table is loaded.
            if (SchID != null) strSql.Append("	and SchID = '" + EscapeSql(SchID) + "'	");
            DataSet ds = SqlHelper.ExecuteDataset(strSql.ToString());
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;

            DataRow dr = ds.Tables[0].Rows[0];

            SchID = dr["SchID"].ToString();
            SchPsnID = dr["SchPsnID"].ToString();
            SchTitle = dr["SchTitle"].ToString();
            SchContent = dr["SchContent"].ToString();
            SchCatagory = dr["SchCatagory"].ToString();
            SchLinkType = dr["SchLinkType"].ToString();
            SchStatus = dr["SchStatus"].ToString();
            SchBeginTime = dr["SchBeginTime"].ToString();
            SchEndTime = dr["SchEndTime"].ToString();
            SchLinkMan = dr["SchLinkMan"].ToString();
            SchLinkTool = dr["SchLinkTool"].ToString();
            SchCompanyName = dr["SchCompanyName"].ToString();
            SchChkDay = dr["SchChkDay"].ToString();
            SchLevel = dr["SchLevel"].ToString();
            SchSendContent = dr["SchSendContent"].ToString();

        }

        /// <summary>
        /// 获取记录集；执行前先定义条件项
        /// </summary>
        /// <returns></returns>
        public DataSet GetList()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  ");
            strSql.Append("	SchID,SchPsnID,SchTitle,SchContent,SchCatagory,SchLinkType,SchStatus, Convert(Char(10),SchBeginTime,120) as SchBeginTime, Convert(Char(10),SchEndTime,120) as SchEndTime,SchLinkMan,SchLinkTool,SchCompanyName,SchChkDay,SchLevel,SchSendContent");
            strSql.Append(" from Schedule");
            strSql.Append(" where  1=1 ");
            // Every field except SchSendContent can narrow the list.
            if (SchID != null) strSql.Append("	and SchID = '" + EscapeSql(SchID) + "'	");
            if (SchPsnID != null) strSql.Append("	and SchPsnID = '" + EscapeSql(SchPsnID) + "'	");
            if (SchTitle != null) strSql.Append("	and SchTitle = '" + EscapeSql(SchTitle) + "'	");
            if (SchContent != null) strSql.Append("	and SchContent = '" + EscapeSql(SchContent) + "'	");
            if (SchCatagory != null) strSql.Append("	and SchCatagory = '" + EscapeSql(SchCatagory) + "'	");
            if (SchLinkType != null) strSql.Append("	and SchLinkType = '" + EscapeSql(SchLinkType) + "'	");
            if (SchStatus != null) strSql.Append("	and SchStatus = '" + EscapeSql(SchStatus) + "'	");
            // The time filters test equality with the stored datetime, not a range.
            if (SchBeginTime != null) strSql.Append("	and SchBeginTime = '" + EscapeSql(SchBeginTime) + "'	");
            if (SchEndTime != null) strSql.Append("	and SchEndTime = '" + EscapeSql(SchEndTime) + "'	");
            if (SchLinkMan != null) strSql.Append("	and SchLinkMan = '" + EscapeSql(SchLinkMan) + "'	");
            if (SchLinkTool != null) strSql.Append("	and SchLinkTool = '" + EscapeSql(SchLinkTool) + "'	");
            if (SchCompanyName != null) strSql.Append("	and SchCompanyName = '" + EscapeSql(SchCompanyName) + "'	");
            if (SchChkDay != null) strSql.Append("	and SchChkDay = '" + EscapeSql(SchChkDay) + "'	");
            if (SchLevel != null) strSql.Append("	and SchLevel = '" + EscapeSql(SchLevel) + "'	");

            return SqlHelper.ExecuteDataset(strSql.ToString());
        }
        #endregion

        /// <summary>
        /// 删除一条日历
        /// </summary>
        /// <param name="ScheduleID"></param>
        /// <returns></returns>
        public static int DeleteSchedule(string ScheduleID)
        {
            // Deletes by id, with the value escaped and quoted, and returns whatever count
            // SqlHelper.ExecuteSQL reports.
            return SqlHelper.ExecuteSQL("delete from Schedule where SchID='" + EscapeSql(ScheduleID) + "'");
        }

        /// <summary>
        /// 添加任务到邮件任务表
        /// </summary>
        /// <returns></returns>
        public int AddToMailTask()
        {
            // Needs a loaded schedule. The title, contact name, contact tool and SchSendContent
            // become the subject, target name, target mail and body, and SchPsnID fills both
            // creator fields.
            TMailTask entity = new TMailTask();
            entity.Subject = this.SchTitle;
            entity.TargetName = this.SchLinkMan;
            entity.TargetMail = this.SchLinkTool;
            // Sets fixed values: level 2, state 待发送, plain text, source CCServiceCenter, and a
            // creation time taken from the local clock as text.
            entity.EmailLevel = "2";
            entity.SysState = "待发送";
            entity.Content = this.SchSendContent;
            entity.EmailType = "text";
            entity.CreatorName = this.SchPsnID;
            entity.CreateTime = DateTime.Now.ToString();
            entity.SendSource = "CCServiceCenter";
            // Records the first address that the local host name resolves to, so the order of
            // AddressList decides which address is used.
            entity.SendSourceIP = System.Net.Dns.Resolve(System.Net.Dns.GetHostName()).AddressList[0].ToString();
            entity.CreatorID = this.SchPsnID;
            // Returns what TMailTask.Insert gives back for the new row.
            return entity.Insert(entity);
        }
    }
}
