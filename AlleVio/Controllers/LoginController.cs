/*
 * Runs exhibitor sign-in for an exhibition. The exhibition comes from the route, the ExhID web
 * config setting or the ActorExhibition cookie. The posted login first checks that the server time
 * is inside the exhibition's self-service window, then checks the name and password against the
 * Actor table. A successful CheckLogin fills the session with actor, company, exhibition and
 * booth-type values, and the POST Login uses the booth type to pick the Exhibitor page.
 * AddEFormPerson reads AtrID, ComID and ExhID from that session, so it needs a prior login;
 * LoginOut clears the session and returns to Login for the last exhibition.
 */
using System;
using System.Drawing.Imaging;
using System.Text;
using System.Web;
using System.Web.Mvc;
using CommonBasic.Common;
using CommonBasic.Data;
using RenroRen.Business.Person;
using AlleVio.Models;
using System.Data;
namespace AlleVio.Controllers
{
    public class LoginController : Controller
    {
        /// <summary>
        /// Lists exhibitions to pick from. Login and LoginOut send the user here when no usable
        /// exhibition ID is found.
        /// </summary>
        public ActionResult SelectExhibition()
        {
            ViewData["ExhLi"]=Exhibition.GetList();
            return View();
        }
        public ActionResult Login(int? id) {
            if (id == null) {
                // With no route ID, the ExhID web config setting is used; int.Parse throws if that
                // setting is missing or not a number.
                id = int.Parse(Helper.GetWebConfig("ExhID"));
            }
            var exhibition = Exhibition.GetExhibitionByExhID(id.Value);
            if (exhibition == null) {
                // An ID that matches no exhibition goes back to the selection page instead of
                // showing the login form.
                return RedirectToAction("SelectExhibition");
            } else {
                //将当前展览会ID保存到Cookies中，下次打开自服务直接跳过展览会选择页面
                HttpContext.Response.Cookies.Remove("ActorExhibition");
                // The old cookie is removed from the response first, so only one ActorExhibition
                // cookie is sent. It lasts a year, which lets LoginOut and RegistController
                // recover the exhibition after the session ends.
                HttpCookie exhcookie = new HttpCookie("ActorExhibition");
                exhcookie.Expires = DateTime.Now.AddYears(1);
                exhcookie["ExhID"] = id.ToString();
                HttpContext.Response.Cookies.Add(exhcookie);
                Session["ExhName"]= exhibition.ExhName;

                //检索以前保存的账号
                HttpCookie cookie = HttpContext.Request.Cookies.Get("ExhibitorLoginName");
                // A login name saved by an earlier ticked login pre-fills the form and re-ticks
                // the save box. "on" is the value a checked HTML checkbox posts, and the POST only
                // tests that value for null.
                if (cookie != null)
                {
                    ViewData["UserLoginName"] = cookie["LoginName"];
                    ViewData["SaveLoginName"] = "on";
                }
                // The form must post this back as ExhID, because the POST action reads the
                // exhibition only from the form.
                ViewData["ExhID"] = id;
                return View();
            }
         }

        /// <summary>
        /// The time window is checked before the credentials, so outside the window no password
        /// check runs and the closed message is shown. Any failure redisplays the form with the
        /// entered name and save-box state kept.
        /// </summary>
        [System.Web.Mvc.HttpPost]
        public ActionResult Login(FormCollection fc) {
            string LoginName = fc.Get("LoginName").StringFilterSql();
            string LoginPassword = fc.Get("LoginPassword").StringFilterSql();
            string ckbSave = fc.Get("ckbSave");
            // A missing ExhID field converts to 0, which finds no settings, so CheckLoginTime
            // fails; a non-numeric value throws.
            int ExhID = Convert.ToInt32(fc.Get("ExhID"));
            ViewData["SaveLoginName"] = ckbSave;
            ViewData["UserLoginName"] = LoginName;
            bool CheckResult=CheckLoginTime(ExhID);
            if (!CheckResult)
            {
                ViewData["Message"] = "没有在自服务开放时间内！";
            }
            else
            {
                CheckResult = CheckLogin(ExhID,LoginName, LoginPassword);
                if (!CheckResult)
                {
                    ViewData["Message"] = "登录名或密码错误！";
                }
                else
                {
                    //检索是否需要保存账号到Cookies中
                    if (ckbSave != null)
                    {
                        // Ticked: the login name is stored for a year, and Login reads it from
                        // this cookie.
                        HttpContext.Response.Cookies.Remove("ExhibitorLoginName");
                        HttpCookie cookieN = new HttpCookie("ExhibitorLoginName");
                        cookieN.Expires = DateTime.Now.AddYears(1);
                        cookieN["LoginName"] = LoginName;
                        HttpContext.Response.Cookies.Add(cookieN);
                    }
                    else
                    {
                        // Unticked: the same cookie is sent with an expiry a year in the past,
                        // which makes the browser delete any saved name.
                        HttpContext.Response.Cookies.Remove("ExhibitorLoginName");
                        HttpCookie cookieN = new HttpCookie("ExhibitorLoginName");
                        cookieN.Expires = DateTime.Now.AddYears(-1);
                        cookieN["LoginName"] = LoginName;
                        HttpContext.Response.Cookies.Add(cookieN);
                    }
                    // ActorBoothType was just set by CheckLogin. Only the exact value '光地' goes to
                    // IndexSS; '标摊', an empty string (mixed or no booths) all go to Index.
                    if (Session["ActorBoothType"].ToString() == "光地")
                    {
                        return RedirectToAction("IndexSS", "Exhibitor");
                    }
                    else
                    {
                        return RedirectToAction("Index", "Exhibitor");
                    }
                  
                }
            }
            // ExhID is put back so the redisplayed form posts the same exhibition again.
            ViewData["ExhID"] = ExhID;
            return View();
        }

        /// <summary>
        /// 检索当前参展商是否已经维护EForm联系人
        /// </summary>
        /// <returns></returns>
        private bool checkEFormPerson()
        {
            int ExhID = Convert.ToInt32(Session["ExhID"]);
            int ComID = Convert.ToInt32(Session["ComID"]);
            // Counts active PersonJoin rows for the session's exhibition and company whose comma
            // list PsjType holds '表格联系人' as a whole item. Wrapping both the column and the pattern
            // in commas stops partial matches, e.g. '联系人,表格联系人' becomes ',联系人,表格联系人,', which
            // contains ',表格联系人,'.
            string sql = string.Format("select count(*) from PersonJoin where PsjJoinType='展商' and ','+PsjType+',' like '%,表格联系人,%' and PsjSysState='正常' and PsjPreExhID={0} and ComID={1} ", ExhID, ComID);
            int psncount = Convert.ToInt32(SqlHelper.ExecuteScalar(sql));
            if (psncount > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 添加eform表格联系人
        /// </summary>
        /// <returns></returns>
        public ActionResult AddEFormPerson()
        {
            Helper.InitialConfig();
            int AtrID = Convert.ToInt32(Session["AtrID"]);
            string getSql = string.Format("select BthCode,AtrLogName from Actor where AtrID={0}",AtrID);
            // Loads the session actor's booth code and login name for the form. Rows[0] throws if
            // no Actor row matches, for example when AtrID is absent from the session and converts
            // to 0.
            DataRow row = SqlHelper.ExecuteDataset(getSql).Tables[0].Rows[0];
            string booth = row["BthCode"].ToString();
            string loginName = row["AtrLogName"].ToString();
            ViewData["Booth"] = booth;
            ViewData["LoginName"] = loginName;
            return View();
        }
        [System.Web.Mvc.HttpPost]
        public ActionResult AddEFormPerson(FormCollection fc)
        {
            Helper.InitialConfig();
            #region 添加Dict
            // Makes sure the '表格联系人' entry exists under '联系人类别' in Dict before any contact is
            // tagged with it. The 'if not exists' guard keeps repeated posts from adding
            // duplicates.
            StringBuilder sbsql = new StringBuilder();
            sbsql.Append(" if not exists (select * from Dict where DctType='联系人类别' and DctName='表格联系人') ");
            sbsql.Append(" begin ");
            sbsql.Append(" insert into Dict(DctType,DctName,DctCode,DctValue,DctSort,DctOwnerID,DctRemarks,DctBigType,DctIfShow,DctCraeteTime) ");
            sbsql.Append(" values ('联系人类别','表格联系人','表格联系人','1','99','-','','公共字典','1',getdate()) ");
            sbsql.Append(" end ");
            SqlHelper.ExecuteSQL(sbsql.ToString());
            #endregion
            int ExhID = Convert.ToInt32(Session["ExhID"]);
            int Rel_ComID = Convert.ToInt32(Session["ComID"]);
            int AtrID = Convert.ToInt32(Session["AtrID"]);
            string Password = fc.Get("Password").StringFilterSql();
            // The posted password replaces the actor's AtrPwd before the contact is saved, so the
            // next CheckLogin needs this new password.
            string updateAtrPwdSql = string.Format("update Actor set AtrPwd='{0}' where AtrID={1}",Password,AtrID);
            SqlHelper.ExecuteSQL(updateAtrPwdSql);
            string Name = fc.Get("Name").StringFilterSql();
            string Email = fc.Get("Email").StringFilterSql();
            string Rank = fc.Get("Rank").StringFilterSql();
            string CountryStr = fc.Get("CountryStr").StringFilterSql();
            string Country = fc.Get("Country").StringFilterSql();
            string Tel = fc.Get("Tel").StringFilterSql();
            string Fax = fc.Get("Fax").StringFilterSql();
            int sql_PsnID=0;
            int sql_PsjID=0;
            // Looks for an active Person in the company with exactly this name. Three outcomes
            // follow: no person gives a new Person and a new PersonJoin; a person with no active
            // exhibitor join for this exhibition gives only a new PersonJoin; a person with such a
            // join updates it.
            string getPsnIDSql = string.Format("select PsnID from Person where ComID={0} and PsnName='{1}' and PsnSysState='正常'",Rel_ComID,Name);
            string PsnID = SqlHelper.ExecuteScalar(getPsnIDSql);
            if (PsnID == "")
            {
                //添加Person表
                TPerson psn = new TPerson();
                psn.PsnName = Name;
                psn.PsnEmail = Email;
                psn.PsnRank = Rank;
                psn.PsnCountry = CountryStr;
                psn.PsnCountryCode = Country;
                psn.PsnTel1 = Tel;
                psn.PsnFax1 = Fax;
                psn.PsnSysState = "正常";
                psn.ComID = Rel_ComID.ToString();
                // The ID returned by Insert is the new PsnID, used for the join row and the
                // project link below.
                sql_PsnID = psn.Insert();

                //添加PersonJoin表
                TPersonJoin psj = new TPersonJoin();
                psj.PsjName = Name;
                psj.PsjEmail = Email;
                psj.PsjRank = Rank;
                psj.PsjCountry = CountryStr;
                psj.PsjCountryCode = Country;
                psj.PsjTel1 = Tel;
                psj.PsjFax1 = Fax;
                psj.PsjJoinType = "展商";
                psj.PsjType = "联系人,表格联系人";
                psj.PsjSysState = "正常";
                psj.PsnID = sql_PsnID.ToString();
                psj.ComID = Rel_ComID.ToString();
                psj.PsjPreExhID = ExhID.ToString();
                sql_PsjID = psj.Insert();
            }
            else
            {
                //判断同Person是否已经维护PersonJoin
                sql_PsnID = Convert.ToInt32(PsnID);
                string getPsjIDSql = string.Format("select PsjID from PersonJoin where PsjPreExhID={0} and PsnID={1} and PsjJoinType='展商' and PsjSysState='正常'",ExhID,sql_PsnID);
                string PsjID = SqlHelper.ExecuteScalar(getPsjIDSql);
                if (PsjID == "")
                {
                    TPersonJoin psj = new TPersonJoin();
                    psj.PsjName = Name;
                    psj.PsjEmail = Email;
                    psj.PsjRank = Rank;
                    psj.PsjCountry = CountryStr;
                    psj.PsjCountryCode = Country;
                    psj.PsjTel1 = Tel;
                    psj.PsjFax1 = Fax;
                    psj.PsjJoinType = "展商";
                    psj.PsjType = "联系人,表格联系人";
                    psj.PsjSysState = "正常";
                    psj.PsnID = sql_PsnID.ToString();
                    psj.ComID = Rel_ComID.ToString();
                    psj.PsjPreExhID = ExhID.ToString();
                    sql_PsjID = psj.Insert();
                }
                else 
                {
                    sql_PsjID = Convert.ToInt32(PsjID);
                    TPersonJoin psj = new TPersonJoin();
                    psj.PsjID = sql_PsjID.ToString();
                    psj.PsjName = Name;
                    psj.PsjEmail = Email;
                    psj.PsjRank = Rank;
                    psj.PsjCountry = CountryStr;
                    psj.PsjCountryCode = Country;
                    psj.PsjTel1 = Tel;
                    psj.PsjFax1 = Fax;
                    psj.PsjJoinType = "展商";
                    // A second object loads the stored row so its current PsjType can be merged.
                    // psj holds only the new values passed to Update.
                    TPersonJoin retPsj = new TPersonJoin();
                    retPsj.PsjID = sql_PsjID.ToString();
                    retPsj.GetOne();
                    string oldType = retPsj.PsjType;
                    string PsjTypeStr = "";
                    // An empty old type becomes '联系人,表格联系人'. Otherwise '表格联系人' is appended only
                    // when it is not already a whole item, e.g. '联系人' becomes '联系人,表格联系人' and
                    // '联系人,表格联系人' is kept unchanged.
                    if (oldType == null || oldType == "")
                    {
                        PsjTypeStr = "联系人,表格联系人";
                    }
                    else
                    {
                        if (("," + oldType + ",").IndexOf(",表格联系人,") < 0)
                        {
                            PsjTypeStr = retPsj.PsjType + ",表格联系人";
                        }
                        else 
                        {
                            PsjTypeStr = oldType;
                        }

                    }
                    psj.PsjType = PsjTypeStr;
                    psj.PsjSysState = "正常";
                    psj.PsnID = sql_PsnID.ToString();
                    psj.ComID = Rel_ComID.ToString();
                    psj.PsjPreExhID = ExhID.ToString();
                    psj.Update();
                }
            }
            //添加t_person_project表
            TPersonJoinProject.Add(ExhID, sql_PsnID, 3);
            return RedirectToAction("Index", "Exhibitor");
        }

        public ActionResult LoginOut() {
            if (Session["ExhID"] != null)
            {
                // ExhID is read before the session is cleared, because RemoveAll erases it.
                int cookieExhid = Convert.ToInt32(Session["ExhID"]);
                Session.RemoveAll();
                Session.Abandon();
                return RedirectToAction("Login", new { id = cookieExhid });
            }
            else
            {
                //从cookies中检索展览ID
                HttpCookie cookieExh = HttpContext.Request.Cookies.Get("ActorExhibition");
                string id = cookieExh != null ? cookieExh["ExhID"] : null;
                if (id != null && id != "")
                {
                    int exhid = Convert.ToInt32(id);
                    return RedirectToAction("Login", new { id = exhid });
                }
                else
                {
                    return RedirectToAction("SelectExhibition");
                }
            }
        }


        public Boolean CheckLogin(int exhID,string  loginName, string loginPwd )
        {
            // A blank or whitespace-only name or password fails without querying the database.
            if (loginName.Trim() == "" || loginPwd.Trim() == "")
            {
                return false;
            }
            else
            {
                // Only actors of this exhibition whose AtrFiStatus is one of the five listed
                // values can sign in. isnull gives AtrGroup the value '' when the column is null.
                string sql = string.Format("select AtrID,AtrName,ComID,ExhID,AtrFiStatus,isnull(AtrGroup,'') as AtrGroup from Actor where ExhID={0} and AtrLogName='{1}' and AtrPwd='{2}' and AtrFiStatus in('潜在展商','预订展商','签约展商','全部付款','部分付款')",
                    exhID, loginName, loginPwd); 
                DataSet ds = SqlHelper.ExecuteDataset(sql);
                if (ds == null) {
                    return false;
                }
                DataTable table = ds.Tables[0];
                if (table.Rows.Count > 0)
                {
                    // If several actors match, only the first row fills the session.
                    DataRow row=table.Rows[0];
                    int AtrID=Convert.ToInt32(row["AtrID"]);
                    string AtrName = row["AtrName"].ToString();
                    int ComID =Convert.ToInt32(row["ComID"]);
                    Session["AtrID"] = AtrID;
                    Session["AtrName"] = AtrName;
                    Session["ComID"] = ComID;
                    Session["ExhID"] = exhID;
                    Session["AtrFiStatus"] = row["AtrFiStatus"].ToString();
                    Session["AtrGroup"] = row["AtrGroup"].ToString();
                    //记录展览会主题
                    Exhibition exh = Exhibition.GetExhibitionByExhID(exhID);
                    Session["ExhName"] = exh.ExhName;
                    Session["ExhBTime"] = exh.ExhBTime;
                    Session["ExhETime"] = exh.ExhETime;
                    
                    //默认一个Srmid
                    Session["SrmID"] = 1;
                    //获取当前展商类型
                    string boothsql = string.Format("select BthType from Booth where ExhID={0} and AtrID={1}", exhID, AtrID);
                    DataTable typeTable = SqlHelper.ExecuteDataset(boothsql).Tables[0];
                    Boolean IfCommonBooth=false,IfShellBooth=false;
                    // Scans all of the actor's booths in this exhibition. A type containing '光地'
                    // or 'raw space' (any case) marks one kind, and '标摊' or 'shell schemes' marks
                    // the other.
                    foreach (DataRow tempRow in typeTable.Rows) {
                        string boothType = tempRow["BthType"].ToString();
                        if (boothType.IndexOf("光地")>=0 ||boothType.ToLower().IndexOf("raw space")>=0){
                            IfCommonBooth=true;
                        }
                        if (boothType.IndexOf("标摊") >= 0 || boothType.ToLower().IndexOf("shell schemes") >= 0) {
                            IfShellBooth = true;
                        }
                    }
                    string ActorBoothType = "";
                    // Both kinds, or no booths at all, give an empty string. Only the first kind
                    // gives '光地' and only the second gives '标摊'; e.g. booths 'Raw Space A' and
                    // '标摊' together give ''.
                    if (IfCommonBooth && IfShellBooth)
                    {
                        ActorBoothType = "";
                    }
                    else if (IfCommonBooth) {
                        ActorBoothType = "光地";
                    }
                    else if (IfShellBooth) {
                        ActorBoothType = "标摊";
                    }
                    Session["ActorBoothType"] = ActorBoothType;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 用服务端的时间判断查看自服务是否可用
        /// </summary>
        /// <returns></returns>
        public Boolean CheckLoginTime(int exhID)
        {
            // One row holds both settings as columns, and a missing setting comes back as a
            // database null. Convert.ToDateTime throws on that null, and the catch below turns it
            // into false.
            string sql=string.Format("select bTime=(select SetValue from Setting where ExhID={0} and SetKey='自服务开始时间' and SetType='自服务设置'),"+
                "eTime=(select SetValue from Setting where ExhID={0} and SetKey='自服务结束时间' and SetType='自服务设置')",exhID);
            DataSet ds = SqlHelper.ExecuteDataset(sql);
            DataRow row = ds.Tables[0].Rows[0];
            try
            {
                DateTime bTime = Convert.ToDateTime(row["bTime"]);
                DateTime eTime = Convert.ToDateTime(row["eTime"]);
                // Both bounds are strict, and a day is added to the end, so an end value at
                // midnight of a day keeps the service open through that whole day.
                if (bTime < DateTime.Now && DateTime.Now < eTime.AddDays(1))
                {
                    // The window is stored in the session only when sign-in is allowed.
                    Session["ServerBTime"] = bTime;
                    Session["ServerETime"] = eTime;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception)
            {
                return false;
            }
        }
    }


}
