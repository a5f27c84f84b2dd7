/*
 * Maps one MessageTask row onto string fields and reads rows back with hand-built SQL. Both
 * constructors run InitializeObj to set the inherited table name, column map and key column, and
 * Insert, Update and Delete only pass through to the Entity base. GetOne fills the fields from the
 * first row that matches TID. GetList turns every non-null field into an equality filter, so a
 * caller sets the fields to match and leaves the rest null. ToSqlLiteral escapes each value before
 * it is placed between quotes.
 */
using System;
using CommonBasic.Common;
using CommonBasic.Data;
using System.Data;
using System.Web.UI.WebControls;
using System.Text;

namespace RenroRen.Business.Person
{
    /// <summary>
    ///		LmMessageTask 的摘要说明。MessageTask
    /// </summary>
    public class TMessageTask : Entity
    {
        
        #region 成员变量

        /// <summary>
        /// Every column, including the int and datetime ones, is held as a string. Null means the
        /// field is not set, and GetList relies on that to leave the field out of its filter.
        /// </summary>
        public string TID;
		public string Grade;
		public string SysState;
		public string charStatus;
		public string FailReason;
		public string BespeakTime;
		public string charPath;
		public string Mobile;
		public string content;
		public string CreateTime;
		public string SendTime;
		public string charSender;
		public string charSource;
		public string charSourceIP;
		public string ContactID;
		public string charSysState;
		public string charRemark;
		public string intWayID;
		public string intTimes;
		public string dtPlanTime;
        #endregion
        #region 基本方法

        /// <summary>
        /// 构造方法
        /// </summary> 
        public TMessageTask()
        {
            this.InitializeObj();
        }
        /// <summary>
        /// 带参数构造方法
        /// </summary>
        /// <param name="TableEName"></param>
        public TMessageTask(string TableEName)
        {
            // Runs the same initialization as the parameterless constructor, so both constructors
            // produce an identical column map.
            this.InitializeObj();
        }
        /// <summary>
        /// 初始化对象
        /// </summary>
        public void InitializeObj()
        {
            this.TableName = "MessageTask";
            // Each entry is a comma-separated record ending in a semicolon: field name, table,
            // column, three empty slots, description, SQL type, a flag code and two trailing empty
            // slots.
            StringBuilder strTmp = new StringBuilder();
            strTmp.Append("TID,MessageTask,TID,,,,自动编号,int,PSQLMV,,;");
            strTmp.Append("Grade,MessageTask,Grade,,,,级别,nvarchar,QLMV,,;");
            strTmp.Append("SysState,MessageTask,SysState,,,,状态,nvarchar,QLMV,,;");
            strTmp.Append("charStatus,MessageTask,charStatus,,,,状态数,nvarchar,QLMV,,;");
            strTmp.Append("FailReason,MessageTask,FailReason,,,,失败原因,nvarchar,QLMV,,;");
            strTmp.Append("BespeakTime,MessageTask,BespeakTime,,,,联系时间,datetime,QLMV,,;");
            strTmp.Append("charPath,MessageTask,charPath,,,,地址,nvarchar,QLMV,,;");
            strTmp.Append("Mobile,MessageTask,Mobile,,,,移动电话,nvarchar,QLMV,,;");
            strTmp.Append("content,MessageTask,content,,,,内容,nvarchar,QLMV,,;");
            strTmp.Append("CreateTime,MessageTask,CreateTime,,,,创建时间,datetime,QLMV,,;");
            strTmp.Append("SendTime,MessageTask,SendTime,,,,发送时间,datetime,QLMV,,;");
            strTmp.Append("charSender,MessageTask,charSender,,,,发送人,nvarchar,QLMV,,;");
            strTmp.Append("charSource,MessageTask,charSource,,,,来源,nvarchar,QLMV,,;");
            strTmp.Append("charSourceIP,MessageTask,charSourceIP,,,,来源IP,nvarchar,QLMV,,;");
            strTmp.Append("ContactID,MessageTask,ContactID,,,,创建ID,int,QLMV,,;");
            strTmp.Append("charSysState,MessageTask,charSysState,,,,状态字,nvarchar,QLMV,,;");
            strTmp.Append("charRemark,MessageTask,charRemark,,,,备注,nvarchar,QLMV,,;");
            strTmp.Append("intWayID,MessageTask,intWayID,,,,路,int,QLMV,,;");
            strTmp.Append("intTimes,MessageTask,intTimes,,,,次数,int,QLMV,,;");
            strTmp.Append("dtPlanTime,MessageTask,dtPlanTime,,,,计划时间,datetime,QLMV,,;");
            this.DatabaseColVsFieldName = strTmp.ToString();
            // Names TID as the key column, matching the first entry in the map.
            this.IdColumnName = "TID";
        }
        /// <summary>
        /// 新增
        /// </summary>
        /// <returns></returns>
        public override int Insert()
        {
            // Insert, Update and Delete add no behavior of their own and return whatever the base
            // implementation returns.
            int intResult = base.Insert();
            return intResult;
        }
        /// <summary>
        /// 更新
        /// </summary>
        /// <returns></returns>
        public override int Update()
        {
            int intResult = base.Update();
            return intResult;
        }
        /// <summary>
        /// 按主键删除
        /// </summary>
        /// <returns></returns>
        public override int Delete()
        {
            int intResult = base.Delete();
            return intResult;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// it's becomes it''s. The result carries no surrounding quotes, because callers add them.
        /// Null is returned unchanged.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 按主键查找一个实体
        /// </summary>
        public void GetOne()
        {
            StringBuilder myQuery = new StringBuilder();
            // The "where 1=1" lets every optional condition be appended uniformly with a leading
            // "and".
            myQuery.Append("select  ");
            // Convert to Char(10) with style 120 keeps only the yyyy-mm-dd part of the canonical
            // format, so the four datetime fields come back as dates with the time dropped.
            myQuery.Append("\tTID,Grade,SysState,charStatus,FailReason, Convert(Char(10),BespeakTime,120) as BespeakTime,charPath,Mobile,content, Convert(Char(10),CreateTime,120) as CreateTime, Convert(Char(10),SendTime,120) as SendTime,charSender,charSource,charSourceIP,ContactID,charSysState,charRemark,intWayID,intTimes, Convert(Char(10),dtPlanTime,120) as dtPlanTime");
            myQuery.Append(" from MessageTask");
            myQuery.Append(" where  1=1 ");
            // With TID null there is no filter, and the first row of the whole table is taken.
            // With no order by clause, SQL Server does not define which row that is.
            if (this.TID != null)
            {
                myQuery.Append("\tand TID = '" + ToSqlLiteral(this.TID) + "'\t");
            }
            DataSet ds = SqlHelper.ExecuteDataset(myQuery.ToString());
            // If nothing is found, the method returns without error and leaves every field as it
            // was.
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;

            DataRow dr = ds.Tables[0].Rows[0];
            // DBNull.ToString() gives an empty string, so null columns become "" rather than null.
            // If the object is then reused for GetList, every field becomes an equality filter,
            // including the ones that read = ''.
            this.TID = dr["TID"].ToString();
            this.Grade = dr["Grade"].ToString();
            this.SysState = dr["SysState"].ToString();
            this.charStatus = dr["charStatus"].ToString();
            this.FailReason = dr["FailReason"].ToString();
            this.BespeakTime = dr["BespeakTime"].ToString();
            this.charPath = dr["charPath"].ToString();
            this.Mobile = dr["Mobile"].ToString();
            this.content = dr["content"].ToString();
            this.CreateTime = dr["CreateTime"].ToString();
            this.SendTime = dr["SendTime"].ToString();
            this.charSender = dr["charSender"].ToString();
            this.charSource = dr["charSource"].ToString();
            this.charSourceIP = dr["charSourceIP"].ToString();
            this.ContactID = dr["ContactID"].ToString();
            this.charSysState = dr["charSysState"].ToString();
            this.charRemark = dr["charRemark"].ToString();
            this.intWayID = dr["intWayID"].ToString();
            this.intTimes = dr["intTimes"].ToString();
            this.dtPlanTime = dr["dtPlanTime"].ToString();
        }

        /// <summary>
        /// 按属性查找实体集
        /// </summary>
        public DataSet GetList()
        {
            // Builds the same select as GetOne but adds one condition for each non-null field. For
            // example, with TID "5" and all other fields null, the clause is where 1=1 and TID =
            // '5'.
            StringBuilder myQuery = new StringBuilder();
            myQuery.Append("select  ");
            myQuery.Append("\tTID,Grade,SysState,charStatus,FailReason, Convert(Char(10),BespeakTime,120) as BespeakTime,charPath,Mobile,content, Convert(Char(10),CreateTime,120) as CreateTime, Convert(Char(10),SendTime,120) as SendTime,charSender,charSource,charSourceIP,ContactID,charSysState,charRemark,intWayID,intTimes, Convert(Char(10),dtPlanTime,120) as dtPlanTime");
            myQuery.Append(" from MessageTask");
            myQuery.Append(" where  1=1 ");
            if (this.TID != null)
            {
                // Numeric columns are also compared against quoted strings, which relies on SQL
                // Server's implicit conversion. Text that can't convert to int makes the query
                // fail with a conversion error.
                myQuery.Append("\tand TID = '" + ToSqlLiteral(this.TID) + "'\t");
            }
            if (this.Grade != null)
            {
                myQuery.Append("\tand Grade = '" + ToSqlLiteral(this.Grade) + "'\t");
            }
            if (this.SysState != null)
            {
                myQuery.Append("\tand SysState = '" + ToSqlLiteral(this.SysState) + "'\t");
            }
            if (this.charStatus != null)
            {
                myQuery.Append("\tand charStatus = '" + ToSqlLiteral(this.charStatus) + "'\t");
            }
            if (this.FailReason != null)
            {
                myQuery.Append("\tand FailReason = '" + ToSqlLiteral(this.FailReason) + "'\t");
            }
            if (this.BespeakTime != null)
            {
                myQuery.Append("\tand BespeakTime = '" + ToSqlLiteral(this.BespeakTime) + "'\t");
            }
            if (this.charPath != null)
            {
                myQuery.Append("\tand charPath = '" + ToSqlLiteral(this.charPath) + "'\t");
            }
            if (this.Mobile != null)
            {
                myQuery.Append("\tand Mobile = '" + ToSqlLiteral(this.Mobile) + "'\t");
            }
            if (this.content != null)
            {
                myQuery.Append("\tand content = '" + ToSqlLiteral(this.content) + "'\t");
            }
            if (this.CreateTime != null)
            {
                myQuery.Append("\tand CreateTime = '" + ToSqlLiteral(this.CreateTime) + "'\t");
            }
            if (this.SendTime != null)
            {
                myQuery.Append("\tand SendTime = '" + ToSqlLiteral(this.SendTime) + "'\t");
            }
            if (this.charSender != null)
            {
                myQuery.Append("\tand charSender = '" + ToSqlLiteral(this.charSender) + "'\t");
            }
            if (this.charSource != null)
            {
                myQuery.Append("\tand charSource = '" + ToSqlLiteral(this.charSource) + "'\t");
            }
            if (this.charSourceIP != null)
            {
                myQuery.Append("\tand charSourceIP = '" + ToSqlLiteral(this.charSourceIP) + "'\t");
            }
            if (this.ContactID != null)
            {
                myQuery.Append("\tand ContactID = '" + ToSqlLiteral(this.ContactID) + "'\t");
            }
            if (this.charSysState != null)
            {
                myQuery.Append("\tand charSysState = '" + ToSqlLiteral(this.charSysState) + "'\t");
            }
            if (this.charRemark != null)
            {
                myQuery.Append("\tand charRemark = '" + ToSqlLiteral(this.charRemark) + "'\t");
            }
            if (this.intWayID != null)
            {
                myQuery.Append("\tand intWayID = '" + ToSqlLiteral(this.intWayID) + "'\t");
            }
            if (this.intTimes != null)
            {
                myQuery.Append("\tand intTimes = '" + ToSqlLiteral(this.intTimes) + "'\t");
            }
            if (this.dtPlanTime != null)
            {
                myQuery.Append("\tand dtPlanTime = '" + ToSqlLiteral(this.dtPlanTime) + "'\t");
            }
            // Returns the DataSet exactly as SqlHelper gives it, without the null and empty checks
            // that GetOne makes.
            return SqlHelper.ExecuteDataset(myQuery.ToString());
        }

        #endregion
    }
}
