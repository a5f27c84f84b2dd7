using System;
using System.Data;
using System.Configuration;
using System.Text;
using CommonBasic.Data;
using CommonBasic.Common;
using CommonBasic.File;
using RenroRen.Business.Person;
using RenroRen.Business.SYS;
using RenroRen.Business.Common;


namespace RenroRen.Business.Person
{
    /// <summary>
    /// 预登记Entity类。
    /// </summary>
    public partial class TPersonJoin : Entity
    {
        #region 2007-11-02
        /// <summary>
        /// 发送电子邮件（预登记确认函）
        /// </summary>
        public static string SendMailToPreRegistPerson(string strPsjID,bool IsEnglish, string strDbName,bool IsPreview)
        {
            // Loads the pre-registration by ID. A PsjName that stays null is the only not-found
            // signal the method checks.
            TPersonJoin oTPersonJoin=new TPersonJoin();
            oTPersonJoin.PsjID=strPsjID;
            oTPersonJoin.GetOne();
            // A missing record is logged and gives an empty string. That is the same value
            // returned for an invalid task or a failed LinkRecord insert.
            if (oTPersonJoin.PsjName == null)
            {
                FileLog.WriteLog(strPsjID, "找不到相关预登记记录，PsjID为：" + strPsjID);
                return "";
            }
            // The task name, chosen by language, is the SetKey looked up in Setting. The lookup is
            // scoped to the record's PsjPreExhID, so each exhibition can point to its own
            // confirmation task.
            string strTaskName = "默认中文确认函发送任务";
            if (IsEnglish) strTaskName = "默认英文确认函发送任务";
            
            StringBuilder oStrBuilder = new StringBuilder();
            string strTaskID = SqlHelper.ExecuteScalar(" select SetValue from Setting where SetKey='" + strTaskName + "' and ExhID=" + oTPersonJoin.PsjPreExhID);
            // An empty scalar means no task is configured for this exhibition. This is the only
            // failure that returns a readable message instead of an empty string.
            if(strTaskID=="") return "未设置预登记确认函任务！";

            TTask oTask = new TTask();
            oTask.TskID = strTaskID;
            oTask.GetOne();
            // A TskName still null after GetOne means the configured task ID did not resolve to a
            // task row.
            if (oTask.TskName == null)
            {
                FileLog.WriteLog(strPsjID, "预登记确认函任务无效！");
                return "";
            }
            string strMailTitle = oTask.TskTitle;
            string strMailContentPath = oTask.TskTempPath;
            string strFileName = FileUtil.GetFileName(strMailContentPath);
            #region 保存链接记录

            // Records the planned email contact as a LinkRecord row. Quotes in the person's name
            // are doubled. The trailing select @@identity returns the new LrdID in the same batch.
            // That ID is passed to MergeEmail and later stored as the MailTask ContactID.
            StringBuilder oStrBuilderLinkRecord = new StringBuilder();
            oStrBuilderLinkRecord.Append(" insert into LinkRecord (LrdSysState,LrdCreator,LrdSource,LrdLastLinkStfID,LrdGrade");
            oStrBuilderLinkRecord.Append(",TskType,TskID,PsnID,LrdLinkState,LrdPlanTime,ComID)");
            oStrBuilderLinkRecord.Append(" values('准备发送','" + oTPersonJoin.PsjName.Replace("'", "''") + "','Person',0,'9',"
                + "'EMAIL'," + oTask.TskID + "," + oTPersonJoin.PsnID + ",'0',getdate()," + oTPersonJoin.ComID + ")");
            oStrBuilderLinkRecord.Append(" select @@identity");
            string strLrdID = SqlHelper.ExecuteScalar(oStrBuilderLinkRecord.ToString());
            if (strLrdID == "") return "";
            #endregion 

            #region 获取相关信息（批量发送处）
            oStrBuilder = new StringBuilder();
            oStrBuilder.Append(" select p.PsnID as ID,PsjName as 姓名,isnull(PsjFirstEName,'')+' '+isnull(PsjLastEName,'') as Name,PsjGender as 称呼,PsjGender as 性别,PsjComName as 公司,PsjComEName as Company,PsjAddress as 地址,PsjEAddress as Address,");
            oStrBuilder.Append(" (case isnull(PsjMobile,'') when '' then isnull(PsjMobile1,'') else PsjMobile end) as 手机,PsjWebUrl as 网址,(case isnull(PsjEmail,'') when '' then isnull(PsjEmail1,'') else PsjEmail end) as Email,isnull(PsjTel1,'')+' '+isnull(PsjTel2,'') as 电话,isnull(PsjFax1,'')+' '+isnull(PsjFax2,'') as 传真,PsjZipCode as 邮编,PsjRank as 职务,PsjERank as Rank,");
            oStrBuilder.Append(" PsjDept as 部门,PsjEDept as Dept,PsjRemark as 备注,PsnExtField1 as 标签一,PsnExtField2 as 标签二,PsjVisitorCard as 卡号,PsnLoginName as 用户名,PsnLoginPwd as 用户密码");
            oStrBuilder.Append(",PsjCountry as 国家,PsjCity as 城市");
            oStrBuilder.Append(" from Person p  left join ");
            oStrBuilder.Append(" PersonJoin j on j.PsnID=p.PsnID ");
            // SqlIdListRequired throws ArgumentException when strPsjID is not a numeric ID list.
            // At this point the LinkRecord row has already been inserted.
            oStrBuilder.Append(" where PsjID=" + SqlIdListRequired(strPsjID));
            DataSet oDS = SqlHelper.ExecuteDataset(oStrBuilder.ToString());
            #endregion

            #region 生成确认函文件
            // Output goes under the configured Root, in DataFile/SendFile/<task name>. The
            // backslashes are converted to the platform separator, and the directory is created on
            // first use.
            string rootPath = ConfigurationManager.AppSettings["Root"].ToString();
            string strFilePath = @"\DataFile\SendFile\".Replace('\\', System.IO.Path.DirectorySeparatorChar) + oTask.TskName;
            // Each send gets a new random .html name, so repeated sends for the same person never
            // overwrite an earlier confirmation file.
            string strTargetFileName =CommonFunction.getRandomFildName(".html");
            if (!System.IO.Directory.Exists(rootPath + strFilePath))
            {
                System.IO.Directory.CreateDirectory(rootPath + strFilePath);
            }
            string strTargetPath = rootPath + strFilePath + System.IO.Path.DirectorySeparatorChar + strTargetFileName;
            // The template is read as gb2312, and the merged file is written back in the same
            // encoding.
            System.IO.StreamReader oStrR = new System.IO.StreamReader(strMailContentPath,System.Text.Encoding.GetEncoding("gb2312"));
            string strTargetCon= oStrR.ReadToEnd();
            oStrR.Close();
            // MergeEmail returns the merged subject in element 0 and the merged body in element 1.
            // The subject becomes the MailTask Subject, and the body is what gets written to the
            // file.
            string[] oObjs = CommonFunction.MergeEmail(oTPersonJoin.PsjEmail, oTask.TskTitle, strTargetCon, strDbName, oTPersonJoin.PsjPreExhID, strLrdID,oDS.Tables[0].Rows[0], "");
            string strTitle = oObjs[0];
            System.IO.StreamWriter oSW = new System.IO.StreamWriter(strTargetPath, false,System.Text.Encoding.GetEncoding("gb2312"));
            oSW.Write(oObjs[1]);
            oSW.Close();
            #endregion

            #region 支持一次性就是查看生成的确认函
            // Preview stops after writing the file, so no MailTask row is queued. The LinkRecord
            // row inserted above stays in place.
            if (IsPreview)
            {
                // The public URL is vRoot plus the same relative path with backslashes turned into
                // forward slashes, followed by the generated file name.
                return System.Configuration.ConfigurationManager.AppSettings["vRoot"].ToString() + strFilePath.Replace("\\", "/") + "/" + strTargetFileName;
            }
            #endregion
          
            #region 保存邮件任务、业务处理

            // The "Regist" suffix is added to the database name, and the result is stored as the
            // MailTask SendSource.
            strDbName = strDbName + "Regist";
            string strMailTo = string.Empty;
            // When the task has no TskWizardFile, every TSourceEmail with SysState "1" is joined
            // into a comma list. For example, MailIDs 3 and 7 build "3,7," and the trim gives
            // "3,7". Otherwise TskWizardFile is used exactly as stored.
            if (oTask.TskWizardFile == null || oTask.TskWizardFile.Trim() == string.Empty)
            {
                TSourceEmail oEmail = new TSourceEmail("");
                oEmail.SysState = "1";
                DataSet oDSEmail = oEmail.GetList();
                if (oDSEmail != null  && oDSEmail.Tables.Count != 0 && oDSEmail.Tables[0].Rows.Count != 0)
                {
                    foreach (DataRow oRowEmail in oDSEmail.Tables[0].Rows)
                    {
                        strMailTo = strMailTo + oRowEmail["MailID"].ToString() + ",";
                    }
                }
                strMailTo =  strMailTo.Trim(',');
            }
            else
            {
                strMailTo = oTask.TskWizardFile;
            }
            // Queues the mail in the FaxInfo database with positional parameters. p0 is the
            // subject, and p1 is the name, used for both TargetName and CreatorName. p2 is the
            // address, p3 is the file path stored as Content with EmailType 'file', and p4 is
            // SendSource. p5 is the LrdID as ContactID, p6 is SenderName, p7 is ReceiveMail, and
            // p8 is MtkUsableSource.
            oStrBuilder = new StringBuilder();
            oStrBuilder.Append(" insert into FaxInfo.dbo.MailTask (Subject,[TargetName],[TargetMail],[EmailLevel],[SysState]");
            oStrBuilder.Append(" ,[Content],[EmailType],[CreatorName],[SendSource],[SendSourceIP],FailReason,ContactID,CreatorID,SenderName,ReceiveMail,MtkUsableSource) ");
            oStrBuilder.Append(" values( @p0,@p1,@p2"
                + ",'9','待发送'" + ",@p3,'file',@p1"
                +",@p4" + ",'','',@p5,1,@p6,@p7,@p8)");
            #endregion
            #region 执行插入
            // The ?? "" turns a null sender or receive address into an empty string. The file URL
            // is returned only when the insert reports at least one affected row.
            int iResult = DbAutoUtil.ExecuteSQL(oStrBuilder.ToString(), new object[] { strTitle, oTPersonJoin.PsjName, oTPersonJoin.PsjEmail, strTargetPath, strDbName, strLrdID, oTask.TskMailSender ?? "", oTask.TskRxMail ?? "", strMailTo }, "");
            if (iResult > 0)
            {
                return System.Configuration.ConfigurationManager.AppSettings["vRoot"].ToString() + strFilePath.Replace("\\", "/") + "/" + strTargetFileName;
            }
            return "";
            #endregion
        }



         /// <summary>
        /// 发送短信（预登记确认函）
        /// </summary>
        public static string SendMessageToPreRegistPerson(string strPsjID,bool IsEnglish, string strDbName,string strIP ,string strCon)
        {
            // Mirrors the email method's lookup and LinkRecord steps, but uses the SMS task keys.
            // The message text comes from the caller in strCon instead of a merged file.
            TPersonJoin oTPersonJoin = new TPersonJoin();
            oTPersonJoin.PsjID = strPsjID;
            oTPersonJoin.GetOne();
            if (oTPersonJoin.PsjName == null)
            {
                FileLog.WriteLog(strPsjID, "找不到相关预登记记录，PsjID为：" + strPsjID);
                return "";
            }
            string strTaskName = "默认中文确认函短信发送任务";
            if (IsEnglish) strTaskName = "默认英文确认函短信发送任务";

            StringBuilder oStrBuilder = new StringBuilder();
            string strTaskID = SqlHelper.ExecuteScalar(" select SetValue from Setting where SetKey='" + strTaskName + "' and ExhID=" + oTPersonJoin.PsjPreExhID);
            if (strTaskID == "") return "未设置预登记确认函短信任务！";

            TTask oTask = new TTask();
            oTask.TskID = strTaskID;
            oTask.GetOne();
            if (oTask.TskName == null)
            {
                FileLog.WriteLog(strPsjID, "预登记确认函短信任务无效！");
                return "";
            }
            string strMailTitle = oTask.TskTitle;
            string strMailContentPath = oTask.TskTempPath;

            #region 保存链接记录

            StringBuilder oStrBuilderLinkRecord = new StringBuilder();
            oStrBuilderLinkRecord.Append(" insert into LinkRecord (LrdSysState,LrdCreator,LrdSource,LrdLastLinkStfID,LrdGrade");
            oStrBuilderLinkRecord.Append(",TskType,TskID,PsnID,LrdLinkState,LrdPlanTime,ComID)");
            // The TskType value marks this link record as an SMS contact rather than 'EMAIL'.
            oStrBuilderLinkRecord.Append(" values('准备发送','" + oTPersonJoin.PsjName.Replace("'", "''") + "','Person',0,'9',"
                + "'短信'," + oTask.TskID + "," + oTPersonJoin.PsnID + ",'0',getdate()," + oTPersonJoin.ComID + ")");
            oStrBuilderLinkRecord.Append(" select @@identity");
            string strLrdID = SqlHelper.ExecuteScalar(oStrBuilderLinkRecord.ToString());
            if (strLrdID == "") return "";
            #endregion 

            #region 获取相关信息（批量发送处）
            // Unlike the email query, this one joins LinkRecord on PsnID, filtered to this task,
            // so that LrdID is part of the row. A person with several LinkRecord rows for the task
            // produces several rows, and only Rows[0] is passed on.
            oStrBuilder = new StringBuilder();
            oStrBuilder.Append(" select p.PsnID as ID,PsjName as 姓名,isnull(PsjFirstEName,'')+' '+isnull(PsjLastEName,'') as Name,PsjGender as 称呼,PsjGender as 性别,PsjComName as 公司,PsjComEName as Company,PsjAddress as 地址,PsjEAddress as Address,");
            oStrBuilder.Append(" (case isnull(PsjMobile,'') when '' then isnull(PsjMobile1,'') else PsjMobile end) as 手机,PsjWebUrl as 网址,(case isnull(PsjEmail,'') when '' then isnull(PsjEmail1,'') else PsjEmail end) as Email,isnull(PsjTel1,'')+' '+isnull(PsjTel2,'') as 电话,isnull(PsjFax1,'')+' '+isnull(PsjFax2,'') as 传真,PsjZipCode as 邮编,PsjRank as 职务,PsjERank as Rank,");
            oStrBuilder.Append(" PsjDept as 部门,PsjEDept as Dept,PsjRemark as 备注,PsnExtField1 as 标签一,PsnExtField2 as 标签二,PsjVisitorCard as 卡号,PsnLoginName as 用户名,PsnLoginPwd as 用户密码,b.LrdID ");
            oStrBuilder.Append(",PsjCountry as 国家,PsjCity as 城市");
            oStrBuilder.Append(" from Person p  left join LinkRecord b on b.PsnID=p.PsnID ");
            oStrBuilder.Append(" inner join PersonJoin j on j.PsnID=p.PsnID ");
            oStrBuilder.Append(" where PsjID=" + SqlIdListRequired(strPsjID) + " and b.TskID=" + oTask.TskID);
          
            DataSet oDS = SqlHelper.ExecuteDataset(oStrBuilder.ToString());

            #endregion

            strDbName = strDbName + "Regist";
            Boolean boolIfAllowSkip=false;
            // The skip flag is on when TskIfAllowSkip is "1" or any casing of "true". Any other
            // value leaves it false.
            if (oTask.TskIfAllowSkip == "1" || oTask.TskIfAllowSkip.ToLower() == "true")
            {
                boolIfAllowSkip = true;
            }
            // SendSMS gets the merge row, the template path, the new LrdID, the sender, the
            // suffixed database name, the caller IP, level "9", the task state, the caller's
            // content, the task start date and the skip flag. The method returns the literal
            // success text only when that call returns true.
            bool bl = CommonFunction.SendSMS(oDS.Tables[0].Rows[0],false, oTask.TskTempPath,strLrdID, "", oTask.TskMailSender, strDbName,strIP ,
                "9",oTask.TskSysState,"",strCon ,oTask.TskBDate,boolIfAllowSkip);

            if (bl)
            {
                return "成功";
            }
            return "";

        }

        /// <summary>
        /// 按预登记编号删除预登记人员
        /// </summary>
        /// <param name="strPsjID">预登记编号</param>
        /// <param name="UserID">操作员编号</param>
        public int AllDelRegistor(string strPsjID, string UserID)
        {
            // Removes the row outright instead of setting PsjSysState, which the search queries
            // below use to exclude deleted records. The quoted ID has its quotes doubled.
            StringBuilder oStrBuilder = new StringBuilder();
            oStrBuilder.Append("Delete from PersonJoin where PsjID='" + EscapeSqlValue(strPsjID) + "'");

            // The operation log is written with the exact SQL text before the delete runs. The
            // method returns the affected row count reported by ExecuteSQL.
            RenroRen.Business.Sys.Log.TOperationLog.SaveLog("删除", "删除预登记人员", oStrBuilder.ToString(), UserID);

            return SqlHelper.ExecuteSQL(oStrBuilder.ToString());

        }

        /// <summary>
        /// 获取预登记访问观众来源
        /// </summary>
        /// <returns></returns>
        public DataSet GetVisSource(string psjJoinType)
        {
            StringBuilder oSB = new StringBuilder();
            // Returns distinct source values. Null and empty sources fall out because neither
            // comparison is true for them.
            oSB.Append("select distinct(PsjSource) from personjoin where (PsjSource <>'' or PsjSource <>null) ");
            // An empty join type means no type filter. Any other value restricts the sources to
            // that PsjJoinType.
            if (psjJoinType != "")
            {
                oSB.AppendFormat(" and PsjJoinType='{0}'", EscapeSqlValue(psjJoinType));
            }
            return SqlHelper.ExecuteDataset(oSB.ToString());
        }

        /// <summary>
        /// 获取邀请函类型
        /// </summary>
        /// <returns></returns>
        public DataSet GetInvitationSource()
        {
            StringBuilder oSB = new StringBuilder();
            // Same distinct-value pattern for voucher types, with no type filter.
            oSB.Append("select distinct(PsjVoucherType) from personjoin where (PsjVoucherType <>'' or PsjVoucherType <>null) ");
            return SqlHelper.ExecuteDataset(oSB.ToString());
        }
 
        /// <summary>
        /// 获取用户相关数据查询条件
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="UserType">用户类型</param>
        /// <param name="strBox">数据盒</param>
        /// <param name="bEnableDataVisibility">是否启用数据可见性</param>
        /// <param name="DataOwnerID">数据可见性</param>
        /// <param name="UserDataScope">用户数据范围</param>
        /// <param name="SeparateActorFromVisitor">是否分离参展商和观众</param>
        /// <param name="AllowViewPublicData">是否允许查看公共数据</param>
        /// <returns></returns>
        public static string GetUserDataScopeCondition(string UserID, string UserType, string strBox, bool bEnableDataVisibility,
            string DataOwnerID, string UserDataScope, string SeparateActorFromVisitor, string AllowViewPublicData)
        {
            // Builds a fragment of " and ..." clauses to append to a PersonJoin WHERE clause. The
            // result is an empty string when no option applies. The data-box filter applies
            // whenever strBox is "1", while the visibility and scope rules apply only when
            // bEnableDataVisibility is true.
            StringBuilder oSB = new StringBuilder();
            if (strBox == "1")
            {
                oSB.Append("  and PsnID in (" + TUserDataBox.GetUserDataBoxRecordSql(UserID, UserType, "v") + ")");
            }
            if (bEnableDataVisibility)
            {
                // DataOwnerID "" adds no visibility filter, and "0" keeps only public rows whose
                // PsjVisibility is empty. Any other ID must appear between semicolons, so "12"
                // matches ";5;12;" but not ";112;". The owner viewing their own data also sees
                // public rows when AllowViewPublicData is "1".
                if (DataOwnerID != "")
                {
                    if (DataOwnerID == "0")
                    {
                        oSB.Append(" and isnull(PsjVisibility,'') = '' ");
                    }
                    else
                    {
                        if (UserID == DataOwnerID && AllowViewPublicData == "1")
                        {
                            oSB.Append(" and (isnull(PsjVisibility,'') like '%;" + EscapeSqlValue(DataOwnerID) + ";%' or isnull(PsjVisibility,'')='')");
                        }
                        else
                        {
                            oSB.Append(" and isnull(PsjVisibility,'') like '%;" + EscapeSqlValue(DataOwnerID) + ";%' ");
                        }
                    }
                }
                // Scope "1" limits results to companies exhibiting at exhibitions the user owns.
                // Scope "2" adds nothing. Any other value, including empty, limits PsjPreExhID to
                // owned exhibitions. ExhOwner is wrapped in commas, so ",12," matches owner 12
                // exactly and not 112.
                switch (UserDataScope)
                {
                    case "1":
                        oSB.Append(" and ComID in (select distinct ComID from Actor where ExhID in (");
                        oSB.Append(" select ExhID from Exhibition where ','+ ExhOwner+',' like '%," + EscapeSqlValue(UserID) + ",%'))");
                        break;
                    case "2":
                        break;
                    default:
                        oSB.Append(" and PsjPreExhID in (");
                        oSB.Append(" select ExhID from Exhibition where ','+ ExhOwner+',' like '%," + EscapeSqlValue(UserID) + ",%')");
                        // In the default scope, "1" also drops every company that appears in
                        // Actor, which leaves visitors only.
                        if (SeparateActorFromVisitor == "1")
                        {
                            oSB.Append(" and ComID not in (select distinct ComID from Actor)");
                        }
                        break;
                }
            }
            return oSB.ToString();
        }


        #region 预约登记人员查询
        /// <summary>
        /// 获取问卷调查相关预登记人员（搜索）
        /// </summary>
        /// <param name="Answer">问卷调查答案(QusID:AnsID:AaqResult;QusID:AnsID:AaqResult;QusID:AnsID:AaqResult)</param>
        /// <param name="QuesID">问卷调查ID</param>
        /// <param name="strOrder">排序字段</param>
        /// <param name="UserID">当前登录操作员ID</param>
        /// <param name="UserType">当前登录操作员Type</param>
        /// <param name="strDataScope">数据范围</param>
        /// <returns></returns>
        public static DataSet GetVisitorListByExhiQa(string Answer, string QuesID, string strOrder, string UserID, string UserType, string strDataScope, string Exhid)
        {
            // Answer entries have the form QusID:AnsID:AaqResult, and each needs all three parts.
            // Adjacent entries for the same question are ORed inside one PsnID subquery, and
            // different questions are ANDed. For example, "1:10:;1:11:x;2:20:" gives QusID=1 and
            // ((AnsID=10) or (AnsID=11 and AaqResult like '%x%')), then a second subquery for
            // QusID=2 and ((AnsID=20)).
            UserID = SqlIdListRequired(UserID);
            string[] answers = Answer.TrimStart(';').TrimEnd(';').Split(';');
            string tempQuesID = "";
            StringBuilder oStrBuilder2 = new StringBuilder();
            for (int i = 0; i < answers.Length; i++)
            {
                string answer = answers[i];
                string[] answeron = answer.Split(':');
                // When the question ID changes, " ))" closes the previous group's answer list and
                // its subquery before the next one opens. This only happens if a group is already
                // open.
                if (answeron[0] != tempQuesID)
                {
                    if (tempQuesID != "")
                    {
                        oStrBuilder2.Append(" ))");
                    }
                    oStrBuilder2.Append(" and PsnID in ( select PsnID from PersonAnswers p left join AnswerAndQuestion a on a.PasID=p.PasID ");
                    oStrBuilder2.Append(" where  QusID=" + SqlIdListRequired(answeron[0]) + " and (( AnsID=" + SqlIdListRequired(answeron[1]));
                    tempQuesID = answeron[0];
                }
                else
                {
                    oStrBuilder2.Append(" or ( AnsID=" + SqlIdListRequired(answeron[1]));
                }
                if (answeron[2] != "")
                {
                    oStrBuilder2.Append(" and AaqResult like '%" + EscapeSqlValue(answeron[2]) + "%'");
                 }
                // This parenthesis closes the single answer clause that was opened either with the
                // "((" or with " or (".
                oStrBuilder2.Append(")");
            }
            // Closes the last open question group. Every other group was closed when the question
            // ID changed.
            oStrBuilder2.Append(" ))");
            StringBuilder oStrBuilder3 = new StringBuilder();
            oStrBuilder3.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            // Stores each distinct matching PsnID tagged 'v' with the user's type and ID. The
            // results are limited to non-deleted rows in the given exhibitions, and the caller's
            // scope fragment is appended unchanged.
            oStrBuilder3.Append(" select distinct 'v','" + EscapeSqlValue(UserType) + "'," + UserID + ",PsnID");
            oStrBuilder3.Append(" from PersonJoin where PsjSysState!='删除' and  PsjPreExhID in (" + SqlIdListRequired(Exhid) + ")");
            oStrBuilder3.Append(oStrBuilder2.ToString());
            oStrBuilder3.Append(strDataScope);
            // Clearing this user's earlier 'v' rows first means SearchTable holds only the current
            // search before GetSearchDataSet reads it back.
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + EscapeSqlValue(UserType) + "'");
            SqlHelper.ExecuteSQL(oStrBuilder3.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(UserID, UserType, Exhid);
        }



        /// <summary>
        /// 按照预登记参加展会方式搜索预登记人员
        /// </summary>
        /// <param name="Links">查询条件数组</param>
        /// <param name="strOrder">排序字段</param>
        /// <param name="UserID">当前登录操作员ID</param>
        /// <param name="UserType">当前登录操作员Type</param>
        /// <param name="strDataScope">数据范围</param>
        /// <param name="ExhID">搜索展会范围</param>
        /// <returns></returns>
        public static DataSet GetVisitorListByLinkTy(string[] Links, string strOrder, string UserID, string UserType, string strDataScope, string ExhID)
        {
            // Each Links entry has the form "col1,col2:min,max". The columns in one entry are
            // ORed, and the entries are ANDed. For example, "PsjEmail,PsjMobile:5,0" gives ( (
            // len(PsjEmail)>=5) or ( len(PsjMobile)>=5)) and, where 0 means no bound on that side.
            UserID = SqlIdListRequired(UserID);
            StringBuilder oStrBuilder = new StringBuilder();
            string strLinkCon = "";
            for (int i = 0; i < Links.Length; i++)
            {
                if (Links[i].Trim() != "")
                {
                    string strLinkType = Links[i].Split(':')[0];
                    string strLinkMinMax = Links[i].Split(':')[1];
                    string[] strArrLinkType = strLinkType.Split(',');
                    string strMin = SqlIdListRequired(strLinkMinMax.Split(',')[0]);
                    string strMax = SqlIdListRequired(strLinkMinMax.Split(',')[1]);
                    strLinkCon += " ( ";
                    for (int j = 0; j < strArrLinkType.Length; j++)
                    {
                        // The column name is checked for letters, digits and underscore before
                        // PsjEName is swapped for the concatenated first and last English name.
                        strArrLinkType[j] = SqlColumnName(strArrLinkType[j]);
                        if (strArrLinkType[j] == "PsjEName")
                        {
                            strArrLinkType[j]="isnull(PsjFirstEName,'')+isnull(PsjLastEName,'')";
                        }
                        // PsjIf columns are flag fields compared for equality with the min value.
                        // The max value is ignored for them.
                        if (strArrLinkType[j].StartsWith("PsjIf"))
                        {
                            strLinkCon = strLinkCon + " " + strArrLinkType[j] + "=" + strMin;
                        }
                        else
                        {
                            // When both bounds are 0, no length condition is added for that
                            // column.
                            if (!(strMin == "0" && strMax == "0"))
                            {
                                strLinkCon += " ( ";
                                if (strMin != "0")
                                {
                                    strLinkCon = strLinkCon + "len(" + strArrLinkType[j] + ")>=" + strMin;
                                    if (strMax != "0")
                                    {
                                        strLinkCon += " and ";
                                    }
                                }
                                if (strMax != "0")
                                {
                                    strLinkCon = strLinkCon + " len(" + strArrLinkType[j] + ")<=" + strMax;
                                }
                                strLinkCon += ")";
                            }
                        }
                        if (j < strArrLinkType.Length - 1)
                        {
                            strLinkCon += " or ";
                        }
                    }
                    strLinkCon += ")";
                    strLinkCon += " and ";
                }
            }
            strLinkCon = strLinkCon.Trim();
            if (strLinkCon != "")
            {
                // After Trim, the text ends in ") and". Trimming the characters a, n and d removes
                // just the trailing "and" because the closing parenthesis stops the trim.
                strLinkCon = strLinkCon.TrimEnd(new char[] { 'a', 'n', 'd' }); ;
                oStrBuilder.Append(" and (" + strLinkCon + ") ");
            }
            // An ExhID of "" or "," means all exhibitions, so no exhibition filter is added.
            if (ExhID != string.Empty && ExhID != ",")
            {
                oStrBuilder.Append(" and psjpreexhid in(" + SqlIdListRequired(ExhID) + ")");
            }
            StringBuilder oStrBuilder2 = new StringBuilder();
            oStrBuilder2.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            oStrBuilder2.Append(" select distinct 'v','" + EscapeSqlValue(UserType) + "'," + UserID + ",PsnID");
            oStrBuilder2.Append(" from PersonJoin where PsjSysState!='删除' and PsjJoinType='现场观众'" + oStrBuilder.ToString());
            oStrBuilder2.Append(strDataScope);

            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + EscapeSqlValue(UserType) + "'");
            SqlHelper.ExecuteSQL(oStrBuilder2.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(UserID, UserType, ExhID);
        }

        /// <summary>
        /// 按照观众组搜索预登记人员
        /// </summary>
        /// <param name="ExhID">展会编号</param>
        /// <param name="Groups">组数组</param>
        /// <param name="UserID">当前登录操作员ID</param>
        /// <param name="UserType">当前登录操作员Type</param>
        /// <param name="strDataScope">数据范围</param>
        /// <returns>预登记人员</returns>
        public static DataSet GetVisitorListByGroup(string ExhID, string Groups, string UserType, string UserID, string strDataScope)
        {
            // Note that the parameter order here puts UserType before UserID, unlike the other
            // search methods. ExhID is required as a numeric list, so "" throws instead of meaning
            // all exhibitions.
            UserID = SqlIdListRequired(UserID);
            StringBuilder oStrBuilder = new StringBuilder();
            oStrBuilder.Append(" insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID ) ");
            oStrBuilder.Append(" select distinct 'v','" + EscapeSqlValue(UserType) + "'," + UserID + ",PsnID");
            oStrBuilder.Append(" from PersonJoin where PsjSysState!='删除' and PsjJoinType='现场观众'");
            oStrBuilder.Append(" and PsjPreExhID in (" + SqlIdListRequired(ExhID) + ") ");
            string strCon = "";
            if (Groups.Trim() != "")
            {
                string[] strGroup = Groups.Split(',');
                strCon += " and (";
                for (int i = 0; i < strGroup.Length; i++)
                {
                    if (i > 0)
                    {
                        strCon += " or ";
                    }
                    // Group "0" selects visitors with no group, meaning PsjGroup is null or empty.
                    // Other non-empty names are matched exactly, and the group conditions are ORed
                    // together.
                    if (strGroup[i] == "0")
                    {
                        strCon += " isnull(PsjGroup,'')='' ";
                    }
                    else
                    {
                        if (strGroup[i] != "")
                        {
                            strCon = strCon + " PsjGroup='" + EscapeSqlValue(strGroup[i]) + "' ";
                        }
                    }
                }
                strCon += ") ";
            }
            oStrBuilder.Append(strCon);
            oStrBuilder.Append(strDataScope);
            SqlHelper.ExecuteSQL("delete from  SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + EscapeSqlValue(UserType) + "'");
            SqlHelper.ExecuteSQL(oStrBuilder.ToString());
            AddPersonComToSearchTable(UserType, UserID);
            return GetSearchDataSet(UserID, UserType, ExhID);
        }


        /// <summary>
        /// 将查询出来的数据存入临时表供前台展示
        /// </summary>
        /// <param name="UserID">用户编号</param>
        /// <param name="UserType">用户类型</param>
        /// <param name="CurrentExhiID">当前展会编号</param>
        /// <returns>查询结果数据集</returns>
        public static DataSet GetSearchDataSet(string UserID, string UserType, string CurrentExhiID)
        {
            // Despite its summary, this method first purges the user's SearchTable rows whose
            // PsnID no longer has a non-deleted PersonJoin. It then reads the matching live
            // on-site visitors. An exhibition filter is added unless CurrentExhiID is "" or ",".
            UserID = SqlIdListRequired(UserID);
            //全部展会（""或","）时不按展会筛选
            string strExhCon = CurrentExhiID == "" || CurrentExhiID == "," ? "" : " and PsjPreExhID in (" + SqlIdListRequired(CurrentExhiID) + ")";
            StringBuilder oStrBuilder = new StringBuilder();
            oStrBuilder.Append("delete from SearchTable where SrtSource='v' and SrtUserID=" + UserID + " and SrtUserType='" + EscapeSqlValue(UserType) + "'");
            oStrBuilder.Append(" and not exists(select PsnID from PersonJoin p where p.PsnID= SearchTable.SrtSourceID and p.PsjSysState!='删除')");
            SqlHelper.ExecuteSQL(oStrBuilder.ToString());

            oStrBuilder = new StringBuilder();
            // The first query returns visitors with some name, in ascending PsnID order. The
            // display name falls back to the English first and last name when PsjName is empty.
            oStrBuilder.Append("select (case isnull(PsjName,'') when '' then isnull(PsjFirstEName,'')+' '+isnull(PsjLastEName,'') else PsjName end) as PsjName");
            oStrBuilder.Append(" ,PsjLevel,(case isnull(PsjComName,'') when '' then isnull(PsjComEName,'') else PsjComName end) as PsjComName,PsjTel1,PsjTel2");
            oStrBuilder.Append(" ,PsjQQ,PsjFax1,PsjFax2,PsjOtherLinkInfo,PsjAddress,PsjZipCode,PsjEmail,PsjMobile,PsjCity");
            oStrBuilder.Append(" ,PsjSysState,PsjID,PsjPreExhID,PsjVisibility,PsjProvince,PsjArea,ComID,PsjCreateTime,PsjMsn,PsjRank,PsjDept,PsnID");
            oStrBuilder.Append(" from PersonJoin as a ");
            oStrBuilder.Append(" where PsjSysState='正常' and PsjJoinType='现场观众' and PsnID in (");
            oStrBuilder.Append(TSearchTable.GetSearchResultSql(UserType, UserID, "v") + ")" + strExhCon);
            oStrBuilder.Append(" and (isnull(PsjName,'')<>'' or isnull(PsjFirstEName,'')<>'' or isnull(PsjLastEName,'')<>'')");
            oStrBuilder.Append(" order by PsnID");
            DataSet ds = SqlHelper.ExecuteDataset(oStrBuilder.ToString());
            oStrBuilder = new StringBuilder();
            // The second query uses the same column list for rows with no name at all. Because the
            // lists match, values can be copied by column index.
            oStrBuilder.Append("select (case isnull(PsjName,'') when '' then isnull(PsjFirstEName,'')+' '+isnull(PsjLastEName,'') else PsjName end) as PsjName");
            oStrBuilder.Append(" ,PsjLevel,(case isnull(PsjComName,'') when '' then isnull(PsjComEName,'') else PsjComName end) as PsjComName,PsjTel1,PsjTel2");
            oStrBuilder.Append(" ,PsjQQ,PsjFax1,PsjFax2,PsjOtherLinkInfo,PsjAddress,PsjZipCode,PsjEmail,PsjMobile,PsjCity");
            oStrBuilder.Append(" ,PsjSysState,PsjID,PsjPreExhID,PsjVisibility,PsjProvince,PsjArea,ComID,PsjCreateTime,PsjMsn,PsjRank,PsjDept,PsnID");
            oStrBuilder.Append(" from PersonJoin as a ");
            oStrBuilder.Append(" where PsjSysState='正常' and PsjJoinType='现场观众' and PsnID in (");
            oStrBuilder.Append(TSearchTable.GetSearchResultSql(UserType, UserID, "v") + ")" + strExhCon);
            oStrBuilder.Append(" and isnull(PsjName,'')='' and isnull(PsjFirstEName,'')='' and isnull(PsjLastEName,'')=''");
            oStrBuilder.Append(" order by PsnID");
            DataSet ds1 = SqlHelper.ExecuteDataset(oStrBuilder.ToString());
            if (ds1 != null && ds1.Tables[0].Rows.Count > 0)
            {
                // The nameless rows are appended to the first table, looping backwards. The final
                // order is named rows by ascending PsnID, followed by nameless rows by descending
                // PsnID.
                for (int i = ds1.Tables[0].Rows.Count - 1; i > -1; i--)
                {
                    DataRow dr = ds.Tables[0].NewRow();
                    for (int j = 0; j < ds1.Tables[0].Columns.Count; j++)
                    {
                        dr[j] = ds1.Tables[0].Rows[i][j];
                    }
                    ds.Tables[0].Rows.Add(dr);
                }
            }
            return ds;
        }
        #endregion 

        #region 地址生成办法
        public string CreatMailAddress(TVisDeal oTVisDeal)
        {
            #region 处理分解地址信息
            // DealAddress returns a '|'-separated string in element 0, whose second part is taken
            // as the area, and the remaining street address in element 1. An empty element 1
            // returns the stored PsjAddress unchanged.
            string[] strObjAddr = oTVisDeal.DealAddress(PsjAddress);
            string strMailAddress = strObjAddr[1];
            #endregion  处理分解地址信息
            #region 得出类似邮寄地址形式的地址
            if (strMailAddress != "")
            {
                string strArea = "";
                string strArr = strObjAddr[0];
                string[] s = strArr.Split('|');
                if (s.Length > 1) strArea = s[1].Trim();
                // The province prefixes are applied only when PsjCity is set. The method reads the
                // instance's PsjAddress, PsjCity and PsjProvince, so the entity must be loaded
                // first.
                if (PsjCity.Trim() != "")
                {
                    string p = PsjProvince.Trim();
                    string ct = PsjCity.Trim();
                    // For the listed autonomous regions, the region name is prefixed without the
                    // province suffix.
                    if (p == "广西" || p == "新疆" || p == "内蒙古" || p == "西藏" || p == "宁夏")
                    {
                        if (strArea != "") strMailAddress = strArea + "市," + strMailAddress;
                        strMailAddress = p + strMailAddress;
                    }
                    else if (p == "北京" || p == "天津" || p == "上海" || p == "重庆")
                    {
                        // For the listed municipalities, an area different from the city gives,
                        // for example, "上海市,浦东" + address. An area equal to the city gives "上海市,"
                        // + address.
                        if (strArea != ct) strMailAddress = p + "市," + strArea + strMailAddress;
                        else strMailAddress = strArea + "市," + strMailAddress;
                    }
                    else if (p == "香港" || p == "澳门") strMailAddress = strArea + strMailAddress;
                    else if (p == "台湾") strMailAddress = p + "省" + strArea + strMailAddress;
                    else
                    {
                        // In the default case, province 广东 with area 广州 and address 天河路1号 gives
                        // "广东省广州市,天河路1号".
                        if (strArea != "") strMailAddress = strArea + "市," + strMailAddress;
                        if (p != "") strMailAddress = p + "省" + strMailAddress;
                    }
                  
                }
                // The address is trimmed and any remaining '|' characters are removed, then the
                // result is passed to CommonFunction.CheckStringLength with a limit of 500.
                return CommonFunction.CheckStringLength(strMailAddress.Trim().Replace("|", ""),500);
            }
            else return PsjAddress;
            #endregion
        }
        #endregion
        
        #region 检查预登记状态
        /// <summary>
        /// 按预登记状态
        /// </summary>
        /// <param name="ExhID">展会ID</param>
        /// <returns></returns>
        public static int CheckPreRegistStatus(string ExhID)
        {
            // Returns 0 when the exhibition has no settings or either time is blank, 1 before the
            // start and 3 after the end, otherwise 2. The subselects pull both times into a single
            // row per ExhID. A value that cannot be parsed makes Convert.ToDateTime throw.
            int iReturn = 0;
            DataSet resultDs = SqlHelper.ExecuteDataset(
                                            string.Format("select (select SetValue from Setting where SetKey='预约登记开始时间'" +
                                             " and SetType='预登记设置' and ExhID=s.ExhID) as BTime,(select SetValue from Setting where SetKey='预约登记结束时间'" +
                                             " and SetType='预登记设置' and ExhID=s.ExhID) as ETime from Setting s where ExhID='{0}' group by ExhID", EscapeSqlValue(ExhID))
                                                );
                                            
            if (resultDs != null)
            {
                DataTable resultDt = resultDs.Tables[0];
                if (resultDt.Rows.Count > 0)
                {
                    DataRow resultDr = resultDt.Rows[0];
                    string sBTime = resultDr["BTime"].ToString();
                    string sEndTime = resultDr["ETime"].ToString();
                    if (sBTime.Trim() != "" && sEndTime.Trim() != "")
                    {
                        DateTime BTime = Convert.ToDateTime(sBTime);
                        DateTime ETime = Convert.ToDateTime(sEndTime);
                        if (DateTime.Now < BTime)
                        {
                            iReturn = 1;//预登记未开始
                        }
                        else if (DateTime.Now > ETime.AddDays(1))
                        {
                            iReturn = 3;//预登记已经结束
                        }
                        else
                        {
                            iReturn = 2;//预登记进行中
                        }
                    }
                }
            }
            return iReturn;
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles single quotes for use inside a quoted SQL literal, so O'Neil becomes
            // O''Neil. A null value passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 校验以逗号分隔的数字编号列表
        /// </summary>
        private static string SqlIdListRequired(string value)
        {
            // Each comma-separated part must parse as a long, and the input is returned unchanged.
            // "3,-4" and "1, 2" pass, because the default parse accepts a sign and surrounding
            // spaces. "", "1," and "a" throw ArgumentException.
            if (value == null) throw new ArgumentNullException("value");
            foreach (string part in value.Split(','))
            {
                long id;
                if (!long.TryParse(part, out id)) throw new ArgumentException("编号格式无效：" + value);
            }
            return value;
        }

        /// <summary>
        /// 校验字段名
        /// </summary>
        private static string SqlColumnName(string value)
        {
            // Accepts only letters, digits and underscore. char.IsLetterOrDigit also admits
            // non-ASCII Unicode letters, and an empty or null name throws.
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("字段名无效");
            foreach (char c in value)
            {
                if (!char.IsLetterOrDigit(c) && c != '_') throw new ArgumentException("字段名无效：" + value);
            }
            return value;
        }

        #endregion
    }

}
