/*
 * Exercises TPersonJoin and its neighbours TPersonJoinProject, TSchedule, TPotentialVisitor and
 * TVisSetAvailable against the database. The helpers NewExhibition, NewJoin and Setting create the
 * rows each test needs, with the SQL ones going through the Sql helper imported from TPersonTests.
 * Each test calls the business methods and then reads the affected tables directly with Sql to
 * check the effect. Names and codes carry a Mark() value, and user IDs are random, so the rows of
 * one run can be told apart from those of other runs and tests in the same database.
 */
using System;
using System.Data;
using System.Reflection;
using CommonBasic.Data;
using RenroRen.Business.Person;
using Xunit;
using static ExhibitionTests.TPersonTests;

namespace ExhibitionTests
{
    /// <summary>TPersonJoin's jobs (registrations), with TPersonJoinProject, TSchedule, TPotentialVisitor and TVisSetAvailable.</summary>
    public class TPersonJoinTests
    {
        /// <summary>A search filter: every string field blank, as the search pages post it.</summary>
        public static TPersonJoin BlankFilter() { return TPersonTests.Blank<TPersonJoin>(); }

        static string Mark() { return TPersonTests.Mark(); }

        /// <summary>
        /// card is stored as ExhMaxCurrentCard, and a null card stores a null there.
        /// AutoPreRegistByPerson hands this value out to a visitor who has no card of their own.
        /// </summary>
        public static string NewExhibition(string card = null)
        {
            // Every exhibition runs from 2014-05-01 to 2014-05-03. The 2014 year that
            // ParticipationRecordsOncePerPersonAndExhibition expects matches these dates.
            return Sql("insert into Exhibition(ExhName,ExhSName,ExhCode,ExhBTime,ExhETime,ExhProject,ExhMaxCurrentCard) values ('展会','展',@p0,'2014-05-01','2014-05-03','2',@p1) select @@identity", Mark(), card);
        }

        /// <summary>A registration saved through TPersonJoin.Insert; returns its PsjID.</summary>
        public static string NewJoin(string psnID, string exhID, string joinType = "预登记", string state = "正常", string group = "")
        {
            TPersonJoin j = new TPersonJoin();
            j.PsnID = psnID;
            j.PsjName = "张三";
            j.PsjComName = "上海华为电子科技有限公司";
            j.PsjPreExhID = exhID;
            j.PsjJoinType = joinType;
            j.PsjSysState = state;
            j.PsjGroup = group;
            j.PsjEmail = "z@test.cn";
            j.PsjMobile = "13900000000";
            j.PsjCity = "上海";
            j.PsjCreateTime = "2014-03-01 10:00:00";
            j.ComID = psnID == "0" ? "0" : TPerson.GetVisitorFieldByID("ComID", psnID);
            // Insert returns the new PsjID, and a value of zero or less fails the test at once.
            int id = j.Insert();
            Assert.True(id > 0);
            return id.ToString();
        }

        static void Setting(string exh, string type, string key, string value)
        {
            Sql("insert into Setting(ExhID,SetType,SetKey,SetValue) values (@p0,@p1,@p2,@p3)", exh, type, key, value);
        }

        [Fact]
        public void LoadAndSaveOneRegistration()
        {
            string exh = NewExhibition();
            string psn = TPersonTests.NewPerson(Mark());
            string psj = NewJoin(psn, exh);
            TPersonJoin j = new TPersonJoin();
            j.PsjID = psj;
            j.GetOne();
            Assert.Equal(psn, j.PsnID);
            TPersonJoin byActor = new TPersonJoin();
            byActor.PsjID = psj;
            // GetOneByActorCode and GetOneByPsnIDExhiCode are each called with only the keys the
            // test fills in, and each has to find the same registration.
            byActor.GetOneByActorCode();
            Assert.Equal("张三", byActor.PsjName);
            TPersonJoin byPerson = new TPersonJoin();
            byPerson.PsnID = psn;
            byPerson.PsjPreExhID = exh;
            byPerson.GetOneByPsnIDExhiCode();
            Assert.Equal(psj, byPerson.PsjID);
            // The person's ID is written into PsjVoucherID as text, so that GetListByPerson has to
            // match the numeric PsnID against a text column.
            Sql("update PersonJoin set PsjVoucherID=@p0 where PsjID=@p1", psn, psj);
            TPersonJoin voucher = new TPersonJoin();
            voucher.PsnID = psn;
            voucher.PsjCity = "上海";   // a list of one, unquoted
            Assert.Equal(psj, voucher.GetListByPerson().Tables[0].Rows[0]["PsjID"].ToString());   // the text voucher id meets the number
            TPersonJoin onSite = new TPersonJoin();
            onSite.PsjCity = "上海";
            onSite.PsjPreExhID = exh;
            Assert.Equal("1", onSite.GetResgorVisitorCount().Tables[0].Rows[0][0].ToString());
            TPerson p = new TPerson();
            p.PsnID = psn;
            p.GetOne();
            p.PsnOtherLinkInfo = "QQ 12345";
            TPersonJoin copy = new TPersonJoin();
            // GetInfoFromPerson copies from the in-memory person, so the PsnOtherLinkInfo set here
            // but never saved still reaches the registration.
            copy.GetInfoFromPerson(p);
            Assert.Equal(p.PsnComName, copy.PsjComName);
            Assert.Equal("QQ 12345", copy.PsjOtherLinkInfo);
            // The call reports one row removed, and the count below confirms the row has left
            // PersonJoin.
            Assert.Equal(1, j.AllDelRegistor(psj, "3"));
            Assert.Equal("0", Sql("select count(*) from PersonJoin where PsjID=@p0", psj));
        }

        [Fact]
        public void QueryAndLists()
        {
            string exh = NewExhibition();
            string psn = TPersonTests.NewPerson(Mark());
            string psn2 = TPersonTests.NewPerson(Mark());
            NewJoin(psn, exh, "预登记", "正常", "g1");
            NewJoin(psn2, exh, "预登记", "正常", "g2");
            TPersonJoin filter = new TPersonJoin();
            filter.PsjPreExhID = exh;
            Assert.Equal(2, filter.GetList().Tables[0].Rows.Count);
            TPersonJoin byPersons = new TPersonJoin();
            // PsnID takes a comma-separated list, and both people's registrations come back.
            byPersons.PsnID = psn + "," + psn2;
            Assert.Equal(2, byPersons.GetList().Tables[0].Rows.Count);
            // The condition string is appended to the query as it stands, so it begins with ' and
            // '.
            Assert.Equal(1, filter.GetListByCondition(" and PsjGroup='g1'").Tables[0].Rows.Count);
            Assert.Equal("2", TPersonJoin.GetExhPersonCount(exh));
            Assert.Equal("g1", TPersonJoin.GetPersonGroups(psn));
            Assert.True(TPersonJoin.CheckPerson(exh, psn, ""));
            Sql("update PersonJoin set PsjSource='网站',PsjName='李四' where PsjGroup='g2' and PsjPreExhID=@p0", exh);
            DataTable groups = TPersonJoin.GetImportGroupDetailList(exh, "", "").Tables[0];
            // CreateTime comes back reformatted: the stored 2014-03-01 10:00:00 appears as
            // 2014/03/01.
            Assert.Equal("2014/03/01", groups.Select("PsjGroup='g2'")[0]["CreateTime"]);
            // Mode and Order choose the sort: by name, ascending.
            filter.Mode = "姓名";
            filter.Order = "升序";
            Assert.Equal("李四", filter.GetList().Tables[0].Rows[0]["PsjName"]);     // li before zhang, as SQL Server's Chinese collation sorts
        }

        [Fact]
        public void SearchVisitorsPerExhibition()
        {
            string exh = NewExhibition(), exh2 = NewExhibition();
            // A random user ID keeps this run's saved searches apart from other runs.
            string user = new Random().Next(100000, 999999).ToString();
            string pre = NewJoin(TPersonTests.NewPerson(Mark()), exh), onSite = TPersonTests.NewPerson(Mark());
            NewJoin(onSite, exh, "现场观众");
            NewJoin(onSite, exh2, "现场观众");
            // Only the on-site registration in exh is listed. The pre-registration and the one in
            // exh2 are left out.
            DataSet ds = TPersonJoin.GetVisitorListByGroup(exh, "", "u", user, "");   // the on-site visitors of the exhibition
            Assert.Equal(1, ds.Tables[0].Rows.Count);
            Assert.Equal("现场观众", Sql("select PsjJoinType from PersonJoin where PsjID=@p0", ds.Tables[0].Rows[0]["PsjID"]));
            // With its name blanked, the pre-registration can be found only through the join-type
            // argument '预登记'.
            Sql("update PersonJoin set PsjName='' where PsjID=@p0", pre);
            Assert.Equal(pre, TPersonJoin.GetVisitorListByInfo("", "0", BlankFilter(), exh, "or", false, user, "u", "预登记", "", "").Tables[0].Rows[0]["PsjID"].ToString());
            Assert.Equal(2, TPersonJoin.GetVisitorListByInfo("", "0", BlankFilter(), exh + "," + exh2, "and", false, user, "u", "", "", "").Tables[0].Rows.Count);
            Assert.Single(TPersonJoin.GetPersonListByUnitKey("PsjMobile", "0", new[] { "1390000" }, exh, "or", "", "", user, "u", "0").Tables[0].Rows);
            TPersonJoin card = BlankFilter();
            card.PsjVisitorCard = "A1,A5";
            // No registration has a visitor card, so a card list of A1 and A5 matches nothing.
            Assert.Empty(TPersonJoin.GetVisitorListByInfo("", "0", card, exh, "or", false, user, "u", "", "", "").Tables[0].Rows);
            // The extra condition limits the search to the on-site person. That person's two
            // registrations are counted across all exhibitions.
            Assert.Equal(2, TPersonJoin.GetVisitorListByLinkTy(new[] { "PsjMobile:1,20" }, "", user, "u", " and PsnID=" + onSite, "").Tables[0].Rows.Count);   // all exhibitions
            Assert.Empty(TPersonJoin.GetVisitorListByLinkTy(new[] { "PsjMobile,PsjEmail:1,20", "PsjName,PsjTel:50,60" }, "", user, "u", " and PsnID=" + onSite, "").Tables[0].Rows);   // each link must hold
            NewJoin(onSite, exh, "现场观众");   // a second registration in one exhibition
            // Across both exhibitions the count reaches three once the on-site person holds a
            // second registration in exh.
            Assert.Equal(3, TPersonJoin.GetPersonListByUnitKey("PsjMobile", "0", new[] { "1390000" }, exh + "," + exh2, "and", "", "", user, "u", "0").Tables[0].Rows.Count);
        }

        [Fact]
        public void TreatImportedDataAndDeleteAllOrNothing()
        {
            string exh = NewExhibition();
            // Both registrations have PsnID "0" and state "0", which is what GetUnTreatList lists
            // as untreated.
            string a = NewJoin("0", exh, "预登记", "0"), b = NewJoin("0", exh, "预登记", "0");
            TPersonJoin filter = BlankFilter();
            filter.PsjCity = "上海";
            DataTable untreated = filter.GetUnTreatList(exh, "1", "u", "", "").Tables[0];
            Assert.Single(untreated.Select("PsjID=" + a));
            Assert.Single(untreated.Select("PsjID=" + b));
            Assert.Equal(2, untreated.Rows.Count);
            Assert.Equal(1, TPersonJoin.DeletePerson(a, false, exh, "", false));
            // Renaming a column that the delete depends on makes the PersonJoinProject step fail
            // partway through.
            SqlHelper.ExecuteSQL("alter table PersonjoinProject rename column PsnID to PsnIDx");
            try
            {
                // With the project step failing, DeletePerson reports -1 and the registration is
                // still there. The delete is therefore all or nothing. The finally block below
                // puts the column name back even if an assertion fails, so later tests see the
                // normal schema.
                Assert.Equal(-1, TPersonJoin.DeletePerson(b, true, exh, "", false));
                Assert.Equal("1", Sql("select count(*) from PersonJoin where PsjID=@p0", b));
            }
            finally { SqlHelper.ExecuteSQL("alter table PersonjoinProject rename column PsnIDx to PsnID"); }
            string c = TPersonTests.NewPerson(Mark());
            TPersonJoinProject.Add(int.Parse(exh), int.Parse(c), 3);
            // Once the column is restored, passing true also removes the person's
            // PersonJoinProject rows, as the next check confirms.
            Assert.Equal(1, TPersonJoin.DeletePerson(NewJoin(c, exh), true, exh, "", false));
            Assert.Equal("0", Sql("select count(*) from PersonJoinProject where PsnID=@p0", c));

            string d = TPersonTests.NewPerson(Mark()), e = TPersonTests.NewPerson(Mark()), exh2 = NewExhibition();
            Sql("update Person set PsnSysState='失效' where PsnID in (@p0,@p1)", d, e);
            string gone = NewJoin(d, exh, "预登记", "失效"), kept = NewJoin(d, exh2);
            NewJoin(e, exh, "预登记", "失效");
            // Only d's registration in exh, whose state is '失效', is deleted. d's registration in
            // exh2 is left alone.
            Assert.True(filter.DeletePersonInfo(d, false, "失效", "0", exh, "1", "u", "", ""));
            Assert.Equal("0", Sql("select count(*) from PersonJoin where PsjID=@p0", gone));
            Assert.Equal("1", Sql("select count(*) from PersonJoin where PsjID=@p0", kept));   // the other exhibition's registration stays
            // Returns the one person made valid again, and e's person record goes back to '正常'.
            Assert.Equal(1, filter.SetPersonAvailable(e, "失效", "0", exh, "1", "u", "", ""));
            Assert.Equal("正常", TPerson.GetVisitorFieldByID("PsnSysState", e));
        }

        [Fact]
        public void DuplicateCheckOfOneRegistration()
        {
            string mark = Mark();
            // Clears the 'v' rules before inserting, so that reruns replace the duplicate rules
            // instead of piling them up.
            Sql("delete from RepeatSet where RpsType='v' insert into RepeatSet(RpsType,RpsFieldName,RpsPercent) values ('v','Rate','50'),('v','PsnComName','60')");
            string psn = TPersonTests.NewPerson(mark, "钱七" + mark);
            string psj = NewJoin("0", NewExhibition(), "预登记", "0");
            TPersonJoin j = new TPersonJoin();
            j.PsjID = psj;
            j.GetOne();
            // Gives the unlinked registration the exact name of the person created above, which
            // TreatRepeat then matches as a duplicate.
            j.PsjName = "钱七" + mark;
            j.PsjComEName = null;
            Assert.True(j.TreatRepeat());
            // Reloading shows the registration now linked to that person and its state set to
            // '正常'.
            j.GetOne();
            Assert.Equal(psn, j.PsnID);
            Assert.Equal("正常", j.PsjSysState);
        }

        [Fact]
        public void StatisticsAndExport()
        {
            string exh = NewExhibition();
            NewJoin(TPersonTests.NewPerson(Mark()), exh);
            NewJoin(TPersonTests.NewPerson(Mark()), exh);
            DataSet stat = TPersonJoin.GetStatListByKey("City", exh, false, false, "u", "1", "", "", "2", "");
            // Both registrations share one city, so that city is the first key the statistics
            // return.
            Assert.Equal("上海", stat.Tables[0].Rows[0]["charkey"]);
            Assert.Equal(2, TPersonJoin.GetExportData("", exh, "").Tables[0].Rows.Count);
            Assert.Equal(2, TPersonJoin.GetPersonListByExhi(exh, false).Tables[0].Rows.Count);
        }

        [Fact]
        public void AutoPreRegisterTakesTheCardOfThePotentialVisitorOrTheNextOne()
        {
            string exh = NewExhibition("000500");
            string a = TPersonTests.NewPerson(Mark()), b = TPersonTests.NewPerson(Mark());
            // Only a has a potential-visitor row, and that row carries card A77.
            Sql("insert into PotentialVisitor(ExhID,PsnID,PtvVisitorCard,PtvSysState) values (@p0,@p1,'A77','潜在观众')", exh, a);
            Assert.True(new TPersonJoin().AutoPreRegistByPerson(exh, a, "网站", "观众", "", "预登记", "", ""));
            // The two calls differ in their last argument: empty for a, the test connection for b.
            // Both must succeed.
            Assert.True(new TPersonJoin().AutoPreRegistByPerson(exh, b, "网站", "观众", "", "预登记", "", DataLayerTests.Conn));
            Assert.Equal("A77", Sql("select PsjVisitorCard from PersonJoin where PsnID=@p0", a));
            // b has no potential-visitor card and so gets the exhibition's ExhMaxCurrentCard
            // value, 000500.
            Assert.Equal("000500", Sql("select PsjVisitorCard from PersonJoin where PsnID=@p0", b));
            // Registering a also moves a's potential-visitor row to the '预登记' state.
            Assert.Equal("预登记", Sql("select PtvSysState from PotentialVisitor where PsnID=@p0", a));
            Assert.Contains(exh, TPerson.GetVisitorFieldByID("PsnExhIDs", b));
        }

        [Fact]
        public void ConfirmationMailAndSms()
        {
            string exh = NewExhibition();
            string template = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "confirm.html");
            // The template is written in GB2312, and the check below reads the sent file in the
            // same encoding. $姓名$ and $Email$ are the placeholders that get filled.
            System.IO.File.WriteAllText(template, "$姓名$，欢迎参观！$Email$", System.Text.Encoding.GetEncoding("gb2312"));
            string task = Sql("insert into Task(TskName,TskTitle,TskTempPath,TskType,TskIfAllowSkip,TskSysState) values (@p0,'确认函',@p1,'EMAIL','0','正常') select @@identity", "Bob's 确认函" + Mark(), template);
            // This setting is what tells SendMailToPreRegistPerson which task to use for the
            // exhibition.
            Setting(exh, "预登记设置", "默认中文确认函发送任务", task);
            // For the SMS task the template text sits directly in TskTempPath, not in a file.
            string sms = Sql("insert into Task(TskName,TskTempPath,TskType,TskIfAllowSkip,TskSysState) values ('短信','$姓名$，欢迎！','短信','0','正常') select @@identity");
            Setting(exh, "预登记设置", "默认中文确认函短信发送任务", sms);
            string psj = NewJoin(TPersonTests.NewPerson(Mark()), exh);

            string url = TPersonJoin.SendMailToPreRegistPerson(psj, false, "exhibition", false);
            Assert.StartsWith("/files/DataFile/SendFile/", url);
            // The MailTask Content column holds the path of the generated file, which is then read
            // back.
            string file = Sql("select Content from FaxInfo.dbo.MailTask where TargetMail='z@test.cn' order by TaskID desc");
            Assert.Equal("张三，欢迎参观！z@test.cn", System.IO.File.ReadAllText(file, System.Text.Encoding.GetEncoding("gb2312")));

            Assert.Equal("成功", TPersonJoin.SendMessageToPreRegistPerson(psj, false, "exhibition", "127.0.0.1", ""));
            Assert.Equal("张三，欢迎！", Sql("select content from MessageTask where Mobile='13900000000' order by TID desc"));
        }

        [Fact]
        public void PreRegistrationWindowStates()
        {
            string none = NewExhibition(), later = NewExhibition(), open = NewExhibition(), closed = NewExhibition();
            Setting(later, "预登记设置", "预约登记开始时间", DateTime.Now.AddDays(5).ToString("yyyy-MM-dd"));
            Setting(later, "预登记设置", "预约登记结束时间", DateTime.Now.AddDays(9).ToString("yyyy-MM-dd"));
            Setting(open, "预登记设置", "预约登记开始时间", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            // The window ends today, yet CheckPreRegistStatus still reports it as open (2).
            Setting(open, "预登记设置", "预约登记结束时间", DateTime.Now.ToString("yyyy-MM-dd"));
            Setting(closed, "预登记设置", "预约登记开始时间", DateTime.Now.AddDays(-9).ToString("yyyy-MM-dd"));
            Setting(closed, "预登记设置", "预约登记结束时间", DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"));
            // The results are 0 with no settings, 1 before the window, 2 inside it and 3 after it.
            Assert.Equal(0, TPersonJoin.CheckPreRegistStatus(none));
            Assert.Equal(1, TPersonJoin.CheckPreRegistStatus(later));
            Assert.Equal(2, TPersonJoin.CheckPreRegistStatus(open));
            Assert.Equal(3, TPersonJoin.CheckPreRegistStatus(closed));
        }

        [Fact]
        public void ParticipationRecordsOncePerPersonAndExhibition()
        {
            string exh = NewExhibition();
            int psn = int.Parse(TPersonTests.NewPerson(Mark()));
            TPersonJoinProject.Add(int.Parse(exh), psn, 3);
            // A second Add for the same exhibition and person still leaves one row.
            TPersonJoinProject.Add(int.Parse(exh), psn, 3);
            Assert.Equal("1", Sql("select count(*) from PersonJoinProject where ExhID=@p0 and PsnID=@p1", exh, psn));
            Assert.Equal("2014", Sql("select PjpYear from PersonJoinProject where ExhID=@p0", exh));
            TPersonJoinProject p = new TPersonJoinProject();
            p.ExhID = exh;
            Assert.Equal(1, p.GetList().Tables[0].Rows.Count);
        }

        [Fact]
        public void ScheduleEntries()
        {
            string mark = Mark();
            TSchedule s = new TSchedule();
            // Using the mark as the contact name lets the list and MailTask lookups find only this
            // schedule.
            s.SchLinkMan = mark;
            s.SchLinkTool = mark + "@test.cn";
            s.SchSendContent = "明天见";
            s.SchTitle = "约见";
            s.SchPsnID = "1";
            int id = s.Insert();
            Assert.True(id > 0);
            TSchedule list = new TSchedule();
            list.SchLinkMan = mark;
            Assert.Equal(1, list.GetList().Tables[0].Rows.Count);
            // AddToMailTask queues one mail whose content, subject and type come from the
            // schedule, as the next check shows.
            Assert.Equal(1, s.AddToMailTask());
            DataRow mail = Table("select Content, Subject, EmailType from MailTask where TargetName=@p0", mark).Rows[0];
            Assert.Equal("明天见|约见|text", mail["Content"] + "|" + mail["Subject"] + "|" + mail["EmailType"]);
            Assert.Equal(1, TSchedule.DeleteSchedule(id.ToString()));
        }

        [Fact]
        public void PotentialVisitors()
        {
            string exh = NewExhibition();
            string user = new Random().Next(100000, 999999).ToString();
            string a = TPersonTests.NewPerson(Mark()), b = TPersonTests.NewPerson(Mark());
            // SearchTable rows with source 'v' and user type 'u' form the user's selection of
            // people, which the TPotentialVisitor counts and appends read.
            foreach (string id in new[] { a, b })
                Sql("insert into SearchTable(SrtSource,SrtUserType,SrtUserID,SrtSourceID) values ('v','u',@p0,@p1)", user, id);
            Assert.Equal("2", TPotentialVisitor.GetSelectedNewRecordCount(user, exh, "v", "u", ""));
            Assert.Equal("2", TPotentialVisitor.GetSelectedCheckCount(user, "v", "u", ""));
            // Turns both selected people into potential visitors of the exhibition.
            Assert.Equal(2, TPotentialVisitor.AppendToUserDataBox(user, exh, DateTime.Now, "v", "u", ""));
            Assert.Equal("2", TPotentialVisitor.GetRecordCount(user, exh, true));
            Assert.Equal("2", TPotentialVisitor.GetTableResult("s", user, exh, "", "", "", "", "", "", "", "").Tables[0].Rows[0][0].ToString());
            // GetTableResult with 's' also writes its results back into SearchTable as source 'c'
            // under user type 's'.
            Assert.Equal("2", Sql("select count(*) from SearchTable where SrtSource='c' and SrtUserType='s' and SrtUserID=@p0", user));
            // Only a gets card 105, so the range 100 to 110 below finds one row.
            Sql("update PotentialVisitor set PtvVisitorCard=(case PsnID when @p0 then '105' else '' end) where ExhID=@p1", a, exh);
            Assert.Equal("1", TPotentialVisitor.GetTableResult("u", user, exh, "", "", "", "", "", "", "", "", "100", "110").Tables[0].Rows[0][0].ToString());
            // After the logical delete the count drops from 2 to 1.
            Assert.Equal(1, TPotentialVisitor.LogicDelete(a, exh, user));
            Assert.Equal("1", TPotentialVisitor.GetRecordCount(user, exh, true));
        }

        [Fact]
        public void CleanPersonData()
        {
            // Adds the city's ZipTel row only if it is missing, so reruns do not duplicate it.
            SqlHelper.ExecuteSQL("if not exists (select * from ZipTel where ZptCity='杭州') begin insert into ZipTel(ZptProvince,ZptCity,ZptArea,ZptCityCode,ZptZipCode) values ('浙江','杭州','华东','0571','310000') end");
            string exh = NewExhibition();
            string psn = TPersonTests.NewPerson(Mark());
            // The person's area and zip codes are blanked so that the filling steps below have
            // something to fill from ZipTel.
            Sql("update Person set PsnCity='杭州',PsnCityCode='',PsnZipCode='' where PsnID=@p0", psn);
            NewJoin(psn, exh);
            string where = " and PsjPreExhID=" + exh;
            Assert.Equal(1, TVisSetAvailable.GetNullInfoVisitorList(where, "TELCODE", true));
            Assert.Equal("0571", TPerson.GetVisitorFieldByID("PsnCityCode", psn));
            // The area code has just been filled, so nothing is changed and the count is 0.
            Assert.Equal(0, TVisSetAvailable.FillVisitorTelCodeFromTelOrFax(where, true));   // its codes are kept
            Assert.Equal(1, TVisSetAvailable.GetNullInfoVisitorList(where, "ZIPCODE", true));
            Assert.Equal("310000", TPerson.GetVisitorFieldByID("PsnZipCode", psn));
            Sql("update Person set PsnSysState='0' where PsnID=@p0", psn);
            // A person in state '0' is not deleted outright; the state becomes '删除'.
            Assert.True(TVisSetAvailable.DeleteUnAvailableVisitor("1", " and PsnID=" + psn) >= 1);
            Assert.Equal("删除", TPerson.GetVisitorFieldByID("PsnSysState", psn));
        }
    }
}
