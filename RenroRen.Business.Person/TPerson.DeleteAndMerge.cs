/*
 * Runs bulk and single-contact operations against the Person table by building SQL text and
 * sending it through SqlHelper: export queries, purging or restoring soft-deleted contacts,
 * grouped statistics, staged login checks, duplicate detection through a stored procedure, and
 * merging two contacts. Values spliced into SQL first pass through CheckNumber or CheckIdList,
 * which throw ArgumentException on anything that is not an integer, or through EscapeSql or
 * GetValue, which double single quotes. Several methods treat an empty ID list as meaning every
 * matching row and swap in a subquery string that is then placed inside IN (...). Multi-statement
 * changes are sent as one array to SqlHelper.ExecuteTransaction, and where a count is returned it
 * is read before that call.
 */
using System;
using System.Data.SqlTypes;
using System.Data;
using System.Text;
using CommonBasic.Common;
using CommonBasic.Data;
using CommonBasic.File;
using RenroRen.Business.Sys.Log;

namespace RenroRen.Business.Person
{
    /// <summary>
    /// 功能描述:联系人
    /// </summary>
    public partial class TPerson : CommonBasic.Common.Entity
    {
        /// <summary>
        /// Returns export rows with Chinese column aliases for the given contacts, or for every
        /// contact in the user's UserDataBox of the given source type when the list is empty.
        /// CheckNumber throws if strUserID is not an integer.
        /// </summary>
        public static DataSet GetExportDataFromBox(string strPersonList, string strUserID, string strUserType, string strDataType)
        {
            // Only the empty string selects the box. A null list goes to CheckIdList, which
            // throws.
            if (strPersonList == "")
            {
                strPersonList = " select UdbSourceID from UserDataBox where UdbUserID=" + CheckNumber(strUserID) + " and UdbUserType='" + EscapeSql(strUserType) + "' and UdbSource='" + EscapeSql(strDataType) + "'";
            }
            else
            {
                // CheckIdList returns the text unchanged after checking each item. "12, 15" passes
                // because each item is trimmed before parsing. "1,2," throws because its last item
                // is empty.
                strPersonList = CheckIdList(strPersonList);
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(" select PsnID as 人员ID,PsnName as 中文姓名,PsnFirstEName as 英文名,");
            sb.Append("PsnLastEName as 英文姓,PsnGender as 称谓,PsnComName as 公司名称,PsnComEName as 公司英文,");
            // This alias has no "as", which T-SQL also accepts as a column alias.
            sb.Append("PsnCountryCode 国家号码,PsnCityCode as 城市区号");
            sb.Append(",PsnContinent as 洲,PsnCountry as 国家,PsnArea as 区域,PsnProvince as 省份,");
            sb.Append("PsnCity as 城市,PsnWebUrl as 网址,PsnEmail as Email1,PsnEmail1 as Email2,");
            sb.Append("PsnAddress as 地址,PsnEAddress as 地址英文,PsnMobile as 手机,PsnMobile1 as 手机2,");
            sb.Append("PsnTel1 as 电话1,PsnTel2 as 电话2,PsnFax1 as 传真1,PsnFax2 as 传真2");
            sb.Append(",PsnQQ as QQ号码,PsnMsn as Msn帐号");
            sb.Append(",PsnOtherLinkInfo as 其他联系信息,PsnZipCode as 邮编,PsnRank as 职务,");
            sb.Append("PsnERank as 职务英文,PsnDept as 部门,PsnEDept as 部门英文,PsnUnifyRank as 岗位职责,");
            sb.Append("PsnType as 人员类别,PsnExtField1 as 标签1,PsnExtField2 as 标签2");
            sb.Append(",PsnUnifyDept as 工作性质,PsnIDCard as 身份证号,PsnRemark as 备注");
            sb.Append(",PsnQuality as 数据质量");

            // These columns come through the left join, so they are null for contacts whose ComID
            // matches no Company row, and those contacts are still exported.
            sb.Append(",c.ComEmail as 公司Email,ComTrade as 所属行业,ComProperty as 公司形态");
            sb.Append(",ComLevel as 公司等级,ComType as 公司性质,ComScope as 业务性质");
            sb.Append(",ComField1 as 公司标签1,ComField2 as 公司标签2,ComRemark as 公司备注");

            // PsnTel and PsnFax are exported under their own aliases, next to the Tel1/Tel2 and
            // Fax1/Fax2 columns.
            sb.Append(",PsnTel as 原始电话,PsnFax as 原始传真");
            sb.Append(" from Person p ");
            sb.Append(" left join Company c on c.ComID=p.ComID");
            // Only contacts in the '正常' state are exported. Listed IDs in any other state are left
            // out of the result without notice.
            sb.Append(" where PsnSysState='正常' ");
            sb.Append(" and PsnID in (" + strPersonList + ")");
            return SqlHelper.ExecuteDataset(sb.ToString());
        }

        /// <summary>
        /// 将指定的数据记录从数据库中物理删除
        /// </summary>
        /// <param name="strPersonList">指定的数据记录ID列表（用逗号分隔）</param>
        /// <returns>删除的记录数，-1失败。</returns>
        private static int ClearPerson(string strPersonList)
        {
            // The count is taken before the deletes run, because afterwards it would read zero.
            // The caller gets the number of matching Person rows as they stood before the
            // transaction, or -1 if ExecuteTransaction reports failure. strPersonList is spliced
            // as given, so it must already be an ID list or a subquery.
            string iCountRecord = SqlHelper.ExecuteScalar("select count(*) from Person where PsnID in (" + strPersonList + ")");
            string[] strArrSql = new string[2];
            // History rows for the same IDs are removed in the same batch as the Person rows,
            // before them.
            strArrSql[0] = " delete from DataChangeHistory where DchSource='person' and DchSourceID in (" + strPersonList + ")";
            strArrSql[1] = " delete from Person where PsnID in (" + strPersonList + ")";
            bool bRet = SqlHelper.ExecuteTransaction(strArrSql);
            if (bRet)
            {
                // int.Parse turns the scalar text from the earlier count into the return value.
                return int.Parse(iCountRecord);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 物理删除数据回收站的数据（已删除状态的）
        /// </summary>
        /// <returns>删除的记录数，-1失败。</returns>
        /// <param name="strPersonList">删除的联系人ID列表</param>
        public static int ClearDeletedPerson(string strPersonList)
        {
            //删除指定的记录
            if (strPersonList == "")
            {
                // An empty list targets every contact whose state is '删除'.
                strPersonList = " select PsnID from Person where PsnSysState='删除'";
            }
            else
            {
                strPersonList = CheckIdList(strPersonList);
            }
            return ClearPerson(strPersonList);
        }

        /// <summary>
        /// 检查指定的记录所属公司是否已被物理删除
        /// </summary>
        public static int CheckComOfDeletedPerson(string strPersonList)
        {
            // Counts listed contacts whose company either does not exist or is not in the '正常'
            // state. A ComID that matches no row also counts. Example: three IDs where one
            // contact's company is marked deleted gives 1. RollBackDeletedPerson skips exactly
            // these contacts, so a nonzero result tells the caller some will not be restored.
            if (strPersonList == "")
            {
                strPersonList = " select PsnID from Person where PsnSysState='删除'";
            }
            else
            {
                strPersonList = CheckIdList(strPersonList);
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(" select count(*) from Person p where PsnID in (" + strPersonList + ")");
            sb.Append(" and not exists (select c.ComID from Company c ");
            sb.Append(" where c.ComID=p.ComID and c.ComSysState='正常')");
            string iCount = SqlHelper.ExecuteScalar(sb.ToString());
            return int.Parse(iCount);
        }

        /// <summary>
        /// 恢复备份(指定的记录)
        /// 把指定的状态值改为正常即可
        /// </summary>
        /// <param name="SelectedPerson">指定的记录列表</param>
        /// <returns>恢复的记录数，-1失败。</returns>
        public static Int32 RollBackDeletedPerson(String SelectedPerson)
        {
            // An empty list again means all contacts in the '删除' state.
            if (SelectedPerson == "")
            {
                SelectedPerson = " select PsnID from Person where PsnSysState='删除'";
            }
            else
            {
                SelectedPerson = CheckIdList(SelectedPerson);
            }
            // This count uses the same company filter as the update below, so the returned number
            // matches the rows that qualify for restore, read before the transaction.
            string iCountRecord = SqlHelper.ExecuteScalar("select count(*) from Person p where PsnID in (" + SelectedPerson + ") and Exists(select c.ComID from Company c where c.ComID=p.ComID and c.ComSysState='正常')");

            String[] strArrSql = new String[3];
            StringBuilder sb = new StringBuilder();
            sb.Append(" Update Person Set PsnSysState='正常' ");
            sb.Append(" where PsnID in ( " + SelectedPerson + ")");
            // The UPDATE target has no alias, so the subquery correlates through the table name
            // person.
            sb.Append(" and exists(select c.comid from company c where c.comid=person.comid ");
            sb.Append(" and c.comsysstate='正常') ");
            strArrSql[0] = sb.ToString();
            sb = new StringBuilder();
            // PersonJoin rows that point at any listed ID are detached: PsnID is reset to 0,
            // PsjIfTreatRepeat to 0 and PsjSysState to '0'. This statement has no company filter,
            // so it also covers IDs that the first statement leaves unrestored.
            sb.Append(" update PersonJoin set PsjIfTreatRepeat=0,PsnID=0,PsjSysState='0' ");
            sb.Append(" where PsnID in ( " + SelectedPerson + ")");
            strArrSql[1] = sb.ToString();
            // Sets DctValue to 1 on the public-dictionary system-switch row named 人员查重, in the
            // same batch as the restore.
            strArrSql[2] = " update dict set DctValue=1 where DctType='系统开关' and DctName='人员查重' and DctBigType='公共字典'";
            //执行SQL批量修改
            bool bRet1 = SqlHelper.ExecuteTransaction(strArrSql);
            // -1 means ExecuteTransaction reported failure. Otherwise the result is the count read
            // beforehand.
            if (bRet1)
            {
                return int.Parse(iCountRecord);
            }
            else
            {
                return -1;
            }
        }

        #region 根据UserID获得用户参与的展览列表
        /// <summary>
        /// Lists the exhibitions that the given contact has PersonJoin rows for, except CurExhiID.
        /// JoinType is '观众' when ActorCode is null or empty, and '展商' otherwise. Because of the
        /// left join, a join row with no matching exhibition still appears, with a null ExhName.
        /// Both IDs must be integers or CheckNumber throws.
        /// </summary>
        public static DataSet GetPersonJoinExhiList(string UserID, string CurExhiID)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" select ExhName,ExhID, ");
            sb.Append(" (case isnull(ActorCode,'') when '' then '观众' else '展商' end) as JoinType ");
            sb.Append(" from PersonJoin j left join Exhibition e");
            sb.Append(" on e.ExhID=j.PsjPreExhID ");
            sb.Append(" where PsnID=" + CheckNumber(UserID));
            sb.Append(" and PsjPreExhID<>" + CheckNumber(CurExhiID));
            DataSet mydataset = SqlHelper.ExecuteDataset(sb.ToString());
            return mydataset;
        }
        #endregion

        #region 修改该用户某展览的参展信息
        /// <summary>
        /// Copies this contact's current field values onto its PersonJoin row for ExhID, ignoring
        /// rows in the '删除' state. It returns false when no such row is found, and true only when
        /// TPersonJoin.Update reports exactly one affected row.
        /// </summary>
        public bool UpdateExhiVisitorInfo(string ExhID)
        {
            // The instance's PsnID is spliced directly. Only ExhID goes through CheckNumber.
            string PsjID = SqlHelper.ExecuteScalar(" select PsjID from PersonJoin where PsnID=" + PsnID + " and PsjPreExhID=" +
                CheckNumber(ExhID) + " and PsjSysState!='删除' ");
            if (PsjID == "")
                return false;
            // A fresh TPersonJoin is keyed by the found PsjID, and only the properties assigned
            // below are given values.
            TPersonJoin PersonJoin = new TPersonJoin();
            PersonJoin.PsjID = PsjID;
            PersonJoin.PsjName = PsnName;
            PersonJoin.PsjFirstEName = PsnFirstEName;
            PersonJoin.PsjLastEName = PsnLastEName;
            PersonJoin.PsjGender = PsnGender;
            PersonJoin.PsjComName = PsnComName;
            PersonJoin.PsjComEName = PsnComEName;
            PersonJoin.PsjLevel = PsnLevel;
            PersonJoin.PsjCountryCode = PsnCountryCode;
            PersonJoin.PsjCityCode = PsnCityCode;
            PersonJoin.PsjContinent = PsnContinent;
            PersonJoin.PsjCountry = PsnCountry;
            PersonJoin.PsjArea = PsnArea;
            PersonJoin.PsjProvince = PsnProvince;
            PersonJoin.PsjCity = PsnCity;
            PersonJoin.PsjDistrict = PsnDistrict;
            PersonJoin.PsjWebUrl = PsnWebUrl;
            PersonJoin.PsjEmail = PsnEmail;
            PersonJoin.PsjEmail1 = PsnEmail1;
            PersonJoin.PsjAddress = PsnAddress;
            PersonJoin.PsjEAddress = PsnEAddress;
            PersonJoin.PsjMobile = PsnMobile;
            PersonJoin.PsjMobile1 = PsnMobile1;
            PersonJoin.PsjTel = PsnTel;
            PersonJoin.PsjTel1 = PsnTel1;
            PersonJoin.PsjTel2 = PsnTel2;
            PersonJoin.PsjFax = PsnFax;
            PersonJoin.PsjFax1 = PsnFax1;
            PersonJoin.PsjFax2 = PsnFax2;
            PersonJoin.PsjZipCode = PsnZipCode;
            PersonJoin.PsjRank = PsnRank;
            PersonJoin.PsjERank = PsnERank;
            PersonJoin.PsjDept = PsnDept;
            PersonJoin.PsjEDept = PsnEDept;
            PersonJoin.PsjUnifyRank = PsnUnifyRank;
            PersonJoin.PsjUnifyDept = PsnUnifyDept;
            PersonJoin.PsjVisibility = PsnVisibility;
            PersonJoin.PsjLevel = PsnLevel;

            // The match-key fields are copied along with the contact details.
            PersonJoin.PsjComTradeKey1 = PsnComTradeKey1;
            PersonJoin.PsjComTradeKey2 = PsnComTradeKey2;
            PersonJoin.PsjComNameKey = PsnComNameKey;
            PersonJoin.PsjComCityKey = PsnComCityKey;
            PersonJoin.PsjComModelKey = PsnComModelKey;
            PersonJoin.PsjRemark = PsnRemark;
            int iRet = PersonJoin.Update();
            // Any result other than 1, including 0 or several rows, gives false.
            if (iRet == 1) return true;
            else return false;
        }
        #endregion


        /// <summary>
        /// 获取该展览观众总人数
        /// </summary>
        /// <param name="ExhID">展览ID</param>
        /// <returns>String</returns>
        public string GetExhiVisitorNum(string ExhID)
        {
            // ExhID may be a comma-separated list. The count covers contacts in the '正常' state
            // that have at least one non-deleted join in any listed exhibition. The IN subquery
            // means a contact who joined two listed exhibitions is counted once. The scalar is
            // returned as text.
            StringBuilder sb = new StringBuilder();
            sb.Append(" SELECT COUNT(*) FROM Person");
            sb.Append(" WHERE PsnSysState='正常' AND");
            sb.Append(" PsnID IN");
            sb.Append(" (SELECT DISTINCT PsnID FROM PersonJoin");
            sb.Append(" WHERE PsjPreExhID IN (" + CheckIdList(ExhID) + ")");
            sb.Append(" AND PsjSysState <>'删除') ");
            string strNum = SqlHelper.ExecuteScalar(sb.ToString());
            return strNum;
        }

        /// <summary>
        /// 按照一组主键值删除内容
        /// </summary>
        /// <param name="PsnIDStr">一组主键值</param>
        public static int Delete(string PsnIDStr)
        {
            //删除指定的记录
            StringBuilder sb = new StringBuilder();
            // This removes Person rows only, unlike ClearPerson, which also clears
            // DataChangeHistory. It returns whatever ExecuteSQL returns for the statement.
            sb.Append(" DELETE FROM Person");
            sb.Append(" WHERE (PsnID IN (" + CheckIdList(PsnIDStr) + "))");
            return SqlHelper.ExecuteSQL(sb.ToString());
        }

        /// <summary>
        /// 更改用户密码
        /// </summary>
        /// <param name="PsnLoginName">用户名</param>
        /// <param name="PsnLoginPwd">密码</param>
        /// <returns>执行结果</returns>
        public static int UpdateLoginPwd(string PsnLoginName, string PsnLoginPwd)
        {
            // Both values are quote-escaped, and every row whose PsnLoginName equals the given
            // name is updated.
            StringBuilder sb = new StringBuilder();
            sb.Append(" UPDATE Person SET  PsnLoginPwd = '" + EscapeSql(PsnLoginPwd) + "'");
            sb.Append(" WHERE (PsnLoginName='" + EscapeSql(PsnLoginName) + "')");
            return SqlHelper.ExecuteSQL(sb.ToString());
        }


        /// <summary>
        /// Checks a login in stages on one probe object, returning 1 when the name lookup finds
        /// nothing, 2 when the password lookup finds nothing, 3 when the state lookup finds
        /// nothing, 4 when more than one row remains, and 0 on a single match. Each stage sets one
        /// more property on the same probe before calling GetList again, so later calls carry the
        /// earlier values as well. strNtype and strPtype choose which column receives each value,
        /// and an unknown type falls back to PsnLoginName or PsnLoginPwd.
        /// </summary>
        public int CheckLogin(string strNtype, string strLoginName, string strPtype, string strLoginPwd)
        {
            //检查用户名是否正确
            TPerson mydataObject = new TPerson();
            switch (strNtype)
            {
                case "mobile":
                    mydataObject.PsnMobile = strLoginName;
                    break;
                case "email":
                    mydataObject.PsnEmail = strLoginName;
                    break;
                case "name":
                    mydataObject.PsnName = strLoginName;
                    break;
                case "comname":
                    mydataObject.PsnComName = strLoginName;
                    break;
                case "loginname":
                    mydataObject.PsnLoginName = strLoginName;
                    break;
                case "loginpwd":
                    mydataObject.PsnLoginPwd = strLoginName;
                    break;
                case "remark":
                    mydataObject.PsnRemark = strLoginName;
                    break;
                default:
                    mydataObject.PsnLoginName = strLoginName;
                    break;
            }
            // A null DataSet, a DataSet with no table, or an empty first table all give code 1.
            DataSet ds = mydataObject.GetList();
            if (ds == null)
            {
                return 1;
            }
            else
            {
                if (ds.Tables.Count < 1)
                {
                    return 1;
                }
                else
                {
                    // The name lookup matched, so the second value is put into the column chosen
                    // by strPtype.
                    if (ds.Tables[0].Rows.Count < 1)
                        return 1;
                    //检查密码是否正确
                    switch (strPtype)
                    {
                        case "mobile":
                            mydataObject.PsnMobile = strLoginPwd;
                            break;
                        case "email":
                            mydataObject.PsnEmail = strLoginPwd;
                            break;
                        case "name":
                            mydataObject.PsnName = strLoginPwd;
                            break;
                        case "comname":
                            mydataObject.PsnComName = strLoginPwd;
                            break;
                        case "loginname":
                            mydataObject.PsnLoginName = strLoginPwd;
                            break;
                        case "loginpwd":
                            mydataObject.PsnLoginPwd = strLoginPwd;
                            break;
                        case "remark":
                            mydataObject.PsnRemark = strLoginPwd;
                            break;
                        default:
                            mydataObject.PsnLoginPwd = strLoginPwd;
                            break;
                    }
                    // Second lookup. The same three empty cases give code 2.
                    ds = mydataObject.GetList();
                    if (ds == null)
                    {
                        return 2;
                    }
                    else
                    {
                        if (ds.Tables.Count < 1)
                        {
                            return 2;
                        }
                        else
                        {
                            if (ds.Tables[0].Rows.Count < 1)
                                return 2;
                            //检查状态是否正常
                            mydataObject.PsnSysState = "正常";
                            // PsnSysState is set to '正常' on the probe just before this third
                            // lookup. An empty result gives 3.
                            ds = mydataObject.GetList();
                            if (ds == null)
                            {
                                return 3;
                            }
                            else
                            {
                                if (ds.Tables.Count < 1)
                                {
                                    return 3;
                                }
                                else
                                {
                                    // Two or more rows give 4 rather than picking one of them.
                                    if (ds.Tables[0].Rows.Count < 1)
                                        return 3;
                                    else if (ds.Tables[0].Rows.Count > 1)
                                        return 4;
                                    else
                                    {
                                        // Fills the current instance, not the probe, from the
                                        // single matching row, and only then returns 0.
                                        FillObjByDataRow(ds.Tables[0].Rows[0]);
                                        return 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 按照匹配码获得统计信息列表
        /// </summary>
        /// <param name="KeyType">匹配项目</param>
        /// <param name="UserType">用户类型</param>
        /// <param name="UserID">用户ID</param>
        /// <param name="strMax">最大值</param>
        /// <param name="strMin">最小值</param>
        /// <param name="Export">是否导出</param>
        /// <returns></returns>
        public static DataSet GetStatListByKey(string KeyType, bool IsBox, bool IsOrderByeKey, string UserType, string UserID, string strMax, string strMin, string Export, string strDataScope)
        {
            // Builds one grouped statistic chosen by KeyType, returning charkey and StatCount
            // columns. For the key-based and place cases, StatCount is text of the form
            // "persons(companies)", such as "12(5)". strDataScope is inserted verbatim after each
            // PsnSysState condition, so it must begin with " and ". strMin and strMax filter on
            // OrderKey, and Export set to "Export" logs the query first.
            StringBuilder sb = new StringBuilder();
            StringBuilder strWhere = new StringBuilder();
            strWhere.Append(strDataScope);
            // StatCount is numeric only in the UnifyDept, UnifyRank, Rank and Dept cases. The
            // other cases switch filtering and sorting to the numeric PersonCount column.
            string OrderKey = "StatCount";
            switch (KeyType)
            {
                // Persons are counted under PsnComTradeKey1 and PsnComTradeKey2 through UNION ALL
                // and then summed. A person with key A in both fields adds 2 to A. A person with A
                // and B adds 1 to each.
                case "UnitKey":
                    sb.Append(" select charkey,Convert(varchar(20),PersonCount)+'('+convert(varchar(20),ComCount)+')' as StatCount from ( ");
                    // ComCount counts Company rows whose ComID belongs to a person carrying this
                    // key in either trade-key field, with the data scope applied again.
                    sb.Append(" select charkey,PersonCount,(select count(1) from company where comid in (select distinct comid from person where (PsnComTradeKey1=aa.charkey or PsnComTradeKey2=aa.charkey)" + strWhere.ToString() + ")) as ComCount from ( ");
                    sb.Append(" select k as charkey,sum(c1) as PersonCount from ");
                    sb.Append(" ( ");
                    sb.Append(" select PsnComTradeKey1 as k,count(*) c1 from person ");
                    sb.Append("  where isnull(PsnComTradeKey1,'')<>''and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append("  group by PsnComTradeKey1 ");
                    sb.Append(" union all ");
                    sb.Append(" select PsnComTradeKey2 as k,count(*) c1 from Person ");
                    sb.Append(" where isnull(PsnComTradeKey2,'')<>''and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnComTradeKey2 ");
                    sb.Append(" ) bb group by k)aa )z ");
                    OrderKey = "PersonCount";
                    break;
                // Same shape as UnitKey but over the single PsnComNameKey column, so the sum per
                // key equals its count.
                case "Unit":
                    sb.Append(" select charkey,Convert(varchar(20),PersonCount)+'('+convert(varchar(20),ComCount)+')' as StatCount from ( ");
                    sb.Append(" select charkey,PersonCount,(select count(1) from company where comid in (select distinct comid from person where PsnComNameKey=aa.charkey " + strWhere.ToString() + ")) as ComCount from ( ");
                    sb.Append(" select k as charkey,sum(c1) as PersonCount from ");
                    sb.Append(" ( ");
                    sb.Append(" select PsnComNameKey as k,count(*) c1 from person ");
                    sb.Append("  where isnull(PsnComNameKey,'')<>''and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append("  group by PsnComNameKey ");
                    sb.Append(" ) bb group by k)aa )z  ");
                    OrderKey = "PersonCount";
                    break;
                // Same as the Unit case, using PsnComModelKey.
                case "Mode":
                    sb.Append(" select charkey,Convert(varchar(20),PersonCount)+'('+convert(varchar(20),ComCount)+')' as StatCount from ( ");
                    sb.Append(" select charkey,PersonCount,(select count(1) from company where comid in (select distinct comid from person where PsnComModelKey=aa.charkey " + strWhere.ToString() + ")) as ComCount from ( ");
                    sb.Append(" select k as charkey,sum(c1) as PersonCount from ");
                    sb.Append(" ( ");
                    sb.Append(" select PsnComModelKey as k,count(*) c1 from person ");
                    sb.Append("  where isnull(PsnComModelKey,'')<>''and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append("  group by PsnComModelKey ");
                    sb.Append(" ) bb group by k)aa )z  ");
                    OrderKey = "PersonCount";
                    break;
                // The grouping is wrapped in a derived table x so the WHERE added later can refer
                // to the StatCount alias.
                case "UnifyDept":
                    sb.Append(" select * from (");
                    sb.Append(" select PsnUnifyDept as charKey,count(*) as StatCount from Person ");
                    sb.Append(" where isnull(PsnUnifyDept,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnUnifyDept");
                    sb.Append(" ) x ");
                    break;
                case "UnifyRank":
                    sb.Append(" select * from (");
                    sb.Append(" select PsnUnifyRank as charKey,count(*) as StatCount from Person ");
                    sb.Append(" where isnull(PsnUnifyRank,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnUnifyRank");
                    sb.Append(" ) x ");
                    break;
                // Chinese and English ranks are pooled, so equal text in either column merges.
                // Three contacts with PsnRank 'CEO' and two with PsnERank 'CEO' give a StatCount
                // of 5.
                case "Rank":
                    sb.Append(" select * from (");
                    sb.Append("select charkey,sum(number) as StatCount from ");
                    sb.Append("(");
                    sb.Append(" select PsnRank as charkey,count(*) as number from Person ");
                    sb.Append(" where isnull(PsnRank,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnRank ");
                    sb.Append(" union all ");
                    sb.Append(" select PsnERank as charkey,count(*) as number from Person ");
                    sb.Append(" where isnull(PsnERank,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnERank ");
                    sb.Append(") as a group by charKey");
                    sb.Append(" ) x ");
                    break;
                // Department counts pool PsnDept and PsnEDept the same way as the Rank case.
                case "Dept":
                    sb.Append(" select * from (");
                    sb.Append("select charkey,sum(number) as StatCount from ");
                    sb.Append("(");
                    sb.Append(" select PsnDept as charkey,count(*) as number from Person ");
                    sb.Append(" where isnull(PsnDept,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnDept ");
                    sb.Append(" union all ");
                    sb.Append(" select PsnEDept as charkey,count(*) as number from Person ");
                    sb.Append(" where isnull(PsnEDept,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnEDept ");
                    sb.Append(") as a group by charKey");
                    sb.Append(" ) x ");
                    break;
                // The inner query groups by city and ComID. The outer query sums persons and
                // counts those groups. A city with 3 people at company 1 and 2 at company 2 yields
                // "5(2)". Null ComIDs form one group.
                case "City":
                    sb.Append(" select charKey, StatCount from (");
                    sb.Append(" select psnCity as charKey,sum(PersonCount) as PersonCount, ");
                    sb.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    sb.Append(" from ( ");
                    sb.Append(" select PsnCity ,ComID,count(*) as PersonCount from Person ");
                    sb.Append(" where isnull(PsnCity,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnCity,ComID)x ");
                    sb.Append(" group by psnCity ) z");
                    OrderKey = "PersonCount";
                    break;
                // Province, Area and Country repeat the City pattern on their own columns.
                case "Province":
                    sb.Append(" select charKey, StatCount from (");
                    sb.Append(" select PsnProvince as charKey,sum(PersonCount) as PersonCount, ");
                    sb.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    sb.Append(" from ( ");
                    sb.Append(" select PsnProvince ,ComID,count(*) as PersonCount from Person ");
                    sb.Append(" where isnull(PsnProvince,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnProvince,ComID)x ");
                    sb.Append(" group by PsnProvince )z");
                    OrderKey = "PersonCount";
                    break;
                case "Area":
                    sb.Append(" select charKey, StatCount from (");
                    sb.Append(" select PsnArea as charKey,sum(PersonCount) as PersonCount, ");
                    sb.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    sb.Append(" from ( ");
                    sb.Append(" select PsnArea ,ComID,count(*) as PersonCount from Person ");
                    sb.Append(" where isnull(PsnArea,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnArea,ComID)x ");
                    sb.Append(" group by PsnArea )z");
                    OrderKey = "PersonCount";
                    break;
                case "Country":
                    sb.Append(" select charKey, StatCount from (");
                    sb.Append(" select PsnCountry as charKey,sum(PersonCount) as PersonCount, ");
                    sb.Append(" Convert(varchar(20),sum(PersonCount))+'('+convert(varchar(20),count(*))+')' as StatCount ");
                    sb.Append(" from ( ");
                    sb.Append(" select PsnCountry,ComID,count(*) as PersonCount from Person ");
                    sb.Append(" where isnull(PsnCountry,'')<>'' and PsnSysState='正常' ");
                    sb.Append(strWhere.ToString());
                    sb.Append(" group by PsnCountry,ComID)x ");
                    sb.Append(" group by PsnCountry )z");
                    OrderKey = "PersonCount";
                    break;
                default:
                    break;
            }
            // The filters apply to the outer derived table, and CheckNumber throws on a
            // non-integer bound.
            if (strMin != "")
            {
                sb.Append(" where " + OrderKey + ">=" + CheckNumber(strMin));
            }
            if (strMax != "")
            {
                // The second bound uses "and" only when a minimum was added. strMin "10" with
                // strMax "50" gives " where PersonCount>=10 and PersonCount<=50".
                sb.Append((strMin != "" ? " and " : " where ") + OrderKey + "<=" + CheckNumber(strMax));
            }
            // Alphabetical order by key, or otherwise by count descending with the key breaking
            // ties.
            if (IsOrderByeKey == true)
            {
                sb.Append(" order by charkey");
            }
            else
            {
                sb.Append(" order by " + OrderKey + " desc,charkey");
            }
            // The SQL text is logged under the user's ID only when Export equals "Export" exactly,
            // before the query runs.
            if (Export == "Export")//导出
            {
                TOperationLog.SaveLog("导出", "导出信息一览中" + KeyType + "的全部列表", sb.ToString(), UserID);
            }
            return SqlHelper.ExecuteDataset(sb.ToString());
        }

        /// <summary>
        /// 获所选择的公司列表对应的联系人列表
        /// </summary>
        /// <param name="ComIDList">联系人所在公司编号列表</param>
        /// <returns>DataSet</returns>
        public static DataSet GetPersonListByUnitList(string ComIDList, string strOrder, string UserID, string UserType, string PotentialExhID, string strDataScope)
        {
            // Rebuilds this user's SearchTable rows with source 'v' from the contacts at the given
            // companies, then passes them to AddPersonComToSearchTable and GetSearchDataSet. The
            // delete must come before the insert so earlier results do not mix in. The delete, the
            // insert and the helper calls are separate calls, not one transaction.
            UserID = CheckNumber(UserID);
            ComIDList = CheckIdList(ComIDList);
            StringBuilder sb = new StringBuilder();
            sb.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // With PotentialExhID, only contacts that have PotentialVisitor rows for those
            // exhibitions are inserted.
            if (PotentialExhID != "")
            {
                sb.Append(" select 'v','" + EscapeSql(UserType) + "'," + UserID + ",v.PsnID");
                sb.Append(" from Person v,PotentialVisitor p where PsnSysState='正常' and v.PsnID = p.PsnID and ComID in (" + ComIDList + ") ");
                sb.Append(" and p.ExhID in (" + CheckIdList(PotentialExhID) + ")");
                // strDataScope sits in a subquery over Person alone, so its column names resolve
                // only against Person and not against PotentialVisitor, which also has PsnID.
                sb.Append(" and v.PsnID in (select PsnID from Person where PsnSysState='正常' " + strDataScope + ")");
            }
            else
            {
                sb.Append(" select 'v','" + EscapeSql(UserType) + "'," + UserID + ",PsnID");
                sb.Append(" from Person v where PsnSysState='正常' ");
                sb.Append(" and ComID in (" + ComIDList + ")");
                // Without the join, the data-scope fragment is appended directly to the WHERE
                // clause.
                sb.Append(strDataScope);
            }

            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + EscapeSql(UserType) + "'");
            SqlHelper.ExecuteSQL(sb.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(strOrder, UserID, UserType);
        }

        //检查访客是否已经提交过
        public static string CheckVisitor(string ClientID, string VisitorClientID)
        {
            // Returns the scalar text for a contact whose PsnRemark equals ClientID and whose
            // PsnVoucherID equals VisitorClientID. The second value must be an integer or
            // CheckNumber throws.
            StringBuilder sb=new StringBuilder();
            sb.Append(" select PsnID from Person ");
            sb.Append(" where PsnRemark='"+EscapeSql(ClientID)+"' ");
            sb.Append(" and PsnVoucherID="+CheckNumber(VisitorClientID));
            return SqlHelper.ExecuteScalar(sb.ToString());
        }

        #region 联系人重复检查及合并

        /// <summary>
        /// 联系人重复检查
        /// </summary>
        /// <returns>是否发现重复 0 没有 其他 重复的联系人ID</returns>
        public string FindRepeat()
        {
            // Loads the 'v' duplicate-check settings, passes this contact's fields and those
            // weights to sp_Person_FindRepeat, and returns the @PsnID output as text. iFlag
            // records the last step reached so that the catch block logs where a failure happened.
            // Any exception gives "0".
            int iFlag = 0;
            try
            {
                DataSet ds = null;
                ds = SqlHelper.ExecuteDataset("select RpsFieldName,RpsPercent from RepeatSet where RpsType='v'");
                iFlag = 1;
                // A null DataSet throws here and is logged with step 1. An empty settings table
                // returns "0" without calling the procedure.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    return "0";
                }
                iFlag = 2;
                // These defaults remain whenever RepeatSet has no row for that field name.
                string intRate = "100";
                string intPsnComName = "0";
                string intPsnTel = "0";
                string intPsnEmail = "0";
                string intPsnFax = "0";
                string intPsnMobile = "0";
                string intPsnAddress = "0";
                string intPsnZipCode = "0";
                string intvEmail = "0";
                string intvMobile = "0";
                string inttype = "0";
                string intUseVerify = "0";
                string intFillLinkInfo = "0";
                iFlag = 3;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Unknown field names are ignored. If a name repeats, the later row wins.
                    switch (dr["RpsFieldName"].ToString())
                    {
                        case "Rate":
                            intRate = dr["RpsPercent"].ToString();
                            break;
                        case "PsnComName":
                            intPsnComName = dr["RpsPercent"].ToString();
                            break;
                        case "PsnTel":
                            intPsnTel = dr["RpsPercent"].ToString();
                            break;
                        case "PsnEmail":
                            intPsnEmail = dr["RpsPercent"].ToString();
                            break;
                        case "PsnFax":
                            intPsnFax = dr["RpsPercent"].ToString();
                            break;
                        case "PsnMobile":
                            intPsnMobile = dr["RpsPercent"].ToString();
                            break;
                        case "PsnAddress":
                            intPsnAddress = dr["RpsPercent"].ToString();
                            break;
                        case "PsnZipCode":
                            intPsnZipCode = dr["RpsPercent"].ToString();
                            break;
                        case "vEmail":
                            intvEmail = dr["RpsPercent"].ToString();
                            break;
                        case "vMobile":
                            intvMobile = dr["RpsPercent"].ToString();
                            break;
                        case "inttype":
                            inttype = dr["RpsPercent"].ToString();
                            break;
                        case "intUseVerify":
                            intUseVerify = dr["RpsPercent"].ToString();
                            break;
                        case "intFillLinkInfo":
                            intFillLinkInfo = dr["RpsPercent"].ToString();
                            break;
                    }
                }

                iFlag = 4;
                string PersonID = "0";
                // An unsaved contact has a null PsnID, so 0 is passed instead.
                if (PsnID != null)
                    PersonID = PsnID;

                iFlag = 5;
                StringBuilder sb = new StringBuilder();
                // @PsnID starts at 0 before the procedure call, and its final value is what the
                // closing select returns.
                sb.Append(" declare @PsnID int ");
                sb.Append(" select @PsnID=0 ");
                // Text fields are quote-escaped through GetValue. The RpsPercent values are placed
                // without quotes, so they go in as numeric arguments in the order the procedure
                // lists them.
                sb.Append(" Execute dbo.sp_Person_FindRepeat '" + GetValue(PsnName) + "','" + GetValue(PsnFirstEName) + "'");
                sb.Append(",'" + GetValue(PsnLastEName) + "','" + GetValue(PsnComName) + "','" + GetValue(PsnComEName) + "','" + GetValue(PsnComCityKey) + "'");
                sb.Append(",'" + GetValue(PsnComNameKey) + "','" + GetValue(PsnComTradeKey1) + "'");
                sb.Append(",'" + GetValue(PsnComTradeKey2) + "'");
                sb.Append(",'" + GetValue(PsnAddress) + "','" + GetValue(PsnEAddress) + "','" + GetValue(PsnZipCode) + "','" + GetValue(PsnTel1) + "','" + GetValue(PsnTel2) + "'");
                sb.Append(",'" + GetValue(PsnFax1) + "','" + GetValue(PsnFax2) + "','" + GetValue(PsnMobile) + "','" + GetValue(PsnMobile1) + "','" + GetValue(PsnEmail) + "'");
                sb.Append(",'" + GetValue(PsnEmail1) + "'," + PersonID + "," + intRate + "," + intPsnComName + "");
                sb.Append("," + intPsnTel + "," + intPsnEmail + "," + intPsnFax + "," + intPsnMobile + "");
                sb.Append("," + intPsnAddress + "," + intPsnZipCode + "," + intvEmail + "," + intvMobile + "");
                sb.Append("," + inttype + "," + intUseVerify + ",@PsnID output");
                sb.Append(" select @PsnID ");
                iFlag = 6;
                return SqlHelper.ExecuteScalar(sb.ToString());
            }
            catch (Exception e)
            {
                // The log entry is tagged with the step number, for example "FindRepeat:5".
                FileLog.WriteLog("FindRepeat:" + iFlag.ToString(), e.Message);
            }
            return "0";
        }

        /// <summary>
        /// Returns "" for null and otherwise doubles each single quote, so O'Neil becomes O''Neil.
        /// </summary>
        private string GetValue(string strSource)
        {
             if (strSource==null)
            {
                return "";
            }
            else
            {
                return strSource.Replace("'", "''");
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string strSource)
        {
            // Static form of the same escaping, used by the static query builders.
            if (strSource == null)
            {
                return "";
            }
            return strSource.Replace("'", "''");
        }

        /// <summary>
        /// 检查参数是否为整数
        /// </summary>
        private static string CheckNumber(string strSource)
        {
            // Accepts any text that long.TryParse reads after trimming, such as " 42" or "-7", and
            // returns the original untrimmed string. Null, "" or "12a" throw ArgumentException.
            long lValue;
            if (strSource == null || !long.TryParse(strSource.Trim(), out lValue))
            {
                throw new ArgumentException("参数必须为整数", "strSource");
            }
            return strSource;
        }

        /// <summary>
        /// 检查参数是否为逗号分隔的整数列表
        /// </summary>
        private static string CheckIdList(string strSource)
        {
            // Splits on commas and checks each item, so an empty string becomes one empty item and
            // throws. Callers that treat "" as "all rows" therefore test for it before calling.
            if (strSource == null)
            {
                throw new ArgumentException("参数必须为整数列表", "strSource");
            }
            foreach (string strItem in strSource.Split(','))
            {
                CheckNumber(strItem);
            }
            return strSource;
        }

        /// <summary>
        /// 合并联系人
        /// </summary>
        public string MergePerson(string MergedPersonID)
        {
            // Merges MergedPersonID into this contact. Child rows are moved to the contact being
            // kept, the other contact and its change history are deleted, and duplicate exhibition
            // joins are marked invalid. It returns the kept ID, or "" if the transaction reports
            // failure.
            MergedPersonID = CheckNumber(MergedPersonID);
            string strDeletePersonID = MergedPersonID;
            string strRemainPersonID = PsnID;
            //如果被合并的记录为空，则保留的就是被合并的记录，而被合并的就是新添加的记录
            if (PsnName == "" && PsnFirstEName == "" && PsnLastEName == "")
            {
                // The roles swap only when this contact's three name fields all equal "" (null
                // does not match) and the other contact has a Chinese name or English names.
                // Example: this record has no names and the merged record has PsnName "Li", so the
                // merged ID is kept and this record is deleted.
                string CheckVal = SqlHelper.ExecuteScalar(" select (case isnull(PsnName,'') when '' then isnull(PsnFirstEName,'')+isnull(PsnLastEName,'') else PsnName end) from Person where PsnID=" + MergedPersonID);
                if (CheckVal != "")
                {
                    strRemainPersonID = MergedPersonID;
                    strDeletePersonID = PsnID;
                }
            }
            String[] strArrSql = new String[7];
            // References in PersonJoin, PersonLink, LinkRecord and TelHistory are moved to the
            // kept ID before the Person row is deleted.
            strArrSql[0] = "update PersonJoin set PsnID=" + strRemainPersonID + " where PsnID=" + strDeletePersonID;
            strArrSql[1] = "Update PersonLink set PsnID=" + strRemainPersonID + " where PsnID=" + strDeletePersonID;
            strArrSql[2] = "Update LinkRecord set PsnID=" + strRemainPersonID + " where PsnID=" + strDeletePersonID;
            strArrSql[3] = "Update TelHistory set PsnID=" + strRemainPersonID + " where PsnID=" + strDeletePersonID;
            strArrSql[4] = "delete from DataChangeHistory where DchSource='person' and DchSourceID=" + strDeletePersonID;
            strArrSql[5] = "delete from Person where PsnID=" + strDeletePersonID;
            // After the move, the kept contact may hold two '正常' joins for the same exhibition and
            // join type. Each one that has a sibling with a higher PsjID is set to '失效', so joins
            // 10 and 14 leave only 14 active.
            strArrSql[6] = "Update PersonJoin set PsjSysState='失效' where PsjID in (select PsjID from PersonJoin p where p.PsnID=" + strRemainPersonID + " and P.PsjSysState='正常' and Exists(select s.PsnID from PersonJoin s where s.PsnID=p.PsnID and s.PsjPreExhID=p.PsjPreExhID and s.PsjJoinType=p.PsjJoinType and s.PsjID>p.PsjID))";
            // All seven statements go to ExecuteTransaction in this order. The return value
            // depends only on the bool it reports.
            bool bRet = SqlHelper.ExecuteTransaction(strArrSql);
            if (bRet)
            {
                return  strRemainPersonID;
            }
            return "";
    }

        #endregion

    }
}
