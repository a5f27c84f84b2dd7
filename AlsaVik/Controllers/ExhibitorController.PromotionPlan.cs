/*
 * Shows the new-product promotion booking page: the same title serves as deadline key and service
 * type, so it must match the Setting SetKey; the shared partial class joins this namespace only
 * when ALSAVIK is defined.
 */
using System;
using System.Web.Mvc;
using AlleVio.Models;

namespace AlsaVik.Controllers
{
    public partial class ExhibitorController : Controller
    {
        /// <summary>
        /// 新品推广方案
        /// </summary>
        /// <returns></returns>
        public ActionResult ServiceBookAdvertisement2()
        {
            Helper.InitialConfig();
            string bigTitle = "2014宠物新风尚新品推广方案";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "2014宠物新风尚新品推广方案";

            // The submit flag set here ignores the self-service end time and checks only this
            // service's deadline.
            setCheckDateInfo(bigTitle);

            ViewData["DataTable"] = setServiceOrder(exhID, comID, serviceType);
            return View();
        }
    }
}
