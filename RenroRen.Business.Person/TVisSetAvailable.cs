/*
 * Bulk clean-up of visitor Person records: deriving dialing codes from phone or fax text, marking
 * visitors deleted, and filling location, city-code and zip-code fields from the ZipTel table.
 * Most methods take a SQL fragment that is appended inside a "PsnID in (select PsnID from
 * PersonJoin where PsjSysState<>'删除' ...)" subquery, so the fragment should start with " and".
 * Boolean flags limit the work to people whose target fields are empty. Per-person updates are
 * concatenated and sent through SqlHelper in batches of 50, and the returned int adds up the
 * counts SqlHelper reports.
 */
using System;
using System.Data;
using System.Text;
using CommonBasic.Common;
using CommonBasic.Data;

namespace RenroRen.Business.Person
{
	/// <summary>
	/// 观众信息有效性判断工具类
	/// </summary>
	public class TVisSetAvailable
	{
		
		public TVisSetAvailable()
		{
		}
	
		/// <summary>
		/// Expects a non-empty, trimmed number, because the first character is read; callers check
		/// this before calling. For example, "0755-1234" gives "86", "852-1234" gives "852", and
		/// "12345678" gives "" because its first segment has 5 or more characters.
		/// </summary>
		private static  string  GetCountryCode(string strNo)
		{
			//中国国内
			if(strNo.Substring(0,1)=="0" && strNo.StartsWith("000-")==false) //中国国内
			{
				return "86";
			}
			else
			{
				if(strNo.Split('-')[0].Length<5)
				{
					return strNo.Split('-')[0];
				}
				else
				{
					return "";
				}
				
			}
		}

		/// <summary>
		/// A number starting with "0" (other than "000-") returns its first dash segment as the
		/// area code, so "0755-1234" gives "0755". A number starting with "86-" returns its second
		/// segment, so "86-21-1234" gives "21". Anything else gives "".
		/// </summary>
		private static  string  GetTelCode(string strNo)
		{
			//取区号
			//中国国内
			if(strNo.Substring(0,1)=="0" && strNo.StartsWith("000-")==false) //中国国内
			{
				if(strNo.Split('-')[0].Length<5)
				{
					return strNo.Split('-')[0];
				}
				else
				{
					return "";
				}
				
			}
			else
			{
				if(strNo.StartsWith("86-") && strNo.Split('-').Length>1)
				{
					return strNo.Split('-')[1];
				}
			}
			return "";
		}

		public static int FillVisitorTelCodeFromTelOrFax(string sqlWhere,bool Null)
		{
			int Counts=0;
			// With Null set, only people whose country code and city code are both empty are
			// selected.
			DataSet ds=SqlHelper.ExecuteDataset("select * from Person where PsnID in (select PsnID from PersonJoin where PsjSysState<>'删除' "+
				sqlWhere+")"+(Null?" and isnull(PsnCountryCode,'')='' and isnull(PsnCityCode,'')=''":""));
		
			string strCode="";
			string strTelCode="";
			string strSql="";
			int idx=0;
			if(ds!=null && ds.Tables.Count!=0 && ds.Tables[0].Rows.Count!=0)
			{
				foreach(DataRow dr in ds.Tables[0].Rows)
				{
					strCode="";
					strTelCode="";
					// Only the first non-empty number is used, checked in the order Tel1, Tel2,
					// Fax1, Fax2.
					if(dr["PsnTel1"].ToString().Trim()!="")
					{
						strCode=GetCountryCode(dr["PsnTel1"].ToString().Trim());
						strTelCode=GetTelCode(dr["PsnTel1"].ToString().Trim());
					}
					else if(dr["PsnTel2"].ToString().Trim()!="")
					{
						strCode=GetCountryCode(dr["PsnTel2"].ToString().Trim());
						strTelCode=GetTelCode(dr["PsnTel2"].ToString().Trim());
					}
					else if(dr["PsnFax1"].ToString().Trim()!="")
					{
						strCode=GetCountryCode(dr["PsnFax1"].ToString().Trim());
						strTelCode=GetTelCode(dr["PsnFax1"].ToString().Trim());
					}
					else if(dr["PsnFax2"].ToString().Trim()!="")
					{
						strCode=GetCountryCode(dr["PsnFax2"].ToString().Trim());
						strTelCode=GetTelCode(dr["PsnFax2"].ToString().Trim());
					}
					// A person is updated only when at least one code was found, and only those
					// people count toward the batch.
					if(strCode!="" || strTelCode!="")
					{
						strSql=strSql+" update Person set PsnCountryCode='"+strCode+"',PsnCityCode='"+strTelCode+""+
						"' where PsnID="+dr["PsnID"].ToString();
						idx=idx+1;
					}
					// Fifty statements go out in one call; after sending them, the buffer and the
					// counter are reset.
					if(idx==50)
					{
						Counts=Counts+SqlHelper.ExecuteSQL(strSql);
						idx=0;
						strSql="";
					}
				}
			}

			// Sends the remaining partial batch, which holds fewer than 50 statements.
			if(idx!=0)
			{
				Counts=Counts+SqlHelper.ExecuteSQL(strSql);
			}
			return Counts;
		}

		/// <summary>
		/// Runs in two steps over people who match whereSql. People in state '0' are marked deleted
		/// in one update. Every other person who is not already '删除' or '失效' goes through
		/// ComeBackVisitor and is then marked deleted, one call per person.
		/// </summary>
		public static int DeleteUnAvailableVisitor(string IsDelPerson,string whereSql)
		{
			// This runs before the select below, so the people it marks are already '删除' and are
			// not handled again in the loop.
			int idx=SqlHelper.ExecuteSQL("update Person set PsnSysState='删除',PsnTreatUnit=1,PsnTreatKey=1,PsnTreatRepeat=1,PsnType=replace(PsnType,'主联系人;','') where PsnSysState='0' "+whereSql);
			
			DataSet ds=SqlHelper.ExecuteDataset("select PsnID,PsnID from Person where PsnSysState<>'删除' and PsnSysState<>'失效' "+whereSql);
			// The result adds the rows changed by the bulk update to the number of people handled
			// one by one.
			idx=idx+ds.Tables[0].Rows.Count;
			string sqlstr="";
			// The stored procedure runs before the state change, as the Chinese comment describes,
			// so that bookings pointing at this visitor's company still find their host.
			for(int i=0;i<ds.Tables[0].Rows.Count;i++)
			{
				DataRow dr=ds.Tables[0].Rows[i];
				//删除客户，恢复之前预约的公司，避免预约信息的接待人找不到
				sqlstr=" exec ComeBackVisitor "+dr["PsnID"].ToString()+","+dr["PsnID"].ToString();
				sqlstr=sqlstr+" update Person set PsnSysState='删除',PsnType=replace(PsnType,'主联系人;','') where PsnID="+dr["PsnID"].ToString();
				SqlHelper.ExecuteSQL(sqlstr);
			}
			ds.Dispose();
			return idx;
		}
		
		/// <summary>
		/// Fills location fields in two passes: foreign country codes are resolved by one joined
		/// update, then domestic-looking records are resolved to a city one by one.
		/// </summary>
		public static int FillVisitorCityFromTelCode(string whereSql,bool NullCity)
		{
			StringBuilder sqlstr = new StringBuilder();
			// PsnCountryCode is matched to ZptCityCode in ZipTel rows marked '国外'. With NullCity
			// set, only people without a PsnCountry are changed.
			sqlstr.Append(" update Person set PsnContinent=b.ZptProvince,PsnCountry=b.ZptCity,PsnArea='国外',PsnProvince='',PsnCity='' from Person a,ZipTel b ");
			sqlstr.Append(" where a.PsnCountryCode=b.ZptCityCode and b.ZptArea='国外' ");
			sqlstr.Append(" and PsnID in ( select PsnID from PersonJoin where PsjSysState<>'删除' ");
			sqlstr.Append(whereSql);
			sqlstr.Append(" )");
			if(NullCity)
			{
				sqlstr.Append(" and isnull(a.PsnCountry,'')=''");
			}
			
			int idx=SqlHelper.ExecuteSQL(sqlstr.ToString());
			
			StringBuilder sqlstr2 = new StringBuilder();
			sqlstr2.Append("select * from Person");
			sqlstr2.Append(" where PsnID in ( select PsnID from PersonJoin where PsjSysState<>'删除' ");
			sqlstr2.Append(whereSql);
			sqlstr2.Append(" )");
			// A PsnCityCode starting with '0' is selected the same way an empty one is;
			// charindex(...)=1 means the code begins with '0'.
			sqlstr2.Append(" and (PsnCountryCode='886' or PsnCountryCode='86' or PsnCountryCode='853' or PsnCountryCode='852' or charindex('0',PsnCityCode)=1 or isnull(PsnCityCode,'')='')");
			if(NullCity)
			{
				sqlstr2.Append(" and isnull(PsnCity,'')=''");
			}
			DataSet ds=SqlHelper.ExecuteDataset(sqlstr2.ToString());

			TVisDeal visg3=new TVisDeal();
			string Tel1="";
			string Fax1="";
			string sqlstr1="";
			int k=0;


			if(ds!=null && ds.Tables.Count!=0 && ds.Tables[0].Rows.Count!=0)
			{
				string City;
				foreach(DataRow dr in ds.Tables[0].Rows)
				{
					// Tel2 is used when Tel1 is empty, and Fax2 when Fax1 is empty, before both go
					// to GetCity.
					Tel1=dr["PsnTel1"].ToString().Trim();
					if(Tel1=="")
					{
						Tel1=dr["PsnTel2"].ToString().Trim();
					}
					Fax1=dr["PsnFax1"].ToString().Trim();
					if(Fax1=="")
					{
						Fax1=dr["PsnFax2"].ToString().Trim();
					}
					City="";
					if(NullCity)
					{
						if(dr["PsnCity"].ToString().Trim()=="")
							City=visg3.GetCity(dr["PsnComName"].ToString().Trim(),dr["PsnAddress"].ToString().Trim(),
								Tel1,Fax1,dr["PsnZipCode"].ToString().Trim());
						else
							City=dr["PsnCity"].ToString().Trim();
					}
					else
						City=visg3.GetCity(dr["PsnComName"].ToString().Trim(),dr["PsnAddress"].ToString().Trim(),
							Tel1,Fax1,dr["PsnZipCode"].ToString().Trim());
					// An empty City means nothing was resolved, and no update is queued for that
					// person. Province and area come from the ZipTel row whose city equals City
					// and that is not '国外'.
					if(City!="")
					{
						sqlstr1=sqlstr1+" update Person set PsnContinent='亚洲',PsnCountry='中国',PsnCity='"+
							City+"',PsnArea=b.ZptArea,PsnProvince=b.ZptProvince from Person a,ZipTel b ";
						sqlstr1=sqlstr1+" where b.ZptCity='"+City+"' and b.ZptArea<>'国外' and a.PsnID="+dr["PsnID"].ToString();
						k=k+1;
						if(k==50)
						{
							idx=idx+SqlHelper.ExecuteSQL(sqlstr1);
							k=0;
							sqlstr1="";
						}
					}
				}
			}
			// Flushes the last partial batch, which is added to the count from the first pass.
			if(k!=0)
			{
				idx=idx+SqlHelper.ExecuteSQL(sqlstr1);
			}
			visg3.Clear();
			visg3=null;
			ds.Dispose();
			return idx;
		}
		
		/// <summary>
		/// Type is compared in upper case, so "telcode" and "TelCode" both choose the city-code
		/// fill; "ZIPCODE" fills zip codes. Either way the value is copied from the ZipTel row
		/// whose city matches PsnCity and that is not '国外', and Null limits it to empty targets.
		/// </summary>
		public static int GetNullInfoVisitorList(string sqlWhere,string Type,bool Null)
		{
			StringBuilder sqlstr = new StringBuilder();
			if(Type.ToUpper()=="TELCODE")
			{
				sqlstr.Append(" update Person Set PsnCityCode=b.ZptCityCode From Person a,ZipTel b Where a.PsnCity=b.ZptCity and b.ZptArea<>'国外'");
				if(Null)
				{
					sqlstr.Append(" and isnull(a.PsnCityCode,'')='' ");
				}
			}
			if(Type.ToUpper()=="ZIPCODE")
			{
				sqlstr.Append(" update Person Set PsnZipCode=b.ZptZipCode From Person a,ZipTel b Where a.PsnCity=b.ZptCity and b.ZptZipCode<>'' and b.ZptArea<>'国外'");
				if(Null)
				{
					sqlstr.Append(" and isnull(a.PsnZipCode,'')='' ");
				}
			}
			// The PersonJoin restriction and sqlWhere are appended after whichever update was
			// built.
			sqlstr.Append(" and PsnID in (select PsnID from PersonJoin where PsjSysState<>'删除' ");
			sqlstr.Append(sqlWhere);
			sqlstr.Append(")");

			return SqlHelper.ExecuteSQL(sqlstr.ToString());
		}
		
		
		/// <summary>
		/// This overload does no database work and returns 0.
		/// </summary>
		public static int DeleteUnAvailableVisitor(string whereSql)
		{
			return 0;
		}
		public static void SetNewVisitorAddress(string sqlWhere)
		{
		}
		
	}
}
