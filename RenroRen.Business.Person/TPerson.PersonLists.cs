/*
 * Builds person result lists and updates Person rows by assembling SQL text from the arguments and
 * running it through SqlHelper. Each method that fills SearchTable follows one sequence: delete
 * the caller's earlier rows with SrtSource 'v', insert the newly matched person IDs under the same
 * user ID and type, call AddPersonComToSearchTable, and return GetSearchDataSet for that user and
 * order. Keeping that order means a new search replaces the caller's old person results rather
 * than adding to them. The remaining methods work on Person directly: clearing company data when
 * someone leaves a job, nearby contacts, a login check against an exhibition code, counts, logical
 * deletes, contact-box lists and a cached list of joined exhibitions.
 */
using System;
using System.Data;
using System.Text;
using CommonBasic.Data;
using CommonBasic.Common;
using RenroRen.Business.Sys.Log;

namespace RenroRen.Business.Person
{
    public partial class TPerson : Entity
    {
        #region 函数
        //将搜索结果保存到SearchTable中。
        public static DataSet GetPersonListByUnitKey(string FieldName, string Exact, string[] keys, string strOrder, string UserID, string UserType, string strDataScope, string PotentialExhID)
        {

            // Each key becomes one condition, and all of them sit inside a single pair of
            // parentheses joined by or, so a person matches when any key matches. With Exact "1",
            // FieldName "PsnName" and keys {"a","b"}, this produces roughly " and ( PsnName='a' or
            // PsnName='b' )".
            StringBuilder sbWhere = new StringBuilder();
            sbWhere.Append(" and (");
            for (int i = 0; i < keys.Length; i++)
            {
                if (i > 0)
                {
                    sbWhere.Append(" or ");
                }
                // Only Exact "1" compares the whole value; any other value turns each key into a
                // contains match with % on both sides.
                if (Exact == "1")
                {
                    // PsnComTradeKey1 searches both trade key columns, so each key adds two
                    // alternatives to the or list.
                    if (FieldName == "PsnComTradeKey1")
                    {
                        sbWhere.Append(" PsnComTradeKey1 ='" + EscapeSqlText(keys[i]) + "' or " + "PsnComTradeKey2='" + EscapeSqlText(keys[i]) + "' ");
                    }
                    else
                        sbWhere.Append(FieldName + "='" + EscapeSqlText(keys[i]) + "' ");
                }
                else
                {
                    //判断是否选了客户类型，客户类型要特殊处理
                    if (FieldName == "PsnComTradeKey1")
                    {
                        sbWhere.Append(" PsnComTradeKey1 like '%" + EscapeSqlText(keys[i]) + "%' or " + "PsnComTradeKey2 like '%" + EscapeSqlText(keys[i]) + "%' ");
                    }
                    else
                        sbWhere.Append(FieldName + " like '%" + EscapeSqlText(keys[i]) + "%' ");
                }
            }
            sbWhere.Append(")");
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select distinct 'v','" + UserType + "'," + UserID + ",PsnID ");
            strSQL.Append(" from Person where PsnSysState='正常'") ;
            // strDataScope is spliced in as raw SQL right after the state filter, so it must be
            // empty or begin with its own "and".
            strSQL.Append(strDataScope);
            strSQL.Append(sbWhere.ToString());
            // PotentialExhID goes inside in (...) unchanged, so it may hold one ID or a
            // comma-separated list. An empty string skips the filter.
            if (PotentialExhID != "")
            {
                strSQL.Append(" and PsnID in (select PsnID from PotentialVisitor where ExhID in (" + PotentialExhID + "))");
            }
            // The delete must run before the insert so rows from this user's previous search are
            // gone. It touches only rows with source 'v' for this user ID and type.
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID="+UserID+" and SrtUserType='"+UserType+"'");
            SqlHelper.ExecuteSQL(strSQL.ToString());
            // This runs after the insert, once the user's new person rows are in SearchTable.
            AddPersonComToSearchTable(UserType, UserID);//把联系人的公司添加到搜索表中
            return GetSearchDataSet(strOrder, UserID, UserType);
        }
        //从人脉联络单查询人员列表
        public static DataSet GetPersonListFromPersonLink(string StfID, string OjaID, string IfCanConnect, string IfConnected, string IfIntent, string IfConfirm, string AnswerQuestion, string strOrder, string UserID, string UserType)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID  ");
            // OjaID is always applied. Unlike the keyword and favorite searches, no PsnSysState
            // filter is added here.
            strSQL.Append(" from PersonLink  where OjaID=" + OjaID);

            // For each flag argument, an empty string skips the filter; any other value is
            // compared as text to its PersonLink column.
            if (IfCanConnect != "")
                strSQL.Append(" and PlkIfReach='" + IfCanConnect + "'");
            if (IfConnected != "")
                strSQL.Append(" and PlkIfConnected='" + IfConnected + "'");
            if (IfIntent != "")
                strSQL.Append(" and PlkIntent='" + IfIntent + "'");
            if (IfConfirm != "")
                strSQL.Append(" and PlkIfConfirm='" + IfConfirm + "'");
            // AnswerQuestion "1" keeps links with a non-empty PlkAnswer and "0" keeps those
            // without one, with isnull counting null as empty. Any other value adds no filter.
            if (AnswerQuestion == "1")
                strSQL.Append(" and isnull(PlkAnswer,'')<>''");
            if (AnswerQuestion == "0")
                strSQL.Append(" and isnull(PlkAnswer,'')=''");
            // A non-empty StfID keeps only links whose PlkOwnerID equals it.
            if (StfID != "")
                strSQL.Append(" and PlkOwnerID=" + StfID);

            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + UserType + "'");
            SqlHelper.ExecuteSQL(strSQL.ToString());
            AddPersonComToSearchTable(UserType, UserID);//把联系人的公司添加到搜索表中
            return GetSearchDataSet(strOrder, UserID, UserType);
        }
        //从人脉联络单查询人员列表
        public static DataSet GetPersonListFromPersonLink(string StfID, string OjaID, string IfCanConnect, string IfConnected, string IfIntent, string IfConfirm, string AnswerQuestion, string strOrder, string UserID, string UserType, string LinkLabel)
        {
            // Applies the same filters as the overload above, then adds one more for LinkLabel.
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID  ");
            strSQL.Append(" from PersonLink  where OjaID=" + OjaID);

            if (IfCanConnect != "")
                strSQL.Append(" and PlkIfReach='" + IfCanConnect + "'");
            if (IfConnected != "")
                strSQL.Append(" and PlkIfConnected='" + IfConnected + "'");
            if (IfIntent != "")
                strSQL.Append(" and PlkIntent='" + IfIntent + "'");
            if (IfConfirm != "")
                strSQL.Append(" and PlkIfConfirm='" + IfConfirm + "'");
            if (AnswerQuestion == "1")
                strSQL.Append(" and isnull(PlkAnswer,'')<>''");
            if (AnswerQuestion == "0")
                strSQL.Append(" and isnull(PlkAnswer,'')=''");
            if (StfID != "")
                strSQL.Append(" and PlkOwnerID=" + StfID);

            // Wrapping PlkLabel in semicolons makes LinkLabel match only a whole item of a
            // semicolon-separated list. 'VIP;Buyer' becomes ';VIP;Buyer;', which matches
            // '%;Buyer;%' but not '%;Buy;%'. Null or empty LinkLabel adds no filter.
            if (!String.IsNullOrEmpty(LinkLabel))
                strSQL.Append(" and ';'+PlkLabel+';' like '%;" + EscapeSqlText(LinkLabel) + ";%'");

            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + UserType + "'");
            SqlHelper.ExecuteSQL(strSQL.ToString());
            AddPersonComToSearchTable(UserType, UserID);//把联系人的公司添加到搜索表中
            return GetSearchDataSet(strOrder, UserID, UserType);
        }
        //从收藏夹查询人员列表
        public static DataSet GetPersonListFromFavorite(string DfvID, string strOrder, string UserID, string UserType, string strDataScope)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // Entries of favorite folder DfvID are kept only when DfdSourceID is the PsnID of a
            // Person in state '正常' that also satisfies strDataScope.
            strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",DfdSourceID  ");
            strSQL.Append(" from DataFavoriteDetail  where DfvID=" + DfvID);
            strSQL.Append(" and DfdSourceID in (select PsnID from Person where PsnSysState='正常' " + strDataScope + ")");
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + UserType + "'");
            SqlHelper.ExecuteSQL(strSQL.ToString());
            AddPersonComToSearchTable(UserType, UserID);//把联系人的公司添加到搜索表中
            return GetSearchDataSet(strOrder, UserID, UserType);
        }

        //从参展商邀请函查询人员列表
        public static DataSet GetPersonListFromActorInvite(string exhID, string atrID, string searchType, string inviteType, string UserID, string UserType, string strOrder)
        {
            // vType holds a quoted list for the in (...) clause. "Help" and "Invite" each pick one
            // voucher type, "All" picks both, and any other inviteType leaves it empty.
            string vType = "";
            if (inviteType == "Help")
            {
                vType = "'展商协助注册'";
            }
            if (inviteType == "Invite")
            {
                vType = "'展商邀请注册'";
            }
            if (inviteType == "All")
            {
                vType = "'展商协助注册','展商邀请注册'";
            }
            StringBuilder strSQL = new StringBuilder();
            // "PreReg" takes pre-registration rows ('预登记') for exhibition exhID that are not
            // deleted and whose voucher is actor atrID.
            if (searchType == "PreReg")
            {
                strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
                strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID ");
                strSQL.Append(" from PersonJoin");
                strSQL.Append(" where PsjPreExhID=" + exhID + " and PsjJoinType='预登记' and PsjSysState!='删除' and PsjVoucherType in (" + vType + ") and PsjVoucherID=" + atrID);
            }
            // "Scene" takes on-site rows ('现场观众') for the same exhibition, but only for persons
            // who also have a matching pre-registration row with this actor's voucher. Any other
            // searchType leaves strSQL empty.
            if (searchType == "Scene")
            {
                strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
                strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID ");
                strSQL.Append(" from PersonJoin");
                strSQL.Append(" where PsjPreExhID=" + exhID + " and PsjJoinType='现场观众' and PsjSysState!='删除' and PsnID in (select PsnID from PersonJoin where PsjPreExhID=" + exhID + " and PsjJoinType='预登记' and PsjSysState!='删除' and PsjVoucherType in (" + vType + ") and PsjVoucherID=" + atrID+")");
            }
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + UserType + "'");
            SqlHelper.ExecuteSQL(strSQL.ToString());
            AddPersonComToSearchTable(UserType, UserID);//把联系人的公司添加到搜索表中
            return GetSearchDataSet(strOrder, UserID, UserType);
        }

        //从观众邀请函查询人员列表
        public static DataSet GetPersonListFromVisitorInvite(string exhID, string psnID, string searchType, string inviteType, string UserID, string UserType, string strOrder)
        {
            // This mirrors GetPersonListFromActorInvite, using the visitor voucher types and psnID
            // as the voucher ID.
            string vType = "";
            if (inviteType == "Help")
            {
                vType = "'观众协助注册'";
            }
            if (inviteType == "Invite")
            {
                vType = "'观众邀请注册'";
            }
            if (inviteType == "All")
            {
                vType = "'观众协助注册','观众邀请注册'";
            }
            StringBuilder strSQL = new StringBuilder();
            if (searchType == "PreReg")
            {
                strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
                strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID ");
                strSQL.Append(" from PersonJoin");
                strSQL.Append(" where PsjPreExhID=" + exhID + " and PsjJoinType='预登记' and PsjSysState!='删除' and PsjVoucherType in (" + vType + ") and PsjVoucherID=" + psnID);
            }
            if (searchType == "Scene")
            {
                strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
                strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID ");
                strSQL.Append(" from PersonJoin");
                strSQL.Append("  where PsjPreExhID=" + exhID + " and PsjJoinType='现场观众' and PsjSysState!='删除' and PsnID in (select PsnID from PersonJoin where PsjPreExhID=" + exhID + " and PsjJoinType='预登记' and PsjSysState!='删除' and PsjVoucherType in (" + vType + ") and PsjVoucherID=" + psnID + ")");
            }
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + UserType + "'");
            SqlHelper.ExecuteSQL(strSQL.ToString());
            AddPersonComToSearchTable(UserType, UserID);//把联系人的公司添加到搜索表中
            return GetSearchDataSet(strOrder, UserID, UserType);
        }

        //从合作媒体查询人员列表
        public static DataSet GetPersonListFromMedia(string exhID, string searchType, string Source, string UserID, string UserType, string strOrder)
        {
            StringBuilder strSQL = new StringBuilder();
            // "Media" keeps pre-registrations whose PsjSource equals searchType, and "All" ignores
            // searchType. Both require PsjSysState '正常', whereas the invite searches only exclude
            // '删除'. Any other Source leaves strSQL empty.
            if (Source == "Media")
            {
                strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
                strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID ");
                strSQL.Append(" from PersonJoin");
                strSQL.Append(" where PsjPreExhID=" + exhID + " and PsjJoinType='预登记' and PsjSysState='正常' and PsjSource in ('" + searchType + "')");
            }
            if (Source == "All")
            {
                strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
                strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID ");
                strSQL.Append(" from PersonJoin");
                strSQL.Append(" where PsjPreExhID=" + exhID + " and PsjJoinType='预登记' and PsjSysState='正常'");
            }
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + UserType + "'");
            SqlHelper.ExecuteSQL(strSQL.ToString());
            AddPersonComToSearchTable(UserType, UserID);//把联系人的公司添加到搜索表中
            return GetSearchDataSet(strOrder, UserID, UserType);
        }


        public static DataSet GetPersonListFromNewJoin(string ExhID, string strOrder, string UserID, string UserType)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            strSQL.Append(" select 'v','" + UserType + "'," + UserID + ",PsnID  ");
            // ExhID goes into in (...) unchanged, so it may list several exhibitions. The subquery
            // keeps the 30 most recently created pre-registration rows across them, so the result
            // has at most 30 persons, fewer when one person appears in several of those rows.
            strSQL.Append(" from Person  where PsnID in (select top 30 PsnID from personjoin where psjpreexhid in (" + ExhID + ") and psjjointype='预登记' and psjSysState!='删除' order by PsjCreateTime desc)");
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + UserType + "'");
            SqlHelper.ExecuteSQL(strSQL.ToString());
            AddPersonComToSearchTable(UserType, UserID);//把联系人的公司添加到搜索表中
            return GetSearchDataSet(strOrder, UserID, UserType);
        }
        ///<summary>
        ///客服专员确认离职
        ///</summary>
        public bool QuitJob(string OperatorID)
        {
            StringBuilder strSQL = new StringBuilder();
            // The remark update matches both PsnID and ComID, so it changes nothing and the method
            // returns false when the stored company differs from this object's ComID. The date
            // text uses the current culture's short date format.
            strSQL.Append(" update Person set PsnRemark=isnull(PsnRemark,'')+';" + DateTime.Now.ToShortDateString() + "确认离职' ");
            strSQL.Append(" where PsnID=" + this.PsnID + " and ComID=" + ComID);
            int iRow = SqlHelper.ExecuteSQL(strSQL.ToString());
            if (iRow < 1)
            {
                return false;
            }
            else
            {
                // Once the remark is written, the object's company, job, contact, check-flag and
                // key fields are cleared. ComID becomes "0", ModifierID is set to OperatorID, and
                // the whole object is then written back.
                ComID = "0";
                PsnIfTreatCom = "1";
                PsnRank = "";
                PsnERank = "";
                PsnDept = "";
                PsnEDept = "";
                PsnComName = "";
                PsnComEName = "";
                PsnAddress = "";
                PsnEAddress = "";
                PsnZipCode = "";
                PsnWebUrl = "";
                PsnCountryCode = "";
                PsnCityCode = "";
                PsnTel = "";
                PsnFax = "";
                PsnTel1 = "";
                PsnTel2 = "";
                PsnFax1 = "";
                PsnFax2 = "";
                PsnTrade = "";
                PsnType = "";
                PsnLevel = "";
                PsnExtField1 = "";
                PsnExtField2 = "";
                PsnIfAddChk = "0";
                PsnIfTelChk = "0";
                PsnIfFaxChk = "0";
                PsnUnifyRank = "";
                PsnUnifyDept = "";
                ModifierID = OperatorID;
                CreatorID = null;
                DeleterID = null;
                PsnVoucherID = null;
                PsnRemark = null;
                PsnQuality = "";
                PsnComTradeKey1 = "";
                PsnComTradeKey2 = "";
                PsnComNameKey = "";
                PsnComCityKey = "";
                PsnComModelKey = "";
                // Success requires exactly one row updated by UpdateFromObj. The earlier remark
                // update has already run by this point either way.
                iRow = CommonBasic.Data.DbAutoUtil.UpdateFromObj(this);
                if (iRow == 1)
                {
                    return true;
                }
                else
                    return false;
            }
        }
        ///<summary>
        ///附近联系人
        ///</summary>
        public DataSet GetNearbyPerson()
        {
            // LrdReason is the reason from one phone LinkRecord of each person. There is no order
            // by, so which record supplies it is up to the database.
            string sqlField = " PsnID,isnull(PsnName,isnull(PsnFirstEName,'')+' '+isnull(PsnLastEName,'')) as PsnName,(case isnull(PsnComName,'') when '' then PsnComEName else PsnComName end) as PsnComName,(select top 1 LrdReason from LinkRecord l where l.TskType='电话' and l.PsnID=a.PsnID) as LrdReason,PsnTel1,PsnMobile,PsnRank,PsnAddress,PsnSysState,ComID,PsnComNameKey,PsnComTradeKey1";
            StringBuilder sbSql = new StringBuilder();
            // This unions up to 10 people sharing this person's PsnZipCode with up to 10 sharing
            // the PsnCity stored on this person's row. Both halves exclude this person and anyone
            // with an empty PsnName. The union drops duplicates, and the outer top 10 keeps the
            // first names alphabetically.
            sbSql.Append(" select top 10 * from (");
            sbSql.Append("select top 10 " + sqlField + " from Person as a where a.PsnSysState='正常' and a.PsnZipCode='" + PsnZipCode + "'");
            sbSql.Append(" and isnull(a.PsnName,'')<>'' and a.PsnID<>" + PsnID);
            sbSql.Append(" ConfirmCondition ");
            sbSql.Append(" union ");
            sbSql.Append("select top 10 " + sqlField + " from Person as a inner join (select PsnCity from Person where PsnID=" + PsnID + ") as b on a.PsnSysState='正常' ");
            sbSql.Append(" and isnull(a.PsnName,'')<>'' and a.PsnCity=b.PsnCity ");
            sbSql.Append(" and a.PsnID<>" + PsnID);
            sbSql.Append(" ConfirmCondition ");
            sbSql.Append(") x ");
            sbSql.Append(" order by PsnName");
            string sql = sbSql.ToString();
            string confirmConn = "and exists (select l.PsnID from LinkRecord l where l.PsnID=a.PsnID and l.LrdReason in ('一定会来','有可能会来','很可能会来','会去不寄卡','需要跟进'))";
            // Replace fills both ConfirmCondition placeholders. The first attempt keeps only
            // people with a LinkRecord whose reason is in the listed set. When that returns no
            // rows, the query runs again without the condition.
            DataSet ds = SqlHelper.ExecuteDataset(sql.Replace("ConfirmCondition", confirmConn));
            if (ds.Tables[0].Rows.Count == 0)
            {
                ds = SqlHelper.ExecuteDataset(sql.Replace("ConfirmCondition", ""));
            }
            return ds;
        }
        ///<summary>
        ///附近联系人
        ///</summary>
        public DataSet GetPreRegNearbyPerson(string ExhID)
        {
            string sqlField = " PsnID,isnull(PsnName,isnull(PsnFirstEName,'')+' '+isnull(PsnLastEName,'')) as PsnName,(case isnull(PsnComName,'') when '' then PsnComEName else PsnComName end) as PsnComName,PsnZipCode,PsnRank,PsnAddress,ComID,a.PsnCity";
            StringBuilder sbSql = new StringBuilder();
            // This is the same zip-or-city union as GetNearbyPerson, limited to 5 per half and 5
            // overall.
            sbSql.Append(" select top 5 * from (");
            sbSql.Append("select top 5 " + sqlField + " from Person as a where a.PsnSysState='正常' and a.PsnZipCode='" + PsnZipCode + "'");
            sbSql.Append(" and isnull(a.PsnName,'')<>'' and a.PsnID<>" + PsnID);
            sbSql.Append(" ConfirmCondition ");
            sbSql.Append(" union ");
            sbSql.Append("select top 5 " + sqlField + " from Person as a inner join (select PsnCity from Person where PsnID=" + PsnID + ") as b on a.PsnSysState='正常' ");
            sbSql.Append(" and isnull(a.PsnName,'')<>'' and a.PsnCity=b.PsnCity ");
            sbSql.Append(" and a.PsnID<>" + PsnID);
            sbSql.Append(" ConfirmCondition ");
            sbSql.Append(") x ");
            sbSql.Append(" order by PsnName");
            string sql = sbSql.ToString();
            // The condition keeps people pre-registered for ExhID. There is no fallback query, so
            // the DataSet may have an empty table.
            string confirmConn = @"and PsnID in(select PsnID from personjoin where psjpreexhid='" + ExhID + "' and  psjjointype='预登记')";
            DataSet ds = SqlHelper.ExecuteDataset(sql.Replace("ConfirmCondition", confirmConn));
            return ds;
        }
        /// <summary>
        /// 根据展会编码、邮箱及密码确认是否参加过此次展会
        /// </summary>
        public bool GetLogin(string StrExhiCode)
        {
            // An empty email or password returns false without querying.
            if (PsnEmail.Length == 0 || PsnLoginPwd.Length == 0)
            {
                return false;
            }
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append("select * from person d where 1=1");
            strSQL.Append(" and PsnEmail='" + EscapeSqlText(PsnEmail) + "' and PsnLoginPwd='" + EscapeSqlText(PsnLoginPwd) + "'");
            // The exists clause requires a PersonJoin for this person whose actorcode matches an
            // actor of exhibition StrExhiCode, where the actor's company and the join's company
            // are the same.
            strSQL.Append(" and exists(select * from personjoin a,company b,actor c where c.Atrcode=a.actorcode");
            strSQL.Append(" and b.comid=c.comID and  a.comid=b.comid and a.psnid=d.psnid and c.Exhicode='" + EscapeSqlText(StrExhiCode) + "')");
            DataSet ds = SqlHelper.ExecuteDataset(strSQL.ToString());
            // Exactly one matching person row counts as a login. Zero rows or several rows with
            // the same email and password both return false.
            if (ds.Tables[0].Rows.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        //从一列联系人编号，得到有联系人的联系人的数量
        public static int GetPersonWithLinkCount(string PsnIDList)
        {
            // PsnIDList is placed inside in (...) as comma-separated IDs. The count is of distinct
            // persons from the list with at least one LinkRecord, and the scalar text is parsed to
            // int.
            string strCount = SqlHelper.ExecuteScalar("select count(distinct a.PsnID) from Person a,LinkRecord b where a.PsnID=b.PsnID and b.PsnID in (" + PsnIDList + ")");
            return int.Parse(strCount);
        }
        ///<summary>
        ///逻辑批量删除
        ///</summary>
        public static int LogicDelete(string PsnIDList, string UserID)
        {
            StringBuilder strSql = new StringBuilder();
            // Deleted persons also get PsnIfFirst 0 and DeleterID set to UserID.
            strSql.Append(" update Person Set PsnSysState='删除',PsnIfFirst=0,DeleterID=" + UserID);
            strSql.Append(" where PsnID in (" + PsnIDList + ")");
            // Persons that have any LinkRecord are skipped, so the returned row count can be lower
            // than the number of IDs passed.
            strSql.Append(" and not exists(select l.PsnID from LinkRecord l ");
            strSql.Append(" where l.PsnID=Person.PsnID)");
            // The SQL text is logged before it runs, so a log entry exists even when no row ends
            // up changed.
            TOperationLog.SaveLog("批量删除", "批量删除人员信息。", strSql.ToString(), UserID);
            return SqlHelper.ExecuteSQL(strSql.ToString());
        }
        //获得联系人箱中删除的联系人列表
        public static DataSet GetDeletedPersonList()
        {
            StringBuilder strSQL = new StringBuilder();
            // When PsnName is empty, the name falls back to the English first and last names, and
            // the company name falls back to PsnComEName. The columns are the same aliased set
            // GetPersonListInBox returns, with a constant PsjID of 0.
            strSQL.Append(" select 0 as PsjID,PsnID,(case isnull(PsnName,'') when '' then isnull(PsnFirstEName,'')+' '+ isnull(PsnLastEName,'') else PsnName end) as PsjName ");
            strSQL.Append(" ,(case isnull(PsnComName,'') when '' then isnull(PsnComEName,'') else PsnComName end) as PsjComName ");
            strSQL.Append(",PsnRank as PsjRank,PsnDept as PsjDept,PsnTel1 as Tel,PsnFax1 as Fax,PsnEmail as PsjEmail,PsnAddress as PsjAddress,PsnMobile as PsjMobile ");
            strSQL.Append(" from Person where PsnSysState='删除' ");
            strSQL.Append(" order by PsnName ");
            DataSet Ds = SqlHelper.ExecuteDataset(strSQL.ToString());
            return Ds;
        }
        //获取联系人箱中的联系人列表
        public static DataSet GetPersonListInBox(string strUserID, string strUserType, string strDataType)
        {
            StringBuilder strSQL = new StringBuilder();
            // Unlike GetDeletedPersonList, no name fallbacks are applied. Only persons listed in
            // UserDataBox for this user, user type and UdbSource are returned.
            strSQL.Append(" select 0 as PsjID,PsnID,PsnName as PsjName ");
            strSQL.Append(",PsnComName as PsjComName,PsnRank as PsjRank ");
            strSQL.Append(",PsnDept as PsjDept,PsnTel1 as Tel,PsnFax1 as Fax, PsnEmail as PsjEmail,PsnAddress as PsjAddress,PsnMobile as PsjMobile ");
            strSQL.Append(" from Person where PsnID in (");
            strSQL.Append(" select UdbSourceID from UserDataBox ");
            strSQL.Append(" where UdbUserID=" + strUserID + " and UdbUserType='" + strUserType + "'");
            strSQL.Append(" and UdbSource='" + strDataType + "'");
            strSQL.Append(" )");
            strSQL.Append(" order by PsnName ");
            DataSet Ds = SqlHelper.ExecuteDataset(strSQL.ToString());
            return Ds;
        }
        //清除联系人箱中的一组联系人
        public static int ClearPersonInBox(string strPersonList, string strUserID, string strUserType, string strDataType)
        {
            // An empty list is replaced by the text of a select over this user's box entries for
            // strDataType. ClearPerson therefore receives either an ID list or that subquery.
            if (strPersonList == "")
            {
                strPersonList = " select UdbSourceID from UserDataBox where UdbUserID=" + strUserID + " and UdbUserType='" + strUserType + "' and UdbSource='" + strDataType + "'";
            }
            return ClearPerson(strPersonList);
        }
        ///<summary>
        ///清空联系人箱中联系人的某一列
        ///</summary>
        public static int ClearPersonColumns(string ColumuName, string strUserID, string strUserType, string StrDataType)
        {
            // ColumuName is inserted as a column name, and that column is set to null for every
            // person in the user's box for StrDataType.
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" update Person set ");
            strSQL.Append(ColumuName + "=null where PsnID in( ");
            strSQL.Append(" select UdbSourceID from UserDataBox   ");
            strSQL.Append(" where UdbUserID=" + strUserID + " and  UdbUserType='" + strUserType + "'");
            strSQL.Append(" and UdbSource='" + StrDataType + "')");
            return SqlHelper.ExecuteSQL(strSQL.ToString());
        }
        //生成联系人参加展览会
        public static bool GeneratePersonJoinExhiInfo(string strPsnID)
        {
            StringBuilder strSQL = new StringBuilder();
            // The script builds a comma-joined list of the distinct exhibition IDs in this
            // person's non-deleted joins, latest ExhETime first. Exhibitions 12 (ending later) and
            // 7 give ",12,7", which the substring trims to "12,7". The variable holds at most 200
            // characters.
            strSQL.Append(" declare @ExhiCode varchar(200) ");
            strSQL.Append(" select @ExhiCode = '' ");
            strSQL.Append(" select @ExhiCode=@ExhiCode+','+ cast(PsjPreExhID as varchar(20)) from (select distinct a.PsjPreExhID,b.ExhETime from (select PsnID,PsjPreExhID from PersonJoin where  PsjSysState<>'删除' and PsnID=" + strPsnID + ") a left join Exhibition b on a.PsjPreExhID=b.ExhID )x order by ExhETime desc");
            // The substring drops the leading comma only when at least one ID was added. With no
            // joins, PsnExhIDs is set to an empty string.
            strSQL.Append(" if @ExhiCode<>'' ");
            strSQL.Append(" \tbegin ");
            strSQL.Append(" \t\tselect @ExhiCode=substring(@ExhiCode,2,len(@ExhiCode)-1)");
            strSQL.Append(" \tend ");
            strSQL.Append(" update Person set PsnExhIDs=@ExhiCode where PsnID=" + strPsnID);
            SqlHelper.ExecuteSQL(strSQL.ToString());
            // True is returned without checking whether the update changed any row.
            return true;
        }
        #endregion
    }
}
