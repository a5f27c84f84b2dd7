/*
 * Exhibitor-centre actions that let an exhibitor book paid services from the ServiceJoin catalogue
 * and store each booking as an OrderDetail row tagged OddSource='ServiceJoin'. Every action reads
 * ExhID and ComID from Session, and the helpers also read SrmID and AtrID, so those keys should be
 * set before these actions run; a missing key converts to 0. Quantity-only services use
 * setServiceOrder to list the catalogue with the current quantities and saveServiceOrder to
 * reconcile the posted OrderStr by inserting, updating and deleting rows. Time-bound services have
 * a list page fed by setServiceOrderHaveTimeShowList and an add page fed by
 * setServiceOrderHaveTimeAddNew, and that add page saves through an insert-only method, so one
 * service can be booked several times. Posts that would change data first go through
 * checkSubmitDate, and the save methods record a summary note through Message.AddMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Data;
using AlleVio.Models;
using CommonBasic.Data;

namespace AlleVio.Controllers
{
    /// <summary>
    /// 展商模块
    /// </summary>
    public partial class ExhibitorController : Controller
    {
        /// <summary>
        /// 网上预约：赞助机会
        /// </summary>
        [HttpPost]
        public ActionResult ServiceBookAdvertisement1(FormCollection fc)
        {
            Helper.InitialConfig();
            // cfgTypeName keys the deadline check and the deadline info for the view, while
            // serverType is the TypeInfo.TypName filter inside the SQL; they hold the same text
            // here but feed different calls.
            string cfgTypeName = "赞助机会";
            // Convert.ToInt32 turns a missing session value into 0 rather than throwing, so the
            // queries below still run, with ID 0.
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "赞助机会";
            string msg = "";
            // Called with true on this path. When it fails nothing is written, and the page
            // re-renders the current bookings with the deadline message instead of a success
            // message.
            if (!checkSubmitDate(cfgTypeName, true))
            {
                msg = "这个服务的截止日期已过，您无法再次提交；" + "\r\n" + "如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                // OrderStr is a ';'-separated list of 'serviceID:quantity' items, for example
                // "12:2;15:1". It passes through StringFilterSql before saveServiceOrder parses
                // it.
                string orderStr = fc.Get("OrderStr").StringFilterSql();
                saveServiceOrder(exhID, comID, serverType, orderStr);
                msg = "保存成功！";
            }
            // Runs on both branches, so the view gets the deadline info whether or not the save
            // happened.
            setCheckDateInfo(cfgTypeName);
            // The table is read after the save, so the view shows the quantities just written.
            ViewData["DataTable"] = setServiceOrder(exhID, comID, serverType);
            ViewData["Message"] = msg;
            return View();
        }

        /// <summary>
        /// 绿色通道
        /// </summary>
        public ActionResult GreenStepAisa()
        {
            // Returns the view with no data and no session or deadline handling.
            return View();
        }

        /// <summary>
        /// 网上预约：2014宠物新风尚新品推广方案
        /// </summary>
        public ActionResult ServiceBookAdvertisement2()
        {
            Helper.InitialConfig();
            string cfgTypeName = "2014宠物新风尚新品推广方案";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "2014宠物新风尚新品推广方案";

            // The GET only prepares deadline info and the catalogue with the current quantities;
            // nothing is written.
            setCheckDateInfo(cfgTypeName);

            // Each row carries OddTotalNum, which is this company's booked quantity and is empty
            // when the service is not booked, so the form can be prefilled.
            ViewData["DataTable"] = setServiceOrder(exhID, comID, serverType);

            return View();
        }
        [HttpPost]
        public ActionResult ServiceBookAdvertisement2(FormCollection fc)
        {
            Helper.InitialConfig();
            string cfgTypeName = "2014宠物新风尚新品推广方案";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "2014宠物新风尚新品推广方案";
            string msg = "";
            // Same gate and save flow as the sponsorship post, differing only in the type name
            // used for the check and for the catalogue filter.
            if (!checkSubmitDate(cfgTypeName, true))
            {
                msg = "这个服务的截止日期已过，您无法再次提交；" + "\r\n" + "如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                string orderStr = fc.Get("OrderStr").StringFilterSql();
                saveServiceOrder(exhID, comID, serverType, orderStr);
                msg = "保存成功！";
            }
            setCheckDateInfo(cfgTypeName);

            // Reloaded after the save, so a service removed from the order string no longer shows
            // a quantity.
            ViewData["DataTable"] = setServiceOrder(exhID, comID, serverType);
            ViewData["Message"] = msg;
            return View();
        }

        /// <summary>
        /// 网上预约：刊物及电子广告
        /// </summary>
        public ActionResult ServiceBookAdvertisement3()
        {
            // The type text "刊物及电子广告" must match a TypeInfo.TypName exactly, or the catalogue
            // comes back empty.
            Helper.InitialConfig();
            string cfgTypeName = "刊物及电子广告";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "刊物及电子广告";
            setCheckDateInfo(cfgTypeName);
            ViewData["DataTable"] = setServiceOrder(exhID, comID, serverType);

            return View();
        }
        [HttpPost]
        public ActionResult ServiceBookAdvertisement3(FormCollection fc)
        {
            Helper.InitialConfig();
            string cfgTypeName = "刊物及电子广告";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "刊物及电子广告";
            string msg = "";
            // A failed check leaves the existing OrderDetail rows as they were; the view only
            // gains the deadline message.
            if (!checkSubmitDate(cfgTypeName, true))
            {
                msg = "这个服务的截止日期已过，您无法再次提交；" + "\r\n" + "如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                string orderStr = fc.Get("OrderStr").StringFilterSql();
                saveServiceOrder(exhID, comID, serverType, orderStr);
                msg = "保存成功！";
            }
            setCheckDateInfo(cfgTypeName);

            ViewData["DataTable"] = setServiceOrder(exhID, comID, serverType);
            ViewData["Message"] = msg;
            return View();
        }




        /// <summary>
        /// Reconciles the posted order string with what this exhibitor and company already booked
        /// for serverType. Services in the string without an OrderDetail row are inserted, those
        /// with one are updated, and previously booked services absent from the string are deleted.
        /// Inserts and updates go to ExecuteTransaction in one call, and the deletes go in a second
        /// call afterwards. A blank orderStr skips the first stage and writes no note, but the
        /// delete stage still runs, so every existing booking of this type is removed.
        /// </summary>
        private void saveServiceOrder(int exhID, int comID, string serverType, string orderStr)
        {
            int atrID = Convert.ToInt32(Session["AtrID"]);
            // Reads the catalogue for this type before anything is written, so the set of existing
            // bookings is known. Its OddTotalNum column holds the booked quantity, or null when no
            // OrderDetail row matches.
            DataTable dt = setServiceOrder(exhID, comID, serverType);

            #region dtOddSourceID
            //数据表中原有的OddSourceID
            List<int> dtOddSourceIDs = new List<int>();
            foreach (DataRow dr in dt.Rows)
            {
                // DBNull and a missing booking both become an empty string here, so only services
                // with a non-null OddNum count as already booked. Example: rows (SrjID 12,
                // OddTotalNum 2) and (SrjID 15, null) give dtOddSourceIDs = [12].
                if (dr["OddTotalNum"].ToString().Trim() != "")
                {
                    dtOddSourceIDs.Add(Convert.ToInt32(dr["SrjID"]));
                }
            }
            #endregion

            // Collects every service ID present in the post, whether it will be inserted or
            // updated, so the delete stage can tell which old bookings were dropped.
            List<int> orderOddSourceIDs = new List<int>();
            if (orderStr.Trim() != "")
            {
                string strMsg = "预定了 ";

                // Splitting on ';' yields one entry per item. A blank entry, such as the one after
                // a trailing ';', is skipped by the check below.
                string[] orderItems = orderStr.Split(new char[] { ';' });
                string[] sqls = new string[orderItems.Length];
                #region sqls
                for (int i = 0; i < orderItems.Length; i++)
                {
                    string item = orderItems[i];
                    if (item.Trim() != "")
                    {
                        // Only fields 0 and 1 are read here: the service ID and the quantity. A
                        // piece that is not an integer makes Convert.ToInt32 throw inside the
                        // loop, before any insert, update or delete has been executed.
                        string[] itemInfo = item.Split(new char[] { ':' });
                        int serviceID = Convert.ToInt32(itemInfo[0]);
                        int serviceOrderNum = Convert.ToInt32(itemInfo[1]);
                        // The total comes from getServiceTotalPrice for this exhibitor, service
                        // and quantity and is stored as given. The name, unit sale price, type
                        // name and provider name are copied from the ServiceJoin row by the
                        // INSERT…SELECT itself.
                        int serviceTotalPrice = getServiceTotalPrice(exhID, serviceID, serviceOrderNum);
                        orderOddSourceIDs.Add(serviceID);
                        string sql = "";
                        // Example: with dtOddSourceIDs = [12] and the order "12:3;15:1", service
                        // 12 gets an UPDATE to quantity 3 and service 15 gets an INSERT.
                        if (!dtOddSourceIDs.Contains(serviceID))
                        {
                            #region sql insert
                            StringBuilder strSql = new StringBuilder();
                            strSql.Append("insert into OrderDetail(ExhID,ComID,OddSource,OddSourceID,OddNum,OddName,OddSalePrice,OddTypName,OddComName,OddSysState,OddTotalPrice) ");
                            strSql.Append("select ");
                            strSql.Append("ExhID=s.ExhID");
                            strSql.AppendFormat(",ComID={0}", comID);
                            strSql.Append(",OddSource='ServiceJoin'");
                            strSql.Append(",OddSourceID=s.SrjID");
                            strSql.AppendFormat(",OddNum={0}", serviceOrderNum);
                            strSql.Append(",OddName=s.SrjName");
                            strSql.Append(",OddSalePrice=s.SrjSalePrice");
                            strSql.Append(",OddTypName=(select TypName from TypeInfo where TypID=s.TypID)");
                            // A null or 0 ServiceJoin.ComID gives the literal '主办方' as provider
                            // name; any other value is looked up in Company.
                            strSql.Append(",OddComName=(case isnull(s.ComID,0) when 0 then '主办方' else (select ComName from Company where ComID=s.ComID) end)");
                            strSql.Append(",OddSysState='正常' ");
                            strSql.AppendFormat(",OddTotalPrice='{0}' ", serviceTotalPrice);
                            // Because the values come from a SELECT, no row is inserted when no
                            // ServiceJoin row has this ExhID and SrjID.
                            strSql.AppendFormat(" from ServiceJoin s where ExhID={0} and SrjID={1}", exhID, serviceID);
                            sql = strSql.ToString();
                            #endregion
                            // The service name for the note is fetched per item with its own
                            // query, separate from the transaction that runs later.
                            string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + serviceID);
                            strMsg += string.Format("{0} 个 {1}，", serviceOrderNum, serviceName);
                        }
                        else
                        {
                            #region sql update
                            StringBuilder strSql = new StringBuilder();
                            strSql.Append(" update OrderDetail set ");
                            strSql.AppendFormat(" OddNum={0} ", serviceOrderNum);
                            strSql.AppendFormat(",OddTotalPrice='{0}' ", serviceTotalPrice);
                            // The UPDATE only touches ServiceJoin-sourced rows for this service,
                            // exhibitor and company. The sale price and names stored at insert
                            // time stay unchanged.
                            strSql.AppendFormat(" where OddSource='ServiceJoin' and OddSourceID={0} and ExhID={1} and ComID={2} ", serviceID, exhID, comID);
                            sql = strSql.ToString();
                            #endregion
                            string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + serviceID);
                            strMsg += string.Format("{0} 个 {1}，", serviceOrderNum, serviceName);
                        }

                        // Stored at the item's own index, so the statements keep the order of the
                        // posted items.
                        sqls[i] = sql;
                    }
                }
                // All inserts and updates are passed to ExecuteTransaction in a single call.
                SqlHelper.ExecuteTransaction(sqls);
                #endregion
                // Example: "预定了 2 个 A，1 个 B，" becomes "预定了 2 个 A，1 个 B。" once the trailing
                // full-width comma is trimmed. Updated services are listed as well as new ones.
                string note = strMsg.TrimEnd(new char[] { '，' }) + "。";
                // The note is added for the exhibitor together with the session AtrID and the
                // category '服务'.
                Message.AddMessage(exhID, note, atrID, "服务");
            }

            #region sqlDeletes
            // Example: old bookings [12, 20] and posted services [12, 15] produce a delete for
            // service 20 only; service 12 keeps its new quantity.
            string[] newSqls = new string[dtOddSourceIDs.Count];
            for (int j = 0; j < dtOddSourceIDs.Count; j++) // 遍历订购表数据集中的在服务中的OddSourceID
            {
                int id = dtOddSourceIDs[j];
                if (!orderOddSourceIDs.Contains(id)) //删除页面上没有，但订购表中有的OddSourceID
                {
                    newSqls[j] = string.Format("delete from OrderDetail where OddSource='ServiceJoin' and OddSourceID={0} and ExhID={1} and ComID={2}", id, exhID, comID);
                }
            }
            // Runs even when orderStr was blank, which is how emptying the page removes every
            // booking of this type.
            SqlHelper.ExecuteTransaction(newSqls);
            #endregion
        }

        /// <summary>
        /// Lists the active, visible catalogue services of one type for the exhibitor, each with
        /// the quantity this company booked. It renders the quantity pages and also tells the save
        /// methods which services are already booked, so changing its filters changes what a save
        /// may update or delete.
        /// </summary>
        private DataTable setServiceOrder(int exhID, int comID, string serverType)
        {
            int srmID = Convert.ToInt32(Session["SrmID"]);

            #region sql select
            // OddTotalNum is a scalar subquery matched on service, exhibitor and company. Rows
            // with an empty TypID are excluded.
            string sql = string.Format("select SrjID,SrjName,TypID,TypName=(select TypName from TypeInfo where TypID=s.TypID),SrjSalePrice  ,OddTotalNum=(select OddNum from OrderDetail where OddSource='ServiceJoin' and OddSourceID=s.SrjID and ExhID=s.ExhID and ComID={1}),SrjScale,SrjUnit,SrjIntro,SrjTotalNum from ServiceJoin s where ExhID={0} and SrjSysState='正常' and TypID!=''", exhID, comID);
            // serverType is placed inside a single-quoted IN list, so it selects exactly one
            // TypeInfo.TypName.
            sql += string.Format(" and s.TypID in (select TypID from TypeInfo where TypName in ('{0}')) ", serverType);
            sql += " and s.SrjIfShow='1'";
            // A null or blank SrmID column shows the service to everyone; otherwise the column is
            // a comma list. Example: '3,5,8' becomes ',3,5,8,' and matches '%,5,%' for srmID 5,
            // and the added commas stop srmID 5 from matching '15'.
            sql += string.Format(" and (isnull(SrmID,'')='' or ','+SrmID+',' like '%,{0},%') ", srmID);
            #endregion
            DataSet ds = SqlHelper.ExecuteDataset(sql);
            DataTable dt = ds.Tables[0];

            return dt;
        }

        /// <summary>
        ///  展商中心：网上预约：技术人力：已预定服务列表说明
        /// </summary>
        public ActionResult ServiceBookTechnologyList()
        {
            Helper.InitialConfig();
            string cfgTypeName = "技术人力";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "技术人力";

            setCheckDateInfo(cfgTypeName);

            // Returns one row per OrderDetail booking rather than one per service, each carrying
            // the OddID that the list page posts back for deletion.
            DataTable dt = setServiceOrderHaveTimeShowList(exhID, comID, serverType);
            // Called with false on this path. When it passes and nothing is booked yet, the empty
            // list is skipped and the user goes straight to the add page.
            if (checkSubmitDate(cfgTypeName, false))
            {
                if (dt.Rows.Count <= 0)
                {
                    return RedirectToAction("ServiceBookTechnology");
                }
            }

            ViewData["DataTable"] = dt;

            return View();
        }
        [HttpPost]
        public ActionResult ServiceBookTechnologyList(FormCollection fc)
        {
            Helper.InitialConfig();
            string cfgTypeName = "技术人力";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "技术人力";
            string msg = "";
            if (!checkSubmitDate(cfgTypeName, false))
            {
                msg = "这个服务的截止日期已过，您无法再次提交；" + "\r\n" + "如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                // Type picks the action: 'Add' redirects to the add page, 'Del' deletes one
                // booking by OddID, and any other value just re-renders the list with an empty
                // message.
                string type = fc.Get("Type");
                if (type == "Add")
                {
                    return RedirectToAction("ServiceBookTechnology");
                }
                else if (type == "Del")
                {
                    int oddID = Convert.ToInt32(fc.Get("ID"));
                    // The delete also filters on the session ExhID and ComID, so an OddID
                    // belonging to another exhibitor or company matches no row.
                    string sql = string.Format("delete from OrderDetail where OddID={0} and ExhID={1} and ComID={2}", oddID, exhID, comID);
                    // Unlike the save paths, this single delete runs without ExecuteTransaction
                    // and records no note.
                    SqlHelper.ExecuteSQL(sql);
                    msg = "删除成功！";
                }
            }
            setCheckDateInfo(cfgTypeName);

            DataTable dt = setServiceOrderHaveTimeShowList(exhID, comID, serverType);
            ViewData["DataTable"] = dt;
            ViewData["Message"] = msg;
            return View();
        }

        /// <summary>
        /// 展商中心：网上预约：技术人力 新增
        /// </summary>
        public ActionResult ServiceBookTechnology()
        {
            Helper.InitialConfig();
            string cfgTypeName = "技术人力";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "技术人力";

            setCheckDateInfo(cfgTypeName);

            // The add page always starts from blank quantity and date columns; earlier bookings
            // are shown only on the list page.
            ViewData["DataTable"] = setServiceOrderHaveTimeAddNew(exhID, comID, serverType);

            return View();
        }
        [HttpPost]
        public ActionResult ServiceBookTechnology(FormCollection fc)
        {
            Helper.InitialConfig();
            string cfgTypeName = "技术人力";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "技术人力";
            string msg = "";
            // The add page checks with true, while its list page checks with false.
            if (!checkSubmitDate(cfgTypeName, true))
            {
                msg = "这个服务的截止日期已过，您无法再次提交；" + "\r\n" + "如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                string orderStr = fc.Get("OrderStr").StringFilterSql();
                saveServiceOrderHaveTimeOnlySave(exhID, comID, serverType, orderStr);
                // On success the user is redirected to the list, so msg is never shown here; the
                // view below is reached only when the deadline check fails.
                return RedirectToAction("ServiceBookTechnologyList");
            }
            setCheckDateInfo(cfgTypeName);

            ViewData["DataTable"] = setServiceOrderHaveTimeAddNew(exhID, comID, serverType);

            ViewData["Message"] = msg;
            return View();
        }

        /// <summary>
        /// 展商中心：网上预约：翻译人员 已预定服务列表
        /// </summary>
        public ActionResult ServiceBookInterpreterList()
        {
            Helper.InitialConfig();
            // Same flow as the 技术人力 pages, using the type name 翻译人员 for both the deadline check
            // and the catalogue filter.
            string cfgTypeName = "翻译人员";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "翻译人员";
            setCheckDateInfo(cfgTypeName);

            DataTable dt = setServiceOrderHaveTimeShowList(exhID, comID, serverType);
            // When the check with false passes and no interpreter booking exists, the user is sent
            // to ServiceBookInterpreter instead of seeing an empty list.
            if (checkSubmitDate(cfgTypeName, false))
            {
                if (dt.Rows.Count <= 0)
                {
                    return RedirectToAction("ServiceBookInterpreter");
                }
            }

            ViewData["DataTable"] = dt;
            return View();
        }
        [HttpPost]
        public ActionResult ServiceBookInterpreterList(FormCollection fc)
        {
            Helper.InitialConfig();
            string cfgTypeName = "翻译人员";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "翻译人员";
            string msg = "";
            if (!checkSubmitDate(cfgTypeName, false))
            {
                msg = "这个服务的截止日期已过，您无法再次提交；" + "\r\n" + "如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                string type = fc.Get("Type");
                if (type == "Add")
                {
                    return RedirectToAction("ServiceBookInterpreter");
                }
                else if (type == "Del")
                {
                    // Convert.ToInt32 throws if the posted ID is not an integer; a missing ID
                    // converts to 0.
                    int oddID = Convert.ToInt32(fc.Get("ID"));
                    string sql = string.Format("delete from OrderDetail where OddID={0} and ExhID={1} and ComID={2}", oddID, exhID, comID);
                    SqlHelper.ExecuteSQL(sql);
                    msg = "删除成功！";
                }
            }
            setCheckDateInfo(cfgTypeName);

            DataTable dt = setServiceOrderHaveTimeShowList(exhID, comID, serverType);
            ViewData["DataTable"] = dt;
            ViewData["Message"] = msg;
            return View();
        }

        /// <summary>
        /// 展商中心：网上预约：翻译人员 新增
        /// </summary>
        public ActionResult ServiceBookInterpreter()
        {
            Helper.InitialConfig();
            string cfgTypeName = "翻译人员";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "翻译人员";
            setCheckDateInfo(cfgTypeName);

            ViewData["DataTable"] = setServiceOrderHaveTimeAddNew(exhID, comID, serverType);

            return View();
        }
        [HttpPost]
        public ActionResult ServiceBookInterpreter(FormCollection fc)
        {
            Helper.InitialConfig();
            string cfgTypeName = "翻译人员";
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            string serverType = "翻译人员";
            string msg = "";
            if (!checkSubmitDate(cfgTypeName, true))
            {
                msg = "这个服务的截止日期已过，您无法再次提交；" + "\r\n" + "如果你需要这个服务，请直接与主办单位联系。";
            }
            else
            {
                string orderStr = fc.Get("OrderStr").StringFilterSql();
                // New interpreter bookings are only inserted and never replace earlier ones, after
                // which the list page shows them all.
                saveServiceOrderHaveTimeOnlySave(exhID, comID, serverType, orderStr);
                return RedirectToAction("ServiceBookInterpreterList");
            }
            setCheckDateInfo(cfgTypeName);

            ViewData["DataTable"] = setServiceOrderHaveTimeAddNew(exhID, comID, serverType);

            ViewData["Message"] = msg;
            return View();
        }


        /// <summary>
        /// Joins ServiceJoin to OrderDetail to list each time-bound booking of this exhibitor and
        /// company with its work period, quantity and total. A service booked twice shows up as two
        /// rows.
        /// </summary>
        private DataTable setServiceOrderHaveTimeShowList(int exhID, int comID, string serverType)
        {
            int srmID = Convert.ToInt32(Session["SrmID"]);

            #region sql select
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" select OddID,SrjName,SrjScale,SrjUnit,SrjSalePrice,SrjIntro ");
            strSql.Append(" ,OddWorkBDate,OddWorkEDate,OddNum,OddTotalPrice ");
            // The join matches on ExhID as well as the service ID, so a booking only pairs with a
            // service of the same exhibitor.
            strSql.Append(" from ServiceJoin sj inner join OrderDetail od on OddSource='ServiceJoin' and sj.SrjID=od.OddSourceID and sj.ExhID=od.ExhID ");
            strSql.AppendFormat(" where od.ExhID={0} and od.ComID={1} ", exhID, comID);
            strSql.AppendFormat(" and TypID!='' and TypID in (select TypID from TypeInfo where TypName in ('{0}')) ", serverType);
            // A booking whose service is hidden or no longer '正常' drops out of the list, though
            // its OrderDetail row stays in place.
            strSql.Append(" and sj.SrjSysState='正常' and sj.SrjIfShow='1'");
            strSql.AppendFormat(" and (isnull(SrmID,'')='' or ','+SrmID+',' like '%,{0},%') ", srmID);

            #endregion
            DataSet ds = SqlHelper.ExecuteDataset(strSql.ToString());
            DataTable dt = ds.Tables[0];

            return dt;
        }
        /// <summary>
        /// Inserts one OrderDetail row per item, including its work period, and never updates or
        /// deletes, so each submit adds to the earlier bookings. All inserts go to
        /// ExecuteTransaction in one call, and a note is then added through Message.AddMessage.
        /// </summary>
        private void saveServiceOrderHaveTimeOnlySave(int exhID, int comID, string serverType, string orderStr)
        {
            int atrID = Convert.ToInt32(Session["AtrID"]);
            string strMsg = "预定了 ";
            string[] items = orderStr.Split(new char[] { ';' });
            string[] sqls = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i];
                if (item.Trim() != "")
                {
                    // Item layout: field 0 is the service ID, field 1 the quantity, field 2 is not
                    // read, and fields 3–5 and 6–8 are the begin and end date-times. A time such
                    // as hh:mm:ss contains colons, so splitting on ':' cuts each date-time into
                    // three pieces; joining them with ':' restores it, for example '… 09', '30',
                    // '00' becomes '… 09:30:00'. An item with fewer than nine fields throws
                    // IndexOutOfRangeException.
                    string[] itemInfo = item.Split(new char[] { ':' });
                    int serviceID = Convert.ToInt32(itemInfo[0]);
                    int serviceOrderNum = Convert.ToInt32(itemInfo[1]);
                    int serviceTotalPrice = getServiceTotalPrice(exhID, serviceID, serviceOrderNum);
                    // Convert.ToDateTime parses with the current culture, and AppendFormat later
                    // writes the value into the SQL in that culture's default string form.
                    DateTime serviceBDate = Convert.ToDateTime(itemInfo[3] + ":" + itemInfo[4] + ":" + itemInfo[5]);
                    DateTime serviceEDate = Convert.ToDateTime(itemInfo[6] + ":" + itemInfo[7] + ":" + itemInfo[8]);
                    string sql = "";
                    StringBuilder strSql = new StringBuilder();
                    strSql.Append("insert into OrderDetail(ExhID,ComID,OddSource,OddSourceID,OddNum,OddName,OddSalePrice,OddTypName,OddComName,OddSysState,OddTotalPrice,OddWorkBDate,OddWorkEDate) ");
                    strSql.Append("select ");
                    strSql.Append("ExhID=s.ExhID");
                    strSql.AppendFormat(",ComID={0}", comID);
                    strSql.Append(",OddSource='ServiceJoin'");
                    strSql.Append(",OddSourceID=s.SrjID");
                    strSql.AppendFormat(",OddNum={0}", serviceOrderNum);
                    strSql.Append(",OddName=s.SrjName");
                    strSql.Append(",OddSalePrice=s.SrjSalePrice");
                    strSql.Append(",OddTypName=(select TypName from TypeInfo where TypID=s.TypID)");
                    strSql.Append(",OddComName=(case isnull(s.ComID,0) when 0 then '主办方' else (select ComName from Company where ComID=s.ComID) end)");
                    strSql.Append(",OddSysState='正常' ");
                    strSql.AppendFormat(",OddTotalPrice='{0}' ", serviceTotalPrice);
                    // The work begin and end are stored on each row, which is why one service can
                    // hold several bookings for different periods.
                    strSql.AppendFormat(",OddWorkBDate='{0}'", serviceBDate);
                    strSql.AppendFormat(",OddWorkEDate='{0}'", serviceEDate);
                    strSql.AppendFormat(" from ServiceJoin s where ExhID={0} and SrjID={1}", exhID, serviceID);
                    sql = strSql.ToString();
                    string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + serviceID);
                    strMsg += string.Format("{0} 个 {1}，", serviceOrderNum, serviceName);

                    sqls[i] = sql;
                }
            }
            SqlHelper.ExecuteTransaction(sqls);
            string note = strMsg.TrimEnd(new char[] { '，' }) + "。";
            Message.AddMessage(exhID, note, atrID, "服务");
        }

        /// <summary>
        /// Returns the same catalogue rows as setServiceOrder, but OddTotalNum, OddWorkBDate and
        /// OddWorkEDate are empty strings, so the add form never shows previous bookings.
        /// </summary>
        private DataTable setServiceOrderHaveTimeAddNew(int exhID, int comID, string serverType)
        {
            int srmID = Convert.ToInt32(Session["SrmID"]);

            #region sql select
            string sql = string.Format("select SrjID,SrjName,TypID,TypName=(select TypName from TypeInfo where TypID=s.TypID),SrjSalePrice ,OddTotalNum='',OddWorkBDate='',OddWorkEDate='',SrjScale,SrjUnit,SrjIntro from ServiceJoin s where ExhID={0} and SrjSysState='正常' and TypID!=''", exhID, comID);
            sql += string.Format(" and s.TypID in (select TypID from TypeInfo where TypName in ('{0}')) ", serverType);
            sql += " and s.SrjIfShow='1'";
            // Uses the same SrmID comma-list match as the other catalogue queries, so the add page
            // offers exactly the services that the list query can later show.
            sql += string.Format(" and (isnull(SrmID,'')='' or ','+SrmID+',' like '%,{0},%') ", srmID);
            #endregion
            DataSet ds = SqlHelper.ExecuteDataset(sql);
            DataTable dt = ds.Tables[0];

            return dt;
        }

        /// <summary>
        /// 保存服务订单（有时间限制的） ‘类似：技术人员’
        /// </summary>
        private void saveServiceOrderHaveTime(int exhID, int comID, string serverType, string orderStr)
        {
            // Reconciles like saveServiceOrder, but each item also carries a work period, and both
            // the insert and the update write it. Existing bookings are found through
            // setServiceOrder, so a service that is already booked has its matching rows updated
            // in place instead of gaining a new row. Services dropped from the string are deleted
            // in a second ExecuteTransaction call.
            int atrID = Convert.ToInt32(Session["AtrID"]);

            DataTable dt = setServiceOrder(exhID, comID, serverType);
            #region dtOddSourceID
            //数据表中原有的OddSourceID
            List<int> dtOddSourceIDs = new List<int>();
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["OddTotalNum"].ToString().Trim() != "")
                {
                    dtOddSourceIDs.Add(Convert.ToInt32(dr["SrjID"]));
                }
            }
            #endregion

            List<int> orderOddSourceIDs = new List<int>();
            if (orderStr.Trim() != "")
            {
                string strMsg = "预定了 ";
                string[] orderItems = orderStr.Split(new char[] { ';' });
                string[] sqls = new string[orderItems.Length];
                #region sqls
                for (int i = 0; i < orderItems.Length; i++)
                {
                    string item = orderItems[i];
                    if (item.Trim() != "")
                    {
                        string[] itemInfo = item.Split(new char[] { ':' });
                        int serviceID = Convert.ToInt32(itemInfo[0]);
                        int serviceOrderNum = Convert.ToInt32(itemInfo[1]);
                        int serviceTotalPrice = getServiceTotalPrice(exhID, serviceID, serviceOrderNum);

                        // Same split as in saveServiceOrderHaveTimeOnlySave: fields 3–5 and 6–8
                        // are rejoined with ':' into the begin and end.
                        DateTime dateBegin = Convert.ToDateTime(itemInfo[3] + ":" + itemInfo[4] + ":" + itemInfo[5]);
                        DateTime dateEnd = Convert.ToDateTime(itemInfo[6] + ":" + itemInfo[7] + ":" + itemInfo[8]);

                        orderOddSourceIDs.Add(serviceID);
                        string sql = "";
                        if (!dtOddSourceIDs.Contains(serviceID))
                        {
                            #region sql insert
                            StringBuilder strSql = new StringBuilder();
                            strSql.Append("insert into OrderDetail(ExhID,ComID,OddSource,OddSourceID,OddNum,OddName,OddSalePrice,OddTypName,OddComName,OddSysState,OddTotalPrice,OddWorkBDate,OddWorkEDate) ");
                            strSql.Append("select ");
                            strSql.Append("ExhID=s.ExhID");
                            strSql.AppendFormat(",ComID={0}", comID);
                            strSql.Append(",OddSource='ServiceJoin'");
                            strSql.Append(",OddSourceID=s.SrjID");
                            strSql.AppendFormat(",OddNum={0}", serviceOrderNum);
                            strSql.Append(",OddName=s.SrjName");
                            strSql.Append(",OddSalePrice=s.SrjSalePrice");
                            strSql.Append(",OddTypName=(select TypName from TypeInfo where TypID=s.TypID)");
                            strSql.Append(",OddComName=(case isnull(s.ComID,0) when 0 then '主办方' else (select ComName from Company where ComID=s.ComID) end)");
                            strSql.Append(",OddSysState='正常' ");
                            strSql.AppendFormat(",OddTotalPrice='{0}' ", serviceTotalPrice);
                            strSql.AppendFormat(",OddWorkBDate='{0}'", dateBegin);
                            strSql.AppendFormat(",OddWorkEDate='{0}'", dateEnd);
                            strSql.AppendFormat(" from ServiceJoin s where ExhID={0} and SrjID={1}", exhID, serviceID);
                            sql = strSql.ToString();
                            #endregion
                            string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + serviceID);
                            strMsg += string.Format("{0} 个 {1}，", serviceOrderNum, serviceName);
                        }
                        else
                        {
                            #region sql update
                            StringBuilder strSql = new StringBuilder();
                            strSql.Append(" update OrderDetail set ");
                            strSql.AppendFormat(" OddNum={0} ", serviceOrderNum);
                            strSql.AppendFormat(",OddTotalPrice='{0}' ", serviceTotalPrice);
                            // The update rewrites the work period together with the quantity and
                            // the total.
                            strSql.AppendFormat(",OddWorkBDate='{0}' ", dateBegin);
                            strSql.AppendFormat(",OddWorkEDate='{0}' ", dateEnd);
                            strSql.AppendFormat(" where OddSource='ServiceJoin' and OddSourceID={0} and ExhID={1} and ComID={2} ", serviceID, exhID, comID);
                            sql = strSql.ToString();
                            #endregion
                            string serviceName = SqlHelper.ExecuteScalar("select SrjName from ServiceJoin where ExhID=" + exhID + " and SrjID=" + serviceID);
                            strMsg += string.Format("{0} 个 {1}，", serviceOrderNum, serviceName);
                        }

                        sqls[i] = sql;
                    }
                }
                SqlHelper.ExecuteTransaction(sqls);
                #endregion
                string note = strMsg.TrimEnd(new char[] { '，' }) + "。";
                Message.AddMessage(exhID, note, atrID, "服务");
            }

            #region sqlDeletes
            string[] newSqls = new string[dtOddSourceIDs.Count];
            for (int j = 0; j < dtOddSourceIDs.Count; j++) // 遍历订购表数据集中的在服务中的OddSourceID
            {
                int id = dtOddSourceIDs[j];
                // A booked service missing from the post gets a delete statement; for a blank
                // orderStr that is every booked service.
                if (!orderOddSourceIDs.Contains(id)) //删除页面上没有，但订购表中有的OddSourceID
                {
                    newSqls[j] = string.Format("delete from OrderDetail where OddSource='ServiceJoin' and OddSourceID={0} and ExhID={1} and ComID={2}", id, exhID, comID);
                }
            }
            SqlHelper.ExecuteTransaction(newSqls);
            #endregion
        }

        /// <summary>
        /// Like setServiceOrder, but it also returns the booked work begin and end for each
        /// service, using scalar subqueries with the same OrderDetail match as OddTotalNum.
        /// </summary>
        private DataTable setServiceOrderHaveTime(int exhID, int comID, string serverType)
        {
            int srmID = Convert.ToInt32(Session["SrmID"]);

            #region sql select
            string sql = string.Format("select SrjID,SrjName,TypID,TypName=(select TypName from TypeInfo where TypID=s.TypID),SrjSalePrice ,OddTotalNum=(select OddNum from OrderDetail where OddSource='ServiceJoin' and OddSourceID=s.SrjID and ExhID=s.ExhID and ComID={1}),OddWorkBDate=(select OddWorkBDate from OrderDetail where OddSource='ServiceJoin' and OddSourceID=s.SrjID and ExhID=s.ExhID and ComID={1}),OddWorkEDate=(select OddWorkEDate from OrderDetail where OddSource='ServiceJoin' and OddSourceID=s.SrjID and ExhID=s.ExhID and ComID={1}),SrjScale,SrjUnit,SrjIntro from ServiceJoin s where ExhID={0} and SrjSysState='正常' and TypID!=''", exhID, comID);
            sql += string.Format(" and s.TypID in (select TypID from TypeInfo where TypName in ('{0}')) ", serverType);
            sql += " and s.SrjIfShow='1'";
            sql += string.Format(" and (isnull(SrmID,'')='' or ','+SrmID+',' like '%,{0},%') ", srmID);
            #endregion
            DataSet ds = SqlHelper.ExecuteDataset(sql);
            DataTable dt = ds.Tables[0];

            return dt;
        }

        /// <summary>
        /// 展商服务：行政开支
        /// </summary>
        public ActionResult ServiceAdministrationCost()
        {
            // Returns the view after the configuration call, with no session reads or data.
            Helper.InitialConfig();

            return View();
        }

        /// <summary>
        /// 展商管理：展商证件
        /// </summary>
        public ActionResult ExhiActorCard()
        {
            Helper.InitialConfig();
            string cfgTypeName = "展商胸卡";
            // Keyed by the session AtrID rather than ExhID; setCheckDateInfo for '展商胸卡' runs
            // before SetExhiActorCard receives it.
            int atrID = Convert.ToInt32(Session["AtrID"]);

            setCheckDateInfo(cfgTypeName);

            SetExhiActorCard(atrID);

            return View();
        }
    }
}
