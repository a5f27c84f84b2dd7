/*
 * Maps one row of the Person table onto an object whose columns are all held as strings. It loads
 * that row by id, by login name, by login name and password (optionally limited to one
 * exhibition), or as a company's main contact. Each loader builds SQL text that starts with "where
 * 1=1", appends escaped filters and runs it through CommonBasic.Data.SqlHelper.ExecuteDataset;
 * when a row comes back, FillObjByDataRow copies the first row into the fields. Both constructors
 * call InitializeObj, which hands the inherited Entity base the table name, the column description
 * string and the key column. Loaders read their filters from the object's own fields, so callers
 * set those fields first and then call a loader on the same instance.
 */
using System;
using System.Data;

namespace RenroRen.Business.Person
{
    /// <summary>
    /// 人员信息类
    /// </summary>
    public partial class TPerson : CommonBasic.Common.Entity
    {
        /// <summary>
        /// Every column is kept as a string, including int, bit and datetime columns. Values loaded
        /// through FillObjByDataRow are the DataRow's ToString() text, so a database NULL becomes
        /// "" (DBNull converts to an empty string) and a bit column reads back as "True" or
        /// "False".
        /// </summary>
        public string PsnID;
        public string PsnName;
        public string PsnFirstEName;
        public string PsnLastEName;
        public string PsnSurName;
        public string PsnLastName;
        public string PsnGender;
        public string PsnComName;
        public string PsnComEName;
        public string PsnTrade;
        public string PsnLevel;
        public string PsnType;
        public string PsnCountryCode;
        public string PsnCityCode;
        public string PsnContinent;
        public string PsnCountry;
        public string PsnArea;
        public string PsnProvince;
        public string PsnCity;
        public string PsnDistrict;
        public string PsnWebUrl;
        public string PsnEmail;
        public string PsnEmail1;
        public string PsnAddress;
        public string PsnEAddress;
        public string PsnMobile;
        public string PsnMobile1;
        public string PsnTel;
        public string PsnTel1;
        public string PsnTel2;
        public string PsnQQ;
        public string PsnMsn;
        public string PsnFax;
        public string PsnFax1;
        public string PsnFax2;
        public string PsnOtherLinkInfo;
        public string PsnZipCode;
        public string PsnRank;
        public string PsnERank;
        public string PsnDept;
        public string PsnEDept;
        public string PsnUnifyRank;
        public string PsnUnifyDept;
        public string PsnIDCard;
        public string PsnRemark;
        public string PsnExtField1;
        public string PsnExtField2;
        public string CreatorID;
        public string ModifierID;
        public string DeleterID;
        public string PsnQuality;
        public string PsnExhIDs;
        public string PsnVisibility;
        public string PsnComTradeKey1;
        public string PsnComTradeKey2;
        public string PsnComNameKey;
        public string PsnComCityKey;
        public string PsnComModelKey;
        public string PsnSysState;
        public string PsnCreateTime;
        public string PsnIfTreatKey;
        public string PsnIfTreatCom;
        public string PsnIfTelChk;
        public string PsnIfFaxChk;
        public string PsnIfMailChk;
        public string PsnIfMobChk;
        public string PsnIfAddChk;
        public string PsnVoucherID;
        public string ComID;
        /// <summary>
        /// Fields with an initializer hold "" rather than null on a fresh object. TelExt,
        /// DataSource, PsnBBsID, PsnVisitorCard and PsnLinkLabel have no record in the column
        /// description and are not set by any loader here.
        /// </summary>
        public string TelExt = "";
        public string DataSource = "";
        public string PsnLagCode;
        /// <summary>
        /// PsnSyncID has no column record and is filled only by GetOne_linkHzh, which reads it
        /// separately after FillObjByDataRow.
        /// </summary>
        public string PsnSyncID = "";
        public string PsnBBsID = "";
        public string PsnIsAutoFax;
        /// <summary>
        /// PsnIfNameCheck and PsnIfComCheck start empty and are overwritten from the row by
        /// FillObjByDataRow when a load succeeds.
        /// </summary>
        public string PsnIfNameCheck = string.Empty;
        public string PsnIfComCheck = string.Empty;
        public string PsnModifyTime;
        public string PsnCredits;
        public string NotIsPsnType;
        public string PsnVisitorCard = "";
        public string PsnEaddress2 = string.Empty;
        public string PsnEaddress3 = string.Empty;
        public string PsnEaddress4 = string.Empty;
        public string PsnLoginName;
        public string PsnLoginPwd;
        public string PsnLinkLabel = string.Empty;
        /// <summary>
        /// ExhID is only a filter input. GetOneByPsnLoginNameAndPwdAndExhID uses it, when it is not
        /// blank, to narrow the login to persons with a matching personjoin row, and nothing writes
        /// it back from a row.
        /// </summary>
        public string ExhID="";

        /// <summary>
        /// Sets the mapping so the inherited Entity members see the Person table name, the column
        /// list and the key column as soon as the object exists.
        /// </summary>
        public TPerson()
        {
            InitializeObj();
        }

        /// <summary>
        /// Ends in the same state as the parameterless constructor, mapped to the Person table.
        /// </summary>
        public TPerson(string TableEName)
        {
            InitializeObj();
        }

        /// <summary>
        /// Turns a value into text that can sit between single quotes in the built SQL. Each ' is
        /// doubled, so O'Neil becomes O''Neil, and null becomes an empty string so the filter
        /// compares with '' instead of throwing on Replace.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Can be called again to reset TableName, DatabaseColVsFieldName and IdColumnName; it does
        /// not touch the data fields.
        /// </summary>
        public void InitializeObj()
        {
            //添加表的英文名,与数据库中该表的实际英文名相同。
            TableName = @"Person";

            //添加所有字段的信息
            //------[FieldEName],[TableEName],[FieldName],[DefaultValue],[Max],[Min],[FieldCName],[FieldVarType],[TextKind],[IsFk],[ICollectionValues];
            string strColInfo = "";
            // Each record ends with ';' and splits on commas into the eleven parts named above,
            // with empty parts left blank. For example, this record gives FieldEName PsnID,
            // TableEName Person, FieldName PsnID, three empty parts, FieldCName 人员ID, type int,
            // TextKind PSQLMV and two empty parts. PsnID is the only record whose TextKind is not
            // QLMV.
            strColInfo = "PsnID,Person,PsnID,,,,人员ID,int,PSQLMV,,;";
            strColInfo = strColInfo + "PsnName,Person,PsnName,,,,人员姓名,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnFirstEName,Person,PsnFirstEName,,,,英文名,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnLastEName,Person,PsnLastEName,,,,英文姓,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnSurName,Person,PsnSurName,,,,姓,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnLastName,Person,PsnLastName,,,,名,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnGender,Person,PsnGender,,,,性别,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnComName,Person,PsnComName,,,,公司名称,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnComEName,Person,PsnComEName,,,,公司英文名,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnTrade,Person,PsnTrade,,,,行业,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnLevel,Person,PsnLevel,,,,人员等级,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnType,Person,PsnType,,,,人员类别,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnCountryCode,Person,PsnCountryCode,,,,国家号,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnCityCode,Person,PsnCityCode,,,,区号,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnContinent,Person,PsnContinent,,,,洲,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnCountry,Person,PsnCountry,,,,国家,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnArea,Person,PsnArea,,,,区域,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnProvince,Person,PsnProvince,,,,省市,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnCity,Person,PsnCity,,,,城市,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnDistrict,Person,PsnDistrict,,,,街道,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnWebUrl,Person,PsnWebUrl,,,,网址,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnEmail,Person,PsnEmail,,,,邮箱,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnEmail1,Person,PsnEmail1,,,,邮箱2,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnAddress,Person,PsnAddress,,,,地址,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnEAddress,Person,PsnEAddress,,,,英文地址,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnEaddress2,Person,PsnEaddress2,,,,英文地址2,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnEaddress3,Person,PsnEaddress3,,,,英文地址3,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnEaddress4,Person,PsnEaddress4,,,,英文地址4,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnMobile,Person,PsnMobile,,,,手机,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnMobile1,Person,PsnMobile1,,,,手机2,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnTel,Person,PsnTel,,,,原始电话,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnTel1,Person,PsnTel1,,,,电话1,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnTel2,Person,PsnTel2,,,,电话2,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnQQ,Person,PsnQQ,,,,QQ号码,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnMsn,Person,PsnMsn,,,,MSN帐号,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnFax,Person,PsnFax,,,,原始传真,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnFax1,Person,PsnFax1,,,,传真1,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnFax2,Person,PsnFax2,,,,传真2,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnOtherLinkInfo,Person,PsnOtherLinkInfo,,,,传真3,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnZipCode,Person,PsnZipCode,,,,邮编,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnRank,Person,PsnRank,,,,职务,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnERank,Person,PsnERank,,,,英文职务,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnDept,Person,PsnDept,,,,部门,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnEDept,Person,PsnEDept,,,,部门英文,varchar,QLMV,,;";
            strColInfo = strColInfo + "PsnUnifyRank,Person,PsnUnifyRank,,,,岗位职责,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnUnifyDept,Person,PsnUnifyDept,,,,工作性质,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnIDCard,Person,PsnIDCard,,,,身份证号,varchar,QLMV,,;";
            strColInfo = strColInfo + "PsnRemark,Person,PsnRemark,,,,备注,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnExtField1,Person,PsnExtField1,,,,扩展字段1,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnExtField2,Person,PsnExtField2,,,,扩展字段2,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "CreatorID,Person,CreatorID,,,,创建人,int,QLMV,,;";
            strColInfo = strColInfo + "ModifierID,Person,ModifierID,,,,最后修改人,int,QLMV,,;";
            strColInfo = strColInfo + "DeleterID,Person,DeleterID,,,,删除人,int,QLMV,,;";
            strColInfo = strColInfo + "PsnQuality,Person,PsnQuality,,,,信息质量,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnExhIDs,Person,PsnExhIDs,,,,参加展会,varchar,QLMV,,;";
            strColInfo = strColInfo + "PsnVisibility,Person,PsnVisibility,,,,可见范围,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnComTradeKey1,Person,PsnComTradeKey1,,,,公司关键字1,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnComTradeKey2,Person,PsnComTradeKey2,,,,公司关键字2,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnComNameKey,Person,PsnComNameKey,,,,公司名称关键词,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnComCityKey,Person,PsnComCityKey,,,,公司城市关键词,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnComModelKey,Person,PsnComModelKey,,,,公司形态关键词,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnSysState,Person,PsnSysState,,,,观众状态,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnCreateTime,Person,PsnCreateTime,,,,创建时间,datetime,QLMV,,;";
            strColInfo = strColInfo + "PsnIfTreatKey,Person,PsnIfTreatKey,,,,是否拆分关键字,bit,QLMV,,;";
            strColInfo = strColInfo + "PsnIfTreatCom,Person,PsnIfTreatCom,,,,是否进行公司查重,bit,QLMV,,;";
            strColInfo = strColInfo + "PsnIfTelChk,Person,PsnIfTelChk,,,,电话是否已核,bit,QLMV,,;";
            strColInfo = strColInfo + "PsnIfFaxChk,Person,PsnIfFaxChk,,,,传真是否已核,bit,QLMV,,;";
            strColInfo = strColInfo + "PsnIfMailChk,Person,PsnIfMailChk,,,,Email是否已核,bit,QLMV,,;";
            strColInfo = strColInfo + "PsnIfMobChk,Person,PsnIfMobChk,,,,手机是否已核,bit,QLMV,,;";
            strColInfo = strColInfo + "PsnIfAddChk,Person,PsnIfAddChk,,,,地址是否已核,bit,QLMV,,;";
            strColInfo = strColInfo + "PsnIsAutoFax,Person,PsnIsAutoFax,,,,是否为自动传真,bit,QLMV,,;";
            strColInfo = strColInfo + "PsnVoucherID,Person,PsnVoucherID,,,,推荐人ID,int,QLMV,,;";
            strColInfo = strColInfo + "PsnLoginName,Person,PsnLoginName,,,,登录账号,navrchar,QLMV,,;";
            strColInfo = strColInfo + "PsnLoginPwd,Person,PsnLoginPwd,,,,登录密码,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "ComID,Person,ComID,,,,公司ID,int,QLMV,,;";
            strColInfo = strColInfo + "PsnLagCode,Person,PsnLagCode,,,,首选语言,nvarchar,QLMV,,;";
            strColInfo = strColInfo + "PsnIfNameCheck,Person,PsnIfNameCheck,,,,人员姓名是否已核,bit,QLMV,,;";
            strColInfo = strColInfo + "PsnIfComCheck,Person,PsnIfComCheck,,,,公司名称是否已核,bit,QLMV,,;";            
            strColInfo = strColInfo + "PsnModifyTime,Person,PsnModifyTime,,,,最后修改时间,datetime,QLMV,,;";
            strColInfo = strColInfo + "PsnCredits,Person,PsnCredits,,,,会员积分,int,QLMV,,;";
            // The whole description is handed over in one assignment, with records in the order
            // they were appended. In-memory-only fields such as PsnSyncID, ExhID and TelExt have
            // no record in it.
            DatabaseColVsFieldName = strColInfo;

            // The key column matches the first record above and the field that the id-based
            // loaders filter on.
            IdColumnName = "PsnID";
        }//end public void InitializeObj()

        /// <summary>
        /// Loads the person whose PsnID equals the field. On success, every field read by
        /// FillObjByDataRow is overwritten. When no row comes back, the object is left exactly as
        /// it was, so a miss shows only as unchanged fields.
        /// </summary>
        public void GetOne()
        {
            string sql;
            sql = "select  ";
            // The explicit column list must include every column FillObjByDataRow reads, or the
            // row lookup there throws. PsnCreateTime is cut to Char(10) of style 120, so only the
            // year-month-day part survives and any time of day is dropped; PsnModifyTime is
            // returned unconverted.
            sql = sql + "\tPsnID,PsnName,PsnFirstEName,PsnSurName,PsnModifyTime,PsnLastName,PsnMsn,PsnLastEName,PsnIsAutoFax,PsnGender,PsnComName,PsnComEName,PsnTrade,PsnLevel,PsnType,PsnCountryCode,PsnCityCode,PsnContinent,PsnCountry,PsnArea,PsnProvince,PsnCity,PsnDistrict,PsnWebUrl,PsnEmail,PsnEmail1,PsnAddress,PsnEAddress,PsnMobile,PsnMobile1,PsnTel,PsnTel1,PsnTel2,PsnQQ,PsnFax,PsnFax1,PsnFax2,PsnOtherLinkInfo,PsnZipCode,PsnRank,PsnERank,PsnDept,PsnEDept,PsnUnifyRank,PsnUnifyDept,PsnIDCard,PsnRemark,PsnExtField1,PsnExtField2,CreatorID,ModifierID,DeleterID,PsnQuality,PsnExhIDs,PsnVisibility,PsnComTradeKey1,PsnComTradeKey2,PsnComNameKey,PsnComCityKey,PsnComModelKey,PsnSysState, Convert(Char(10),PsnCreateTime,120) as PsnCreateTime,PsnIfTreatKey,PsnIfTreatCom,PsnIfNameCheck,PsnIfComCheck,PsnIfTelChk,PsnIfFaxChk,PsnIfMailChk,PsnIfMobChk,PsnIfAddChk,PsnVoucherID,ComID,PsnLoginName,PsnLoginPwd,PsnLagCode,PsnEAddress2,PsnEAddress3,PsnEAddress4,PsnCredits";
            sql = sql + " from Person";
            // "1=1" lets each optional filter begin with "and" whether or not an earlier filter
            // was added.
            sql = sql + " where  1=1 ";

            // With PsnID null, no filter is added and the query returns the whole table, of which
            // only the first row is copied.
            if (PsnID != null)
            {
                sql = sql + "\tand PsnID = '" + SqlText(PsnID) + "'\t";
            }
            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sql);
            // A null DataSet or an empty first table leaves the fields untouched. Tables[0] is
            // indexed directly, so this check assumes the DataSet holds at least one table.
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;
            // Only the first returned row is used. The query has no ORDER BY, so when several rows
            // match, which one comes first is up to the database.
            FillObjByDataRow(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Runs the same query as GetOne plus the PsnSyncID column. That column is read separately
        /// afterwards because FillObjByDataRow does not read it.
        /// </summary>
        public void GetOne_linkHzh()
        {
            string sql;
            sql = "select  ";
            sql = sql + "\tPsnID,PsnName,PsnFirstEName,PsnSurName,PsnModifyTime,PsnLastName,PsnMsn,PsnLastEName,PsnIsAutoFax,PsnGender,PsnComName,PsnComEName,PsnTrade,PsnLevel,PsnType,PsnCountryCode,PsnCityCode,PsnContinent,PsnCountry,PsnArea,PsnProvince,PsnCity,PsnDistrict,PsnWebUrl,PsnEmail,PsnEmail1,PsnAddress,PsnEAddress,PsnMobile,PsnMobile1,PsnTel,PsnTel1,PsnTel2,PsnQQ,PsnFax,PsnFax1,PsnFax2,PsnOtherLinkInfo,PsnZipCode,PsnRank,PsnERank,PsnDept,PsnEDept,PsnUnifyRank,PsnUnifyDept,PsnIDCard,PsnRemark,PsnExtField1,PsnExtField2,CreatorID,ModifierID,DeleterID,PsnQuality,PsnExhIDs,PsnVisibility,PsnComTradeKey1,PsnComTradeKey2,PsnComNameKey,PsnComCityKey,PsnComModelKey,PsnSysState, Convert(Char(10),PsnCreateTime,120) as PsnCreateTime,PsnIfTreatKey,PsnIfTreatCom,PsnIfNameCheck,PsnIfComCheck,PsnIfTelChk,PsnIfFaxChk,PsnIfMailChk,PsnIfMobChk,PsnIfAddChk,PsnVoucherID,ComID,PsnLoginName,PsnLoginPwd,PsnLagCode,PsnEAddress2,PsnEAddress3,PsnEAddress4,PsnSyncID,PsnCredits";
            sql = sql + " from Person";
            sql = sql + " where  1=1 ";

            if (PsnID != null)
            {
                sql = sql + "\tand PsnID = '" + SqlText(PsnID) + "'\t";
            }
            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sql);
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;
            FillObjByDataRow(ds.Tables[0].Rows[0]);
            // Runs only after a row was found; on a miss, PsnSyncID keeps its previous value.
            PsnSyncID = ds.Tables[0].Rows[0]["PsnSyncID"].ToString();
        }
        /// <summary>
        /// Loads by login name using select *, so the Person table itself must contain every column
        /// FillObjByDataRow reads.
        /// </summary>
        public void GetOneByPsnLoginName()
        {
            string sql;
            sql = "select  ";
            sql = sql + "*";
            sql = sql + " from Person";
            sql = sql + " where  1=1 ";

            // A null or blank login name returns before any query is sent, leaving the object
            // untouched. Otherwise the name is trimmed, so " bob " looks up "bob".
            if ((PsnLoginName == null) || (PsnLoginName.Trim() == "")) return;
            sql = sql + "\tand PsnLoginName = '" + SqlText(PsnLoginName.Trim()) + "'\t";

            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sql);
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;
            FillObjByDataRow(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Loads the person whose trimmed login name and trimmed password both match. On a miss or
        /// a blank login name the fields stay as they were, so success shows only in fields the
        /// loaded row overwrites, such as a PsnID the caller cleared beforehand.
        /// </summary>
        public void GetOneByPsnLoginNameAndPwd()
        {
            string sql;
            sql = "select  ";
            sql = sql + "*";
            sql = sql + " from Person";
            sql = sql + " where  1=1 ";
            
            if ((PsnLoginName == null) || (PsnLoginName.Trim() == "")) return;
            sql = sql + "\tand PsnLoginName = '" + SqlText(PsnLoginName.Trim()) + "'\t";
            // A null password is compared as ''. The check is a literal equality between the
            // trimmed input and the column value.
            sql = sql + "\tand PsnLoginPwd = '" + SqlText(PsnLoginPwd == null ? "" : PsnLoginPwd.Trim()) + "'\t";

            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sql);
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;
            FillObjByDataRow(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Performs the same login match as GetOneByPsnLoginNameAndPwd, optionally limited to one
        /// exhibition through ExhID.
        /// </summary>
        public void GetOneByPsnLoginNameAndPwdAndExhID()
        {
            string sql;
            sql = "select  ";
            sql = sql + "*";
            sql = sql + " from Person";
            sql = sql + " where  1=1 ";

            if ((PsnLoginName == null) || (PsnLoginName.Trim() == "")) return;
            sql = sql + "\tand PsnLoginName = '" + SqlText(PsnLoginName.Trim()) + "'\t";
            sql = sql + "\tand PsnLoginPwd = '" + SqlText(PsnLoginPwd == null ? "" : PsnLoginPwd.Trim()) + "'\t";
            // A null or blank ExhID drops the exhibition limit, so this call then behaves like
            // GetOneByPsnLoginNameAndPwd.
            if ((ExhID != null) && (ExhID.Trim() != ""))
            {
                // ExhID goes in unquoted, through CheckNumber rather than SqlText. A person
                // matches only if a personjoin row exists whose psjpreexhid equals it and whose
                // PsjJoinType and PsjSysState equal the literals '预登记' and '正常'.
                sql = sql + " and psnid in (select psnid from personjoin where psjpreexhid=" + CheckNumber(ExhID.Trim()) + " and PsjJoinType='预登记' and PsjSysState='正常')";
            }
            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sql);
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;
            FillObjByDataRow(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Loads the first person of type '主联系人', filtered further by PsnID and ComID when these
        /// are not null. For example, with PsnID null and ComID "12", it loads the first such
        /// person of company 12.
        /// </summary>
        public void GetOneByPsnType()
        {
            string sql;
            sql = "select  ";
            // This column list omits PsnLagCode. FillObjByDataRow does not read that column, so
            // the copy still succeeds.
            sql = sql + "\tPsnID,PsnName,PsnFirstEName,PsnModifyTime,PsnSurName,PsnLastName,PsnMsn,PsnLastEName,PsnIsAutoFax,PsnGender,PsnComName,PsnComEName,PsnTrade,PsnLevel,PsnType,PsnCountryCode,PsnCityCode,PsnContinent,PsnCountry,PsnArea,PsnProvince,PsnCity,PsnDistrict,PsnWebUrl,PsnEmail,PsnEmail1,PsnAddress,PsnEAddress,PsnMobile,PsnMobile1,PsnTel,PsnTel1,PsnTel2,PsnQQ,PsnFax,PsnFax1,PsnFax2,PsnOtherLinkInfo,PsnZipCode,PsnRank,PsnERank,PsnDept,PsnEDept,PsnUnifyRank,PsnUnifyDept,PsnIDCard,PsnRemark,PsnExtField1,PsnExtField2,CreatorID,ModifierID,DeleterID,PsnQuality,PsnExhIDs,PsnVisibility,PsnComTradeKey1,PsnComTradeKey2,PsnComNameKey,PsnComCityKey,PsnComModelKey,PsnSysState, Convert(Char(10),PsnCreateTime,120) as PsnCreateTime,PsnIfTreatKey,PsnIfTreatCom,PsnIfNameCheck,PsnIfComCheck,PsnIfTelChk,PsnIfFaxChk,PsnIfMailChk,PsnIfMobChk,PsnIfAddChk,PsnVoucherID,ComID,PsnLoginName,PsnLoginPwd,PsnEAddress2,PsnEAddress3,PsnEAddress4,PsnCredits";
            sql = sql + " from Person";
            sql = sql + " where  1=1 ";

            if (PsnID != null)
            {
                sql = sql + "\tand PsnID = '" + SqlText(PsnID) + "'\t";
            }

            if (ComID != null)
            {
                sql = sql + " and ComID='" + SqlText(ComID) + "'";
            }
            // The type filter is fixed, so a person of any other PsnType is never returned here,
            // even when PsnID matches.
            sql = sql + " and PsnType='主联系人'";            


            DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sql);
            // Unlike the other loaders, a miss sets PsnID to "" so callers can detect it; all
            // other fields keep their previous values.
            if (ds == null || ds.Tables[0].Rows.Count < 1) { PsnID = ""; }
            else FillObjByDataRow(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Sends one statement that sets PsnModifyTime to the database's getdate() for the row
        /// whose PsnID matches, then returns whatever base.Update returns. The object's own
        /// PsnModifyTime field is not refreshed and keeps the value it was loaded with.
        /// </summary>
        public override int Update()
        {
            // A null PsnID is turned into '' by SqlText before the timestamp statement is built.
            CommonBasic.Data.SqlHelper.ExecuteSQL("update Person set PsnModifyTime=getdate() where PsnID='" + SqlText(this.PsnID) + "'");
            return base.Update();
        }

        /// <summary>
        /// Copies one row into the fields by column name. Each column read here must exist in the
        /// row's table, or the DataRow indexer throws ArgumentException partway through, after the
        /// earlier fields have already been overwritten.
        /// </summary>
        public void FillObjByDataRow(DataRow Row)
        {
            // PsnID arrives as the text of the stored id, so an id of 1024 becomes "1024".
            PsnID = Row["PsnID"].ToString();
            PsnName = Row["PsnName"].ToString();
            PsnFirstEName = Row["PsnFirstEName"].ToString();
            PsnLastEName = Row["PsnLastEName"].ToString();
            PsnGender = Row["PsnGender"].ToString();
            PsnComName = Row["PsnComName"].ToString();
            PsnComEName = Row["PsnComEName"].ToString();
            PsnTrade = Row["PsnTrade"].ToString();
            PsnLevel = Row["PsnLevel"].ToString();
            PsnType = Row["PsnType"].ToString();
            PsnCountryCode = Row["PsnCountryCode"].ToString();
            PsnCityCode = Row["PsnCityCode"].ToString();
            PsnContinent = Row["PsnContinent"].ToString();
            PsnCountry = Row["PsnCountry"].ToString();
            PsnArea = Row["PsnArea"].ToString();
            PsnProvince = Row["PsnProvince"].ToString();
            PsnCity = Row["PsnCity"].ToString();
            PsnDistrict = Row["PsnDistrict"].ToString();
            PsnWebUrl = Row["PsnWebUrl"].ToString();
            PsnEmail = Row["PsnEmail"].ToString();
            PsnEmail1 = Row["PsnEmail1"].ToString();
            PsnAddress = Row["PsnAddress"].ToString();
            PsnEAddress = Row["PsnEAddress"].ToString();
            PsnMobile = Row["PsnMobile"].ToString();
            PsnMobile1 = Row["PsnMobile1"].ToString();
            PsnTel = Row["PsnTel"].ToString();
            PsnTel1 = Row["PsnTel1"].ToString();
            PsnTel2 = Row["PsnTel2"].ToString();
            PsnQQ = Row["PsnQQ"].ToString();
            PsnFax = Row["PsnFax"].ToString();
            PsnFax1 = Row["PsnFax1"].ToString();
            PsnFax2 = Row["PsnFax2"].ToString();
            PsnOtherLinkInfo = Row["PsnOtherLinkInfo"].ToString();
            PsnZipCode = Row["PsnZipCode"].ToString();
            PsnRank = Row["PsnRank"].ToString();
            PsnERank = Row["PsnERank"].ToString();
            PsnDept = Row["PsnDept"].ToString();
            PsnEDept = Row["PsnEDept"].ToString();
            PsnUnifyRank = Row["PsnUnifyRank"].ToString();
            PsnUnifyDept = Row["PsnUnifyDept"].ToString();
            PsnIDCard = Row["PsnIDCard"].ToString();
            PsnRemark = Row["PsnRemark"].ToString();
            PsnExtField1 = Row["PsnExtField1"].ToString();
            PsnExtField2 = Row["PsnExtField2"].ToString();
            CreatorID = Row["CreatorID"].ToString();
            ModifierID = Row["ModifierID"].ToString();
            DeleterID = Row["DeleterID"].ToString();
            PsnQuality = Row["PsnQuality"].ToString();
            PsnExhIDs = Row["PsnExhIDs"].ToString();
            PsnVisibility = Row["PsnVisibility"].ToString();
            PsnComTradeKey1 = Row["PsnComTradeKey1"].ToString();
            PsnComTradeKey2 = Row["PsnComTradeKey2"].ToString();
            PsnComNameKey = Row["PsnComNameKey"].ToString();
            PsnComCityKey = Row["PsnComCityKey"].ToString();
            PsnComModelKey = Row["PsnComModelKey"].ToString();
            PsnSysState = Row["PsnSysState"].ToString();
            // PsnCreateTime holds whatever text the query produced. From the explicit-list loaders
            // it is the short year-month-day form. From the select * loaders it is the ToString()
            // of a DateTime, whose format depends on the current culture.
            PsnCreateTime = Row["PsnCreateTime"].ToString();
            PsnIfTreatKey = Row["PsnIfTreatKey"].ToString();
            PsnIfTreatCom = Row["PsnIfTreatCom"].ToString();
            PsnIfTelChk = Row["PsnIfTelChk"].ToString();
            PsnIfFaxChk = Row["PsnIfFaxChk"].ToString();
            PsnIfMailChk = Row["PsnIfMailChk"].ToString();
            PsnIfMobChk = Row["PsnIfMobChk"].ToString();
            PsnIfAddChk = Row["PsnIfAddChk"].ToString();
            PsnVoucherID = Row["PsnVoucherID"].ToString();
            ComID = Row["ComID"].ToString();
            PsnLoginName = Row["PsnLoginName"].ToString();
            PsnLoginPwd = Row["PsnLoginPwd"].ToString();

            PsnMsn = Row["PsnMsn"].ToString();
            PsnIsAutoFax = Row["PsnIsAutoFax"].ToString();
            PsnIfComCheck = Row["PsnIfComCheck"].ToString();
            PsnIfNameCheck = Row["PsnIfNameCheck"].ToString();
            // The column is looked up as PsnEAddress2 but stored in the field PsnEaddress2.
            // DataRow column lookup falls back to a case-insensitive match, so both spellings
            // reach the same column.
            PsnEaddress2 = Row["PsnEAddress2"].ToString();
            PsnEaddress3 = Row["PsnEAddress3"].ToString();
            PsnEaddress4 = Row["PsnEAddress4"].ToString();
            PsnSurName = Row["PsnSurName"].ToString();
            PsnLastName = Row["PsnLastName"].ToString();
            // PsnModifyTime is never reformatted in SQL, so its text is the culture-dependent
            // ToString() of the datetime from every loader.
            PsnModifyTime = Row["PsnModifyTime"].ToString();
            // PsnLagCode, PsnSyncID and any other field not read here keep their previous values
            // after a load.
            PsnCredits = Row["PsnCredits"].ToString();
        }
    }
}
