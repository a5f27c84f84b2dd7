/*
 * Calls the registration controller's Regist action directly in the test process, giving it a fake
 * HTTP context whose session is a plain dictionary, so the captcha code can be planted before the
 * call. The result is checked both as the redirect the action returns and as the ActorApply row it
 * writes.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using AlleVio.Controllers;
using CommonBasic.Data;
using Xunit;

namespace ExhibitionTests
{
    /// <summary>Controller actions run in-process where a browser can't know the value (the captcha code kept in Session).</summary>
    public class ControllerTests
    {
        class FakeSession : HttpSessionStateBase
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            /// <summary>
            /// Only the string indexer is overridden. A missing key reads as null instead of
            /// throwing.
            /// </summary>
            public override object this[string name] { get { object v; return values.TryGetValue(name, out v) ? v : null; } set { values[name] = value; } }
        }

        class FakeContext : HttpContextBase
        {
            readonly FakeSession session = new FakeSession();
            public override HttpSessionStateBase Session { get { return session; } }
        }

        [Fact]
        public void ApplicationWithTheRightCodeIsSaved()
        {
            string exh = TPersonJoinTests.NewExhibition();
            RegistController controller = new RegistController();
            // The controller reaches Session through its ControllerContext, so the context must be
            // set before the session write below.
            controller.ControllerContext = new ControllerContext(new FakeContext(), new RouteData(), controller);
            controller.Session["ValidateCode"] = "AB12";
            FormCollection fc = new FormCollection();
            // These fields are present but empty.
            foreach (string f in new[] { "ComEName", "Fax", "Email", "WebUrl", "Address", "ZipCode" }) fc[f] = "";
            // VC is sent in lower case against the stored AB12, so the action must compare codes
            // ignoring case. Tel "-021-5-" comes back below as 021-5, with its outer dashes
            // trimmed.
            fc["ExhID"] = exh; fc["ComName"] = "申请公司"; fc["Name"] = "赵"; fc["Country"] = "中国"; fc["Tel"] = "-021-5-"; fc["TypID"] = "3"; fc["VC"] = "ab12";
            RedirectToRouteResult result = (RedirectToRouteResult)controller.Regist(fc);
            Assert.Equal("RegistSuccess", result.RouteValues["action"]);
            Assert.Equal("021-5", TPersonTests.Sql("select AlyTel from ActorApply where ExhID=@p0 and AlyComName='申请公司'", exh));
        }
    }
}
