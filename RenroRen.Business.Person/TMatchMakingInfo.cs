/*
 * Stores and queries bookings in the MatchMakingInfo table, where one person books a meeting with
 * another at an exhibition, with a start time, duration, place, reason, reply and state. The
 * public fields serve both as the record's values and as query filters. GetOne and GetList read
 * them to build their WHERE clauses, and GetOne writes a fetched row back into them. The other
 * instance and static methods ignore the fields and run fixed queries through DbAutoUtil, joining
 * PersonJoin, Actor, Person and Exhibition. Both constructors call InitializeObj so that the
 * Entity base knows the table, the column mapping and the id column before any query runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CommonBasic.Common; 
using CommonBasic.Data;

namespace RenroRen.Business.Person
{
	/// <summary>
	/// 观众预约信息类  
	/// </summary>
	public class TMatchMakingInfo : Entity
	{
		#region 实体字段
				/// <summary>

    	/// 信息ID   
    	/// </summary>  
		public string	MmiID;
				/// <summary>
       	/// 预约人编号   
    	/// </summary>  
		public string	MmiPersonID;
				/// <summary>
       	/// 被预约人编号   
    	/// </summary>  
		public string	MmiInvitePersonID;
				/// <summary>
       	/// 展会编号   
    	/// </summary>  
		public string	ExhID;
				/// <summary>
       	/// 预约开始时间   
    	/// </summary>  
		public string	MmiBTime;
				/// <summary>
       	/// 预约持续时间   
    	/// </summary>  
		public string	MmiDuringMinute;
				/// <summary>
       	/// 被预约人姓名   
    	/// </summary>  
		public string	MmiInvitePerson;
				/// <summary>
       	/// 预约原因   
    	/// </summary>  
		public string	MmiReson;
				/// <summary>
       	/// 预约备注   
    	/// </summary>  
		public string	MmiContect;
				/// <summary>
       	/// 创建时间   
    	/// </summary>  
		public string	MmiCreateTime;
				/// <summary>
       	/// 回复   
    	/// </summary>  
		public string	MmiReply;
				/// <summary>
       	/// 状态   
    	/// </summary>  
		public string	MmiSysState;
				/// <summary>
       	/// 预约地点   
    	/// </summary>  
		public string	MmiInviteArea;
				/// <summary>
       	/// 重预约ID   
    	/// </summary>  
		public string	MmiPreviewID;
		#endregion
		
		#region   构造函数和析购函数
		public TMatchMakingInfo()
		{ 	
			InitializeObj();
		}
		public TMatchMakingInfo(string TableEName)
		{
			InitializeObj();
		}
		#endregion

		/// <summary>
		/// Sets the table name, the field-to-column mapping and the id column that the Entity base
		/// works from; it must run before the object is used.
		/// </summary>
		public void InitializeObj()
		{		
			//指定初始化对象字段与数据库表字段关系
			this.TableName = "MatchMakingInfo";
			// Each entry ends with ';' and holds comma-separated parts: field, table, column,
			// empty slots, a label, the SQL type and a flag group. MmiID is the only entry whose
			// flags add P and S to QLMV, and it is also the IdColumnName below.
			this.DatabaseColVsFieldName=
			"MmiID,MatchMakingInfo,MmiID,,,,信息ID,int,PQLMVS,,;"+
			""+"MmiPersonID,MatchMakingInfo,MmiPersonID,,,,预约人编号,int,QLMV,,;"+
			""+"MmiInvitePersonID,MatchMakingInfo,MmiInvitePersonID,,,,被预约人编号,int,QLMV,,;"+
			""+"ExhID,MatchMakingInfo,ExhID,,,,展会编号,int,QLMV,,;"+
			""+"MmiBTime,MatchMakingInfo,MmiBTime,,,,预约开始时间,datetime,QLMV,,;"+
			""+"MmiDuringMinute,MatchMakingInfo,MmiDuringMinute,,,,预约持续时间,int,QLMV,,;"+
			""+"MmiInvitePerson,MatchMakingInfo,MmiInvitePerson,,,,被预约人姓名,varchar,QLMV,,;"+
			""+"MmiReson,MatchMakingInfo,MmiReson,,,,预约原因,varchar,QLMV,,;"+
			""+"MmiContect,MatchMakingInfo,MmiContect,,,,预约备注,varchar,QLMV,,;"+
			""+"MmiCreateTime,MatchMakingInfo,MmiCreateTime,,,,创建时间,datetime,QLMV,,;"+
			""+"MmiReply,MatchMakingInfo,MmiReply,,,,回复,nvarchar,QLMV,,;"+
			""+"MmiSysState,MatchMakingInfo,MmiSysState,,,,状态,varchar,QLMV,,;"+
			""+"MmiInviteArea,MatchMakingInfo,MmiInviteArea,,,,预约地点,varchar,QLMV,,;"+
			""+"MmiPreviewID,MatchMakingInfo,MmiPreviewID,,,,重预约ID,int,QLMV,,;";
			//初始化索引ID
			this.IdColumnName = "MmiID";
		}
		#region  成员方法
		/// <summary>
		/// Loads a single booking into this object's fields, using MmiID as the only filter.
		/// </summary>
		public void GetOne()
		{
			string strSql;
			strSql =  "";
			strSql =  strSql +  "select  ";
			// SQL Server style 120 turns both datetime columns into 'yyyy-mm-dd hh:mi:ss' text, so
			// the string fields receive text rather than DateTime values.
			strSql =  strSql +  "	MmiID,MmiPersonID,MmiInvitePersonID,ExhID, Convert(Char(20),MmiBTime,120) as MmiBTime,MmiDuringMinute,MmiInvitePerson,MmiReson,MmiContect, Convert(Char(20),MmiCreateTime,120) as MmiCreateTime,MmiReply,MmiSysState,MmiInviteArea,MmiPreviewID";
			strSql =  strSql +  " from MatchMakingInfo";
			strSql = strSql + " where  1=1 ";
			List<object> values = new List<object>();
			
			// When MmiID is null no filter is added, so the first row of the whole table fills the
			// object.
			if(this.MmiID !=null)
			{
				strSql = strSql + "	and MmiID = "+DbAutoUtil.Param(values, MmiID)+"	";
			}

		   	DataSet ds=DbAutoUtil.ExecuteDataSet(strSql, values, "");
			// If there is no match, the method returns and the current field values stay as they
			// were.
			if(ds==null || ds.Tables[0].Rows.Count<1)
				return;
			
			//返回当前编号的记录
			DataRow dr = ds.Tables[0].Rows[0];
						
			//返回记录项(字段)
			this.MmiID=	dr["MmiID"].ToString();		
			this.MmiPersonID=	dr["MmiPersonID"].ToString();		
			this.MmiInvitePersonID=	dr["MmiInvitePersonID"].ToString();		
			this.ExhID=	dr["ExhID"].ToString();		
			this.MmiBTime=	dr["MmiBTime"].ToString();		
			this.MmiDuringMinute=	dr["MmiDuringMinute"].ToString();		
			this.MmiInvitePerson=	dr["MmiInvitePerson"].ToString();		
			this.MmiReson=	dr["MmiReson"].ToString();		
			this.MmiContect=	dr["MmiContect"].ToString();		
			this.MmiCreateTime=	dr["MmiCreateTime"].ToString();		
			this.MmiReply=	dr["MmiReply"].ToString();		
			this.MmiSysState=	dr["MmiSysState"].ToString();		
			this.MmiInviteArea=	dr["MmiInviteArea"].ToString();		
			this.MmiPreviewID=	dr["MmiPreviewID"].ToString();		
			return;
		}
		/// <summary>
		/// Builds a filtered list from whichever fields are non-null. A null field adds no
		/// condition, and each set field adds an AND clause, except for the two person IDs and the
		/// state handled below.
		/// </summary>
		public DataSet GetList()
		{
			string strSql;
			strSql =  "";
			strSql =  strSql +  "select  ";
			strSql =  strSql +  "	MmiID,MmiPersonID,MmiInvitePersonID,ExhID, Convert(Char(20),MmiBTime,120) as MmiBTime,MmiDuringMinute,MmiInvitePerson,MmiReson,MmiContect, Convert(Char(20),MmiCreateTime,120) as MmiCreateTime,MmiReply,MmiSysState,MmiInviteArea,MmiPreviewID";
			strSql =  strSql +  " from MatchMakingInfo";
			strSql = strSql + " where  1=1 ";
			List<object> values = new List<object>();
			
		
			if(this.MmiID !=null)
			{
				strSql = strSql + "	and MmiID = "+DbAutoUtil.Param(values, MmiID)+"	";
			}
			
			
			// When both person IDs are set they are joined with OR, so a row matches if this side
			// either booked or was booked. Each ID is placed inside an IN list, so it may hold
			// several comma-separated IDs, such as the string built by GetComPersonList.
			if(this.MmiPersonID !=null && this.MmiInvitePersonID !=null)
			{
				strSql = strSql + "	and (MmiPersonID in ("+DbAutoUtil.ParamList(values, MmiPersonID)+") or MmiInvitePersonID in ("+DbAutoUtil.ParamList(values, this.MmiInvitePersonID)+"))";
			}
			else if(this.MmiPersonID !=null)
			{
				strSql = strSql + "	and MmiPersonID in ("+DbAutoUtil.ParamList(values, MmiPersonID)+")	";
			}
			else if(this.MmiInvitePersonID !=null)
			{
				strSql = strSql + "	and MmiInvitePersonID in ("+DbAutoUtil.ParamList(values, MmiInvitePersonID)+") ";
			}
			
			
			if(this.ExhID !=null)
			{
				strSql = strSql + "	and ExhID = "+DbAutoUtil.Param(values, ExhID)+"	";
			}
			
			
			if(this.MmiBTime !=null)
			{
				strSql = strSql + "	and MmiBTime = "+DbAutoUtil.Param(values, MmiBTime)+"	";
			}
			
			
			if(this.MmiDuringMinute !=null)
			{
				strSql = strSql + "	and MmiDuringMinute = "+DbAutoUtil.Param(values, MmiDuringMinute)+"	";
			}
			
			
			if(this.MmiInvitePerson !=null)
			{
				strSql = strSql + "	and MmiInvitePerson = "+DbAutoUtil.Param(values, MmiInvitePerson)+"	";
			}
			
			
			if(this.MmiReson !=null)
			{
				strSql = strSql + "	and MmiReson = "+DbAutoUtil.Param(values, MmiReson)+"	";
			}
			
			
			if(this.MmiContect !=null)
			{
				strSql = strSql + "	and MmiContect = "+DbAutoUtil.Param(values, MmiContect)+"	";
			}
			
			
			if(this.MmiCreateTime !=null)
			{
				strSql = strSql + "	and MmiCreateTime = "+DbAutoUtil.Param(values, MmiCreateTime)+"	";
			}
			
			
			if(this.MmiReply !=null)
			{
				strSql = strSql + "	and MmiReply = "+DbAutoUtil.Param(values, MmiReply)+"	";
			}
			
			
			// A null state or '全部' does not select one state; instead it hides every row whose
			// state is '重预定'. Any other value matches that exact state, so '重预定' rows are returned
			// only when that state is asked for.
			if(this.MmiSysState !=null  &&  this.MmiSysState!="全部")
			{
				strSql = strSql + "	and MmiSysState = "+DbAutoUtil.Param(values, MmiSysState)+"	";
			}
			else
			{
				strSql = strSql + "	and MmiSysState <> '重预定' ";
			}
			
			
			if(this.MmiInviteArea !=null)
			{
				strSql = strSql + "	and MmiInviteArea = "+DbAutoUtil.Param(values, MmiInviteArea)+"	";
			}

		   	// The parameter values collected in the list go to DbAutoUtil together with the SQL
		   	// text.
		   	return DbAutoUtil.ExecuteDataSet(strSql, values, ""); 
		}
		/// <summary>
		/// 获取参观者的预约数量，不算已拒绝的预约
		/// </summary>
		/// <returns></returns>
		public string GetPersonBookCount()
		{
			// Counts the bookings at ExhID in which MmiPersonID is the booker or MmiInvitePersonID
			// is the invitee, skipping the slot at MmiBTime and rows in state '拒绝'. For example,
			// with bookings at 10:00, 10:30 and 11:00 (the 11:00 one refused) and MmiBTime 10:00,
			// the count is 1.
			List<object> values = new List<object>();
			// The placeholders are appended in the order person, invitee, exhibition, time, and
			// the values list follows that same order.
			string strSql="select count(1) from MatchMakingInfo where (MmiPersonID="+DbAutoUtil.Param(values, this.MmiPersonID)+
			" or MmiInvitePersonID="+DbAutoUtil.Param(values, this.MmiInvitePersonID)+") and ExhID="+DbAutoUtil.Param(values, this.ExhID)+
			" and MmiBTime<>"+DbAutoUtil.Param(values, this.MmiBTime)+" and MmiSysState<>'拒绝'";
			string Result;
			Result=DbAutoUtil.ExecuteScalar(strSql, values, "");
			return Result;
		}
		/// <summary>
		/// Reads the company name from the Person table, not from PersonJoin.
		/// </summary>
		public string GetPerSonCompanyNameByID(string PersonID)
		{
			string strSql="select PsnComName from Person where PsnID=@p0";
			string Result;
			Result=DbAutoUtil.ExecuteScalar(strSql, new object[] { PersonID }, "");
			return Result;
		}
		/// <summary>
		/// 获取观众预约展商列表
		/// </summary>
		/// <returns>观众预约展商列表</returns>
		public DataSet GetVisBookInfoList(string ExhID)
		{
			// Links the invitee to PersonJoin by PsjID and the booker to Actor by AtrID, and
			// leaves out rows whose reason is 'Busy'. The newest start time comes first.
			string strSql;
            strSql = "SELECT  MatchMakingInfo.MmiID, PersonJoin.psjname,PersonJoin.PsjComName, Actor.AtrName,MatchMakingInfo.MmiBTime,MatchMakingInfo.MmiReply,Actor.AtrCode FROM MatchMakingInfo INNER JOIN PersonJoin ON MatchMakingInfo.MmiInvitePersonID = PersonJoin.PsjID INNER JOIN Actor ON MatchMakingInfo.MmiPersonID = Actor.AtrID where MatchMakingInfo.MmiReson<>'Busy' AND MatchMakingInfo.ExhID=@p0 ORDER BY MatchMakingInfo.MmiBTime DESC";
			return DbAutoUtil.ExecuteDataSet(strSql, new object[] { ExhID }, ""); 
			
		}
        /// <summary>
        /// 获取观众预约展商列表
        /// </summary>
        /// <returns>观众预约展商列表</returns>
        public DataSet GetVisBookInfoListCN(string ExhID)
        {
            // Returns the same rows as GetVisBookInfoList, with Chinese column headings and no
            // AtrCode column. The start time is converted to text and cut to 19 characters.
            string strSql;
            strSql = "SELECT  MatchMakingInfo.MmiID AS 预约ID, PersonJoin.psjname AS 观众姓名,PersonJoin.PsjComName AS 公司名称, Actor.AtrName AS 展商名称,CONVERT(CHAR(19), (MatchMakingInfo.MmiBTime), 25) AS 预约时间,MatchMakingInfo.MmiReply AS 回复信息  FROM MatchMakingInfo INNER JOIN PersonJoin ON MatchMakingInfo.MmiInvitePersonID = PersonJoin.PsjID INNER JOIN Actor ON MatchMakingInfo.MmiPersonID = Actor.AtrID where MatchMakingInfo.MmiReson<>'Busy' AND MatchMakingInfo.ExhID=@p0 ORDER BY MatchMakingInfo.MmiBTime DESC";
            return DbAutoUtil.ExecuteDataSet(strSql, new object[] { ExhID }, "");

        }

        public DataSet GetActorInviteList(string ExhID)
        {
               string strSql = string.Empty;
               strSql = "SELECT MatchMakingInfo.MmiID AS BookID,PersonJoin.PsjName AS PsnName ,MatchMakingInfo.MmiInvitePerson AS InvitePersonName, Actor.AtrSName AS ActorSName,MatchMakingInfo.MmiCreateTime AS CreateTime,MatchMakingInfo.MmiReson AS InviteReson,MatchMakingInfo.MmiReply AS Reply,MatchMakingInfo.MmiSysState AS SysStatus,PersonJoin.PsjComName AS PsnComName FROM Actor INNER JOIN PersonJoin ON Actor.AtrCode = PersonJoin.ActorCode INNER JOIN MatchMakingInfo ON PersonJoin.PsnID = MatchMakingInfo.MmiPersonID " +
                        "WHERE (MatchMakingInfo.MmiReson <> 'Busy') AND (MatchMakingInfo.ExhID = @p0) AND (Actor.ExhID = @p0) ORDER BY MatchMakingInfo.MmiID DESC";
               return DbAutoUtil.ExecuteDataSet(strSql, new object[] { ExhID }, "");

        }

        /// <summary>
        /// The invitee's PersonJoin row must belong to the same exhibition as the booking, and it
        /// must have no ActorCode (null or empty). This keeps the rows whose invitee is not tied to
        /// an Actor.
        /// </summary>
        public DataSet GetPersonInviteList(string ExhID)
        {
            string strSql = string.Empty;
                strSql = "SELECT MatchMakingInfo.MmiID AS BookID,PersonJoin.PsjName AS PsnName,MatchMakingInfo.MmiInvitePerson AS InvitePersonName,MatchMakingInfo.MmiCreateTime AS CreateTime,MatchMakingInfo.MmiReson AS InviteReson,MatchMakingInfo.MmiReply AS Reply,MatchMakingInfo.MmiSysState AS SysStatus,PersonJoin.PsjComName AS PsnComName FROM PersonJoin INNER JOIN   " +
                        "MatchMakingInfo ON PersonJoin.PsnID = MatchMakingInfo.MmiInvitePersonID AND PersonJoin.PsjPreExhID = MatchMakingInfo.ExhID WHERE (MatchMakingInfo.MmiReson <> 'Busy') AND (MatchMakingInfo.ExhID = @p0) " +
                        "AND (PersonJoin.ActorCode is null OR PersonJoin.ActorCode='') ORDER BY MatchMakingInfo.MmiID DESC";

                return DbAutoUtil.ExecuteDataSet(strSql, new object[] { ExhID }, "");
          

        }

		#region 静态函数


		/// <summary>
		/// Maps a person ID to the PersonJoin entry for one exhibition. The next three helpers each
		/// do a single scalar lookup in PersonJoin or Person.
		/// </summary>
		public static string GetVisitorPsjIDByPsnID(string PsnID,string ExhID)
		{
			string strSql;
			strSql="select PsjID from PersonJoin where PsnID=@p0 and PsjPreExhID=@p1";
			string Result;
			Result=DbAutoUtil.ExecuteScalar(strSql, new object[] { PsnID, ExhID }, "");
			return Result;
		}
		public static string GetVisitorPsnIDByPsjID(string PsjID)
		{
			string strSql;
			strSql="select PsnID from PersonJoin where PsjID=@p0";
			string Result;
			Result=DbAutoUtil.ExecuteScalar(strSql, new object[] { PsjID }, "");
			return Result;
		}
		public static string GetVisitorPsjNameByPsjID(string PsjID)
		{
			string strSql;
			strSql="select PsjName from PersonJoin where PsjID=@p0";
			string Result;
			Result=DbAutoUtil.ExecuteScalar(strSql, new object[] { PsjID }, "");
			return Result;
		}
		public static string GetVisitorPsnNameByPsnID(string PsnID)
		{
			string strSql;
			strSql="select PsnName from Person where PsnID=@p0";
			string Result;
			Result=DbAutoUtil.ExecuteScalar(strSql, new object[] { PsnID }, "");
			return Result;
		}
		/// <summary>
		/// 通过观众状态查找预约信息
		/// </summary>
		/// <param name="SysState">预约状态</param>
		/// <param name="PsjID">参观者PsjID</param>
		/// <param name="Type">参观者身份类型</param>
		/// <returns>预约单数量</returns>
		public static string GetInviteCountByState(string SysState,string PsjID,string Type)
		{
			// Counts bookings for PsjID, which goes into an IN list and so may name several IDs.
			// Type '预约' counts the rows where PsjID is the booker, '被预约' counts the rows where
			// PsjID is the invitee, and any other value counts both.
			string strWhere="";
			List<object> values = new List<object>();
			if(Type=="预约")
			{
				strWhere=" and MmiPersonID in ("+DbAutoUtil.ParamList(values, PsjID)+")";
			}
			else if(Type=="被预约")
			{
				strWhere=" and MmiInvitePersonID in ("+DbAutoUtil.ParamList(values, PsjID)+")";
			}
			else
			{
				// ParamList is called twice with the same PsjID, so the values list receives the
				// IDs once for each IN list.
				strWhere=" and (MmiInvitePersonID in ("+DbAutoUtil.ParamList(values, PsjID)+") or MmiPersonID in ("+DbAutoUtil.ParamList(values, PsjID)+"))";
			}
			// An empty SysState adds no state filter, so bookings in every state are counted.
			if(SysState!="")
				strWhere=strWhere+" and MmiSysState="+DbAutoUtil.Param(values, SysState);
			string strSql="select count(1) from MatchMakingInfo where 1=1"+strWhere;
			string Result;
			Result=DbAutoUtil.ExecuteScalar(strSql, values, "");
			return Result;
		}
		/// <summary>
		/// Counts every booking made by PsjID, whatever its state or exhibition, and allows another
		/// only while that count is below Count. For example, 4 existing bookings with Count 5
		/// gives true, and 5 gives false.
		/// </summary>
		public static bool CheckIfCanBook(string PsjID,int Count)
		{
			string strSql=DbAutoUtil.ExecuteScalar("select count(1) from MatchMakingInfo where MmiPersonID=@p0", new object[] { PsjID }, "");
			if(Convert.ToInt32(strSql)<Count)
				return true;
			else
				return false;
		}


		/// <summary>
		/// Returns PsnID followed by the PsnID of each Person whose PersonJoin voucher is PsnID,
		/// joined with commas. For example, "12" with matches 15 and 17 gives "12,15,17". If PsnID
		/// is empty, no leading comma is added before the first match.
		/// </summary>
		public static string GetComPersonList(string PsnID)
		{
			string strSql="select PsnID from Person where PsnID in (select PsnID from PersonJoin where PsjVoucherID="+
			"@p0)";
			DataSet ds=DbAutoUtil.ExecuteDataSet(strSql, new object[] { PsnID }, "");
			string Result=PsnID;
			foreach(DataRow dr in ds.Tables[0].Rows)
			{
				if(Result!="")
					Result=Result+",";
				Result=Result+dr[0].ToString();
			}
			return Result;
		}


		public static string GetComPersonAdmin(string ComID,string Type,string ExhID)
		{
			string strSql="select Top 1 PsnID from Person where 1=1";
			if(Type=="Invite")
			{
				strSql=strSql+" and PsnId in (select psnid from PersonJoin where \r\n                            PsjPreExhID=@p1 and PsjVoucherID=(select top 1 PsnID from Person where ComID="+
			"@p0 order by PsnID) \r\n                            and PsjType='接待人' and PsjJoinType='证件展商')";
			}
			else
				strSql=strSql+" and ComID=@p0 order by PsnID";
			string Result;
			// Both branches pass ComID and ExhID as @p0 and @p1, but only the "Invite" query uses
			// @p1.
			Result=DbAutoUtil.ExecuteScalar(strSql, new object[] { ComID, ExhID }, "");
			return Result;
		}
		/// <summary>
		/// Reads the duration of the booking that starts at CurTime in the given state, with the
		/// person on either side. CurTime is sent as its ToString text.
		/// </summary>
		public static int GetLastingCount(DateTime CurTime,string CurrentPsnID,string InviteState)
		{
			string strSql="select MmiDuringMinute from MatchMakingInfo where (MmiPersonID=@p0 or MmiInvitePersonID="+
				"@p0) and MmiBTime=@p1 and MmiSysState=@p2";
			string Result;
			Result=DbAutoUtil.ExecuteScalar(strSql, new object[] { CurrentPsnID, CurTime.ToString(), InviteState }, "");
			// Integer division gives whole 15-minute units: 45 minutes gives 3, and 50 also gives
			// 3.
			return Convert.ToInt32(Result)/15;
		}
		public static string GetExhiNameByExhID(string ExhID)
		{
			string strSql="select exhName from Exhibition where ExhID=@p0";
			string Result;
			Result=DbAutoUtil.ExecuteScalar(strSql, new object[] { ExhID }, "");
			return Result;		}
		#endregion
		#endregion
	}

	
}
