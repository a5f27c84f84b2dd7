using System;
using System.Data;
using System.Web.Mvc;
using CommonBasic.Data;
using AlleVio.Models;

#if ALSAVIK
namespace AlsaVik.Controllers
#else
namespace AlleVio.Controllers
#endif
{
    /// <summary>
    /// 展商模块中两个站点（AlleVio、AlsaVik）共用的部分：展商首页、服务预定截止日期、展商证件
    /// </summary>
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

        #region 服务预定截止日期
        /// <summary>
        /// 服务的预定截止日期（Setting：SetType='服务截止日期'，SetKey为服务类型），未设置时为null
        /// </summary>
        private DateTime? getSubmitDate(string typeName)
        {
            DataSet ds = DbAutoUtil.ExecuteDataSet("select SetValue from Setting where ExhID=@p0 and SetType='服务截止日期' and SetKey=@p1",
                new object[] { Convert.ToInt32(Session["ExhID"]), typeName }, "");
            DateTime date;
            if (ds == null || ds.Tables[0].Rows.Count == 0 || !DateTime.TryParse(ds.Tables[0].Rows[0][0].ToString(), out date)) return null;
            return date;
        }

        /// <summary>
        /// 是否还能提交该服务的预定：截止日期当天仍可提交；inSelfServiceTime为true时还须在自服务开放时间内（登录时记入Session）
        /// </summary>
        private bool checkSubmitDate(string typeName, bool inSelfServiceTime = true)
        {
            DateTime? date = getSubmitDate(typeName);
            if (date != null && DateTime.Now >= date.Value.Date.AddDays(1)) return false;
            if (inSelfServiceTime && Session["ServerETime"] != null && DateTime.Now >= ((DateTime)Session["ServerETime"]).Date.AddDays(1)) return false;
            return true;
        }

        /// <summary>
        /// 页面显示的截止日期与能否提交
        /// </summary>
        private void setCheckDateInfo(string typeName)
        {
            DateTime? date = getSubmitDate(typeName);
            ViewData["SubmitDate"] = date == null ? "" : date.Value.ToString("yyyy-MM-dd");
            ViewData["CanSubmit"] = checkSubmitDate(typeName, false);
        }

        /// <summary>
        /// 服务订单的总价：服务的单价（为空时为0）乘以数量，不取页面提交的总价
        /// </summary>
        private int getServiceTotalPrice(int exhID, int srjID, int orderNum)
        {
            string salePrice = SqlHelper.ExecuteScalar("select SrjSalePrice from ServiceJoin where ExhID=" + exhID + " and SrjID=" + srjID);
            return orderNum * (salePrice == "" ? 0 : Convert.ToInt32(salePrice));
        }
        #endregion

        #region 展商证件
        /// <summary>
        /// 展商的参展证列表、展位面积与可办证数
        /// </summary>
        private void SetExhiActorCard(int atrID)
        {
            ViewData["Data"] = Ticket.GetTicketList(atrID, "参展证");
            ViewData["Area"] = Actor.GetActorBoothArea(atrID);
            ViewData["ActorCardNum"] = Actor.GetActorCardNumTotal(atrID);
        }

        /// <summary>
        /// 持证人在本展会是否已有预约（本公司的预约与被预约，未取消的洽谈预约）
        /// </summary>
        private bool IfHaveTreat(int tktID)
        {
            DataSet ds = DbAutoUtil.ExecuteDataSet("select count(*) from MatchMakingInfo where ExhID=@p1 and (ComID=@p2 and MmiPersonID=@p0 or InviteComID=@p2 and MmiInvitePersonID=@p0)"
                + " and MmiSysState in ('确认','申请','重预订')",
                new object[] { tktID, Convert.ToInt32(Session["ExhID"]), Convert.ToInt32(Session["ComID"]) }, "");
            return ds != null && Convert.ToInt32(ds.Tables[0].Rows[0][0]) > 0;
        }
        #endregion
    }
}
