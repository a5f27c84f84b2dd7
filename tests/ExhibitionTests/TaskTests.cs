/*
 * Runs campaigns (ObjectActive), tasks and contact records against the database, using the fixture
 * helpers of TPersonTests and the exhibitions and registrations of TPersonJoinTests. NewCampaign
 * and NewTask save a campaign and a task through the business classes, and Person saves a marked
 * person, optionally with its email columns overwritten. Most tests then add persons to a task and
 * check the LinkRecord rows and the mail, fax and SMS queue rows that follow. Others cover
 * records, tags, permissions, appointments and change history.
 */
using System;
using System.Data;
using CommonBasic.Data;
using RenroRen.Business.Person;
using Xunit;
using static ExhibitionTests.TPersonTests;

namespace ExhibitionTests
{
    /// <summary>Campaigns, tasks and contact records (TTask, TLinkRecord, TPersonLink, TObjectActive, TObjectSort,
    /// TMailTask, TMessageTask, TMatchMakingInfo, TDataChangeHistory, TPersonExtend), with data of the test's own.</summary>
    public class TaskTests
    {
        /// <summary>
        /// Same tag as TPersonTests, so marked persons made here can be found by PsnRemark.
        /// </summary>
        static string Mark() { return TPersonTests.Mark(); }

        static string NewCampaign(string exh)
        {
            TObjectActive oja = new TObjectActive();
            oja.ExhID = exh;
            oja.OjaName = "campaign" + Mark();
            oja.OjaTargetType = "个人";
            oja.OjaBDate = "2014-01-01";
            // The campaign starts in 2014 and ends 30 days after today.
            oja.OjaEDate = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
            oja.OjaRemark = "备注";
            return oja.Insert().ToString();
        }

        /// <summary>
        /// The title holds the $姓名$ placeholder that the mail tests expect to be filled with the
        /// person's name. The template is a file path for mail and fax tasks and literal text for
        /// the SMS task, and stuffs is the staff id list.
        /// </summary>
        static string NewTask(string exh, string oja, string type, string template = "", string stuffs = "")
        {
            TTask t = new TTask();
            t.ExhID = exh;
            t.OjaID = oja;
            t.TskType = type;
            t.TskName = type + Mark();
            t.TskTitle = "$姓名$您好";
            t.TskTempPath = template;
            t.TskSysState = "正常";
            t.TskIfShare = "False";
            t.TskGrade = "1";
            t.TskStuffs = stuffs;
            t.TskIfAllowSkip = "0";
            t.TskBDate = "2014-01-01";
            return t.Insert().ToString();
        }

        static string Person(string mark, string email = null, string email1 = null)
        {
            string id = TPersonTests.NewPerson(mark);
            // Both email columns are overwritten together, so a person made with one email gets
            // that value and email1 as passed.
            if (email != null) Sql("update Person set PsnEmail=@p0,PsnEmail1=@p1 where PsnID=@p2", email, email1, id);
            return id;
        }

        [Fact]
        public void LoadAndListTasks()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string oja = NewCampaign(exh);
            string task = NewTask(exh, oja, "电话", "", "15");
            TTask staff = new TTask();
            staff.ExhID = exh;
            staff.TskStuffs = "1";
            // A staff filter of 1 finds nothing in a task assigned to staff 15.
            Assert.Empty(staff.GetList().Tables[0].Rows);   // staff 1 is not staff 15
            Assert.Single(new TTask().GetList("", "15", null, "").Tables[0].Select("TskID=" + task));   // no creator given
            TTask t = new TTask();
            t.TskID = task;
            t.GetOne();
            Assert.Equal("电话", t.TskType);
            t = new TTask();
            t.TskID = task;
            // The overload taking a connection string reads the same row.
            t.GetOne(DataLayerTests.Conn);
            Assert.Equal(oja, t.OjaID);
            Assert.Equal("1", TTask.GetExhiTaskCount(exh));
            // The id list is comma-delimited; trimming the commas leaves the single task id.
            Assert.Equal(task, TTask.GetTaskIDList(exh, "电话").Trim(','));
            Assert.Equal("1", TObjectActive.GetTaskCount(oja));
            Assert.Equal("备注", Sql("select OjaRemark from ObjectActive where OjaID=@p0", oja));
        }

        [Fact]
        public void PhoneTasksAreSpreadEvenlyOverTheStaff()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "电话");
            string ids = "";
            for (int i = 0; i < 5; i++) ids += (i > 0 ? "," : "") + Person(mark);
            // Five persons spread over staff 11 and 12; the counts below, ordered by owner, are 2
            // for 11 and 3 for 12.
            Assert.Equal(5, TTask.AddPersonToTask(task, ids, "", "", "", "me", "1", "11,12", "127.0.0.1", false));
            string paged = NewTask(exh, NewCampaign(exh), "电话");        // one page of the list
            // The paged variant on a second task splits the same five persons the same way.
            Assert.Equal(5, TTask.AddPersonToTask2(paged, ids, 5, 1, "", "", "", "me", "1", "11,12", "127.0.0.1", false, 0, 5));
            foreach (string t in new[] { task, paged })
            {
                DataTable split = Table("select LrdOwnerID, count(*) as n from LinkRecord where TskID=@p0 group by LrdOwnerID order by LrdOwnerID", t);
                Assert.Equal(2, split.Rows.Count);
                Assert.Equal("2", split.Rows[0]["n"].ToString());
                Assert.Equal("3", split.Rows[1]["n"].ToString());
            }
            // Adding the same ids again returns 0: persons already in the task are not added
            // twice.
            Assert.Equal(0, TTask.AddPersonToTask(task, ids, "", "", "", "me", "1", "11,12", "127.0.0.1", false));
        }

        [Fact]
        public void EmailTasksQueueAMailEachAndSkipTheUnsubscribed()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string template = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "task.html");
            // The template is written in GB2312 and read back in the same encoding below.
            System.IO.File.WriteAllText(template, "$姓名$: 欢迎", System.Text.Encoding.GetEncoding("gb2312"));
            string task = NewTask(exh, NewCampaign(exh), "EMAIL", template, "1");
            string a = Person(mark, mark + "a@test.cn"), b = Person(mark, mark + "b@test.cn", mark + "b1@test.cn"), gone = Person(mark, mark + "x@test.cn");
            TPersonJoinTests.NewJoin(a, exh);
            Sql("insert into EmailUnSubscribe(EusEmail) values (@p0)", mark + "x@test.cn");
            // Three persons are passed, but gone's email is unsubscribed, so 2 are added; b has
            // two emails and still yields one mail.
            Assert.Equal(2, TTask.AddPersonToTask(task, a + "," + b + "," + gone, "", "files", "", "me", "1", "", "127.0.0.1", true));
            DataTable mails = Table("select TargetMail, Subject, Content from FaxInfo.dbo.MailTask where TargetMail like @p0 order by TargetMail", mark + "%");
            Assert.Equal(2, mails.Rows.Count);
            // The subject is the task title with the name filled in; Content holds the path of a
            // per-person copy of the template with its placeholders replaced.
            Assert.Equal("张三您好", mails.Rows[0]["Subject"]);
            Assert.Equal("张三: 欢迎", System.IO.File.ReadAllText(mails.Rows[0]["Content"].ToString(), System.Text.Encoding.GetEncoding("gb2312")));
            // Sending marks both records 已联络 at once.
            Assert.Equal("2", Sql("select count(*) from LinkRecord where TskID=@p0 and LrdLinkState='已联络' and LrdSysState='正常'", task));
            Assert.Equal("100.00%", TTask.GetMailResultStat(exh, "1").Tables[0].Rows[0]["PreRegistPercent"]);   // pre-registered of the exhibition's pre-registrations

            string shared = NewTask(exh, NewCampaign(exh), "EMAIL", template);   // one file for every mail
            // With sharing on, the mail points at the template file itself, so its placeholders
            // stay unfilled.
            Sql("update Task set TskIfShare=true where TskID=@p0", shared);
            Assert.Equal(1, TTask.AddPersonToTask(shared, a, "", "files", "", "me", "1", "", "127.0.0.1", true));
            string file = Sql("select Content from FaxInfo.dbo.MailTask where ContactID in (select LrdID from LinkRecord where TskID=@p0)", shared);
            Assert.Equal("$姓名$: 欢迎", System.IO.File.ReadAllText(file, System.Text.Encoding.GetEncoding("gb2312")));
        }

        [Fact]
        public void FaxTasksQueueAFaxEach()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "传真", "c:/fax/invite.doc");
            string a = Person(mark), noFax = Person(mark);
            Sql("update Person set PsnFax1=@p0 where PsnID=@p1", mark + "-1", a);
            // Only the person with PsnFax1 gets a fax, so 1 is returned.
            Assert.Equal(1, TTask.AddPersonToTask(task, a + "," + noFax, "", "", "", "me", "1", "", "127.0.0.1", false));
            Assert.Equal(System.IO.Path.Combine("files", "Fax", "exhibition", task, "invite.doc"), Sql("select FaxFile from FaxInfo.dbo.FaxTask where TargetFax=@p0", mark + "-1"));
            DataSet ds = new DataSet();                  // a list of the page: the row without a fax gives no record, the next one still does
            // The DataSet overload reads PsnID, 姓名 and 传真 columns; the name queued is the 姓名 cell,
            // here 王五.
            ds.Tables.Add().Columns.AddRange(new[] { new DataColumn("PsnID"), new DataColumn("姓名"), new DataColumn("传真") });
            string c = Person(mark);
            // c gets a fax number and a PersonLink row in another campaign.
            Sql("update Person set PsnFax1=@p0 where PsnID=@p1 insert into PersonLink(PsnID,OjaID) values (@p1,@p2)", mark, c, NewCampaign(exh));
            ds.Tables[0].Rows.Add(Person(mark), "李四", "");
            ds.Tables[0].Rows.Add(c, "王五", mark);
            Assert.Equal(1, TTask.AddPersonToTask(task, ds, "", "", "", "me", "1", "", "127.0.0.1"));
            Assert.Equal("王五", Sql("select TargetName from FaxInfo.dbo.FaxTask where TargetFax=@p0", mark));
        }

        [Fact]
        public void CompanyTasksQueueForTheirContacts()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "短信", "$姓名$，请来展会");
            string psn = Person(mark);
            string com = TPerson.GetVisitorFieldByID("ComID", psn);
            // Links the person to the task's campaign, taking ComID and OjaID from Person and
            // Task; the company call then queues an SMS for that contact with the name filled in.
            Sql("insert into PersonLink(PsnID,ComID,OjaID) select PsnID,ComID,OjaID from Person, Task where PsnID=@p0 and TskID=@p1", psn, task);
            Assert.True(TTask.AddComPersonToTask(task, com, "", "", "", "me", "1", "127.0.0.1") > 0);
            string mobile = TPerson.GetVisitorFieldByID("PsnMobile", psn);
            Assert.Equal("张三，请来展会", Sql("select content from MessageTask where Mobile=@p0", mobile));
        }

        [Fact]
        public void OpenACompanyContactRecordForACall()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string oja = NewCampaign(exh);
            string task = NewTask(exh, oja, "电话");
            string psn = Person(Mark());
            string com = TPerson.GetVisitorFieldByID("ComID", psn);
            // A registration of type 主联系人 makes psn the company's main contact for this
            // exhibition.
            Sql("insert into PersonJoin(PsnID,ComID,PsjType,PsjSysState,PsjPreExhID) values (@p0,@p1,'主联系人','正常',@p2)", psn, com, exh);
            // The array holds the task id, the person id and the contact record id; both lookups
            // give the same record id.
            string[] info = TTask.GetComLinkRecordByOja(oja, com, "", "1", "me", exh);
            Assert.Equal(task, info[0]);
            Assert.Equal(psn, info[1]);
            Assert.Equal(info[2], TTask.GetComLinkRecordByTask(oja, task, com, "", "1", "me", exh)[2]);
            // Both calls together leave one PersonLink row for the company and campaign.
            Assert.Equal("1", Sql("select count(*) from PersonLink where ComID=@p0 and OjaID=@p1", com, oja));
            string chosen = Person(Mark());
            // For a company with no main contact, the person passed in explicitly is used and a
            // record still comes back.
            Assert.NotNull(TTask.GetComLinkRecordByOja(oja, TPerson.GetVisitorFieldByID("ComID", chosen), chosen, "1", "me", exh)[2]);
        }

        [Fact]
        public void RemoveDuplicateRecordsAndResultStatistics()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "电话");
            string psn = Person(Mark());
            // Two identical contact records; one is removed, giving 1.
            for (int i = 0; i < 2; i++) Sql("insert into LinkRecord(TskID,PsnID,ExhID,TskType,LrdResult) values (@p0,@p1,@p2,'电话','已联络')", task, psn, exh);
            Assert.Equal(1, TTask.DeleteRepeateRecordFromTask(task, "", "电话", ""));
            Assert.Equal(1, TTask.GetTelResultStat(exh).Tables[0].Rows.Count);
        }

        [Fact]
        public void ContactRecordsCreateCheckAndResults()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "电话");
            string psn = Person(Mark());
            // The second call for the same person and task returns the first record id instead of
            // making another.
            string lrd = TLinkRecord.AddVisitorToTask("电话", psn, task, exh, "info", "me", "1");
            Assert.Equal(lrd, TLinkRecord.AddVisitorToTask("电话", psn, task, exh, "info", "me", "1"));
            Assert.True(TLinkRecord.CheckIsVisiotrInTask(psn, task));
            string solo = Person(Mark());
            // A person without a company still gets a record.
            Sql("update Person set ComID=null where PsnID=@p0", solo);
            Assert.NotEqual("", TLinkRecord.AddVisitorToTask("电话", solo, task, exh, "info", "me", "1"));
            // Before any result the text is 未联络; afterwards it is the state and reason joined by a
            // colon.
            Assert.Equal("未联络", TLinkRecord.GetLinkResult(psn, task));
            Assert.Equal(1, TLinkRecord.SetLinkResult(lrd, "已联络", "同意"));
            Assert.Equal("已联络:同意", TLinkRecord.GetLinkResult(psn, task));
            TLinkRecord r = new TLinkRecord();
            r.LrdID = lrd;
            r.GetOne();
            Assert.Equal(psn, r.PsnID);
            TLinkRecord note = new TLinkRecord();
            note.PsnID = psn;
            note.LrdName = "回访";
            Assert.True(note.AddOneRecord(note));   // no plan or next time set
        }

        [Fact]
        public void SkipUnlockAndOwnerFromPotentialVisitors()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "电话");
            string psn = Person(Mark());
            string lrd = TLinkRecord.AddVisitorToTask("电话", psn, task, exh, "", "me", "1");
            Sql("update LinkRecord set LrdPlanTime='2014-01-01 08:00:00' where LrdID=@p0", lrd);
            TLinkRecord r = new TLinkRecord();
            r.LrdID = lrd;
            r.GetOne();
            // Skip moves the plan time to the next day: 2014-01-01 becomes 2014-01-02.
            r.Skip();
            Assert.StartsWith("2014-01-02", Sql("select convert(varchar(10),LrdPlanTime,120) from LinkRecord where LrdID=@p0", lrd));
            // Owner 77 of the potential visitor is copied to the person's record in the task.
            Sql("insert into PotentialVisitor(ExhID,PsnID,PtvOwnerID) values (@p0,@p1,77)", exh, psn);
            Assert.Equal(1, TLinkRecord.SetLinkRecordOwnerByPotential(task, psn));
            Assert.Equal("77", Sql("select LrdOwnerID from LinkRecord where LrdID=@p0", lrd));
            // State '1' with a last link time 40 minutes old is a lock old enough for
            // UnlockLinkRecord to reset to '0'.
            Sql("update LinkRecord set LrdLinkState='1',LrdLastLinkTime=dateadd(mi,-40,getdate()) where LrdID=@p0", lrd);
            TLinkRecord.UnlockLinkRecord();
            Assert.Equal("0", Sql("select LrdLinkState from LinkRecord where LrdID=@p0", lrd));
        }

        [Fact]
        public void CampaignTargets()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string oja = NewCampaign(exh);
            string a = Person(mark), b = Person(mark);
            // The SQL yields the two marked persons, and both become campaign targets.
            Assert.Equal(2, TPersonLink.AddToPersonLinkFromSql("select PsnID from Person where PsnRemark='" + mark + "'", oja, "me"));
            TPersonLink filter = new TPersonLink();
            filter.OjaID = oja;
            Assert.Equal(2, filter.GetList().Tables[0].Rows.Count);
            // No contact records exist yet for the campaign.
            Assert.Equal(0, filter.GetLinkRecordCount());
            string plk = Sql("select PlkID from PersonLink where OjaID=@p0 and PsnID=@p1", oja, a);
            Assert.Equal(1, TPersonLink.DeleteRecords(plk));
            Assert.Equal(1, filter.GetList().Tables[0].Rows.Count);
        }

        [Fact]
        public void ExhibitorCampaignsOfAnExhibition()
        {
            string exh = TPersonJoinTests.NewExhibition();
            // Saves the exhibitor campaign and stores its id in ExhInviteActorOjaID; its name is
            // the prefix 展 followed by 招展, and it gets one task.
            Assert.Equal(1, TObjectActive.GenerateOjbectActiveForActor(exh, "1", "2030-01-01", "展", "21"));
            string invite = Sql("select ExhInviteActorOjaID from Exhibition where ExhID=@p0", exh);
            Assert.Equal("展招展", Sql("select OjaName from ObjectActive where OjaID=@p0", invite));
            Assert.Equal("1", TObjectActive.GetTaskCount(invite));
            TObjectActive list = new TObjectActive();
            list.ExhID = exh;
            Assert.Equal(2, list.GetList().Tables[0].Rows.Count);
        }

        [Fact]
        public void TagsSetInBulkAndSingleChoiceTypesReplace()
        {
            string psn = Person(Mark());
            // StpIfMulti 0 makes the type single choice, so setting silver replaces gold and
            // leaves one ObjectSort row.
            string type = Sql("insert into SortType(StpName,StpIfMulti,StpIfPublic,StpType) values ('级别',0,1,'人员') select @@identity");
            string gold = Sql("insert into Sort(StpID,SorName) values (@p0,'金') select @@identity", type);
            string silver = Sql("insert into Sort(StpID,SorName) values (@p0,'银') select @@identity", type);
            Assert.True(TObjectSort.SetSort("p", "1", psn, gold));
            Assert.True(TObjectSort.SetSort("p", "1", psn, silver));
            Assert.Equal(silver, Sql("select SorID from ObjectSort where OjsSource='p' and OjsSourceID=@p0", psn));
            Assert.Equal(psn, TObjectSort.GetSort("p", psn, "1", "系统管理员").Select("SorID=" + silver)[0]["OjsSourceID"].ToString());
            // A tag of a company-type sort type is not returned for a person.
            string company = Sql("insert into SortType(StpName,StpType) values ('规模','公司') insert into Sort(StpID,SorName) values (@@identity,'大') select @@identity");
            Assert.Empty(TObjectSort.GetSort("p", psn, "1", "").Select("SorID=" + company));
            Assert.Equal(1, TObjectSort.DeleteSort("p", "1", psn, silver));
            Assert.Empty(TObjectSort.GetSort("p", psn, "1", "系统管理员").Select("OjsSourceID=" + psn));
        }

        [Fact]
        public void PermissionCheck()
        {
            string code = Mark();
            // The right is assigned to target 31. A code with a bracketed suffix still matches it,
            // and target 32 has no assignment.
            Sql("insert into SystemRight(StrCode) values (@p0) insert into SystemRightAssign(StrID,SraTargetID) values (@@identity,31)", code);
            Assert.True(TObjectSort.CheckRightNew("31", code + "(x)"));
            Assert.False(TObjectSort.CheckAuthByNewTB("32", code));
        }

        [Fact]
        public void MailQueue()
        {
            string mark = Mark();
            TMailTask mail = new TMailTask();
            mail.Subject = "主题";
            mail.TargetName = mark;
            mail.TargetMail = mark + "@test.cn";
            mail.Content = "c:/x.html";
            mail.CreateTime = "2014-01-01";
            // The plain insert adds the mail only. With a record it also adds a LinkRecord whose
            // id goes into ContactID, hence 2.
            Assert.Equal(1, mail.Insert(mail));
            TLinkRecord link = new TLinkRecord();
            link.PsnID = Person(mark);
            link.ComID = "0";
            link.TskID = NewTask("0", "0", "EMAIL");
            link.LrdLastLinkStfID = "1";
            Assert.Equal(2, mail.Insert(mail, link));
            string id = Sql("select max(TaskID) from FaxInfo.dbo.MailTask where TargetName=@p0", mark);
            Assert.Equal(id, mail.GetList(link.TskID).Tables[0].Rows[0]["TaskID"].ToString());
            string lrd = Sql("select ContactID from FaxInfo.dbo.MailTask where TaskID=@p0", id);
            Assert.Equal(link.PsnID, Sql("select PsnID from LinkRecord where LrdID=@p0", lrd));
            TMailTask one = new TMailTask();
            one.TaskID = id;
            one.GetOne();
            Assert.Equal(mark, one.TargetName);
            // Deleting the mail also deletes its contact record, so 2 rows go and the lookup then
            // gives "".
            Assert.Equal(2, new TMailTask().Delete(id));
            Assert.Equal("", Sql("select PsnID from LinkRecord where LrdID=@p0", lrd));
        }

        [Fact]
        public void AppointmentsAndTheBookingLimit()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string booker = TPersonJoinTests.NewJoin(Person(Mark()), exh), other = TPersonJoinTests.NewJoin(Person(Mark()), exh);
            int limit = 2 + int.Parse(Sql("select count(*) from MatchMakingInfo where MmiPersonID=@p0", booker));   // other tests' rows may carry that number
            Assert.True(TMatchMakingInfo.CheckIfCanBook(booker, limit));
            for (int i = 0; i < 2; i++)
            {
                TMatchMakingInfo m = new TMatchMakingInfo();
                m.ExhID = exh;
                m.MmiPersonID = booker;
                m.MmiInvitePersonID = other;
                m.MmiBTime = "2014-05-01 10:00:00";
                m.MmiDuringMinute = "30";
                m.MmiSysState = "已确认";
                Assert.True(m.Insert() > 0);
            }
            // Two confirmed bookings use up the two-place margin set above.
            Assert.False(TMatchMakingInfo.CheckIfCanBook(booker, limit));
            // Counted from the invited side: both bookings name other.
            Assert.Equal("2", TMatchMakingInfo.GetInviteCountByState("已确认", other, "被预约"));
            TMatchMakingInfo list = new TMatchMakingInfo();
            list.ExhID = exh;
            list.MmiPersonID = booker;
            Assert.Equal(2, list.GetList().Tables[0].Rows.Count);
            Assert.Equal("展会", TMatchMakingInfo.GetExhiNameByExhID(exh));
            string visitor = Person(Mark());
            TPersonJoinTests.NewJoin(visitor, exh);
            TPersonJoinTests.NewJoin(visitor, TPersonJoinTests.NewExhibition());
            TMatchMakingInfo invite = new TMatchMakingInfo();
            invite.ExhID = exh;
            invite.MmiInvitePersonID = visitor;
            invite.MmiReson = "Tom's 洽谈";
            invite.MmiSysState = "申请";
            Assert.True(invite.Insert() > 0);
            // The one 申请 invitation is listed once, even though the visitor is registered for two
            // exhibitions.
            Assert.Single(new TMatchMakingInfo().GetPersonInviteList(exh).Tables[0].Rows);
            TMatchMakingInfo byReason = new TMatchMakingInfo();
            byReason.ExhID = exh;
            byReason.MmiReson = invite.MmiReson;
            Assert.Single(byReason.GetList().Tables[0].Rows);   // a reason with a quote
        }

        [Fact]
        public void FieldChangesOfAPerson()
        {
            TPerson before = TPersonTests.BlankFilter(), after = TPersonTests.BlankFilter();
            before.PsnName = after.PsnName = "张三";
            before.PsnTel1 = "021-1";
            after.PsnTel1 = "021-1 ";
            TDataChangeHistory history = new TDataChangeHistory();
            // A trailing space in the phone number does not count as a change; a different number
            // does.
            Assert.False(history.CompVisitor(history, before, after));
            after.PsnTel1 = "021-2";
            Assert.True(history.CompVisitor(history, before, after));
            history.DchSource = "person";
            history.DchSourceID = Person(Mark());
            history.DchFieldDes = "电话";
            history.DchCreateTime = "2014-05-01 10:00:00";
            int id = history.Insert();
            // The creation time is stored as given, to the second.
            Assert.Equal("2014-05-01 10:00:00", Sql("select convert(varchar(19),DchCreateTime,120) from DataChangeHistory where DchID=@p0", id));
        }

        [Fact]
        public void PhotoAndCardUrls()
        {
            string psn = Person(Mark());
            TPersonExtend ext = new TPersonExtend();
            ext.PsnID = psn;
            ext.PedPhotoUrl = "/photo/" + psn + ".jpg";
            // Insert saves one row, which GetOne finds again by PsnID.
            Assert.Equal(1, ext.Insert());
            TPersonExtend one = new TPersonExtend();
            one.PsnID = psn;
            one.GetOne();
            Assert.Equal("/photo/" + psn + ".jpg", one.PedPhotoUrl);
        }
    }
}
