using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using CommonBasic.Data;
using Xunit;

namespace ExhibitionTests
{
    /// <summary>The web sites as a browser uses them (a cookie jar, no redirects followed); test.sh starts them first.</summary>
    public class SiteTests
    {
        public static readonly string AlleVio = Environment.GetEnvironmentVariable("ALLEVIO_URL") ?? "http://127.0.0.1:8081";

        /// <summary>A browser: one cookie jar across requests.</summary>
        public class Browser
        {
            readonly HttpClient client;
            public readonly CookieContainer Cookies = new CookieContainer();
            public readonly string Site;

            public Browser(string site)
            {
                Site = site;
                client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false });
            }

            public HttpResponseMessage Send(string path, Dictionary<string, string> form = null)
            {
                return form == null ? client.GetAsync(Site + path).Result : client.PostAsync(Site + path, new FormUrlEncodedContent(form)).Result;
            }

            /// <summary>The page's HTML (a 200 answer is required).</summary>
            public string Get(string path, Dictionary<string, string> form = null)
            {
                HttpResponseMessage r = Send(path, form);
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                return r.Content.ReadAsStringAsync().Result;
            }

            /// <summary>Where the answer redirects to (a redirect is required).</summary>
            public string Redirect(string path, Dictionary<string, string> form = null)
            {
                HttpResponseMessage r = Send(path, form);
                Assert.Equal(HttpStatusCode.Found, r.StatusCode);
                return r.Headers.Location.OriginalString;
            }
        }

        public static Dictionary<string, string> Form(params string[] pairs)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return form;
        }

        /// <summary>An exhibition open for self-service (or not) with an actor whose login is returned; the booth type given.</summary>
        public static string NewExhibitor(out string exh, out string login, string boothType = "标摊", bool open = true)
        {
            exh = TPersonJoinTests.NewExhibition();
            string mark = TPersonTests.Mark();
            SqlHelper.ExecuteSQL("update Exhibition set ExhName='展会" + mark + "' where ExhID=" + exh);
            SqlHelper.ExecuteSQL("insert into Setting(ExhID,SetType,SetKey,SetValue) values (" + exh + ",'自服务设置','自服务开始时间','" + DateTime.Now.AddDays(open ? -1 : 5).ToString("yyyy-MM-dd") + "')");
            SqlHelper.ExecuteSQL("insert into Setting(ExhID,SetType,SetKey,SetValue) values (" + exh + ",'自服务设置','自服务结束时间','" + DateTime.Now.AddDays(open ? 9 : 9).ToString("yyyy-MM-dd") + "')");
            string com = SqlHelper.ExecuteScalar("insert into Company(ComName,ComSysState) values ('公司" + mark + "','正常') select @@identity");
            login = "l" + mark;
            string atr = SqlHelper.ExecuteScalar("insert into Actor(ExhID,ComID,AtrName,AtrLogName,AtrPwd,AtrFiStatus,BthCode,AtrEmail) values (" + exh + "," + com + ",'展商" + mark + "','" + login + "','pw','签约展商','A1','" + mark + "@test.cn') select @@identity");
            SqlHelper.ExecuteSQL("insert into Booth(ExhID,AtrID,BthType) values (" + exh + "," + atr + ",'" + boothType + "')");
            return atr;
        }

        /// <summary>A browser logged in as a new exhibitor.</summary>
        public static Browser LoggedIn(string site, out string exh, out string atr)
        {
            string login;
            atr = NewExhibitor(out exh, out login);
            Browser b = new Browser(site);
            b.Get("/Login/Login/" + exh);
            Assert.Equal("/Exhibitor", b.Redirect("/Login/Login", Form("LoginName", login, "LoginPassword", "pw", "ExhID", exh)));
            return b;
        }

        [Fact]
        public void IndexPagesShowTheExhibition()
        {
            Browser b = new Browser(AlleVio);
            Assert.Contains("<span id=\"ExhID\">1</span>", b.Get("/Index/Index"));
            Assert.Contains("<span id=\"ExhID\">7</span>", b.Get("/Index/WebShowIndex?ExhID=7"));
            Assert.Contains("<span id=\"ExhID\">0</span>", b.Get("/Index/WebShowIndex"));
        }

        [Fact]
        public void ChooseExhibitionAndLogIn()
        {
            string exh, login;
            NewExhibitor(out exh, out login);
            Browser b = new Browser(AlleVio);
            Assert.Contains("/Login/Login/" + exh, b.Get("/Login/SelectExhibition"));
            Assert.Equal("/Login/SelectExhibition", b.Redirect("/Login/Login/999999"));
            Assert.Contains("name=\"LoginPassword\"", b.Get("/Login/Login/" + exh));
            Assert.Contains("登录名或密码错误！", b.Get("/Login/Login", Form("LoginName", login, "LoginPassword", "bad", "ExhID", exh)));
            Assert.Equal("/Exhibitor", b.Redirect("/Login/Login", Form("LoginName", login, "LoginPassword", "pw", "ExhID", exh, "ckbSave", "on")));
            Assert.Contains("首页", b.Get("/Exhibitor/Index"));
            Assert.Contains("value=\"" + login + "\"", b.Get("/Login/Login/" + exh));   // remembered login name
        }

        [Fact]
        public void LoginOutsideTheWindowAndRawSpaceBooths()
        {
            string exh, login;
            NewExhibitor(out exh, out login, "标摊", false);
            Assert.Contains("没有在自服务开放时间内！", new Browser(AlleVio).Get("/Login/Login", Form("LoginName", login, "LoginPassword", "pw", "ExhID", exh)));
            NewExhibitor(out exh, out login, "光地");
            Assert.Equal("/Exhibitor/IndexSS", new Browser(AlleVio).Redirect("/Login/Login", Form("LoginName", login, "LoginPassword", "pw", "ExhID", exh)));
        }

        [Fact]
        public void RegisterTheEFormContactPerson()
        {
            string exh, atr;
            Browser b = LoggedIn(AlleVio, out exh, out atr);
            string page = b.Get("/Login/AddEFormPerson");
            Assert.Contains("<span id=\"Booth\">A1</span>", page);
            Assert.Equal("/Exhibitor", b.Redirect("/Login/AddEFormPerson", Form("Password", "new", "Name", "王经理", "Email", "w@test.cn",
                "Rank", "经理", "CountryStr", "中国", "Country", "86", "Tel", "021-1", "Fax", "021-2")));
            string com = SqlHelper.ExecuteScalar("select ComID from Actor where AtrID=" + atr);
            string psn = SqlHelper.ExecuteScalar("select PsnID from Person where ComID=" + com + " and PsnName='王经理'");
            Assert.Equal("联系人,表格联系人", SqlHelper.ExecuteScalar("select PsjType from PersonJoin where PsnID=" + psn + " and PsjPreExhID=" + exh));
            Assert.Equal("1", SqlHelper.ExecuteScalar("select count(*) from PersonJoinProject where PsnID=" + psn + " and ExhID=" + exh + " and PjpType=3"));
            Assert.Equal("new", SqlHelper.ExecuteScalar("select AtrPwd from Actor where AtrID=" + atr));
        }

        [Fact]
        public void LogOutReturnsToTheLoginOfTheExhibition()
        {
            string exh, atr;
            Browser b = LoggedIn(AlleVio, out exh, out atr);
            Assert.Equal("/Login/Login/" + exh, b.Redirect("/Login/LoginOut"));
            Assert.Equal("/Login/Login/" + exh, b.Redirect("/Login/LoginOut"));    // no session: the cookie's exhibition
            Assert.Equal("/Login/SelectExhibition", new Browser(AlleVio).Redirect("/Login/LoginOut"));
        }

        [Fact]
        public void ExhibitorApplication()
        {
            string exh = TPersonJoinTests.NewExhibition();
            SqlHelper.ExecuteSQL("insert into TypeInfo(ExhID,TypType,TypName,TypSysState) values (" + exh + ",'展品','电子元件','正常')");
            Browser b = new Browser(AlleVio);
            Assert.Contains("电子元件", b.Get("/Regist/Regist/" + exh));
            HttpResponseMessage image = b.Send("/Regist/ValidateCode");
            byte[] jpeg = image.Content.ReadAsByteArrayAsync().Result;
            Assert.Equal(0xFF, jpeg[0]);
            Assert.Equal(0xD8, jpeg[1]);
            string page = b.Get("/Regist/Regist", Form("ExhID", exh, "ComName", "申请公司", "ComEName", "", "Name", "赵", "Country", "中国", "Tel", "-021-5-",
                "Fax", "", "Email", "", "WebUrl", "", "Address", "", "ZipCode", "", "TypID", "1", "VC", "WRONG"));
            Assert.Contains("验证码错误！", page);
            Assert.Contains("value=\"申请公司\"", page);
            Assert.Equal("0", SqlHelper.ExecuteScalar("select count(*) from ActorApply where ExhID=" + exh));
        }
    }
}
