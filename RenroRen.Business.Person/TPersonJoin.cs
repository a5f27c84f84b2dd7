/*
 * Represents one PersonJoin row as public string fields and loads it with SQL text built by
 * concatenation, with each value passed through EscapeSqlValue and run by
 * SqlHelper.ExecuteDataset. Both constructors call InitializeObj, which sets TableName, the
 * field-to-column map and IdColumnName. GetOne, GetOneByActorCode and GetOneByPsnIDExhiCode use
 * the non-null fields as filters, take the first returned row and copy it into the fields through
 * FillEntity. When nothing matches, the fields are left as they were. GetList and
 * GetListByCondition return a DataSet built from the text of GetSearchCondition. The static
 * GetUnifyInfo reads UfdUnifyRank or UfdUnifyDept values from UnifyDict.
 */
using System;
using System.Data;
using System.Text;
using CommonBasic.Common;
using System.Data.SqlClient;
using CommonBasic.Data;
namespace RenroRen.Business.Person
{
    /// <summary>
    /// 类描述：申请客商表操作
    /// 创建日期：2013-2-26 11:08:56
    /// </summary>  
    public partial class TPersonJoin : Entity
    {
        #region 申请客商表操作

        /// <summary>
        /// Key column of the row, named in IdColumnName. GetOne checks it first, and when it is
        /// non-null the person/exhibition filters are ignored. Every field is a string, even for
        /// int, float, datetime and bit columns, and a null field means "not set" to the query
        /// builders below.
        /// </summary>
        public string PsjID;
            /// <summary>
        /// 人员ID
        /// </summary>
        public string PsnID;
            /// <summary>
        /// 人员姓名
        /// </summary>
        public string PsjName;
            /// <summary>
        /// 英文名
        /// </summary>
        public string PsjFirstEName;
            /// <summary>
        /// 英文姓
        /// </summary>
        public string PsjLastEName;
            /// <summary>
        /// 性别
        /// </summary>
        public string PsjGender;
            /// <summary>
        /// 公司名称
        /// </summary>
        public string PsjComName;
            /// <summary>
        /// 公司英文名
        /// </summary>
        public string PsjComEName;
            /// <summary>
        /// 行业
        /// </summary>
        public string PsjTrade;
            /// <summary>
        /// 人员等级
        /// </summary>
        public string PsjLevel;
            /// <summary>
        /// 人员类别
        /// </summary>
        public string PsjType;
            /// <summary>
        /// 国家号
        /// </summary>
        public string PsjCountryCode;
            /// <summary>
        /// 区号
        /// </summary>
        public string PsjCityCode;
            /// <summary>
        /// 洲
        /// </summary>
        public string PsjContinent;
            /// <summary>
        /// 国家
        /// </summary>
        public string PsjCountry;
            /// <summary>
        /// 区域
        /// </summary>
        public string PsjArea;
            /// <summary>
        /// 省市
        /// </summary>
        public string PsjProvince;
            /// <summary>
        /// 城市
        /// </summary>
        public string PsjCity;
            /// <summary>
        /// 街道
        /// </summary>
        public string PsjDistrict;
            /// <summary>
        /// 网址
        /// </summary>
        public string PsjWebUrl;
            /// <summary>
        /// 邮箱
        /// </summary>
        public string PsjEmail;
            /// <summary>
        /// 邮箱2
        /// </summary>
        public string PsjEmail1;
            /// <summary>
        /// 地址
        /// </summary>
        public string PsjAddress;
            /// <summary>
        /// 英文地址
        /// </summary>
        public string PsjEAddress;
            /// <summary>
        /// 手机
        /// </summary>
        public string PsjMobile;
            /// <summary>
        /// 手机2
        /// </summary>
        public string PsjMobile1;
            /// <summary>
        /// 原始电话
        /// </summary>
        public string PsjTel;
            /// <summary>
        /// 电话1
        /// </summary>
        public string PsjTel1;
            /// <summary>
        /// 电话2
        /// </summary>
        public string PsjTel2;
            /// <summary>
        /// 原始传真
        /// </summary>
        public string PsjFax;
            /// <summary>
        /// 传真1
        /// </summary>
        public string PsjFax1;
            /// <summary>
        /// 传真2
        /// </summary>
        public string PsjFax2;
            /// <summary>
        /// 参会类型
        /// 录入：中文客户、专业观众1、访问团观众2、VIP3、特邀专家4、会议组5、学生6、志愿者7、贵宾8、供应商9
        ///编辑：中文客户、参考团、专业观众、观览团、特约观众、学生、媒体记者
        /// </summary>
        public string PsjJoinType;
            /// <summary>
        /// 邮编
        /// </summary>
        public string PsjZipCode;
            /// <summary>
        /// 职务
        /// </summary>
        public string PsjRank;
            /// <summary>
        /// 英文职务
        /// </summary>
        public string PsjERank;
            /// <summary>
        /// 部门
        /// </summary>
        public string PsjDept;
            /// <summary>
        /// 部门英文
        /// </summary>
        public string PsjEDept;
            /// <summary>
        /// 岗位职责
        /// </summary>
        public string PsjUnifyRank;
            /// <summary>
        /// 工作性质
        /// </summary>
        public string PsjUnifyDept;
            /// <summary>
        /// 身份证号
        /// </summary>
        public string PsjIDCard;
            /// <summary>
        /// 备注
        /// </summary>
        public string PsjRemark;
            /// <summary>
        /// 扩展字段1
        /// </summary>
        public string PsjExtField1;
            /// <summary>
        /// 扩展字段2
        /// </summary>
        public string PsjExtField2;
            /// <summary>
        /// 创建人
        /// </summary>
        public string CreatorID;
            /// <summary>
        /// 最后修改人
        /// </summary>
        public string ModifierID;
            /// <summary>
        /// 删除人
        /// </summary>
        public string DeleterID;
            /// <summary>
        /// 导入批次
        /// </summary>
        public string PsjGroup;
            /// <summary>
        /// 信息质量
        /// </summary>
        public string PsjQuality;
            /// <summary>
        /// 数据来源
        /// </summary>
        public string PsjSource;
            /// <summary>
        /// 当前展会
        /// </summary>
        public string PsjPreExhID;
            /// <summary>
        /// 停留天数
        /// </summary>
        public string PsjRestDay;
            /// <summary>
        /// 停留时间
        /// </summary>
        public string PsjRestTime;
            /// <summary>
        /// 可见范围
        /// </summary>
        public string PsjVisibility;
            /// <summary>
        /// 观众卡号
        /// </summary>
        public string PsjVisitorCard;
            /// <summary>
        /// 调查问题答案
        /// </summary>
        public string PsjAnswer;
            /// <summary>
        /// 公司关键字1
        /// </summary>
        public string PsjComTradeKey1;
            /// <summary>
        /// 公司关键字2
        /// </summary>
        public string PsjComTradeKey2;
            /// <summary>
        /// 公司名称关键词
        /// </summary>
        public string PsjComNameKey;
            /// <summary>
        /// 公司城市关键词
        /// </summary>
        public string PsjComCityKey;
            /// <summary>
        /// 公司形态关键词
        /// </summary>
        public string PsjComModelKey;
            /// <summary>
        /// 观众状态
        /// </summary>
        public string PsjSysState;
            /// <summary>
        /// 创建时间
        /// </summary>
        public string PsjCreateTime;
            /// <summary>
        /// 是否拆分关键字
        /// </summary>
        public string PsjIfTreatKey;
            /// <summary>
        /// 是否进行观众查重
        /// </summary>
        public string PsjIfTreatRepeat;
            /// <summary>
        /// 是否进行公司查重
        /// </summary>
        public string PsjIfTreatCom;
            /// <summary>
        /// 公司ID
        /// </summary>
        public string ComID;
            /// <summary>
        /// 展商ID
        /// </summary>
        public string AtrID;
            /// <summary>
        /// 推荐人ID
        /// </summary>
        public string PsjVoucherID;
            /// <summary>
        /// 推荐人类型
        /// </summary>
        public string PsjVoucherType;
            /// <summary>
        /// QQ
        /// </summary>
        public string PsjQQ;
            /// <summary>
        /// MSN
        /// </summary>
        public string PsjMsn;
            /// <summary>
        /// 联系人其他信息
        /// </summary>
        public string PsjOtherLinkInfo;
            /// <summary>
        /// 电话核实
        /// </summary>
        public string PsjIfTelChk;
            /// <summary>
        /// 传真核实
        /// </summary>
        public string PsjIfFaxChk;
            /// <summary>
        /// 邮箱核实
        /// </summary>
        public string PsjIfMailChk;
            /// <summary>
        /// 手机核实
        /// </summary>
        public string PsjIfMobChk;
            /// <summary>
        /// 地址核实
        /// </summary>
        public string PsjIfAddChk;
            /// <summary>
        /// 审核标识
        /// </summary>
        public string PsjFlag;
            /// <summary>
        /// 观众卡号
        /// </summary>
        public string PsjVisitorCard1;
            /// <summary>
        /// 观众卡号
        /// </summary>
        public string PsjVisitorCard2;
            /// <summary>
        /// 创建时间1
        /// </summary>
        public string PsjCreateTime1;
            /// <summary>
        /// 创建时间2
        /// </summary>
        public string PsjCreateTime2;
            /// <summary>
        /// 方式
        /// </summary>
        public string Mode;
            /// <summary>
        /// 排序方式
        /// </summary>
        public string Order;
            /// <summary>
        /// 临时存储字段
        /// </summary>
        public string TempStr;
            /// <summary>
        /// 是否自动分配
        /// </summary>
        public string IsAutoFax;
            /// <summary>
        /// 展位数
        /// </summary>
        public string AtyCount;
            /// <summary>
        /// 英文地址2
        /// </summary>
        public string PsjEAddress2;
            /// <summary>
        /// 英文地址3
        /// </summary>
        public string PsjEAddress3;
        /// <summary>
        /// Mapped and filled like PsjEAddress2 and PsjEAddress3, and carries the same label in the
        /// column map.
        /// </summary>
        public string PsjEAddress4;
            /// <summary>
                /// 初始化数据函数
                /// </summary>
                public TPersonJoin()
                {
					// Running InitializeObj here means TableName, DatabaseColVsFieldName and
					// IdColumnName are set on every instance made with this constructor.
					InitializeObj();
                }

                /// <summary>
                /// 构造函数
                /// </summary>
                /// <param name="TableEName">表名</param>
                public TPersonJoin(string TableEName)
                {
                        InitializeObj();
                }
                /// <summary>
                /// Public, so it can be called again, but each call assigns the same three values
                /// anew and keeps no other state.
                /// </summary>
                public void InitializeObj()
                {
                        TableName="PersonJoin";
                        StringBuilder SB=new StringBuilder();
                        // Each entry ends with ';' and has eleven comma-separated parts: field
                        // name, table, column, three empty parts, a display label, the SQL type, a
                        // flag string and two empty parts. Only this PsjID entry carries the
                        // longer flag string PSQLMV, matching IdColumnName below.
                        SB.Append("PsjID,PersonJoin,PsjID,,,,人员ID,int,PSQLMV,,;");
						SB.Append("PsnID,PersonJoin,PsnID,,,,人员ID,int,QLMV,,;");
						SB.Append("PsjName,PersonJoin,PsjName,,,,人员姓名,nvarchar,QLMV,,;");
						SB.Append("PsjFirstEName,PersonJoin,PsjFirstEName,,,,英文名,nvarchar,QLMV,,;");
						SB.Append("PsjLastEName,PersonJoin,PsjLastEName,,,,英文姓,nvarchar,QLMV,,;");
						SB.Append("PsjGender,PersonJoin,PsjGender,,,,性别,nvarchar,QLMV,,;");
						SB.Append("PsjComName,PersonJoin,PsjComName,,,,公司名称,nvarchar,QLMV,,;");
						SB.Append("PsjComEName,PersonJoin,PsjComEName,,,,公司英文名,nvarchar,QLMV,,;");
						SB.Append("PsjTrade,PersonJoin,PsjTrade,,,,行业,nvarchar,QLMV,,;");
						SB.Append("PsjLevel,PersonJoin,PsjLevel,,,,人员等级,nvarchar,QLMV,,;");
						SB.Append("PsjType,PersonJoin,PsjType,,,,人员类别,nvarchar,QLMV,,;");
						SB.Append("PsjCountryCode,PersonJoin,PsjCountryCode,,,,国家号,nvarchar,QLMV,,;");
						SB.Append("PsjCityCode,PersonJoin,PsjCityCode,,,,区号,nvarchar,QLMV,,;");
						SB.Append("PsjContinent,PersonJoin,PsjContinent,,,,洲,nvarchar,QLMV,,;");
						SB.Append("PsjCountry,PersonJoin,PsjCountry,,,,国家,nvarchar,QLMV,,;");
						SB.Append("PsjArea,PersonJoin,PsjArea,,,,区域,nvarchar,QLMV,,;");
						SB.Append("PsjProvince,PersonJoin,PsjProvince,,,,省市,nvarchar,QLMV,,;");
						SB.Append("PsjCity,PersonJoin,PsjCity,,,,城市,nvarchar,QLMV,,;");
						SB.Append("PsjDistrict,PersonJoin,PsjDistrict,,,,街道,nvarchar,QLMV,,;");
						SB.Append("PsjWebUrl,PersonJoin,PsjWebUrl,,,,网址,nvarchar,QLMV,,;");
						SB.Append("PsjEmail,PersonJoin,PsjEmail,,,,邮箱,nvarchar,QLMV,,;");
						SB.Append("PsjEmail1,PersonJoin,PsjEmail1,,,,邮箱2,nvarchar,QLMV,,;");
						SB.Append("PsjAddress,PersonJoin,PsjAddress,,,,地址,nvarchar,QLMV,,;");
						SB.Append("PsjEAddress,PersonJoin,PsjEAddress,,,,英文地址,nvarchar,QLMV,,;");
						SB.Append("PsjEAddress2,PersonJoin,PsjEAddress2,,,,英文地址,nvarchar,QLMV,,;");
						SB.Append("PsjEAddress3,PersonJoin,PsjEAddress3,,,,英文地址,nvarchar,QLMV,,;");
						SB.Append("PsjEAddress4,PersonJoin,PsjEAddress4,,,,英文地址,nvarchar,QLMV,,;");
						SB.Append("PsjFlag,PersonJoin,PsjFlag,,,,审核标识,nvarchar,QLMV,,;");
						SB.Append("PsjMobile,PersonJoin,PsjMobile,,,,手机,nvarchar,QLMV,,;");
						SB.Append("PsjMobile1,PersonJoin,PsjMobile1,,,,手机2,nvarchar,QLMV,,;");
						SB.Append("PsjTel,PersonJoin,PsjTel,,,,原始电话,nvarchar,QLMV,,;");
						SB.Append("PsjTel1,PersonJoin,PsjTel1,,,,电话1,nvarchar,QLMV,,;");
						SB.Append("PsjTel2,PersonJoin,PsjTel2,,,,电话2,nvarchar,QLMV,,;");
						SB.Append("PsjFax,PersonJoin,PsjFax,,,,原始传真,nvarchar,QLMV,,;");
						SB.Append("PsjFax1,PersonJoin,PsjFax1,,,,传真1,nvarchar,QLMV,,;");
						SB.Append("PsjFax2,PersonJoin,PsjFax2,,,,传真2,nvarchar,QLMV,,;");
						SB.Append("PsjJoinType,PersonJoin,PsjJoinType,,,,参会类型,nvarchar,QLMV,,;");
						SB.Append("PsjZipCode,PersonJoin,PsjZipCode,,,,邮编,nvarchar,QLMV,,;");
						SB.Append("PsjRank,PersonJoin,PsjRank,,,,职务,nvarchar,QLMV,,;");
						SB.Append("PsjERank,PersonJoin,PsjERank,,,,英文职务,nvarchar,QLMV,,;");
						SB.Append("PsjDept,PersonJoin,PsjDept,,,,部门,nvarchar,QLMV,,;");
						SB.Append("PsjEDept,PersonJoin,PsjEDept,,,,部门英文,varchar,QLMV,,;");
						SB.Append("PsjUnifyRank,PersonJoin,PsjUnifyRank,,,,岗位职责,nvarchar,QLMV,,;");
						SB.Append("PsjUnifyDept,PersonJoin,PsjUnifyDept,,,,工作性质,nvarchar,QLMV,,;");
						SB.Append("PsjIDCard,PersonJoin,PsjIDCard,,,,身份证号,varchar,QLMV,,;");
						SB.Append("PsjRemark,PersonJoin,PsjRemark,,,,备注,nvarchar,QLMV,,;");
						SB.Append("PsjExtField1,PersonJoin,PsjExtField1,,,,扩展字段1,nvarchar,QLMV,,;");
						SB.Append("PsjExtField2,PersonJoin,PsjExtField2,,,,扩展字段2,nvarchar,QLMV,,;");
						SB.Append("CreatorID,PersonJoin,CreatorID,,,,创建人,int,QLMV,,;");
						SB.Append("ModifierID,PersonJoin,ModifierID,,,,最后修改人,int,QLMV,,;");
						SB.Append("DeleterID,PersonJoin,DeleterID,,,,删除人,int,QLMV,,;");
						SB.Append("PsjGroup,PersonJoin,PsjGroup,,,,导入批次,varchar,QLMV,,;");
						SB.Append("PsjQuality,PersonJoin,PsjQuality,,,,信息质量,nvarchar,QLMV,,;");
						SB.Append("PsjSource,PersonJoin,PsjSource,,,,数据来源,nvarchar,QLMV,,;");
						SB.Append("PsjPreExhID,PersonJoin,PsjPreExhID,,,,当前展会,varchar,QLMV,,;");
						// The type part records the column's SQL type (int and float for these
						// two), while the matching fields hold the values as text.
						SB.Append("PsjRestDay,PersonJoin,PsjRestDay,,,,停留天数,int,QLMV,,;");
						SB.Append("PsjRestTime,PersonJoin,PsjRestTime,,,,停留时间,float,QLMV,,;");
						SB.Append("PsjVisibility,PersonJoin,PsjVisibility,,,,可见范围,nvarchar,QLMV,,;");
						SB.Append("PsjVisitorCard,PersonJoin,PsjVisitorCard,,,,观众卡号,varchar,QLMV,,;");
						SB.Append("PsjAnswer,PersonJoin,PsjAnswer,,,,调查问题答案,varchar,QLMV,,;");
						SB.Append("PsjComTradeKey1,PersonJoin,PsjComTradeKey1,,,,公司关键字1,nvarchar,QLMV,,;");
						SB.Append("PsjComTradeKey2,PersonJoin,PsjComTradeKey2,,,,公司关键字2,nvarchar,QLMV,,;");
						SB.Append("PsjComNameKey,PersonJoin,PsjComNameKey,,,,公司名称关键词,nvarchar,QLMV,,;");
						SB.Append("PsjComCityKey,PersonJoin,PsjComCityKey,,,,公司城市关键词,nvarchar,QLMV,,;");
						SB.Append("PsjComModelKey,PersonJoin,PsjComModelKey,,,,公司形态关键词,nvarchar,QLMV,,;");
						SB.Append("PsjSysState,PersonJoin,PsjSysState,,,,观众状态,nvarchar,QLMV,,;");
						// Mapped as datetime, but the select lists below return this column
						// converted to date-only text.
						SB.Append("PsjCreateTime,PersonJoin,PsjCreateTime,,,,创建时间,datetime,QLMV,,;");
						SB.Append("PsjIfTreatKey,PersonJoin,PsjIfTreatKey,,,,是否拆分关键字,bit,QLMV,,;");
						SB.Append("PsjIfTreatRepeat,PersonJoin,PsjIfTreatRepeat,,,,是否进行观众查重,bit,QLMV,,;");
						SB.Append("PsjIfTreatCom,PersonJoin,PsjIfTreatCom,,,,是否进行公司查重,bit,QLMV,,;");
						SB.Append("PsjVoucherID,PersonJoin,PsjVoucherID,,,,推荐人ID,nvarchar,QLMV,,;");
						SB.Append("PsjVoucherType,PersonJoin,PsjVoucherType,,,,推荐人类型,nvarchar,QLMV,,;");
						SB.Append("ComID,PersonJoin,ComID,,,,公司ID,int,QLMV,,;");
						SB.Append("AtrID,PersonJoin,AtrID,,,,展商ID,nvarchar,QLMV,,;");
						// Fields with no entry in this map, such as PsjQQ, PsjMsn,
						// PsjOtherLinkInfo, the PsjIf…Chk flags, PsjVisitorCard1/2,
						// PsjCreateTime1/2, Mode, Order, TempStr, IsAutoFax and AtyCount, are also
						// never selected or filled by FillEntity. A new column needs an entry
						// here, in each select list and in FillEntity.
						DatabaseColVsFieldName = SB.ToString();
                        IdColumnName = "PsjID";
        }
                /// <summary>
                /// 根据主键来获取下一级数据集
                /// </summary>
                public void GetOne()
                {
                        StringBuilder theSql = new StringBuilder();
                        // The filters are gathered in this separate string so that the method can
                        // tell below whether any filter was applied at all.
                        string condition=string.Empty;
                        theSql.Append("select  ");
                        // Convert(Char(10), PsjCreateTime, 120) keeps only the yyyy-mm-dd part of
                        // SQL Server's style-120 text and drops the time. The alias keeps the
                        // column name FillEntity expects.
                        theSql.Append("	PsjID,PsjName,PsjFirstEName,PsjLastEName,PsjGender,PsjComName,PsjComEName,PsjTrade,PsjLevel,PsjType,PsjCountryCode,PsjCityCode,PsjContinent,PsjCountry,PsjArea,PsjProvince,PsjCity,PsjDistrict,PsjWebUrl,PsjEmail,PsjEmail1,PsjAddress,PsjEAddress,PsjEAddress2,PsjEAddress3,PsjEAddress4,PsjMobile,PsjMobile1,PsjTel,PsjTel1,PsjTel2,PsjFax,PsjFax1,PsjFax2,PsjJoinType,PsjZipCode,PsjRank,PsjERank,PsjDept,PsjEDept,PsjUnifyRank,PsjUnifyDept,PsjIDCard,PsnID,PsjRemark,PsjExtField1,PsjExtField2,CreatorID,ModifierID,DeleterID,PsjGroup,PsjQuality,PsjSource,PsjPreExhID,PsjRestDay,PsjRestTime,PsjVisibility,PsjVisitorCard,PsjAnswer,PsjComTradeKey1,PsjComTradeKey2,PsjComNameKey,PsjComCityKey,PsjComModelKey,PsjSysState, Convert(Char(10),PsjCreateTime,120) as PsjCreateTime,PsjIfTreatKey,PsjIfTreatRepeat,PsjIfTreatCom,ComID,AtrID,PsjVoucherType,PsjVoucherID,PsjFlag");
						theSql.Append(" from PersonJoin");
						// "1=1" lets every optional filter start with " and" whether or not
						// another filter came before it.
						theSql.Append(" where  1=1 ");
                        if (PsjID!=null)
                        {
                        	// A PsjID of "" still counts as set here, so it produces the filter
                        	// PsjID = '' rather than falling through to the next branch.
                        	condition += "\tand PsjID = '" + EscapeSqlValue(PsjID) + "'\t";
                        }
                        else if (PsnID!=null&&PsjPreExhID!=null)
                        {
                            // Reached only when PsjID is null and both PsnID and PsjPreExhID are
                            // non-null. This branch alone also restricts PsjSysState to the
                            // literal '正常'.
                            condition += " and PsnID='" + EscapeSqlValue(PsnID) + "'";
                            condition +=" and PsjPreExhID='"+EscapeSqlValue(PsjPreExhID)+"' ";
                            condition += " and PsjSysState='正常' ";
                        }

                        // Unlike the other fields, an empty PsjJoinType is skipped as well as a
                        // null one. It is added after either branch, and it can be the only
                        // filter, in which case the first row of that join type is loaded.
                        if (PsjJoinType != null && PsjJoinType != string.Empty)
                        {
                            condition += " and PsjJoinType='" + EscapeSqlValue(PsjJoinType) + "' ";
                        }

                        // With no filter at all, for example PsnID set but PsjPreExhID null and no
                        // join type, the method returns without querying and the fields stay
                        // unchanged.
                        if (condition==string.Empty)
                        {
                            return;
                        }
                        theSql.Append(condition);
                        DataSet Ds=SqlHelper.ExecuteDataset(theSql.ToString());
                        // A null result or an empty first table leaves every field as it was,
                        // including the ones used as filters, so the caller cannot tell a miss
                        // from a hit by the key field alone.
                        if(Ds == null || Ds.Tables[0].Rows.Count <1) return;
                        // Only the first row is used. The query has no ORDER BY, so when several
                        // rows match, the database decides which one comes first.
                        DataRow Row=Ds.Tables[0].Rows[0];
						// Overwrites every field that FillEntity handles with the row's values.
						FillEntity(Row);
                }

                /// <summary>
                /// 把数据行实例化为实体类
                /// </summary>
                /// <param name="Row">数据行</param>
                public void FillEntity(DataRow Row)
                {
						// Each value is read with ToString, and DBNull.ToString gives "", so after
						// a fill none of these fields is null. A later call to GetOneByActorCode
						// would then filter on AtrID = '' instead of skipping AtrID. The row must
						// have every column named here, because the DataRow indexer throws
						// ArgumentException for an unknown column name.
						PsjID = Row["PsjID"].ToString();
						PsnID = Row["PsnID"].ToString();
						PsjName = Row["PsjName"].ToString();
						PsjFirstEName = Row["PsjFirstEName"].ToString();
						PsjLastEName = Row["PsjLastEName"].ToString();
						PsjGender = Row["PsjGender"].ToString();
						PsjComName = Row["PsjComName"].ToString();
						PsjComEName = Row["PsjComEName"].ToString();
						PsjTrade = Row["PsjTrade"].ToString();
						PsjLevel = Row["PsjLevel"].ToString();
						PsjType = Row["PsjType"].ToString();
						PsjCountryCode = Row["PsjCountryCode"].ToString();
						PsjCityCode = Row["PsjCityCode"].ToString();
						PsjContinent = Row["PsjContinent"].ToString();
						PsjCountry = Row["PsjCountry"].ToString();
						PsjArea = Row["PsjArea"].ToString();
						PsjProvince = Row["PsjProvince"].ToString();
						PsjCity = Row["PsjCity"].ToString();
						PsjDistrict = Row["PsjDistrict"].ToString();
						PsjWebUrl = Row["PsjWebUrl"].ToString();
						PsjEmail = Row["PsjEmail"].ToString();
						PsjEmail1 = Row["PsjEmail1"].ToString();
						PsjAddress = Row["PsjAddress"].ToString();
						PsjEAddress = Row["PsjEAddress"].ToString();
						PsjEAddress2 = Row["PsjEAddress2"].ToString();
						PsjEAddress3 = Row["PsjEAddress3"].ToString();
						PsjEAddress4 = Row["PsjEAddress4"].ToString();
						PsjMobile = Row["PsjMobile"].ToString();
						PsjMobile1 = Row["PsjMobile1"].ToString();
						PsjTel = Row["PsjTel"].ToString();
						PsjTel1 = Row["PsjTel1"].ToString();
						PsjTel2 = Row["PsjTel2"].ToString();
						PsjFax = Row["PsjFax"].ToString();
						PsjFax1 = Row["PsjFax1"].ToString();
						PsjFax2 = Row["PsjFax2"].ToString();
						PsjJoinType = Row["PsjJoinType"].ToString();
						PsjZipCode = Row["PsjZipCode"].ToString();
						PsjRank = Row["PsjRank"].ToString();
						PsjERank = Row["PsjERank"].ToString();
						PsjDept = Row["PsjDept"].ToString();
						PsjEDept = Row["PsjEDept"].ToString();
						PsjUnifyRank = Row["PsjUnifyRank"].ToString();
						PsjUnifyDept = Row["PsjUnifyDept"].ToString();
						PsjIDCard = Row["PsjIDCard"].ToString();
						PsjRemark = Row["PsjRemark"].ToString();
						PsjExtField1 = Row["PsjExtField1"].ToString();
						PsjExtField2 = Row["PsjExtField2"].ToString();
						CreatorID = Row["CreatorID"].ToString();
						ModifierID = Row["ModifierID"].ToString();
						DeleterID = Row["DeleterID"].ToString();
						PsjGroup = Row["PsjGroup"].ToString();
						PsjQuality = Row["PsjQuality"].ToString();
						PsjSource = Row["PsjSource"].ToString();
						PsjPreExhID = Row["PsjPreExhID"].ToString();
						PsjRestDay = Row["PsjRestDay"].ToString();
						PsjRestTime = Row["PsjRestTime"].ToString();
						PsjVisibility = Row["PsjVisibility"].ToString();
						PsjVisitorCard = Row["PsjVisitorCard"].ToString();
						PsjAnswer = Row["PsjAnswer"].ToString();
						PsjComTradeKey1 = Row["PsjComTradeKey1"].ToString();
						PsjComTradeKey2 = Row["PsjComTradeKey2"].ToString();
						PsjComNameKey = Row["PsjComNameKey"].ToString();
						PsjComCityKey = Row["PsjComCityKey"].ToString();
						PsjComModelKey = Row["PsjComModelKey"].ToString();
						PsjSysState = Row["PsjSysState"].ToString();
						// Rows from the queries in this class hold date-only text here. A row that
						// holds a raw datetime would give DateTime.ToString output, which depends
						// on the culture.
						PsjCreateTime = Row["PsjCreateTime"].ToString();
						PsjIfTreatKey = Row["PsjIfTreatKey"].ToString();
						PsjIfTreatRepeat = Row["PsjIfTreatRepeat"].ToString();
						PsjIfTreatCom = Row["PsjIfTreatCom"].ToString();
						PsjFlag = Row["PsjFlag"].ToString();
						ComID = Row["ComID"].ToString();
						AtrID = Row["AtrID"].ToString();
						PsjVoucherID = Row["PsjVoucherID"].ToString();
						PsjVoucherType = Row["PsjVoucherType"].ToString();

               }
        #endregion
        /// <summary>
        /// 通过展位号查询观众信息
        /// </summary>
        public void GetOneByActorCode()
        {
            // Uses the same column list and date conversion as GetOne, so FillEntity finds every
            // column it reads.
            StringBuilder theSql = new StringBuilder();
            theSql.Append("select  ");
            theSql.Append("	PsjID,PsjName,PsjFirstEName,PsjLastEName,PsjGender,PsjComName,PsjComEName,PsjTrade,PsjLevel,PsjType,PsjCountryCode,PsjCityCode,PsjContinent,PsjCountry,PsjArea,PsjProvince,PsjCity,PsjDistrict,PsjWebUrl,PsjEmail,PsjEmail1,PsjAddress,PsjEAddress,PsjEAddress2,PsjEAddress3,PsjEAddress4,PsjMobile,PsjMobile1,PsjTel,PsjTel1,PsjTel2,PsjFax,PsjFax1,PsjFax2,PsjJoinType,PsjZipCode,PsjRank,PsjERank,PsjDept,PsjEDept,PsjUnifyRank,PsjUnifyDept,PsjIDCard,PsnID,PsjRemark,PsjExtField1,PsjExtField2,CreatorID,ModifierID,DeleterID,PsjGroup,PsjQuality,PsjSource,PsjPreExhID,PsjRestDay,PsjRestTime,PsjVisibility,PsjVisitorCard,PsjAnswer,PsjComTradeKey1,PsjComTradeKey2,PsjComNameKey,PsjComCityKey,PsjComModelKey,PsjSysState, Convert(Char(10),PsjCreateTime,120) as PsjCreateTime,PsjIfTreatKey,PsjIfTreatRepeat,PsjIfTreatCom,ComID,AtrID,PsjVoucherType,PsjVoucherID,PsjFlag");
            theSql.Append(" from PersonJoin");
            theSql.Append(" where  1=1 ");
            // The three filters are independent and are joined with "and". Each one applies
            // whenever its field is non-null, with no priority between them.
            if (PsjID != null)
            {
                theSql.Append("	and PsjID = '" + EscapeSqlValue(PsjID) + "'	");
            }
            if (AtrID!= null)
            {
                theSql.Append(" and AtrID='"+EscapeSqlValue(AtrID)+"'");
            }
            if (PsjType != null)
            {
                theSql.Append(" and PsjType='" + EscapeSqlValue(PsjType) + "'");
            }
            // This method has no early return like GetOne. When PsjID, AtrID and PsjType are all
            // null, the only condition is 1=1, and the first row of the whole table is loaded.
            DataSet Ds = SqlHelper.ExecuteDataset(theSql.ToString());
            if (Ds == null || Ds.Tables[0].Rows.Count < 1) return;
            // As in GetOne, the first returned row is taken with no ordering, and a miss leaves
            // the fields unchanged.
            DataRow Row = Ds.Tables[0].Rows[0];
            FillEntity(Row);
        }
        /// <summary>
        /// 根据职务和部门查询统一字典表的信息
        /// </summary>
        public static string GetUnifyInfo(string strRank, string strERank, string strDept, string strEDept,string strType)
        {
            // The column to read is picked from two fixed literals, never from caller text, so it
            // can be placed in the SQL unescaped.
            string strFiled = "UfdUnifyRank";
            // Only the exact string "部门" switches to the department column. Any other strType,
            // including null, reads UfdUnifyRank.
            if (strType == "部门")
            {
                strFiled = "UfdUnifyDept";
            }
            StringBuilder theSql = new StringBuilder();
            theSql.Append(" select " + strFiled + " from UnifyDict ");
            theSql.Append(" where ");
            // Inputs are tried in the order Chinese rank, English rank, Chinese department,
            // English department. Each is compared only with "", so a null argument counts as
            // supplied.
            if (strRank != "")
            {
                // With a rank plus either department, the lookup matches UfdRank and UfdDept, and
                // the Chinese department wins over the English one. Example: strRank "R", strDept
                // "", strEDept "E" gives " UfdRank='R' and  UfdDept='E'".
                if (strDept != "" || strEDept != "")
                {
                    theSql.Append(" UfdRank='" + EscapeSqlValue(strRank) + "'");
                    if (strDept != "")
                    {
                        theSql.Append(" and UfdDept='" + EscapeSqlValue(strDept) + "'");
                    }
                    else if (strEDept != "")
                    {
                        theSql.Append(" and  UfdDept='" + EscapeSqlValue(strEDept) + "'");
                    }
                }
                else
                {
                    // With a rank but no department, the rank is matched against UfdKey instead of
                    // UfdRank.
                    theSql.Append(" UfdKey='" + EscapeSqlValue(strRank) + "' ");
                }
            }
            else if (strERank != "")
            {
                // Same pattern as the Chinese-rank branch, reached only when strRank is "".
                if (strDept != "" || strEDept != "")
                {
                    theSql.Append(" UfdRank='" + EscapeSqlValue(strERank) + "'");
                    if (strDept != "")
                    {
                        theSql.Append(" and  UfdDept='" + EscapeSqlValue(strDept) + "'");
                    }
                    else if (strEDept != "")
                    {
                        theSql.Append(" and UfdDept='" + EscapeSqlValue(strEDept) + "'");
                    }
                }
                else
                {
                     theSql.Append(" UfdKey='" + EscapeSqlValue(strERank) + "'");
                }
            }
            else if (strDept != "")
            {
                // With no rank at all, the department is matched against UfdKey. Which department
                // column is read still depends on strType alone.
                theSql.Append(" UfdKey='" + EscapeSqlValue(strDept) + "'");
            }
            else if (strEDept != "")
            {
                   theSql.Append(" UfdKey='" + EscapeSqlValue(strEDept) + "'");
            }
            else
            {
                // Returns "" without querying when all four inputs are empty. That is the same
                // result as a query that finds no rows.
                return "";
            }
           
            DataSet ds = SqlHelper.ExecuteDataset(theSql.ToString());
            string msg = "";
            // Each row's value is appended with a leading ';'. A DBNull value adds empty text,
            // which leaves an empty ";;" segment.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                msg = msg + ";" + row[strFiled];
                
            }
            if (msg!="")
            {
                // The closing ';' puts every value between separators. For rows "A" and "B" the
                // result is ";A;B;", and with no rows it stays "".
                msg = msg + ";";
            }
            return msg;
        }
        /// <summary>
        /// 根据人员ID和展览Code查询观众
        /// </summary>
        public void GetOneByPsnIDExhiCode()
        {
            // Uses the same column list as GetOne so that FillEntity can read the row.
            StringBuilder theSql = new StringBuilder();
            theSql.Append("select  ");
            theSql.Append("	PsjID,PsjName,PsjFirstEName,PsjLastEName,PsjGender,PsjComName,PsjComEName,PsjTrade,PsjLevel,PsjType,PsjCountryCode,PsjCityCode,PsjContinent,PsjCountry,PsjArea,PsjProvince,PsjCity,PsjDistrict,PsjWebUrl,PsjEmail,PsjEmail1,PsjAddress,PsjEAddress,PsjEAddress2,PsjEAddress3,PsjEAddress4,PsjMobile,PsjMobile1,PsjTel,PsjTel1,PsjTel2,PsjFax,PsjFax1,PsjFax2,PsjJoinType,PsjZipCode,PsjRank,PsjERank,PsjDept,PsjEDept,PsjUnifyRank,PsjUnifyDept,PsjIDCard,PsnID,PsjRemark,PsjExtField1,PsjExtField2,CreatorID,ModifierID,DeleterID,PsjGroup,PsjQuality,PsjSource,PsjPreExhID,PsjRestDay,PsjRestTime,PsjVisibility,PsjVisitorCard,PsjAnswer,PsjComTradeKey1,PsjComTradeKey2,PsjComNameKey,PsjComCityKey,PsjComModelKey,PsjSysState, Convert(Char(10),PsjCreateTime,120) as PsjCreateTime,PsjIfTreatKey,PsjIfTreatRepeat,PsjIfTreatCom,ComID,AtrID,PsjVoucherType,PsjVoucherID,PsjFlag");
            theSql.Append(" from PersonJoin");
            theSql.Append(" where  1=1 ");
            // Unlike the PsnID/PsjPreExhID branch of GetOne, this method has no PsjSysState or
            // PsjJoinType filter, and either ID alone is enough to filter.
            if (PsnID != null)
            {
                theSql.Append("	and PsnID = '" + EscapeSqlValue(PsnID) + "'	");
            }
            if (PsjPreExhID != null)
            {
                theSql.Append("	and PsjPreExhID = '" + EscapeSqlValue(PsjPreExhID) + "'	");
            }
            // When both PsnID and PsjPreExhID are null, the only condition is 1=1, and the first
            // row of the whole table is loaded.
            DataSet Ds = SqlHelper.ExecuteDataset(theSql.ToString());
            if (Ds == null || Ds.Tables[0].Rows.Count < 1) return;
            DataRow Row = Ds.Tables[0].Rows[0];
            FillEntity(Row);
        }
        /// <summary>
        /// 列表查询
        /// </summary>
        /// <returns></returns>
        public DataSet GetList()
        {
            // The text from GetSearchCondition is used below as a composite format string.
            string dataSql = GetSearchCondition().ToString();
            // Any {0} in the text becomes empty. Literal braces in the text must be doubled, or
            // string.Format throws FormatException.
            dataSql = string.Format(dataSql, string.Empty);
			// Returns whatever SqlHelper.ExecuteDataset returns, without checking it for null or
			// empty.
			return SqlHelper.ExecuteDataset(dataSql);
        }
        /// <summary>
        /// 列表查询
        /// </summary>
        /// <returns></returns>
        public DataSet GetListByCondition(string condition)
        {
            string dataSql = GetSearchCondition().ToString();
            // condition is inserted verbatim wherever the format text places {0}. It is not passed
            // through EscapeSqlValue here, so it must already be valid SQL with its own values
            // escaped.
            dataSql = string.Format(dataSql, condition);
            return SqlHelper.ExecuteDataset(dataSql);
        }

    }
}
