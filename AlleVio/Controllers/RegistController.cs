/*
 * Handles exhibitor registration. The GET action shows the form with the exhibition's product
 * types. The POST action compares the posted code with Session["ValidateCode"], inserts one
 * ActorApply row and redirects to RegistSuccess; on failure it redisplays the form with the
 * entered values. ValidateCode writes the code image returned by Helper.GetVImageStream.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using CommonBasic.Data;
using AlleVio.Models;
using System.Collections.Generic;
namespace AlleVio.Controllers
{
    public class RegistController : Controller
    {
        /// <summary>
        /// 报名
        /// </summary>
        /// <returns></returns>
        public ActionResult Regist(int id)
        {
            int exhid = id;
            // A non-empty ActorExhibition cookie, set by LoginController.Login, overrides the
            // route id.
            HttpCookie exhCookie = HttpContext.Request.Cookies.Get("ActorExhibition");
            string ExhidStr = exhCookie != null ? exhCookie["ExhID"] : null;
            if (ExhidStr != null && ExhidStr != "")
            {
                exhid = Convert.ToInt32(ExhidStr);
            }
            
            List<TypeInfo> lv=TypeInfo.GetTypeInfoList("展品",exhid);

            ViewData["TypeInfo"]=lv;
            ViewData["ExhID"] = exhid;
            ViewData["ActorApply"] = new ActorApply();
            return View();
        }
        [System.Web.Mvc.HttpPost]
        public ActionResult Regist(FormCollection fc)
        {

            int ExhID = Convert.ToInt32(fc.Get("ExhID"));
            ActorApply aa = new ActorApply();
            aa.AlyComName = fc.Get("ComName").StringFilterSql();
            aa.AlyComEName = fc.Get("ComEName").StringFilterSql();
            aa.AlyPsnName = fc.Get("Name").StringFilterSql();
            aa.AlyCountry = fc.Get("Country").StringFilterSql();
            // Trim removes only leading and trailing '-', e.g. '-010-1234-' becomes '010-1234'.
            aa.AlyTel = fc.Get("Tel").StringFilterSql().Trim(new char[] {'-'});
            aa.AlyFax = fc.Get("Fax").StringFilterSql().Trim(new char[] { '-' });//去掉前后的-;
            aa.AlyEmail = fc.Get("Email").StringFilterSql();
            aa.AlyWebUrl = fc.Get("WebUrl").StringFilterSql();
            aa.AlyAddress = fc.Get("Address").StringFilterSql();
            aa.AlyZipCode = fc.Get("ZipCode").StringFilterSql();
            aa.AlyPdtType = fc.Get("TypID").StringFilterSql();
            aa.ExhID = ExhID;

            string vC = fc.Get("VC").Trim().ToLower();
            // The code comparison ignores case and surrounding spaces. With no code in the session
            // it always fails.
            if (Session["ValidateCode"] != null && vC == Session["ValidateCode"].ToString().ToLower())
            {
                string sql = string.Format("insert into ActorApply(ExhID,AlyComName,AlyComEName,AlyPsnName,AlyTel,AlyFax,AlyEmail,AlyWebUrl,AlyAddress,AlyZipCode,AlyCountry,AlyPdtType,AlyCreateTime)" +
                    "values({0},'{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}',GetDate())",
                    ExhID, aa.AlyComName, aa.AlyComEName, aa.AlyPsnName, aa.AlyTel, aa.AlyFax, aa.AlyEmail, aa.AlyWebUrl, aa.AlyAddress, aa.AlyZipCode, aa.AlyCountry, aa.AlyPdtType);
                // A positive return from ExecuteSQL counts as success and redirects; zero
                // redisplays the form with the retry message.
                int answer = SqlHelper.ExecuteSQL(sql);
                if (answer > 0)
                {
                    ViewData["Message"] = "报名信息已提交！";
                    return RedirectToAction("RegistSuccess", new { id = ExhID });
                }
                else
                {
                    ViewData["Message"] = "提交失败！请重试！";
                }
            }
            else
            {
                ViewData["Message"] = "验证码错误！";
            }
            // The entered values and the product type list are reloaded, because ViewData from the
            // GET request does not carry over.
            ViewData["ActorApply"] = aa;
            List<TypeInfo> lv=TypeInfo.GetTypeInfoList("展品",ExhID);
            ViewData["TypeInfo"]=lv;
            ViewData["ExhID"] = ExhID;
            return View();
        }
       

        /// <summary>
        /// Writes the code image bytes straight to the response with a JPEG content type instead of
        /// returning a view.
        /// </summary>
        public void ValidateCode(){
            MemoryStream ms = Helper.GetVImageStream();
            //数据流:得到的验证码图片的数据流  
            this.Response.ContentType = "image/Jpeg ";
            this.Response.BinaryWrite(ms.ToArray());
         }

        public ActionResult RegistSuccess(int id) {
            ViewData["ExhID"] = id;
            return View();
        }


    }
}
