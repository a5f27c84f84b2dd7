using System.Web.Mvc;

namespace AlleVio.Controllers
{
    public partial class ExhibitorController : Controller
    {
        #region 展商首页
        /// <summary>
        /// 展商首页（标摊或混合展位）
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 光地展商首页
        /// </summary>
        public ActionResult IndexSS()
        {
            return View();
        }
        #endregion
    }
}
