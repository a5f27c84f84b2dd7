/*
 * Runs the second site's exhibitor pages end to end over HTTP. Each test logs in as a fresh
 * exhibitor through SiteTests.LoggedIn, which fills exh and atr, then drives pages with a Browser
 * and checks both the returned HTML and the rows the pages leave behind, read through Sql.
 * Services to book are inserted straight into the database with ExhibitorSiteTests.NewService, and
 * deadlines are set with ExhibitorSiteTests.Deadline, so the pages and the helpers work on the
 * same database. Tests share nothing but that database, since each makes its own exhibitor.
 */
using System;
using CommonBasic.Data;
using Xunit;
using static ExhibitionTests.TPersonTests;
using Browser = ExhibitionTests.SiteTests.Browser;

namespace ExhibitionTests
{
    /// <summary>The AlsaVik site: its start, its login (AlleVio's) and its exhibitor pages.</summary>
    public class AlsaVikSiteTests
    {
        /// <summary>
        /// Read once for the whole run. When the environment variable is unset, the tests fall back
        /// to a fixed local port, so the site must already be serving there.
        /// </summary>
        public static readonly string AlsaVik = Environment.GetEnvironmentVariable("ALSAVIK_URL") ?? "http://127.0.0.1:8082";

        [Fact]
        public void StartsLogsInAndShowsItsHomePage()
        {
            string exh, atr;
            // LoggedIn fills exh and atr, which later SQL uses as the ExhID and AtrID values of
            // this login.
            Browser b = SiteTests.LoggedIn(AlsaVik, out exh, out atr);
            string home = b.Get("/Exhibitor/Index");
            Assert.Contains("ExhiActorCard", home);
            Assert.DoesNotContain("GreenStepAisa", home);
            // Logging out redirects to the login page with this exhibition's ID as its last path
            // segment.
            Assert.Equal("/Login/Login/" + exh, b.Redirect("/Login/LoginOut"));
        }

        [Fact]
        public void PromotionPackageAndAdvertisingBookingsUntilTheDeadline()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(AlsaVik, out exh, out atr);
            // NewService returns the new SrjID, and that is the ID OrderStr entries refer to.
            string pack = ExhibitorSiteTests.NewService(exh, "2014宠物新风尚新品推广方案", "新品套餐", 500);
            string ad = ExhibitorSiteTests.NewService(exh, "刊物及电子广告", "会刊封底", 900);
            Assert.Contains("新品套餐", b.Get("/Exhibitor/ServiceBookAdvertisement2"));
            // OrderStr is a semicolon-ended list of ID:count:total entries; this one books 1 of
            // pack for 500.
            Assert.Contains("保存成功！", b.Get("/Exhibitor/ServiceBookAdvertisement2", SiteTests.Form("OrderStr", pack + ":1:500;")));
            // Saving pack again with 2 for 1000 changes the earlier booking, so the OrderDetail
            // row for pack reads OddNum 2 afterwards.
            Assert.Contains("保存成功！", b.Get("/Exhibitor/ServiceBookAdvertisement2", SiteTests.Form("OrderStr", pack + ":2:1000;")));
            Assert.Equal("2", Sql("select OddNum from OrderDetail where OddSourceID=@p0", pack));
            // Only the advertising type's deadline moves to yesterday, because deadlines are keyed
            // by type name and the package has a type of its own.
            ExhibitorSiteTests.Deadline(exh, "刊物及电子广告", -1);
            // The past deadline must both return the refusal message and leave no OrderDetail row
            // for ad.
            Assert.Contains("这个服务的截止日期已过", b.Get("/Exhibitor/ServiceBookAdvertisement3", SiteTests.Form("OrderStr", ad + ":1:900;")));
            Assert.Equal("0", Sql("select count(*) from OrderDetail where OddSourceID=@p0", ad));
        }

        [Fact]
        public void TechnicalStaffAndInterpreters()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(AlsaVik, out exh, out atr);
            string tech = ExhibitorSiteTests.NewService(exh, "技术人力", "水工", 150);
            string tr = ExhibitorSiteTests.NewService(exh, "翻译人员", "日语翻译", 700);
            // Before anything is booked, the list page sends the exhibitor on to the booking form.
            Assert.Equal("/Exhibitor/ServiceBookTechnology", b.Redirect("/Exhibitor/ServiceBookTechnologyList"));
            // Staff entries add a start and an end time after the total, here 1 for 150 from 09:00
            // to 12:00 on one day. A successful save redirects to the list.
            Assert.Equal("/Exhibitor/ServiceBookTechnologyList", b.Redirect("/Exhibitor/ServiceBookTechnology",
                SiteTests.Form("OrderStr", tech + ":1:150:2014-05-01 09:00:00:2014-05-01 12:00:00;")));
            // The row's OddID is the ID that the list page's Del form takes.
            string odd = Sql("select OddID from OrderDetail where OddSourceID=@p0", tech);
            Assert.Contains("删除成功！", b.Get("/Exhibitor/ServiceBookTechnologyList", SiteTests.Form("Type", "Del", "ID", odd)));
            Assert.Equal("/Exhibitor/ServiceBookInterpreterList", b.Redirect("/Exhibitor/ServiceBookInterpreter",
                SiteTests.Form("OrderStr", tr + ":1:700:2014-05-02 09:00:00:2014-05-02 18:00:00;")));
            Assert.Contains("日语翻译", b.Get("/Exhibitor/ServiceBookInterpreterList"));
            Assert.Contains("管理费", b.Get("/Exhibitor/ServiceAdministrationCost"));
        }

        [Fact]
        public void ManageBadges()
        {
            string exh, atr;
            Browser b = SiteTests.LoggedIn(AlsaVik, out exh, out atr);
            // Adding a badge creates a Ticket row for the logged-in actor. Its TktID is then read
            // by AtrID alone, which relies on this new actor having just this one ticket.
            Assert.Contains("保存成功！", b.Get("/Exhibitor/ExhiActorCard", SiteTests.Form("Type", "Add", "Name", "持证人甲", "Rank", "经理", "ComName", "某公司")));
            string tkt = Sql("select TktID from Ticket where AtrID=@p0", atr);
            // Modify keeps the same TktID and renames it, and the page then shows the new name as
            // an input value.
            Assert.Contains("保存成功！", b.Get("/Exhibitor/ExhiActorCard", SiteTests.Form("Type", "Modify", "ID", tkt, "Name", "持证人乙", "Rank", "经理", "ComName", "某公司")));
            Assert.Contains("value=\"持证人乙\"", b.Get("/Exhibitor/ExhiActorCard"));
            // meeting holds the parameters @p0 to @p3 shared by both SQL batches below: the
            // exhibition, the actor's ComID, the ticket as meeting person, and a second, new
            // exhibition.
            object[] meeting = { exh, Sql("select ComID from Actor where AtrID=@p0", atr), tkt, TPersonJoinTests.NewExhibition() };
            Sql("insert into MatchMakingInfo(ExhID,ComID,MmiPersonID,MmiSysState) values (@p0,@p1,@p2,'确认')", meeting);
            // A confirmed meeting for this ticket in this exhibition blocks deleting the badge.
            Assert.Contains("该人员已有预约", b.Get("/Exhibitor/ExhiActorCard", SiteTests.Form("Type", "Delete", "ID", tkt, "Name", "", "Rank", "", "ComName", "")));
            // The meeting here is cancelled, and the new one in the other exhibition names the
            // ticket ID only as MmiInvitePersonID, so neither may block the delete below.
            Sql("update MatchMakingInfo set MmiSysState='取消' where ExhID=@p0 and ComID=@p1 and MmiPersonID=@p2"
                + " insert into MatchMakingInfo(ExhID,MmiInvitePersonID,MmiSysState) values (@p3,@p2,'确认')", meeting);   // that number as a visitor elsewhere
            Assert.Contains("删除成功！", b.Get("/Exhibitor/ExhiActorCard", SiteTests.Form("Type", "Delete", "ID", tkt, "Name", "", "Rank", "", "ComName", "")));
            // With the badge deadline passed an Add is refused. Since the only ticket was deleted
            // just before, the actor is left with no tickets at all.
            ExhibitorSiteTests.Deadline(exh, "展商胸卡", -1);
            string closed = b.Get("/Exhibitor/ExhiActorCard", SiteTests.Form("Type", "Add", "Name", "丙", "Rank", "", "ComName", ""));
            Assert.Contains("这个服务的截止日期已过", closed);
            Assert.Equal("0", Sql("select count(*) from Ticket where AtrID=@p0", atr));
            // The bulk-add page still opens after the deadline and carries the FileExhibitorBadges
            // field.
            Assert.Contains("FileExhibitorBadges", b.Get("/Exhibitor/ExhiActorCardAddMany"));
        }
    }
}
