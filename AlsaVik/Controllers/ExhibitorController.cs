/*
 * Runs the exhibitor pages for booking paid services and for requesting exhibitor badges, taking
 * the exhibitor, company, account and service-scope IDs from Session. Each action calls
 * Helper.InitialConfig and checks the deadline for its title with checkSubmitDate. It writes any
 * changes with SQL text run through SqlHelper, then calls setCheckDateInfo and reloads the grid
 * into ViewData["DataTable"], putting status text in ViewData["Message"]. Quantity-only services
 * keep one OrderDetail row per service, which saveServiceOrder syncs on each save. Timed services
 * (technical staff, interpreters) use a list page plus an add form, and each submission appends
 * rows through saveServiceOrderHaveTimeOnlySave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CommonBasic.Data;
using System.Text;
using System.Data;

using AlleVio.Models;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace AlsaVik.Controllers
{
    /// <summary>
    /// 参展商行政
    /// </summary>
    public partial class ExhibitorController : Controller
    {
        /// <summary>
        /// 新品推广方案
        /// </summary>
        /// <param name="fc"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ServiceBookAdvertisement2(FormCollection fc)
        {
            Helper.InitialConfig();
            // The title is the key for the deadline check, and the same text is used as
            // serviceType, which must equal a TypeInfo.TypName because it is matched inside the
            // SQL in ('...') filter.
            string bigTitle = "2014宠物新风尚新品推广方案";
            // Convert.ToInt32 on a missing session entry gives 0, so the queries below then run
            // against exhibitor 0 instead of throwing.
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "2014宠物新风尚新品推广方案";
            string saveResult = "";

            // After the deadline nothing is written, but the page still reloads the current orders
            // and shows the refusal text.
            if (checkSubmitDate(bigTitle) == false)
            {
                saveResult = "这个服务的截止日期已过，您无法再次提交；\r\n如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                // OrderStr holds semicolon-separated "SrjID:quantity" pairs such as "5:3;9:1;",
                // and is passed through StringFilterSql before it is parsed.
                string orderStr = fc.Get("OrderStr").StringFilterSql();
                saveServiceOrder(exhID, comID, serviceType, orderStr);
                saveResult = "保存成功！";
            }

            // Called on both branches, after any save, so the view always gets the date
            // information for this title before rendering.
            setCheckDateInfo(bigTitle);

            // The grid is reloaded after saving so that its OddTotalNum column shows the
            // quantities just stored.
            ViewData["DataTable"] = setServiceOrder(exhID, comID, serviceType);
            ViewData["Message"] = saveResult;
            return View();
        }

        /// <summary>
        /// 刊物及电子广告
        /// </summary>
        /// <returns></returns>
        public ActionResult ServiceBookAdvertisement3()
        {
            Helper.InitialConfig();
            string bigTitle = "刊物及电子广告";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "刊物及电子广告";

            // The GET view shows the same grid as the POST but writes nothing.
            setCheckDateInfo(bigTitle);

            ViewData["DataTable"] = setServiceOrder(exhID, comID, serviceType);
            return View();
        }

        /// <summary>
        /// 刊物及电子广告
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ServiceBookAdvertisement3(FormCollection fc)
        {
            Helper.InitialConfig();
            string bigTitle = "刊物及电子广告";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "刊物及电子广告";
            string saveResult = "";

            if (checkSubmitDate(bigTitle) == false)
            {
                saveResult = "这个服务的截止日期已过，您无法再次提交；\r\n如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                string orderStr = fc.Get("OrderStr").StringFilterSql();
                saveServiceOrder(exhID, comID, serviceType, orderStr);
                saveResult = "保存成功！";
            }

            setCheckDateInfo(bigTitle);

            ViewData["DataTable"] = setServiceOrder(exhID, comID, serviceType);
            ViewData["Message"] = saveResult;
            return View();
        }

        /// <summary>
        /// 保存服务订单
        /// </summary>
        private void saveServiceOrder(int exhID, int comID, string serverType, string orderStr)
        {
            // The account ID is used only as the sender of the order message.
            int atrID = Convert.ToInt32(Session["AtrID"]);

            // A catalog row whose OddTotalNum subquery returned a value already has an OrderDetail
            // line for this company, so its SrjID counts as already booked.
            DataTable dt = setServiceOrder(exhID, comID, serverType);
            List<int> dbSrjIDs = new List<int>();//数据库
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["OddTotalNum"].ToString().Trim() != "")
                {
                    dbSrjIDs.Add(Convert.ToInt32(dr["SrjID"]));
                }
            }
            // IDs present in this submission, later compared with dbSrjIDs to find services the
            // user removed from the form.
            List<int> pageSrjIDs = new List<int>();//网页当前提交的订单

            // An empty submission skips inserts and updates but still reaches the delete loop
            // below, which then removes every existing order of this service type.
            if (orderStr.Trim() != "")
            {
                string orderMessage = "预定了 ";
                //预定的服务内容
                string[] orderFullStr = orderStr.Split(';');
                // There is one slot per segment, with index i matching; a blank segment (for
                // example after a trailing ';') leaves its slot null.
                string[] arrSql = new string[orderFullStr.Length];
                //依次添加
                for (int i = 0; i < orderFullStr.Length; i++)
                {
                    string serverStr = orderFullStr[i];
                    if (serverStr.Trim() != "")
                    {
                        string[] detailArr = serverStr.Split(':');
                        // Field 0 is the service ID and field 1 the quantity; a non-numeric value
                        // makes Convert.ToInt32 throw a FormatException and the whole save stops
                        // before any SQL runs.
                        int srjID = Convert.ToInt32(detailArr[0]);
                        int orderNum = Convert.ToInt32(detailArr[1]);
                        // The total comes from getServiceTotalPrice for this exhibition, service
                        // and quantity, and is written into OddTotalPrice as a quoted literal.
                        int totalPrice = getServiceTotalPrice(exhID, srjID, orderNum);
                        pageSrjIDs.Add(srjID);

                        string sql = "";
                        // Decides insert or update. With dbSrjIDs {5,7} and the input "5:3;9:1",
                        // service 5 is updated to 3, service 9 is inserted, and 7 is deleted
                        // later.
                        if (!dbSrjIDs.Contains(srjID))
                        {
                            StringBuilder insertOrder = new StringBuilder();
                            // insert ... select copies the name, sale price, type name and
                            // provider from the ServiceJoin row, so if no row matches this
                            // exhibition and SrjID, nothing is inserted.
                            insertOrder.Append("insert into OrderDetail(ExhID,ComID,OddSource,OddSourceID,OddNum,OddName,OddSalePrice,OddTypName,OddComName,OddSysState,OddTotalPrice) ");
                            insertOrder.Append("select ");
                            insertOrder.Append("ExhID=s.ExhID");
                            insertOrder.AppendFormat(",ComID={0}", comID);
                            insertOrder.Append(",OddSource='ServiceJoin'");
                            insertOrder.Append(",OddSourceID=s.SrjID");
                            insertOrder.AppendFormat(",OddNum={0}", orderNum);
                            insertOrder.Append(",OddName=s.SrjName");
                            insertOrder.Append(",OddSalePrice=s.SrjSalePrice");
                            insertOrder.Append(",OddTypName=(select TypName from TypeInfo where TypID=s.TypID)");
                            // A provider ComID that is null or 0 stores the organiser label, and
                            // any other value stores that company's ComName.
                            insertOrder.Append(",OddComName=(case isnull(s.ComID,0) when 0 then '主办方' else (select ComName from Company where ComID=s.ComID) end)");
                            insertOrder.Append(",OddSysState='正常' ");
                            insertOrder.AppendFormat(",OddTotalPrice='{0}' ",totalPrice);
                            insertOrder.AppendFormat(" from ServiceJoin s where ExhID={0} and SrjID={1}", exhID, srjID);
                            sql = insertOrder.ToString();

                            // An extra scalar query per item, used only to name the service in the
                            // message text.
                            string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + srjID);
                            // Each item adds "N 个 name，". Later the trailing full-width comma is
                            // trimmed, "。" is added, and the text is posted through
                            // Message.AddMessage under category "服务".
                            orderMessage += string.Format("{0} 个 {1}，", orderNum, serviceName);

                        }
                        else
                        {
                            //更新订单
                            StringBuilder updateOrder = new StringBuilder();
                            updateOrder.Append(" update OrderDetail set ");
                            updateOrder.AppendFormat(" OddNum={0} ", orderNum);
                            updateOrder.AppendFormat(",OddTotalPrice='{0}' ", totalPrice);
                            // The update matches on source, service, exhibition and company, and
                            // changes only the quantity and total price.
                            updateOrder.AppendFormat(" where OddSource='ServiceJoin' and OddSourceID={0} and ExhID={1} and ComID={2} ", srjID, exhID, comID);
                            sql = updateOrder.ToString();

                            string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + srjID);
                            orderMessage += string.Format("{0} 个 {1}，", orderNum, serviceName);
                        }
                        arrSql[i] = sql;
                    }
                }
                // All inserts and updates go in one ExecuteTransaction call, and the message is
                // added only after that call returns.
                SqlHelper.ExecuteTransaction(arrSql);

                //生成消息
                Message.AddMessage(exhID, orderMessage.TrimEnd('，') + "。", atrID, "服务");
            }

            //下单后取消原先存在的订单
            string[] arrDelSql = new string[dbSrjIDs.Count];
            // Only IDs booked before but absent from this submission get a delete statement; kept
            // IDs leave their slot null.
            for (int i = 0; i < dbSrjIDs.Count; i++)
            {
                int serverID = dbSrjIDs[i];
                if (!pageSrjIDs.Contains(serverID))
                {
                    arrDelSql[i] = string.Format("delete from OrderDetail where OddSource='ServiceJoin' and OddSourceID={0} and ExhID={1} and ComID={2}", serverID, exhID, comID);
                }
            }
            // Deletions run as a second ExecuteTransaction call, separate from the inserts and
            // updates above.
            SqlHelper.ExecuteTransaction(arrDelSql);
        }

        /// <summary>
        /// 绑定服务列表（提供给订单明细和设置页面）
        /// </summary>
        private DataTable setServiceOrder(int exhID, int comID, string serverType)
        {
            // SrmID limits which services this exhibitor may see, through the comma-list match
            // below.
            int srmID = Convert.ToInt32(Session["SrmID"]);

            // Returns one row per visible service of this exhibition. The OddTotalNum subquery
            // gives the quantity this company has booked, or null if it has none.
            string sql = string.Format("select SrjID,SrjName,TypID,TypName=(select TypName from TypeInfo where TypID=s.TypID),SrjSalePrice  ,OddTotalNum=(select OddNum from OrderDetail where OddSource='ServiceJoin' and OddSourceID=s.SrjID and ExhID=s.ExhID and ComID={1}),SrjScale,SrjUnit,SrjIntro,SrjTotalNum from ServiceJoin s where ExhID={0} and SrjSysState='正常' and TypID!=''", exhID, comID);
            // Restricts rows to service types whose TypName equals serverType exactly.
            sql += string.Format(" and s.TypID in (select TypID from TypeInfo where TypName in ('{0}')) ", serverType);
            sql += " and s.SrjIfShow='1'";
            // An empty or null SrmID makes the service available to everyone. Otherwise, for
            // example, SrmID "1,3,5" becomes ",1,3,5," and matches srmID 3 through "%,3,%".
            sql += " and (isnull(SrmID,'')='' or ','+SrmID+',' like '%," + srmID + ",%') ";//该服务能展商使用

            DataSet ds = SqlHelper.ExecuteDataset(sql);
            DataTable dtServer = ds.Tables[0];

            return dtServer;
        }

        /// <summary>
        /// 技术人力
        /// </summary>
        /// <returns></returns>
        public ActionResult ServiceBookTechnologyList()
        {
            Helper.InitialConfig();
            string bigTitle = "技术人力";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "技术人力";

            setCheckDateInfo(bigTitle);

            // Lists the lines already booked for this service type, one row per OrderDetail line.
            DataTable dt = setServiceOrderHaveTimeShowList(exhID, comID, serviceType);
            // While submissions are open and nothing is booked yet, the user goes straight to the
            // booking form and skips the empty list.
            if (checkSubmitDate(bigTitle, false) && dt.Rows.Count <= 0)
            {
                return RedirectToAction("ServiceBookTechnology");
            }

            ViewData["DataTable"] = dt;
            return View();
        }

        /// <summary>
        /// 技术人力
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ServiceBookTechnologyList(FormCollection fc)
        {
            Helper.InitialConfig();
            string bigTitle = "技术人力";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "技术人力";
            string saveResult = "";

            // The list page checks the deadline with false as the second argument, as its GET
            // does, unlike the booking form's POST.
            if (checkSubmitDate(bigTitle, false) == false)
            {
                saveResult = "这个服务的截止日期已过，您无法再次提交；\r\n如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                // Type "Add" opens the booking form and "Del" deletes one line; any other value
                // only reloads the list.
                string type = fc.Get("Type");
                if (type == "Add")//新增
                {
                    return RedirectToAction("ServiceBookTechnology");
                }
                else if (type == "Del")//删除
                {
                    int oddID = Convert.ToInt32(fc.Get("ID"));

                    // The delete is limited to this exhibitor and company, so an OddID that
                    // belongs to someone else matches no row.
                    string sql = string.Format("delete from OrderDetail where OddID={0} and ExhID={1} and ComID={2}", oddID, exhID, comID);
                    SqlHelper.ExecuteSQL(sql);
                    saveResult = "删除成功！";
                }
            }


            setCheckDateInfo(bigTitle);

            ViewData["DataTable"] = setServiceOrderHaveTimeShowList(exhID, comID, serviceType);
            ViewData["Message"] = saveResult;
            return View();
        }

        /// <summary>
        /// 预订技术人力
        /// </summary>
        /// <returns></returns>
        public ActionResult ServiceBookTechnology()
        {
            Helper.InitialConfig();
            string bigTitle = "技术人力";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "技术人力";

            setCheckDateInfo(bigTitle);

            // The form grid has blank quantity and date columns, so every visit starts a fresh
            // booking.
            ViewData["DataTable"] = setServiceOrderHaveTimeAddNew(exhID, comID, serviceType);
            return View();
        }

        /// <summary>
        /// 预订技术人力
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ServiceBookTechnology(FormCollection fc)
        {
            Helper.InitialConfig();
            string bigTitle = "技术人力";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "技术人力";
            string saveResult = "";

            if (checkSubmitDate(bigTitle) == false)
            {
                saveResult = "这个服务的截止日期已过，您无法再次提交；\r\n如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                string orderStr = fc.Get("OrderStr").StringFilterSql();
                saveServiceOrderHaveTimeOnlySave(exhID, comID, serviceType, orderStr);
                // A successful save redirects to the list; this view is shown again only when the
                // deadline has passed.
                return RedirectToAction("ServiceBookTechnologyList");
            }

            setCheckDateInfo(bigTitle);

            ViewData["DataTable"] = setServiceOrderHaveTimeAddNew(exhID, comID, serviceType);
            ViewData["Message"] = saveResult;
            return View();
        }

        /// <summary>
        /// 翻译人员
        /// </summary>
        /// <returns></returns>
        public ActionResult ServiceBookInterpreterList()
        {
            Helper.InitialConfig();
            string bigTitle = "翻译人员";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "翻译人员";

            setCheckDateInfo(bigTitle);

            // Same flow as the technical-staff list, using the interpreter service type.
            DataTable dt = setServiceOrderHaveTimeShowList(exhID, comID, serviceType);
            if (checkSubmitDate(bigTitle, false) && dt.Rows.Count <= 0)
            {
                return RedirectToAction("ServiceBookInterpreter");
            }

            ViewData["DataTable"] = dt;
            return View();
        }

        /// <summary>
        /// 翻译人员
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ServiceBookInterpreterList(FormCollection fc)
        {
            Helper.InitialConfig();
            string bigTitle = "翻译人员";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "翻译人员";
            string saveResult = "";

            if (checkSubmitDate(bigTitle, false) == false)
            {
                saveResult = "这个服务的截止日期已过，您无法再次提交；\r\n如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                string type = fc.Get("Type");
                if (type == "Add")//新增
                {
                    return RedirectToAction("ServiceBookInterpreter");
                }
                else if (type == "Del")//删除
                {
                    // A non-numeric ID makes Convert.ToInt32 throw before the delete runs.
                    int oddID = Convert.ToInt32(fc.Get("ID"));

                    string sql = string.Format("delete from OrderDetail where OddID={0} and ExhID={1} and ComID={2}", oddID, exhID, comID);
                    SqlHelper.ExecuteSQL(sql);
                    saveResult = "删除成功！";
                }
            }

            setCheckDateInfo(bigTitle);

            ViewData["DataTable"] = setServiceOrderHaveTimeShowList(exhID, comID, serviceType);
            ViewData["Message"] = saveResult;
            return View();
        }

        /// <summary>
        /// 预订翻译人员
        /// </summary>
        /// <returns></returns>
        public ActionResult ServiceBookInterpreter()
        {
            Helper.InitialConfig();
            string bigTitle = "翻译人员";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "翻译人员";

            setCheckDateInfo(bigTitle);

            ViewData["DataTable"] = setServiceOrderHaveTimeAddNew(exhID, comID, serviceType);
            return View();
        }

        /// <summary>
        /// 预订翻译人员
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ServiceBookInterpreter(FormCollection fc)
        {
            Helper.InitialConfig();
            string bigTitle = "翻译人员";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serviceType = "翻译人员";
            string saveResult = "";

            if (checkSubmitDate(bigTitle) == false)
            {
                saveResult = "这个服务的截止日期已过，您无法再次提交；\r\n如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                string orderStr = fc.Get("OrderStr").StringFilterSql();
                saveServiceOrderHaveTimeOnlySave(exhID, comID, serviceType, orderStr);
                // As with technical staff, each save appends new lines and then shows the list.
                return RedirectToAction("ServiceBookInterpreterList");
            }

            setCheckDateInfo(bigTitle);

            ViewData["DataTable"] = setServiceOrderHaveTimeAddNew(exhID, comID, serviceType);
            ViewData["Message"] = saveResult;
            return View();
        }

        /// <summary>
        /// 绑定已预订的服务列表
        /// </summary>
        private DataTable setServiceOrderHaveTimeShowList(int exhID, int comID, string serverType)
        {
            int srmID = Convert.ToInt32(Session["SrmID"]);

            // The join with OrderDetail gives one row per order line, so a service booked twice
            // with different times appears twice.
            StringBuilder insertOrder = new StringBuilder();
            insertOrder.Append(" select OddID,SrjName,SrjScale,SrjUnit,SrjSalePrice,SrjIntro ");
            insertOrder.Append(" ,OddWorkBDate,OddWorkEDate,OddNum,OddTotalPrice ");
            // The join matches on SrjID and on ExhID, so only orders from the same exhibition pair
            // with each service.
            insertOrder.Append(" from ServiceJoin sj inner join OrderDetail od on OddSource='ServiceJoin' and sj.SrjID=od.OddSourceID and sj.ExhID=od.ExhID ");
            insertOrder.AppendFormat(" where od.ExhID={0} and od.ComID={1} ", exhID, comID);
            // TypID must be non-empty and belong to a TypeInfo row named serverType.
            insertOrder.AppendFormat(" and TypID!='' and TypID in (select TypID from TypeInfo where TypName in ('{0}')) ", serverType);
            insertOrder.Append(" and sj.SrjSysState='正常' and sj.SrjIfShow='1'");
            // The same SrmID comma-list scope as in setServiceOrder.
            insertOrder.Append(" and (isnull(SrmID,'')='' or ','+SrmID+',' like '%," + srmID + ",%') ");//该服务能展商使用

            DataSet ds = SqlHelper.ExecuteDataset(insertOrder.ToString());
            DataTable dtServer = ds.Tables[0];

            return dtServer;
        }

        /// <summary>
        /// 保存仅提交数据
        /// </summary>
        /// <param name="exhID"></param>
        /// <param name="comID"></param>
        /// <param name="serverType"></param>
        /// <param name="orderStr"></param>
        private void saveServiceOrderHaveTimeOnlySave(int exhID, int comID, string serverType, string orderStr)
        {
            int atrID = Convert.ToInt32(Session["AtrID"]);

            // Only inserts: it never updates or deletes, so each submission adds new OrderDetail
            // lines.
            string orderMessage = "预定了 ";
            //预定的服务内容
            string[] orderFullStr = orderStr.Split(';');
            // One slot per segment; blank segments leave a null slot.
            string[] arrSql = new string[orderFullStr.Length];
            //依次添加
            for (int i = 0; i < orderFullStr.Length; i++)
            {
                string serverStr = orderFullStr[i];
                if (serverStr.Trim() != "")
                {
                    string[] detailArr = serverStr.Split(':');
                    int srjID = Convert.ToInt32(detailArr[0]);
                    int orderNum = Convert.ToInt32(detailArr[1]);
                    int totalPrice = getServiceTotalPrice(exhID, srjID, orderNum);//实际价格
                    // Splitting on ':' also splits the times. A begin value ending in 09:30:00
                    // arrives as three parts, "... 09", "30" and "00", so parts 3-5 and 6-8 are
                    // rejoined with ':' before parsing; part 2 is skipped.
                    DateTime workBDate = Convert.ToDateTime(detailArr[3] + ":" + detailArr[4] + ":" + detailArr[5]);
                    DateTime workEDate = Convert.ToDateTime(detailArr[6] + ":" + detailArr[7] + ":" + detailArr[8]);

                    string sql = "";
                    StringBuilder insertOrder = new StringBuilder();
                    insertOrder.Append("insert into OrderDetail(ExhID,ComID,OddSource,OddSourceID,OddNum,OddName,OddSalePrice,OddTypName,OddComName,OddSysState,OddTotalPrice,OddWorkBDate,OddWorkEDate) ");
                    insertOrder.Append("select ");
                    insertOrder.Append("ExhID=s.ExhID");
                    insertOrder.AppendFormat(",ComID={0}", comID);
                    insertOrder.Append(",OddSource='ServiceJoin'");
                    insertOrder.Append(",OddSourceID=s.SrjID");
                    insertOrder.AppendFormat(",OddNum={0}", orderNum);
                    insertOrder.Append(",OddName=s.SrjName");
                    insertOrder.Append(",OddSalePrice=s.SrjSalePrice");
                    insertOrder.Append(",OddTypName=(select TypName from TypeInfo where TypID=s.TypID)");
                    insertOrder.Append(",OddComName=(case isnull(s.ComID,0) when 0 then '主办方' else (select ComName from Company where ComID=s.ComID) end)");
                    insertOrder.Append(",OddSysState='正常' ");
                    insertOrder.AppendFormat(",OddTotalPrice='{0}' ", totalPrice);
                    // The DateTime is formatted with the current culture into a quoted SQL
                    // literal.
                    insertOrder.AppendFormat(",OddWorkBDate='{0}'", workBDate);
                    insertOrder.AppendFormat(",OddWorkEDate='{0}'", workEDate);
                    insertOrder.AppendFormat(" from ServiceJoin s where ExhID={0} and SrjID={1}", exhID, srjID);
                    sql = insertOrder.ToString();

                    string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + srjID);
                    orderMessage += string.Format("{0} 个 {1}，", orderNum, serviceName);

                    arrSql[i] = sql;
                }
            }
            // The message is posted even when no segment was parsed; the text then is just "预定了
            // 。".
            SqlHelper.ExecuteTransaction(arrSql);

            //生成消息
            Message.AddMessage(exhID, orderMessage.TrimEnd('，') + "。", atrID, "服务");
        }

        /// <summary>
        /// 绑定技术人力列表（提供给订单明细和设置页面）
        /// </summary>
        private DataTable setServiceOrderHaveTimeAddNew(int exhID, int comID, string serverType)
        {
            int srmID = Convert.ToInt32(Session["SrmID"]);

            // No OrderDetail lookup: quantity and both dates come back as empty strings so the add
            // form starts blank.
            string sql = string.Format("select SrjID,SrjName,TypID,TypName=(select TypName from TypeInfo where TypID=s.TypID),SrjSalePrice ,OddTotalNum='',OddWorkBDate='',OddWorkEDate='',SrjScale,SrjUnit,SrjIntro from ServiceJoin s where ExhID={0} and SrjSysState='正常' and TypID!=''", exhID, comID);
            sql += string.Format(" and s.TypID in (select TypID from TypeInfo where TypName in ('{0}')) ", serverType);
            sql += " and s.SrjIfShow='1'";
            sql += " and (isnull(SrmID,'')='' or ','+SrmID+',' like '%," + srmID + ",%') ";//该服务能展商使用

            DataSet ds = SqlHelper.ExecuteDataset(sql);
            DataTable dtServer = ds.Tables[0];

            return dtServer;
        }

        /// <summary>
        /// 保存技术人力
        /// </summary>
        private void saveServiceOrderHaveTime(int exhID, int comID, string serverType, string orderStr)
        {
            // Same sync as saveServiceOrder (insert new, update existing, delete removed), plus
            // the begin and end times.
            int atrID = Convert.ToInt32(Session["AtrID"]);

            // Existing bookings are found through setServiceOrder, which has one row per service,
            // so each service counts as either booked or not.
            DataTable dt = setServiceOrder(exhID, comID, serverType);
            List<int> dbSrjIDs = new List<int>();//数据库
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["OddTotalNum"].ToString().Trim() != "")
                {
                    dbSrjIDs.Add(Convert.ToInt32(dr["SrjID"]));
                }
            }
            List<int> pageSrjIDs = new List<int>();//网页当前提交的订单

            if (orderStr.Trim() != "")
            {
                string orderMessage = "预定了 ";
                //预定的服务内容
                string[] orderFullStr = orderStr.Split(';');
                string[] arrSql = new string[orderFullStr.Length];
                //依次添加
                for (int i = 0; i < orderFullStr.Length; i++)
                {
                    string serverStr = orderFullStr[i];
                    if (serverStr.Trim() != "")
                    {
                        string[] detailArr = serverStr.Split(':');
                        int srjID = Convert.ToInt32(detailArr[0]);
                        int orderNum = Convert.ToInt32(detailArr[1]);
                        int totalPrice = getServiceTotalPrice(exhID, srjID, orderNum);
                        // The dates are rebuilt from parts 3-5 and 6-8, as in
                        // saveServiceOrderHaveTimeOnlySave.
                        DateTime workBDate = Convert.ToDateTime(detailArr[3] + ":" + detailArr[4] + ":" + detailArr[5]);
                        DateTime workEDate = Convert.ToDateTime(detailArr[6] + ":" + detailArr[7] + ":" + detailArr[8]);
                        pageSrjIDs.Add(srjID);

                        string sql = "";
                        if (!dbSrjIDs.Contains(srjID))
                        {
                            StringBuilder insertOrder = new StringBuilder();
                            insertOrder.Append("insert into OrderDetail(ExhID,ComID,OddSource,OddSourceID,OddNum,OddName,OddSalePrice,OddTypName,OddComName,OddSysState,OddTotalPrice,OddWorkBDate,OddWorkEDate) ");
                            insertOrder.Append("select ");
                            insertOrder.Append("ExhID=s.ExhID");
                            insertOrder.AppendFormat(",ComID={0}", comID);
                            insertOrder.Append(",OddSource='ServiceJoin'");
                            insertOrder.Append(",OddSourceID=s.SrjID");
                            insertOrder.AppendFormat(",OddNum={0}", orderNum);
                            insertOrder.Append(",OddName=s.SrjName");
                            insertOrder.Append(",OddSalePrice=s.SrjSalePrice");
                            insertOrder.Append(",OddTypName=(select TypName from TypeInfo where TypID=s.TypID)");
                            insertOrder.Append(",OddComName=(case isnull(s.ComID,0) when 0 then '主办方' else (select ComName from Company where ComID=s.ComID) end)");
                            insertOrder.Append(",OddSysState='正常' ");
                            insertOrder.AppendFormat(",OddTotalPrice='{0}' ", totalPrice);
                            insertOrder.AppendFormat(",OddWorkBDate='{0}'", workBDate);
                            insertOrder.AppendFormat(",OddWorkEDate='{0}'", workEDate);
                            insertOrder.AppendFormat(" from ServiceJoin s where ExhID={0} and SrjID={1}", exhID, srjID);
                            sql = insertOrder.ToString();

                            string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + srjID);
                            orderMessage += string.Format("{0} 个 {1}，", orderNum, serviceName);

                        }
                        else
                        {
                            //更新订单
                            StringBuilder updateOrder = new StringBuilder();
                            updateOrder.Append(" update OrderDetail set ");
                            updateOrder.AppendFormat(" OddNum={0} ", orderNum);
                            updateOrder.AppendFormat(",OddTotalPrice='{0}' ", totalPrice);
                            // The update also rewrites the begin and end times of the existing
                            // line.
                            updateOrder.AppendFormat(",OddWorkBDate='{0}' ", workBDate);
                            updateOrder.AppendFormat(",OddWorkEDate='{0}' ", workEDate);
                            updateOrder.AppendFormat(" where OddSource='ServiceJoin' and OddSourceID={0} and ExhID={1} and ComID={2} ", srjID, exhID, comID);
                            sql = updateOrder.ToString();

                            string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + srjID);
                            orderMessage += string.Format("{0} 个 {1}，", orderNum, serviceName);
                        }
                        arrSql[i] = sql;
                    }
                }
                SqlHelper.ExecuteTransaction(arrSql);

                //生成消息
                Message.AddMessage(exhID, orderMessage.TrimEnd('，') + "。", atrID, "服务");
            }

            //下单后取消原先存在的订单
            string[] arrDelSql = new string[dbSrjIDs.Count];
            for (int i = 0; i < dbSrjIDs.Count; i++)
            {
                int serverID = dbSrjIDs[i];
                if (!pageSrjIDs.Contains(serverID))
                {
                    // Removed services are deleted, as in saveServiceOrder.
                    arrDelSql[i] = string.Format("delete from OrderDetail where OddSource='ServiceJoin' and OddSourceID={0} and ExhID={1} and ComID={2}", serverID, exhID, comID);
                }
            }
            SqlHelper.ExecuteTransaction(arrDelSql);
        }

        /// <summary>
        /// 绑定技术人力列表（提供给订单明细和设置页面）
        /// </summary>
        private DataTable setServiceOrderHaveTime(int exhID, int comID, string serverType)
        {
            int srmID = Convert.ToInt32(Session["SrmID"]);

            // Three correlated subqueries against the same OrderDetail line return this company's
            // quantity, begin time and end time for each service.
            string sql = string.Format("select SrjID,SrjName,TypID,TypName=(select TypName from TypeInfo where TypID=s.TypID),SrjSalePrice ,OddTotalNum=(select OddNum from OrderDetail where OddSource='ServiceJoin' and OddSourceID=s.SrjID and ExhID=s.ExhID and ComID={1}),OddWorkBDate=(select OddWorkBDate from OrderDetail where OddSource='ServiceJoin' and OddSourceID=s.SrjID and ExhID=s.ExhID and ComID={1}),OddWorkEDate=(select OddWorkEDate from OrderDetail where OddSource='ServiceJoin' and OddSourceID=s.SrjID and ExhID=s.ExhID and ComID={1}),SrjScale,SrjUnit,SrjIntro from ServiceJoin s where ExhID={0} and SrjSysState='正常' and TypID!=''", exhID, comID);
            sql += string.Format(" and s.TypID in (select TypID from TypeInfo where TypName in ('{0}')) ", serverType);
            sql += " and s.SrjIfShow='1'";
            sql += " and (isnull(SrmID,'')='' or ','+SrmID+',' like '%," + srmID + ",%') ";//该服务能展商使用

            DataSet ds = SqlHelper.ExecuteDataset(sql);
            DataTable dtServer = ds.Tables[0];

            return dtServer;
        }

        /// <summary>
        /// 行政成本统计
        /// </summary>
        public ActionResult ServiceAdministrationCost()
        {
            // Only renders the view; nothing is read or written here.
            Helper.InitialConfig();
            return View();
        }


        /// <summary>
        /// 胸卡申请
        /// </summary>
        /// <returns></returns>
        public ActionResult ExhiActorCard()
        {
            Helper.InitialConfig();
            string bigTitle = "展商胸卡";
            // Badge data is keyed by the account ID from Session, and SetExhiActorCard loads it
            // for the view.
            int atrID = Convert.ToInt32(Session["AtrID"]);

            setCheckDateInfo(bigTitle);
            SetExhiActorCard(atrID);
            return View();
        }

        /// <summary>
        /// 胸卡申请
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ExhiActorCard(FormCollection fc)
        {
            Helper.InitialConfig();
            string bigTitle = "展商胸卡";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int atrID = Convert.ToInt32(Session["AtrID"]);
            // The server's current time as a culture-formatted string; it is stored as the
            // creation time on add and overwrites it on modify.
            string time = Convert.ToString(DateTime.Now);
            string saveResult = "";

            if (checkSubmitDate(bigTitle) == false)
            {
                saveResult = "这个服务的截止日期已过，您无法再次提交；\r\n如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                // Name, rank and company go through StringFilterSql before being quoted into SQL;
                // Type is only compared, never written.
                string name = fc.Get("Name").StringFilterSql();
                string rank = fc.Get("Rank").StringFilterSql();
                string comName = fc.Get("ComName").StringFilterSql();
                // Three independent checks on Type; an unknown value changes nothing and leaves
                // the message empty.
                string type = fc.Get("Type");
                if (type == "Add")
                {
                    // A new badge row is stored with state '正常' and ticket type '参展证'.
                    string sql = String.Format(@"insert into Ticket(ExhID,AtrID,TktName,TktRank,TktComName,TktSysState,TktType,TktCreateTime) values({0},{1},'{2}','{3}','{4}','正常','参展证','{5}')", exhID, atrID, name, rank, comName,time);
                    int result = SqlHelper.ExecuteSQL(sql);
                    // The success text is set only when a row was affected, so a failed insert
                    // shows an empty message.
                    if (result > 0)
                    {
                        saveResult = "保存成功！";
                    }
                }
                if (type == "Modify")
                {
                    int tktID = Convert.ToInt32(fc.Get("ID"));
                    // The update is limited to this exhibition and account, so a TktID from
                    // another account changes nothing.
                    string sql = String.Format(@"update Ticket set TktName='{0}',TktRank='{1}',TktComName='{2}',TktCreateTime='{6}' where ExhID={3} and AtrID={4} and TktID={5}", name, rank, comName, exhID, atrID, tktID, time);
                    int result = SqlHelper.ExecuteSQL(sql);
                    if (result > 0)
                    {
                        saveResult = "保存成功！";
                    }
                }
                if (type == "Delete")
                {
                    int tktID = Convert.ToInt32(fc.Get("ID"));
                    // When IfHaveTreat reports that the badge holder has a reservation, the delete
                    // is refused with a message telling the user to cancel it first.
                    if (IfHaveTreat(tktID))
                    {
                        saveResult = "该人员已有预约，若要删除，请先取消预约！";
                    }
                    else
                    {
                        string sql = String.Format("delete from Ticket where ExhID={0} and AtrID={1} and TktID={2}", exhID, atrID, tktID);
                        int result = SqlHelper.ExecuteSQL(sql);
                        if (result > 0)
                        {
                            saveResult = "删除成功！";
                        }
                    }
                }
            }

            // The deadline information and badge list are reloaded after any change so the view
            // shows the result.
            setCheckDateInfo(bigTitle);
            SetExhiActorCard(atrID);
            ViewData["Message"] = saveResult;
            return View();
        }

        /// <summary>
        /// 从excel导入信息
        /// </summary>
        /// <returns></returns>
        public ActionResult ExhiActorCardAddMany()
        {
            // Only renders the import view; nothing is read or written here.
            Helper.InitialConfig();
            return View();
        }
    }
}
