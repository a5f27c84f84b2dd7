/*
 * Serves the two entry pages: Index takes ExhID as a string from web configuration, while
 * WebShowIndex parses it from the request. Each passes the value to its view through ViewData.
 */
using System;
using System.Web;
using System.Web.Mvc;
using CommonBasic.Data;
using AlleVio.Models;

namespace AlleVio.Controllers
{
    public class IndexController : Controller
    {
        #region  主页面
        public ActionResult Index()
        {
            string exhID = Helper.GetWebConfig("ExhID");
            ViewData["ExhID"] = exhID;
            return View();
        }
        #endregion

        #region 现场show
        public ActionResult WebShowIndex()
        {
            int exhID = 0;
            string exhIDString = Request["ExhID"];
            // A missing or empty ExhID leaves 0; a non-numeric value makes Convert.ToInt32 throw
            // FormatException.
            if (exhIDString != null && exhIDString != "")
            {
                exhID = Convert.ToInt32(exhIDString);
            }
            ViewData["ExhID"] = exhID;
            return View();
        }
        #endregion
    }
}
