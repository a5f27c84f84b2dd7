/*
 * Tests the main site's invitation pages, logged in as an exhibitor, and its public exhibitor and
 * product pages, opened without a login. Invitees are added through the edit form, and sent mail
 * is found as .eml files in the site's DataFile/Mail folder. Data for the public pages is inserted
 * directly through ShowActor, so that the pages' ordering, filtering and search can be checked.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using CommonBasic.Data;
using Xunit;
using static ExhibitionTests.TPersonTests;
using Browser = ExhibitionTests.SiteTests.Browser;

namespace ExhibitionTests
{
    /// <summary>AlleVio's invitations (logged in as an exhibitor) and the public exhibitor and product show.</summary>
    public class InvitationSiteTests
    {
        /// <summary>The AlleVio site's folder, where its data folder lies.</summary>
        static readonly string SiteFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../AlleVio"));

        /// <summary>
        /// Posts the edit form with Type Add and an empty ImeID, and each add must redirect back to
        /// the list.
        /// </summary>
        static void AddInvitee(Browser b, string name, string email, string gender = "Mr.")
        {
            Assert.Equal("/Invitation/EmailInvitation", b.Redirect("/Invitation/EmailInvitationEdit",
                SiteTests.Form("Type", "Add", "ImeID", "", "ImeName", name, "ImeGender", gender, "ImeComName", "某公司", "ImeTel", "1", "ImeEmail", email)));
        }

        /// <summary>
        /// Counts the mail files whose text contains the given string, and a missing folder counts
        /// as none. Addresses carry Mark so files from earlier runs don't match.
        /// </summary>
        static int MailsTo(string email)
        {
            string folder = Path.Combine(SiteFolder, "DataFile", "Mail");
            // Each file is read in full, and a file is counted once however often the text appears
            // in it.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.eml").Count(f => File.ReadAllText(f).Contains(email)) : 0;
        }

        [Fact]
        public void EmailInvitationsListSearchAndSend()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            string mark = TPersonTests.Mark();
            // Eleven invitees spread over two pages.
            for (int i = 0; i < 11; i++) AddInvitee(b, "客" + i, mark + i + "@test.cn");
            string list = b.Get("/Invitation/EmailInvitation");
            Assert.Contains("<span id=\"TotalNum\">11</span>", list);
            // The list reports 11 in all, and page 2 holds a single ImeIDs checkbox, so a page
            // holds ten.
            Assert.Single(b.Get("/Invitation/EmailInvitation", SiteTests.Form("page", "2")).Split(new[] { "name=\"ImeIDs\"" }, StringSplitOptions.None).Skip(1));
            // ids come in ImeID order, so ids[0] and ids[1] are the first two invitees added.
            string[] ids = Table("select ImeID from InviteMessage where ImeSourceID=@p0 order by ImeID", atr).Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToArray();
            // Sending the first two writes one mail each and none for the third.
            Assert.Contains("成功发送电子邀请函！", b.Get("/Invitation/EmailInvitation", SiteTests.Form("Type", "Send", "ImeIDs", ids[0] + "," + ids[1])));
            Assert.Equal(1, MailsTo(mark + "0@test.cn"));
            Assert.Equal(1, MailsTo(mark + "1@test.cn"));
            Assert.Equal(0, MailsTo(mark + "2@test.cn"));
            // Both mails carry the exhibitor's own AtrEmail as Reply-To.
            Assert.Equal(2, MailsTo("Reply-To: " + Sql("select AtrEmail from Actor where AtrID=@p0", atr)));
            // Each invitee that was sent gets ImeSendCount 1.
            Assert.Equal("2", Sql("select count(*) from InviteMessage where ImeSourceID=@p0 and ImeSendCount=1", atr));
            string last = b.Get("/Invitation/EmailInvitation", SiteTests.Form("page", "2"));    // the sent ones come first, as SQL Server sorts NULLs
            Assert.DoesNotContain(mark + "0@", last);
            Assert.DoesNotContain(mark + "1@", last);
            // The search below still finds only 2 sent, so this empty Send mailed nothing more.
            b.Get("/Invitation/EmailInvitation", SiteTests.Form("Type", "Send"));     // none selected: the list again
            string sent = b.Get("/Invitation/EmailInvitation", SiteTests.Form("Type", "Search", "SendStatus", "已发送", "txtName", ""));
            Assert.Contains("<span id=\"TotalNum\">2</span>", sent);
            // 客10 is the only name containing that text, so the search totals 1.
            Assert.Contains("<span id=\"TotalNum\">1</span>", b.Get("/Invitation/EmailInvitation", SiteTests.Form("Type", "Search", "SendStatus", "所有", "txtName", "客10")));
        }

        [Fact]
        public void AddAndEditOneInvitee()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            AddInvitee(b, "孙女士", "sun@test.cn", "Ms.");
            string id = Sql("select ImeID from InviteMessage where ImeSourceID=@p0", atr);
            // The form's Ms. is stored as 女士, and further down Mr. is stored as 先生.
            Assert.Equal("女士", Sql("select ImeGender from InviteMessage where ImeID=@p0", id));
            Assert.Contains("value=\"孙女士\"", b.Get("/Invitation/EmailInvitationEdit?Type=Edit&ImeID=" + id));
            Assert.Equal("/Invitation/EmailInvitation", b.Redirect("/Invitation/EmailInvitationEdit",
                SiteTests.Form("Type", "Edit", "ImeID", id, "ImeName", "孙先生", "ImeGender", "Mr.", "ImeComName", "", "ImeTel", "", "ImeEmail", "sun@test.cn")));
            Assert.Equal("先生", Sql("select ImeGender from InviteMessage where ImeID=@p0", id));
            string exh2, atr2;
            Browser other = SiteTests.LoggedIn(SiteTests.AlleVio, out exh2, out atr2);     // another exhibitor meets none of it
            // Another exhibitor who opens this invitee's edit page is sent back to the list.
            Assert.Equal("/Invitation/EmailInvitation", other.Redirect("/Invitation/EmailInvitationEdit?Type=Edit&ImeID=" + id));
            // Neither this edit nor the send below has any effect, as the check shows: the name
            // stays 孙先生 and the send count 0.
            other.Redirect("/Invitation/EmailInvitationEdit", SiteTests.Form("Type", "Edit", "ImeID", id, "ImeName", "钱", "ImeGender", "", "ImeComName", "", "ImeTel", "", "ImeEmail", ""));
            other.Get("/Invitation/EmailInvitation", SiteTests.Form("Type", "Send", "ImeIDs", id));
            Assert.Equal("孙先生|0", Sql("select ImeName+'|'+cast(ImeSendCount as varchar) from InviteMessage where ImeID=@p0", id));
            Assert.Contains("FileExhibitorBadges", b.Get("/Invitation/EmailInvitationImport"));
            MultipartFormDataContent upload = new MultipartFormDataContent();
            // The upload is 512 zero bytes named as an .xls file.
            upload.Add(new ByteArrayContent(new byte[512]), "FileExhibitorBadges", "invitees.xls");
            // A separate HttpClient shares the browser's cookie container, so the upload runs in
            // the logged-in session; its response is not checked.
            new HttpClient(new HttpClientHandler { CookieContainer = b.Cookies }).PostAsync(b.Site + "/Invitation/EmailInvitationImport", upload).Wait();
            // Three requests a second apart.
            for (int i = 0; i < 3; i++, System.Threading.Thread.Sleep(1000))
                b.Get("/Login/SelectExhibition");       // reading needs Windows' OleDb; the site keeps serving
        }

        [Fact]
        public void QRCodeInvitationAndWeChatCode()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            foreach (string page in new[] { "/Invitation/InviteTicket", "/Invitation/WechatInvitation" })
            {
                string html = b.Get(page);
                // Takes the first src attribute on the page as the code image's URL, so the page
                // must contain one.
                string src = html.Substring(html.IndexOf("src=\"") + 5);
                src = src.Substring(0, src.IndexOf('"'));
                // The image must decode as a picture wider than 100 pixels.
                byte[] png = b.Send(src).Content.ReadAsByteArrayAsync().Result;
                using (Image image = Image.FromStream(new MemoryStream(png)))
                    Assert.True(image.Width > 100);
            }
        }

        /// <summary>A signed exhibitor of the exhibition with products shown on the web; returns AtrID.</summary>
        static string ShowActor(string exh, string name, string booth, string typ, params string[] products)
        {
            // Creates a new company, a signed actor at the given booth, its catalog entry and a
            // link to the type; ClgPdtType holds the type ID followed by a semicolon.
            string com = Sql("insert into Company(ComName) values (@p0) select @@identity", name);
            string atr = Sql("insert into Actor(ExhID,ComID,AtrName,BthCode,AtrFiStatus) values (@p0,@p1,@p2,@p3,'签约展商') select @@identity", exh, com, name, booth);
            Sql("insert into Catalog(ExhID,ComID,ClgPdtKey,ClgIntro,ClgPdtType) values (@p0,@p1,@p2,'简介',@p3) insert into CompanySort(ComID,TypID) values (@p1,@p4)", exh, com, name + "关键字", typ + ";", typ);
            // Product i gets the creation date 2014-0(i+1)-01, so for 猫粮 then 狗粮 that is January
            // then February.
            for (int i = 0; i < products.Length; i++)
                Sql("insert into Product(ExhID,ComID,TypID,PdtName,PdtIfWeb,PdtIfrec,PdtCreateTime) values (@p0,@p1,@p2,@p3,1,0,@p4)", exh, com, typ, products[i], "2014-0" + (i + 1) + "-01");
            return atr;
        }

        [Fact]
        public void ProductShowByPopularityNewestTypeAndName()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string food = Sql("insert into TypeInfo(ExhID,TypType,TypName,TypSysState) values (@p0,'展品','食品','正常') select @@identity", exh);
            string toy = Sql("insert into TypeInfo(ExhID,TypType,TypName,TypSysState) values (@p0,'展品','玩具','正常') select @@identity", exh);
            ShowActor(exh, "甲公司", "A1", food, "猫粮", "狗粮");
            ShowActor(exh, "乙公司", "B2", toy, "逗猫棒");
            // 狗粮 gets a BodyProduct row, which puts it ahead in the popularity order, and 逗猫棒
            // becomes the newest, in June.
            Sql("insert into BodyProduct(ExhID,ComID,BypRevid) select ExhID,ComID,ID from Product where ExhID=@p0 and PdtName='狗粮'"
                + " update Product set PdtCreateTime='2014-06-01' where ExhID=@p0 and PdtName='逗猫棒'", exh);
            // A new Browser with no login, since the show pages are public.
            Browser b = new Browser(SiteTests.AlleVio);
            string url = "/WebShow/ProductList?ExhID=" + exh;
            string all = b.Get(url);
            // June, February and January give the order 逗猫棒, 狗粮, 猫粮.
            Assert.True(all.IndexOf("逗猫棒") < all.IndexOf("狗粮") && all.IndexOf("狗粮") < all.IndexOf("猫粮"));   // newest first
            string popular = b.Get(url, SiteTests.Form("OrderType", "0"));
            Assert.True(popular.IndexOf("狗粮") < popular.IndexOf("逗猫棒"));
            // SelectType limits the list to the food type, so the toy product drops out.
            string foods = b.Get(url, SiteTests.Form("OrderType", "3", "SelectType", food, "ChangeType", "New"));
            Assert.Contains("猫粮", foods);
            Assert.DoesNotContain("逗猫棒", foods);
            // The name search 狗 matches only 狗粮.
            Assert.Contains("<span id=\"TotalNum\">1</span>", b.Get(url, SiteTests.Form("OrderType", "3", "PdtName", "狗")));
        }

        [Fact]
        public void ExhibitorDirectoryAndDetail()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string food = Sql("insert into TypeInfo(ExhID,TypType,TypName,TypSysState) values (@p0,'展品','食品','正常') select @@identity", exh);
            string a = ShowActor(exh, "甲公司", "A1", food, "猫粮");
            // 乙公司 has no products but is still listed in the directory.
            ShowActor(exh, "乙公司", "B2", food);
            Browser b = new Browser(SiteTests.AlleVio);
            string list = b.Get("/WebShow/ActorList/" + exh);
            Assert.Contains("甲公司关键字", list);
            Assert.Contains("乙公司", list);
            Assert.Contains(">食品</option>", list);     // a type of no parent
            // Code A matches only booth A1, and Key 关键 matches the catalog keyword, so only 甲公司 is
            // found.
            string found = b.Get("/WebShow/ActorList", SiteTests.Form("page", "1", "ExhID", exh, "Code", "A", "Name", "", "TypeList", food, "Key", "关键"));
            Assert.Contains("甲公司", found);
            Assert.DoesNotContain("乙公司", found);
            // The detail page, opened by AtrID, shows the company's type name and its product.
            string info = b.Get("/WebShow/ActorInfo/" + a);
            Assert.Contains("<span id=\"TypeName\">食品</span>", info);
            Assert.Contains("猫粮", info);
        }
    }
}
