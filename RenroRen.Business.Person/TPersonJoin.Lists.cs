/*
 * Builds SQL text against the PersonJoin table to list join records and group names, and copies
 * Person data into a join record. The two instance list methods treat every non-null property of
 * the current object as a filter, so a caller sets only the properties to match and leaves the
 * rest null. GetInfoFromPerson can fill many of those properties at once from a TPerson. Most
 * string filters are inlined as quoted literals through EscapeSql, while a few go through
 * DbAutoUtil helpers that share one values list with DbAutoUtil.ExecuteDataSet. The static group
 * methods splice exhibition-ID text and parsed date strings into SQL run by
 * SqlHelper.ExecuteDataset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using CommonBasic.Data;
using CommonBasic.Common;

namespace RenroRen.Business.Person
{
    public partial class TPersonJoin : Entity
    {

        /// <summary>
        /// Prepares text for placement between single quotes in a SQL literal, which is how every
        /// string filter in the two list methods uses it.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubling each single quote keeps it inside the literal, so O'Neil becomes O''Neil
            // and the query reads 'O''Neil'; a null value throws NullReferenceException here,
            // which is why every caller checks for null first.
            return value.Replace("'", "''");
        }
        
        
        #region 取观众——从PersonJoin表取
        /// <summary>
        /// 根据条件返回观众列表
        /// </summary>
        /// <returns>观众集和</returns>
        public DataSet GetListByPerson()
        {
         // Returns PersonJoin rows matched to Person rows, filtered by whichever properties of
         // this object are non-null, so a blank object returns every joined row.
         StringBuilder sb = new StringBuilder();

            sb.Append("select  ");
            // PsjCreateTime is converted with style 120 and cut to Char(10), so only the
            // yyyy-mm-dd part reaches the result instead of the full datetime; Person contributes
            // only PsnName, and PsjFlag is listed without the pj prefix.
            sb.Append("	p.PsnName,pj.PsjID,pj.PsnID,pj.PsjName,pj.PsjFirstEName,pj.PsjLastEName,pj.PsjGender,pj.PsjComName,pj.PsjComEName,pj.PsjTrade,pj.PsjLevel,pj.PsjType,pj.PsjCountryCode,pj.PsjCityCode,pj.PsjContinent,pj.PsjCountry,pj.PsjArea,pj.PsjProvince,pj.PsjCity,pj.PsjDistrict,pj.PsjWebUrl,pj.PsjEmail,pj.PsjEmail1,pj.PsjAddress,pj.PsjEAddress,pj.PsjMobile,pj.PsjMobile1,pj.PsjTel,pj.PsjTel1,pj.PsjTel2,pj.PsjFax,pj.PsjFax1,pj.PsjFax2,pj.PsjJoinType,pj.PsjZipCode,pj.PsjRank,pj.PsjERank,pj.PsjDept,pj.PsjEDept,pj.PsjUnifyRank,pj.PsjUnifyDept,pj.PsjIDCard,pj.PsjRemark,pj.PsjExtField1,pj.PsjExtField2,pj.CreatorID,pj.ModifierID,pj.DeleterID,pj.PsjGroup,pj.PsjQuality,pj.PsjSource,pj.PsjPreExhID,pj.PsjRestDay,pj.PsjRestTime,pj.PsjVisibility,pj.PsjVisitorCard,pj.PsjAnswer,pj.PsjComTradeKey1,pj.PsjComTradeKey2,pj.PsjComNameKey,pj.PsjComCityKey,pj.PsjComModelKey,pj.PsjSysState, Convert(Char(10),pj.PsjCreateTime,120) as PsjCreateTime,pj.PsjIfTreatKey,pj.PsjIfTreatRepeat,pj.PsjIfTreatCom,pj.ComID,pj.AtrID,pj.PsjVoucherType,pj.PsjVoucherID,PsjFlag");
            // The inner join drops any PersonJoin row whose PsjVoucherID does not equal some
            // Person.PsnID, whatever the filters below say.
            sb.Append(" FROM PersonJoin pj INNER JOIN Person p ON pj.PsjVoucherID = p.PsnID");
            // The always-true 1=1 lets each optional filter start with "and" no matter which
            // filters come before it or whether any are added.
            sb.Append(" where  1=1 ");
            // Collects the values handed to DbAutoUtil.Param and ParamList; the same list goes to
            // ExecuteDataSet at the end, so the SQL text and this list have to be built together
            // in one pass.
            List<object> values = new List<object>();

            // Each string property follows this pattern: null means no filter, while any other
            // value, even an empty string, adds an exact equality test, so "" matches only rows
            // whose column is empty.
            if (this.PsjID != null)
            {
                sb.Append("	and pj.PsjID = '" + EscapeSql(this.PsjID) + "'	");
            }
            if (this.PsnID != null)
            {
                // PsnID is not quoted here; DbAutoUtil.Param receives it along with the values
                // list, and whatever text it returns is appended directly after the equals sign.
                sb.Append(" and pj.PsnID = " + DbAutoUtil.Param(values, this.PsnID));
            }
            if (this.PsjName != null)
            {
                sb.Append("	and pj.PsjName = '" + EscapeSql(this.PsjName) + "'	");
            }
            if (this.PsjFirstEName != null)
            {
                sb.Append("	and pj.PsjFirstEName = '" + EscapeSql(this.PsjFirstEName) + "'	");
            }
            if (this.PsjLastEName != null)
            {
                sb.Append("	and pj.PsjLastEName = '" + EscapeSql(this.PsjLastEName) + "'	");
            }
            if (this.PsjGender != null)
            {
                sb.Append("	and pj.PsjGender = '" + EscapeSql(this.PsjGender) + "'	");
            }
            if (this.PsjComName != null)
            {
                sb.Append("	and pj.PsjComName = '" + EscapeSql(this.PsjComName) + "'	");
            }
            if (this.PsjComEName != null)
            {
                sb.Append("	and pj.PsjComEName = '" + EscapeSql(this.PsjComEName) + "'	");
            }
            if (this.PsjTrade != null)
            {
                sb.Append("	and pj.PsjTrade = '" + EscapeSql(this.PsjTrade) + "'	");
            }
            if (this.PsjLevel != null)
            {
                // Only one Param result sits inside the in() list, so this test behaves as an
                // equality on PsjLevel.
                sb.Append("	and pj.PsjLevel in(" + DbAutoUtil.Param(values, this.PsjLevel) + ")	");
            }
            if (this.PsjType != null)
            {
                sb.Append("	and pj.PsjType = '" + EscapeSql(this.PsjType) + "'	");
            }
            if (this.PsjCountryCode != null)
            {
                sb.Append("	and pj.PsjCountryCode = '" + EscapeSql(this.PsjCountryCode) + "'	");
            }
            if (this.PsjCityCode != null)
            {
                sb.Append("	and pj.PsjCityCode = '" + EscapeSql(this.PsjCityCode) + "'	");
            }
            if (this.PsjContinent != null)
            {
                sb.Append("	and pj.PsjContinent = '" + EscapeSql(this.PsjContinent) + "'	");
            }
            if (this.PsjCountry != null)
            {
                sb.Append("	and pj.PsjCountry = '" + EscapeSql(this.PsjCountry) + "'	");
            }
            if (this.PsjArea != null)
            {
                // Area, province and city are passed to ParamList rather than Param, and its
                // returned text is placed inside in(), so it must come out as a comma-separated
                // list for the SQL to parse.
                sb.Append("	and pj.PsjArea in(" + DbAutoUtil.ParamList(values, this.PsjArea) + ")	");
            }
            if (this.PsjProvince != null)
            {
                sb.Append("	and pj.PsjProvince in(" + DbAutoUtil.ParamList(values, this.PsjProvince) + ")	");
            }
            if (this.PsjCity != null)
            {
                sb.Append("	and pj.PsjCity in(" + DbAutoUtil.ParamList(values, this.PsjCity) + ")	");
            }
            if (this.PsjDistrict != null)
            {
                sb.Append("	and pj.PsjDistrict = '" + EscapeSql(this.PsjDistrict) + "'	");
            }
            if (this.PsjWebUrl != null)
            {
                sb.Append("	and pj.PsjWebUrl = '" + EscapeSql(this.PsjWebUrl) + "'	");
            }
            if (this.PsjEmail != null)
            {
                sb.Append("	and pj.PsjEmail = '" + EscapeSql(this.PsjEmail) + "'	");
            }
            if (this.PsjEmail1 != null)
            {
                sb.Append("	and pj.PsjEmail1 = '" + EscapeSql(this.PsjEmail1) + "'	");
            }
            if (this.PsjAddress != null)
            {
                sb.Append("	and pj.PsjAddress = '" + EscapeSql(this.PsjAddress) + "'	");
            }
            if (this.PsjEAddress != null)
            {
                sb.Append("	and pj.PsjEAddress = '" + EscapeSql(this.PsjEAddress) + "'	");
            }
            if (this.PsjMobile != null)
            {
                sb.Append("	and pj.PsjMobile = '" + EscapeSql(this.PsjMobile) + "'	");
            }
            if (this.PsjMobile1 != null)
            {
                sb.Append("	and pj.PsjMobile1 = '" + EscapeSql(this.PsjMobile1) + "'	");
            }
            if (this.PsjTel != null)
            {
                sb.Append("	and pj.PsjTel = '" + EscapeSql(this.PsjTel) + "'	");
            }
            if (this.PsjTel1 != null)
            {
                sb.Append("	and pj.PsjTel1 = '" + EscapeSql(this.PsjTel1) + "'	");
            }
            if (this.PsjTel2 != null)
            {
                sb.Append("	and pj.PsjTel2 = '" + EscapeSql(this.PsjTel2) + "'	");
            }
            if (this.PsjFax != null)
            {
                sb.Append("	and pj.PsjFax = '" + EscapeSql(this.PsjFax) + "'	");
            }
            if (this.PsjFax1 != null)
            {
                sb.Append("	and pj.PsjFax1 = '" + EscapeSql(this.PsjFax1) + "'	");
            }
            if (this.PsjFax2 != null)
            {
                sb.Append("	and pj.PsjFax2 = '" + EscapeSql(this.PsjFax2) + "'	");
            }
            if (this.PsjJoinType != null)
            {
                sb.Append("	and pj.PsjJoinType = '" + EscapeSql(this.PsjJoinType) + "'	");
            }
            if (this.PsjZipCode != null)
            {
                sb.Append("	and pj.PsjZipCode = '" + EscapeSql(this.PsjZipCode) + "'	");
            }
            if (this.PsjRank != null)
            {
                sb.Append("	and pj.PsjRank = '" + EscapeSql(this.PsjRank) + "'	");
            }
            if (this.PsjERank != null)
            {
                sb.Append("	and pj.PsjERank = '" + EscapeSql(this.PsjERank) + "'	");
            }
            if (this.PsjDept != null)
            {
                sb.Append("	and pj.PsjDept = '" + EscapeSql(this.PsjDept) + "'	");
            }
            if (this.PsjEDept != null)
            {
                sb.Append("	and pj.PsjEDept = '" + EscapeSql(this.PsjEDept) + "'	");
            }
            if (this.PsjUnifyRank != null)
            {
                sb.Append("	and pj.PsjUnifyRank = '" + EscapeSql(this.PsjUnifyRank) + "'	");
            }
            if (this.PsjUnifyDept != null)
            {
                sb.Append("	and pj.PsjUnifyDept = '" + EscapeSql(this.PsjUnifyDept) + "'	");
            }
            if (this.PsjIDCard != null)
            {
                sb.Append("	and pj.PsjIDCard = '" + EscapeSql(this.PsjIDCard) + "'	");
            }
            if (this.PsjRemark != null)
            {
                sb.Append("	and pj.PsjRemark = '" + EscapeSql(this.PsjRemark) + "'	");
            }
            if (this.PsjExtField1 != null)
            {
                sb.Append("	and pj.PsjExtField1 = '" + EscapeSql(this.PsjExtField1) + "'	");
            }
            if (this.PsjExtField2 != null)
            {
                sb.Append("	and pj.PsjExtField2 = '" + EscapeSql(this.PsjExtField2) + "'	");
            }
            if (this.CreatorID != null)
            {
                sb.Append("	and pj.CreatorID = '" + EscapeSql(this.CreatorID) + "'	");
            }
            if (this.ModifierID != null)
            {
                sb.Append("	and pj.ModifierID = '" + EscapeSql(this.ModifierID) + "'	");
            }
            if (this.DeleterID != null)
            {
                sb.Append("	and pj.DeleterID = '" + EscapeSql(this.DeleterID) + "'	");
            }
            if (this.PsjGroup != null)
            {
                sb.Append("	and pj.PsjGroup = '" + EscapeSql(this.PsjGroup) + "'	");
            }
            if (this.PsjQuality != null)
            {
                sb.Append("	and pj.PsjQuality = '" + EscapeSql(this.PsjQuality) + "'	");
            }
            if (this.PsjSource != null)
            {
                sb.Append("	and pj.PsjSource = '" + EscapeSql(this.PsjSource) + "'	");
            }
            if (this.PsjPreExhID != null)
            {
                sb.Append("	and pj.PsjPreExhID = '" + EscapeSql(this.PsjPreExhID) + "'	");
            }
            if (this.PsjRestDay != null)
            {
                sb.Append("	and pj.PsjRestDay = '" + EscapeSql(this.PsjRestDay) + "'	");
            }
            if (this.PsjRestTime != null)
            {
                sb.Append("	and pj.PsjRestTime = '" + EscapeSql(this.PsjRestTime) + "'	");
            }
            if (this.PsjVisibility != null)
            {
                sb.Append("	and pj.PsjVisibility = '" + EscapeSql(this.PsjVisibility) + "'	");
            }
            if (this.PsjVisitorCard != null)
            {
                sb.Append("	and pj.PsjVisitorCard = '" + EscapeSql(this.PsjVisitorCard) + "'	");
            }
            if (this.PsjFlag != null)
            {
                // PsjFlag is compared without the pj alias, so SQL Server resolves the column name
                // across both joined tables.
                sb.Append(" and PsjFlag='" + EscapeSql(this.PsjFlag) + "'");
            }
            if (this.PsjAnswer != null)
            {
                sb.Append("	and pj.PsjAnswer = '" + EscapeSql(this.PsjAnswer) + "'	");
            }
            if (this.PsjComTradeKey1 != null)
            {
                sb.Append("	and pj.PsjComTradeKey1 = '" + EscapeSql(this.PsjComTradeKey1) + "'	");
            }
            if (this.PsjComTradeKey2 != null)
            {
                sb.Append("	and pj.PsjComTradeKey2 = '" + EscapeSql(this.PsjComTradeKey2) + "'	");
            }
            if (this.PsjComNameKey != null)
            {
                sb.Append("	and pj.PsjComNameKey = '" + EscapeSql(this.PsjComNameKey) + "'	");
            }
            if (this.PsjComCityKey != null)
            {
                sb.Append("	and pj.PsjComCityKey = '" + EscapeSql(this.PsjComCityKey) + "'	");
            }
            if (this.PsjComModelKey != null)
            {
                sb.Append("	and pj.PsjComModelKey = '" + EscapeSql(this.PsjComModelKey) + "'	");
            }
            if (this.PsjSysState != null)
            {
                sb.Append("	and pj.PsjSysState = '" + EscapeSql(this.PsjSysState) + "'	");
            }
            if (this.PsjCreateTime != null)
            {
                // PsjCreateTime is compared as a quoted literal against the full datetime column,
                // so a date-only value matches only rows stored at exactly midnight on that day.
                sb.Append("	and pj.PsjCreateTime = '" + EscapeSql(this.PsjCreateTime) + "'	");
            }
            if (this.PsjIfTreatKey != null)
            {
                sb.Append("	and pj.PsjIfTreatKey = '" + EscapeSql(this.PsjIfTreatKey) + "'	");
            }
            if (this.PsjIfTreatRepeat != null)
            {
                sb.Append("	and pj.PsjIfTreatRepeat = '" + EscapeSql(this.PsjIfTreatRepeat) + "'	");
            }
            if (this.PsjIfTreatCom != null)
            {
                sb.Append("	and pj.PsjIfTreatCom = '" + EscapeSql(this.PsjIfTreatCom) + "'	");
            }
            if (this.ComID != null)
            {
                sb.Append("	and pj.ComID = '" + EscapeSql(this.ComID) + "'	");
            }
            if (this.AtrID != null)
            {
                sb.Append("	and pj.AtrID = '" + EscapeSql(this.AtrID) + "'	");
            }
            if (this.PsjVoucherType != null)
            {
                // Unlike most filters, this fragment begins with "and" and no leading whitespace,
                // so it depends on the text appended just before it ending in a space, tab or
                // quote.
                sb.Append("and pj.PsjVoucherType = '" + EscapeSql(this.PsjVoucherType) + "'");
            }
            if (this.PsjVoucherID != null)
            {
                sb.Append(" and pj.PsjVoucherID = '" + EscapeSql(this.PsjVoucherID) + "'");
            }
            
            // The empty third argument and the shared values list are passed straight to
            // DbAutoUtil.ExecuteDataSet, which returns the DataSet to the caller.
            return DbAutoUtil.ExecuteDataSet(sb.ToString(), values, "");
        }
        #endregion
        #region 取观众(主要用于BusinessPerson.listtable.aspx)

        #region 根据条件返回观众列表
        /// <summary>
        /// 根据条件返回观众列表
        /// </summary>
        /// <returns>观众集和</returns>
        public DataSet GetListByActor()
        {
            // Same filter set as GetListByPerson, but PersonJoin is paired with Actor instead of
            // Person, so the result carries actor name and code columns.
            StringBuilder sb = new StringBuilder();

            sb.Append("select  ");
            // AtrID is selected from both aj and pj, and AtrCode is given the alias
            // ActorActorCode, so callers reading by column name must allow for the repeated AtrID.
            sb.Append("	aj.AtrID, aj.AtrName, aj.AtrCode AS ActorActorCode, pj.PsjID,pj.PsnID,pj.PsjName,pj.PsjFirstEName,pj.PsjLastEName,pj.PsjGender,pj.PsjComName,pj.PsjComEName,pj.PsjTrade,pj.PsjLevel,pj.PsjType,pj.PsjCountryCode,pj.PsjCityCode,pj.PsjContinent,pj.PsjCountry,pj.PsjArea,pj.PsjProvince,pj.PsjCity,pj.PsjDistrict,pj.PsjWebUrl,pj.PsjEmail,pj.PsjEmail1,pj.PsjAddress,pj.PsjEAddress,pj.PsjMobile,pj.PsjMobile1,pj.PsjTel,pj.PsjTel1,pj.PsjTel2,pj.PsjFax,pj.PsjFax1,pj.PsjFax2,pj.PsjJoinType,pj.PsjZipCode,pj.PsjRank,pj.PsjERank,pj.PsjDept,pj.PsjEDept,pj.PsjUnifyRank,pj.PsjUnifyDept,pj.PsjIDCard,pj.PsjRemark,pj.PsjExtField1,pj.PsjExtField2,pj.CreatorID,pj.ModifierID,pj.DeleterID,pj.PsjGroup,pj.PsjQuality,pj.PsjSource,pj.PsjPreExhID,pj.PsjRestDay,pj.PsjRestTime,pj.PsjVisibility,pj.PsjVisitorCard,pj.PsjAnswer,pj.PsjComTradeKey1,pj.PsjComTradeKey2,pj.PsjComNameKey,pj.PsjComCityKey,pj.PsjComModelKey,pj.PsjSysState, Convert(Char(10),pj.PsjCreateTime,120) as PsjCreateTime,pj.PsjIfTreatKey,pj.PsjIfTreatRepeat,pj.PsjIfTreatCom,pj.ComID,pj.AtrID,pj.PsjVoucherType,pj.PsjVoucherID,PsjFlag");
            // Here PsjVoucherID is matched to Actor.AtrCode, not to an ID column, so PersonJoin
            // rows whose voucher ID holds no actor code are dropped.
            sb.Append(" FROM PersonJoin pj INNER JOIN Actor aj ON pj.PsjVoucherID = aj.AtrCode");
            sb.Append(" where  1=1 ");
            List<object> values = new List<object>();

            // The filters repeat GetListByPerson one for one; PsjFlag is simply checked at a
            // different point, which leaves the AND conditions unchanged. A change to one method's
            // filters has to be copied to the other.
            if (this.PsjID != null)
            {
                sb.Append("	and pj.PsjID = '" + EscapeSql(this.PsjID) + "'	");
            }
            if (this.PsnID != null)
            {
                sb.Append(" and pj.PsnID = " + DbAutoUtil.Param(values, this.PsnID));
            }
            if (this.PsjName != null)
            {
                sb.Append("	and pj.PsjName = '" + EscapeSql(this.PsjName) + "'	");
            }
            if (this.PsjFirstEName != null)
            {
                sb.Append("	and pj.PsjFirstEName = '" + EscapeSql(this.PsjFirstEName) + "'	");
            }
            if (this.PsjLastEName != null)
            {
                sb.Append("	and pj.PsjLastEName = '" + EscapeSql(this.PsjLastEName) + "'	");
            }
            if (this.PsjGender != null)
            {
                sb.Append("	and pj.PsjGender = '" + EscapeSql(this.PsjGender) + "'	");
            }
            if (this.PsjComName != null)
            {
                sb.Append("	and pj.PsjComName = '" + EscapeSql(this.PsjComName) + "'	");
            }
            if (this.PsjComEName != null)
            {
                sb.Append("	and pj.PsjComEName = '" + EscapeSql(this.PsjComEName) + "'	");
            }
            if (this.PsjTrade != null)
            {
                sb.Append("	and pj.PsjTrade = '" + EscapeSql(this.PsjTrade) + "'	");
            }
            if (this.PsjLevel != null)
            {
                sb.Append("	and pj.PsjLevel in(" + DbAutoUtil.Param(values, this.PsjLevel) + ")	");
            }
            if (this.PsjType != null)
            {
                sb.Append("	and pj.PsjType = '" + EscapeSql(this.PsjType) + "'	");
            }
            if (this.PsjCountryCode != null)
            {
                sb.Append("	and pj.PsjCountryCode = '" + EscapeSql(this.PsjCountryCode) + "'	");
            }
            if (this.PsjCityCode != null)
            {
                sb.Append("	and pj.PsjCityCode = '" + EscapeSql(this.PsjCityCode) + "'	");
            }
            if (this.PsjContinent != null)
            {
                sb.Append("	and pj.PsjContinent = '" + EscapeSql(this.PsjContinent) + "'	");
            }
            if (this.PsjCountry != null)
            {
                sb.Append("	and pj.PsjCountry = '" + EscapeSql(this.PsjCountry) + "'	");
            }
            if (this.PsjArea != null)
            {
                sb.Append("	and pj.PsjArea in(" + DbAutoUtil.ParamList(values, this.PsjArea) + ")	");
            }
            if (this.PsjProvince != null)
            {
                sb.Append("	and pj.PsjProvince in(" + DbAutoUtil.ParamList(values, this.PsjProvince) + ")	");
            }
            if (this.PsjCity != null)
            {
                sb.Append("	and pj.PsjCity in(" + DbAutoUtil.ParamList(values, this.PsjCity) + ")	");
            }
            if (this.PsjDistrict != null)
            {
                sb.Append("	and pj.PsjDistrict = '" + EscapeSql(this.PsjDistrict) + "'	");
            }
            if (this.PsjWebUrl != null)
            {
                sb.Append("	and pj.PsjWebUrl = '" + EscapeSql(this.PsjWebUrl) + "'	");
            }
            if (this.PsjEmail != null)
            {
                sb.Append("	and pj.PsjEmail = '" + EscapeSql(this.PsjEmail) + "'	");
            }
            if (this.PsjEmail1 != null)
            {
                sb.Append("	and pj.PsjEmail1 = '" + EscapeSql(this.PsjEmail1) + "'	");
            }
            if (this.PsjAddress != null)
            {
                sb.Append("	and pj.PsjAddress = '" + EscapeSql(this.PsjAddress) + "'	");
            }
            if (this.PsjEAddress != null)
            {
                sb.Append("	and pj.PsjEAddress = '" + EscapeSql(this.PsjEAddress) + "'	");
            }
            if (this.PsjMobile != null)
            {
                sb.Append("	and pj.PsjMobile = '" + EscapeSql(this.PsjMobile) + "'	");
            }
            if (this.PsjMobile1 != null)
            {
                sb.Append("	and pj.PsjMobile1 = '" + EscapeSql(this.PsjMobile1) + "'	");
            }
            if (this.PsjTel != null)
            {
                sb.Append("	and pj.PsjTel = '" + EscapeSql(this.PsjTel) + "'	");
            }
            if (this.PsjTel1 != null)
            {
                sb.Append("	and pj.PsjTel1 = '" + EscapeSql(this.PsjTel1) + "'	");
            }
            if (this.PsjTel2 != null)
            {
                sb.Append("	and pj.PsjTel2 = '" + EscapeSql(this.PsjTel2) + "'	");
            }
            if (this.PsjFax != null)
            {
                sb.Append("	and pj.PsjFax = '" + EscapeSql(this.PsjFax) + "'	");
            }
            if (this.PsjFax1 != null)
            {
                sb.Append("	and pj.PsjFax1 = '" + EscapeSql(this.PsjFax1) + "'	");
            }
            if (this.PsjFax2 != null)
            {
                sb.Append("	and pj.PsjFax2 = '" + EscapeSql(this.PsjFax2) + "'	");
            }
            if (this.PsjJoinType != null)
            {
                sb.Append("	and pj.PsjJoinType = '" + EscapeSql(this.PsjJoinType) + "'	");
            }
            if (this.PsjZipCode != null)
            {
                sb.Append("	and pj.PsjZipCode = '" + EscapeSql(this.PsjZipCode) + "'	");
            }
            if (this.PsjRank != null)
            {
                sb.Append("	and pj.PsjRank = '" + EscapeSql(this.PsjRank) + "'	");
            }
            if (this.PsjERank != null)
            {
                sb.Append("	and pj.PsjERank = '" + EscapeSql(this.PsjERank) + "'	");
            }
            if (this.PsjDept != null)
            {
                sb.Append("	and pj.PsjDept = '" + EscapeSql(this.PsjDept) + "'	");
            }
            if (this.PsjEDept != null)
            {
                sb.Append("	and pj.PsjEDept = '" + EscapeSql(this.PsjEDept) + "'	");
            }
            if (this.PsjUnifyRank != null)
            {
                sb.Append("	and pj.PsjUnifyRank = '" + EscapeSql(this.PsjUnifyRank) + "'	");
            }
            if (this.PsjUnifyDept != null)
            {
                sb.Append("	and pj.PsjUnifyDept = '" + EscapeSql(this.PsjUnifyDept) + "'	");
            }
            if (this.PsjIDCard != null)
            {
                sb.Append("	and pj.PsjIDCard = '" + EscapeSql(this.PsjIDCard) + "'	");
            }
            if (this.PsjFlag != null)
            {
                sb.Append(" and PsjFlag='" + EscapeSql(this.PsjFlag) + "'");
            }
            if (this.PsjRemark != null)
            {
                sb.Append("	and pj.PsjRemark = '" + EscapeSql(this.PsjRemark) + "'	");
            }
            if (this.PsjExtField1 != null)
            {
                sb.Append("	and pj.PsjExtField1 = '" + EscapeSql(this.PsjExtField1) + "'	");
            }
            if (this.PsjExtField2 != null)
            {
                sb.Append("	and pj.PsjExtField2 = '" + EscapeSql(this.PsjExtField2) + "'	");
            }
            if (this.CreatorID != null)
            {
                sb.Append("	and pj.CreatorID = '" + EscapeSql(this.CreatorID) + "'	");
            }
            if (this.ModifierID != null)
            {
                sb.Append("	and pj.ModifierID = '" + EscapeSql(this.ModifierID) + "'	");
            }
            if (this.DeleterID != null)
            {
                sb.Append("	and pj.DeleterID = '" + EscapeSql(this.DeleterID) + "'	");
            }
            if (this.PsjGroup != null)
            {
                sb.Append("	and pj.PsjGroup = '" + EscapeSql(this.PsjGroup) + "'	");
            }
            if (this.PsjQuality != null)
            {
                sb.Append("	and pj.PsjQuality = '" + EscapeSql(this.PsjQuality) + "'	");
            }
            if (this.PsjSource != null)
            {
                sb.Append("	and pj.PsjSource = '" + EscapeSql(this.PsjSource) + "'	");
            }
            if (this.PsjPreExhID != null)
            {
                sb.Append("	and pj.PsjPreExhID = '" + EscapeSql(this.PsjPreExhID) + "'	");
            }
            if (this.PsjRestDay != null)
            {
                sb.Append("	and pj.PsjRestDay = '" + EscapeSql(this.PsjRestDay) + "'	");
            }
            if (this.PsjRestTime != null)
            {
                sb.Append("	and pj.PsjRestTime = '" + EscapeSql(this.PsjRestTime) + "'	");
            }
            if (this.PsjVisibility != null)
            {
                sb.Append("	and pj.PsjVisibility = '" + EscapeSql(this.PsjVisibility) + "'	");
            }
            if (this.PsjVisitorCard != null)
            {
                sb.Append("	and pj.PsjVisitorCard = '" + EscapeSql(this.PsjVisitorCard) + "'	");
            }

            if (this.PsjAnswer != null)
            {
                sb.Append("	and pj.PsjAnswer = '" + EscapeSql(this.PsjAnswer) + "'	");
            }
            if (this.PsjComTradeKey1 != null)
            {
                sb.Append("	and pj.PsjComTradeKey1 = '" + EscapeSql(this.PsjComTradeKey1) + "'	");
            }
            if (this.PsjComTradeKey2 != null)
            {
                sb.Append("	and pj.PsjComTradeKey2 = '" + EscapeSql(this.PsjComTradeKey2) + "'	");
            }
            if (this.PsjComNameKey != null)
            {
                sb.Append("	and pj.PsjComNameKey = '" + EscapeSql(this.PsjComNameKey) + "'	");
            }
            if (this.PsjComCityKey != null)
            {
                sb.Append("	and pj.PsjComCityKey = '" + EscapeSql(this.PsjComCityKey) + "'	");
            }
            if (this.PsjComModelKey != null)
            {
                sb.Append("	and pj.PsjComModelKey = '" + EscapeSql(this.PsjComModelKey) + "'	");
            }
            if (this.PsjSysState != null)
            {
                sb.Append("	and pj.PsjSysState = '" + EscapeSql(this.PsjSysState) + "'	");
            }
            if (this.PsjCreateTime != null)
            {
                sb.Append("	and pj.PsjCreateTime = '" + EscapeSql(this.PsjCreateTime) + "'	");
            }
            if (this.PsjIfTreatKey != null)
            {
                sb.Append("	and pj.PsjIfTreatKey = '" + EscapeSql(this.PsjIfTreatKey) + "'	");
            }
            if (this.PsjIfTreatRepeat != null)
            {
                sb.Append("	and pj.PsjIfTreatRepeat = '" + EscapeSql(this.PsjIfTreatRepeat) + "'	");
            }
            if (this.PsjIfTreatCom != null)
            {
                sb.Append("	and pj.PsjIfTreatCom = '" + EscapeSql(this.PsjIfTreatCom) + "'	");
            }
            if (this.ComID != null)
            {
                sb.Append("	and pj.ComID = '" + EscapeSql(this.ComID) + "'	");
            }
            if (this.AtrID != null)
            {
                // This filters on the join record's AtrID, not on aj.AtrID, even though both
                // appear in the select list.
                sb.Append("	and pj.AtrID = '" + EscapeSql(this.AtrID) + "'	");
            }
            if (this.PsjVoucherType != null)
            {
                sb.Append("and pj.PsjVoucherType = '" + EscapeSql(this.PsjVoucherType) + "'");
            }
            if (this.PsjVoucherID != null)
            {
                sb.Append(" and pj.PsjVoucherID = '" + EscapeSql(this.PsjVoucherID) + "'");
            }

            // Runs the built text with the collected values exactly as GetListByPerson does.
            return DbAutoUtil.ExecuteDataSet(sb.ToString(), values, "");
        }
        #endregion

        #endregion
 

        //从Person中取出观众信息
        public void GetInfoFromPerson(TPerson objPsn)
        {
            // Overwrites this object's properties with the matching TPerson values, including
            // nulls, so afterwards GetListByPerson or GetListByActor would filter on every
            // non-null copied value; a null objPsn throws NullReferenceException on this first
            // read.
            this.PsnID = objPsn.PsnID;
            this.PsjName = objPsn.PsnName;
            this.PsjFirstEName = objPsn.PsnFirstEName;
            this.PsjLastEName = objPsn.PsnLastEName;
            this.PsjGender = objPsn.PsnGender;
            this.PsjComName = objPsn.PsnComName;
            this.PsjComEName = objPsn.PsnComEName;
            this.PsjTrade = objPsn.PsnTrade;
            this.PsjLevel = objPsn.PsnLevel;
            this.PsjType = objPsn.PsnType;
            this.PsjCountryCode = objPsn.PsnCountryCode;
            this.PsjCityCode = objPsn.PsnCityCode;
            this.PsjContinent = objPsn.PsnContinent;
            this.PsjCountry = objPsn.PsnCountry;
            this.PsjArea = objPsn.PsnArea;
            this.PsjProvince = objPsn.PsnProvince;
            this.PsjCity = objPsn.PsnCity;
            this.PsjDistrict = objPsn.PsnDistrict;
            this.PsjWebUrl = objPsn.PsnWebUrl;
            this.PsjEmail = objPsn.PsnEmail;
            this.PsjEmail1 = objPsn.PsnEmail1;
            this.PsjAddress = objPsn.PsnAddress;
            this.PsjEAddress = objPsn.PsnEAddress;
            // The TPerson members for the second to fourth English addresses are spelled
            // PsnEaddress2 to PsnEaddress4, with a lowercase a, unlike PsnEAddress.
            this.PsjEAddress2 = objPsn.PsnEaddress2;
            this.PsjEAddress3 = objPsn.PsnEaddress3;
            this.PsjEAddress4 = objPsn.PsnEaddress4;
            this.PsjMobile = objPsn.PsnMobile;
            this.PsjMobile1 = objPsn.PsnMobile1;
            this.PsjTel = objPsn.PsnTel;
            this.PsjTel1 = objPsn.PsnTel1;
            this.PsjTel2 = objPsn.PsnTel2;
            this.PsjFax = objPsn.PsnFax;
            this.PsjFax1 = objPsn.PsnFax1;
            this.PsjFax2 = objPsn.PsnFax2;
            // PsjOtherLinkInfo and the extra English addresses are copied here, but neither list
            // method selects or filters on them.
            this.PsjOtherLinkInfo = objPsn.PsnOtherLinkInfo;
            this.PsjZipCode = objPsn.PsnZipCode;
            this.PsjRank = objPsn.PsnRank;                  
            this.PsjERank = objPsn.PsnERank;               
            this.PsjDept = objPsn.PsnDept;                 
            this.PsjEDept = objPsn.PsnEDept;               
            this.PsjUnifyRank = objPsn.PsnUnifyRank;        
            this.PsjUnifyDept = objPsn.PsnUnifyDept;   
            this.PsjIDCard = objPsn.PsnIDCard;
            this.PsjExtField1 = objPsn.PsnExtField1;
            this.PsjExtField2 = objPsn.PsnExtField2;
            this.PsjQuality = objPsn.PsnQuality;
            this.PsjVisibility = objPsn.PsnVisibility;
            this.PsjComTradeKey1 = objPsn.PsnComTradeKey1;
            this.PsjComTradeKey2 = objPsn.PsnComTradeKey2;
            this.PsjComNameKey = objPsn.PsnComNameKey;
            this.PsjComCityKey = objPsn.PsnComCityKey;
            this.PsjComModelKey = objPsn.PsnComModelKey;

            // Only two of the treatment flags are copied; PsjIfTreatRepeat, like PsjID, the group,
            // source, exhibition, voucher and flag fields, keeps whatever value it had before this
            // call.
            this.PsjIfTreatKey = objPsn.PsnIfTreatKey;
            this.PsjIfTreatCom = objPsn.PsnIfTreatCom;

            this.ComID =objPsn.ComID;
        }
        /// <summary>
        /// 取该展会下的所有参团名称
        /// </summary>
        /// <param name="strExhID"></param>
        /// <returns></returns>
        public static DataSet GetImportGroup(string strExhID, bool IsAll)
        {
            // Returns the distinct non-empty PsjGroup values, optionally limited to given
            // exhibitions or to recent rows.
            StringBuilder sb = new StringBuilder();
            sb.Append(" select distinct(PsjGroup) as PsjGroup from PersonJoin ");
            // The <> tests also drop rows whose PsjGroup or PsjSource is NULL, because a
            // comparison with NULL is never true in SQL.
            sb.Append(" where PsjGroup<>'' and PsjSource<>'呼叫中心'");
            // When IsAll is true, strExhID is ignored and every group that passes the filter above
            // is returned.
            if (!IsAll)
            {
                // An empty strExhID switches to a time window instead of an exhibition filter; a
                // null strExhID is not equal to "" and so takes the else branch.
                if (strExhID == "")
                {
                    // datediff(d) counts day boundaries crossed, so a row created 89 days back
                    // gives 89 and is kept, while one 90 days back gives 90 and is left out.
                    sb.Append(" and datediff(d,psjcreatetime,getdate())<90 ");
                }
                else
                {
                    // strExhID is inserted as raw SQL between the parentheses, so the caller must
                    // pass a list already in SQL form, such as 12,15 for numeric IDs.
                    sb.Append(" and PsjPreExhID in (" + strExhID + ") ");
                }
            }

            // SqlHelper.ExecuteDataset runs the text with no parameters, unlike the list methods
            // above.
            return SqlHelper.ExecuteDataset(sb.ToString());

        }/// <summary>
        /// 取该展会下的所有参团名称
        /// </summary>
        /// <param name="strExhID"></param>
        /// <returns></returns>
        public static DataSet GetImportGroupDetailList(string strExhID, string beginTime, string endTime)
        {
            // Returns one row per group with its first creation day and a creator name, optionally
            // limited by exhibition and by a creation-date range.
            StringBuilder sb = new StringBuilder();
            // GroupValue repeats PsjGroup as a second column. CreatorName looks up the smallest
            // CreatorID in the group, which need not be the creator of the earliest row, and style
            // 111 formats the earliest PsjCreateTime as yyyy/mm/dd.
            sb.Append(" select PsjGroup,GroupValue=PsjGroup," +
                "CreatorName=(select StfName from Stuff where StfID=min(CreatorID)),CreateTime=convert(varchar(12),min(PsjCreateTime),111) from PersonJoin  ");
            sb.Append(" where PsjGroup<>'' and PsjSource<>'呼叫中心'");
            // Trim is called before any check, so a null strExhID, beginTime or endTime throws
            // NullReferenceException rather than being skipped like an empty one.
            if (strExhID.Trim() != "")
            {
                sb.Append(" and PsjPreExhID in (" + strExhID + ") ");
            }
            if (beginTime.Trim() != "")
            {
                // Convert.ToDateTime parses with the current culture and throws FormatException on
                // text it cannot read; the parsed value is then written back as a
                // culture-formatted short date string.
                DateTime begin = Convert.ToDateTime(beginTime);
                sb.Append(" and PsjCreateTime>='" + begin.ToShortDateString() + "'");
            }
            if (endTime.Trim() != "")
            {
                DateTime end = Convert.ToDateTime(endTime);
                // Adding one day and using < makes the end date inclusive: an endTime on day D
                // keeps every row up to just before midnight at the start of D+1.
                sb.Append(" and PsjCreateTime<'" + end.AddDays(1).ToShortDateString() + "'");
            }
            // Grouping is required by the min() aggregates in the select list; without it the
            // query would not compile.
            sb.Append(" group by PsjGroup");
            // Each group appears once, and the where filters apply before grouping, so min() sees
            // only the rows in range.
            return SqlHelper.ExecuteDataset(sb.ToString());
        }/// <summary>
        /// 取该展会下的所有参团名称
        /// </summary>
        /// <param name="strExhID"></param>
        /// <returns></returns>
        public static DataSet GetImportGroup(string strExhID, string beginTime, string endTime)
        {
            // Unlike the IsAll overload, this one always applies the exhibition filter and also
            // drops rows whose PsjJoinType is '展商'.
            StringBuilder sb = new StringBuilder();
            sb.Append(" select distinct(PsjGroup) as PsjGroup from PersonJoin ");
            sb.Append(" where PsjGroup<>'' and PsjSource<>'呼叫中心' and PsjJoinType<>'展商'");
            // The exhibition list is applied with no empty check, so an empty strExhID yields an
            // empty in() list in the SQL text.
            sb.Append(" and PsjPreExhID in (" + strExhID + ") ");
            // The date range works as in GetImportGroupDetailList: an inclusive start date and an
            // end date pushed forward one day for a < comparison.
            if (beginTime.Trim() != "")
            {
                DateTime begin = Convert.ToDateTime(beginTime);
                sb.Append(" and PsjCreateTime>='" + begin.ToShortDateString() + "'");
            }
            if (endTime.Trim() != "")
            {
                DateTime end = Convert.ToDateTime(endTime);
                sb.Append(" and PsjCreateTime<'" + end.AddDays(1).ToShortDateString() + "'");
            }
            // Returns only the distinct group names, without the creator or date columns that the
            // detail list adds.
            return SqlHelper.ExecuteDataset(sb.ToString());
        }
    }
}
