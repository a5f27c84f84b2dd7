/*
 * Shows the sponsorship booking page: it loads the data-layer settings, puts this service's
 * deadline and submit flag into ViewData, then stores the order table for the session's exhibition
 * and company.
 */
using System;
using System.Web.Mvc;
using AlleVio.Models;

namespace AlleVio.Controllers
{
    public partial class ExhibitorController : Controller
    {
        /// <summary>
        /// 网上预约：赞助机会
        /// </summary>
        public ActionResult ServiceBookAdvertisement1()
        {
            Helper.InitialConfig();
            string cfgTypeName = "赞助机会";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "赞助机会";

            // CanSubmit here comes from checkSubmitDate with the self-service end time ignored, so
            // only the service deadline counts.
            setCheckDateInfo(cfgTypeName);

            ViewData["DataTable"] = setServiceOrder(exhID, comID, serverType);

            return View();
        }
    }
}
