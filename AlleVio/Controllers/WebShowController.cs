/*
 * Builds SQL text from request values and puts the query results into ViewData for three public
 * pages: a product listing, an exhibitor directory with a GET form and a POST form, and an
 * exhibitor detail page. The listing and directory actions build a filtered SELECT string and pass
 * it to a private paging helper. That helper counts rows with Helper.GetTotalNum, clamps the page
 * to Helper.GetMaxPage, and fetches one page with Helper.GetPagingDataSet. Views read Data, Page,
 * PageSize and TotalNum, plus action-specific keys. Each query runs through
 * SqlHelper.ExecuteDataset, and only the first table of each result is used.
 */
using CommonBasic.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web.Mvc;
using AlleVio.Models;

namespace AlleVio.Controllers
{
    public class WebShowController : Controller
    {
        //
        // GET: /WebShow/

        #region 产品

        /// <summary>
        /// 产品
        /// </summary>
        public ActionResult ProductList(FormCollection fc)
        {
            // Convert.ToInt32 turns a missing ExhID into 0, so the page queries exhibition 0
            // instead of failing. A non-numeric value throws FormatException.
            var exhId = System.Convert.ToInt32(Request["ExhID"]);
            string strPdtKey = fc.Get("PdtName");

            #region 指定产品分类

            // Keeps only top-level categories, meaning both parent columns are empty or zero.
            // Whether this returns rows decides, further down, whether any product query runs.
            string sql =
                string.Format(
                    "select TypID,TypName from TypeInfo where TypSysState='正常' and TypType='{0}' and ExhID={1} and isnull(TypParentID,'')='' and isnull(TypGrandParentID,0)=0 ",
                    "展品", exhId);

            DataTable dt1 = SqlHelper.ExecuteDataset(sql).Tables[0];

            ViewData["TypeData"] = dt1;

            #endregion

            string strWhere = "";
            string strOrderBy = "";
            var OrderType = fc.Get("OrderType");
            if (OrderType == "" || OrderType == null)
            {
                OrderType = "3";
            }
            string strTemp = "";
            // "0" and "1" put TOP 20 on the outer select. Both sort by the recommended flag first,
            // then "0" sorts by the related BodyProduct count and "1" by creation time. "3" and
            // every other value return all rows, sorted by flag then creation time.
            switch (OrderType)
            {
                case "0":
                    strTemp = " top 20 ";
                    strOrderBy = "PdtIfrec desc, Num desc ";
                    break;
                case "1":
                    strTemp = " top 20 ";
                    strOrderBy = "PdtIfrec desc, PdtCreateTime desc ";
                    break;
                case "3":
                    strTemp = "";
                    strOrderBy = " PdtIfrec desc, PdtCreateTime desc";
                    break;
                default:
                    strTemp = "";
                    strOrderBy = " PdtIfrec desc, PdtCreateTime desc";
                    break;
            }

            ViewData["OrderType"] = OrderType;

            // A missing page field converts to 0, which SetActorProductList replaces with 1.
            var strPage = System.Convert.ToInt32(fc.Get("page"));

            // With no top-level categories, Data, Page, PageSize and TotalNum are never set, so
            // the view has to handle their absence.
            if (dt1.Rows.Count > 0)
            {
                string SelectType = "";
                string strSelectType = fc.Get("SelectType");

                if (strSelectType == null || strSelectType == "")
                {
                    SelectType = "";
                }
                else
                {
                    // ChangeType "New" resets the page to 1 when the category changes, so an old
                    // page number is not carried into a smaller result. The reset only happens
                    // when a category is present.
                    string ChangeType = fc.Get("ChangeType");
                    if (ChangeType == "New")
                    {
                        strPage = 1;
                    }

                    SelectType = strSelectType;
                }
                ViewData["SelectType"] = SelectType;

                #region 组装搜索参数

                string strSql;
                StringBuilder sb = new StringBuilder();
                // The row number uses the same ORDER BY that is later passed to the pager. The
                // derived table opened here is closed and aliased by the ") a" appended below.
                // With OrderType "0" or "1", TOP 20 limits the listing to at most two pages of 10.
                sb.Append("select " + strTemp + " ROW_NUMBER() OVER (ORDER BY " + strOrderBy + ") as RowNumber1,* from (");
                sb.Append("select ID,PdtName,TypID,PdtIntro");
                sb.Append(",AtrID,AtrName,BthCode,a.ComID,a.ExhID");
                sb.Append(",TypName=(select TypName from TypeInfo where TypID=p.TypID)");
                sb.Append(",FilSPath=(select FilSPath from FileInfo where FilName='展商上传产品图片' and FilSource='Product' and FilSourceID=p.ID)");
                sb.Append(",FilPath=(select FilPath from FileInfo where FilName='展商上传产品图片' and FilSource='Product' and FilSourceID=p.ID)");
                // Num counts BodyProduct rows that reference this product within the same
                // exhibition and company. Sort option "0" depends on it.
                sb.Append(",Num=(select count(*) from BodyProduct where ExhID=p.ExhID and ComID=p.ComID and BypRevid=p.ID)");
                sb.Append(",PdtCreateTime,Pdtifrec");
                sb.Append(" from Product p inner join Actor a on p.ExhID=a.ExhID and p.ComID=a.ComID");
                // Only products flagged for the web and with a non-empty name are listed.
                sb.Append(" where p.ExhID=" + exhId + " and PdtIfWeb=1");
                sb.Append(" and isnull(p.PdtName,'')!=''");
                if (SelectType != "")
                {
                    // Matches the chosen category or any category that has it as parent or
                    // grandparent, so two levels of subcategories are included. Single quotes are
                    // doubled before the value is embedded.
                    sb.AppendFormat(
                        " and TypID in (select TypID from TypeInfo where (TypID='{0}' or TypParentID='{0}' or TypGrandParentID='{0}')) ", SelectType.Replace("'", "''"));
                }
                if (strPdtKey != "" && strPdtKey != null)
                {
                    ViewData["SearchStr"] = strPdtKey;
                    string strPdtKeySql = strPdtKey.Replace("'", "''");
                    // The keyword is matched as a substring against the product name, exhibitor
                    // name, booth code and product intro. Any one match includes the row.
                    sb.Append(" and (p.PdtName like '%" + strPdtKeySql + "%' or AtrName like '%" + strPdtKeySql + "%' or BthCode like '%" + strPdtKeySql + "%' or p.PdtIntro like '%" + strPdtKeySql + "%')");
                }
                if (strWhere != "")
                {
                    sb.Append(strWhere);
                }
                sb.Append(") a");
                strSql = sb.ToString();

                #endregion

                SetActorProductList(strSql, strPage, strOrderBy);
            }

            return View();
        }

        private void SetActorProductList(string sql, int page, string order)
        {
            // Ten products per page. Only 0 is replaced by 1 here, and a page above the maximum is
            // clamped. For example, page 7 with maxPage 3 becomes 3.
            const int pageSize = 10;
            //获得总数
            var count = Helper.GetTotalNum(sql);

            //设置最大页数
            int maxPage = Helper.GetMaxPage(count, pageSize);

            //设置默认页数
            if (page == 0)
                page = 1;
            if (page > maxPage) page = maxPage;

            //获得指定页数的数据

            DataSet ds = Helper.GetPagingDataSet(sql, page, pageSize, order);
            ViewData["Data"] = ds.Tables[0];
            ViewData["Page"] = page;
            ViewData["PageSize"] = pageSize;
            ViewData["TotalNum"] = count;
        }

        #endregion

        #region 展商目录
        /// <summary>
        /// 展商目录
        /// </summary>
        public ActionResult ActorList(int id)
        {
            int exhId = id;
            // The GET entry always starts at page 1 with no filters. It lists only exhibitors in
            // the three fixed status values and shows AtrEName when AtrName is empty.
            string strBthProductKey1 = string.Format("select AtrID,AtrName=(case isnull(AtrName,'') when '' then AtrEName else AtrName end),BthCode,ProductKey=(select ClgPdtKey from Catalog where ExhID=a.ExhID and ComID=a.ComID) from Actor a where ExhID={0} and AtrFiStatus in ('签约展商','部分付款','全部付款')", exhId);
            int page = 1;
            SetActorList(strBthProductKey1, page);
            SetProductTypeList(exhId);
            ViewData["ExhID"] = exhId;
            return View();
        }

        /// <summary>
        /// 展商目录
        /// </summary>
        [HttpPost]
        public ActionResult ActorList(FormCollection fc)
        {
            int page = System.Convert.ToInt32(fc.Get("page"));
            int exhId = System.Convert.ToInt32(fc.Get("ExhID"));
            string strBthProductKey1 = string.Format("select AtrID,AtrName=(case isnull(AtrName,'') when '' then AtrEName else AtrName end),BthCode,ProductKey=(select ClgPdtKey from Catalog where ExhID=a.ExhID and ComID=a.ComID) from Actor a where ExhID={0} and AtrFiStatus in ('签约展商','部分付款','全部付款')", exhId);

            // Code, Name and Key must be posted, because Trim on a missing field throws
            // NullReferenceException. Filtered text goes into the SQL. ViewData gets the raw text
            // so the form shows what was typed.
            string strCode = StringExtension.StringFilterSql(fc.Get("Code").Trim());
            if (strCode != "")
            {
                strBthProductKey1 += string.Format(" and BthCode like '%{0}%'", strCode);
                ViewData["Code"] = fc.Get("Code");
            }
            string strActor = StringExtension.StringFilterSql(fc.Get("Name").Trim());
            if (strActor != "")
            {
                strBthProductKey1 += string.Format(" and AtrName like '%{0}%'", strActor);
                ViewData["Name"] = fc.Get("Name");
            }
            string strTypeID = fc.Get("TypeList");
            // Only "" skips the filter. A missing field is null, passes this check, and converts
            // to TypID 0. Converting to int means only a number is spliced into the SQL.
            if (strTypeID != "")
            {
                int typID = System.Convert.ToInt32(strTypeID);
                // Filters exhibitors by their company's CompanySort entries, not by their
                // products.
                strBthProductKey1 += string.Format(" and ComID in (select ComID from CompanySort where TypID={0})", typID);
                ViewData["TypID"] = typID;
            }
            string strKey = StringExtension.StringFilterSql(fc.Get("Key").Trim());
            if (strKey != "")
            {
                // Repeats the ClgPdtKey subquery, because SQL Server does not allow a select-list
                // alias such as ProductKey to be used in WHERE.
                strBthProductKey1 += string.Format(" and (select ClgPdtKey from Catalog where ExhID=a.ExhID and ComID=a.ComID) like '%{0}%'", strKey);
                ViewData["Key"] = fc.Get("Key");
            }
            SetActorList(strBthProductKey1, page);
            SetProductTypeList(exhId);
            ViewData["ExhID"] = exhId;
            return View();
        }

        private void SetActorList(string sql, int page)
        {
            // Thirty exhibitors per page, ordered by AtrID. Zero and negative pages both become 1
            // before the upper clamp.
            const int pageSize = 30;
            //获得总数
            var count = Helper.GetTotalNum(sql);

            //设置最大页数
            int maxPage = Helper.GetMaxPage(count, pageSize);

            //设置默认页数
            if (page <= 0)
                page = 1;
            if (page > maxPage) page = maxPage;

            //获得指定页数的数据

            DataSet ds = Helper.GetPagingDataSet(sql, page, pageSize, "AtrID");
            ViewData["Data"] = ds.Tables[0];
            ViewData["Page"] = page;
            ViewData["PageSize"] = pageSize;
            ViewData["TotalNum"] = count;
        }

        /// <summary>
        /// 绑定展商分类
        /// </summary>
        private void SetProductTypeList(int exhID)
        {
            string sql =
                string.Format(
                    "select TypID,TypName from TypeInfo where TypType='展品' and TypSysState='正常' and ExhID={0}",
                    exhID);
            // Keeps only leaf categories, meaning ids that no active category in the exhibition
            // names as its parent. The "is not null" guard matters because NOT IN against a list
            // containing NULL returns no rows.
            sql +=
                string.Format(
                    " and TypID not in (select distinct TypParentID from TypeInfo where  TypType='展品' and TypSysState='正常' and ExhID={0} and TypParentID is not null)",
                    exhID);
            DataTable dt = SqlHelper.ExecuteDataset(sql).Tables[0];
            ViewData["TypeList"] = dt;
        }

        #endregion

        #region 展商目录详情

        /// <summary>
        /// 展商目录详情
        /// </summary>
        public ActionResult ActorInfo(int id)
        {
            int atrID = id;
            //查询展商基本信息
            string sql1 =
                string.Format(
                    "select ExhID,ComID,AtrName,BthCode,Intro=(select ClgIntro from Catalog where ExhID=a.ExhID and ComID=a.ComID),PdtType=(select ClgPdtType from Catalog where ExhID=a.ExhID and ComID=a.ComID) from Actor a where AtrID={0}", atrID);
            DataSet dataAtr = SqlHelper.ExecuteDataset(sql1);
            // Rows[0] throws IndexOutOfRangeException when the AtrID matches no exhibitor.
            DataRow dataRowAtr = dataAtr.Tables[0].Rows[0];
            ViewData["Actor"] = dataRowAtr;
            int exhId = System.Convert.ToInt32(dataRowAtr["ExhID"]);
            int comId = System.Convert.ToInt32(dataRowAtr["ComID"]);
            //绑定产品分类
            var pdtTypeIds = new List<string>();
            // PdtType is split on semicolons and commas, and only integer parts are kept. For
            // example, "3; 7,x" becomes "3,7". An empty or DBNull value gives an empty list, and
            // then no category query runs.
            foreach (string part in dataRowAtr["PdtType"].ToString().Split(';', ','))
            {
                int pdtTypeId;
                if (int.TryParse(part.Trim(), out pdtTypeId))
                {
                    pdtTypeIds.Add(pdtTypeId.ToString());
                }
            }
            string pdtType = string.Join(",", pdtTypeIds.ToArray());
            string pdtTypeName = "";
            if (pdtType != "")
            {
                string bindPdtType = string.Format("select TypName from TypeInfo where TypID in ({0})", pdtType);
                DataSet dataBind = SqlHelper.ExecuteDataset(bindPdtType);
                DataTable tableBind = dataBind.Tables[0];
                foreach (DataRow dataRowSort in tableBind.Rows)
                {
                    // Names come back in database order, not the order stored in PdtType. The
                    // trailing comma is removed by Trim(',') below.
                    pdtTypeName += dataRowSort["TypName"] + ",";
                }
            }
            ViewData["TypeName"] = pdtTypeName.Trim(',');
            //查询产品
            StringBuilder sb = new StringBuilder();
            sb.Append("select ID,PdtName,TypID,PdtIntro");
            sb.Append(",TypName=(select TypName from TypeInfo where TypID=p.TypID)");
            sb.Append(",FilSPath=(select FilSPath from FileInfo where FilName='展商上传产品图片' and FilSource='Product' and FilSourceID=p.ID)");
            sb.Append(",FilPath=(select FilPath from FileInfo where FilName='展商上传产品图片' and FilSource='Product' and FilSourceID=p.ID)");
            // The {0} and {1} placeholders are filled with the exhibitor's ExhID and ComID. All
            // web-flagged products are returned without paging or a name check.
            sb.Append(" from Product p where ExhID={0} and ComID={1} and PdtIfWeb=1");
            string sql2 = string.Format(sb.ToString(), exhId, comId);
            DataSet dataPdt = SqlHelper.ExecuteDataset(sql2);
            ViewData["Product"] = dataPdt.Tables[0];
            return View();
        }

        #endregion
    }
}
