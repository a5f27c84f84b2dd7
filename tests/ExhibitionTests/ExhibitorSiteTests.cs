/*
 * Books services, manages badges and views meetings on the main site's exhibitor pages, each test
 * logged in as a new exhibitor of a new exhibition. NewService and Deadline set up an exhibition's
 * services and booking deadlines directly in the database, and the second site's tests reuse both.
 * Bookings are posted as an OrderStr form value and checked through OrderDetail rows, which Orders
 * counts per exhibition and company.
 */
using System;
using CommonBasic.Data;
using Xunit;
using static ExhibitionTests.TPersonTests;
using Browser = ExhibitionTests.SiteTests.Browser;

namespace ExhibitionTests
{
    /// <summary>The exhibitor's service bookings, badges and meetings, logged in as an exhibitor of a new exhibition.</summary>
    public class ExhibitorSiteTests
    {
        /// <summary>A bookable service of the exhibition, of the type named; returns its SrjID.</summary>
        public static string NewService(string exh, string type, string name, int price)
        {
            // Looks up the service type by name within this exhibition.
            string typ = Sql("select TypID from TypeInfo where ExhID=@p0 and TypName=@p1", exh, type);
            // The type is created only when Sql returns an empty string, so services of one type
            // share one TypeInfo row; select @@identity in the same batch returns the new TypID.
            if (typ == "") typ = Sql("insert into TypeInfo(ExhID,TypName,TypType,TypSysState) values (@p0,@p1,'服务','正常') select @@identity", exh, type);
            // The service is inserted as 正常 with SrjIfShow 1, and the price goes in as text. The
            // batch returns the new SrjID.
            return Sql("insert into ServiceJoin(ExhID,TypID,SrjName,SrjSalePrice,SrjSysState,SrjIfShow,SrjUnit) values (@p0,@p1,@p2,@p3,'正常','1','个') select @@identity", exh, typ, name, price.ToString());
        }

        public static void Deadline(string exh, string type, int days)
        {
            // Each call adds a Setting row keyed by the type's name instead of updating one. days
            // counts from today, so -1 means yesterday and 3 means three days ahead.
            Sql("insert into Setting(ExhID,SetType,SetKey,SetValue) values (@p0,'服务截止日期',@p1,@p2)", exh, type, DateTime.Now.AddDays(days).ToString("yyyy-MM-dd"));
        }

        static string Orders(string exh, string atr)
        {
            // Counts bookings by the actor's company rather than by actor, within this exhibition.
            return Sql("select count(*) from OrderDetail where ExhID=@p0 and ComID=(select ComID from Actor where AtrID=@p1)", exh, atr);
        }

        [Fact]
        public void BookSponsorshipUntilTheDeadline()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            // Both services share one type, so the single deadline set three days ahead covers
            // both.
            string gold = NewService(exh, "赞助机会", "金牌赞助", 1000), badge = NewService(exh, "赞助机会", "胸卡赞助", 300);
            Deadline(exh, "赞助机会", 3);
            Assert.Contains("金牌赞助", b.Get("/Exhibitor/ServiceBookAdvertisement1"));
            // Two entries in one post: 1 gold for 1000 and 2 badge for 600.
            Assert.Contains("保存成功！", b.Get("/Exhibitor/ServiceBookAdvertisement1", SiteTests.Form("OrderStr", gold + ":1:1000;" + badge + ":2:600;")));
            Assert.Equal("2", Orders(exh, atr));
            // The booking also leaves a message for the actor, naming each item with its count.
            Assert.Contains("预定了 1 个 金牌赞助，2 个 胸卡赞助。", Sql("select MsgContent from Message where AtrID=@p0", atr));
            // Posting only badge, 3 for 900, replaces the whole earlier booking. The gold row
            // goes, leaving one row with count 3 and total 900.
            b.Get("/Exhibitor/ServiceBookAdvertisement1", SiteTests.Form("OrderStr", badge + ":3:900;"));
            Assert.Equal("1", Orders(exh, atr));
            Assert.Equal("3|900", Sql("select cast(OddNum as varchar)+'|'+OddTotalPrice from OrderDetail where OddSourceID=@p0", badge));

            // Moves every service deadline of this exhibition to yesterday, because the update
            // matches on ExhID and SetType alone.
            Sql("update Setting set SetValue=@p0 where ExhID=@p1 and SetType='服务截止日期'", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), exh);
            // The refused booking leaves the single earlier row in place.
            Assert.Contains("这个服务的截止日期已过", b.Get("/Exhibitor/ServiceBookAdvertisement1", SiteTests.Form("OrderStr", gold + ":1:1000;")));
            Assert.Equal("1", Orders(exh, atr));
        }

        [Fact]
        public void PromotionPackageAndAdvertisingPages()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            // The package and the advertising are booked on two different pages, and both rows
            // count toward the same company, for a total of 2.
            string pack = NewService(exh, "2014宠物新风尚新品推广方案", "新品套餐", 500), ad = NewService(exh, "刊物及电子广告", "会刊内页", 800);
            Assert.Contains("新品套餐", b.Get("/Exhibitor/ServiceBookAdvertisement2"));
            Assert.Contains("保存成功！", b.Get("/Exhibitor/ServiceBookAdvertisement2", SiteTests.Form("OrderStr", pack + ":1:500;")));
            Assert.Contains("会刊内页", b.Get("/Exhibitor/ServiceBookAdvertisement3"));
            Assert.Contains("保存成功！", b.Get("/Exhibitor/ServiceBookAdvertisement3", SiteTests.Form("OrderStr", ad + ":2:1600;")));
            Assert.Equal("2", Orders(exh, atr));
        }

        [Fact]
        public void BookListAndDeleteTechnicalStaff()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            string tech = NewService(exh, "技术人力", "电工", 200);
            // Before anything is booked, the list page redirects to the booking form.
            Assert.Equal("/Exhibitor/ServiceBookTechnology", b.Redirect("/Exhibitor/ServiceBookTechnologyList"));
            Assert.Contains("电工", b.Get("/Exhibitor/ServiceBookTechnology"));
            // Books 2 electricians for 400, from 09:00 to 17:00; the end time is read back below.
            Assert.Equal("/Exhibitor/ServiceBookTechnologyList", b.Redirect("/Exhibitor/ServiceBookTechnology",
                SiteTests.Form("OrderStr", tech + ":2:400:2014-05-01 09:00:00:2014-05-01 17:00:00;")));
            string list = b.Get("/Exhibitor/ServiceBookTechnologyList");
            Assert.Contains("电工", list);
            string odd = Sql("select OddID from OrderDetail where OddSourceID=@p0", tech);
            // convert with style 120 formats the value as yyyy-mm-dd hh:mi:ss, so the stored end
            // time is compared to the second.
            Assert.Equal("2014-05-01 17:00:00", Sql("select convert(varchar(19),OddWorkEDate,120) from OrderDetail where OddID=@p0", odd));
            // Type Add on the list goes to the booking form even while bookings exist.
            Assert.Equal("/Exhibitor/ServiceBookTechnology", b.Redirect("/Exhibitor/ServiceBookTechnologyList", SiteTests.Form("Type", "Add")));
            // Deleting by OddID removes the only booking, so the company's count drops to 0.
            Assert.Contains("删除成功！", b.Get("/Exhibitor/ServiceBookTechnologyList", SiteTests.Form("Type", "Del", "ID", odd)));
            Assert.Equal("0", Orders(exh, atr));
        }

        [Fact]
        public void BookAndListInterpreters()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            string tr = NewService(exh, "翻译人员", "英语翻译", 600);
            Assert.Equal("/Exhibitor/ServiceBookInterpreterList", b.Redirect("/Exhibitor/ServiceBookInterpreter",
                SiteTests.Form("OrderStr", tr + ":1:600:2014-05-02 09:00:00:2014-05-02 12:00:00;")));
            Assert.Contains("英语翻译", b.Get("/Exhibitor/ServiceBookInterpreterList"));
        }

        [Fact]
        public void GreenChannelAndAdministrationCostPagesOpen()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            Assert.Contains("绿色通道", b.Get("/Exhibitor/GreenStepAisa"));
            Assert.Contains("管理费", b.Get("/Exhibitor/ServiceAdministrationCost"));
        }

        [Fact]
        public void ExhibitorBadges()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            // @p1 is the actor. The booth area and badge allowance set here are what the page must
            // show, along with the inserted badge holder.
            Sql("update Booth set BthArea=18,BthCardNum=4 where AtrID=@p1 insert into Ticket(ExhID,AtrID,TktName,TktType,TktSysState) values (@p0,@p1,'持证人甲','参展证','正常')", exh, atr);
            string page = b.Get("/Exhibitor/ExhiActorCard");
            Assert.Contains("持证人甲", page);
            Assert.Contains("<span id=\"Area\">18</span>", page);
            Assert.Contains("<span id=\"ActorCardNum\">4</span>", page);
        }

        [Fact]
        public void MeetingsWithOneVisitor()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(SiteTests.AlleVio, out exh, out atr);
            string com = Sql("select ComID from Actor where AtrID=@p0", atr);
            string visitor = TPersonTests.NewPerson(TPersonTests.Mark(), "访客乙");
            // The ticket stands for one of the exhibitor's staff, and its new TktID is used as a
            // meeting person.
            string tkt = Sql("insert into Ticket(ExhID,AtrID,TktName,TktType,TktSysState) values (@p0,@p1,'销售丙','参展证','正常') select @@identity", exh, atr);
            // Two meetings in opposite directions. In the first, the company is ComID, the ticket
            // is MmiPersonID and the visitor is invited. In the second, the company is InviteComID
            // and the two persons swap places. The page must label each direction differently.
            Sql("insert into MatchMakingInfo(ExhID,ComID,MmiPersonID,MmiInvitePersonID,MmiSysState,MmiBTime,MmiInviteArea) values (@p0,@p1,@p2,@p3,'确认','2014-05-01 10:00','A1')"
                + " insert into MatchMakingInfo(ExhID,InviteComID,MmiPersonID,MmiInvitePersonID,MmiSysState,MmiBTime) values (@p0,@p1,@p3,@p2,'确认','2014-05-02 10:00')", exh, com, tkt, visitor);
            // The visitor's ID in the path selects the meetings shown.
            string page = b.Get("/Exhibitor/ShowMeetingInfo/" + visitor);
            Assert.Contains("<td>预约</td>", page);
            Assert.Contains("<td>被预约</td>", page);
            Assert.Contains("访客乙", page);
            Assert.Contains("销售丙", page);
        }
    }
}
