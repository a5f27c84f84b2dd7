/*
 * Loads, filters and enrols Task rows, and works out statistics on them. A TTask instance holds
 * one Task row as public string fields. GetOne fills those fields from the table, and GetList
 * turns the non-null fields into filters. The static enrolment methods call GetOne first, because
 * the loaded type, template, grade, OjaID and ExhID drive every later step. Each enrolment method
 * then ensures a PersonLink row for the task's OjaID and inserts LinkRecord rows in the state
 * '准备发送'. It sends SMS, fax or e-mail through CommonFunction for each row, and finally moves the
 * task's pending rows to the task's TskSysState. Most SQL is built by concatenation: text literals
 * go through SqlSafe, and only a few filters use DbAutoUtil parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Configuration;
using System.Text;
using CommonBasic.Common;
using CommonBasic.Data;
using CommonBasic.Config;
using CommonBasic.File;
using RenroRen.Business.Common;

namespace RenroRen.Business.Person
{
	/// <summary>
	/// Holds one Task row with every column kept as a string, whatever its SQL type. In GetList, a
	/// null field means "no filter on that column".
	/// </summary>
	public class TTask:Entity
	{
		#region 构造
		/// <summary>
		/// 构造函数
		/// </summary>
		public TTask()
		{
			// Both constructors register the same table metadata on the Entity base through
			// InitializeObj.
			InitializeObj();
		}
		public TTask(string TableEName)
		{
			InitializeObj();
		}
		public void InitializeObj()
		{
			// TableName, DatabaseColVsFieldName and IdColumnName are members of the Entity base
			// class, which is not shown here.
			this.TableName = "Task";
			StringBuilder sb=new StringBuilder();
			// Each entry has ten comma-separated parts and ends with ';': column, table, field,
			// four empty slots, a label, a SQL type and a flag string. Only the key column TskID
			// carries a different flag string from the rest.
			sb.Append("TskID,Task,TskID,,,,任务ID,int,QLMVPS,;");
			sb.Append("TskName,Task,TskName,,,,任务名称,nvarchar,QLMVE,;");
			sb.Append("TskTitle,Task,TskTitle,,,,任务显示标题,nvarchar,QLMVE,;");
			sb.Append("TskType,Task,TskType,,,,任务类型,nvarchar,QLMVE,;");
			sb.Append("TskTempPath,Task,TskTempPath,,,,任务模板物理路径,nvarchar,QLMVE,;");
			sb.Append("TskCreatorID,Task,TskCreatorID,,,,任务创建者,int,QLMVE,;");
			sb.Append("TskCreateTime,Task,TskCreateTime,,,,创建时间,datetime,QLMVE,;");
			sb.Append("TskModifierID,Task,TskModifierID,,,,修改者,int,QLMVE,;");
			sb.Append("TskModifyTime,Task,TskModifyTime,,,,修改时间,datetime,QLMVE,;");
			sb.Append("TskBDate,Task,TskBDate,,,,处理时间,datetime,QLMVE,;");
			sb.Append("TskGrade,Task,TskGrade,,,,处理级别,varchar,QLMVE,;");
			sb.Append("TskStuffs,Task,TskStuffs,,,,工作人员,varchar,QLMVE,;");
			sb.Append("QtrID,Task,QtrID,,,,关联调查问题,int,QLMVE,;");
			sb.Append("TskIfShare,Task,TskIfShare,,,,是否存在内容替换,bit,QLMVE,;");
			sb.Append("TskSource,Task,TskSource,,,,数据来源,varchar,QLMVE,;");
			sb.Append("TskSysState,Task,TskSysState,,,,任务状态,nvarchar,QLMVE,;");
			sb.Append("TskRemark,Task,TskRemark,,,,备注,varchar,QLMVE,;");
			sb.Append("ExhID,Task,ExhID,,,,任务所属展会,varchar,QLMVE,;");
			sb.Append("TskWizardFile,Task,TskWizardFile,,,,帮助精灵文件,varchar,QLMVE,;");
			sb.Append("OjaID,Task,OjaID,,,,联络目标ID,varchar,QLMVE,;");
			sb.Append("TskFlag,Task,TskFlag,,,,内外,char,QLMVE,;");
			sb.Append("TskIfAllowSkip,Task,TskIfAllowSkip,,,,允许跳过记录,varchar,QLMVE,;");
			sb.Append("TskMailSender,Task,TskMailSender,,,,发送人名称,varchar,QLMVE,;");
			sb.Append("TskRxMail,Task,TskRxMail,,,,任务联络mail,varchar,QLMVE,;");
			// TskModifierID and TskModifyTime are listed here but are not selected by GetOne or
			// GetList, so neither method ever fills those two fields.
			this.DatabaseColVsFieldName=sb.ToString();
			// Names the key column that the base class is told about.
			this.IdColumnName="TskID";
		}
		#endregion
		
		#region 成员变量
		/// <summary>
		/// GetOne fills these fields from DataRow values with ToString. A SQL NULL therefore
		/// becomes "", a bit column becomes "True" or "False", and dates come back in the server's
		/// text form.
		/// </summary>
		public string TskID;
		public string TskName;
		public string TskTitle;
		public string TskType;
		public string TskTempPath;
		public string TskCreatorID;
		public string TskModifierID;
		public string TskCreateTime;
		public string TskModifyTime;
		public string TskBDate;
		public string TskGrade;
		/// <summary>
		/// A comma-separated list of staff IDs. The filters wrap both the list and the searched ID
		/// in commas so that only whole items match.
		/// </summary>
		public string TskStuffs;
		public string QtrID;
		/// <summary>
		/// Kept as "True"/"False" text. The enrolment methods compare it with "False" and also pass
		/// it to bool.Parse, so any other text makes bool.Parse throw.
		/// </summary>
		public string TskIfShare;
		public string TskSource;
		public string TskSysState;
		public string TskRemark;
		public string TskFlag;
		public string TskMailSender;
		public string TskRxMail;
		public string ExhID;
		public string OjaID;
        public string TskWizardFile;
		/// <summary>
		/// The enrolment methods treat "1", or "true" in any casing, as permission to skip; that
		/// decision is passed to SendSMS.
		/// </summary>
		public string TskIfAllowSkip;
		/// <summary>
		/// Not a table column and not part of the column map. It is only read by GetList(), which
		/// uses it to match tasks the user created or is listed on as staff.
		/// </summary>
		public string charCurUser;
		#endregion
		#region 常用方法
		/// <summary>
		/// 返回单个实体信息
		/// </summary>
		public void GetOne()
		{
			// An empty connection string makes the overload below use SqlHelper's default
			// connection.
			GetOne("");
		}
		public void GetOne(string strCon)
		{
			StringBuilder sb=new StringBuilder();
			sb.Append("select  ");
			sb.Append(" TskID,TskName,TskIfAllowSkip,ExhID,OjaID,TskTitle,TskType,TskTempPath,TskCreatorID,TskCreateTime,TskGrade,TskBDate,TskStuffs,QtrID,TskIfShare,TskSource,TskSysState,TskRemark,TskFlag,TskRxMail,TskWizardFile,TskMailSender");
			sb.Append(" from Task");
			// "1=1" lets every later condition start with " and " whether or not an earlier one
			// was added.
			sb.Append(" where  1=1 ");
			// Without a TskID the method returns before any query runs, and every field keeps its
			// current value.
			if(this.TskID!=null) 
			{
				// TskID is embedded as a quoted literal, with any single quotes doubled by
				// SqlSafe.
				sb.Append(" and TskID = '"+SqlSafe(this.TskID)+"' ");
			}
			else
			{
				return ;
			}
			DataSet ds = null;
			// An empty strCon uses SqlHelper's default database. Any other value is handed to
			// CommonFunction.GetSqlDataSet, so the enrolment methods can read a task from another
			// database.
			if(strCon=="")
			{
				ds = SqlHelper.ExecuteDataset(sb.ToString());
			}
			else
			{
				ds = RenroRen.Business.Common.CommonFunction.GetSqlDataSet(sb.ToString(),strCon);
			}
			// When no row matches, the method also returns silently. The fields keep what they
			// had, so a caller that only set TskID still sees TskType and the other fields as
			// null.
			if(ds==null || ds.Tables[0].Rows.Count<1)
				return ;
			else
			{
				// Only the first row is read. TskID is unique as the id column, so there is at
				// most one row in any case.
				DataRow dr=ds.Tables[0].Rows[0];
				this.TskID=dr["TskID"].ToString();
				this.TskName=dr["TskName"].ToString();
				this.TskTitle=dr["TskTitle"].ToString();
				this.TskType=dr["TskType"].ToString();
				this.TskTempPath=dr["TskTempPath"].ToString();
				this.TskCreatorID=dr["TskCreatorID"].ToString();
				this.TskCreateTime=dr["TskCreateTime"].ToString();
				this.TskBDate=dr["TskBDate"].ToString();
				this.TskGrade=dr["TskGrade"].ToString();
				this.TskStuffs=dr["TskStuffs"].ToString();
				this.QtrID=dr["QtrID"].ToString();
				this.TskIfShare=dr["TskIfShare"].ToString();
				this.TskSource=dr["TskSource"].ToString();
				this.TskSysState=dr["TskSysState"].ToString();
				this.TskRemark=dr["TskRemark"].ToString();
				this.TskFlag=dr["TskFlag"].ToString();
				this.TskRxMail = dr["TskRxMail"].ToString();
				this.ExhID=dr["ExhID"].ToString();
				this.TskWizardFile = dr["TskWizardFile"].ToString();
				this.TskMailSender = dr["TskMailSender"].ToString();
				this.OjaID = dr["OjaID"].ToString();
				this.TskIfAllowSkip= dr["TskIfAllowSkip"].ToString();
			}
		}
		/// <summary>
		/// 获取SQL记录集
		/// </summary>
		public DataSet GetList()
		{
			// Every non-null field adds one condition. An empty string still filters: TskType = ""
			// keeps only tasks whose TskType is ''.
			StringBuilder sb=new StringBuilder();
			sb.Append("select  ");
			sb.Append(" TskID,TskName,ExhID,OjaID,TskTitle,TskIfAllowSkip,TskType,TskTempPath,TskCreatorID,TskCreateTime,TskBDate,TskGrade,TskStuffs,QtrID,TskIfShare,TskSource,TskSysState,TskRemark,TskFlag,TskRxMail,TskWizardFile,TskMailSender");
			sb.Append(" from Task");
			sb.Append(" where  1=1 ");
			// Collects the values for the DbAutoUtil placeholders. The text returned by each Param
			// call is spliced into the SQL, and the same list goes to ExecuteDataSet, so the two
			// must stay in step.
			List<object> values = new List<object>();
			if(this.TskID!=null) 
			{
				sb.Append(" and TskID = " + DbAutoUtil.Param(values, this.TskID));
			}
			if(this.ExhID!=null)
			{
				// ExhID, TskType, TskFlag and TskSysState are filtered as quoted literals rather
				// than parameters.
				sb.Append(" and ExhID ='" + SqlSafe(this.ExhID) + "'");
			}
			if(this.OjaID!=null)
			{
				sb.Append(" and OjaID=" + DbAutoUtil.Param(values, this.OjaID));
			}
			if(this.TskType!=null)
			{
				sb.Append(" and TskType = '" + SqlSafe(this.TskType) + "' ");
			}
			if(this.TskCreatorID!=null)
			{
				sb.Append(" and TskCreatorID = "+DbAutoUtil.Param(values, this.TskCreatorID));
			}	
			if(this.TskStuffs!=null)
			{
				// Wraps the stored list in commas before the LIKE. With TskStuffs "3,12,7", the
				// wrapped text ",3,12,7," matches '%,12,%' but not '%,1,%', so a search for 1 does
				// not hit 12.
				sb.Append(" and ','+TskStuffs+',' like '%," + SqlSafe(this.TskStuffs) + ",%'");
			}
			if(this.charCurUser!=null)
			{
				// Keeps a task when the user is its creator OR appears as a whole item in its
				// staff list. It adds one parameter and one literal for the same user.
				sb.Append(" and (TskCreatorID=" + DbAutoUtil.Param(values, charCurUser) + " or ','+TskStuffs+',' like '%," + SqlSafe(charCurUser) + ",%')");
			}
			if(this.TskFlag!=null)
			{
				sb.Append(" and TskFlag='" + SqlSafe(this.TskFlag) + "'");
			}
			if(this.TskSysState!=null)
			{
				sb.Append(" and TskSysState='" + SqlSafe(this.TskSysState) + "'");
			}
			// Newest tasks come first, by creation time.
			sb.Append(" order by TskCreateTime desc ");
			return DbAutoUtil.ExecuteDataSet(sb.ToString(), values, "");
		}
		/// <summary>
		/// Does the same search as GetList() but takes its filters as arguments. Here both null and
		/// "" mean "no filter", and the text values are trimmed.
		/// </summary>
		public DataSet GetList(string TskSysState,string TskStuffs,string TskCreatorID,string TskType)
		{
			StringBuilder sb=new StringBuilder();
			sb.Append("select  ");
			sb.Append(" TskID,TskName,ExhID,OjaID,TskIfAllowSkip,TskTitle,TskType,TskTempPath,TskCreatorID,TskCreateTime,TskBDate,TskGrade,TskStuffs,QtrID,TskIfShare,TskSource,TskSysState,TskRemark,TskFlag,TskRxMail,TskWizardFile,TskMailSender");
			sb.Append(" from Task");
			sb.Append(" where  1=1 ");
			List<object> values = new List<object>();
			if(TskSysState!=null && TskSysState!="")
			{
				sb.Append(" and TskSysState = '"+SqlSafe(TskSysState.Trim())+"' ");
			}

			// The clause is added when either argument is non-null and either is non-empty. Unlike
			// the comma-wrapped test in GetList(), the staff part here is a plain substring LIKE
			// on TskStuffs, combined with OR on the creator.
			if((TskStuffs!=null || TskCreatorID!=null) && (TskStuffs!="" || TskCreatorID!=""))
				{
				 // A null TskCreatorID becomes "" through ?? before Trim, so Trim is never called
				 // on null.
				 sb.Append(" and ( TskStuffs like '%"+ SqlSafe(TskStuffs)+"%' OR TskCreatorID="+ DbAutoUtil.Param(values, (TskCreatorID ?? "").Trim())+" )");
			}			
			if(TskType!=null && TskType!="")
			{
				sb.Append(" and TskType = '" + SqlSafe(TskType.Trim()) + "' ");
			}
			sb.Append(" order by TskCreateTime desc ");
			return DbAutoUtil.ExecuteDataSet(sb.ToString(), values, "");
		}

        //统计展会的任务数
		public static string   GetExhiTaskCount(string ExhiID)
		{
			// Null or empty input returns "0" without touching the database.
			if (ExhiID == "" || ExhiID == null)
			{
				return "0";
			}
			else
			{
				List<object> values = new List<object>();
				// ExhiID is handed to DbAutoUtil.ParamList, whose returned text fills the IN list.
				// The result is the count as text.
				return DbAutoUtil.ExecuteScalar("select count(*) from Task where ExhID in (" + DbAutoUtil.ParamList(values, ExhiID) + ")", values, ""); 
			}			
		}

        //取得某个任务的联系目标
		public static string GetTaskObjectActiveType(string strTaskID)
		{			
			// Follows the task's OjaID into ObjectActive and returns that row's OjaTargetType.
			// strTaskID is spliced in as bare SQL, so it must be numeric text.
			return SqlHelper.ExecuteScalar("select OjaTargetType from ObjectActive a left join Task t on t.OjaID=a.OjaID  where t.TskID=" + strTaskID);
		}

		//通过联系目标添加该公司联系记录
		public static string[] GetComLinkRecordByOja(string strOjaID, string strComID, string strPersonID,string UserID,string UserName )
		{
			// Picks the first task of type '电话' that uses this OjaID. The code treats an empty
			// string from ExecuteScalar as "no such task" and then returns an array of three null
			// slots.
			string strTaskID=SqlHelper.ExecuteScalar(" select top 1 TskID from Task where TskType='电话' and OjaID=" + strOjaID);
			if (strTaskID == "")
			{
				return new string[3];
			}
			else
			{ 
				// Passes the found task on to the lookup overload that takes no ExhID.
				return GetComLinkRecordByTask(strOjaID,strTaskID,strComID,strPersonID,UserID,UserName); 
			}
		}
		//通过联系目标添加该公司联系记录
		public static string[] GetComLinkRecordByOja(string strOjaID, string strComID, string strPersonID,string UserID,string UserName,string ExhID)
		{
			// Does the same task lookup as above, but the result goes to the
			// GetComLinkRecordByTask overload that takes ExhID.
			string strTaskID=SqlHelper.ExecuteScalar(" select top 1 TskID from Task where TskType='电话' and OjaID=" + strOjaID);
			if (strTaskID == "")
			{
				return new string[3];
			}
			else
			{ 
				return GetComLinkRecordByTask(strOjaID,strTaskID,strComID,strPersonID,UserID,UserName,ExhID); 
			}
		}

		/// <summary>
		/// Returns {task ID, person ID, LinkRecord ID} for one person on one task. It reuses an
		/// existing LinkRecord when there is one and otherwise creates it. When no person can be
		/// found, or no LinkRecord ID comes back, all three slots stay null.
		/// </summary>
		public static string[] GetComLinkRecordByTask(string strOjaID, string strTaskID, string strComID, string strPersonID,string UserID,string UserName,string ExhID)
		{
			bool isMainMan = false;
			string[] strInfo = new string[3];
			// Turns null into "", so the single == "" test below covers both missing forms.
			if (strPersonID == null) strPersonID = "";
			
			//如果没有联系人，取主联系人或联系人
			if (strPersonID == "")
			{
				isMainMan = true;
				// Without a given person, this takes the first person whose PersonJoin row for
				// this company and exhibition lists '主联系人' as a whole comma item and whose state
				// is '正常'. If there is none, it takes one whose row lists '联系人'. Because of the
				// comma wrapping, a row typed only '主联系人' does not pass the second test.
				strPersonID = SqlHelper.ExecuteScalar("select top 1 PsnID from Person where PsnID in (select psnid from personjoin where ','+psjtype+',' like '%,主联系人,%' and ComID=" + strComID+" and psjsysstate='正常' and PsjPreExhID="+ExhID+")");
				if (strPersonID =="") strPersonID=SqlHelper.ExecuteScalar("select top 1 PsnID from Person where PsnID in (select psnid from personjoin where ','+psjtype+',' like '%,联系人,%' and ComID=" + strComID+" and psjsysstate='正常' and PsjPreExhID="+ExhID+")");
			}
			// No person at all leaves the three slots null.
			if (strPersonID == "")
			{
				return strInfo;
			}
			else
			{
				StringBuilder sb=new StringBuilder();
				// An existing LinkRecord for this task and person is reused as is; nothing is
				// inserted.
				string strLrdID=SqlHelper.ExecuteScalar("select LrdID from LinkRecord where TskID=" + strTaskID + " and PsnID =" + strPersonID);
				if (strLrdID == "")
				{
					string strPlkID="";
					
					//如果是取的主联系人，则先取或生成公司联系目标
					if(isMainMan)
					{
						// A person picked automatically needs the company-level PersonLink for the
						// task's OjaID, found through the task row.
						strPlkID=SqlHelper.ExecuteScalar("Select PlkID from PersonLink where ComID=" + strComID + " and OjaID=(select OjaID from Task where TskID=" + strTaskID + ")");
					
						//如果公司联系目标也不存在，则自动生成
						if (strPlkID == "")
						{
							// Creates that company link with PsnID 0 when it is missing, owned by
							// UserID and created by UserName.
							sb=new StringBuilder();
							sb.Append(" insert into PersonLink (OjaID,ComID,PsnID,PlkCreateTime,PlkSysState,PlkCreator,PlkOwnerID) ");
							sb.Append(" select " + strOjaID + ",ComID,0,getdate(),'正常','" + SqlSafe(UserName) + "'," + UserID);
							sb.Append(" from Company where ComID=" + strComID);
							// "select @@identity" runs in the same batch as the insert, so
							// ExecuteScalar returns the new PlkID.
							sb.Append(" select @@identity");
							strPlkID=SqlHelper.ExecuteScalar(sb.ToString());
						}
					}
					else//如果是用户填写的联系人，则直接取相应的联系目标
					{
						// For a person the caller supplied, strComID is replaced by that person's
						// own company before the PersonLink lookup. No link is created on this
						// path, so strPlkID can stay "".
						strComID = SqlHelper.ExecuteScalar("Select ComID from Person where PsnID=" + strPersonID);
						strPlkID=SqlHelper.ExecuteScalar("Select PlkID from PersonLink where ComID=" + strComID + " and OjaID=(select OjaID from Task where TskID=" + strTaskID + ")");
					}					
					//生成个人联系记录					
					sb=new StringBuilder();
					// Copies ExhID, TskID, TskType and TskGrade from the Task row. It stamps the
					// plan time with the current time and sets state '正常', source 'person', owner
					// UserID and link state 0. PlkID is written as a quoted value, which may be
					// ''.
					sb.Append(" insert into LinkRecord(ExhID,TskID,ComID,PsnID,TskType,LrdGrade,LrdPlanTime,LrdCreator,LrdSysState,LrdSource,LrdOwnerID,LrdLinkState,PlkID)");
					sb.Append(" select ExhID,TskID," + strComID + "," + strPersonID + ",TskType,TskGrade,getdate(),'" + SqlSafe(UserName) + "'" + ",'正常','person'," + UserID + ",0,'"+strPlkID+"'");
					sb.Append(" from Task where TskID=" + strTaskID);
					sb.Append(" select @@identity");
					strLrdID=SqlHelper.ExecuteScalar(sb.ToString());
				}
				// The slots are filled only when a LinkRecord ID came back, whether found or newly
				// inserted.
				if (strLrdID != "")
				{
					strInfo[0] = strTaskID;
					strInfo[1] = strPersonID;
					strInfo[2] = strLrdID;
				}
				return strInfo ;
			}
		}
		
		/// <summary>
		/// Does the same as the overload above, but picks the fallback person from the Person table
		/// by type and rank, without using PersonJoin or an exhibition.
		/// </summary>
		public static string[] GetComLinkRecordByTask(string strOjaID, string strTaskID, string strComID, string strPersonID,string UserID,string UserName)
		{
			bool isMainMan = false;
			string[] strInfo = new string[3];			
			if (strPersonID == null) strPersonID = "";

			
			//如果没有联系人，取主联系人或专业员工或部门管理											
			if (strPersonID == "")
			{
				isMainMan = true;
				// Fallback order: PsnType containing '主联系人', then PsnUnifyRank '决策者', '部门管理',
				// '专业员工', then '其他' or blank, and finally any person of the company. Each query
				// runs only when all earlier ones returned "".
				strPersonID = SqlHelper.ExecuteScalar("select top 1 PsnID from Person where ComID=" + strComID+" and PsnType like '%主联系人%'");
				if (strPersonID =="") strPersonID=SqlHelper.ExecuteScalar("select top 1 PsnID from Person where ComID=" + strComID+" and PsnUnifyRank='决策者'");
				if (strPersonID == "") strPersonID=SqlHelper.ExecuteScalar("select top 1 PsnID from Person where ComID=" + strComID+" and PsnUnifyRank='部门管理'");
				if (strPersonID == "") strPersonID=SqlHelper.ExecuteScalar("select top 1 PsnID from Person where ComID=" + strComID+" and PsnUnifyRank='专业员工'");
				if (strPersonID == "") strPersonID=SqlHelper.ExecuteScalar("select top 1 PsnID from Person where ComID=" + strComID+" and (PsnUnifyRank='其他' or isnull(PsnUnifyRank,'')='')");
				if (strPersonID == "") strPersonID=SqlHelper.ExecuteScalar("select top 1 PsnID from Person where ComID=" + strComID);
			}
			if (strPersonID == "")
			{
				return strInfo;
			}
			else
			{
				StringBuilder sb=new StringBuilder();
				// The steps from here on match the ExhID overload: reuse a LinkRecord, or find or
				// create the PersonLink and then insert the LinkRecord.
				string strLrdID=SqlHelper.ExecuteScalar("select LrdID from LinkRecord where TskID=" + strTaskID + " and PsnID =" + strPersonID);
				if (strLrdID == "")
				{
					string strPlkID="";
					
					//如果是取的主联系人，则先取或生成公司联系目标
					if(isMainMan)
					{
						strPlkID=SqlHelper.ExecuteScalar("Select PlkID from PersonLink where ComID=" + strComID + " and OjaID=(select OjaID from Task where TskID=" + strTaskID + ")");
					
						//如果公司联系目标也不存在，则自动生成
						if (strPlkID == "")
						{
							sb=new StringBuilder();
							sb.Append(" insert into PersonLink (OjaID,ComID,PsnID,PlkCreateTime,PlkSysState,PlkCreator,PlkOwnerID) ");
							sb.Append(" select " + strOjaID + ",ComID,0,getdate(),'正常','" + SqlSafe(UserName) + "'," + UserID);
							sb.Append(" from Company where ComID=" + strComID);
							sb.Append(" select @@identity");
							strPlkID=SqlHelper.ExecuteScalar(sb.ToString());
						}
					}
					else//如果是用户填写的联系人，则直接取相应的联系目标
					{
						// For a caller-supplied person, the company comes from the person row, not
						// from the strComID argument.
						strComID = SqlHelper.ExecuteScalar("Select ComID from Person where PsnID=" + strPersonID);
						strPlkID=SqlHelper.ExecuteScalar("Select PlkID from PersonLink where ComID=" + strComID + " and OjaID=(select OjaID from Task where TskID=" + strTaskID + ")");
					}					
					//生成个人联系记录					
					sb=new StringBuilder();
					sb.Append(" insert into LinkRecord(ExhID,TskID,ComID,PsnID,TskType,LrdGrade,LrdPlanTime,LrdCreator,LrdSysState,LrdSource,LrdOwnerID,LrdLinkState,PlkID)");
					sb.Append(" select ExhID,TskID," + strComID + "," + strPersonID + ",TskType,TskGrade,getdate(),'" + SqlSafe(UserName) + "'" + ",'正常','person'," + UserID + ",0,'"+strPlkID+"'");
					sb.Append(" from Task where TskID=" + strTaskID);
					sb.Append(" select @@identity");
					// Gets the new LinkRecord ID through @@identity in the same batch as the
					// insert.
					strLrdID=SqlHelper.ExecuteScalar(sb.ToString());
				}
				if (strLrdID != "")
				{
					strInfo[0] = strTaskID;
					strInfo[1] = strPersonID;
					strInfo[2] = strLrdID;
				}
				return strInfo ;
			}
		}
		
		//检查是否是公司任务
		public static bool CheckTaskIsForInivteActor(string strTaskID)
		{		
			// Counts how many rows of this task join to an ObjectActive whose target type is '公司'.
			StringBuilder sb=new StringBuilder();
			sb.Append(" select count(*) ");
			sb.Append(" from task t left join objectactive a on a.ojaid=t.ojaid ");
			sb.Append(" where ojaTargettype='公司' ");
			sb.Append(" and t.TskID=" + strTaskID);
			string tskCount=SqlHelper.ExecuteScalar(sb.ToString());
			// Only the exact text "0" means false; any other result, including a count above 1,
			// means true.
			if (tskCount == "0")
				{
					return false;
				}
			else
			{
				return true;
			}
		}

		//统计问题的任务数
		public static string   GetQuestionTaskCount(string QuestionID)
		{
			// Null or empty input returns "0" without a query. Otherwise QuestionID is spliced in
			// as a bare number.
			if (QuestionID == "" || QuestionID == null)
			{
				return "0";
			}
			else
			{
				return SqlHelper.ExecuteScalar("select count(*) from Task where QtrID = " + QuestionID); 
			}			
		}

        //取得展会的任务数
		public string GetTaskNumByExhiCode(string ExhIDList)
		{
			// Does not use any instance field, even though it is not static.
			string strSQL = "";
			// Null becomes "" and the value is trimmed, so the null test in the next condition can
			// never be true. An empty list returns "0".
			ExhIDList = ExhIDList == null ? "" : ExhIDList.ToString().Trim();
			if (ExhIDList.Length == 0 || ExhIDList == null)
			{
				return "0";
			}
			else
			{
				// The list is spliced into IN unchanged, so it must already be comma-separated
				// numbers such as "12,15".
				strSQL = "SELECT COUNT(*) FROM Task WHERE ExhID IN (" + ExhIDList + ")";
				return SqlHelper.ExecuteScalar(strSQL); 
			}			
		}

		#endregion

		#region 成员方法

        /// <summary>
        /// 删除某个任务里的重复记录
        /// </summary>
        /// <param name="strTaskID">任务ID</param>
        /// <param name="strCon">数据库连接</param>
        public static int DeleteRepeateRecordFromTask(string strTaskID,string strProject,string strType, string strCon)
        {
            // Runs the stored procedure Sp_DelRepateRecord for the task and parses the first cell
            // of its first result row as an int. The enrolment methods subtract this number from
            // their insert counts. Any exception, such as no result row or non-numeric text, is
            // logged and gives 0.
            try
            {
                DataSet dsResult= RenroRen.Business.Common.CommonFunction.GetSqlDataSet("exec Sp_DelRepateRecord "+strTaskID, strCon);
                return int.Parse(dsResult.Tables[0].Rows[0][0].ToString());

            }
            catch(Exception ex)
            {
                FileLog.WriteLog("DeleteRepeateRecordFromTask", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns the matching task IDs joined with commas; for example, rows 4, 9 and 11 give
        /// "4,9,11". Empty arguments add no filter.
        /// </summary>
        public static string GetTaskIDList(string ExhID, string TskType)
        {
            string TaskID = "";
            StringBuilder sbSql=new StringBuilder();
            sbSql.Append("select TskID from Task where 1=1 ");
            if (ExhID != null && ExhID != "")
            {
                sbSql.Append(" and ExhID='"+SqlSafe(ExhID)+"'");
            }
            if (TskType != null && TskType != "")
            {
                sbSql.Append(" and TskType='" + SqlSafe(TskType) + "'");
            }
            DataSet ds = SqlHelper.ExecuteDataset(sbSql.ToString());
            // No rows, or a null DataSet, gives "" instead of a list.
            if (ds == null || ds.Tables[0].Rows.Count < 1)
            {
                return "";
            }
            else
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // Only rows after the first get a comma in front, so the list has no leading
                    // or trailing comma.
                    if (i != 0)
                    {
                        TaskID = TaskID + "," + ds.Tables[0].Rows[i]["TskID"].ToString();
                    }
                    else
                    {
                        TaskID = ds.Tables[0].Rows[i]["TskID"].ToString();
                    }
                }
            }
            return TaskID;
        }

		/// <summary>
		/// Enrols whole companies in a task. It creates a company-level PersonLink (PsnID 0) for
		/// each listed company and adds LinkRecords for every PersonLink of those companies on the
		/// task's OjaID. It then sends through the task's channel and finally moves pending rows to
		/// the task's state. strComIDList is spliced into IN, so it must be numeric text separated
		/// by commas.
		/// </summary>
		public static int AddComPersonToTask( string strTaskID,string strComIDList,string strCon,string strRootFolder,string strLinkServer, string strSenderName,string strSenderID,string strSenderIP)
		{
			string strSql="";
			string strDatabase=RenroRen.Business.Common.CommonFunction.GetDbNameFromConnection(strCon);

			TTask myTask=new TTask();
			myTask.TskID=strTaskID;
			// The task row must be loaded first: its type, template, share flag, grade, OjaID and
			// ExhID drive every step below.
			myTask.GetOne(strCon);
			string strTaskType=myTask.TskType;
			string strTaskStatus=myTask.TskSysState;
			string strIfshare=myTask.TskIfShare;
			string strTemplate=myTask.TskTempPath;
			string strGrade=myTask.TskGrade;
			string strTitle=myTask.TskTitle;
            string strWizard = myTask.TskWizardFile;
			bool isSkip=false;

			//如果是EMAIL任务但无模板文件，则返回0
			if(strTemplate=="" && (strTaskType=="EMAIL" || strTaskType=="传真" || strTaskType=="短信")) return 0;

			string strWhereSql="";
			// These filters name PersonJoin and Company columns (PsjEmail, ComEmail and so on)
			// because they are applied to the recipient query, which joins those tables.
			if (strTaskType=="EMAIL")
			{
				//如果是邮件调查，只发送给有EMAIL的嘉宾
				strWhereSql=" and (isnull(PsjEmail,'')<>'' or isnull(PsjEmail1,'')<>'' or isnull(ComEmail,'')<>'') ";
			}
			else if (strTaskType=="传真")
			{
				//如果是传真任务，只发送给有传真的嘉宾
				strWhereSql=" and (isnull(PsjFax1,'')<>'' or isnull(PsjFax2,'')<>'' or isnull(ComFax,'')<>'') ";
			}
			else if (strTaskType=="邮寄")
			{
				//如果是邮寄任务，只发送给有地址的嘉宾
				strWhereSql=" and (isnull(PsjAddress,'')<>'' or isnull(PsjEAddress,'')<>'' or isnull(ComAddress,'')<>'' or isnull(ComEAddress,'')<>'') ";
			}
			else if (strTaskType=="短信")
			{
				//如果是短信任务，只发送给有短信的嘉宾
				strWhereSql=" and (isnull(PsnMobile,'')<>'' or isnull(PsnMobile1,'')<>'')";
				
				// Only SMS tasks read the skip setting; the value is handed on to SendSMS.
				if(myTask.TskIfAllowSkip=="1" || myTask.TskIfAllowSkip.ToLower()=="true")
				{
					isSkip=true;
				}
			}
			int iAddCount=0;
			//发送EMAIL任务
			string strFolder="";
			if(strTaskType=="EMAIL")
			{
				// E-mail work folder: root\DataFile\DownLoad\Email\<database>\<task ID>. It is
				// passed to SendEmail for each recipient.
				strFolder=strRootFolder + "\\DataFile\\DownLoad\\Email\\" + strDatabase + "\\" + strTaskID;
			}
			try
			{
				//先把人员加入到公司联系目标
				StringBuilder sbSql=new StringBuilder();
				// Adds one link with PsnID 0 per listed company that has no PersonLink yet for
				// this OjaID. The NOT EXISTS check keeps this to at most one new company link per
				// company on each call.
				sbSql.Append("insert into PersonLink(PsnID,ComID,OjaID,PlkCreator,PlkCreateTime)");
				sbSql.Append(" select 0,ComID," + myTask.OjaID + ",'" + SqlSafe(strSenderName) + "',getdate()");
				sbSql.Append(" from Company c where ComID in (" + strComIDList + ")");
				sbSql.Append(" and not exists (select ComID from PersonLink s");
				sbSql.Append(" where OjaID=" + myTask.OjaID + " and  c.ComID=s.ComID)");
				int iCount=RenroRen.Business.Common.CommonFunction.ExecuteSql(sbSql.ToString(),strCon);
				// A result of -1 from ExecuteSql is returned to the caller as is, before any
				// LinkRecord is written.
				if (iCount==-1) return iCount;

				//添加到联系记录
				sbSql=new StringBuilder();
				// Each new LinkRecord starts in '准备发送' with link state '0'. Its plan time is the
				// current time plus a random part of up to 10 seconds.
				strSql=" insert into LinkRecord (PlkID,LrdSysState,LrdCreator,LrdSource,LrdLastLinkStfID,LrdGrade,TskType,TskID,PsnID,LrdLinkState,LrdPlanTime,ComID,LrdTarget)";
				strSql=strSql + " select PlkID,'准备发送','" + SqlSafe(strSenderName) + "','Person'," + strSenderID + ",'" + strGrade + "','" + strTaskType + "',";
				strSql=strSql + strTaskID + ",p.PsnID,'0',dateadd(ss,rand()*10,getdate()),p.ComID,";
				// LrdTarget takes the person column that matches the channel: the mobile for '短信',
				// the first fax for '传真', PsnEmail for EMAIL, and '' for every other type.
				switch(strTaskType)
				{
					case "短信":
						strSql=strSql+"PsnMobile";
						break;
					case "传真":
						strSql=strSql+"PsnFax1";
						break;
					case "EMAIL":
						strSql=strSql+"PsnEmail";
						break;
					default:
						strSql=strSql+"''";
						break;
				}
				// Covers every PersonLink of the listed companies on this OjaID. Company links
				// with PsnID 0 find no person through the left join. This insert does not check
				// for existing LinkRecords; repeats are left to the stored procedure below.
				strSql=strSql+" from PersonLink l left join person p on p.psnid=l.psnid where l.ComID in (" + strComIDList + ") ";
				strSql=strSql+" and OjaID= " + myTask.OjaID;
				 iAddCount=RenroRen.Business.Common.CommonFunction.ExecuteSql(strSql,strCon);
                // The number of deleted repeats is not subtracted here, so the return value stays
                // the raw insert count.
                DeleteRepeateRecordFromTask(strTaskID,strDatabase,strTaskType,strCon);

				sbSql=new StringBuilder();
				// Builds one row per pending LinkRecord of this task, with the labelled columns
				// that the send helpers read. Mobile and Email fall back to the second column when
				// the first is empty; for example, an empty PsnEmail with a filled PsnEmail1 gives
				// the PsnEmail1 value.
				sbSql.Append(" select a.PsnID as ID,PsnName as 姓名,isnull(PsnFirstEName,'')+' '+isnull(PsnLastEName,'') as Name,PsnGender as 称呼,PsnGender as 性别,PsnComName as 公司,PsnComEName as Company,PsnAddress as 地址,PsnEAddress as Address,");
				sbSql.Append(" (case isnull(PsnMobile,'') when '' then isnull(PsnMobile1,'') else PsnMobile end) as 手机,PsnWebUrl as 网址,(case isnull(PsnEmail,'') when '' then isnull(PsnEmail1,'') else PsnEmail end) as Email,isnull(PsnTel1,'')+' '+isnull(PsnTel2,'') as 电话,isnull(PsnFax1,'')+' '+isnull(PsnFax2,'') as 传真,PsnZipCode as 邮编,PsnRank as 职务,PsnERank as Rank,");
				sbSql.Append(" PsnDept as 部门,PsnEDept as Dept,a.PsnRemark as 备注,PsnExtField1 as 标签一,PsnExtField2 as 标签二,(select PtvVisitorCard from PotentialVisitor where PsnID=a.PsnID and ExhID=" + myTask.ExhID + ") as 卡号,PsnLoginName as 用户名,PsnLoginPwd as 用户密码,b.LrdID ");
				sbSql.Append(",PsnCountry as 国家,PsnCity as 城市");
				sbSql.Append(" from Company c left join LinkRecord b on b.ComID=c.ComID ");
				// Attaches only the PersonJoin contact row with the lowest PsjID per company for
				// this exhibition, so each company contributes at most one contact row to the
				// join.
				sbSql.Append(" left join PersonJoin j on j.ComID=c.ComID and j.PsjType like '%联系人%'");
				sbSql.Append(" and j.PsjPreExhID=" + myTask.ExhID);
				sbSql.Append(" and j.PsjID in (select min(psjid) from personjoin where PsjType like '%联系人%' and psjPreExhID=" +myTask.ExhID + " group by comid) ");
				sbSql.Append(" left join Person a on a.PsnID=b.PsnID where b.TskID=" + strTaskID + " and b.LrdSysState='准备发送' ");
				// The channel filter acts on this recipient query, not on the inserts above.
				sbSql.Append(strWhereSql);
				DataSet dsPartner = RenroRen.Business.Common.CommonFunction.GetSqlDataSet(sbSql.ToString(),strCon);

				// For SMS, TskTempPath is either a path to a file or the message text itself.
				if(strTaskType=="短信")
				{
					string strMessage="";

					//借用Message字段，如果是文件形式的文本，则读文件
					if(File.Exists(strTemplate))
					{
						// An existing file is read whole with the gb2312 encoding and then
						// trimmed; in any other case the stored path text is the message.
						StreamReader objFile=new StreamReader(strTemplate,System.Text.Encoding.GetEncoding("gb2312"));
						strMessage=objFile.ReadToEnd().Trim().TrimEnd("rn/".ToCharArray());
						objFile.Close();
					}
					else
					{
						strMessage=strTemplate;
					}

					foreach(DataRow myRow in dsPartner.Tables[0].Rows)
					{
						// Sends one SMS per recipient, using the row's LrdID as the record to
						// update. bool.Parse needs TskIfShare to be "True" or "False".
						RenroRen.Business.Common.CommonFunction.SendSMS(myRow,bool.Parse(strIfshare),strMessage,myRow["LrdID"].ToString(),"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strLinkServer,strCon,myTask.TskBDate,isSkip);
					}
					dsPartner.Dispose();
				}
					//传真任务
				else if(strTaskType=="传真")
				{
					foreach(DataRow myRow in dsPartner.Tables[0].Rows)
					{
						//Connect to DataFile/Fax on LinkServer to get the fax number
						string strRec=System.Configuration.ConfigurationSettings.AppSettings["FaxRoot"].ToString();
						if(strRec==""){return 0;}
						string strShort=strDatabase + "\\" + strTaskID;
						// The fax file path is FaxRoot + database\taskID\ + template file name.
						// For example, FaxRoot "D:\Fax\", database "db1", task 42 and template
						// "x\a.tif" give "D:\Fax\db1\42\a.tif"; no separator is added after
						// FaxRoot.
						string strLong=strRec+strShort+"\\"+Path.GetFileName(strTemplate);

						//Call function to send fax,from server host or getting from config file
						string strLC=ConfigUtil.GetValueFromWebConfig("LocalCode");
						string strTmpFileName=ConfigUtil.GetValueFromWebConfig ("FaxStatus");
						RenroRen.Business.Common.CommonFunction.SendFax (myRow,bool.Parse(strIfshare),strLong,myRow["LrdID"].ToString (),"",strSenderID,strSenderName,strDatabase,strTmpFileName,strLC,strLinkServer,strCon);
					}
					dsPartner.Dispose();
				}
					//EMail任务
				else if(strTaskType=="EMAIL")
				{
					foreach(DataRow myRow in dsPartner.Tables[0].Rows)
					{
						// The two calls differ only in the share flag: false when TskIfShare is
						// "False", true for any other text.
						if(strIfshare=="False")
						{
							RenroRen.Business.Common.CommonFunction.SendEmail(myRow,strTemplate,false,strTitle,myRow["LrdID"].ToString(),"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strFolder,myTask.TskMailSender,myTask.TskRxMail,strLinkServer,strCon,myTask.ExhID,strWizard,"");
						}
						else
						{
							RenroRen.Business.Common.CommonFunction.SendEmail(myRow,strTemplate,true,strTitle,myRow["LrdID"].ToString(),"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strFolder,myTask.TskMailSender,myTask.TskRxMail,strLinkServer,strCon,myTask.ExhID,strWizard,"");
						}
					}
					dsPartner.Dispose();
				}
				sbSql=new StringBuilder();
				// Moves every row of this task that is still '准备发送' to the task's TskSysState.
				// This includes pending rows left by earlier calls, not just this call's rows.
				sbSql.Append("update LinkRecord set LrdSysState='" + strTaskStatus + "' where TskID=" + strTaskID + " and LrdSysState='准备发送'");
				RenroRen.Business.Common.CommonFunction.ExecuteSql(sbSql.ToString(),strCon);	
			}
			catch(Exception err)
			{
				// Any exception is logged and gives 0. Rows already inserted stay in the database.
				FileLog.WriteLog("AddPersonToTask","加入任务出错，错误信息：" +err.Message);
				return 0;
			}	
			return iAddCount;
		}

		/// <summary>
		/// 生成任务联系记录
		/// </summary>
		/// <param name="strTaskID">任务ID</param>
		/// <param name="strCon">数据库连接</param>
		/// <param name="strRootFolder">文件根目录</param>
		/// <param name="strLinkServer">域名</param>
		/// <param name="strSenderName">发送人名称</param>
		/// <param name="strSenderID">发送人ID</param>
		/// <param name="strSenderIP">发送人IP</param>
		/// <returns>成功则返回大于0值,不成功返回0值</returns>
		public static int AddPersonToTask( string strTaskID,string strPersonIDList,string strCon,string strRootFolder,string strLinkServer, string strSenderName,string strSenderID,string WorkManList ,string strSenderIP,bool notSendEmailToUnSubscribe)
		{
			// Enrols a comma-separated list of person IDs in a task. For '电话' tasks, it splits the
			// new people among staff through AddTask. For other types, it creates person-level
			// PersonLinks and LinkRecords, removes repeats, sends, and then moves pending rows to
			// the task state. The result is the number of records added, minus the repeats removed
			// on the non-phone path.
			string strSql="";
			string strDatabase=RenroRen.Business.Common.CommonFunction.GetDbNameFromConnection(strCon);

			TTask myTask=new TTask();
			myTask.TskID=strTaskID;
			myTask.GetOne(strCon);
			string strTaskType=myTask.TskType;
			string strTaskStatus=myTask.TskSysState;
			string strIfshare=myTask.TskIfShare;
			string strTemplate=myTask.TskTempPath;
			string strGrade=myTask.TskGrade;
			string strTitle=myTask.TskTitle;
            string strWizard = myTask.TskWizardFile;
			bool isSkip=false;
			// writeContent writes progress markers and SQL text to the "Task_log" log. A failed
			// log write is swallowed.
			writeContent("1！");
			//如果是EMAIL任务但无模板文件，则返回0
			if(strTemplate=="" && (strTaskType=="EMAIL" || strTaskType=="传真" || strTaskType=="短信"))
			{
				writeContent("没有模板！");
				return 0;
			} 

			string strWhereSql="";
			//电话不管有没有电话都要发
			if(strTaskType=="电话")
			{
				// A phone task adds no contact filter: every selected person is enrolled.
				strWhereSql=" ";
			}
			else if (strTaskType=="EMAIL")
			{
				//如果是邮件调查，只发送给有EMAIL的嘉宾
				strWhereSql=" and isnull(PsnEmail,'')<>''";
				// When asked, this also excludes people whose PsnEmail or PsnEmail1 is listed in
				// EmailUnSubscribe.
				if(notSendEmailToUnSubscribe)
				{
					strWhereSql +=" and PsnEmail not in (select distinct EusEmail from EmailUnSubscribe) and isnull(PsnEmail1,'') not in (select distinct EusEmail from EmailUnSubscribe) ";
				}
			}
			else if (strTaskType=="传真")
			{
				//如果是传真任务，只发送给有传真的嘉宾
				strWhereSql=" and isnull(PsnFax1,'')<>'' ";
			}
			else if (strTaskType=="邮寄")
			{
				//如果是邮寄任务，只发送给有地址的嘉宾
				strWhereSql=" and (isnull(PsnAddress,'')<>'' or isnull(PsnEAddress,'')<>'') ";
			}
			else if (strTaskType=="短信")
			{
				//如果是短信任务，只发送给有短信的嘉宾
				strWhereSql=" and isnull(PsnMobile,'')<>'' ";

				if(myTask.TskIfAllowSkip=="1" || myTask.TskIfAllowSkip.ToLower()=="true")
				{
					isSkip=true;
				}
			}
			writeContent("2");
			int iAddCount=0;
			//post mail
			string strFolder="";
			if(strTaskType=="EMAIL")
			{
				strFolder=strRootFolder + "\\DataFile\\DownLoad\\Email\\"  + strDatabase + "\\" + strTaskID;
			}
			
			try
			{
				DataSet ds=null;
				if(strTaskType=="电话")
				{
					//将客户均匀分配给选中的员工
					if(WorkManList=="")
						WorkManList=myTask.TskStuffs.TrimStart(',').TrimEnd(',');
					string[] strWorkManRow=WorkManList.Split(",".ToCharArray());
					StringBuilder sbSql=new StringBuilder();
					//获得此次要加入的客户ID字符串PsnIDList
					strSql="select PsnID from Person where PsnSysState='正常' and PsnID in (";
					strSql+=strPersonIDList + ") and PsnID not in (select PsnID from LinkRecord where TskID=";
					strSql+=strTaskID + ")"+strWhereSql;
					

					ds = RenroRen.Business.Common.CommonFunction.GetSqlDataSet(strSql,strCon);

					// Integer split with the remainder going to the last staff member. For
					// example, 10 people and 3 staff give 3 each: rows 0-2, 3-5 and 6-9. With more
					// staff than people, everyone but the last gets none.
					int iVisitorCount=ds.Tables[0].Rows.Count/strWorkManRow.Length;
					for(int x=0;x<strWorkManRow.Length;x++)
					{
						int iStart = x * iVisitorCount;
						int iEnd = (x + 1) * iVisitorCount;
						if(x==strWorkManRow.Length-1)
						{
							iEnd=ds.Tables[0].Rows.Count;
						}
						sbSql=new StringBuilder();
						for(int y=iStart;y<iEnd;y++)
						{
							// Every ID gets a leading comma; AddTask strips the first character
							// before using the list.
							sbSql.Append("," + ds.Tables[0].Rows[y]["PsnID"].ToString());
							// Flushes the batch whenever the absolute row index is a non-zero
							// multiple of 1000. The first batch of the first staff member
							// therefore holds rows 0-1000, which is 1001 IDs.
							if(y>0 && y%1000==0)
							{
								//每1000人生成一次插入语句
								iAddCount=iAddCount+AddTask(myTask.OjaID,strTaskID,sbSql.ToString(),strGrade,strTaskType,strWorkManRow[x],strWhereSql,strSenderName,strSenderID,strCon,myTask.ExhID);
								sbSql=new StringBuilder();
							}
						}
						//执行剩余的插入语句
						iAddCount=iAddCount+AddTask(myTask.OjaID,strTaskID,sbSql.ToString(),strGrade,strTaskType,strWorkManRow[x],strWhereSql,strSenderName,strSenderID,strCon,myTask.ExhID);
					}
				}
				else
				{
					writeContent("3");

					//先把人员加入到公司联系目标
					StringBuilder sbSql=new StringBuilder();
					// Creates a person-level link for each listed person in state '正常' who passes
					// the channel filter and has no link yet for this OjaID.
					sbSql.Append("insert into PersonLink(PsnID,ComID,OjaID,PlkCreator,PlkCreateTime)");
					sbSql.Append(" select psnid,ComID," + myTask.OjaID + ",'" + SqlSafe(strSenderName) + "',getdate()");
					sbSql.Append(" from Person p where PsnSysState='正常' and PsnID in (" + strPersonIDList + ")");
					sbSql.Append(strWhereSql);
					sbSql.Append(" and not exists (select PsnID from PersonLink s");
					sbSql.Append(" where OjaID=" + myTask.OjaID + " and  P.PsnID=s.PsnID)");
					int iCount=RenroRen.Business.Common.CommonFunction.ExecuteSql(sbSql.ToString(),strCon);
					
					sbSql=new StringBuilder();
					// Keeps only the lowest PlkID for each person on this OjaID. For example,
					// links 5 and 9 for the same person leave 5. This runs before iCount is
					// checked.
					sbSql.Append(" delete from PersonLink where PlkID in (select PlkID from PersonLink p ");
					sbSql.Append(" where OjaID=" + myTask.OjaID + " and exists (select s.PsnID from PersonLink s ");
					sbSql.Append(" where s.OjaID=p.OjaID and s.PsnID=p.PsnID and s.PlkID<p.PlkID )) ");
					RenroRen.Business.Common.CommonFunction.ExecuteSql(sbSql.ToString(),strCon);
					
					// A negative insert result is returned to the caller before any LinkRecord is
					// added.
					if (iCount<0) 
					{
						writeContent("生成PersonLink出错：" + sbSql.ToString());
						return iCount;
					}
					
					//添加到联系记录
					sbSql=new StringBuilder();
					strSql=" insert into LinkRecord (PlkID,ExhID,LrdSysState,LrdCreator,LrdSource,LrdLastLinkStfID,LrdGrade,TskType,TskID,PsnID,LrdLinkState,LrdPlanTime,ComID,LrdTarget)";
					// The task's ExhID is spliced in unquoted, so it must be numeric text.
					strSql=strSql + " select PlkID,"+myTask.ExhID + ",'准备发送','" + SqlSafe(strSenderName) + "','Person'," + strSenderID + ",'" + strGrade + "','" + strTaskType + "',";
					strSql=strSql + strTaskID + ",l.PsnID,'0',dateadd(ss,rand()*10,getdate()),l.ComID,";
					switch(strTaskType)
					{
						case "短信":
							strSql=strSql+"PsnMobile";
							break;
						case "传真":
							strSql=strSql+"PsnFax1";
							break;
						case "EMAIL":
							strSql=strSql+"PsnEmail";
							break;
						default:
							strSql=strSql+"''";
							break;
					}
					// Inserts from every link on this OjaID whose person is in the list, is in
					// state '正常' and passes the channel filter. There is no check against existing
					// LinkRecords at this point.
					strSql=strSql+" from PersonLink l left join person p on p.psnid=l.psnid where OjaID=" + myTask.OjaID;
					strSql=strSql + " and l.PsnID in (select PsnID from Person where PsnSysState='正常' and PsnID in (" + strPersonIDList +") ";
					strSql+=strWhereSql;
					strSql+=")";
					writeContent(strSql);
					iAddCount=RenroRen.Business.Common.CommonFunction.ExecuteSql(strSql,strCon);
					int deleteCount=DeleteRepeateRecordFromTask(strTaskID,strDatabase,strTaskType,strCon);
					// The repeats removed by the stored procedure are subtracted: for example, 50
					// inserted and 8 removed gives 42.
					iAddCount=iAddCount-deleteCount;
				}
				// Recipient query with the labelled columns. The card number comes from
				// PotentialVisitor for this exhibition through a left join, so people without a
				// card still appear.
				strSql=" select a.PsnID as ID,PsnName as 姓名,isnull(PsnFirstEName,'')+' '+isnull(PsnLastEName,'') as Name,PsnGender as 称呼,PsnGender as 性别,PsnComName as 公司,PsnComEName as Company,PsnAddress as 地址,PsnEAddress as Address,";
				strSql=strSql+ " (case isnull(PsnMobile,'') when '' then isnull(PsnMobile1,'') else PsnMobile end) as 手机,PsnWebUrl as 网址,(case isnull(PsnEmail,'') when '' then isnull(PsnEmail1,'') else PsnEmail end) as Email,isnull(PsnTel1,'')+' '+isnull(PsnTel2,'') as 电话,isnull(PsnFax1,'')+' '+isnull(PsnFax2,'') as 传真,PsnZipCode as 邮编,PsnRank as 职务,PsnERank as Rank,";
				strSql=strSql+ " PsnDept as 部门,PsnEDept as Dept,a.PsnRemark as 备注,PsnExtField1 as 标签一,PsnExtField2 as 标签二, PtvVisitorCard  as 卡号,PsnLoginName as 用户名,PsnLoginPwd as 用户密码,b.LrdID ";
				strSql=strSql + ",PsnCountry as 国家,PsnCity as 城市";
				strSql=strSql + " from Person a left join LinkRecord b on b.PsnID=a.PsnID ";
				strSql=strSql + " left join PotentialVisitor v on v.PsnID=a.PsnID and v.ExhID=" + myTask.ExhID;

				// 同一人有可能在多个公司，造成了一个人在同一个展览会上拥有多个身份证号，该SQL不用挂公司表连接
				strSql=strSql + " where a.PsnSysState='正常' and b.LrdSysState='准备发送' and b.TskID=" + strTaskID;
				writeContent("4");

				if(strTaskType=="短信")
				{
					DataSet dsPartner=RenroRen.Business.Common.CommonFunction.GetSqlDataSet(strSql,strCon);
					string strMessage="";
					//借用Message字段，如果是文件形式的文本，则读文件
					if(File.Exists(strTemplate))
					{
						StreamReader objFile=new StreamReader(strTemplate,System.Text.Encoding.GetEncoding("gb2312"));
						strMessage=objFile.ReadToEnd().Trim().TrimEnd("rn/".ToCharArray());
						objFile.Close();
					}
					else
					{
						strMessage=strTemplate;
					}

					writeContent("5");
					foreach(DataRow myRow in dsPartner.Tables[0].Rows)
					{
						writeContent("6");
						RenroRen.Business.Common.CommonFunction.SendSMS(myRow,bool.Parse(strIfshare),strMessage,myRow["LrdID"].ToString(),"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strLinkServer,strCon,myTask.TskBDate,isSkip);
					}
					dsPartner.Dispose();
				}
					//传真任务
				else if(strTaskType=="传真")
				{
					DataSet dsPartner=RenroRen.Business.Common.CommonFunction.GetSqlDataSet(strSql,strCon);
					foreach(DataRow myRow in dsPartner.Tables[0].Rows)
					{
						string strRec=System.Configuration.ConfigurationSettings.AppSettings["FaxRoot"].ToString();
						if(strRec==""){return 0;}
						string strShort=strDatabase + "\\" + strTaskID;
						string strLong=strRec+strShort+"\\"+Path.GetFileName(strTemplate);

						//Call function to send fax,from server host or getting from config file
						string strLC=ConfigUtil.GetValueFromWebConfig("LocalCode");
						string strTmpFileName=ConfigUtil.GetValueFromWebConfig ("FaxStatus");
						RenroRen.Business.Common.CommonFunction.SendFax (myRow,bool.Parse(strIfshare),strLong,myRow["LrdID"].ToString (),"",strSenderID,strSenderName,strDatabase,strTmpFileName,strLC,strLinkServer,strCon);
					}
					dsPartner.Dispose();
				}
					//EMail任务
				else if (strTaskType == "EMAIL")
				{
					writeContent(strWizard);
					DataSet dsPartner=RenroRen.Business.Common.CommonFunction.GetSqlDataSet(strSql,strCon);
					foreach(DataRow myRow in dsPartner.Tables[0].Rows)
					{
						if(strIfshare=="False")
						{
							// Unlike the other enrolment methods, this one passes the recipient's
							// person ID as the last SendEmail argument.
							RenroRen.Business.Common.CommonFunction.SendEmail(myRow,strTemplate,false,strTitle,myRow["LrdID"].ToString(),"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strFolder,myTask.TskMailSender,myTask.TskRxMail,strLinkServer,strCon,myTask.ExhID,strWizard,myRow["ID"].ToString() );
						}
						else
						{
							RenroRen.Business.Common.CommonFunction.SendEmail(myRow,strTemplate,true,strTitle,myRow["LrdID"].ToString(),"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strFolder,myTask.TskMailSender,myTask.TskRxMail,strLinkServer,strCon,myTask.ExhID,strWizard,myRow["ID"].ToString());
						}
					}
					dsPartner.Dispose();
				}
				// The pending rows of the task move to the task's state only after every send call
				// has returned.
				StringBuilder sbUpdate=new StringBuilder();
				sbUpdate.Append("update LinkRecord set LrdSysState='" + strTaskStatus + "' where TskID=" + strTaskID + " and LrdSysState='准备发送'");
				RenroRen.Business.Common.CommonFunction.ExecuteSql(sbUpdate.ToString(),strCon);	
			}
			catch(Exception err)
			{
				// The error message goes to the Task_log log and the method returns 0.
				writeContent("加入任务出错，错误信息：" +err.Message);
				return 0;
			}	
			return iAddCount;
		}
		
		/// <summary>
		/// 生成任务联系记录(不只包含预登记的人员)
		/// </summary>
		/// <param name="strTaskID">任务ID</param>
		/// <param name="strCon">数据库连接</param>
		/// <param name="strRootFolder">文件根目录</param>
		/// <param name="strLinkServer">域名</param>
		/// <param name="strSenderName">发送人名称</param>
		/// <param name="strSenderID">发送人ID</param>
		/// <param name="strSenderIP">发送人IP</param>
		/// <returns>成功则返回大于0值,不成功返回0值</returns>
		public static int AddPersonToTask2( string strTaskID,string strPersonIDList,double total,int x,
			string strCon,string strRootFolder,string strLinkServer, string strSenderName,string strSenderID,string WorkManList ,string strSenderIP,
			bool notSendEmailToUnSubscribe,int DegreeCount,int iPageSize)
		{
			// Paged form of the list enrolment. x is a 1-based page number and iPageSize the page
			// size, both taken over the list ordered by PsnID; each call handles one page.
			string strSql="";
			string strDatabase=RenroRen.Business.Common.CommonFunction.GetDbNameFromConnection(strCon);

			TTask myTask=new TTask();
			myTask.TskID=strTaskID;
			myTask.GetOne(strCon);
			string strTaskType=myTask.TskType;
			string strTaskStatus=myTask.TskSysState;
			string strIfshare=myTask.TskIfShare;
			string strTemplate=myTask.TskTempPath;
			string strGrade=myTask.TskGrade;
			string strTitle=myTask.TskTitle;
            string strWizard = myTask.TskWizardFile;
			bool isSkip=false;
			//如果是EMAIL任务但无模板文件，则返回0
			if(strTemplate=="" && (strTaskType=="EMAIL" || strTaskType=="传真" || strTaskType=="短信")) return 0;

			string strWhereSql="";
			//电话不需要什么条件
			if(strTaskType=="电话")
			{
				strWhereSql=" ";
			}
			else if (strTaskType=="EMAIL")
			{
				//如果是邮件调查，只发送给有EMAIL的嘉宾
				strWhereSql=" and isnull(PsnEmail,'')<>'' ";
				if(notSendEmailToUnSubscribe)
				{
					strWhereSql +="  and PsnEmail not in (select distinct EusEmail from EmailUnSubscribe) and isnull(PsnEmail1,'') not in (select distinct EusEmail from EmailUnSubscribe) ";
				}
			}
			else if (strTaskType=="传真")
			{
				//如果是传真任务，只发送给有传真的嘉宾
				strWhereSql=" and isnull(PsnFax1,'')<>'' ";
			}
			else if (strTaskType=="邮寄")
			{
				//如果是邮寄任务，只发送给有地址的嘉宾
				strWhereSql=" and (isnull(PsnAddress,'')<>'' or isnull(PsnEAddress,'')<>'') ";
			}
			else if (strTaskType=="短信")
			{
				//如果是短信任务，只发送给有短信的嘉宾
				strWhereSql=" and isnull(PsnMobile,'')<>'' ";

				if(myTask.TskIfAllowSkip=="1" || myTask.TskIfAllowSkip.ToLower()=="true")
				{
					isSkip=true;
				}
			}
			int iAddCount=0;
			//Post Mail
			string strFolder="";
			if(strTaskType=="EMAIL")
			{
				strFolder=strRootFolder + "\\DataFile\\DownLoad\\Email\\" + strDatabase + "\\" + strTaskID;
			}
			
			try
			{
				DataSet ds=null;
				if(strTaskType=="电话")
				{
					//将客户均匀分配给选中的员工
					if(WorkManList=="")
						WorkManList=myTask.TskStuffs.TrimStart(',').TrimEnd(',');
					string[] strWorkManRow=WorkManList.Split(",".ToCharArray());
					StringBuilder sbSql=new StringBuilder();
					//获得此次要加入的客户ID字符串PsnIDList
					strSql="select PsnID from Person where PsnSysState='正常' and PsnID in (select top "+iPageSize+ " PsnID from Person where PsnID in ( ";
					strSql+=strPersonIDList + ") and PsnID not in (select top ("+iPageSize+"*"+(x-1)+") PsnID from Person where PsnID in ( ";
					strSql+=strPersonIDList + ")order by PsnID) order by PsnID)";
					strSql+="and PsnID not in (select PsnID from LinkRecord where TskID=" + strTaskID + ")"+strWhereSql;

					
					ds = RenroRen.Business.Common.CommonFunction.GetSqlDataSet(strSql,strCon);

					// Shares the page's people out with the same integer split as AddPersonToTask,
					// with the remainder going to the last staff member.
					int iVisitorCount=ds.Tables[0].Rows.Count/strWorkManRow.Length;
					for(int i=0;i<strWorkManRow.Length;i++)
					{
						//每人分得iVisitorCount个，余下的归最后一人
						sbSql=new StringBuilder();
						// There is no 1000-row flush here, because a page holds at most iPageSize
						// rows.
						int iEnd=(i==strWorkManRow.Length-1)?ds.Tables[0].Rows.Count:(i+1)*iVisitorCount;
						for(int y=i*iVisitorCount;y<iEnd;y++) sbSql.Append("," + ds.Tables[0].Rows[y]["PsnID"].ToString());
						iAddCount=iAddCount+AddTask(myTask.OjaID,strTaskID,sbSql.ToString(),strGrade,strTaskType,strWorkManRow[i],strWhereSql,strSenderName,strSenderID,strCon,myTask.ExhID);
					}
				}
				else
				{
					//先把人员加入到公司联系目标
					int iStart=0;
					int iEnd=0;
					// The window is RowID > iStart and RowID < iEnd. For example, size 500 and x =
					// 3 give iStart 1000 and iEnd 1501, so rows 1001-1500 are used.
					iStart=iPageSize*(x-1);
					iEnd=(iPageSize*x)+1;
					
					StringBuilder sbSql=new StringBuilder();
					sbSql.Append("insert into PersonLink(PsnID,ComID,OjaID,PlkCreator,PlkCreateTime)");
					sbSql.Append(" select psnid,ComID," + myTask.OjaID + ",'" + SqlSafe(strSenderName) + "',getdate()");
					// In this PersonLink insert the page is cut first and the channel filter
					// applied after. In the LinkRecord insert below, the filter runs before the
					// rows are numbered.
					sbSql.Append(" from Person p where PsnSysState='正常' and PsnID in (select top "+iPageSize+" PsnID from Person where PsnID in ( ");
					sbSql.Append(strPersonIDList + ")  and PsnID not in (select top ("+iPageSize+"*"+(x-1)+") PsnID from Person where PsnID in ( ");
					sbSql.Append(strPersonIDList + ")order by PsnID)order by PsnID)");
					sbSql.Append(strWhereSql);
					sbSql.Append(" and not exists (select PsnID from PersonLink s");
					sbSql.Append(" where OjaID=" + myTask.OjaID + " and  P.PsnID=s.PsnID)");
					// This insert goes through SqlHelper.ExecuteSQL rather than the strCon
					// connection, and -1 stops the method at once.
					int iCount=CommonBasic.Data.SqlHelper.ExecuteSQL(sbSql.ToString(),true);
					if (iCount==-1) return iCount;

					//添加到联系记录
					sbSql=new StringBuilder();
					strSql=" insert into LinkRecord (PlkID,ExhID,LrdSysState,LrdCreator,LrdSource,LrdLastLinkStfID,LrdGrade,TskType,TskID,PsnID,LrdLinkState,LrdPlanTime,ComID,LrdTarget)";
					strSql=strSql + " select PlkID,"+myTask.ExhID+ ",'准备发送','" + SqlSafe(strSenderName) + "','Person'," + strSenderID + ",'" + strGrade + "','" + strTaskType + "',";
					strSql=strSql + strTaskID + ",l.PsnID,'0',dateadd(ss,rand()*10,getdate()),l.ComID,";
					switch(strTaskType)
					{
						case "短信":
							strSql=strSql+"PsnMobile";
							break;
						case "传真":
							strSql=strSql+"PsnFax1";
							break;
						case "EMAIL":
							strSql=strSql+"PsnEmail";
							break;
						default:
							strSql=strSql+"''";
							break;
					}
					strSql=strSql+" from PersonLink l left join person p on p.psnid=l.psnid where OjaID=" + myTask.OjaID;
					strSql=strSql + " and l.PsnID in ( ";
					strSql+=" select PsnID from ( ";
					// Numbers the filtered people by PsnID so the RowID window picks this call's
					// page.
					strSql+=" select ROW_NUMBER () over ( order by psnid) as RowID,PsnID,PsnMobile,PsnMobile1,";
					strSql+=" PsnFax2,PsnFax1,PsnEmail,PsnEmail1,PsnAddress,PsnEAddress ";
					strSql=strSql+ " from person where PsnSysState='正常' and PsnID in ( " + strPersonIDList +")";
					strSql+=strWhereSql;
					strSql+=" )x";
					strSql+=" where RowID>"+iStart +" and RowID<" + iEnd +")";
				
					iAddCount=RenroRen.Business.Common.CommonFunction.ExecuteSql(strSql,strCon);
					int deleteCount=DeleteRepeateRecordFromTask(strTaskID,strDatabase,strTaskType,strCon);
					iAddCount=iAddCount-deleteCount;
				}
				strSql=" select a.PsnID as ID,PsnName as 姓名,isnull(PsnFirstEName,'')+' '+isnull(PsnLastEName,'') as Name,PsnGender as 称呼,PsnGender as 性别,PsnComName as 公司,PsnComEName as Company,PsnAddress as 地址,PsnEAddress as Address,";
				strSql=strSql+ " (case isnull(PsnMobile,'') when '' then isnull(PsnMobile1,'') else PsnMobile end) as 手机,PsnWebUrl as 网址,(case isnull(PsnEmail,'') when '' then isnull(PsnEmail1,'') else PsnEmail end) as Email,isnull(PsnTel1,'')+' '+isnull(PsnTel2,'') as 电话,isnull(PsnFax1,'')+' '+isnull(PsnFax2,'') as 传真,PsnZipCode as 邮编,PsnRank as 职务,PsnERank as Rank,";
				strSql=strSql+ " PsnDept as 部门,PsnEDept as Dept,a.PsnRemark as 备注,PsnExtField1 as 标签一,PsnExtField2 as 标签二,PtvVisitorCard as 卡号,PsnLoginName as 用户名,PsnLoginPwd as 用户密码,b.LrdID ";
				strSql=strSql + ",PsnCountry as 国家,PsnCity as 城市";
				strSql=strSql + " from Person a left join LinkRecord b on b.PsnID=a.PsnID ";
				strSql=strSql + " left join PotentialVisitor v on v.PsnID=a.PsnID and v.ExhID=" + myTask.ExhID;

				//同一人有可能在多个公司，造成了一个人在同一个展览会上拥有多个身份证号，该SQL不用挂公司表连接
				strSql=strSql + " where a.PsnSysState='正常' and b.LrdSysState='准备发送' and b.TskID=" + strTaskID;

				if(strTaskType=="短信")
				{
					DataSet dsPartner=RenroRen.Business.Common.CommonFunction.GetSqlDataSet(strSql,strCon);
					string strMessage="";
					//借用Message字段，如果是文件形式的文本，则读文件
					if(File.Exists(strTemplate))
					{
						StreamReader objFile=new StreamReader(strTemplate,System.Text.Encoding.GetEncoding("gb2312"));
						strMessage=objFile.ReadToEnd().Trim().TrimEnd("rn/".ToCharArray());
						objFile.Close();
					}
					else
					{
						strMessage=strTemplate;
					}

					foreach(DataRow myRow in dsPartner.Tables[0].Rows)
					{
						// The literal false is passed as the skip flag here, so TskIfAllowSkip
						// does not reach SendSMS in this method.
						RenroRen.Business.Common.CommonFunction.SendSMS(myRow,bool.Parse(strIfshare),strMessage,myRow["LrdID"].ToString(),"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strLinkServer,strCon,myTask.TskBDate,false);
					}
					dsPartner.Dispose();
				}
					//传真任务
				else if(strTaskType=="传真")
				{
					DataSet dsPartner=RenroRen.Business.Common.CommonFunction.GetSqlDataSet(strSql,strCon);
					foreach(DataRow myRow in dsPartner.Tables[0].Rows)
					{
						string strRec=System.Configuration.ConfigurationSettings.AppSettings["FaxRoot"].ToString();
						if(strRec==""){return 0;}
						string strShort=strDatabase + "\\" + strTaskID;
						string strLong=strRec+strShort+"\\"+Path.GetFileName(strTemplate);

						//Call function to send fax,from server host or getting from config file
						string strLC=ConfigUtil.GetValueFromWebConfig("LocalCode");
						string strTmpFileName=ConfigUtil.GetValueFromWebConfig ("FaxStatus");
						RenroRen.Business.Common.CommonFunction.SendFax (myRow,bool.Parse(strIfshare),strLong,myRow["LrdID"].ToString (),"",strSenderID,strSenderName,strDatabase,strTmpFileName,strLC,strLinkServer,strCon);
					}
					dsPartner.Dispose();
				}
					//EMail任务
				else if(strTaskType=="EMAIL")
				{
					DataSet dsPartner=RenroRen.Business.Common.CommonFunction.GetSqlDataSet(strSql,strCon);
					foreach(DataRow myRow in dsPartner.Tables[0].Rows)
					{
						if(strIfshare=="False")
						{
							RenroRen.Business.Common.CommonFunction.SendEmail(myRow,strTemplate,false,strTitle,myRow["LrdID"].ToString(),"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strFolder,myTask.TskMailSender,myTask.TskRxMail,strLinkServer,strCon,myTask.ExhID,strWizard,"");
						}
						else
						{
							RenroRen.Business.Common.CommonFunction.SendEmail(myRow,strTemplate,true,strTitle,myRow["LrdID"].ToString(),"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strFolder,myTask.TskMailSender,myTask.TskRxMail,strLinkServer,strCon,myTask.ExhID,strWizard,"");
						}
					}
					dsPartner.Dispose();
				}
				// The same final state move as the other enrolment methods: every pending row of
				// the task is updated.
				StringBuilder sbUpdate=new StringBuilder();
				sbUpdate.Append("update LinkRecord set LrdSysState='" + strTaskStatus + "' where TskID=" + strTaskID + " and LrdSysState='准备发送'");
				RenroRen.Business.Common.CommonFunction.ExecuteSql(sbUpdate.ToString(),strCon);	
			}
			catch(Exception err)
			{
				FileLog.WriteLog("AddPersonToTask","加入任务出错，错误信息：" +err.Message);
				return 0;
			}	
			return iAddCount;
		}

		/// <summary>
		/// 生成任务联系记录
		/// </summary>
		/// <param name="strTaskID">任务ID</param>
		/// <param name="dsSource">人员ID列表</param>
		/// <param name="strCon">数据库连接</param>
		/// <param name="strRootFolder">文件根目录</param>
		/// <param name="strLinkServer">域名</param>
		/// <param name="strSenderName">发送人名称</param>
		/// <param name="strSenderID">发送人ID</param>
		/// <param name="strSenderIP">发送人IP</param>
		/// <returns>成功则返回大于0值,不成功返回0值</returns>
		public static int AddPersonToTask( string strTaskID,DataSet dsSource,string strCon,string strRootFolder,string strLinkServer, string strSenderName,string strSenderID,string WorkManList ,string strSenderIP)
		{
			string strSql="";
			string strDatabase=RenroRen.Business.Common.CommonFunction.GetDbNameFromConnection(strCon);

			TTask myTask=new TTask();
			myTask.TskID=strTaskID;
			myTask.GetOne(strCon);
			string strTaskType=myTask.TskType;
			string strTaskStatus=myTask.TskSysState;
			string strIfshare=myTask.TskIfShare;
			string strTemplate=myTask.TskTempPath;
			string strGrade=myTask.TskGrade;
			string strTitle=myTask.TskTitle;
            string strWizard = myTask.TskWizardFile;
			bool isSkip=false;
			//如果是EMAIL任务但无模板文件，则返回0
			if(strTemplate=="" && (strTaskType=="EMAIL" || strTaskType=="传真" || strTaskType=="短信"))
			{
				writeContent("没有模板内容！");
				return 0;
			} 

			string strWhereSql="";
			//电话不需要什么条件
			string strFaxRoot="";
			string strFaxFolder="";
			string strFaxFile="";
			string strLC="";
			string strTmpFileName="";
			if(strTaskType=="电话")
			{
				strWhereSql=" ";
			}
			else if (strTaskType=="EMAIL")
			{
				//如果是邮件调查，只发送给有EMAIL的嘉宾
				strWhereSql=" and (isnull(PsnEmail,'')<>'' or isnull(PsnEmail1,'')<>'') ";
			}
			else if (strTaskType=="传真")
			{
				//如果是传真任务，只发送给有传真的嘉宾
				strWhereSql=" and (isnull(PsnFax1,'')<>'' or isnull(PsnFax2,'')<>'') ";

				// Unlike the other methods, the fax settings are read once here; an empty FaxRoot
				// returns 0 before anything is written.
				strFaxRoot=System.Configuration.ConfigurationSettings.AppSettings["FaxRoot"].ToString();
				if(strFaxRoot==""){return 0;}
				strFaxFolder=strDatabase + "\\" + strTaskID;
				strFaxFile=strFaxRoot+strFaxFolder+"\\"+Path.GetFileName(strTemplate);

				//Call function to send fax,from server host or getting from config file
				strLC=ConfigUtil.GetValueFromWebConfig("LocalCode");
				strTmpFileName=ConfigUtil.GetValueFromWebConfig ("FaxStatus");
			}
			else if (strTaskType=="邮寄")
			{
				//如果是邮寄任务，只发送给有地址的嘉宾
				strWhereSql=" and (isnull(PsnAddress,'')<>'' or isnull(PsnEAddress,'')<>'') ";
			}
			else if (strTaskType=="短信")
			{
				//如果是短信任务，只发送给有短信的嘉宾
				strWhereSql=" and (isnull(PsnMobile,'')<>'' or isnull(PsnMobile1,'')<>'')";	

				if(myTask.TskIfAllowSkip=="1" || myTask.TskIfAllowSkip.ToLower()=="true")
				{
					isSkip=true;
				}
			}
			int iAddCount=0;
			//发送EMAIL任务
			string strFolder="";
			if(strTaskType=="EMAIL")
			{
				strFolder=strRootFolder + "\\DataFile\\DownLoad\\Email\\" + strDatabase + "\\" + strTaskID;
			}
			try
			{
				if (strTaskType=="电话")
				{
					//将客户均匀分配给选中的员工
					if(WorkManList=="")
						WorkManList=myTask.TskStuffs.TrimStart(',').TrimEnd(',');
					string[] strWorkManRow=WorkManList.Split(",".ToCharArray());

					//分批处理数据
					int iVisitorCount=dsSource.Tables[0].Rows.Count/strWorkManRow.Length;
					StringBuilder sbSql;
					for(int x=0;x<strWorkManRow.Length;x++)
					{
						int iStart = x * iVisitorCount;
						int iEnd = (x + 1) * iVisitorCount;
						if(x==strWorkManRow.Length-1)
						{
							iEnd=dsSource.Tables[0].Rows.Count;
						}
						sbSql=new StringBuilder();
						for(int y=iStart;y<iEnd;y++)
						{
							sbSql.Append("," + dsSource.Tables[0].Rows[y]["PsnID"].ToString());
							if(y>0 && y%1000==0)
							{
								//每1000人生成一次插入语句
								iAddCount=iAddCount+AddTask(myTask.OjaID,strTaskID,sbSql.ToString(),strGrade,strTaskType,strWorkManRow[x],strWhereSql,strSenderName,strSenderID,strCon,myTask.ExhID);
								sbSql=new StringBuilder();
							}
						}
						//执行剩余的插入语句
						iAddCount=iAddCount+AddTask(myTask.OjaID,strTaskID,sbSql.ToString(),strGrade,strTaskType,strWorkManRow[x],strWhereSql,strSenderName,strSenderID,strCon,myTask.ExhID);
					}
				}

					//非电话任务
				else                                            // 为短信、EMail、传真任务
				{
					StringBuilder sbSql;
					string tskData="";
					//先对短信查一下数据
					if(strTaskType=="短信")
					{
						// The SMS text is prepared once, before the loop.
						if(File.Exists(strTemplate))
						{
							StreamReader objFile=new StreamReader(strTemplate,System.Text.Encoding.GetEncoding("gb2312"));
							tskData=objFile.ReadToEnd().Trim().TrimEnd("rn/".ToCharArray());
							objFile.Close();
						}
						else
						{
							tskData=strTemplate;
						}
					}
					foreach(DataRow dr in dsSource.Tables[0].Rows)
					{
						string PsnID=dr["PsnID"].ToString();
						//先把人员加入到公司联系目标
						sbSql=new StringBuilder();
						sbSql.Append("insert into PersonLink(PsnID,ComID,OjaID,PlkCreator,PlkCreateTime)");
						// Creates this person's link for the task's OjaID only when no link exists
						// yet and the person is in state '正常' and passes the channel filter.
						sbSql.Append(" select psnid,ComID," + myTask.OjaID + ",'" + SqlSafe(strSenderName) + "',getdate()");
						sbSql.Append(" from Person where PsnSysState='正常' and PsnID =" + PsnID);
						sbSql.Append(strWhereSql);
						sbSql.Append(" and not exists (select PsnID from PersonLink ");
						sbSql.Append(" where PsnID=" + PsnID + " and OjaID=" + myTask.OjaID + ")");
						int iCount=CommonBasic.Data.SqlHelper.ExecuteSQL(sbSql.ToString(),true);

						//添加到联系记录
						strSql=" insert into LinkRecord (PlkID,LrdSysState,LrdCreator,LrdSource,LrdLastLinkStfID,LrdGrade,TskType,TskID,PsnID,LrdLinkState,LrdPlanTime,ComID)";
						strSql=strSql + " select PlkID,'准备发送','" + SqlSafe(strSenderName) + "','Person'," + strSenderID + ",'" + strGrade + "','" + strTaskType + "',";
						strSql=strSql + strTaskID + ",PsnID,'0',dateadd(ss,rand()*10,getdate()),ComID";
						strSql=strSql+" from PersonLink k where OjaID=" + myTask.OjaID + " and PsnID=" + PsnID;
						strSql=strSql + " and exists (select PsnID from Person p where PsnSysState='正常' and p.PsnID =k.PsnID" ;
						strSql=strSql+strWhereSql+")" ;

						// Skips people who already have a LinkRecord for this task. @@identity in
						// the same batch returns the new LinkRecord ID.
						strSql=strSql+" and not exists (select PsnID from LinkRecord l where TskID=" + strTaskID + " and l.PsnID=k.PsnID)" ;

						strSql=strSql + " select @@identity";
						DataSet dsGeted=RenroRen.Business.Common.CommonFunction.GetSqlDataSet(strSql,strCon);
						string strLrdID=dsGeted.Tables[0].Rows[0][0].ToString();
						// An empty ID skips the person: nothing is counted and nothing is sent.
						if(strLrdID=="") continue;
						iAddCount++;

						if(strTaskType=="短信")
						{
							// The dsSource row is passed straight to the send helpers, so it must
							// carry whatever columns they read.
							RenroRen.Business.Common.CommonFunction.SendSMS(dr,bool.Parse(strIfshare),tskData,strLrdID,"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strLinkServer,strCon,myTask.TskBDate,isSkip);
						}
						else if(strTaskType=="传真")
						{
							RenroRen.Business.Common.CommonFunction.SendFax(dr,bool.Parse(strIfshare),strFaxFile,strLrdID,"",strSenderID,strSenderName,strDatabase,strTmpFileName,strLC,strLinkServer,strCon);
						}
						else if(strTaskType=="EMAIL")
						{
							if(strIfshare=="False")
							{
								RenroRen.Business.Common.CommonFunction.SendEmail(dr,strTemplate,false,strTitle,strLrdID,"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strFolder,myTask.TskMailSender,myTask.TskRxMail,strLinkServer,strCon,myTask.ExhID,strWizard,"");
							}
							else
							{
								RenroRen.Business.Common.CommonFunction.SendEmail(dr,strTemplate,true,strTitle,strLrdID,"",strSenderName,strDatabase,strSenderIP,strGrade,strTaskStatus,strFolder,myTask.TskMailSender,myTask.TskRxMail,strLinkServer,strCon,myTask.ExhID,strWizard,"");
							}
						}
					}
				}

				StringBuilder sbUpdate=new StringBuilder();
				sbUpdate.Append("update LinkRecord set LrdSysState='" + strTaskStatus + "' where TskID=" + strTaskID + " and LrdSysState='准备发送'");
				RenroRen.Business.Common.CommonFunction.ExecuteSql(sbUpdate.ToString(),strCon);	
			}
			catch(Exception err)
			{
				FileLog.WriteLog("生动生成任务",err.Message);
				// Any exception is logged and gives -1. Records and sends already done stay in
				// place.
				return -1;
			}	
			return iAddCount;
		}
		/// <summary>
		/// 向回写文本文件中写入文字内容
		/// </summary>
		/// <param name="sContent">文字内容</param>
		private static void writeContent(string sContent)
		{
			try
			{
				// Any logging exception is swallowed, so a failed log write never stops an
				// enrolment.
				FileLog.WriteLog("Task_log", sContent);
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// 转义SQL字符串中的单引号
		/// </summary>
		/// <param name="strValue">字符串值</param>
		private static string SqlSafe(string strValue)
		{
			// Null is returned as null. Any other value has each single quote doubled, so "it's"
			// becomes "it''s" inside a quoted SQL literal.
			if(strValue==null) return strValue;
			return strValue.Replace("'","''");
		}
		/// <summary>
		/// 对某个人生成一条具体的任务
		/// </summary>
		/// <param name="OjaID">联系目标ID</param>
		/// <param name="TaskID">任务ID</param>
		/// <param name="VisitorIDList">人员ID列表字符串</param>
		/// <param name="strGrade">紧急程度</param>
		/// <param name="strTaskType">任务类型</param>
		/// <param name="WorkManID">工作人员ID</param>
		/// <param name="strWhereSql">查询条件</param>
		/// <param name="UserName">用户名</param>
		/// <param name="UserID">用户ID</param>
		/// <param name="strCon">数据库连接字符串</param>
		/// <param name="ExhID">展会ID</param>
		private static int AddTask(string OjaID,string TaskID,string VisitorIDList,string strGrade, string strTaskType,string WorkManID,string strWhereSql,string UserName,string UserID,string strCon,string ExhID)
		{
			// Adds one staff member's batch of people to a task and returns the LinkRecord insert
			// count; an empty batch returns 0.
			if (VisitorIDList=="") return 0;
			//先把人员加入到公司联系目标
			StringBuilder sbSql=new StringBuilder();
			sbSql.Append("insert into PersonLink(PsnID,ComID,OjaID,PlkCreator,PlkCreateTime)");
			sbSql.Append(" select psnid,ComID," + OjaID + ",'" + SqlSafe(UserName) + "',getdate()");
			// A list with a comma is expected to start with one, as the callers build it;
			// Substring(1) drops it, so ",4,9" becomes "4,9". A single ID without a comma is used
			// as it is.
			if (VisitorIDList.Contains(","))
			{
				sbSql.Append(" from Person where PsnSysState='正常' and PsnID in (" + VisitorIDList.Substring(1) +")");
			}
			else
			{
				sbSql.Append(" from Person where PsnSysState='正常' and PsnID in (" + VisitorIDList+")");
			}
			// Creates links only for people who have no PersonLink at all on this OjaID.
			sbSql.Append(" and PsnID not in (select PsnID from PersonLink ");
			sbSql.Append(" where OjaID=" + OjaID + ")");
			int iCount=CommonBasic.Data.SqlHelper.ExecuteSQL(sbSql.ToString(),true);
			// A failed PersonLink insert (-1) gives 0, and no LinkRecords are added for the batch.
			if(iCount==-1) return 0;

			//添加到联系记录
			sbSql=new StringBuilder();
			sbSql.Append(" insert into LinkRecord (PlkID,LrdSysState,LrdCreator,LrdSource,LrdLastLinkStfID,LrdGrade,TskType,TskID,PsnID,LrdLinkState,LrdPlanTime,LrdOwnerID,ComID,ExhID)");
			sbSql.Append(" select PlkID,'准备发送','" + SqlSafe(UserName) + "','Person'," + UserID + ",'" + strGrade + "','" + strTaskType + "',");
			// The plan time is one day ago plus up to 10 random minutes. WorkManID becomes
			// LrdOwnerID, and ExhID is spliced in unquoted.
			sbSql.Append(TaskID + ",PsnID,'0',dateadd(mi,rand()*10,dateadd(dd,-1,getdate())),'" + WorkManID+"',ComID,"+ExhID);
			if (VisitorIDList.Contains(","))
			{
				sbSql.Append(" from PersonLink where OjaID=" + OjaID);
				sbSql.Append(" and PsnID in (" + VisitorIDList.Substring(1) + ")");
			}
			else
			{
				sbSql.Append(" from PersonLink where OjaID=" + OjaID);
				sbSql.Append(" and PsnID in (" + VisitorIDList + ")");
			}
			
			// Skips people who already have a LinkRecord for this task, so a batch can be repeated
			// without adding records twice.
			sbSql.Append(" and PsnID not in (select PsnID from LinkRecord where TskID =" + TaskID + ")");
			return RenroRen.Business.Common.CommonFunction.ExecuteSql(sbSql.ToString(),strCon);
		}
		/// <summary>
		/// 获取任务ID和任务名
		/// </summary>
		public static DataSet GetListTsk()
		{
			// Returns the ID and name of every task in state '正常', with no ordering.
			string str="select tskid,tskname from task where tsksysstate='正常'";
			DataSet ds =  SqlHelper.ExecuteDataset(str);
            return ds;

		}

        /// <summary>
        /// 电话任务执行结果统计
        /// </summary>
        public static DataSet GetTelResultStat(string strExhID)
        {
            // The exhibition totals are fetched first and spliced into the SQL as numbers, so they
            // must not come back empty.
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(" select count(1) from PersonJoin where PsjPreExhID=" + strExhID);
            sbSql.Append(" and PsjJoinType='现场观众' and PsjSysState='正常'"); 
            string siteVisitor= SqlHelper.ExecuteScalar(sbSql.ToString());

            sbSql = new StringBuilder();
            sbSql.Append(" select count(1) from PersonJoin where PsjPreExhID=" + strExhID);
            sbSql.Append(" and PsjJoinType='预登记' and PsjSysState='正常'"); 
            string preRegist=SqlHelper.ExecuteScalar(sbSql.ToString());

            sbSql = new StringBuilder();
            sbSql.Append("select TskName,TskCount,SceneCount,PreRegistCount,PotentialCount ");
            // A zero total gives '0.00%'. Otherwise the value has two decimals; for example, 30
            // on-site of 200 gives '15.00%'.
            sbSql.Append(",(case " + siteVisitor + " when 0 then '0.00%' else cast(cast(SceneCount*1.0*100/" + siteVisitor + " as decimal(10,2)) as varchar(8)) +'%' end) as ScenePercent ");
            sbSql.Append(",(case " + preRegist + " when 0 then '0.00%' else cast(cast(PreRegistCount*1.0*100/" + preRegist + " as decimal(10,2)) as varchar(8)) +'%' end) as PreRegistPercent ");
            sbSql.Append(" from ( ");
            sbSql.Append(" select TskName,TskCount");
            // Counts this task's LinkRecords whose reason is one of the two listed values.
            sbSql.Append(" ,(select count(1) from LinkRecord where TskID=x.TskID and LrdReason in ('意向一般','意向强烈')) as PotentialCount ");
            sbSql.Append(" ,(select count(1) from PersonJoin where PsjPreExhID=" + strExhID + " and PsjJoinType='现场观众' and PsjSysState='正常' ");
            sbSql.Append(" and PsnID in (select PsnID from LinkRecord where TskID=x.TskID) ) as SceneCount ");
            sbSql.Append(" ,(select count(1) from PersonJoin where PsjPreExhID=" + strExhID + " and PsjJoinType='预登记' and PsjSysState='正常'");
            sbSql.Append(" and PsnID in (select PsnID from LinkRecord where TskID=x.TskID) ) as PreRegistCount ");
            // Because of the left join, a phone task with no LinkRecord still gets a TskCount of
            // 1.
            sbSql.Append(" from (select t.TskID,TskName ,count(*) as TskCount ");
            sbSql.Append(" from task t left join LinkRecord l on l.TskID=t.TskID ");
            sbSql.Append(" where t.tsktype='电话' and t.exhid="+strExhID);
            sbSql.Append(" group by t.TskID,TskName )x)y ");
            return SqlHelper.ExecuteDataset(sbSql.ToString()); 
        }

        /// <summary>
        /// 邮件任务执行结果统计
        /// </summary>
        public static DataSet GetMailResultStat(string strExhID,string strUserID)
        {
            // Works out e-mail task results for one exhibition, limited to tasks the user created
            // or is listed on as staff.
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(" select count(1) from PersonJoin where PsjPreExhID=" + strExhID);
            sbSql.Append(" and PsjJoinType='现场观众' and PsjSysState='正常'"); 
            string siteVisitor= SqlHelper.ExecuteScalar(sbSql.ToString());

            sbSql = new StringBuilder();
            sbSql.Append(" select count(1) from PersonJoin where PsjPreExhID=" + strExhID);
            sbSql.Append(" and PsjJoinType='预登记' and PsjSysState='正常'"); 
            string preRegist=SqlHelper.ExecuteScalar(sbSql.ToString());

            sbSql = new StringBuilder();
            sbSql.Append(" select TskID,TskName,TskCount,SuccessCount,OpenCount,PreRegistCount,SceneCount,UnsubscribeCount ");
            sbSql.Append(" ,(case TskCount when 0 then '0.00%' else cast(cast(SuccessCount*1.0*100/TskCount as decimal(10,2)) as varchar(8)) +'%' end) as SuccessPercent ");
            // The open rate is taken over successful sends, not over all records; zero successes
            // give '0.00%'.
            sbSql.Append(" ,(case SuccessCount when 0 then '0.00%' else cast(cast(OpenCount*1.0*100/SuccessCount as decimal(10,2)) as varchar(8)) +'%' end) as OpenPercent ");
            sbSql.Append(" ,(case TskCount when 0 then '0.00%' else cast(cast(PreRegistCount*1.0*100/TskCount as decimal(10,2)) as varchar(8)) +'%' end) as MailPreRegistPercent ");
            sbSql.Append(" ,(case TskCount when 0 then '0.00%' else cast(cast(SceneCount*1.0*100/TskCount as decimal(10,2)) as varchar(8)) +'%' end) as MailScenePercent ");
            sbSql.Append(" ,(case " + preRegist + " when 0 then '0.00%' else cast(cast(PreRegistCount*1.0*100/" + preRegist + " as decimal(10,2)) as varchar(8)) +'%' end) as PreRegistPercent ");
            sbSql.Append(" ,(case " + siteVisitor + " when 0 then '0.00%' else cast(cast(SceneCount*1.0*100/" + siteVisitor + " as decimal(10,2)) as varchar(8)) +'%' end) as ScenePercent");
            sbSql.Append(" from (select TskID,TskName,TskCount ");
            sbSql.Append(" ,(select Count(LrdID) from LinkRecord s where s.TskID=x.TskID and s.LrdResult in ('待联络','已联络')) as SuccessCount ");
            sbSql.Append(" ,(select count(1) from MonitorRecord where TskID=x.TskID and MrdOperate='o') as OpenCount ");
            sbSql.Append(" ,(select count(1) from Personjoin where Psnid in (select Psnid from LinkRecord where Tskid = x.tskid) and PsjJoinType='预登记' and PsjPreExhID = x.ExhID) as PreRegistCount ");
            sbSql.Append(" ,(select count(1) from PersonJoin where PsjPreExhID=x.ExhID and PsjJoinType='现场观众' and PsjSysState='正常' and PsnID in ( ");
            sbSql.Append(" select PsnID from PersonJoin where PsjID in (select PsjID from MonitorRecord where LrdID in (");
            // Counts on-site visitors whose registration appears in a MonitorRecord of type '预登记'
            // tied to this task's LinkRecords.
            sbSql.Append(" select LrdID from LinkRecord l where l.TskID=x.TskID) and MrdOperate='预登记'))) as SceneCount ");
            sbSql.Append(" ,(select count(1) from EmailUnSubscribe where LrdID in (select LrdID from LinkRecord where tskid=x.TskID)) as UnsubscribeCount");
            sbSql.Append(" from (select t.ExhID,t.TskID,TskName ,count(*) as TskCount ");
            sbSql.Append(" from task t left join LinkRecord l on l.TskID=t.TskID ");
            sbSql.Append(" where t.tsktype='email' and t.exhid="+strExhID);
            // @p0 is bound to strUserID through the object array. The staff test uses the same
            // user as a comma-wrapped literal.
            sbSql.Append(" and (TskCreatorID=@p0 or ','+TskStuffs+',' like '%," + SqlSafe(strUserID) + ",%')");
            sbSql.Append(" group by t.ExhID,t.TskID,TskName )x)y ");
            return DbAutoUtil.ExecuteDataSet(sbSql.ToString(), new object[] { strUserID }, ""); 
        }
        /// <summary>
        /// 短信任务执行结果统计
        /// </summary>
        public static DataSet GetMessageResultStat(string strExhID,string strUserID)
        {
            // Works out SMS task results for one exhibition, limited to tasks the user created or
            // is listed on as staff.
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(" select count(1) from PersonJoin where PsjPreExhID=" + strExhID);
            sbSql.Append(" and PsjJoinType='现场观众' and PsjSysState='正常'"); 
            string siteVisitor= SqlHelper.ExecuteScalar(sbSql.ToString());

            sbSql = new StringBuilder();
            sbSql.Append(" select count(1) from PersonJoin where PsjPreExhID=" + strExhID);
            sbSql.Append(" and PsjJoinType='预登记' and PsjSysState='正常'"); 
            string preRegist=SqlHelper.ExecuteScalar(sbSql.ToString());

            sbSql = new StringBuilder();
            sbSql.Append(" select TskName,TskCount,SuccessCount,FailCount,ReCount,PreRegistCount,PreRegistSceneCount ");
            sbSql.Append(" ,(case TskCount when 0 then '0.00%' else cast(cast(SuccessCount*1.0*100/TskCount as decimal(10,2)) as varchar(8)) +'%' end) as SuccessPercent ");
            sbSql.Append(" ,(case " + preRegist + " when 0 then '0.00%' else cast(cast(PreRegistCount*1.0*100/" + preRegist + " as decimal(10,2)) as varchar(8)) +'%' end) as PreRegistPercent ");
            sbSql.Append(" ,(case " + siteVisitor + " when 0 then '0.00%' else cast(cast(PreRegistSceneCount*1.0*100/" + siteVisitor + " as decimal(10,2)) as varchar(8)) +'%' end) as PreRegistScenePercent ");
            sbSql.Append(" from ( ");
			sbSql.Append(" select TskName,TskCount,ExhID ");
			sbSql.Append(" ,(select count(LrdID) from LinkRecord s where s.TskID=x.TskID and s.LrdResult in ('待联络','已联络')) as SuccessCount ");
			sbSql.Append(" ,(select count(LrdID) from LinkRecord s where s.TskID=x.TskID and s.LrdResult in ('待联络','已联络') and s.LrdReply!='') as ReCount ");
            sbSql.Append(" ,(select count(LrdID) from LinkRecord s where s.TskID=x.TskID and s.LrdResult in ('失败')) as FailCount ");
            // This count does not depend on the task: it counts every SMS-sourced registration
            // without a voucher type for the exhibition, so each SMS task of the same exhibition
            // shows the same value.
            sbSql.Append(" ,(select count(PsnID) from PersonJoin where PsjPreExhID=x.ExhID and PsjJoinType='预登记' and PsjSysState='正常' and PsjSource='短信' and isnull(PsjVoucherType,'')='') as PreRegistCount ");
            sbSql.Append(" ,(select count(PsnID) from PersonJoin where PsjPreExhID=x.ExhID and PsjJoinType='预登记' and PsjSysState='正常' and PsjSource='短信' and isnull(PsjVoucherType,'')='' and PsnID in (select distinct PsnID from PersonJoin where PsjPreExhID=x.ExhID and PsjJoinType='现场观众' and PsjSysState='正常')) as PreRegistSceneCount ");
            sbSql.Append(" from ( ");
            sbSql.Append(" select t.ExhID,t.TskID,TskName ,count(*) as TskCount ");
            sbSql.Append(" from task t left join LinkRecord l on l.TskID=t.TskID ");
            // Here the exhibition ID is quoted with SqlSafe, unlike the bare number used in the
            // outer totals.
            sbSql.Append(" where t.tsktype='短信' and t.exhid='" + SqlSafe(strExhID) + "' ");
            sbSql.Append(" and (TskCreatorID=@p0 or ','+TskStuffs+',' like '%," + SqlSafe(strUserID) + ",%')");
            sbSql.Append(" group by t.ExhID,t.TskID,TskName  ");
            sbSql.Append(" )x ");
            sbSql.Append(" )y ");
            return DbAutoUtil.ExecuteDataSet(sbSql.ToString(), new object[] { strUserID }, ""); 
        }
		#endregion
	}
}
