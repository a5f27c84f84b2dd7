/*
 * Manages the ObjectSort link table, which attaches tag rows (Sort, grouped by SortType) to
 * people, companies or actor records. Those are identified by an OjsSource code ("p", "c" or
 * another code) plus OjsSourceID. The instance methods read rows by field filters. The static
 * methods list tags with attachment state or counts, check one user right, and attach or detach
 * tags in bulk. Bulk calls with an empty target string work on the user's current search result,
 * using SQL from TSearchTable.GetSearchResultSql. SetSort and DeleteSort write an operation log
 * only after their SQL succeeds.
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
	/// Entity for one ObjectSort row; OjsID is the key column named in IdColumnName.
	/// </summary>
	public class TObjectSort:	CommonBasic.Common.Entity
	{
        /// <summary>
        /// All fields are text. A null field means "no filter" in GetList.
        /// </summary>
        public string OjsID;
        public string OjsSource;
        public string OjsSourceID;
        public string SorID;
        public string OjsCreatorID;
        public string OjsCreateTime;
        #region "构造函数"

		/// <summary>
		/// The mapping is set at construction so base-class code sees TableName and the column list
		/// at once.
		/// </summary>
		public TObjectSort()
		{
			InitializeObj();
		}
        /// <summary>
        /// TableEName is not used. This overload sets up the same mapping as the parameterless
        /// constructor.
        /// </summary>
        public TObjectSort(string TableEName)
		{
			InitializeObj();
		}
        #endregion

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal. Null passes through and ends
        /// up as ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Parses a comma-separated ID list into canonical integers, so "3, 8" becomes "3,8". It
        /// throws ArgumentException on null, on "", on an empty piece or on non-numeric text.
        /// Callers check for "" themselves before calling it when "" has another meaning.
        /// </summary>
        private static string SqlIdList(string value)
        {
            if (value == null)
                throw new ArgumentException("ID list is empty.");
            string[] parts = value.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                long n;
                if (!long.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                    throw new ArgumentException("Invalid ID list: " + value);
                parts[i] = n.ToString(CultureInfo.InvariantCulture);
            }
            return string.Join(",", parts);
        }

        #region "初始化 DatabaseColVsFieldName,IdColumnName,TableName"
        /// <summary>
        /// Entries are ';'-terminated, in the same layout as TMailTask. Only the OjsID entry
        /// carries PSQLMV.
        /// </summary>
        public void InitializeObj()
        {
            TableName = "ObjectSort";
            StringBuilder sReadName = new StringBuilder();
            sReadName.Append("OjsID,ObjectSort,OjsID,,,,自动编号,int,PSQLMV,,;");
            sReadName.Append("OjsSource,ObjectSort,OjsSource,,,,数据来源,char,QLMV,,;");
            sReadName.Append("OjsSourceID,ObjectSort,OjsSourceID,,,,数据ID,int,QLMV,,;");
            sReadName.Append("SorID,ObjectSort,SorID,,,,标签ID,int,QLMV,,;");
            sReadName.Append("OjsCreatorID,ObjectSort,OjsCreatorID,,,,创建人,int,QLMV,,;");
            sReadName.Append("OjsCreateTime,ObjectSort,OjsCreateTime,,,,设置时间,datetime,QLMV,,;");
            DatabaseColVsFieldName = sReadName.ToString();
            IdColumnName = "OjsID";
        }
        #endregion

        #region "获取实体一条记录 ObjectSort"
        /// <summary>
        /// Loads the first row that matches OjsID. A null OjsID leaves the query unfiltered.
        /// </summary>
        public void GetOne()
        {
            StringBuilder sReadSql = new StringBuilder();
            sReadSql.Append("select  ");
            sReadSql.Append("	OjsID,OjsSource,OjsSourceID,SorID,OjsCreatorID,");
            // Style 120 truncated to Char(10) gives date-only yyyy-mm-dd text.
            sReadSql.Append(" Convert(Char(10),OjsCreateTime,120) as OjsCreateTime");
            sReadSql.Append(" from ObjectSort");
            sReadSql.Append(" where  1=1 ");
            if (OjsID != null)
            {
                sReadSql.Append("	and OjsID = '" + SqlText(this.OjsID) + "'	");
            }
          DataSet dsResoult = CommonBasic.Data.SqlHelper.ExecuteDataset(sReadSql.ToString());
          // With no matching row, the method returns and the fields keep their previous values.
          if (dsResoult == null || dsResoult.Tables[0].Rows.Count < 1) 
                return;
            DataRow dRow = dsResoult.Tables[0].Rows[0];
            this.OjsID = dRow["OjsID"].ToString();
            this.OjsSource = dRow["OjsSource"].ToString();
            this.OjsSourceID = dRow["OjsSourceID"].ToString();
            this.SorID = dRow["SorID"].ToString();
            this.OjsCreatorID = dRow["OjsCreatorID"].ToString();
            this.OjsCreateTime = dRow["OjsCreateTime"].ToString();
        }
        #endregion

        #region "获取 ObjectSort 实体记录列表"
        /// <summary>
        /// Adds one quoted equality condition for each non-null field after the "1=1" seed. There
        /// is no ORDER BY, so the row order is up to the server.
        /// </summary>
        public DataSet GetList()
        {
            StringBuilder sReadSql =  new StringBuilder(); 
            sReadSql.Append("select  ");
            sReadSql.Append("	OjsID,OjsSource,OjsSourceID,SorID,OjsCreatorID,");
            sReadSql.Append(" Convert(Char(10),OjsCreateTime,120) as OjsCreateTime");
            sReadSql.Append(" from ObjectSort");
            sReadSql.Append(" where  1=1 ");
            if (OjsID != null)
            {
                sReadSql.Append("	and OjsID = '" + SqlText(this.OjsID) + "'	");
            }
            if (OjsSource != null)
            {
                sReadSql.Append("	and OjsSource = '" + SqlText(this.OjsSource) + "'	");
            }
            if (OjsSourceID != null)
            {
                sReadSql.Append("	and OjsSourceID = '" + SqlText(this.OjsSourceID) + "'	");
            }
            if (SorID != null)
            {
                sReadSql.Append("	and SorID = '" + SqlText(this.SorID) + "'	");
            }
            if (OjsCreatorID != null)
            {
                sReadSql.Append("	and OjsCreatorID = '" + SqlText(this.OjsCreatorID) + "'	");
            }
            if (OjsCreateTime != null)
            {
                sReadSql.Append("	and OjsCreateTime = '" + SqlText(this.OjsCreateTime) + "'	");
            }
            // Returns the DataSet as is. The rows are in Tables[0].
            return CommonBasic.Data.SqlHelper.ExecuteDataset(sReadSql.ToString());
        }
        /// <summary>
        /// 获取已有标签列表
        /// </summary>
        public static System.Data.DataTable GetSort(string strSource, string strSourceID, string UserID,string Per)
        {
            // Lists every tag of the chosen sort type. The left join fills OjsSourceID only for
            // tags already attached to the given object, so a non-null OjsSourceID marks a tag as
            // set. strSource "c" selects the company type text, and any other value selects the
            // person type text.
            string strSortType="人员";
            if (strSource == "c")               
                strSortType = "公司";
            StringBuilder strSql = new StringBuilder();

            strSql.Append("select s.StpID,StpName,StpIfMulti,s.SorID, SorName,OjsSourceID ");
            strSql.Append(" from Sort s left join SortType t on t.StpID=s.StpID");
            // strSourceID always goes through SqlIdList, so "" or null throws here. For example,
            // "42" limits the subquery to object 42.
            strSql.Append(" left join (select SorID,OjsSourceID from ObjectSort where OjsSource='" + SqlText(strSource) + "'");
            strSql.Append(" and OjsSourceID=" + SqlIdList(strSourceID) + " ) o on o.SorID=s.SorID where 1=1 ");
            // Per picks the visibility filter. One literal keeps only public types, another keeps
            // only types owned by UserID, and any other value adds neither filter.
            if (Per == "系统管理员")
            {
                strSql.Append(" and StpIfPublic=1 ");
            }
            if (Per == "当前用户")
            {
                // UserID is validated only on this branch.
                strSql.Append(" and StpOwnerID=" + SqlIdList(UserID));
            }
            // strSortType is always one of the two fixed literals above, so it is concatenated
            // without SqlText.
            strSql.Append(" and StpType='"+strSortType+"'");
            strSql.Append(" order by StpName,SorName ");
            // Tables[0] is taken directly from the result.
            return CommonBasic.Data.SqlHelper.ExecuteDataset(strSql.ToString()).Tables[0];
        }
        /// <summary>
        /// Counts, for each tag, how many of the selected objects carry it. Here strSource is a
        /// display name: the company literal maps to "c", the exhibitor literal to "e", and
        /// anything else to "p".
        /// </summary>
        public static System.Data.DataTable GetSortWithCount(string strSource, string strSourceID, string UserID)
        {
            string source="p";
            if(strSource=="公司")
                source="c";
            if(strSource=="展商")
                source="e";
            StringBuilder strSql = new StringBuilder();

            strSql.Append(" select s.StpID,StpName,StpIfMulti,StpIfPublic,s.SorID, SorName,count(*) as ObjectCount");
            strSql.Append(" from ObjectSort o left join Sort s on s.SorID=o.SorID ");
            strSql.Append(" left join SortType t on t.StpID=s.StpID ");
            strSql.Append(" where OjsSource='" + source + "'");
            // For exhibitors, a user who holds the public-sort right sees public types and their
            // own types. Without the right, they see only their own non-public types. For every
            // other source, public types or their own types are shown.
            if (strSource== "展商")
            {
                if (
                    CheckRightNew(UserID, "System.Sys.Dict.Sort.Public")==true

                    )
                    strSql.Append(" and ( StpIfPublic=1 or StpOwnerID=" + SqlIdList(UserID) + ") ");
                else
                    strSql.Append(" and ( StpIfPublic!=1 and StpOwnerID=" + SqlIdList(UserID) + ") ");
            }
            else
                strSql.Append("  and (StpIfPublic=1 or StpOwnerID=" + SqlIdList(UserID) + ") ");
            // "" means "the user's current search result", built by TSearchTable. Any other value,
            // including null, goes through SqlIdList. In the search branch "p" becomes "v", so
            // GetSearchResultSql gets "v", "c" or "e".
            if (strSourceID == "")
            {
                if (source == "p")
                    source = "v";
                strSql.Append(" and OjsSourceID in (" + RenroRen.Business.SYS.TSearchTable.GetSearchResultSql("u", UserID,source) + ")");
            }
            else
                strSql.Append(" and OjsSourceID in (" + SqlIdList(strSourceID) + ") ");
            // Grouping by tag makes count(*) the number of matching ObjectSort rows per tag.
            // Public types are listed first, then tags in SorID order.
            strSql.Append(" group by s.StpID,StpName,StpIfMulti,StpIfPublic,s.SorID, SorName ");
            strSql.Append(" order by StpIfPublic desc,s.SorID ");
            return CommonBasic.Data.SqlHelper.ExecuteDataset(strSql.ToString()).Tables[0];
        }

        /// <summary>
        /// Passes the call straight to CheckAuthByNewTB.
        /// </summary>
        public static bool CheckRightNew(string UserID, string FunctionCode)
        {
                return CheckAuthByNewTB(UserID,FunctionCode);
        }
        /// <summary>
        /// Returns true when at least one SystemRightAssign row targets UserID and joins to a
        /// SystemRight whose StrCode equals FunctionCode.
        /// </summary>
        public static bool CheckAuthByNewTB(string UserID, string FunctionCode)
        {
            // Only the text before the first "(" is checked. For example, "A.B(x)" is looked up as
            // "A.B", and a code with no "(" is kept whole.
            string[] AuthTemp = FunctionCode.Split("(".ToCharArray());
            FunctionCode = AuthTemp[0];
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" select *");
            strSql.Append(" from SystemRightAssign a,SystemRight b");
            strSql.Append(" where a.strid=b.strid");
            // UserID must be integer text, or SqlIdList throws before the query runs.
            strSql.Append(" and a.SraTargetID=" + SqlIdList(UserID));
            strSql.Append(" and b.StrCode= '" + SqlText(FunctionCode) + "'");
            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(
                strSql.ToString());
            if (ds.Tables[0].Rows.Count > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 设置选中对象标签
        /// </summary>
        public static bool SetSort(string strSource, string UserID, string strTarget, string strSort)
        {
            // Builds a delete and an insert and runs them as one transaction, so the old tags are
            // cleared and the new ones are written together or not at all.
            string[] sql=new string[2];
            //先删除掉所有是同类型标签并允许多标签的记录
            StringBuilder strSql = new StringBuilder();
            // For the target objects, the delete removes every requested tag, plus every tag of a
            // single-choice type (StpIfMulti=0) that contains a requested tag. Example: if tag 5's
            // type is single-choice with tags 5 and 6, both are removed and 5 is re-added. If that
            // type is multi-choice, only 5 is removed, so 6 stays. This also stops the insert from
            // duplicating a tag the object already has.
            strSql.Append(" delete from ObjectSort ");
            strSql.Append(" where  OjsSource='" + SqlText(strSource) + "'");
            string strSourceType;
            // "" selects the user's search result as targets, with "p" mapped to "v". Any other
            // value, including null, must be a valid ID list.
            if (strTarget == "")
            {
                strSourceType = strSource;
                if (strSourceType == "p")
                    strSourceType = "v";
                if (strSourceType == "e")
                {
                    strSql.Append(" and OjsSourceID in (" + RenroRen.Business.SYS.TSearchTable.GetSearchResultSql("u", UserID, strSourceType) + ")");
                }
                else
                {
                    strSql.Append(" and OjsSourceID in (" + RenroRen.Business.SYS.TSearchTable.GetSearchResultSql("u", UserID, strSourceType) + ")");
                }
            }
            else
                strSql.Append(" and OjsSourceID in ("+SqlIdList(strTarget)+") ");

            strSql.Append(" and (SorID in (select SorID from Sort s Left join SortType t on t.StpID=s.StpID ");
            strSql.Append(" where s.StpID in (select distinct StpID from Sort where SorID in (" + SqlIdList(strSort) + ")) ");
            strSql.Append(" and (SorID in (" + SqlIdList(strSort) + ") or StpIfMulti=0))) ");    //删除允许多标签的类型下所有标签一下，将当前单选标签以上的标签忽略

            // The delete is kept as the first statement so it runs before the insert inside the
            // transaction.
            sql[0] = strSql.ToString();

            //先写入新的记录

            strSql = new StringBuilder ();
            // Cross-joins the target table with the requested tags, giving one row per target and
            // tag. For example, targets "1,2" and tags "5,7" produce four rows. OjsCreatorID is
            // UserID.
            strSql.Append(" insert into ObjectSort(OjsSource,OjsSourceID,SorID,OjsCreatorID) ");
            // "p" inserts from Person and "c" from Company. Any other source code inserts from
            // Actor and uses the "e" search result.
            if (strSource == "p")
            {
                strSql.Append(" select '"+SqlText(strSource)+"',p.PsnID,s.SorID,"+ SqlIdList(UserID)+" ");
                strSql.Append(" from Person p ,Sort s  ");
                strSql.Append(" where  SorID in (" + SqlIdList(strSort) + ") ");
                if (strTarget == "")
                {
                    strSql.Append(" and p.PsnID in (" + RenroRen.Business.SYS.TSearchTable.GetSearchResultSql("u", UserID, "v") + ")");
                }
                else
                    strSql.Append(" and p.PsnID in (" + SqlIdList(strTarget) + ")");
            }
            else if (strSource == "c")
            {
                strSql.Append(" select '" + SqlText(strSource) + "',c.ComID,s.SorID," + SqlIdList(UserID) + " ");
                strSql.Append(" from Company c ,Sort s  ");
                strSql.Append(" where  SorID in (" + SqlIdList(strSort) + ") ");
                if (strTarget == "")
                {
                    strSql.Append(" and c.ComID in (" + RenroRen.Business.SYS.TSearchTable.GetSearchResultSql("u", UserID, "c") + ")");
                }
                else
                    strSql.Append(" and c.ComID in (" + SqlIdList(strTarget) + ")");
            }
            else
            {
                strSql.Append(" select '" + SqlText(strSource) + "',a.AtrID,s.SorID," + SqlIdList(UserID) + " ");
                strSql.Append(" from Actor a ,Sort s  ");
                strSql.Append(" where  SorID in (" + SqlIdList(strSort) + ") ");
                if (strTarget == "")
                {
                    strSql.Append(" and a.AtrID in (" + RenroRen.Business.SYS.TSearchTable.GetSearchResultSql("u", UserID, "e") + ")");
                }
                else
                    strSql.Append(" and a.AtrID in (" + SqlIdList(strTarget) + ")");
            }
            sql[1]=strSql.ToString();
            // All SqlIdList checks have already run by this point, so invalid IDs throw before
            // anything is executed.
            bool bResult = CommonBasic.Data.SqlHelper.ExecuteTransaction (sql);
            // The log text joins both statements with "|". The description is chosen by source in
            // the same way as the insert.
            if (bResult)
            {
                //有效操作写入日志表
                if (strSource == "p")
                    RenroRen.Business.Sys.Log.TOperationLog.SaveLog("分类", "人员选中信息批量设置标签", sql[0].ToString() + "|" + sql[1].ToString(), UserID);   //记录操作日志
                else if (strSource == "c")
                    RenroRen.Business.Sys.Log.TOperationLog.SaveLog("分类", "公司选中信息批量设置标签", sql[0].ToString() + "|" + sql[1].ToString(), UserID);   //记录操作日志
                else
                    RenroRen.Business.Sys.Log.TOperationLog.SaveLog("分类", "展商选中信息批量设置标签", sql[0].ToString() + "|" + sql[1].ToString(), UserID);   //记录操作日志
            }
            return bResult;
        }

        /// <summary>
        /// Removes the listed tags from the target objects for one source code. Unlike SetSort, it
        /// does not touch the other tags of the same type.
        /// </summary>
        public static int DeleteSort(string strSource, string UserID, string strTarget, string strSort)
        {
         StringBuilder strSql = new StringBuilder();
         strSql.Append(" delete from ObjectSort ");
         // strSort must be a valid ID list, or ArgumentException is thrown and no delete is sent.
         strSql.Append(" where  OjsSource='" + SqlText(strSource) + "'" +
             " and  SorID in ("+SqlIdList(strSort)+") ");
         string strSourceType;
         // With an empty target string, the rows come from the user's search result, with "p"
         // mapped to "v" as in SetSort.
         if (strTarget == "")
         {
             strSourceType = strSource;
             if (strSourceType == "p")
                 strSourceType = "v";
             strSql.Append(" and OjsSourceID in (" +
             RenroRen.Business.SYS.TSearchTable.GetSearchResultSql("u", UserID, strSourceType) + ")");
         }
         else
         {
             strSql.Append(" and OjsSourceID in (" + SqlIdList(strTarget) + ")");
         }
         int iRe = CommonBasic.Data.SqlHelper.ExecuteSQL(strSql.ToString());
         // The log entry holds the executed SQL and is written only when ExecuteSQL returns a
         // non-negative value.
         if (iRe > -1)
         {
             //有效操作写入日志表
             if (strSource == "p")
                 RenroRen.Business.Sys.Log.TOperationLog.SaveLog("分类", "人员选中信息批量移除标签", strSql.ToString(), UserID);   //记录操作日志
             else if (strSource == "c")
                 RenroRen.Business.Sys.Log.TOperationLog.SaveLog("分类", "公司选中信息批量移除标签", strSql.ToString(), UserID);   //记录操作日志
             else
                 RenroRen.Business.Sys.Log.TOperationLog.SaveLog("分类", "展商选中信息批量移除标签", strSql.ToString(), UserID);   //记录操作日志
         }
         return iRe;
        }
        #endregion
	}
}
