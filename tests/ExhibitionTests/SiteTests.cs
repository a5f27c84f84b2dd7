/*
 * Drives the AlleVio web site over HTTP the way a browser would and checks the pages, redirects
 * and database rows that result. Browser wraps one HttpClient whose cookie jar carries the session
 * and saved-login cookies from one request to the next. Redirects are not followed, so a test can
 * read each 302 Location itself. NewExhibitor seeds an exhibition, a company, an actor and a booth
 * through Sql, and LoggedIn builds on it to return a browser that is already signed in. Each test
 * then makes its own browser, or several, to compare a session against no session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using CommonBasic.Data;
using Xunit;
using static ExhibitionTests.TPersonTests;

namespace ExhibitionTests
{
    /// <summary>The web sites as a browser uses them (a cookie jar, no redirects followed); test.sh starts them first.</summary>
    public class SiteTests
    {
        /// <summary>
        /// Base address of the site under test, taken from ALLEVIO_URL when that variable is set
        /// and otherwise from a fixed local address.
        /// </summary>
        public static readonly string AlleVio = Environment.GetEnvironmentVariable("ALLEVIO_URL") ?? "http://127.0.0.1:8081";

        /// <summary>A browser: one cookie jar across requests.</summary>
        public class Browser
        {
            /// <summary>
            /// Made once per Browser so every request goes through the same handler and so the same
            /// cookie jar.
            /// </summary>
            readonly HttpClient client;
            /// <summary>
            /// Public so tests can look at the cookies the site has set.
            /// </summary>
            public readonly CookieContainer Cookies = new CookieContainer();
            public readonly string Site;

            public Browser(string site)
            {
                Site = site;
                // With AllowAutoRedirect off, a 302 comes back as the response itself, which
                // Redirect needs in order to read its Location header.
                client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false });
            }

            public HttpResponseMessage Send(string path, Dictionary<string, string> form = null)
            {
                // A null form means GET; any form, even an empty one, means a POST of its pairs as
                // application/x-www-form-urlencoded. Result blocks until the response arrives.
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
                // OriginalString returns the Location exactly as the server sent it, so the tests
                // compare relative paths such as /Exhibitor.
                return r.Headers.Location.OriginalString;
            }
        }

        /// <summary>
        /// Turns alternating key and value arguments into a form: Form("a", "1", "b", "2") gives
        /// {a=1, b=2}. A repeated key keeps its last value, and an odd count of arguments throws
        /// IndexOutOfRangeException on pairs[i + 1].
        /// </summary>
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
            // When open is true the self-service window runs from yesterday to nine days ahead, so
            // today falls inside it. When open is false it starts five days ahead, so today falls
            // before it. One batch both renames the exhibition and inserts the two window
            // settings.
            Sql("update Exhibition set ExhName=@p1 where ExhID=@p0 insert into Setting(ExhID,SetType,SetKey,SetValue) values (@p0,'自服务设置','自服务开始时间',@p2),(@p0,'自服务设置','自服务结束时间',@p3)",
                exh, "展会" + mark, DateTime.Now.AddDays(open ? -1 : 5).ToString("yyyy-MM-dd"), DateTime.Now.AddDays(9).ToString("yyyy-MM-dd"));
            // The value Sql returns from select @@identity is used as the new company's ID.
            string com = Sql("insert into Company(ComName,ComSysState) values (@p0,'正常') select @@identity", "公司" + mark);
            login = "l" + mark;
            // Every exhibitor gets the password 'pw' and booth code 'A1'. The tests log in with
            // 'pw', and AddEFormPerson is expected to show A1.
            string atr = Sql("insert into Actor(ExhID,ComID,AtrName,AtrLogName,AtrPwd,AtrFiStatus,BthCode,AtrEmail) values (@p0,@p1,@p2,@p3,'pw','签约展商','A1',@p4) select @@identity",
                exh, com, "展商" + mark, login, mark + "@test.cn");
            Sql("insert into Booth(ExhID,AtrID,BthType) values (@p0,@p1,@p2)", exh, atr, boothType);
            return atr;
        }

        /// <summary>A browser logged in as a new exhibitor.</summary>
        public static Browser LoggedIn(string site, out string exh, out string atr)
        {
            string login;
            atr = NewExhibitor(out exh, out login);
            Browser b = new Browser(site);
            // Loads the exhibition's login page before posting, as a browser would, so anything
            // the page sets is already in the cookie jar when the form is posted.
            b.Get("/Login/Login/" + exh);
            Assert.Equal("/Exhibitor", b.Redirect("/Login/Login", Form("LoginName", login, "LoginPassword", "pw", "ExhID", exh)));
            return b;
        }

        [Fact]
        public void IndexPagesShowTheExhibition()
        {
            Browser b = new Browser(AlleVio);
            // Index shows ExhID 1 with no parameter. WebShowIndex echoes the ExhID in the query
            // and shows 0 when there is none.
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
            // An exhibition ID with no row sends the visitor back to the exhibition list.
            Assert.Equal("/Login/SelectExhibition", b.Redirect("/Login/Login/999999"));
            Assert.Contains("name=\"LoginPassword\"", b.Get("/Login/Login/" + exh));
            // A wrong password yields a 200 page carrying the error message rather than a
            // redirect.
            Assert.Contains("登录名或密码错误！", b.Get("/Login/Login", Form("LoginName", login, "LoginPassword", "bad", "ExhID", exh)));
            // Posting ckbSave=on is what makes the later visit to the login page come back with
            // the login name filled in.
            Assert.Equal("/Exhibitor", b.Redirect("/Login/Login", Form("LoginName", login, "LoginPassword", "pw", "ExhID", exh, "ckbSave", "on")));
            Assert.Contains("首页", b.Get("/Exhibitor/Index"));
            Assert.Contains("value=\"" + login + "\"", b.Get("/Login/Login/" + exh));   // remembered login name
        }

        [Fact]
        public void LoginOutsideTheWindowAndRawSpaceBooths()
        {
            string exh, login;
            // open is false, so today is before the window and the login page answers with the
            // out-of-window message.
            NewExhibitor(out exh, out login, "标摊", false);
            Assert.Contains("没有在自服务开放时间内！", new Browser(AlleVio).Get("/Login/Login", Form("LoginName", login, "LoginPassword", "pw", "ExhID", exh)));
            NewExhibitor(out exh, out login, "光地");
            // An exhibitor whose booth type is '光地' lands on /Exhibitor/IndexSS instead of
            // /Exhibitor.
            Assert.Equal("/Exhibitor/IndexSS", new Browser(AlleVio).Redirect("/Login/Login", Form("LoginName", login, "LoginPassword", "pw", "ExhID", exh)));
        }

        [Fact]
        public void RegisterTheEFormContactPerson()
        {
            string exh, atr;
            Browser b = LoggedIn(AlleVio, out exh, out atr);
            string page = b.Get("/Login/AddEFormPerson");
            Assert.Contains("<span id=\"Booth\">A1</span>", page);
            // One POST creates the contact person and also replaces the actor's password with the
            // posted one, as the last assertion checks.
            Assert.Equal("/Exhibitor", b.Redirect("/Login/AddEFormPerson", Form("Password", "new", "Name", "王经理", "Email", "w@test.cn",
                "Rank", "经理", "CountryStr", "中国", "Country", "86", "Tel", "021-1", "Fax", "021-2")));
            // The new person is found through the actor's company and the posted name, because the
            // response carries no ID.
            string psn = Sql("select PsnID from Person where ComID=(select ComID from Actor where AtrID=@p0) and PsnName='王经理'", atr);
            Assert.Equal("联系人,表格联系人", Sql("select PsjType from PersonJoin where PsnID=@p0 and PsjPreExhID=@p1", psn, exh));
            Assert.Equal("1", Sql("select count(*) from PersonJoinProject where PsnID=@p0 and ExhID=@p1 and PjpType=3", psn, exh));
            Assert.Equal("new", Sql("select AtrPwd from Actor where AtrID=@p0", atr));
        }

        [Fact]
        public void LogOutReturnsToTheLoginOfTheExhibition()
        {
            string exh, atr;
            Browser b = LoggedIn(AlleVio, out exh, out atr);
            Assert.Equal("/Login/Login/" + exh, b.Redirect("/Login/LoginOut"));
            // The first logout has already ended the session, yet the redirect still names the
            // exhibition, so it is read from a cookie that stays in this browser's jar.
            Assert.Equal("/Login/Login/" + exh, b.Redirect("/Login/LoginOut"));    // no session: the cookie's exhibition
            // A new browser has neither session nor cookie, so it falls back to the exhibition
            // list.
            Assert.Equal("/Login/SelectExhibition", new Browser(AlleVio).Redirect("/Login/LoginOut"));
        }

        [Fact]
        public void ExhibitorApplication()
        {
            string exh = TPersonJoinTests.NewExhibition();
            Sql("insert into TypeInfo(ExhID,TypType,TypName,TypSysState) values (@p0,'展品','电子元件','正常')", exh);
            Browser b = new Browser(AlleVio);
            Assert.Contains("电子元件", b.Get("/Regist/Regist/" + exh));
            // The code image has to be requested on the same browser before posting, since its
            // session is what the submitted code is checked against.
            HttpResponseMessage image = b.Send("/Regist/ValidateCode");
            byte[] jpeg = image.Content.ReadAsByteArrayAsync().Result;
            // 0xFF 0xD8 is the JPEG start-of-image marker, so these two checks confirm the
            // response is a JPEG.
            Assert.Equal(0xFF, jpeg[0]);
            Assert.Equal(0xD8, jpeg[1]);
            string page = b.Get("/Regist/Regist", Form("ExhID", exh, "ComName", "申请公司", "ComEName", "", "Name", "赵", "Country", "中国", "Tel", "-021-5-",
                "Fax", "", "Email", "", "WebUrl", "", "Address", "", "ZipCode", "", "TypID", "1", "VC", "WRONG"));
            Assert.Contains("验证码错误！", page);
            // After a wrong code the form comes back with the entered company name still filled
            // in.
            Assert.Contains("value=\"申请公司\"", page);
            Assert.Contains("验证码错误！", new Browser(AlleVio).Get("/Regist/Regist", Form("ExhID", exh, "VC", "abcd")));   // no code image loaded
            // Neither failed submission may leave an application row for the exhibition.
            Assert.Equal("0", Sql("select count(*) from ActorApply where ExhID=@p0", exh));
        }
    }
}
