/*
 * Maps rows of the ObjectActive table onto public string fields and reads and writes them through
 * SQL text built by string concatenation. InitializeObj gives the Entity base the table name, the
 * column map and the ID column. GetOne and GetList read the fields as filters, so callers set
 * fields first and then call them. GetOne writes the first matching row back into those same
 * fields. The static helpers count and look up rows by ID, and GenerateOjbectActiveForActor
 * creates two rows with one phone task each and stores both new IDs on the Exhibition row.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using CommonBasic.Common;
using CommonBasic.Data;

namespace RenroRen.Business.Person
{
		public class TObjectActive : Entity
		{
			/// <summary>
			/// Every column is held as a string, including IDs and dates. The query builders skip a
			/// null field, while GetOne fills fields with ToString, which turns database NULLs into
			/// empty strings.
			/// </summary>
			public string OjaID;
			public string OjaName;
			public string OjaIntent;
			public string OjaLinkType;
			public string OjaMsgTemplate;
			public string OjaEmailTitle;
			public string OjaEmailTemplate;
			public string OjaMailSender;
			public string OjaFaxTemplate;
			public string  QtrID;
			public string OjaRxEmail;
			public string OjaLevel;
			public string OjaCreatorType;
			public string OjaCreatorID;
			public string ExhID;
            public string OjaBDate;
            public string OjaEDate;
			public string OjaCreateTime;
			public string OjaRemark;
			public string OjaTargetType;//联络对象
			public string OjaIfMixCall;//是否允许联络他人的过期任务

			public TObjectActive():base()
			{
				InitializeObj();
			}
			/// <summary>
			/// TableEName is not read, so both constructors end up with the same settings from
			/// InitializeObj.
			/// </summary>
			public TObjectActive(string TableEName)
			{
				InitializeObj();
			}
			/// <summary>
			/// Doubles each single quote so the value can sit inside a quoted SQL literal; for
			/// example, ab'c becomes ab''c. Null is returned as null.
			/// </summary>
			private static string SqlText(string value)
			{
				return value == null ? null : value.Replace("'", "''");
			}
			/// <summary>
			/// Keeps only digits, commas, hyphens and spaces and drops every other character, so
			/// "3, 5x" becomes "3, 5". The result is placed unquoted in an IN list or an equality
			/// test. Null is returned as null.
			/// </summary>
			private static string SqlIdList(string value)
			{
				if (value == null) return null;
				StringBuilder sbIds = new StringBuilder();
				foreach (char c in value)
				{
					if ((c >= '0' && c <= '9') || c == ',' || c == '-' || c == ' ')
						sbIds.Append(c);
				}
				return sbIds.ToString();
			}
			public void InitializeObj()
			{
				TableName="ObjectActive";
				// Entries are separated by semicolons, one per public field. Each entry is a comma
				// list that starts with column, table and field name and later holds a label, an
				// SQL type and a flag string. Only the OjaID entry has flags starting with P,
				// which matches IdColumnName below.
				DatabaseColVsFieldName=@"OjaID,ObjectActive,OjaID,,,,自动编号,int,PSQLMV,,;"+
"OjaName,ObjectActive,OjaName,,,,联络目标名称,nvarchar,QLMV,,;"+
"OjaIntent,ObjectActive,OjaIntent,,,,联络意图,nvarchar,QLMV,,;"+
"OjaLinkType,ObjectActive,OjaLinkType,,,,联络方式,nvarchar,QLMV,,;"+
"OjaTargetType,ObjectActive,OjaTargetType,,,,联络对象,nvarchar,QLMV,,;"+
"OjaMsgTemplate,ObjectActive,OjaMsgTemplate,,,,短信模板,nvarchar,QLMV,,;"+
"OjaEmailTitle,ObjectActive,OjaEmailTitle,,,,Email标题,nvarchar,QLMV,,;"+
"OjaEmailTemplate,ObjectActive,OjaEmailTemplate,,,,Email模板,nvarchar,QLMV,,;"+
"OjaMailSender,ObjectActive,OjaMailSender,,,,邮件发送人,nvarchar,QLMV,,;"+
"OjaFaxTemplate,ObjectActive,OjaFaxTemplate,,,,传真模板,nvarchar,QLMV,,;"+
"QtrID,ObjectActive,QtrID,,,,调查问题ID,int,QLMV,,;"+
"ExhID,ObjectActive,ExhID,,,,展会ID,int,QLMV,,;"+
"OjaIfMixCall,ObjectActive,OjaIfMixCall,,,,是否允许联络他人的过期任务,bit,QLMV,,;"+
"OjaRxEmail,ObjectActive,OjaRxEmail,,,,回复邮箱,varchar,QLMV,,;"+
"OjaLevel,ObjectActive,OjaLevel,,,,紧急程序,nvarchar,QLMV,,;"+
"OjaCreatorType,ObjectActive,OjaCreatorType,,,,创建人类型,nvarchar,QLMV,,;"+

"OjaCreatorID,ObjectActive,OjaCreatorID,,,,创建人ID,int,QLMV,,;"+
"OjaBDate,ObjectActive,OjaBDate,,,,任务起始日期,datetime,QLMV,,;"+
"OjaEDate,ObjectActive,OjaEDate,,,,任务截止日期,datetime,QLMV,,;"+
"OjaCreateTime,ObjectActive,OjaCreateTime,,,,创建时间,datetime,QLMV,,;"+
"OjaRemark,ObjectActive,OjaRemark,,,,OjaRemark,datetime,QLMV,,;";

				IdColumnName="OjaID";
			}
			/// <summary>
			/// Loads the first matching row into this object's fields. When OjaID is null no filter
			/// is added, so the first row of the whole table is loaded.
			/// </summary>
			public void GetOne()
			{
				StringBuilder sbSql=new StringBuilder();
				sbSql.Append("select  ");
				// Style 120 gives yyyy-mm-dd hh:mi:ss and Char(10) keeps the first ten characters,
				// so the three dates come back as yyyy-mm-dd only.
				sbSql.Append("	OjaID,OjaName,ExhID,OjaIfMixCall,OjaTargetType,OjaIntent,Convert(Char(10),OjaEDate,120) as OjaEDate,Convert(Char(10),OjaBDate,120) as OjaBDate,OjaLinkType,OjaMsgTemplate,OjaEmailTitle,OjaEmailTemplate,OjaMailSender,OjaFaxTemplate,QtrID,OjaRxEmail,OjaLevel,OjaCreatorType,OjaCreatorID, Convert(Char(10),OjaCreateTime,120) as OjaCreateTime");
				sbSql.Append(" from ObjectActive");
				sbSql.Append(" where  1=1 ");
				if(OjaID!=null)
				{
					sbSql.Append("	and OjaID = '"+ SqlText(OjaID)+"'	");
				}

				DataSet dsLocal=SqlHelper.ExecuteDataset(sbSql.ToString());
				// When there is no dataset or no row, the method returns without touching any
				// field.
				if(dsLocal==null || dsLocal.Tables[0].Rows.Count<1)return ;
				DataRow dr=dsLocal.Tables[0].Rows[0];
						// OjaRemark is not selected, so it keeps whatever value it had before the
						// call.
						OjaID=dr["OjaID"].ToString();
						OjaName=dr["OjaName"].ToString();
						OjaIntent=dr["OjaIntent"].ToString();
						OjaLinkType=dr["OjaLinkType"].ToString();
						OjaMsgTemplate=dr["OjaMsgTemplate"].ToString();
						OjaEmailTitle=dr["OjaEmailTitle"].ToString();
						OjaEmailTemplate=dr["OjaEmailTemplate"].ToString();
						OjaMailSender=dr["OjaMailSender"].ToString();
						OjaFaxTemplate=dr["OjaFaxTemplate"].ToString();
						QtrID=dr["QtrID"].ToString();
						OjaRxEmail=dr["OjaRxEmail"].ToString();
						OjaLevel=dr["OjaLevel"].ToString();
						OjaCreatorType=dr["OjaCreatorType"].ToString();
						OjaCreatorID=dr["OjaCreatorID"].ToString();
						OjaCreateTime=dr["OjaCreateTime"].ToString();
                        OjaEDate = dr["OjaEDate"].ToString();
                        OjaBDate = dr["OjaBDate"].ToString();
						ExhID=dr["ExhID"].ToString();
					        OjaTargetType=dr["OjaTargetType"].ToString();
                             OjaIfMixCall=dr["OjaIfMixCall"].ToString();


			}
			public DataSet GetNeedTreatList()
			{
				return null;
			}
			/// <summary>
			/// Returns the rows that match every non-null field by equality. OjaBDate, OjaEDate,
			/// OjaIfMixCall and OjaRemark are never used as filters. An empty string still adds a
			/// filter (= ''), so calling this after GetOne, which leaves empty strings for NULL
			/// columns, narrows the result on those columns too.
			/// </summary>
			public DataSet GetList()
			{
				StringBuilder sbSql=new StringBuilder();
				sbSql.Append("select  ");
                sbSql.Append("	OjaID,OjaName,ExhID,OjaIntent,OjaIfMixCall,OjaTargetType, Convert(Char(10),OjaBDate,120) as OjaBDate, Convert(Char(10),OjaEDate,120) as OjaEDate,OjaLinkType,OjaMsgTemplate,OjaEmailTitle,OjaEmailTemplate,OjaMailSender,OjaFaxTemplate,QtrID,OjaRxEmail,OjaLevel,OjaCreatorType,OjaCreatorID, Convert(Char(10),OjaCreateTime,120) as OjaCreateTime");
				sbSql.Append(" from ObjectActive");
				// With 1=1 in place, every optional condition can start with "and", whether or not
				// another condition came before it.
				sbSql.Append(" where  1=1 ");
				if(OjaID!=null)
				{
					sbSql.Append("	and OjaID = '"+ SqlText(OjaID)+"'	");
				}
				if(OjaName!=null)
				{
					sbSql.Append("	and OjaName = '"+ SqlText(OjaName)+"'	");
				}

                if (ExhID != null)
				{
                    // ExhID is the only field matched as a list: "3,5" gives ExhID in (3,5).
                    sbSql.Append(" and ExhID in (" + SqlIdList(ExhID) + ")");
				}
				if(OjaIntent!=null)
				{
					sbSql.Append("	and OjaIntent = '"+ SqlText(OjaIntent)+"'	");
				}
				if(OjaLinkType!=null)
				{
					sbSql.Append("	and OjaLinkType = '"+ SqlText(OjaLinkType)+"'	");
				}
				if(OjaMsgTemplate!=null)
				{
					sbSql.Append("	and OjaMsgTemplate = '"+ SqlText(OjaMsgTemplate)+"'	");
				}
				if(OjaEmailTitle!=null)
				{
					sbSql.Append("	and OjaEmailTitle = '"+ SqlText(OjaEmailTitle)+"'	");
				}
				if(OjaEmailTemplate!=null)
				{
					sbSql.Append("	and OjaEmailTemplate = '"+ SqlText(OjaEmailTemplate)+"'	");
				}
				if(OjaMailSender!=null)
				{
					sbSql.Append("	and OjaMailSender = '"+ SqlText(OjaMailSender)+"'	");
				}
				if(OjaFaxTemplate!=null)
				{
					sbSql.Append("	and OjaFaxTemplate = '"+ SqlText(OjaFaxTemplate)+"'	");
				}
                if (QtrID != null)
				{
					sbSql.Append("	and QtrID = '"+ SqlText(QtrID)+"'	");
				}
				if(OjaRxEmail!=null)
				{
					sbSql.Append("	and OjaRxEmail = '"+ SqlText(OjaRxEmail)+"'	");
				}
				if(OjaLevel!=null)
				{
					sbSql.Append("	and OjaLevel = '"+ SqlText(OjaLevel)+"'	");
				}
				if(OjaCreatorType!=null)
				{
					sbSql.Append("	and OjaCreatorType = '"+ SqlText(OjaCreatorType)+"'	");
				}
				if(OjaCreatorID!=null)
				{
					sbSql.Append("	and OjaCreatorID = '"+ SqlText(OjaCreatorID)+"'	");
				}
				if(OjaCreateTime!=null)
				{
					sbSql.Append("	and OjaCreateTime = '"+ SqlText(OjaCreateTime)+"'	");
				}
				if(OjaTargetType!=null)
				{
					sbSql.Append(" and OjaTargetType='"+SqlText(OjaTargetType)+"'");
				}

				return SqlHelper.ExecuteDataset(sbSql.ToString());
			}

			/// <summary>
			/// Counts the Task rows linked to one OjaID. The ID is filtered by SqlIdList and
			/// inserted unquoted, and the scalar comes back as a string.
			/// </summary>
			public static string GetTaskCount(string strOjaID)
			{
				return SqlHelper.ExecuteScalar("select count(*) from Task where OjaID="+SqlIdList(strOjaID));
			}
			public static DataSet GetProceedObjectActive(string strExhID)
			{
				StringBuilder sbSql=new StringBuilder();
				// Today's date is rendered by ToShortDateString in the current culture and
				// compared against OjaEDate. This keeps rows for the given exhibition that end
				// today or later and whose target type is 人员.
				sbSql.Append(" select OjaID,OjaName from ObjectActive where OjaEDate>='"+System.DateTime.Now.ToShortDateString()+"' and ExhID="+SqlIdList(strExhID)+" and Ojatargettype='人员'");
				return SqlHelper.ExecuteDataset(sbSql.ToString());
			}
			//为每一个展会生成两个ObejctActive的记录,一个是招展联络的,一个是售后服务的
			public static int GenerateOjbectActiveForActor(string ExhID,string UserID,string EndDate,string ExhSName,string Managerid)
			{
				// Creates two ObjectActive rows for ExhID, each followed by a phone task that
				// points at it, then stores both new IDs on the Exhibition row. The method returns
				// 1 whenever it completes.
				TObjectActive tActiveActor=new TObjectActive();
				tActiveActor.ExhID=ExhID;
				tActiveActor.OjaCreatorID=UserID;
				tActiveActor.OjaCreatorType="管理员";
				tActiveActor.OjaBDate=System.DateTime.Now.ToShortDateString();
				tActiveActor.OjaEDate=EndDate;
				tActiveActor.OjaName=ExhSName+"招展";
				tActiveActor.OjaIntent="招展联络";
				tActiveActor.OjaTargetType="公司";
				tActiveActor.OjaLevel="0";
				tActiveActor.OjaIfMixCall="0";
				tActiveActor.OjaLinkType="电话,Email,短信,传真";
				// The value Insert returns is used as this row's ID for the task below and for the
				// Exhibition update, so each task is built only after its row is inserted.
				int ojaIDnew=tActiveActor.Insert();

				#region "添加招展的任务"
				TTask tNewTaskActor=new TTask();
				tNewTaskActor.TskType="电话";
				tNewTaskActor.TskName=ExhSName+"招展"+"电话";
				tNewTaskActor.TskCreatorID=UserID;
				tNewTaskActor.OjaID=ojaIDnew.ToString();
				tNewTaskActor.TskBDate=tActiveActor.OjaBDate;
				tNewTaskActor.ExhID=ExhID;
				tNewTaskActor.TskSource="company";
				tNewTaskActor.TskSysState="正常";
				// Both tasks receive Managerid as TskStuffs and take TskBDate from the matching
				// row's OjaBDate.
				tNewTaskActor.TskStuffs=Managerid;
				tNewTaskActor.Insert();
				#endregion

				// The second row sets the same fields as the first and differs only in OjaName and
				// OjaIntent. Its OjaBDate is read from Now again, and the service task copies that
				// second value.
				tActiveActor=new TObjectActive();
				tActiveActor.ExhID=ExhID;
				tActiveActor.OjaCreatorID=UserID;
				tActiveActor.OjaCreatorType="管理员";
				tActiveActor.OjaBDate=System.DateTime.Now.ToShortDateString();
				tActiveActor.OjaEDate=EndDate;
				tActiveActor.OjaName=ExhSName+"售后服务";
				tActiveActor.OjaIntent="招展售后服务";
				tActiveActor.OjaLevel="0";
				tActiveActor.OjaIfMixCall="0";
				tActiveActor.OjaTargetType="公司";
				tActiveActor.OjaLinkType="电话,Email,短信,传真";
				int ojaIDService=tActiveActor.Insert();

				#region "添加售后服务任务"
				TTask tNewTaskService=new TTask();
				tNewTaskService.TskType="电话";
				tNewTaskService.TskName=ExhSName+"售后服务"+"电话";
				tNewTaskService.TskCreatorID=UserID;
				tNewTaskService.OjaID=ojaIDService.ToString();
				tNewTaskService.ExhID=ExhID;
				tNewTaskService.TskBDate=tActiveActor.OjaBDate;
				tNewTaskService.TskSource="company";
				tNewTaskService.TskSysState="正常";
				tNewTaskService.TskStuffs=Managerid;
				tNewTaskService.Insert();
				#endregion

				// Both new IDs are ints and ExhID passes through SqlIdList, so this statement
				// contains no quoted text.
				SqlHelper.ExecuteSQL(" update Exhibition Set ExhInviteActorOjaID ="+ojaIDnew.ToString()+",ExhServiceOjaID ="+ojaIDService.ToString()+" where ExhID="+SqlIdList(ExhID));
				
               return 1;
			}			
		}
}
