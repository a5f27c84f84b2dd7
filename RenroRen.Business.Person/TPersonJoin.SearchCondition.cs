/*
 * Builds the text of a SELECT over PersonJoin from whichever filter properties of the current
 * instance are non-null, then ends it with an ORDER BY picked from Mode and Order. Single values
 * are escaped through SqlText, and comma-separated list values go through SqlInList, which throws
 * ArgumentException rather than return anything that is not a list of quoted strings or numbers.
 * When Mode and Order are both set, the method may write the sort column into TempStr and rewrites
 * Order to Desc or Asc, so those properties change after a call. The returned builder keeps a
 * literal {0} just before the ORDER BY clause.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using System.Data.SqlClient;
using CommonBasic.Common;

namespace RenroRen.Business.Person
{
    public partial class TPersonJoin : Entity
    {
        #region 获得查询条件
        /// <summary>
        /// 获得查询条件
        /// </summary>
        private StringBuilder GetSearchCondition()
        {

            StringBuilder sbCon = new StringBuilder();
            sbCon.Append("select  ");
            // psjname falls back to first and last English names joined by a space when the stored
            // name has length 0. PsjCreateTime is cut to the first ten characters of style 120,
            // which is the yyyy-mm-dd part, so callers see a date string rather than a datetime.
            sbCon.Append("	PsjID,PsnID,(case when len(psjname)=0 then PsjFirstEName+' '+PsjLastEName else psjname end ) as psjname,PsjFirstEName,PsjLastEName,PsjGender,PsjComName,PsjComEName,PsjTrade,PsjLevel,PsjType,PsjCountryCode,PsjCityCode,PsjContinent,PsjCountry,PsjArea,PsjProvince,PsjCity,PsjDistrict,PsjWebUrl,PsjEmail,PsjEmail1,PsjAddress,PsjEAddress,PsjMobile,PsjMobile1,PsjTel,PsjTel1,PsjTel2,PsjFax,PsjFax1,PsjFax2,PsjJoinType,PsjZipCode,PsjRank,PsjERank,PsjDept,PsjEDept,PsjUnifyRank,PsjUnifyDept,PsjIDCard,PsjRemark,PsjExtField1,PsjExtField2,CreatorID,ModifierID,DeleterID,PsjGroup,PsjQuality,PsjSource,PsjPreExhID,PsjRestDay,PsjRestTime,PsjVisibility,PsjVisitorCard,PsjAnswer,PsjComTradeKey1,PsjComTradeKey2,PsjComNameKey,PsjComCityKey,PsjComModelKey,PsjSysState, Convert(Char(10),PsjCreateTime,120) as PsjCreateTime,PsjIfTreatKey,PsjIfTreatRepeat,PsjIfTreatCom,ComID,AtrID,PsjVoucherType,PsjVoucherID,PsjInviteCode,PsjFlag");
            // AtyCount is a correlated subquery per row: it counts applications whose activity
            // belongs to the exhibition in the row's PsjPreExhID and whose AtaSourceID is the
            // row's PsnID, limited by the fixed source, object and status literals.
            sbCon.Append(",AtyCount=(select count(*) from Activity aty inner join ActivityApply ata on aty.AtyID=ata.AtyID "
                                  + " where ExhID=PsjPreExhID "
                                  + " and AtySource='主办' and AtyObj='观众' and AtyStatus='已审核' "
                                  + " and AtaSource='观众' and AtaSourceID=PsnID )");
            sbCon.Append(" from PersonJoin");
            // The always-true 1=1 lets every optional filter below begin with " and" without
            // tracking whether it is the first condition.
            sbCon.Append(" where  1=1 ");

            #region 可见性过滤

            // A null or empty PsjVisibility adds no filter at all.
            if (PsjVisibility != null)
            {
                if (PsjVisibility != "")
                {
                    // "0" selects rows whose visibility column is null or empty, since isnull maps
                    // null to '' first.
                    if (PsjVisibility == "0")
                    {
                        sbCon.Append(" and isnull(PsjVisibility,'') = '' ");
                    }
                    else
                    {
                        // Any other value is matched as a token wrapped in semicolons; for example
                        // "3" builds like '%;3;%', which matches a stored ";1;3;" but not ";13;".
                        sbCon.Append(" and isnull(PsjVisibility,'') like '%;" + SqlText(PsjVisibility) + ";%' ");
                    }
                }
            }
            #endregion

            if (PsjID != null)
            {
                sbCon.Append("	and PsjID = '" + SqlText(PsjID) + "'	");
            }
            if (PsnID != null)
            {
                // PsnID is turned into text and must already be a valid SQL list such as 5,7 or
                // '5','7'; anything else makes SqlInList throw.
                sbCon.Append(" and PsnID in (" + SqlInList(Convert.ToString(PsnID)) + ")");
            }
            if (PsjName != null)
            {
                // PsjName and PsjComName are substring matches with % on both sides; most other
                // text filters are exact equality.
                sbCon.Append("	and PsjName like '%" + SqlText(PsjName) + "%'	");
            }
            if (PsjFirstEName != null)
            {
                sbCon.Append("	and PsjFirstEName = '" + SqlText(PsjFirstEName) + "'	");
            }
            if (PsjLastEName != null)
            {
                sbCon.Append("	and PsjLastEName = '" + SqlText(PsjLastEName) + "'	");
            }
            if (PsjGender != null)
            {
                sbCon.Append("	and PsjGender = '" + SqlText(PsjGender) + "'	");
            }
            if (PsjComName != null)
            {
                sbCon.Append("	and PsjComName like '%" + SqlText(PsjComName) + "%'	");
            }
            if (PsjComEName != null)
            {
                sbCon.Append("	and PsjComEName = '" + SqlText(PsjComEName) + "'	");
            }
            if (PsjTrade != null)
            {
                sbCon.Append("	and PsjTrade = '" + SqlText(PsjTrade) + "'	");
            }
            if (PsjLevel != null)
            {
                // PsjLevel is wrapped in quotes before validation, so "A" becomes 'A', and "A','B"
                // becomes 'A','B' and filters on two levels. A value with a lone quote fails the
                // pattern and throws.
                sbCon.Append("	and PsjLevel in(" + SqlInList("'" + PsjLevel + "'") + ")	");
            }
            if (PsjType != null)
            {
                sbCon.Append("	and PsjType = '" + SqlText(PsjType) + "'	");
            }
            if (PsjCountryCode != null)
            {
                sbCon.Append("	and PsjCountryCode = '" + SqlText(PsjCountryCode) + "'	");
            }
            if (PsjCityCode != null)
            {
                sbCon.Append("	and PsjCityCode = '" + SqlText(PsjCityCode) + "'	");
            }
            if (PsjContinent != null)
            {
                sbCon.Append("	and PsjContinent = '" + SqlText(PsjContinent) + "'	");
            }
            if (PsjCountry != null)
            {
                sbCon.Append("	and PsjCountry = '" + SqlText(PsjCountry) + "'	");
            }
            if (PsjArea != null)
            {
                // PsjArea, PsjProvince and PsjCity must be supplied already formatted as SQL
                // lists, for example 'East','West'.
                sbCon.Append("	and PsjArea in(" + SqlInList(PsjArea) + ")	");
            }
            if (PsjProvince != null)
            {
                sbCon.Append("	and PsjProvince in(" + SqlInList(PsjProvince) + ")	");
            }
            if (PsjCity != null)
            {
                sbCon.Append("	and PsjCity in(" + SqlInList(PsjCity) + ")	");
            }
            if (PsjDistrict != null)
            {
                sbCon.Append("	and PsjDistrict = '" + SqlText(PsjDistrict) + "'	");
            }
            if (PsjWebUrl != null)
            {
                sbCon.Append("	and PsjWebUrl = '" + SqlText(PsjWebUrl) + "'	");
            }
            if (PsjEmail != null)
            {
                sbCon.Append("	and PsjEmail = '" + SqlText(PsjEmail) + "'	");
            }
            if (PsjEmail1 != null)
            {
                sbCon.Append("	and PsjEmail1 = '" + SqlText(PsjEmail1) + "'	");
            }
            if (PsjAddress != null)
            {
                sbCon.Append("	and PsjAddress = '" + SqlText(PsjAddress) + "'	");
            }
            if (PsjEAddress != null)
            {
                sbCon.Append("	and PsjEAddress = '" + SqlText(PsjEAddress) + "'	");
            }
            if (PsjMobile != null)
            {
                sbCon.Append("	and PsjMobile = '" + SqlText(PsjMobile) + "'	");
            }
            if (PsjMobile1 != null)
            {
                sbCon.Append("	and PsjMobile1 = '" + SqlText(PsjMobile1) + "'	");
            }
            if (PsjTel != null)
            {
                sbCon.Append("	and PsjTel = '" + SqlText(PsjTel) + "'	");
            }
            if (PsjTel1 != null)
            {
                sbCon.Append("	and PsjTel1 = '" + SqlText(PsjTel1) + "'	");
            }
            if (PsjTel2 != null)
            {
                sbCon.Append("	and PsjTel2 = '" + SqlText(PsjTel2) + "'	");
            }
            if (PsjFax != null)
            {
                sbCon.Append("	and PsjFax = '" + SqlText(PsjFax) + "'	");
            }
            if (PsjFax1 != null)
            {
                sbCon.Append("	and PsjFax1 = '" + SqlText(PsjFax1) + "'	");
            }
            if (PsjFax2 != null)
            {
                sbCon.Append("	and PsjFax2 = '" + SqlText(PsjFax2) + "'	");
            }
            if (PsjJoinType != null)
            {
                sbCon.Append("	and PsjJoinType = '" + SqlText(PsjJoinType) + "'	");
            }
            if (PsjZipCode != null)
            {
                sbCon.Append("	and PsjZipCode = '" + SqlText(PsjZipCode) + "'	");
            }
            if (PsjRank != null)
            {
                sbCon.Append("	and PsjRank = '" + SqlText(PsjRank) + "'	");
            }
            if (PsjERank != null)
            {
                sbCon.Append("	and PsjERank = '" + SqlText(PsjERank) + "'	");
            }
            if (PsjDept != null)
            {
                sbCon.Append("	and PsjDept = '" + SqlText(PsjDept) + "'	");
            }
            if (PsjEDept != null)
            {
                sbCon.Append("	and PsjEDept = '" + SqlText(PsjEDept) + "'	");
            }
            if (PsjUnifyRank != null)
            {
                sbCon.Append("	and PsjUnifyRank = '" + SqlText(PsjUnifyRank) + "'	");
            }
            if (PsjUnifyDept != null)
            {
                sbCon.Append("	and PsjUnifyDept = '" + SqlText(PsjUnifyDept) + "'	");
            }
            if (PsjIDCard != null)
            {
                sbCon.Append("	and PsjIDCard = '" + SqlText(PsjIDCard) + "'	");
            }
            if (PsjRemark != null)
            {
                sbCon.Append("	and PsjRemark = '" + SqlText(PsjRemark) + "'	");
            }
            if (PsjExtField1 != null)
            {
                sbCon.Append("	and PsjExtField1 = '" + SqlText(PsjExtField1) + "'	");
            }
            if (PsjExtField2 != null)
            {
                sbCon.Append("	and PsjExtField2 = '" + SqlText(PsjExtField2) + "'	");
            }
            if (CreatorID != null)
            {
                sbCon.Append("	and CreatorID = '" + SqlText(CreatorID) + "'	");
            }
            if (ModifierID != null)
            {
                sbCon.Append("	and ModifierID = '" + SqlText(ModifierID) + "'	");
            }
            if (DeleterID != null)
            {
                sbCon.Append("	and DeleterID = '" + SqlText(DeleterID) + "'	");
            }
            if (PsjGroup != null)
            {
                sbCon.Append("	and PsjGroup = '" + SqlText(PsjGroup) + "'	");
            }
            if (PsjQuality != null)
            {
                sbCon.Append("	and PsjQuality = '" + SqlText(PsjQuality) + "'	");
            }
            if (PsjSource != null)
            {
                sbCon.Append("	and PsjSource = '" + SqlText(PsjSource) + "'	");
            }
            if (PsjPreExhID != null)
            {
                sbCon.Append("	and PsjPreExhID = '" + SqlText(PsjPreExhID) + "'	");
            }
            if (PsjRestDay != null)
            {
                sbCon.Append("	and PsjRestDay = '" + SqlText(PsjRestDay) + "'	");
            }
            if (PsjRestTime != null)
            {
                sbCon.Append("	and PsjRestTime = '" + SqlText(PsjRestTime) + "'	");
            }
            if (PsjVisitorCard != null)
            {
                sbCon.Append("	and PsjVisitorCard = '" + SqlText(PsjVisitorCard) + "'	");
            }
            if (PsjFlag != null)
            {
                sbCon.Append(" and PsjFlag='" + SqlText(PsjFlag) + "'");
            }

            if (PsjAnswer != null)
            {
                sbCon.Append("	and PsjAnswer = '" + SqlText(PsjAnswer) + "'	");
            }
            if (PsjComTradeKey1 != null)
            {
                sbCon.Append("	and PsjComTradeKey1 = '" + SqlText(PsjComTradeKey1) + "'	");
            }
            if (PsjComTradeKey2 != null)
            {
                sbCon.Append("	and PsjComTradeKey2 = '" + SqlText(PsjComTradeKey2) + "'	");
            }
            if (PsjComNameKey != null)
            {
                sbCon.Append("	and PsjComNameKey = '" + SqlText(PsjComNameKey) + "'	");
            }
            if (PsjComCityKey != null)
            {
                sbCon.Append("	and PsjComCityKey = '" + SqlText(PsjComCityKey) + "'	");
            }
            if (PsjComModelKey != null)
            {
                sbCon.Append("	and PsjComModelKey = '" + SqlText(PsjComModelKey) + "'	");
            }
            if (PsjSysState != null)
            {
                sbCon.Append("	and PsjSysState = '" + SqlText(PsjSysState) + "'	");
            }
            if (PsjCreateTime != null)
            {
                // This is an exact comparison against the stored value, unlike the inclusive range
                // below built from PsjCreateTime1 and PsjCreateTime2.
                sbCon.Append("	and PsjCreateTime = '" + SqlText(PsjCreateTime) + "'	");
            }
            if (PsjIfTreatKey != null)
            {
                sbCon.Append("	and PsjIfTreatKey = '" + SqlText(PsjIfTreatKey) + "'	");
            }
            if (PsjIfTreatRepeat != null)
            {
                sbCon.Append("	and PsjIfTreatRepeat = '" + SqlText(PsjIfTreatRepeat) + "'	");
            }
            if (PsjIfTreatCom != null)
            {
                sbCon.Append("	and PsjIfTreatCom = '" + SqlText(PsjIfTreatCom) + "'	");
            }
            if (ComID != null)
            {
                sbCon.Append("	and ComID = '" + SqlText(ComID) + "'	");
            }
            if (AtrID != null)
            {
                sbCon.Append("	and AtrID = '" + SqlText(AtrID) + "'	");
            }
            if (PsjVoucherType != null)
            {
                sbCon.Append("and PsjVoucherType = '" + SqlText(PsjVoucherType) + "'");
            }
            if (PsjVoucherID != null)
            {
                sbCon.Append(" and PsjVoucherID = '" + SqlText(PsjVoucherID) + "'");
            }
            if (PsjVisitorCard1 != null)
            {
                // PsjVisitorCard1 and PsjVisitorCard2 form an inclusive range, and either bound
                // may be set alone. Both are quoted, so the comparison uses the column's text or
                // converted ordering.
                sbCon.Append(" and PsjVisitorCard>='" + SqlText(PsjVisitorCard1) + "'");
            }
            if (PsjVisitorCard2 != null)
            {
                sbCon.Append(" and PsjVisitorCard<='" + SqlText(PsjVisitorCard2) + "'");
            }
            if (PsjCreateTime1 != null)
            {
                sbCon.Append(" and PsjCreateTime >= '" + SqlText(PsjCreateTime1) + "'");
            }
            if (PsjCreateTime2 != null)
            {
                sbCon.Append(" and PsjCreateTime <= '" + SqlText(PsjCreateTime2) + "'");
            }
            // A custom sort applies only when both Mode and Order are set. Otherwise the default
            // newest-first order is used.
            if (Mode != null && Order != null)
            {
                // Each of the four recognised Mode labels maps to one sort column, stored in
                // TempStr for the clause below.
                if (Mode == "卡号")
                    TempStr = "PsjVisitorCard";
                if (Mode == "注册时间")
                    TempStr = "PsjCreateTime";
                if (Mode == "单位")
                    TempStr = "PsjComName";
                if (Mode == "姓名")
                    TempStr = "PsjName";

                // The two recognised Order labels are first translated to Desc and Asc.
                if (Order == "降序")
                    Order = "Desc";
                if (Order == "升序")
                    Order = "Asc";
                // Anything that is not Desc in any letter case becomes Asc. For example "DESC"
                // stays as it is, while "down" or an unrecognised label becomes Asc, so only one
                // of the two keywords ever reaches the SQL.
                if (!string.Equals(Order, "Desc", StringComparison.OrdinalIgnoreCase))
                    Order = "Asc";
                // The literal {0} is placed before the ORDER BY in both branches, so the returned
                // builder is a format template rather than finished SQL.
                sbCon.Append(" {0} ");
                sbCon.Append(" order by " + TempStr + " " + Order);
            }
            else
            {
                sbCon.Append(" {0} ");
                sbCon.Append(" order by PsjCreateTime Desc");
            }
            return sbCon;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the surrounding SQL string literal;
        /// for example O'Neil becomes O''Neil. A null value throws, which is why every call site
        /// checks for null first.
        /// </summary>
        private static string SqlText(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// One list item is either a single-quoted string, optionally N-prefixed, in which an
        /// embedded quote must appear doubled, or a number with an optional minus sign and optional
        /// decimal part. Examples are 'a', N'x''y', 42 and -2.5.
        /// </summary>
        private const string SqlListItem = @"(?:N?'(?:[^']|'')*'|-?\d+(?:\.\d+)?)";

        /// <summary>
        /// The pattern is anchored with ^ and \z and needs at least one item, with optional
        /// whitespace around commas. An empty string therefore fails, while " 'a' , 3 " passes.
        /// </summary>
        private static readonly Regex SqlListPattern =
            new Regex(@"^\s*" + SqlListItem + @"\s*(?:,\s*" + SqlListItem + @"\s*)*\z");

        /// <summary>
        /// Returns the input unchanged when the whole string is a valid item list, so it is
        /// inserted into the IN clause as written. For example '1','2' passes, while 1;2 or an
        /// unterminated quote throws ArgumentException naming the value parameter.
        /// </summary>
        private static string SqlInList(string value)
        {
            if (value == null || !SqlListPattern.IsMatch(value))
                throw new ArgumentException("Value must be a list of quoted strings or numbers.", "value");
            return value;
        }

        #endregion

    }
}
