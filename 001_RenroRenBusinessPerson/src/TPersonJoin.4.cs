using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using CommonBasic.Data;
using CommonBasic.Common;

namespace RenroRen.Business.Person
{
    public class TPersonJoin : Entity
    {
        public string PsjID;//            varchar(50)  NOT NULL 入场观众ID（主键）
        public string PsnID;//            varchar(50)  NOT NULL 观众ID（外键）
        public string PsjName;//          varchar(20)  NOT NULL 姓名（冗余，默认同CRMPerson.Cpsn_Name）
        public string PsjFirstEName;//    varchar(50)      NULL 英文名
        public string PsjLastEName;//     varchar(50)      NULL 英文姓
        public string PsjGender;//        varchar(6)       NULL 性别
        public string PsjComName;//       varchar(50)      NULL 公司中文名
        public string PsjComEName;//      varchar(200)     NULL 公司英文名
        public string PsjTrade;//         varchar(50)      NULL 行业
        public string PsjLevel;//         varchar(50)      NULL 观众级别
        public string PsjType;//          varchar(2)       NULL 观众类型（外贸企业/生产企业/生产企业自营出口企业/个体户）
        public string PsjCountryCode;//   varchar(2)       NULL 国籍（区域码）
        public string PsjCityCode;//      varchar(6)       NULL 城市（区域码）
        public string PsjContinent;//     varchar(50)      NULL 洲别
        public string PsjCountry;//       varchar(50)      NULL 国家
        public string PsjArea;//          varchar(50)      NULL 地区 
        public string PsjProvince;//      varchar(50)      NULL  省份
        public string PsjCity;//          varchar(50)      NULL 城市
        public string PsjDistrict;//      varchar(50)      NULL 区县 
        public string PsjWebUrl;//        varchar(50)      NULL 站点
        public string PsjEmail;//         varchar(80)      NULL 电邮1
        public string PsjEmail1;//        varchar(80)      NULL 电邮2
        public string PsjAddress;//       varchar(250)     NULL 地址（必填项，用于“办理入场证”页面验证）
        public string PsjEAddress;//      varchar(200)     NULL 地址(英文)
        public string PsjMobile;//        varchar(50)      NULL 手机1
        public string PsjMobile1;//       varchar(50)      NULL 手机2
        public string PsjTel;//           varchar(50)      NULL 电话1
        public string PsjTel1;//          varchar(50)      NULL 电话2
        public string PsjTel2;//          varchar(50)      NULL 电话3
        public string PsjFax;//           varchar(50)      NULL 传真1
        public string PsjFax1;//          varchar(50)      NULL 传真2
        public string PsjFax2;//          varchar(50)      NULL 传真3
        public string PsjJoinType;//      varchar(2)       NULL 入场类型
        public string PsjZipCode;//       varchar(50)      NULL 邮编
        public string PsjRank;
        public string PsjERank;
        public string PsjDept;
        public string PsjEDept;
        public string PsjUnifyRank;
        public string PsjUnifyDept;
        public string PsjIDCard;
        public string PsjRemark;//        varchar(255)     NULL 备注
        public string PsjExtField1;//     varchar(30)      NULL 其他1
        public string PsjExtField2;//     varchar(30)      NULL 其他2
        public string CreatorID;//        varchar(50)      NULL 
        public string ModifierID;//       varchar(50)      NULL 
        public string DeleterID;//        varchar(50)      NULL 
        public string PsjGroup;//         varchar(12)      NULL 参团名称
        public string PsjQuality;//       varchar(20)      NULL 素质
        public string PsjSource;//        varchar(20)      NULL 来访渠道(记录观众来自哪个渠道)
        public string PsjPreExhID;//      varchar(50)      NULL 展会ID，用于邀请函办理人场证统计
        public string PsjRestDay;//       varchar(20)      NULL 预约开始分组
        public string PsjRestTime;//      varchar(20)      NULL 预约分组具体时间段
        public string PsjVisibility;//    varchar(20)      NULL 限制开放控制（用于标记个人、公司是否向第三方开放）
        public string PsjVisitorCard;//   varchar(20)      NULL 入场证种类
        public string PsjAnswer;//        varchar(255)     NULL 调查表情况
        public string PsjComTradeKey1;//  varchar(500)     NULL 公司主营产品值1
        public string PsjComTradeKey2;//  varchar(500)     NULL 公司主营产品值2
        public string PsjComNameKey;
        public string PsjComCityKey;
        public string PsjComModelKey;
        public string PsjSysState;
        public string PsjCreateTime;//    smalldatetime       NULL 创建时间
        public string PsjIfTreatKey;
        public string PsjIfTreatRepeat;
        public string PsjIfTreatCom;
        public string ComID;//            varchar(50)      NULL 展商ID
        public string AtrID;//            varchar(50)      NULL 观众类型ID（主键）
        public string PsjVoucherID;//     varchar(50)      NULL 入场观众凭证ID
        public string PsjVoucherType;//   varchar(2)       NULL 入场观众凭证类型：4-协会，6-代办机构,1-政府
        public string PsjFlag;// varchar(10)
        public string PsjEAddress2;
        public string PsjEAddress3;
        public string PsjEAddress4;

        private static string EscapeSql(string value)
        {
            return value.Replace("'", "''");
        }
        
        
        #region 取观众——从PersonJoin表取
        /// <summary>
        /// 根据条件返回观众列表
        /// </summary>
        /// <returns>观众集和</returns>
        public DataSet GetListByPerson()
        {
         StringBuilder sb = new StringBuilder();

            sb.Append("select  ");
            sb.Append("	p.PsnName,pj.PsjID,pj.PsnID,pj.PsjName,pj.PsjFirstEName,pj.PsjLastEName,pj.PsjGender,pj.PsjComName,pj.PsjComEName,pj.PsjTrade,pj.PsjLevel,pj.PsjType,pj.PsjCountryCode,pj.PsjCityCode,pj.PsjContinent,pj.PsjCountry,pj.PsjArea,pj.PsjProvince,pj.PsjCity,pj.PsjDistrict,pj.PsjWebUrl,pj.PsjEmail,pj.PsjEmail1,pj.PsjAddress,pj.PsjEAddress,pj.PsjMobile,pj.PsjMobile1,pj.PsjTel,pj.PsjTel1,pj.PsjTel2,pj.PsjFax,pj.PsjFax1,pj.PsjFax2,pj.PsjJoinType,pj.PsjZipCode,pj.PsjRank,pj.PsjERank,pj.PsjDept,pj.PsjEDept,pj.PsjUnifyRank,pj.PsjUnifyDept,pj.PsjIDCard,pj.PsjRemark,pj.PsjExtField1,pj.PsjExtField2,pj.CreatorID,pj.ModifierID,pj.DeleterID,pj.PsjGroup,pj.PsjQuality,pj.PsjSource,pj.PsjPreExhID,pj.PsjRestDay,pj.PsjRestTime,pj.PsjVisibility,pj.PsjVisitorCard,pj.PsjAnswer,pj.PsjComTradeKey1,pj.PsjComTradeKey2,pj.PsjComNameKey,pj.PsjComCityKey,pj.PsjComModelKey,pj.PsjSysState, Convert(Char(10),pj.PsjCreateTime,120) as PsjCreateTime,pj.PsjIfTreatKey,pj.PsjIfTreatRepeat,pj.PsjIfTreatCom,pj.ComID,pj.AtrID,pj.PsjVoucherType,pj.PsjVoucherID,PsjFlag");
            sb.Append(" FROM PersonJoin pj INNER JOIN Person p ON pj.PsjVoucherID = p.PsnID");
            sb.Append(" where  1=1 ");

            if (this.PsjID != null)
            {
                sb.Append("	and pj.PsjID = '" + EscapeSql(this.PsjID) + "'	");
            }
            if (this.PsnID != null)
            {
                sb.Append(" and pj.PsnID = " + this.PsnID);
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
                sb.Append("	and pj.PsjLevel in('" + this.PsjLevel + "')	");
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
                sb.Append("	and pj.PsjArea in(" + this.PsjArea + ")	");
            }
            if (this.PsjProvince != null)
            {
                sb.Append("	and pj.PsjProvince in(" + this.PsjProvince + ")	");
            }
            if (this.PsjCity != null)
            {
                sb.Append("	and pj.PsjCity in(" + this.PsjCity + ")	");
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
                sb.Append("and pj.PsjVoucherType = '" + EscapeSql(this.PsjVoucherType) + "'");
            }
            if (this.PsjVoucherID != null)
            {
                sb.Append(" and pj.PsjVoucherID = '" + EscapeSql(this.PsjVoucherID) + "'");
            }
            
            return SqlHelper.ExecuteDataset(sb.ToString());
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
            StringBuilder sb = new StringBuilder();

            sb.Append("select  ");
            sb.Append("	aj.AtrID, aj.AtrName, aj.AtrCode AS ActorActorCode, pj.PsjID,pj.PsnID,pj.PsjName,pj.PsjFirstEName,pj.PsjLastEName,pj.PsjGender,pj.PsjComName,pj.PsjComEName,pj.PsjTrade,pj.PsjLevel,pj.PsjType,pj.PsjCountryCode,pj.PsjCityCode,pj.PsjContinent,pj.PsjCountry,pj.PsjArea,pj.PsjProvince,pj.PsjCity,pj.PsjDistrict,pj.PsjWebUrl,pj.PsjEmail,pj.PsjEmail1,pj.PsjAddress,pj.PsjEAddress,pj.PsjMobile,pj.PsjMobile1,pj.PsjTel,pj.PsjTel1,pj.PsjTel2,pj.PsjFax,pj.PsjFax1,pj.PsjFax2,pj.PsjJoinType,pj.PsjZipCode,pj.PsjRank,pj.PsjERank,pj.PsjDept,pj.PsjEDept,pj.PsjUnifyRank,pj.PsjUnifyDept,pj.PsjIDCard,pj.PsjRemark,pj.PsjExtField1,pj.PsjExtField2,pj.CreatorID,pj.ModifierID,pj.DeleterID,pj.PsjGroup,pj.PsjQuality,pj.PsjSource,pj.PsjPreExhID,pj.PsjRestDay,pj.PsjRestTime,pj.PsjVisibility,pj.PsjVisitorCard,pj.PsjAnswer,pj.PsjComTradeKey1,pj.PsjComTradeKey2,pj.PsjComNameKey,pj.PsjComCityKey,pj.PsjComModelKey,pj.PsjSysState, Convert(Char(10),pj.PsjCreateTime,120) as PsjCreateTime,pj.PsjIfTreatKey,pj.PsjIfTreatRepeat,pj.PsjIfTreatCom,pj.ComID,pj.AtrID,pj.PsjVoucherType,pj.PsjVoucherID,PsjFlag");
            sb.Append(" FROM PersonJoin pj INNER JOIN Actor aj ON pj.PsjVoucherID = aj.AtrCode");
            sb.Append(" where  1=1 ");

            if (this.PsjID != null)
            {
                sb.Append("	and pj.PsjID = '" + EscapeSql(this.PsjID) + "'	");
            }
            if (this.PsnID != null)
            {
                sb.Append(" and pj.PsnID = " + this.PsnID);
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
                sb.Append("	and pj.PsjLevel in('" + this.PsjLevel + "')	");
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
                sb.Append("	and pj.PsjArea in(" + this.PsjArea + ")	");
            }
            if (this.PsjProvince != null)
            {
                sb.Append("	and pj.PsjProvince in(" + this.PsjProvince + ")	");
            }
            if (this.PsjCity != null)
            {
                sb.Append("	and pj.PsjCity in(" + this.PsjCity + ")	");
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

            return SqlHelper.ExecuteDataset(sb.ToString());
        }
        #endregion

        #endregion
 

        //从Person中取出观众信息
        public void GetInfoFromPerson(TPerson objPsn)
        {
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
            this.PsjJoinType = objPsn.PsnOtherLinkInfo;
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
            StringBuilder sb = new StringBuilder();
            sb.Append(" select distinct(PsjGroup) as PsjGroup from PersonJoin ");
            sb.Append(" where PsjGroup<>'' and PsjSource<>'呼叫中心'");
            if (!IsAll)
            {
                if (strExhID == "")
                {
                    sb.Append(" and datediff(d,psjcreatetime,getdate())<90 ");
                }
                else
                {
                    sb.Append(" and PsjPreExhID in (" + strExhID + ") ");
                }
            }

            return SqlHelper.ExecuteDataset(sb.ToString());

        }/// <summary>
        /// 取该展会下的所有参团名称
        /// </summary>
        /// <param name="strExhID"></param>
        /// <returns></returns>
        public static DataSet GetImportGroupDetailList(string strExhID, string beginTime, string endTime)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" select PsjGroup,GroupValue=PsjGroup," +
                "CreatorName=(select StfName from Stuff where StfID=min(CreatorID)),CreateTime=convert(varchar(12),min(PsjCreateTime),111) from PersonJoin  ");
            sb.Append(" where PsjGroup<>'' and PsjSource<>'呼叫中心'");
            if (strExhID.Trim() != "")
            {
                sb.Append(" and PsjPreExhID in (" + strExhID + ") ");
            }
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
            sb.Append(" group by PsjGroup");
            return SqlHelper.ExecuteDataset(sb.ToString());
        }/// <summary>
        /// 取该展会下的所有参团名称
        /// </summary>
        /// <param name="strExhID"></param>
        /// <returns></returns>
        public static DataSet GetImportGroup(string strExhID, string beginTime, string endTime)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" select distinct(PsjGroup) as PsjGroup from PersonJoin ");
            sb.Append(" where PsjGroup<>'' and PsjSource<>'呼叫中心' and PsjJoinType<>'展商'");
            sb.Append(" and PsjPreExhID in (" + strExhID + ") ");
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
            return SqlHelper.ExecuteDataset(sb.ToString());
        }
    }
}
