/*
 * Lets the logged-in actor, identified by session ExhID and AtrID, manage the invitations it sends
 * for an exhibition. EmailInvitation first acts on the posted Type (redirect to edit, send
 * selected emails, or apply search filters), then always rebuilds a paged list through
 * SetEmailInvitation. EmailInvitationEdit loads one row on GET and inserts or updates on POST,
 * then redirects back to the list. EmailInvitationImport saves an uploaded .xls, reads Sheet1
 * through Jet OLE DB and inserts each row into InviteMessage. InviteTicket and WechatInvitation
 * pass Helper-generated barcode strings to their views.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CommonBasic.Data;
using AlleVio.Models;
using System.IO;
using System.Text;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using System.Transactions;

namespace AlleVio.Controllers
{
    public class InvitationController : Controller
    {
        #region 电子邀请函
        /// <summary>
        /// Reads page, Type, ImeIDs, ImeID, SendStatus and txtName from the form. Sending runs
        /// before the list is built, so the list already shows the raised send counts.
        /// </summary>
        public ActionResult EmailInvitation(FormCollection fc)
        {
            Models.Helper.InitialConfig();
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int atrID = Convert.ToInt32(Session["AtrID"]);
            // A missing page field converts to 0, which SetEmailInvitation turns into page 1.
            int page = Convert.ToInt32(fc.Get("page"));
            string AtrName = CommonBasic.Data.SqlHelper.ExecuteScalar("select AtrName from actor where atrid="+atrID);
            string AtrEName = CommonBasic.Data.SqlHelper.ExecuteScalar("select AtrEName from actor where atrid="+atrID);
            // IatEmail receives the BthCode column and IatAddress the AtrEmail column; both are
            // passed by position to SendInviteEmail below.
            string IatEmail = CommonBasic.Data.SqlHelper.ExecuteScalar("select BthCode from actor where atrid="+atrID);
            string IatAddress = CommonBasic.Data.SqlHelper.ExecuteScalar("select AtrEmail from actor where atrid="+atrID);
            string Type = fc.Get("Type");
            string SearchImeName = "";
            ViewData["SendStatus"] = "-1";
            string message="";
            // Keeps only the comma-separated entries that int.TryParse accepts, trimmed and
            // rejoined: " 3, x,5," becomes "3,5". A missing field gives "", which skips the Send
            // branch.
            string listImeID = string.Join(",", (fc.Get("ImeIDs") ?? "").Split(',').Select(s => s.Trim()).Where(s => { int v; return int.TryParse(s, out v); }));

            if (Type == "Edit")
            {
                string ImeID = fc.Get("ImeID");
                // The route values become query-string values that the GET EmailInvitationEdit
                // reads from Request.
                return RedirectToAction("EmailInvitationEdit", new { Type, ImeID });
            }
            else if (Type == "Send" && listImeID != "")
            {
                // The actor and 'Actor' source conditions narrow the id list to this actor's rows,
                // so ids belonging to anyone else get no email.
                DataSet dsInvite = CommonBasic.Data.SqlHelper.ExecuteDataset("select ImeID, ImeName,ImeEmail from InviteMessage where ImeSourceID=" + atrID + " and ImeSource='Actor' and ImeID in ("+listImeID+")");
                for (int i = 0; i < dsInvite.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = dsInvite.Tables[0].Rows[i];
                    Models.Helper.SendInviteEmail(dr["ImeEmail"].ToString(),AtrName,AtrEName,IatEmail,exhID,atrID,IatAddress,dr["ImeName"].ToString());
                }
                // Runs once after the loop and raises the counter on every selected row. An
                // exception from SendInviteEmail ends the action before this update is reached.
                SqlHelper.ExecuteSQL("update InviteMessage set ImeSendCount=ImeSendCount+1,ImeLastSendTime=getdate() where ImeSourceID=" + atrID + " and ImeSource='Actor' and ImeID in (" + listImeID + ")");
                message="成功发送电子邀请函！";
            }

            string SearchImeSendStatus = "";

            // Chinese or English status labels are both accepted; ViewData SendStatus becomes
            // "-1", "1" or "0" for the view, and any other value keeps "-1".
            if (Type == "Search")
            {
                SearchImeSendStatus = StringExtension.StringFilterSql(fc.Get("SendStatus"));
                if (SearchImeSendStatus == "所有" || SearchImeSendStatus == "All") { ViewData["SendStatus"] = "-1"; }
                if (SearchImeSendStatus == "已发送" || SearchImeSendStatus == "Has been sent") { ViewData["SendStatus"] = "1"; }
                if (SearchImeSendStatus == "未发送" || SearchImeSendStatus == "Not send") { ViewData["SendStatus"] = "0"; }
                SearchImeName = StringExtension.StringFilterSql(fc.Get("txtName"));
            }

            ViewData["Message"] = message;
            ViewData["ImeName"] = SearchImeName;
            // Every path except the Edit redirect reaches this point. Non-search requests pass
            // empty filters, so all of the actor's email invitations are listed.
            SetEmailInvitation(atrID, page, SearchImeName, SearchImeSendStatus);
            Session["CurrentFrameUrl"] = "Invitation/EmailInvitation";
            return View();
        }

        #endregion

        #region 二维码邀请函
        public ActionResult InviteTicket()
        {
            Models.Helper.InitialConfig();
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            int atrID = Convert.ToInt32(Session["AtrID"]);

            // The barcode string comes from the actor and exhibition ids, and InvitationImg
            // combines it with them into the Ticket value the view shows.
            string barCode = Helper.DimensionalBarCode(atrID.ToString(), exhID.ToString());
            string Tickets = Helper.InvitationImg(atrID, exhID, barCode);
            ViewData["Ticket"] = Tickets;

            return View();
        }
        #endregion

        #region 微信邀请码
        public ActionResult WechatInvitation()
        {
            Models.Helper.InitialConfig();
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            int atrID = Convert.ToInt32(Session["AtrID"]);

            // Same inputs as InviteTicket, but through the separate wexinDimensionalBarCode
            // helper; the result goes to the view as-is.
            string barCode = Helper.wexinDimensionalBarCode(atrID.ToString(), exhID.ToString());
            ViewData["BarCode"] = barCode;
            return View();
        }
        [HttpPost]
        public ActionResult WechatInvitation(FormCollection fc)
        {
            return View();
        }
        #endregion

        #region 获取电子请柬列表
        /// <summary>
        /// Builds the list query for the actor's rows with ImeRemark 'Email', applies the name and
        /// status filters, and gets the row count and page count from Helper. It then clamps the
        /// page, fetches ten rows and publishes Data, Page, PageSize and TotalNum in ViewData.
        /// </summary>
        private void SetEmailInvitation(int atrID, int page, string SearchImeName,string SearchSendStatus)
        {
            StringBuilder sql = new StringBuilder();

            //Edit 20141203 增加预登记人数
            sql.Append("select ImeID,ImeName,ImeComName,ImeEmail,ImeSendCount,Convert(Char(20),ImeLastSendTime,120) as ImeLastSendTime");
            // RegCount counts personjoin rows with the same email and exhibition and join type
            // '预登记', computed per listed invitation.
            sql.Append(",(select count(1) from personjoin where personjoin.psjemail=ImeEmail and psjpreexhid=InviteMessage.exhid and psjjointype='预登记') as RegCount");
            // "1=1" lets every later filter be appended uniformly as " and ...".
            sql.Append(" from InviteMessage where 1=1");
            sql.Append(" and ImeSourceID=" + atrID + " and ImeSource='Actor' and ImeRemark='Email'");

            if (SearchImeName != "")
            {
                // Doubling single quotes keeps the search text inside the LIKE literal: O'Neil is
                // written as O''Neil.
                sql.Append(" and ImeName like '%" + SearchImeName.Replace("'", "''") + "%'");
            }
            string ShowAll = "0";
            // Status handling: "" or All adds no filter, a sent label adds ImeSendCount!=0, and
            // any other non-empty value adds ImeSendCount=0. For example, "未发送" lists only rows
            // never sent.
            if (SearchSendStatus == "所有" || SearchSendStatus == "All") { ShowAll = "1"; }
            if (ShowAll == "0" && SearchSendStatus != "")
            {
                if (SearchSendStatus == "已发送" || SearchSendStatus == "Has been sent")
                {
                    sql.Append(" and ImeSendCount!=0");
                }
                else
                {
                    sql.Append(" and ImeSendCount=0");
                }
            }

            string sql0 = sql.ToString();
            int pagesize = 10;
            int TotalNum = Helper.GetTotalNum(sql0);
            int maxpage = Helper.GetMaxPage(TotalNum, pagesize);

            // The clamp runs after the 0-to-1 step, so if GetMaxPage returns 0 for an empty
            // result, page ends at 0.
            if (page == 0) page = 1;
            if (page > maxpage) page = maxpage;

            // ImeLastSendTime is selected as Char(20) style 120 text (yyyy-mm-dd hh:mi:ss). Helper
            // receives the column name and direction as the sort.
            DataSet ds = Helper.GetPagingDataSet(sql0, page, pagesize, "ImeLastSendTime", "Desc");

            ViewData["Data"] = ds.Tables[0];
            ViewData["Page"] = page;
            ViewData["PageSize"] = pagesize;
            ViewData["TotalNum"] = TotalNum;
        }
        #endregion

        #region 获取邮寄单位列表 
        /// <summary>
        /// Same paging pattern over PrintInviteInfo for the actor, with optional LIKE filters on
        /// company, address and recipient, newest PioCreateTime first.
        /// </summary>
        private void SetPrintInvitation(int atrID, int page,
            string SearchPioComName, string SearchPioAddress, string SearchPioRecipient)
        {
            StringBuilder sql = new StringBuilder();

            // Style 120 cut to Char(10) keeps only the yyyy-mm-dd date part.
            sql.Append("select PioID,PioComName,PioAddress,PioZipCode,PioRecipient,PioTel,PioCount,PioRemark,Convert(Char(10),PioCreateTime,120) as PioCreateTime");
            sql.Append(" from PrintInviteInfo where 1=1");
            sql.Append(" and PioSourceID=" + atrID + " and PioSource='Actor'");

            if (SearchPioComName != "")
            {
                sql.Append(" and PioComName like '%" + SearchPioComName.Replace("'", "''") + "%'");
            }
            if (SearchPioAddress != "")
            {
                sql.Append(" and PioAddress like '%" + SearchPioAddress.Replace("'", "''") + "%'");
            }
            if (SearchPioRecipient != "")
            {
                sql.Append(" and PioRecipient like '%" + SearchPioRecipient.Replace("'", "''") + "%'");
            }

            string sql0 = sql.ToString();
            int pagesize = 10;
            int TotalNum = Helper.GetTotalNum(sql0);
            int maxpage = Helper.GetMaxPage(TotalNum, pagesize);

            if (page == 0) page = 1;
            if (page > maxpage) page = maxpage;

            DataSet ds = Helper.GetPagingDataSet(sql0, page, pagesize, "PioCreateTime", "Desc");

            ViewData["Data"] = ds.Tables[0];
            ViewData["Page"] = page;
            ViewData["PageSize"] = pagesize;
            ViewData["TotalNum"] = TotalNum;
        }
        #endregion

        #region 编辑请柬
        /// <summary>
        /// The GET form for both adding and editing. Only Type "Edit" loads data; any other Type
        /// renders an empty form with just Type set.
        /// </summary>
        public ActionResult EmailInvitationEdit()
        {
            Models.Helper.InitialConfig();
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            int atrID = Convert.ToInt32(Session["AtrID"]);

            #region 设置页面
            string Type = StringExtension.StringFilterSql(Request["Type"]);
            if (Type == "Edit")
            {
                // A non-numeric ImeID makes Convert.ToInt32 throw before any query runs.
                int ImeID = Convert.ToInt32(Request["ImeID"]);
                StringBuilder sbsql = new StringBuilder();
                sbsql.Append("select ImeID, ImeName,ImeComName,ImeEmail,ImeGender,ImeTel");
                sbsql.Append(" from InviteMessage where ImeID={0} and ImeSourceID={1} and ImeSource='Actor'");
                string sql = string.Format(sbsql.ToString(), ImeID, atrID);
                DataSet ds = SqlHelper.ExecuteDataset(sql);
                // The lookup is scoped to this actor, so an ImeID with no matching row for the
                // actor sends the user back to the list.
                if (ds.Tables[0].Rows.Count == 0) return RedirectToAction("EmailInvitation");
                DataRow dr = ds.Tables[0].Rows[0];
                ViewData["DataRow"] = dr;
                ViewData["ImeID"] = ImeID;
            }

            ViewData["Type"] = Type;

            #endregion

            return View();
        }
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EmailInvitationEdit(FormCollection fc)
        {
            Models.Helper.InitialConfig();
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            int atrID = Convert.ToInt32(Session["AtrID"]);
            string AtrName = CommonBasic.Data.SqlHelper.ExecuteScalar("select AtrName from actor where atrid="+atrID);
            string AtrEName = CommonBasic.Data.SqlHelper.ExecuteScalar("select AtrEName from actor where atrid="+atrID);
            string BthCode = CommonBasic.Data.SqlHelper.ExecuteScalar("select BthCode from actor where atrid="+atrID);
            string AtrEmail = CommonBasic.Data.SqlHelper.ExecuteScalar("select AtrEmail from actor where atrid="+atrID);
            string ImeName = StringExtension.StringFilterSql(fc.Get("ImeName"));
            string ImeComName = StringExtension.StringFilterSql(fc.Get("ImeComName"));
            string ImeGender = StringExtension.StringFilterSql(fc.Get("ImeGender"));
            // Mr. and Ms. become the Chinese forms already used by imported rows; other values are
            // stored as posted.
            if (ImeGender == "Mr.") { ImeGender = "先生"; }
            if (ImeGender == "Ms.") { ImeGender = "女士"; }
            string ImeTel = StringExtension.StringFilterSql(fc.Get("ImeTel"));
            string ImeEmail = StringExtension.StringFilterSql(fc.Get("ImeEmail"));
            string ImeSender = AtrName;
            string Type = StringExtension.StringFilterSql(fc.Get("Type"));

            int ImeID = 0;
            int sqlresult = 0;

            // New rows start with ImeSendCount 0 and ImeRemark 'Email', which is the remark
            // SetEmailInvitation filters on, so they show up in the list. select @@Identity
            // returns the new key.
            if (Type == "Add")
            {
                string ImeSendCount = "0";
                string sqlexe = string.Format(@"insert into 
                    InviteMessage(
                    ImeSender,ImeSourceID,ImeSource,ImeName,ImeComName,ImeEmail,ImeGender,ImeTel,ImeCreateTime,ImeRemark,ExhID,ImeSendCount)
                    values(N'{0}',N'{1}','Actor',N'{2}',N'{3}',N'{4}',N'{5}',N'{6}',getdate(),'Email',N'{7}','{8}');select @@Identity"
                    , ImeSender.Replace("'", "''"), atrID, ImeName.Replace("'", "''"), ImeComName.Replace("'", "''"), ImeEmail.Replace("'", "''"), ImeGender.Replace("'", "''"), ImeTel.Replace("'", "''"), exhID, ImeSendCount);
                ImeID = Convert.ToInt32(SqlHelper.ExecuteScalar(sqlexe));
            }
            // The update is limited to the actor's own 'Actor' rows, so a foreign ImeID updates
            // nothing. ImeCreateTime is reset to the current time on each edit.
            if (Type == "Edit")
            {
                ImeID = Convert.ToInt32(fc.Get("ImeID"));
                string sqlexe = string.Format(@"update InviteMessage set ImeName=N'" + ImeName.Replace("'", "''") + "',ImeComName=N'" + ImeComName.Replace("'", "''") + "',ImeEmail=N'" + ImeEmail.Replace("'", "''") + "',ImeGender=N'" + ImeGender.Replace("'", "''") + "',ImeTel=N'" + ImeTel.Replace("'", "''") + "',ImeCreateTime=getdate() where ImeID={0} and ImeSourceID={1} and ImeSource='Actor'", ImeID, atrID);
                sqlresult = SqlHelper.ExecuteSQL(sqlexe);
            }

            // Any Type other than Add or Edit writes nothing and still redirects to the list.
            return RedirectToAction("EmailInvitation");

        }
        #endregion

        #region 导入EXCEL
        public ActionResult EmailInvitationImport()
        {
            Models.Helper.InitialConfig();
            return View();
        }

        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EmailInvitationImport(FormCollection fc)
        {
            #region 设置页面
            Models.Helper.InitialConfig();
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            int atrID = Convert.ToInt32(Session["AtrID"]);

            // The upload is read from the form field named FileExhibitorBadges.
            HttpPostedFileBase file = Request.Files["FileExhibitorBadges"];

            string message = "";

            // Each stage runs only after the previous one succeeds, and the first failure's text
            // becomes the message shown.
            string fileNamePath = UploadExcel(file);
            if (fileNamePath == "")
            {
                message = "文件未上传到服务器，请重试！";
            }
            else
            {
                DataSet ds;
                string readError = GetDataSourseDataSet(out ds, fileNamePath);
                if (readError != "")
                {
                    message = readError;
                }
                else
                {
                    InsertIntoTable(ds, atrID, exhID);
                    message = "导入成功！";
                }
            }
            ViewData["Message"] = message;
            return View();
            #endregion
        }
        #endregion

        #region 导入的数据写入InviteMessage表
        /// <summary>
        /// Reads fixed Chinese column headers plus "email" from the first table; a missing header
        /// makes the DataRow indexer throw. Each row is a separate INSERT, so rows already written
        /// stay if a later row fails.
        /// </summary>
        private void InsertIntoTable(DataSet ds, int atrID,int exhID)
        {
            string AtrName = CommonBasic.Data.SqlHelper.ExecuteScalar("select AtrName from actor where atrid="+atrID);

            string nameColumn = "";
            string comColumn = "";
            string emailColumn = "";
            string genderColumn = "";
            string telColumn = "";

            nameColumn = "姓名";
            comColumn = "公司名称";
            emailColumn = "email";
            genderColumn = "称谓";
            telColumn = "联系电话";

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow drTemp = ds.Tables[0].Rows[i];

                string Gender = "";
                // 先生 or Mr. gives 先生, 女士 or Ms. gives 女士, and anything else is stored as an empty
                // string. Gender is therefore always one of these three values, so it needs no
                // quote doubling.
                if (drTemp[genderColumn].ToString() == "Mr." || drTemp[genderColumn].ToString() == "先生") { Gender = "先生"; }
                if (drTemp[genderColumn].ToString() == "Ms." || drTemp[genderColumn].ToString() == "女士") { Gender = "女士"; }
                string sql = string.Format(@"insert into 
                    InviteMessage(ImeSender,ImeSourceID,ImeSource,ImeName,ImeComName,ImeEmail,ImeGender,ImeTel,ImeCreateTime,ImeRemark,ExhID,ImeSendCount)                   
                    values(N'{0}',N'{1}','Actor',N'{2}',N'{3}',N'{4}',N'{5}',N'{6}',getdate(),'Email',N'{7}','{8}')"
                    , AtrName.Replace("'", "''"), atrID, drTemp[nameColumn].ToString().Replace("'", "''"), drTemp[comColumn].ToString().Replace("'", "''"), drTemp[emailColumn].ToString().Replace("'", "''")
                    , Gender, drTemp[telColumn].ToString().Replace("'", "''"), exhID, 0);
                SqlHelper.ExecuteSQL(sql);
            }
        }
        #endregion

        #region 导入请柬Excel
        /// <summary>
        /// Saves the upload under the configured Root plus a fixed folder. The name is built from
        /// the current year, month, day, hour, minute, second and millisecond joined without
        /// padding, and always ends in .xls. Any exception, including a null file, returns "",
        /// which the caller treats as a failed upload.
        /// </summary>
        private string UploadExcel(HttpPostedFileBase xlsFile)
        {
            string virPath = "/DataFile/UpLoad/EmailInvitaion/" + "EmailInvitaion" + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString()
            + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString()
                + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString() + ".xls";

            virPath = Helper.GetWebConfig("Root") + virPath;
            try
            {
                xlsFile.SaveAs(virPath);
                return virPath;
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

        #region  将Excel数据保存到DataSet中
        /// <summary>
        /// Returns "" on success and a message otherwise; ds is always assigned a new DataSet, even
        /// on failure. Fill opens and closes the connection itself.
        /// </summary>
        private string GetDataSourseDataSet(out DataSet ds, string fileNamePath)
        {
            string retStr = "";
            // Jet 4.0 with "Excel 8.0" reads the binary .xls format, matching the extension
            // UploadExcel gives the file.
            string strCon = "Provider=Microsoft.Jet.OLEDB.4.0;" +
             "Extended Properties=\"Excel 8.0;\";Data Source=" + fileNamePath;
            System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(strCon);

            System.Data.OleDb.OleDbCommand myCmd = null;
            ds = new DataSet();
            try
            {
                myCmd = new System.Data.OleDb.OleDbCommand("SELECT * FROM [Sheet1$]", conn);
                System.Data.OleDb.OleDbDataAdapter apt = new System.Data.OleDb.OleDbDataAdapter(myCmd);
                apt.Fill(ds);
                // A sheet with a header row but no data rows ends up here.
                if (ds == null || ds.Tables[0].Rows.Count <= 0)
                {
                    retStr = "Excel表中无数据，不能导入。";
                }

            }
            catch (Exception exc)
            {
                CommonBasic.File.FileLog.WriteLog("导入请柬Excel", exc.ToString());
                // Any failure, whatever its cause, is logged in full and then reported to the user
                // as a wrong sheet name.
                retStr = "Excel表名不正确，应为“Sheet1”。";
            }
            return retStr;
        }
        #endregion    
    }
    
}
