/*
 * Builds and runs SQL against the Person table, normalises a person's name, region and address
 * fields, and asks a stored procedure for company keys. GetList turns every non-null property into
 * an equality or LIKE filter, while GetVisitorListFromVisitorIDs and GetPersonBySort build queries
 * from their arguments. UnifyVisName, CreatArea and CreatMailAddress rewrite fields in place using
 * lookup data held by a TVisDeal instance. CreatMailAddress reads PsnProvince and PsnCity, which
 * CreatArea fills in, so CreatArea should run first. GetPersonBySort refills the caller's
 * SearchTable rows before it reads them back.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.Common;
using CommonBasic.Common;
using RenroRen.Business.Common;
namespace RenroRen.Business.Person
{
	/// <summary>
	/// TPerson
	/// </summary>
	public partial class TPerson: Entity
	{
		/// <summary>
		/// 转义SQL字符串中的单引号
		/// </summary>
		private static string SafeSql(string value)
		{
			// Doubles every single quote so the value can sit between '...' in built SQL, so
			// O'Neil becomes O''Neil; null is returned as null.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Selects the fixed column list and ANDs one condition for each property that is not null,
		/// so a fresh object with all properties null returns every row.
		/// </summary>
		public DataSet GetList()
		{
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select  ");
			// CONVERT style 120 cut to char(10) keeps only the yyyy-mm-dd date part of
			// PsnCreateTime in the result.
			strSql.Append("	PsnID,PsnName,PsnMsn,PsnSurName,PsnModifyTime,PsnLastName,PsnFirstEName,PsnLastEName,PsnIsAutoFax,PsnGender,PsnComName,PsnComEName,PsnTrade,PsnLevel,PsnType,PsnCountryCode,PsnCityCode,PsnContinent,PsnCountry,PsnArea,PsnProvince,PsnCity,PsnDistrict,PsnWebUrl,PsnEmail,PsnEmail1,PsnAddress,PsnEAddress,PsnMobile,PsnMobile1,PsnTel,PsnTel1,PsnTel2,PsnQQ,PsnFax,PsnFax1,PsnFax2,PsnOtherLinkInfo,PsnZipCode,PsnRank,PsnERank,PsnDept,PsnEDept,PsnUnifyRank,PsnUnifyDept,PsnIDCard,PsnRemark,PsnExtField1,PsnExtField2,CreatorID,ModifierID,DeleterID,PsnQuality,PsnExhIDs,PsnVisibility,PsnComTradeKey1,PsnComTradeKey2,PsnComNameKey,PsnComCityKey,PsnComModelKey,PsnSysState, Convert(Char(10),PsnCreateTime,120) as PsnCreateTime,PsnIfTreatKey,PsnIfTreatCom,PsnIfTelChk,PsnIfFaxChk,PsnIfMailChk,PsnIfMobChk,PsnIfAddChk,PsnVoucherID,ComID,PsnLoginName,PsnLoginPwd,PsnIfNameCheck,PsnIfComCheck,PsnEAddress2,PsnEAddress3,PsnEAddress4,PsnCredits");
			strSql.Append(" from Person");
			// The constant 1=1 lets every following condition start with "and", whether or not an
			// earlier one was added.
			strSql.Append(" where  1=1 ");

			// Only null skips a filter; an empty string still adds "= ''" and so matches only rows
			// whose column is empty.
			if (PsnID!=null)
			{
				strSql.Append("	and PsnID = '"+SafeSql(PsnID)+"'	");
			}
			if (PsnName!=null)
			{
				strSql.Append("	and PsnName = '"+SafeSql(PsnName)+"'	");
			}
			if (PsnFirstEName!=null)
			{
				strSql.Append("	and PsnFirstEName = '"+SafeSql(PsnFirstEName)+"'	");
			}
			if (PsnLastEName!=null)
			{
				strSql.Append("	and PsnLastEName = '"+SafeSql(PsnLastEName)+"'	");
			}
			if (PsnGender!=null)
			{
				strSql.Append("	and PsnGender = '"+SafeSql(PsnGender)+"'	");
			}
			if (PsnComName!=null)
			{
				strSql.Append("	and PsnComName = '"+SafeSql(PsnComName)+"'	");
			}
			if (PsnComEName!=null)
			{
				strSql.Append("	and PsnComEName = '"+SafeSql(PsnComEName)+"'	");
			}
			if (PsnTrade!=null)
			{
				strSql.Append("	and PsnTrade = '"+SafeSql(PsnTrade)+"'	");
			}
			if (PsnLevel!=null)
			{
				strSql.Append("	and PsnLevel = '"+SafeSql(PsnLevel)+"'	");
			}
			if (PsnType!=null)
			{
				strSql.Append("	and PsnType = '"+SafeSql(PsnType)+"'	");
			}
			if (PsnCountryCode!=null)
			{
				strSql.Append("	and PsnCountryCode = '"+SafeSql(PsnCountryCode)+"'	");
			}
			if (PsnCityCode!=null)
			{
				strSql.Append("	and PsnCityCode = '"+SafeSql(PsnCityCode)+"'	");
			}
			if (PsnContinent!=null)
			{
				strSql.Append("	and PsnContinent = '"+SafeSql(PsnContinent)+"'	");
			}
			if (PsnCountry!=null)
			{
				strSql.Append("	and PsnCountry = '"+SafeSql(PsnCountry)+"'	");
			}
			if (PsnArea!=null)
			{
				strSql.Append("	and PsnArea = '"+SafeSql(PsnArea)+"'	");
			}
			if (PsnProvince!=null)
			{
				strSql.Append("	and PsnProvince = '"+SafeSql(PsnProvince)+"'	");
			}
			if (PsnCity!=null)
			{
				strSql.Append("	and PsnCity = '"+SafeSql(PsnCity)+"'	");
			}
			if (PsnDistrict!=null)
			{
				strSql.Append("	and PsnDistrict = '"+SafeSql(PsnDistrict)+"'	");
			}
			if (PsnWebUrl!=null)
			{
				strSql.Append("	and PsnWebUrl = '"+SafeSql(PsnWebUrl)+"'	");
			}
			if (PsnEmail!=null)
			{
				strSql.Append("	and PsnEmail = '"+SafeSql(PsnEmail)+"'	");
			}
			if (PsnEmail1!=null)
			{
				strSql.Append("	and PsnEmail1 = '"+SafeSql(PsnEmail1)+"'	");
			}
			if (PsnAddress!=null)
			{
				strSql.Append("	and PsnAddress = '"+SafeSql(PsnAddress)+"'	");
			}
			if (PsnEAddress!=null)
			{
				strSql.Append("	and PsnEAddress = '"+SafeSql(PsnEAddress)+"'	");
			}
			if (PsnMobile!=null)
			{
				strSql.Append("	and PsnMobile = '"+SafeSql(PsnMobile)+"'	");
			}
			if (PsnMobile1!=null)
			{
				strSql.Append("	and PsnMobile1 = '"+SafeSql(PsnMobile1)+"'	");
			}
			if (PsnTel!=null)
			{
				strSql.Append("	and PsnTel = '"+SafeSql(PsnTel)+"'	");
			}
			if (PsnTel1!=null)
			{
				strSql.Append("	and PsnTel1 = '"+SafeSql(PsnTel1)+"'	");
			}
			if (PsnTel2!=null)
			{
				strSql.Append("	and PsnTel2 = '"+SafeSql(PsnTel2)+"'	");
			}
			if (PsnQQ!=null)
			{
				// QQ and MSN are substring matches, so 123 matches a stored 91234; every other
				// property here is an exact match.
				strSql.Append("	and PsnQQ like '%"+SafeSql(PsnQQ)+"%'	");
			}
			if (PsnMsn!=null)
			{
				strSql.Append("	and PsnMsn like '%"+SafeSql(PsnMsn)+"%'	");
			}
			if (PsnFax!=null)
			{
				strSql.Append("	and PsnFax = '"+SafeSql(PsnFax)+"'	");
			}
			if (PsnFax1!=null)
			{
				strSql.Append("	and PsnFax1 = '"+SafeSql(PsnFax1)+"'	");
			}
			if (PsnFax2!=null)
			{
				strSql.Append("	and PsnFax2 = '"+SafeSql(PsnFax2)+"'	");
			}
			if (PsnOtherLinkInfo!=null)
			{
				strSql.Append("	and PsnOtherLinkInfo = '"+SafeSql(PsnOtherLinkInfo)+"'	");
			}
			if (PsnZipCode!=null)
			{
				strSql.Append("	and PsnZipCode = '"+SafeSql(PsnZipCode)+"'	");
			}
			if (PsnRank!=null)
			{
				strSql.Append("	and PsnRank = '"+SafeSql(PsnRank)+"'	");
			}
			if (PsnERank!=null)
			{
				strSql.Append("	and PsnERank = '"+SafeSql(PsnERank)+"'	");
			}
			if (PsnDept!=null)
			{
				strSql.Append("	and PsnDept = '"+SafeSql(PsnDept)+"'	");
			}
			if (PsnEDept!=null)
			{
				strSql.Append("	and PsnEDept = '"+SafeSql(PsnEDept)+"'	");
			}
			if (PsnUnifyRank!=null)
			{
				strSql.Append("	and PsnUnifyRank = '"+SafeSql(PsnUnifyRank)+"'	");
			}
			if (PsnUnifyDept!=null)
			{
				strSql.Append("	and PsnUnifyDept = '"+SafeSql(PsnUnifyDept)+"'	");
			}
			if (PsnIDCard!=null)
			{
				strSql.Append("	and PsnIDCard = '"+SafeSql(PsnIDCard)+"'	");
			}
			if (PsnRemark!=null)
			{
				strSql.Append("	and PsnRemark = '"+SafeSql(PsnRemark)+"'	");
			}
			if (PsnExtField1!=null)
			{
				strSql.Append("	and PsnExtField1 = '"+SafeSql(PsnExtField1)+"'	");
			}
			if (PsnExtField2!=null)
			{
				strSql.Append("	and PsnExtField2 = '"+SafeSql(PsnExtField2)+"'	");
			}
			if (CreatorID!=null)
			{
				strSql.Append("	and CreatorID = '"+SafeSql(CreatorID)+"'	");
			}
			if (ModifierID!=null)
			{
				strSql.Append("	and ModifierID = '"+SafeSql(ModifierID)+"'	");
			}
			if (DeleterID!=null)
			{
				strSql.Append("	and DeleterID = '"+SafeSql(DeleterID)+"'	");
			}
			if (PsnQuality!=null)
			{
				strSql.Append("	and PsnQuality = '"+SafeSql(PsnQuality)+"'	");
			}
			if (PsnExhIDs!=null)
			{
				strSql.Append("	and PsnExhIDs = '"+SafeSql(PsnExhIDs)+"'	");
			}
			if (PsnVisibility!=null)
			{
				strSql.Append("	and PsnVisibility = '"+SafeSql(PsnVisibility)+"'	");
			}
			if (PsnComTradeKey1!=null)
			{
				strSql.Append("	and PsnComTradeKey1 = '"+SafeSql(PsnComTradeKey1)+"'	");
			}
			if (PsnComTradeKey2!=null)
			{
				strSql.Append("	and PsnComTradeKey2 = '"+SafeSql(PsnComTradeKey2)+"'	");
			}
			if (PsnComNameKey!=null)
			{
				strSql.Append("	and PsnComNameKey = '"+SafeSql(PsnComNameKey)+"'	");
			}
			if (PsnComCityKey!=null)
			{
				strSql.Append("	and PsnComCityKey = '"+SafeSql(PsnComCityKey)+"'	");
			}
			if (PsnComModelKey!=null)
			{
				strSql.Append("	and PsnComModelKey = '"+SafeSql(PsnComModelKey)+"'	");
			}
			if (PsnSysState!=null)
			{
				strSql.Append("	and PsnSysState = '"+SafeSql(PsnSysState)+"'	");
			}
			if (PsnCreateTime!=null)
			{
				// The filter compares against the stored PsnCreateTime column, not the date-only
				// text produced in the select list.
				strSql.Append("	and PsnCreateTime = '"+SafeSql(PsnCreateTime)+"'	");
			}
			if (PsnIfTreatCom!=null)
			{
				strSql.Append("	and PsnIfTreatCom = '"+SafeSql(PsnIfTreatCom)+"'	");
			}
			if (PsnIfTelChk!=null)
			{
				strSql.Append("	and PsnIfTelChk = '"+SafeSql(PsnIfTelChk)+"'	");
			}
			if (PsnIfFaxChk!=null)
			{
				strSql.Append("	and PsnIfFaxChk = '"+SafeSql(PsnIfFaxChk)+"'	");
			}
			if (PsnIfMailChk!=null)
			{
				strSql.Append("	and PsnIfMailChk = '"+SafeSql(PsnIfMailChk)+"'	");
			}
			if (PsnIfMobChk!=null)
			{
				strSql.Append("	and PsnIfMobChk = '"+SafeSql(PsnIfMobChk)+"'	");
			}
			if (PsnIfAddChk!=null)
			{
				strSql.Append("	and PsnIfAddChk = '"+SafeSql(PsnIfAddChk)+"'	");
			}
			if (PsnVoucherID!=null)
			{
				strSql.Append("	and PsnVoucherID = '"+SafeSql(PsnVoucherID)+"'	");
			}
			if (ComID!=null)
			{
				strSql.Append("	and ComID = '"+SafeSql(ComID)+"'	");
			}
			if(PsnLoginName!=null)
			{
				strSql.Append("	and PsnLoginName = '"+SafeSql(PsnLoginName)+"'	");
			}
			if(PsnLoginPwd!=null)
			{
				strSql.Append("	and PsnLoginPwd = '"+SafeSql(PsnLoginPwd)+"'	");
			}
			if(NotIsPsnType!=null)
			{
				// Excludes one type but keeps rows whose PsnType is null or empty, which a plain
				// "<>" would drop because a comparison with NULL is never true.
				strSql.Append("	and( PsnType is null 	or PsnType='' or  PsnType <> '"+SafeSql(NotIsPsnType)+"')	");
			}
            if (PsnCredits != null)
            {
                strSql.Append(" and PsnCredits='" + SafeSql(PsnCredits) + "'");
            }
			// All conditions are inlined as literals, so the finished text is executed as a single
			// query.
			return CommonBasic.Data.SqlHelper.ExecuteDataset(strSql.ToString());
		}

		/// <summary>
		/// 设置该对象的所有空字符串属性值
		/// </summary>
		public void SetNullField()
		{
			// Replaces an empty string with "*" only for the properties listed below; null values
			// are left alone, and properties not listed, such as PsnID, PsnQQ or PsnCity, keep "".
			if(PsnName=="")
			{
				PsnName="*";
			}			
			if(PsnFirstEName=="")
			{
				PsnFirstEName="*";
			}
			if(PsnLastEName=="")
			{
				PsnLastEName="*";
			}
			if(PsnGender=="")
			{
				PsnGender="*";
			}
			if(PsnComName=="")
			{
				PsnComName="*";
			}
			if(PsnComEName=="")
			{
				PsnComEName="*";
			}
			if(PsnTrade=="")
			{
				PsnTrade="*";
			}
			if(PsnLevel=="")
			{
				PsnLevel="*";
			}
			if(PsnType=="")
			{
				PsnType="*";
			}
			
			if(PsnWebUrl=="")
			{
				PsnWebUrl="*";
			}
			if(PsnEmail=="")
			{
				PsnEmail="*";
			}
			if(PsnEmail1=="")
			{
				PsnEmail1="*";
			}
			if(PsnAddress=="")
			{
				PsnAddress="*";
			}
			if(PsnEAddress=="")
			{
				PsnEAddress="*";
			}
			if(PsnMobile=="")
			{
				PsnMobile="*";
			}
			if(PsnMobile1=="")
			{
				PsnMobile1="*";
			}
			if(PsnTel=="")
			{
				PsnTel="*";
			}
			if(PsnTel1=="")
			{
				PsnTel1="*";
			}
			if(PsnTel2=="")
			{
				PsnTel2="*";
			}
			
			if(PsnFax=="")
			{
				PsnFax="*";
			}
			if(PsnFax1=="")
			{
				PsnFax1="*";
			}
			if(PsnFax2=="")
			{
				PsnFax2="*";
			}
			if(PsnZipCode=="")
			{
				PsnZipCode="*";
			}
			if(PsnRank=="")
			{
				PsnRank="*";
			}		
			if(PsnERank=="")
			{
				PsnERank="*";
			}
			if(PsnDept=="")
			{
				PsnDept="*";
			}
			if(PsnEDept=="")
			{
				PsnEDept="*";
			}
			if(PsnExtField1=="")
			{
				PsnExtField1="*";
			}
			if(PsnExtField2=="")
			{
				PsnExtField2="*";
			}
			if(PsnZipCode=="")
			{
				PsnZipCode="*";
			}
			if(PsnRemark=="")
			{
				PsnRemark="*";
			}
			if(PsnCredits=="")
			{
				PsnCredits="*";
			}
		}//SetNullField

        /// <summary>
        /// Returns the Person rows whose PsnID is among the given IDs; null or blank entries are
        /// skipped.
        /// </summary>
        public static DataTable GetVisitorListFromVisitorIDs(string[] VisitorIDs)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  ");
            strSql.Append(" * ");
            strSql.Append(" from Person");
            strSql.Append(" where  1=1 ");
            string DquotationMemberIDs = "";
            for (int i = 0; i < VisitorIDs.Length; i++)
            {
                if (VisitorIDs[i] != null && VisitorIDs[i].Trim() != "")
                {
                    // Each ID is quoted and followed by a comma, so {"A", "", "B"} yields 'A','B',
                    // with a trailing comma.
                    DquotationMemberIDs += "'" + SafeSql(VisitorIDs[i]) + "',";
                }
            }
            // The trailing comma is trimmed before the IN list is closed; with no usable IDs,
            // "1=0" returns an empty table that still has columns, instead of an invalid "in ()".
            if (DquotationMemberIDs.Trim() != "")
                strSql.Append(" and PsnID in (" + DquotationMemberIDs.TrimEnd(',') + ") ");
            else
                strSql.Append(" and 1=0 ");
           
            return (CommonBasic.Data.SqlHelper.ExecuteDataset(strSql.ToString()).Tables[0]); 
        }//GetVisitorListFromVisitorIDs

		#region 新增函数
		/// <summary>
		/// 将一串字串分成中文和另外一部分。
		/// 字符串分隔符为"/"
		/// 输出编码方式为, index=0为中文部分，index=1为非中文部分。
		/// </summary>
		/// <param name="str">要分割的字符串</param>
		public string[] ChSplitEn(string str)
		{
			// Index 0 collects the segments that CommonFunction.IfChinese accepts and index 1 the
			// rest, each joined with "/".
			string  [] strData={"",""};
			// Blank segments, for example from "a//b", are skipped by the check below.
			string [] strTemp=str.Trim().Split('/');
			for(int i=0;i<strTemp.Length;i++)
			{
				if(strTemp[i].Trim()!="")
				{
					//如果为中文，则加入中文项
					if(CommonFunction.IfChinese(strTemp[i].Trim()))
					{
						strData[0]=strData[0]+"/"+strTemp[i].Trim();
					}
					else
					{
						strData[1]=strData[1]+"/"+strTemp[i].Trim();
					}
				}
			}
			// Every append adds a leading "/", so only the first one has to be stripped; for
			// example, "/张三/李四" becomes "张三/李四".
			strData[0]=strData[0].TrimStart('/');
			strData[1]=strData[1].TrimStart('/');
			return strData;
		}

        /// <summary>
        /// Requires PsnName, PsnFirstEName and PsnLastEName to be non-null, and CEsp to be a single
        /// character, because char.Parse fails on anything longer. Rebuilds PsnName from the
        /// segments that start with a Chinese character, appends the other segments to
        /// PsnFirstEName, may set PsnGender from a title, and then splits the English name into
        /// first and last parts.
        /// </summary>
        public void UnifyVisName(string CEsp, string MulSp, TVisDeal oTVisDeal,string NameTrans)
        {
            //名称处理

            string names = PsnName.Replace(MulSp, CEsp);
            // PsnName is cleared here and rebuilt from the segments below, so its old value
            // survives only through the local copy.
            PsnName = "";

            string[] fNames;
            if (names.IndexOf(CEsp) > -1)
            {
                fNames = names.Split(char.Parse(CEsp));
            }
            else
            {
                fNames = new string[1];
                fNames[0] = names;
            }
            for (int fNamesI = 0; fNamesI < fNames.Length; fNamesI++)
            {
                string fName = fNames[fNamesI].Trim();
                string fNameE = "";

                if (fName != "")
                {
                    // With "(" as the separator, "张三(John)" splits into "张三" and "John)", and the
                    // closing parenthesis is removed here.
                    if (CEsp == "(")
                        fName = fName.Replace(")", " ").Trim();
                    //去性别，并加入到性别中
                    for (int NickKeyCnI = 0; NickKeyCnI < oTVisDeal.NickKeyCn.Length; NickKeyCnI++)
                    {
                        // The first Chinese title found anywhere in the segment is removed and
                        // stored as PsnGender; only one is taken.
                        if (fName.IndexOf(oTVisDeal.NickKeyCn[NickKeyCnI]) != -1)
                        {
                            fName = fName.Replace(oTVisDeal.NickKeyCn[NickKeyCnI], "");
                            PsnGender = oTVisDeal.NickKeyCn[NickKeyCnI];
                            break;
                        }
                    }
                    for (int NickKeyEnI = 0; NickKeyEnI < oTVisDeal.NickKeyEn.Length; NickKeyEnI++)
                    {
                        // English titles match only at the start, ignoring case. The rest of the
                        // segment comes back uppercased with leading dots trimmed, so "mr. john"
                        // with key "Mr" gives "JOHN" and PsnGender "Mr.". This can overwrite a
                        // Chinese title found above.
                        if (fName.ToUpper().IndexOf(oTVisDeal.NickKeyEn[NickKeyEnI].ToUpper()) == 0)
                        {
                            fName = fName.ToUpper().Substring(oTVisDeal.NickKeyEn[NickKeyEnI].Length).Trim().TrimStart('.').Trim();
                            PsnGender = oTVisDeal.NickKeyEn[NickKeyEnI] + ".";
                            break;
                        }
                    }
                    //分割中文及英文部分存在客商信息表中    
                    if (fName.Length > 0)
                    {
                        //第一个不为中文时归入英文部分
                        if (!Regex.IsMatch(fName.Substring(0, 1), "^[一-龥]"))
                        {
                            // Classification looks at the first character only: a segment that
                            // starts with a CJK ideograph stays whole in PsnName, even if it
                            // contains Latin text after it.
                            fNameE = fName;
                            fName = "";
                        }
                        //中文部分存于PsnName
                        PsnName = PsnName + "/" + fName;
                    }
                    //加入英文部分
                    if(PsnFirstEName.Replace(" ","").ToUpper()!=fNameE.Replace(" ","").ToUpper())
                        PsnFirstEName = PsnFirstEName + "/" + fNameE;
                }
            }
            PsnName = PsnName.TrimStart('/').TrimEnd('/');
            PsnFirstEName = PsnFirstEName.TrimStart('/').TrimEnd('/');

            // Splitting runs only when an English name exists and no last name has been given yet.
            if (PsnFirstEName.Trim() != "" && PsnLastEName.Trim() == "")
            {
                //带括号的处理
                int sp1 = PsnFirstEName.Trim().IndexOf('(');
                int sp2 = PsnFirstEName.Trim().IndexOf(')');
                if (sp1 > 0 && sp2 > 0 && sp2 > sp1)
                {
                    if (PsnFirstEName.Trim().Length > sp2 + 1)
                        PsnFirstEName = PsnFirstEName.Trim().Substring(0, sp1) + PsnFirstEName.Trim().Substring(sp1, sp2 - sp1 + 1).Replace(" ", "|") + PsnFirstEName.Trim().Substring(sp2 + 1);
                    else
                        PsnFirstEName = PsnFirstEName.Trim().Substring(0, sp1) + PsnFirstEName.Trim().Substring(sp1, sp2 - sp1 + 1).Replace(" ", "|");
                }
                char[] chrSplit = { '.', ',' };
                // The middle dot "·" and the full-width comma are first converted to "." and ",",
                // so the separator loop handles them.
                string[] Names = PsnFirstEName.Trim().Replace("·", ".").Replace("，", ",").Split(' ');
                string fNameE = "";
                // The last space-separated token becomes the last name and all earlier tokens the
                // first name, so "John Paul Smith" gives "John Paul" and "Smith".
                string lNameE = Names[Names.Length - 1];
                for (int i = 0; i < Names.Length - 1; i++)
                {
                    fNameE = fNameE + " " + Names[i];
                }
                fNameE = fNameE.Replace("|", " ").Trim();
                lNameE = lNameE.Replace("|", " ").Trim();
                string sp = " ";
                // The loop runs once for "." and then once for ",". When the last name still holds
                // that separator after its first character, the first piece moves to the first
                // name and the last piece stays. For "J.R.Smith" this gives first name "J.R" and
                // last name "Smith".
                for (int chrSplitI = 0; chrSplitI < chrSplit.Length; chrSplitI++)
                {
                    sp1 = lNameE.IndexOf('(');
                    sp2 = lNameE.IndexOf(')');
                    if (sp1 > 0 && sp2 > 0 && sp2 > sp1)
                    {
                        lNameE = lNameE.Substring(0, sp1) + lNameE.Substring(sp1, sp2 - sp1 + 1).Replace(chrSplit[chrSplitI].ToString(), "|");
                        if (lNameE.Length > sp2 + 1)
                            lNameE = lNameE + lNameE.Substring(sp2 + 1);
                    }
                    // TrimEnd ignores a trailing separator when testing, and the branch below
                    // keeps one that was there, so "Smith,Jr." keeps its final dot.
                    if (lNameE.TrimEnd(chrSplit[chrSplitI]).IndexOf(chrSplit[chrSplitI]) > 0)
                    {
                        string[] chrNames = lNameE.TrimEnd(chrSplit[chrSplitI]).Split(chrSplit[chrSplitI]);
                        fNameE = fNameE + sp + chrNames[0].Trim();
                        if (lNameE.EndsWith(chrSplit[chrSplitI].ToString()))
                            lNameE = chrNames[chrNames.Length - 1].Trim() + chrSplit[chrSplitI].ToString();
                        else
                            lNameE = chrNames[chrNames.Length - 1].Trim();
                        for (int i = 1; i < chrNames.Length - 1; i++)
                        {
                            fNameE = fNameE + chrSplit[chrSplitI].ToString() + chrNames[i].Trim();
                        }
                        // Later pieces join the first name with the separator just used rather
                        // than a space.
                        sp = chrSplit[chrSplitI].ToString();
                    }
                    // Any "|" left from hiding separators inside parentheses is turned back into
                    // the current separator.
                    fNameE = fNameE.Replace("|", chrSplit[chrSplitI].ToString());
                    lNameE = lNameE.Replace("|", chrSplit[chrSplitI].ToString());
                }
                // A single-word English name ends up as a first name with an empty last name, so
                // "Smith" gives first name "Smith".
                if (fNameE == "")
                {
                    fNameE = lNameE;
                    lNameE = "";
                }
                PsnFirstEName = fNameE.Trim();
                PsnLastEName = lNameE.Trim();
            }
            // Runs only when NameTrans is "1", the Chinese name has at least two non-space
            // characters, and both English names are still empty.
            if (NameTrans == "1")//姓名拼音转换
            {
                if (PsnName.Trim().Replace(" ", "").Length >= 2 && PsnFirstEName.Trim() == "" && PsnLastEName.Trim() == "")
                {
                    // Skips names whose first two characters appear in oTVisDeal.RiBen directly
                    // after a comma.
                    if (oTVisDeal.RiBen.IndexOf("," + PsnName.Trim().Replace(" ", "").Substring(0, 2)) == -1)
                    {
                        for (int i = 0; i < oTVisDeal.FuXin.Length; i++)
                        {
                            // FuXin and FuXinP are read as parallel arrays. A two-character prefix
                            // that matches FuXin[i] sets PsnLastEName to FuXinP[i] and passes the
                            // rest of the name to CommonFunction.PY with argument 2. Replace
                            // removes every occurrence of that prefix, not only the first.
                            if (PsnName.Trim().Replace(" ", "").Substring(0, 2) == oTVisDeal.FuXin[i])
                            {
                                PsnLastEName = oTVisDeal.FuXinP[i];
                                PsnFirstEName = RenroRen.Business.Common.CommonFunction.PY(PsnName.Trim().Replace(" ", "").Replace(oTVisDeal.FuXin[i], ""), 2);
                                break;
                            }
                        }
                        if (PsnLastEName.Trim() == "")
                        {
                            string piny = RenroRen.Business.Common.CommonFunction.PY(PsnName.Trim().Replace(" ", ""), 1);
                            // When the PY result has a space after its first character, the first
                            // word becomes the last name and the second word the first name;
                            // otherwise the whole result goes into PsnLastEName.
                            if (piny != "" && piny.IndexOf(' ') > 0)
                            {
                                PsnFirstEName = piny.Split(' ')[1];
                                PsnLastEName = piny.Split(' ')[0];
                            }
                            else
                                PsnLastEName = piny;
                        }
                    }
                }
            }
            // Spaces are removed only at the end, after the name has been used for the checks
            // above.
            PsnName = PsnName.Replace(" ", "");
        }//UnifyVisName

        /// <summary>
        /// Requires PsnComName, PsnAddress and PsnZipCode to be non-null because they are trimmed.
        /// Fills in continent, country, area, province and the codes from the first lookup row for
        /// the resolved city.
        /// </summary>
        public void CreatArea(TVisDeal oTVisDeal)
        {
            string [] Words={PsnComName.Trim(),PsnAddress.Trim(),"","",PsnZipCode.Trim()};
            // The phone hint falls back from PsnTel1 to PsnTel2 to PsnQQ, and the fax hint below
            // from PsnFax1 to PsnFax2 to PsnOtherLinkInfo. PsnTel and PsnFax themselves are not
            // used.
            if(PsnTel1!=null && PsnTel1!="")
                Words[2]=PsnTel1;
            else if(PsnTel2!=null && PsnTel2!="")
                Words[2]=PsnTel2;
            else if(PsnQQ!=null && PsnQQ!="")
                Words[2]=PsnQQ;

            if(PsnFax1!=null && PsnFax1!="")
                Words[3]=PsnFax1;
            else if(PsnFax2!=null && PsnFax2!="")
                Words[3]=PsnFax2;
            else if(PsnOtherLinkInfo != null && PsnOtherLinkInfo != "")
                Words[3]=PsnOtherLinkInfo;
            string City=oTVisDeal.GetCity(Words[0],Words[1],Words[2],Words[3],Words[4]);
            // An existing PsnCity is kept only if GetRows finds it; an empty or unknown city is
            // replaced by the city that GetCity derived, which may also be "".
            if(PsnCity=="")
            {
                PsnCity =City;
            }
            else
            {
                if(!(oTVisDeal.GetRows(PsnCity).Length>0))
                {
                    PsnCity =City;
                }
            }
            if(PsnCity!="")
            {
                DataRow[] oRows=oTVisDeal.GetRows(PsnCity);
                if(oRows.Length>0)
                {
                    // For the "港澳台" area, the city is stored as the province and PsnCityCode is
                    // cleared. For "台湾" PsnCity is also emptied, so it ends as province "台湾" with
                    // no city.
                    if(oRows[0]["ZptArea"].ToString().Trim()=="港澳台")
                    {
                        PsnContinent="亚洲";
                        PsnCountry="中国";
                        PsnArea=oRows[0]["ZptArea"].ToString().Trim();
                        PsnProvince=PsnCity;
                        if(PsnCity=="台湾")
                        {
                            PsnCity="";
                        }
                        if(PsnCountryCode=="")
                        {
                            PsnCountryCode=oRows[0]["ZptCityCode"].ToString().Trim();
                        }
                        
                        PsnCityCode="";
                    }
                    else if(oRows[0]["ZptArea"].ToString().Trim()!="国外")
                    {
                        PsnContinent="亚洲";
                        PsnCountry="中国";
                        PsnArea=oRows[0]["ZptArea"].ToString().Trim();
                        PsnProvince=oRows[0]["ZptProvince"].ToString().Trim();
                        if(PsnCountryCode=="")
                        {
                            PsnCountryCode="86";
                        }
                        if(PsnCityCode=="")
                        {
                            PsnCityCode=oRows[0]["ZptCityCode"].ToString().Trim();
                        }
                        if(PsnZipCode=="")
                        {
                            PsnZipCode=oRows[0]["ZptZipCode"].ToString().Trim();
                        }
                    }
                    else
                    {
                        // For "国外" rows the row's ZptProvince value is used as the continent and
                        // the city name becomes the country, after which PsnCity is cleared.
                        PsnContinent=oRows[0]["ZptProvince"].ToString().Trim();
                        PsnCountry=PsnCity;
                        PsnArea="国外";
                        PsnCity="";
                        if(PsnCountryCode=="")
                        {
                            PsnCountryCode=oRows[0]["ZptCityCode"].ToString().Trim();
                        }
                    }
                }
            }

        }//CreatArea
        
        /// <summary>
        /// 获得邮寄地址。
        /// </summary>
		public string CreatMailAddress(TVisDeal oTVisDeal)
		{
            // DealAddress returns an array. Element 1 is the remaining address text; element 0 is
            // split on "|", and its second part, if there is one, is the city used in the mailing
            // address.
            string[] strA = oTVisDeal.DealAddress(PsnAddress);
            string NewAdd = strA[1];
            // If no address text remains, PsnAddress is returned unchanged.
            if (NewAdd != "")
            {
                string strMailCity = "";
                string[] strCity = strA[0].Split('|');
                if (strCity.Length > 1) strMailCity = strCity[1].Trim();
                // No province or city prefix is added when PsnCity is blank; PsnProvince must be
                // non-null because it is trimmed.
                if (PsnCity.Trim() != "")
                {
                    string strProv = PsnProvince.Trim();
                    string strCity1 = PsnCity.Trim();
                    // These five provinces get their name with no "省" suffix, and the city with
                    // "市," when one is known.
                    if (strProv == "广西" || strProv == "新疆" || strProv == "内蒙古" || strProv == "西藏" || strProv == "宁夏")
                    {
                        if (strMailCity != "") NewAdd = strMailCity + "市," + NewAdd;
                        NewAdd = strProv + NewAdd;
                    }
                    else if (strProv == "北京" || strProv == "天津" || strProv == "上海" || strProv == "重庆")
                    {
                        // For these four, the prefix depends on whether the address city equals
                        // PsnCity. With "上海" as both, the result is "上海市,X路1号"; otherwise it is
                        // the province with "市," followed by the address city.
                        if (strMailCity != strCity1)
                            NewAdd = strProv + "市," + strMailCity + NewAdd;
                        else
                            NewAdd = strMailCity + "市," + NewAdd;
                    }
                    else if (strProv == "香港" || strProv == "澳门")
                        NewAdd = strMailCity + NewAdd;
                    else if (strProv == "台湾")
                        NewAdd = strProv + "省" + strMailCity + NewAdd;
                    else
                    {
                        // Default case: province 江苏, address city 南京 and rest "中山路1号" give
                        // "江苏省南京市,中山路1号".
                        if (strMailCity != "") NewAdd = strMailCity + "市," + NewAdd;
                        if (strProv != "") NewAdd = strProv + "省" + NewAdd;
                    }
                }
                // "|" characters are removed before the result goes to
                // CommonFunction.CheckStringLength with 500.
                return RenroRen.Business.Common.CommonFunction.CheckStringLength(NewAdd.Trim().Replace("|", ""), 500);
            }
            else
                return PsnAddress;
        }

        /// <summary>
        /// 格式化输出邮寄信息
        /// </summary>
        /// <param name="strAddr">地址</param>
        /// <param name="strProv">省份</param>
        /// <param name="strCity">城市</param>
        public static string CreatMailAddress(string strAddr, string strProv, string strCity,TVisDeal oTVisDeal)
        {
            // Uses the same rules as the instance overload but takes the address, province and
            // city as arguments, so both must be changed together.
            string[] strA = oTVisDeal.DealAddress(strAddr);
            string NewAdd = strA[1];
            if (NewAdd != "")
            {
                string strMailCity = "";
                string[] strCity1 = strA[0].Split('|');
                if (strCity1.Length > 1) strMailCity = strCity1[1].Trim();
                // strCity and strProv must be non-null because both are trimmed.
                if (strCity.Trim() != "")
                {
                    string _strProv = strProv.Trim();
                    string _strCity = strCity.Trim();
                    if (_strProv == "广西" || _strProv == "新疆" || _strProv == "内蒙古" || _strProv == "西藏" || _strProv == "宁夏")
                    {
                        if (strMailCity != "") NewAdd = strMailCity + "市," + NewAdd;
                        NewAdd = _strProv + NewAdd;
                    }
                    else if (_strProv == "北京" || _strProv == "天津" || _strProv == "上海" || _strProv == "重庆")
                    {
                        if (strMailCity != _strCity)
                            NewAdd = _strProv + "市," + strMailCity + NewAdd;
                        else
                            NewAdd = strMailCity + "市," + NewAdd;
                    }
                    else if (_strProv == "香港" || _strProv == "澳门")
                        NewAdd = strMailCity + NewAdd;
                    else if (_strProv == "台湾")
                        NewAdd = _strProv + "省" + strMailCity + NewAdd;
                    else
                    {
                        if (strMailCity != "") NewAdd = strMailCity + "市," + NewAdd;
                        if (_strProv != "") NewAdd = _strProv + "省" + NewAdd;
                    }
                }
                return RenroRen.Business.Common.CommonFunction.CheckStringLength(NewAdd.Trim().Replace("|", ""), 500);
            }
            else
                return strAddr;
        }
       
        /// <summary>
        /// 客商加常用词库时处理
        /// </summary>
        /// <param name="myConn">数据库连接（配置的Provider）</param>
        public string UnitNameUnify(DbConnection myConn)
        {
            // The connection comes from the caller and must already be open, since ExecuteNonQuery
            // is run directly on it; the provider factory comes from the configured default
            // provider name.
            DbProviderFactory factory = DbProviderFactories.GetFactory(CommonBasic.Config.SystemConfig.GetDefaultProviderName());
            DbDataAdapter myCommand = factory.CreateDataAdapter();
            myCommand.SelectCommand = factory.CreateCommand();
            myCommand.SelectCommand.CommandText = "dbo.spgetit";
            myCommand.SelectCommand.Connection = myConn;
            myCommand.SelectCommand.CommandType = CommandType.StoredProcedure;
            DbParameter parameterCharUnit = NewParameter(factory, "@charunit", 100);
            // Passes the company name, after CommonFunction.strSQL, as a 100-character ANSI
            // parameter; @charcity is sent as "".
            parameterCharUnit.Value = RenroRen.Business.Common.CommonFunction.strSQL(PsnComName);
            myCommand.SelectCommand.Parameters.Add(parameterCharUnit);

            DbParameter parameterCharCity = NewParameter(factory, "@charcity", 20);
            parameterCharCity.Value = "";
            myCommand.SelectCommand.Parameters.Add(parameterCharCity);
            DbParameter parameterReturnValue = NewParameter(factory, "@rvalue", 110);
            parameterReturnValue.Value = "";
            // @rvalue is InputOutput, so the procedure's result is read from the parameter after
            // the call rather than from a result set.
            parameterReturnValue.Direction = ParameterDirection.InputOutput;
            myCommand.SelectCommand.Parameters.Add(parameterReturnValue);
            myCommand.SelectCommand.ExecuteNonQuery();
            string returnValue = (string)parameterReturnValue.Value;
            myCommand.Dispose();
            // A non-empty result must hold at least five "|"-separated parts: city key, name key,
            // two trade keys, then model key. An empty result leaves all five properties
            // unchanged.
            if (returnValue != "")
            {
                string[] arrReturnValue = returnValue.Split('|');
                PsnComModelKey = arrReturnValue[4];
                PsnComTradeKey1 = arrReturnValue[2];
                PsnComTradeKey2 = arrReturnValue[3];
                PsnComNameKey = arrReturnValue[1];
                PsnComCityKey = arrReturnValue[0];
            }
            return returnValue;
        }
        
        /// <summary>
        /// Every parameter created here is an ANSI string of the given size, and its direction
        /// stays Input unless the caller changes it.
        /// </summary>
        private static DbParameter NewParameter(DbProviderFactory factory, string name, int size)
        {
            DbParameter parameter = factory.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.AnsiString;
            parameter.Size = size;
            return parameter;
        }

        /// <summary>
        /// 按查询条件获得数据集
        /// </summary>
        /// <param name="strSort">查询条件</param>
        /// <param name="strOrder">排序条件</param>
        /// <param name="UserID">当前登录用户</param>
        /// <param name="UserType">用户类型</param>
        /// <param name="strDataScope">查询权限控制</param>
        public static DataSet GetPersonBySort(string strSort, string strOrder,string UserID,string UserType,string strDataScope)
        {
            // Takes the person IDs chosen by the sort criteria and stores them in SearchTable
            // under this user, then calls AddPersonComToSearchTable and returns the result of
            // GetSearchDataSet.
            StringBuilder strSql = new StringBuilder();
            // Groups are separated by ";" and IDs inside a group by ",", so "1,2;5" needs
            // membership in sort 1 or 2, and also in sort 5.
            strSort = strSort.Trim().Trim(';').Trim(',');
            string[] SortList = strSort.Split(';');
            strSql.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSql.Append(" select 'v','" + SafeSql(UserType) + "','" + SafeSql(UserID) + "',PsnID ");
            // Only rows whose PsnSysState is "正常" are inserted.
            strSql.Append(" from Person where PsnSysState='正常' ");
            for (int i = 0; i < SortList.Length; i++)
            {
                SortList[i] = SortList[i].Trim();
                if (SortList[i] != null && SortList[i].Length != 0)
                {
                    // Quotes are escaped before commas are turned into "','", so each
                    // comma-separated ID becomes its own literal in the IN list.
                    strSql.Append(" and (PsnID in (select OjsSourceID from ObjectSort where OjsSource='p' and SorID in('" + SafeSql(SortList[i]).Replace(",", "','") + "')))");
                }
            }
            // strDataScope is appended as raw SQL, so it must be empty or start with " and".
            strSql.Append(strDataScope);
            // The user's earlier "v" rows are deleted before the insert, so repeated searches do
            // not pile up rows.
            CommonBasic.Data.SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID='" + SafeSql(UserID) + "' and SrtUserType='" + SafeSql(UserType) + "'");
            CommonBasic.Data.SqlHelper.ExecuteSQL(strSql.ToString());
            
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);
        }//GetPersonBySort
		#endregion
	}
}
