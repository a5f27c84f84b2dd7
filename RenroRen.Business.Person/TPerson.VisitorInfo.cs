/*
 * Builds SQL text and runs it through CommonBasic.Data.SqlHelper, or DbAutoUtil in one case, to
 * search, look up and update visitor (Person) records and their exhibition, questionnaire, contact
 * and matchmaking histories. The search methods share one sequence: delete the caller's earlier
 * 'v' rows from SearchTable, insert the matching PsnIDs tagged with user type and user ID, call
 * AddPersonComToSearchTable, then return GetSearchDataSet. SearchTable rows keyed by source, user
 * ID and user type are the only state these calls share, so that order matters. The parser helpers
 * turn comma-separated value lists into SQL predicate fragments for callers to append. Lookups
 * return a scalar as a string or the first DataTable of the result.
 */
using System;
using System.Collections.Generic;
using CommonBasic.Data;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using RenroRen.Business;
namespace RenroRen.Business.Person
{
	public partial class TPerson : CommonBasic.Common.Entity
	{
		/// <summary>
		/// 客户统计
		/// </summary>
		/// <param name="Item">统计项目</param>
		/// <param name="strOrder">排序</param>
		/// <param name="UserID">用户ID</param>
		/// <returns></returns>
		public static DataSet GetVisitorListByMid(string Item,string JoinNull,string ExhiIDList,string oExhi, string strOrder, string UserID,string UserType)
		{
			// Item selects one of three query shapes: "AppearTime1|N|flag", "AppearTime|N|flag",
			// or a bare Person column name used for a duplicate-name comparison.
			StringBuilder sb = new StringBuilder(); 
			sb.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
			sb.Append(" select distinct 'v','"+UserType+"',"+UserID+",a.PsnID ");
			// This test must come before the "AppearTime" test, because "AppearTime1..." also
			// starts with "AppearTime" and would otherwise take the >= branch.
			if(Item.StartsWith("AppearTime1"))
			{
				// The parenthesis opened here stays open, so the group by and having clauses apply
				// inside the data-box subquery. It is closed only after the count filter is
				// appended.
				sb.Append(" from Person as a where a.PsnID in ("+RenroRen.Business.SYS.TUserDataBox.GetUserDataBoxRecordSql(UserID,UserType,"v",false)+" group by UdbSourceID ");
				// Item needs at least three '|' parts or indexing throws. Part 2 equal to "0" asks
				// for an exact count; any other value gives an upper bound. For example,
				// "AppearTime1|2|1" yields having count(*)<=2.
				if(Item.Split('|')[2]=="0")
				{
					sb.Append(" having count(*)="+Item.Split('|')[1]);
				}
				else
				{
					sb.Append(" having count(*)<="+Item.Split('|')[1]);
				}
			    sb.Append(") ");
			}
			else if(Item.StartsWith("AppearTime"))
			{
				sb.Append(" from Person as a where a.PsnID in ("+RenroRen.Business.SYS.TUserDataBox.GetUserDataBoxRecordSql(UserID,UserType,"v",false)+" group by UdbSourceID ");
				if(Item.Split('|')[2]=="0")
				{
					sb.Append(" having count(*)="+Item.Split('|')[1]);
				}
				else
				{
					// In this branch a non-zero flag gives a lower bound. For example,
					// "AppearTime|3|1" yields having count(*)>=3.
					sb.Append(" having count(*)>="+Item.Split('|')[1]);
				}
				sb.Append(") ");
			}
			else
			{
				// Self-join of the user's data-box persons. It pairs different PsnIDs that share a
				// PsnName but differ in the column named by Item, such as PsnMobile.
				sb.Append(" from (select * from Person where PsnID in ("+RenroRen.Business.SYS.TUserDataBox.GetUserDataBoxRecordSql(UserID,UserType,"v")+")) as a,");
			    sb.Append("(select * from Person where PsnID in ("+RenroRen.Business.SYS.TUserDataBox.GetUserDataBoxRecordSql(UserID,UserType,"v")+")) as b ");
				sb.Append(" where a.PsnName=b.PsnName and a.PsnID<>b.PsnID and a."+Item+"<>b."+Item);
				// Unless JoinNull is "1", pairs in which either side is blank in that column are
				// dropped, so an empty value alone doesn't count as a difference.
				if(JoinNull!="1")
				{
                    sb.Append(" and a."+Item+"<>'' and b."+Item+"<>''");
				}
			}
           // This is appended after whichever where or having text the branch left, so in the
           // AppearTime branches it lands on the outer where, after the closing parenthesis.
           if (oExhi != "")
	            {
		            sb.Append(" and a.PsnID in (select PsnID from PersonJoin where PsjPreExhID in (" + ExhiIDList + ")) ");
	            }

			// The user's previous 'v' results are removed first so the insert below leaves only
			// this search's rows. Company rows are added next, and the data set is read last.
			CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="+UserID+" and SrtUserType='"+UserType+"'");
			CommonBasic.Data.SqlHelper.ExecuteSQL(sb.ToString());
			AddPersonComToSearchTable(UserType,UserID); 
            return GetSearchDataSet(strOrder, UserID,UserType);
		}


        ///<summary>
        /// 检查观众是否能被修改
        /// </summary>
        ///<param name="CurUserID">当前用户的编号</param>
        ///<param name="PersonID">观众编号</param>
        ///<returns></returns>
        public static bool CheckVisibility(string CurUserID, string PersonID)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select count(*) from Person  where PsnID=" + PersonID);
            // An empty or null PsnVisibility means everyone may edit the person. Otherwise the
            // user ID must appear wrapped in semicolons, for example user 34 in ";12;34;".
            sb.Append(" and (isnull(PsnVisibility,'')='' or isnull(PsnVisibility,'') like '%;" + CurUserID +";%') ");
            string iCount = CommonBasic.Data.SqlHelper.ExecuteScalar(sb.ToString());
            // True only when exactly one row matches. A missing person gives "0" and returns
            // false.
            if (iCount=="1") 
            {
                return true;
            }
            else return false;
        }
		/// <summary>
		/// 复选框语句分割
		/// </summary>
		/// <param name="cString">复选框字段</param>
		/// <param name="key">关键字</param>
		/// <returns></returns>
		public static string CheckboxParser(string cString,string key)
		{
			// Builds an " and (...)" fragment of key equalities joined by or. The item "0" stands
			// for the empty string. For example, "0,3" with key PsnSex gives " and (PsnSex='' or
			// PsnSex='3' ) ".
			string[] strs=cString.Split(',');
			string strSql = " and (";
			for(int i=0;i<strs.Length;i++)
			{
				if(i>0)
				{
					strSql += " or ";
				}
				if(strs[i]=="0") strSql = strSql + key +"='' ";
				else 
					strSql = strSql + key +"='"+strs[i]+"' ";
			}
			strSql += ") ";
			return strSql;
		}
		/// <summary>
		/// 展会编号字符串解析
		/// </summary>
		/// <param name="ExhiIDList">展会编号</param>
		/// <returns></returns>
		public static string ExhiParser(string ExhiIDList)
		{       
			// An empty list or a lone "''" gives the always-true " 1=1 " so callers can append the
			// result unconditionally.
			if (ExhiIDList == "" || ExhiIDList == "''")
				return " 1=1 ";
			// Items equal to "''" are skipped. For example, "5,'',7" gives " PsjPreExhID=5 or
			// PsjPreExhID=7". The result isn't parenthesized, so callers combining it with and
			// must wrap it.
			string[] strs=ExhiIDList.Split(',');
			string strSql = "";
			for(int i=0;i<strs.Length;i++)
			{
				if(strs[i] != "''")
				{
					if(strSql != "")
					{
						strSql += " or ";
					}
					strSql = strSql +" PsjPreExhID=" + strs[i];
				}
			}
			return strSql;
		}

        /// <summary>
        /// 得到最大的展会编号
        /// </summary>
        /// <param name="ExhiIDList">展会列表</param>
        /// <returns></returns>
        public static string GetMaxExhiID(string ExhiIDList)
        {
            // An empty list returns " 0 " with spaces, matching the padding style of the other
            // fragment helpers.
            if (ExhiIDList == "" || ExhiIDList == "''")
                return " 0 ";
            string[] strs = ExhiIDList.Split(',');
            int MaxExhiID=0;
            for (int i = 0; i < strs.Length; i++)
            {
                if (strs[i] != "''")
                {
                    // The first item seeds the maximum. If that item is "''", the seed stays 0 and
                    // later items are compared against it. For example, "3,9,4" returns "9".
                    // Non-numeric items make Convert.ToInt32 throw FormatException.
                    if (i == 0)
                    {
                        MaxExhiID = Convert.ToInt32(strs[i].ToString());
                    }
                    else
                    {
                        if (MaxExhiID < Convert.ToInt32(strs[i].ToString()))
                        {
                            MaxExhiID = Convert.ToInt32(strs[i].ToString());
                        }
                    }
                }
            }
            return MaxExhiID.ToString();
        }


		/// <summary>
		/// Exact "1" gives an equality test. Anything else gives a contains match; for example,
		/// PsnName with "Li" gives "PsnName like '%Li%'".
		/// </summary>
		public static string PareSql(string Field,string FieldValue,string Exact)
		{
			string sql="";
			if(Exact=="1")
				sql=Field +" ='"+ FieldValue +"'";
			else 
				sql=Field +" like '%"+ FieldValue +"%'";
			return sql;
		}

		public static string PareSql(string Field,string FieldValue,string Reverse,string Exact)
		{
			string sql="";
			// Reverse "1" negates whichever form Exact picks, yielding <> or not like.
			if(Reverse=="1")
			{
				if(Exact=="1")
					sql=Field +" <>'"+ FieldValue +"'";
				else 
					sql=Field +" not like '%"+ FieldValue +"%'";
			}
			else
			{
				if(Exact=="1")
					sql=Field +" ='"+ FieldValue +"'";
				else 
					sql=Field +" like '%"+ FieldValue +"%'";
			}
			return sql;
		}

		public static string ParserSql(string Value,string connect,string Field,bool Exact,bool Reverse)
		{
			// Empty input returns the always-true " 1=1 ", as ExhiParser does.
			if (Value == "" || Value == "''")
				return " 1=1 ";

			// Each non-"''" value has its quotes removed and is joined with connect, which the
			// caller supplies, for example " or ".
			string[] strValues = Value.Split(',');
			string sql = "";
			for(int i=0;i<strValues.Length;i++)
			{
				if(strValues[i] != "''")
				{
					if(sql != "")
					{
						sql += connect;
					}
					if(Exact)
					{
						if(Reverse)
						{
							sql = sql + " "+Field+"<>'" + strValues[i].Replace("'","") + "' ";
						}
						else
						{
							sql = sql + " "+Field+"='" + strValues[i].Replace("'","") + "' ";
						}
					}
					else
					{
						// The non-exact form wraps the column in commas so a value must match one
						// whole item of a comma list. For example, Field "A,B" with value "B"
						// compares ",A,B," like "%,B,%", which is true, while "AB" would not match
						// "A".
						if(Reverse)
						{
							sql = sql + " ','+ "+Field+"+',' not like '%," + strValues[i].Replace("'","") + ",%' ";
						}
						else
						{
							sql = sql + " ','+ "+Field+"+',' like '%," + strValues[i].Replace("'","") + ",%' ";
						}
					}
				}
			}
			return sql;
		}
		/// <summary>
		/// 根据观众编号，查询字段值
		/// </summary>
		/// <param name="FieldName">字段名称</param>
		/// <param name="VisitorID">观众编号</param>
		/// <returns></returns>
		public static string GetVisitorFieldByID(string FieldName,string VisitorID)
		{
			// FieldName is used as the selected column, and the first column of the first row
			// comes back as a string.
			return  CommonBasic.Data.SqlHelper.ExecuteScalar(" select "+FieldName+" from Person where PsnID="+VisitorID);
		}
		/// <summary>
		/// 根据展会编号得到最大未用卡号
		/// </summary>
		/// <param name="ExhID">展会编号</param>
		/// <returns></returns>
		public static string GetExhiMaxCardNo(string ExhID)
		{
			return  CommonBasic.Data.SqlHelper.ExecuteScalar(" select ExhMaxCurrentCard from Exhibition where ExhID ='"+ExhID+"'");
		}
		/// <summary>
		/// 根据展会编号得到当前卡号
		/// </summary>
		/// <param name="ExhiCode">展会编号</param>
		/// <returns></returns>
		public static string GetVisitorCurrentCardNo(string ExhiCode)
		{
			// Runs the stored procedure GetCurrentCard with the exhibition code and returns its
			// first scalar.
			return  CommonBasic.Data.SqlHelper.ExecuteScalar(" exec GetCurrentCard '" +ExhiCode +"'");
		}
		/// <summary>
		/// 根据任务获取关联的任务的信息:
		///1、任务类型
		///2、交互对象编号及类型
		///3、任务执行结果
		///4、联系记录编号
		///5、交互状态
		/// </summary>
		/// <param name="TaskID">任务编号</param>
		/// <param name="VisitorID">当前选择的观众编号</param>
		/// <param name="VoucherID">观众证件号</param>
		/// <param name="CurrentUser">当前用户编号</param>
		/// <returns></returns>
		public static DataSet GetVoucherInfo(string TaskID,string VisitorID,string VoucherID,string CurrentUser)
		{
			StringBuilder sb=new StringBuilder();
			// Falls back to the English first and last name when the Chinese name is null or
			// empty.
			sb.Append(" select case isnull(a.PsnName,'') when '' then isnull(a.PsnFirstEName,'')+' '+isnull(a.PsnLastEName,'') else a.PsnName end as VisitorName,");
			sb.Append(" a.PsnID,b.LrdLinkState,b.LrdID from Person a left join LinkRecord b ");
			// TskID sits in the join condition rather than in where, so a person without a link
			// record for this task still comes back with null LrdState and LrdID.
			sb.Append(" on a.PsnID=b.PsnID and b.TskID="+TaskID);
			// A non-empty VisitorID filters by ID alone. Otherwise the filter uses the voucher
			// number plus conditions on b. Persons lacking a normal link record last handled by
			// CurrentUser then drop out, since null b columns fail those tests.
			if (VisitorID!="" )
			{
				sb.Append(" where a.PsnID="+VisitorID);
			}
			else
			{
				sb.Append(" where a.PsnVoucherID="+VoucherID);
				sb.Append(" and b.LrdSysState='正常' and b.LrdLastLinkStfID="+CurrentUser);
			}
			return CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());
		}
		/// <summary>
		/// 根据展会编号设置最大未用卡号
		/// </summary>
		/// <param name="ExhID">展会编号</param>
		/// <returns></returns>
		public static int SetMaxCardNo(string ExhID,string MaxVisitorCard)
		{
			// Writes MaxVisitorCard into ExhMaxCurrentCard and returns whatever
			// SqlHelper.ExecuteSQL reports.
			return  CommonBasic.Data.SqlHelper.ExecuteSQL(" update Exhibition set ExhMaxCurrentCard='"+MaxVisitorCard+"' where ExhID="+ExhID);
		}

		/// <summary>
		/// 更新观众客户属性
		/// </summary>
		/// <param name="RemoteData">远程数据(字段1编号列表;字段1编号;字段1值)</param>
		/// <returns></returns>
		public static int UpdateVisitorAttr(string RemoteData)
		{
            // RemoteData is "ids;column;value" and needs at least three parts or indexing throws.
            // For example, "12,'15';PsnRank;Manager" becomes update Person set PsnRank='Manager'
            // where PsnID in (12,15).
            string[] sPara = RemoteData.Split(';');
			StringBuilder sb=new StringBuilder();
			// The column name passes CheckColumnName, and single quotes in the value are doubled
			// so they stay inside the literal.
			sb.Append(" update Person  set "+CheckColumnName(sPara[1])+"='"+sPara[2].Replace("'","''")+"' ");
            sb.Append(" where PsnID in (" + ParseIDList(sPara[0]) + ")");
            return CommonBasic.Data.SqlHelper.ExecuteSQL(sb.ToString());
		}

		private static string CheckColumnName(string name)
		{
			string n = name.Trim();
			// Only a letter or underscore followed by letters, digits or underscores is accepted,
			// after trimming. Anything else throws ArgumentException, reported against RemoteData.
			if (!Regex.IsMatch(n, @"^[A-Za-z_][A-Za-z0-9_]*$"))
				throw new ArgumentException("Invalid column name.", "RemoteData");
			return n;
		}

		private static string ParseIDList(string list)
		{
			StringBuilder ids = new StringBuilder();
			foreach (string part in list.Split(','))
			{
				// Spaces and surrounding single quotes are stripped and empty items are skipped.
				// long.Parse throws FormatException or OverflowException on anything else, and
				// re-serializing turns "007" into "7".
				string s = part.Trim().Trim('\'');
				if (s == "") continue;
				if (ids.Length > 0) ids.Append(",");
				ids.Append(long.Parse(s).ToString());
			}
			return ids.ToString();
		}


		/// <summary>
		/// 获得规范后的职位或部门
		/// </summary>
		/// <param name="strRank">职位</param>
		/// <param name="strERank">英文职位</param>
		/// <param name="strDept">部门</param>
		/// <param name="strEDept">英文部门</param>
		/// <param name="strType">职位或部门</param>
		/// <returns></returns>
		public static string GetUnifyInfo(string strRank,string strERank,string strDept,string strEDept,string strType)
		{
			// The returned column is UfdUnifyDept only when strType is "部门"; any other strType
			// reads UfdUnifyRank.
			string strUnify = "UfdUnifyRank";
			if(strType=="部门")
			{
				strUnify="UfdUnifyDept";
			}
			StringBuilder sb=new StringBuilder();
			sb.Append(" select "+ strUnify +" from UnifyDict ");
			sb.Append(" where ");
			// Priority is Chinese rank, then English rank, then Chinese dept, then English dept. A
			// rank together with a dept matches UfdRank and UfdDept, preferring the Chinese dept.
			// A single value alone matches UfdKey.
			if(strRank!="")
			{
				if((strDept!="")||(strEDept!=""))
				{
					sb.Append(" UfdRank='"+ strRank +"'");
					if(strDept!="")
					{
						sb.Append(" and UfdDept='"+ strDept +"'");
					}
					else if(strEDept!="")
					{
						sb.Append(" and  UfdDept='"+ strEDept +"'");
					}
				}
				else
				{
					sb.Append(" UfdKey='"+ strRank +"' ");
				}
			}
			else if(strERank!="")
			{
				if((strDept!="")||(strEDept!=""))
				{
					sb.Append(" UfdRank='"+ strERank +"'");
					if(strDept!="")
					{
						sb.Append(" and  UfdDept='"+ strDept +"'");
					}
					else if(strEDept!="")
					{
						sb.Append(" and UfdDept='"+ strEDept +"'");
					}
				}
				else
				{
					sb.Append(" UfdKey='"+ strERank +"'");
				}
			}
			else if(strDept!="")
			{
				sb.Append(" UfdKey='"+ strDept +"'");
			}
			else if(strEDept!="")
			{
				sb.Append(" UfdKey='"+ strEDept +"'");
			}
			else
			{
				// With all four inputs empty, no query runs and the empty string is returned.
				return "";
			}
			DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());
			string strRetun = "";
			// Matches are joined with leading and trailing semicolons. For example, rows "经理" and
			// "主管" give ";经理;主管;", and no rows give "".
			foreach(DataRow dr in ds.Tables[0].Rows)
			{
				strRetun=strRetun+";"+dr[strUnify].ToString();
			}
			if(strRetun!="")
			{
				strRetun=strRetun+";";
			}
			return strRetun;
		}
		/// <summary>
		/// 获取产生数据变化的字段
		/// </summary>
		/// <param name="VisitorID">观众编号</param>
		/// <returns></returns>
		public static string GetChangedFiled(string VisitorID)
		{
			StringBuilder sb=new StringBuilder();

			// The T-SQL batch concatenates each distinct changed field description with a leading
			// comma into a varchar(200), so longer lists are truncated by SQL Server.
			sb.Append(" declare @TypeList varchar(200) ");
			sb.Append(" select @TypeList='' ");
			sb.Append(" select @TypeList=@TypeList+','+DchFieldDes ");
			sb.Append(" from (select distinct DchFieldDes from DataChangeHistory where DchSource='person' and DchSourceID="+VisitorID+") x");
			sb.Append(" if(@TypeList!='')");
			sb.Append("     begin ");
			// The substring starting at position 2 drops the leading comma. For example,
			// ",Name,Tel" becomes "Name,Tel".
			sb.Append("         set @TypeList= substring(@TypeList,2,len(@TypeList)-1) ");
			sb.Append("     end ");
			sb.Append(" select @TypeList ");

			string Result=CommonBasic.Data.SqlHelper.ExecuteScalar(sb.ToString());
			return Result;
		}
		/// <summary>
		/// 获取观众参展历史
		/// </summary>
		/// <param name="strPsnID">观众编号</param>
		/// <returns></returns>
		public static DataTable GetJoinHis(string strPsnID)
		{
			StringBuilder sb=new StringBuilder();

			// PsjName falls back to the English name only when it is null. The other columns fall
			// back when they are null or empty.
			sb.Append(" select PsjID,isnull(PsjName,isnull(PsjFirstEName,'')+' '+isnull(PsjLastEName,'')) as PsjName");
			sb.Append(",(case isnull(PsjComName,'') when '' then PsjComEName else PsjComName end) as PsjComName");
			sb.Append(",(case isnull(PsjRank,'') when '' then PsjERank else PsjRank end) as PsjRank");
			sb.Append(",(case isnull(PsjDept,'') when '' then PsjEDept else PsjDept end) as PsjDept");
			sb.Append(",PsjMobile,PsjSource,ExhSName,PsjTel1,PsjJoinType,PsjAddress");
			sb.Append(" from PersonJoin j inner join Exhibition e on e.ExhID=j.PsjPreExhID ");
			// Rows whose PsjSysState is '删除' are excluded, and the rest are ordered by the
			// exhibition short name.
			sb.Append(" where PsjSysState!='删除' and PsnID="+ strPsnID);
			sb.Append(" order by ExhSName ");

			DataSet ds=CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());

			return ds.Tables[0];
		}
		/// <summary>
		/// 获取观众问卷回答历史
		/// </summary>
		/// <param name="PersonID">观众编号</param>
		/// <returns></returns>
		public static DataTable GetAnserInfo(string PersonID)
		{
			StringBuilder sb=new StringBuilder();

			sb.Append(" select QsnName,PasTime,PasSource,q.ExhID,p.QsnID ");
			// The left join keeps answers whose questionnaire row is missing, with null QsnName.
			// The newest answers come first.
			sb.Append(" from PersonAnswers p left join Questionnaires q on q.QsnID=p.QsnID ");
			sb.Append(" where PsnID="+ PersonID);
			sb.Append(" order by PasTime desc ");
			DataSet ds=CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());

			return ds.Tables[0];
		}

        /// <summary>
        /// 获取观众问卷回答历史
        /// </summary>
        /// <param name="PersonID">观众编号</param>
        /// <returns></returns>
        public static DataTable GetAnserInfo1(string PersonID)
        {
            StringBuilder sb = new StringBuilder();

            // ExhID here comes from this person's answers recorded at the same PasTime, not from
            // the questionnaire. As a scalar subquery it must resolve to at most one ExhID per
            // answer time.
            sb.Append(" select QsnName,PasTime,PasSource,(select ExhID from exhibition where ExhID in(select distinct ExhID from PersonAnswers where PsnID='" + PersonID + "' and PasTime=p.PasTime)) as ExhID,p.QsnID ");
            sb.Append(" from PersonAnswers p left join Questionnaires q on q.QsnID=p.QsnID ");
            sb.Append(" where PsnID=" + PersonID);
            sb.Append(" order by PasTime desc ");
            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());

            return ds.Tables[0];
        }
		/// <summary>
		/// 获取观众电话记录
		/// </summary>
		/// <param name="strPsnID">观众编号</param>
		/// <returns></returns>
		public static DataTable GetTelHistory(string strPsnID)
		{
			// Only telephone link records with a non-empty LrdResult count. The email, fax and SMS
			// methods below differ only in TskType and the selected columns.
			StringBuilder sb=new StringBuilder();
			sb.Append(" select LrdID,ExhSName,TskName,LrdHistory,LrdTarget,LrdRemark ");
			sb.Append(" from LinkRecord l left join Exhibition  e on e.ExhID=l.ExhID ");
			sb.Append(" left join Task t on t.TskID=l.TskID ");
			sb.Append(" where l.TskType='电话' and isnull(LrdResult,'')<>'' ");
			sb.Append(" and l.PsnID="+ strPsnID);
			DataSet ds=CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());

			return ds.Tables[0];
		}
		/// <summary>
		/// 获取观众Email记录
		/// </summary>
		/// <param name="strPsnID">观众编号</param>
		/// <returns></returns>
		public static DataTable GetEmailHistory(string strPsnID)
		{
			StringBuilder sb=new StringBuilder();
			sb.Append(" select ExhSName,TskName,LrdContent,LrdTarget,LrdReply ");
			sb.Append(" from LinkRecord l left join Exhibition  e on e.ExhID=l.ExhID ");
			sb.Append(" left join Task t on t.TskID=l.TskID ");
			sb.Append(" where l.TskType='email' and isnull(LrdResult,'')<>'' ");
			sb.Append(" and l.PsnID="+ strPsnID);
			DataSet ds=CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());

			return ds.Tables[0];
		}
		/// <summary>
		/// 获取观众传真记录
		/// </summary>
		/// <param name="strPsnID">观众编号</param>
		/// <returns></returns>
		public static DataTable GetFaxHistory(string strPsnID)
		{
			StringBuilder sb=new StringBuilder();
			// LrdIfBack 1 shows as '是'; any other value shows blank.
			sb.Append(" select ExhSName,TskName,LrdCreateTime,LrdTarget,(case LrdIfBack when 1 then '是' else '' end) as LrdIfBack ");
			sb.Append(" from LinkRecord l left join Exhibition  e on e.ExhID=l.ExhID ");
			sb.Append(" left join Task t on t.TskID=l.TskID ");
			sb.Append(" where l.TskType='传真' and isnull(LrdResult,'')<>'' ");
			sb.Append(" and l.PsnID="+ strPsnID);
			DataSet ds=CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());

			return ds.Tables[0];
		}
		/// <summary>
		/// 获取观众短信记录
		/// </summary>
		/// <param name="strPsnID">观众编号</param>
		/// <returns></returns>
		public static DataTable GetMobileHistory(string strPsnID)
		{
			StringBuilder sb=new StringBuilder();
			sb.Append(" select ExhSName,TskName,LrdContent,LrdTarget,LrdReply ");
			sb.Append(" from LinkRecord l left join Exhibition  e on e.ExhID=l.ExhID ");
			sb.Append(" left join Task t on t.TskID=l.TskID ");
			sb.Append(" where l.TskType='短信' and isnull(LrdResult,'')<>'' ");
			sb.Append(" and l.PsnID="+ strPsnID);
			DataSet ds=CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());

			return ds.Tables[0];
		}
		/// <summary>
		/// 获取观众洽谈记录
		/// </summary>
		/// <param name="strPsnID">观众编号</param>
		/// <returns></returns>
		public static DataTable GetMatchMakingHistory(string strPsnID)
		{
			StringBuilder sb=new StringBuilder();
			sb.Append(" select j.PsjName,j.PsjComName,MmiBTime,MmiInviteArea");
			// IsInitiative is '是' when this visitor is MmiPersonID, the party that initiated the
			// meeting.
			sb.Append(" ,(case MmiPersonID when "+strPsnID+" then '是' else '' end) as IsInitiative,ExhSName ");
			sb.Append(" from matchmakinginfo m left join PersonJoin j ");
			// Joins the other party's PersonJoin row for the same exhibition. For example, for
			// visitor 10 and a meeting from 10 to 20, it joins person 20's row.
			sb.Append(" on j.PsnID=(case m.MmiPersonID when "+ strPsnID +" then MmiInvitePersonID else MmiPersonID  end) ");
			sb.Append(" and j.PsjPreExhID=m.ExhID and j.PsjSysState='正常' ");
			sb.Append(" left join Exhibition e on e.ExhID=m.ExhID ");
			sb.Append(" where MmiPersonID="+strPsnID+" or MmiInvitePersonID="+ strPsnID);
			sb.Append(" order by ExhSName,MmiBTime ");
			DataSet ds=CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());

			return ds.Tables[0];
		}

        /// <summary>
        /// 获取观众同事记录
        /// </summary>
        /// <param name="PersonID">观众编号</param>
        /// <returns></returns>
        public static DataTable GetdtWorkmate(string PersonID, string strComID)
        {
            StringBuilder sb = new StringBuilder();
            // Colleagues are other persons with the same ComID, excluding the visitor.
            sb.Append(" select PsnID,PsnName,PsnRank,PsnDept from Person where ComID=" + strComID);
            sb.Append(" and PsnID<>" + PersonID);
            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());

            return ds.Tables[0];
        }
		/// <summary>
		/// 参加活动的历史记录
		/// </summary>
		/// <param name="PersonID">观众编号</param>
		/// <returns></returns>
		public static DataTable GetActivityJoinHistory(string PersonID)
		{
			StringBuilder sb =new StringBuilder();
			// Activities sourced '主办' are labelled official with the organizer '本公司'. Others are
			// labelled exhibitor activities, with the organizer's name looked up in Actor by
			// AtySourceID.
			sb.Append(" select (case AtySource when '主办' then '官方活动' else '展商活动' end ) as AtyType,");
			// Formats the time as the date in style 120 followed by "(begin-end)".
			sb.Append(" AtaStatus,AtyTheme,convert(varchar(10),AtyDate,120)+'('+ AtyBTime +'-'+ AtyETime+')' as AtyTime, ");
			sb.Append(" (case AtySource when '主办' then '本公司' else (select AtrName from Actor where AtrID=AtySourceID) end) as AtyOrganizers ");
			sb.Append(" from ActivityApply b left join Activity a on a.AtyID=b.AtyID ");
			sb.Append(" where AtaSource='观众' and AtaSourceID="+ PersonID);
			DataSet ds=CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());
			return ds.Tables[0];
		}

		/// <summary>
		/// 个人变动情况
		/// </summary>
		/// <param name="PersonID">观众编号</param>
		/// <returns></returns>
		public static DataTable GetWorkChange(string PersonID)
		{
			//1、得到最近的一条变化
			StringBuilder sb =new StringBuilder();
			// Step one takes the most recent participation, by ExhBTime, whose company, rank or
			// dept differs from the current Person record. Null values compare as unknown and
			// don't count as a change.
			sb.Append(" select top 1 ExhSName,ExhBTime,PsjComName,PsjRank,PsjDept,PsjID ");
			sb.Append(" from personjoin j left join Exhibition e on e.ExhID=j.PsjPreExhID ");
			sb.Append(" where psnid="+PersonID+" and exists( select p.PsnID from Person p where p.PsnID=j.PsnID  ");
			sb.Append(" and (p.ComID<>j.ComID or p.PsnRank<>j.PsjRank or p.PsnDept<>j.PsjDept)) ");
			sb.Append(" order by ExhBTime desc ");
			DataTable dt= CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString()).Tables[0];
			// No such participation means no recorded change, so the empty table is returned as
			// is.
			if(dt.Rows.Count==0) return dt;
			else
			{
				//2、一个展会里可能有多个状态发生变动，举例，某展会换了工作单位，换了职务，换了部门

				string strPsjID=dt.Rows[0]["PsjID"].ToString();
				// Each pass finds the most recent participation earlier than the last one found
				// whose values differ from it, and appends that row. Because each step must be
				// strictly earlier in time, the chain moves backwards and the loop ends.
				while(strPsjID!="")
				{
					sb =new StringBuilder();
					sb.Append(" select top 1 ExhSName,ExhBTime,PsjComName,PsjRank,PsjDept,PsjID ");
					sb.Append(" from personjoin j left join Exhibition e on e.ExhID=j.PsjPreExhID ");
					sb.Append(" where psnid="+PersonID+" and exists( ");
					sb.Append(" select s.PsnID from PersonJoin s left join Exhibition h on h.ExhID=s.PsjPreExhID");
					sb.Append(" where s.PsnID=j.PsnID and e.ExhBTime<h.ExhBTime and s.PsjID="+strPsjID);
					sb.Append(" and (s.ComID<>j.ComID or s.PsjRank<>j.PsjRank or s.PsjDept<>j.PsjDept) ");
					sb.Append(" ) order by ExhBTime desc");
					DataTable OldDt= CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString()).Tables[0];
					if(OldDt.Rows.Count==0) 
					{
						strPsjID="";
					}
					else
					{
						// Values are copied as strings into a row of dt so the result keeps the
						// first query's schema, newest change first.
						DataRow NewRow=dt.NewRow();
						NewRow["ExhSName"]=OldDt.Rows[0]["ExhSName"].ToString();
						NewRow["ExhBTime"]= OldDt.Rows[0]["ExhBTime"].ToString();
						NewRow["PsjRank"]=OldDt.Rows[0]["PsjRank"].ToString();
						NewRow["PsjComName"]=OldDt.Rows[0]["PsjComName"].ToString();
						NewRow["PsjDept"]=OldDt.Rows[0]["PsjDept"].ToString();
						NewRow["PsjID"]=OldDt.Rows[0]["PsjID"].ToString();
						dt.Rows.Add(NewRow);
						strPsjID= OldDt.Rows[0]["PsjID"].ToString();
					}						
				}
				return dt;
			}		
		}


		/// <summary>
		/// 获取最近相同的号码的联系情况
		/// </summary>
		/// <param name="strLrdID">联系编号</param>
		/// <param name="strType">类型</param>
		/// <param name="strNum1">号码1</param>
		/// <param name="strNum2">号码2</param>
		/// <returns></returns>
		public static DataSet GetRecentLinkInfoByNum(string strLrdID,string strType,string strNum1,string strNum2)
		{
			StringBuilder sb=new StringBuilder();
			// With both numbers empty, null is returned instead of a DataSet, so callers must
			// check for null.
			if(strNum1!="" || strNum2!="")
			{
				// Returns up to six records from TelHistory, newest by ThyID, excluding the
				// current contact. LinkResult joins staff, result, reason and time with
				// underscores.
				sb.Append(" select top 6 PsnName,StfName+'_'+ ThyResult+'_'+ ThyReason+'_'+CONVERT(CHAR(23), thylinktime, 21) as LinkResult");
				sb.Append(" from TelHistory l left join Person p on p.PsnID=l.PsnID");
				sb.Append(" where LrdID!="+strLrdID);
				// If only strNum2 is given, strNum1 is still compared as '' alongside it.
				sb.Append(" and (ThyLinkNum='"+ strNum1 +"'");
				if(strNum2!="")
				{
					sb.Append(" or ThyLinkNum='"+ strNum2 +"'");
				}
				sb.Append(")");
				sb.Append(" order by ThyID desc ");
				return CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());
			}
			else
			{
				return null;
			}			
		}

		/// <summary>
		/// 获取有关系客户的信息
		/// </summary>
		/// <param name="PersonID">观众编号</param>
		/// <param name="ComID">公司编号</param>
		/// <returns></returns>
		public static DataSet GetRelationVisitorInfo(string PersonID,string ComID)
		{
			StringBuilder sb=new StringBuilder();

			// The company's own contact row, labelled '人员信息', is unioned with each of the person's
			// participation rows. Union also removes identical rows.
			sb.Append("select '人员信息' as charType,ComName as PsnComName,ComAddress as PsnAddress,ComZipCode as PsnZipCode,");
			sb.Append("ComTel1 as PsnTel1,ComFax as PsnFax1,'' as PsnMobile,'' as PsnEmail");
			sb.Append(" from Company where ComID="+ ComID);
			sb.Append(" union ");

			// Participation rows are labelled with the exhibition short name. Without one, the
			// label is characters 3-4 of the style-120 date, the last two digits of the year.
			sb.Append(" select (select (case isnull(ExhSName,'') when '' then substring(convert(varchar(10),ExhBTime,120),3,2) else ExhSName end) as charType from Exhibition ");
			sb.Append(" where ExhID=v.PsjPreExhID)as charType,PsjComName as PsnComName");
			sb.Append(" ,PsjAddress as PsnAddress,PsjZipCode as PsnZipCode,PsjTel1 as PsnTel1,PsjFax1 as PsnFax1,");
			sb.Append(" PsjMobile as PsnMobile,PsjEmail as PsnEmail");
			sb.Append(" from PersonJoin  v ");
			sb.Append(" where PsnID="+PersonID);

			return CommonBasic.Data.SqlHelper.ExecuteDataset(sb.ToString());
		}

        /// <summary>
        /// 客户筛选
        /// </summary>
        /// <param name="QueryField">查询字段</param>
        /// <param name="QueryVal">查询字符</param>
        /// <param name="strOrder">排序</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="strDataScope">数据范围</param>
        /// <returns></returns>
        public static DataSet GetVisitorListByFilter(string QueryField, string QueryVal, string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder sb =new StringBuilder();
            StringBuilder sbWhere = new StringBuilder();
            List<object> values = new List<object>();


            sb.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            sb.Append(" select distinct 'v','" + UserType + "'," + UserID + ",PsnID ");
            sb.Append(" from Person where PsnSysState!='删除' ");
			// Each comma-separated value becomes an or-term. The value "空白" matches a null or
			// empty column, and any other value goes through DbAutoUtil.Param.
			string[] strValues = QueryVal.Split(',');
			sb.Append(" and (");
            for (int i = 0; i < strValues.Length; i++)
            {
		        if (i > 0)
		        {
			        sb.Append(" or ");
                    sbWhere.Append(" or ");
		        }
			    if(strValues[i] == "空白")
			    {
				    sb.Append(" (case isnull("+QueryField+",'') when '' then '空白' else "+QueryField+" end) = '空白' ");
			    }
			    else
			    {
                    // The text that DbAutoUtil.Param returns goes into the SQL. The same values
                    // list is handed to DbAutoUtil.ExecuteSQL with the finished statement.
                    sb.Append(QueryField + " = " + DbAutoUtil.Param(values, strValues[i]) + " ");
		        }
            }
            sb.Append(") ");
            // strDataScope is appended unchanged, so it must start with its own connector such as
            // " and ...".
            sb.Append(strDataScope);

            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + UserType + "'");
            DbAutoUtil.ExecuteSQL(sb.ToString(), values, "");
            AddPersonComToSearchTable(UserType, UserID); 
            return GetSearchDataSet(strOrder, UserID,UserType);
        }

        public static string GetSearchPersonCount(string UserID, string UserType)
        {
            //获取搜索结果的观众数
            StringBuilder sql = new StringBuilder();
            sql.Append(" select count(distinct PsnID) ");
            sql.Append(" from Person ");
            // Counts distinct persons whose IDs are in this user's 'v' search results, as produced
            // by TSearchTable.GetSearchResultSql.
            sql.Append(" where PsnID in (" + RenroRen.Business.SYS.TSearchTable.GetSearchResultSql(UserType, UserID, "v") + ")");
            return CommonBasic.Data.SqlHelper.ExecuteScalar(sql.ToString());
        }


        /// <summary>
        /// 按照职位或者部门筛选客户
        /// </summary>
        /// <param name="FieldName"></param>
        /// <param name="keys"></param>
        /// <param name="strOrder"></param>
        /// <param name="UserID"></param>
        /// <param name="strDataScope"></param>
        /// <returns></returns>
        public static DataSet GetVisitorListByRankDept(string FieldName, string[] keys, string strOrder, string UserID, string UserType, string Potential, string strDataScope)
        {
            string strSql="";
            // FieldName must hold at least two comma-separated columns, and each key is matched
            // against both. For example, keys {"经理"} with "PsnRank,PsnERank" give " and
            // (PsnRank='经理'  or PsnERank='经理' )".
            string[] arrField = FieldName.Split(',');

            string strWhereClase = "";

            for (int i = 0; i < keys.Length; i++)
            {
                if (strWhereClase != "")
                {
                    strWhereClase += " or ";
                } 

                 strWhereClase =strWhereClase+ arrField[0] + "='" + keys[i]+"' ";
            strWhereClase += " or ";

                strWhereClase =strWhereClase+ arrField[1] + "='" + keys[i] + "' ";
            }
            strSql += " and (" + strWhereClase + ")";


            StringBuilder sb=new StringBuilder();
            sb.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // The Potential branch left-joins PotentialVisitor, where PsnID exists on both sides.
            // The data scope is therefore applied through a subquery over Person alone, so its
            // unqualified column names resolve against one table.
            if (Potential == "Potential")
            {
                sb.Append(" select distinct 'v','" + UserType + "'," + UserID + ",p.PsnID ");
                sb.Append(" from Person p left join PotentialVisitor v on p.PsnID = v.PsnID where PsnSysState='正常'" + strSql);
                if (strDataScope != "")
                {
                    sb.Append(" and p.PsnID in (select PsnID from Person where 1=1 " + strDataScope + ")");
                }    
            }
            else
            {
                sb.Append(" select distinct 'v','" + UserType + "'," + UserID + ",PsnID ");
                sb.Append(" from Person where PsnSysState='正常'" + strSql);
                sb.Append(strDataScope);
            }
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + UserType + "'");
            CommonBasic.Data.SqlHelper.ExecuteSQL(sb.ToString());
            AddPersonComToSearchTable(UserType,UserID); 
            return GetSearchDataSet(strOrder, UserID,UserType);
        }

		/// <summary>
		/// 检查观众是否参加过展会或者展会的子展会
		/// </summary>
		/// <param name="VisitorID">观众编号</param>
		/// <param name="ExhiCode">展会编号</param>
		/// <returns></returns>
		public static bool CheckIsVisitorInExhi(string VisitorID,string ExhiCode)
		{
			StringBuilder sb=new StringBuilder();
			sb.Append(" select count(*) from PersonJoin  ");
			sb.Append(" where PsnID="+VisitorID);
			// Counts participations in exhibitions whose ExhCode equals ExhiCode or whose
			// ExhParentID equals it, so child exhibitions count too.
			sb.Append(" and PsjPreExhID in ( ");
			sb.Append(" select ExhID from Exhibition ");
			sb.Append(" where ExhCode='"+ ExhiCode + "' or ExhParentID='"+ ExhiCode +"')");

			string iCount=CommonBasic.Data.SqlHelper.ExecuteScalar(sb.ToString());

			// Any count other than "0" returns true.
			if(iCount=="0")
			{
				return false;
			}
			else
			{
				return true;
			}
        }

    }
}
