using System;
using System.Data;
using CommonBasic.Data;
using RenroRen.Business.Person;
using Xunit;

namespace ExhibitionTests
{
    /// <summary>Campaigns, tasks and contact records (TTask, TLinkRecord, TPersonLink, TObjectActive, TObjectSort,
    /// TMailTask, TMessageTask, TMatchMakingInfo, TDataChangeHistory, TPersonExtend), with data of the test's own.</summary>
    public class TaskTests
    {
        static string Mark() { return TPersonTests.Mark(); }

        static string NewCampaign(string exh)
        {
            TObjectActive oja = new TObjectActive();
            oja.ExhID = exh;
            oja.OjaName = "campaign" + Mark();
            oja.OjaTargetType = "个人";
            oja.OjaBDate = "2014-01-01";
            oja.OjaEDate = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
            oja.OjaRemark = "备注";
            return oja.Insert().ToString();
        }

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
            if (email != null) SqlHelper.ExecuteSQL("update Person set PsnEmail='" + email + "',PsnEmail1=" + (email1 == null ? "null" : "'" + email1 + "'") + " where PsnID=" + id);
            return id;
        }

        [Fact]
        public void LoadAndListTasks()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string oja = NewCampaign(exh);
            string task = NewTask(exh, oja, "电话");
            TTask t = new TTask();
            t.TskID = task;
            t.GetOne();
            Assert.Equal("电话", t.TskType);
            t = new TTask();
            t.TskID = task;
            t.GetOne(DataLayerTests.Conn);
            Assert.Equal(oja, t.OjaID);
            Assert.Equal("1", TTask.GetExhiTaskCount(exh));
            Assert.Equal(task, TTask.GetTaskIDList(exh, "电话").Trim(','));
            Assert.Equal("1", TObjectActive.GetTaskCount(oja));
            Assert.Equal("备注", SqlHelper.ExecuteScalar("select OjaRemark from ObjectActive where OjaID=" + oja));
        }

        [Fact]
        public void PhoneTasksAreSpreadEvenlyOverTheStaff()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "电话");
            string ids = "";
            for (int i = 0; i < 5; i++) ids += (i > 0 ? "," : "") + Person(mark);
            Assert.Equal(5, TTask.AddPersonToTask(task, ids, "", "", "", "me", "1", "11,12", "127.0.0.1", false));
            string paged = NewTask(exh, NewCampaign(exh), "电话");        // one page of the list
            Assert.Equal(5, TTask.AddPersonToTask2(paged, ids, 5, 1, "", "", "", "me", "1", "11,12", "127.0.0.1", false, 0, 5));
            foreach (string t in new[] { task, paged })
            {
                DataTable split = SqlHelper.ExecuteDataset("select LrdOwnerID, count(*) as n from LinkRecord where TskID=" + t + " group by LrdOwnerID order by LrdOwnerID").Tables[0];
                Assert.Equal(2, split.Rows.Count);
                Assert.Equal("2", split.Rows[0]["n"].ToString());
                Assert.Equal("3", split.Rows[1]["n"].ToString());
            }
            Assert.Equal(0, TTask.AddPersonToTask(task, ids, "", "", "", "me", "1", "11,12", "127.0.0.1", false));
        }

        [Fact]
        public void EmailTasksQueueAMailEachAndSkipTheUnsubscribed()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string template = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "task.html");
            System.IO.File.WriteAllText(template, "$姓名$: 欢迎", System.Text.Encoding.GetEncoding("gb2312"));
            string task = NewTask(exh, NewCampaign(exh), "EMAIL", template, "1");
            string a = Person(mark, mark + "a@test.cn"), b = Person(mark, mark + "b@test.cn", mark + "b1@test.cn"), gone = Person(mark, mark + "x@test.cn");
            TPersonJoinTests.NewJoin(a, exh);
            SqlHelper.ExecuteSQL("insert into EmailUnSubscribe(EusEmail) values ('" + mark + "x@test.cn')");
            Assert.Equal(2, TTask.AddPersonToTask(task, a + "," + b + "," + gone, "", "files", "", "me", "1", "", "127.0.0.1", true));
            DataTable mails = SqlHelper.ExecuteDataset("select TargetMail, Subject, Content from FaxInfo.dbo.MailTask where TargetMail like '" + mark + "%' order by TargetMail").Tables[0];
            Assert.Equal(2, mails.Rows.Count);
            Assert.Equal("张三您好", mails.Rows[0]["Subject"]);
            Assert.Equal("张三: 欢迎", System.IO.File.ReadAllText(mails.Rows[0]["Content"].ToString(), System.Text.Encoding.GetEncoding("gb2312")));
            Assert.Equal("2", SqlHelper.ExecuteScalar("select count(*) from LinkRecord where TskID=" + task + " and LrdLinkState='已联络' and LrdSysState='正常'"));
            Assert.Equal("100.00%", TTask.GetMailResultStat(exh, "1").Tables[0].Rows[0]["PreRegistPercent"]);   // pre-registered of the exhibition's pre-registrations

            string shared = NewTask(exh, NewCampaign(exh), "EMAIL", template);   // one file for every mail
            SqlHelper.ExecuteSQL("update Task set TskIfShare=true where TskID=" + shared);
            Assert.Equal(1, TTask.AddPersonToTask(shared, a, "", "files", "", "me", "1", "", "127.0.0.1", true));
            string file = SqlHelper.ExecuteScalar("select Content from FaxInfo.dbo.MailTask where ContactID in (select LrdID from LinkRecord where TskID=" + shared + ")");
            Assert.Equal("$姓名$: 欢迎", System.IO.File.ReadAllText(file, System.Text.Encoding.GetEncoding("gb2312")));
        }

        [Fact]
        public void FaxTasksQueueAFaxEach()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "传真", "c:/fax/invite.doc");
            string a = Person(mark), noFax = Person(mark);
            SqlHelper.ExecuteSQL("update Person set PsnFax1='021-6666' where PsnID=" + a);
            Assert.Equal(1, TTask.AddPersonToTask(task, a + "," + noFax, "", "", "", "me", "1", "", "127.0.0.1", false));
            Assert.Equal(System.IO.Path.Combine("files", "Fax", "exhibition", task, "invite.doc"), SqlHelper.ExecuteScalar("select FaxFile from FaxInfo.dbo.FaxTask where TargetFax like '021-6666%'  order by TaskID desc"));
            DataSet ds = new DataSet();                  // a list of the page: the row without a fax gives no record, the next one still does
            ds.Tables.Add().Columns.AddRange(new[] { new DataColumn("PsnID"), new DataColumn("姓名"), new DataColumn("传真") });
            string c = Person(mark);
            DbAutoUtil.ExecuteSQL("update Person set PsnFax1=@p0 where PsnID=@p1 insert into PersonLink(PsnID,OjaID) values (@p1,@p2)", new object[] { mark, int.Parse(c), int.Parse(NewCampaign(exh)) }, "");
            ds.Tables[0].Rows.Add(Person(mark), "李四", "");
            ds.Tables[0].Rows.Add(c, "王五", mark);
            Assert.Equal(1, TTask.AddPersonToTask(task, ds, "", "", "", "me", "1", "", "127.0.0.1"));
            Assert.Equal("王五", SqlHelper.ExecuteScalar("select TargetName from FaxInfo.dbo.FaxTask where TargetFax='" + mark + "'"));
        }

        [Fact]
        public void CompanyTasksQueueForTheirContacts()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "短信", "$姓名$，请来展会");
            string psn = Person(mark);
            string com = TPerson.GetVisitorFieldByID("ComID", psn);
            SqlHelper.ExecuteSQL("insert into PersonLink(PsnID,ComID,OjaID) select PsnID,ComID,OjaID from Person, Task where PsnID=" + psn + " and TskID=" + task);
            Assert.True(TTask.AddComPersonToTask(task, com, "", "", "", "me", "1", "127.0.0.1") > 0);
            string mobile = TPerson.GetVisitorFieldByID("PsnMobile", psn);
            Assert.Equal("张三，请来展会", SqlHelper.ExecuteScalar("select content from MessageTask where Mobile='" + mobile + "'"));
        }

        [Fact]
        public void OpenACompanyContactRecordForACall()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string oja = NewCampaign(exh);
            string task = NewTask(exh, oja, "电话");
            string psn = Person(Mark());
            string com = TPerson.GetVisitorFieldByID("ComID", psn);
            SqlHelper.ExecuteSQL("insert into PersonJoin(PsnID,ComID,PsjType,PsjSysState,PsjPreExhID) values (" + psn + "," + com + ",'主联系人','正常'," + exh + ")");
            string[] info = TTask.GetComLinkRecordByOja(oja, com, "", "1", "me", exh);
            Assert.Equal(task, info[0]);
            Assert.Equal(psn, info[1]);
            Assert.Equal(info[2], TTask.GetComLinkRecordByTask(oja, task, com, "", "1", "me", exh)[2]);
            Assert.Equal("1", SqlHelper.ExecuteScalar("select count(*) from PersonLink where ComID=" + com + " and OjaID=" + oja));
            string chosen = Person(Mark());
            Assert.NotNull(TTask.GetComLinkRecordByOja(oja, TPerson.GetVisitorFieldByID("ComID", chosen), chosen, "1", "me", exh)[2]);
        }

        [Fact]
        public void RemoveDuplicateRecordsAndResultStatistics()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "电话");
            string psn = Person(Mark());
            for (int i = 0; i < 2; i++) SqlHelper.ExecuteSQL("insert into LinkRecord(TskID,PsnID,ExhID,TskType,LrdResult) values (" + task + "," + psn + "," + exh + ",'电话','已联络')");
            Assert.Equal(1, TTask.DeleteRepeateRecordFromTask(task, "", "电话", ""));
            Assert.Equal(1, TTask.GetTelResultStat(exh).Tables[0].Rows.Count);
        }

        [Fact]
        public void ContactRecordsCreateCheckAndResults()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "电话");
            string psn = Person(Mark());
            string lrd = TLinkRecord.AddVisitorToTask("电话", psn, task, exh, "info", "me", "1");
            Assert.Equal(lrd, TLinkRecord.AddVisitorToTask("电话", psn, task, exh, "info", "me", "1"));
            Assert.True(TLinkRecord.CheckIsVisiotrInTask(psn, task));
            string solo = Person(Mark());
            SqlHelper.ExecuteSQL("update Person set ComID=null where PsnID=" + solo);
            Assert.NotEqual("", TLinkRecord.AddVisitorToTask("电话", solo, task, exh, "info", "me", "1"));
            Assert.Equal("未联络", TLinkRecord.GetLinkResult(psn, task));
            Assert.Equal(1, TLinkRecord.SetLinkResult(lrd, "已联络", "同意"));
            Assert.Equal("已联络:同意", TLinkRecord.GetLinkResult(psn, task));
            TLinkRecord r = new TLinkRecord();
            r.LrdID = lrd;
            r.GetOne();
            Assert.Equal(psn, r.PsnID);
        }

        [Fact]
        public void SkipUnlockAndOwnerFromPotentialVisitors()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string task = NewTask(exh, NewCampaign(exh), "电话");
            string psn = Person(Mark());
            string lrd = TLinkRecord.AddVisitorToTask("电话", psn, task, exh, "", "me", "1");
            SqlHelper.ExecuteSQL("update LinkRecord set LrdPlanTime='2014-01-01 08:00:00' where LrdID=" + lrd);
            TLinkRecord r = new TLinkRecord();
            r.LrdID = lrd;
            r.GetOne();
            r.Skip();
            Assert.StartsWith("2014-01-02", SqlHelper.ExecuteScalar("select convert(varchar(10),LrdPlanTime,120) from LinkRecord where LrdID=" + lrd));
            SqlHelper.ExecuteSQL("insert into PotentialVisitor(ExhID,PsnID,PtvOwnerID) values (" + exh + "," + psn + ",77)");
            Assert.Equal(1, TLinkRecord.SetLinkRecordOwnerByPotential(task, psn));
            Assert.Equal("77", SqlHelper.ExecuteScalar("select LrdOwnerID from LinkRecord where LrdID=" + lrd));
            SqlHelper.ExecuteSQL("update LinkRecord set LrdLinkState='1',LrdLastLinkTime=dateadd(mi,-40,getdate()) where LrdID=" + lrd);
            TLinkRecord.UnlockLinkRecord();
            Assert.Equal("0", SqlHelper.ExecuteScalar("select LrdLinkState from LinkRecord where LrdID=" + lrd));
        }

        [Fact]
        public void CampaignTargets()
        {
            string mark = Mark();
            string exh = TPersonJoinTests.NewExhibition();
            string oja = NewCampaign(exh);
            string a = Person(mark), b = Person(mark);
            Assert.Equal(2, TPersonLink.AddToPersonLinkFromSql("select PsnID from Person where PsnRemark='" + mark + "'", oja, "me"));
            TPersonLink filter = new TPersonLink();
            filter.OjaID = oja;
            Assert.Equal(2, filter.GetList().Tables[0].Rows.Count);
            Assert.Equal(0, filter.GetLinkRecordCount());
            string plk = SqlHelper.ExecuteScalar("select PlkID from PersonLink where OjaID=" + oja + " and PsnID=" + a);
            Assert.Equal(1, TPersonLink.DeleteRecords(plk));
            Assert.Equal(1, filter.GetList().Tables[0].Rows.Count);
        }

        [Fact]
        public void ExhibitorCampaignsOfAnExhibition()
        {
            string exh = TPersonJoinTests.NewExhibition();
            Assert.Equal(1, TObjectActive.GenerateOjbectActiveForActor(exh, "1", "2030-01-01", "展", "21"));
            string invite = SqlHelper.ExecuteScalar("select ExhInviteActorOjaID from Exhibition where ExhID=" + exh);
            Assert.Equal("展招展", SqlHelper.ExecuteScalar("select OjaName from ObjectActive where OjaID=" + invite));
            Assert.Equal("1", TObjectActive.GetTaskCount(invite));
            TObjectActive list = new TObjectActive();
            list.ExhID = exh;
            Assert.Equal(2, list.GetList().Tables[0].Rows.Count);
        }

        [Fact]
        public void TagsSetInBulkAndSingleChoiceTypesReplace()
        {
            string psn = Person(Mark());
            string type = SqlHelper.ExecuteScalar("insert into SortType(StpName,StpIfMulti,StpIfPublic,StpType) values ('级别',0,1,'人员') select @@identity");
            string gold = SqlHelper.ExecuteScalar("insert into Sort(StpID,SorName) values (" + type + ",'金') select @@identity");
            string silver = SqlHelper.ExecuteScalar("insert into Sort(StpID,SorName) values (" + type + ",'银') select @@identity");
            Assert.True(TObjectSort.SetSort("p", "1", psn, gold));
            Assert.True(TObjectSort.SetSort("p", "1", psn, silver));
            Assert.Equal(silver, SqlHelper.ExecuteScalar("select SorID from ObjectSort where OjsSource='p' and OjsSourceID=" + psn));
            Assert.Equal(psn, TObjectSort.GetSort("p", psn, "1", "系统管理员").Select("SorID=" + silver)[0]["OjsSourceID"].ToString());
            string company = SqlHelper.ExecuteScalar("insert into SortType(StpName,StpType) values ('规模','公司') insert into Sort(StpID,SorName) values (@@identity,'大') select @@identity");
            Assert.Empty(TObjectSort.GetSort("p", psn, "1", "").Select("SorID=" + company));
            Assert.Equal(1, TObjectSort.DeleteSort("p", "1", psn, silver));
            Assert.Empty(TObjectSort.GetSort("p", psn, "1", "系统管理员").Select("OjsSourceID=" + psn));
        }

        [Fact]
        public void PermissionCheck()
        {
            string right = SqlHelper.ExecuteScalar("insert into SystemRight(StrCode) values ('" + Mark() + "') select @@identity");
            string code = SqlHelper.ExecuteScalar("select StrCode from SystemRight where StrID=" + right);
            SqlHelper.ExecuteSQL("insert into SystemRightAssign(StrID,SraTargetID) values (" + right + ",31)");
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
            Assert.Equal(1, mail.Insert(mail));
            TLinkRecord link = new TLinkRecord();
            link.PsnID = Person(mark);
            link.ComID = "0";
            link.TskID = NewTask("0", "0", "EMAIL");
            link.LrdLastLinkStfID = "1";
            Assert.Equal(2, mail.Insert(mail, link));
            string id = SqlHelper.ExecuteScalar("select max(TaskID) from FaxInfo.dbo.MailTask where TargetName='" + mark + "'");
            Assert.Equal(id, mail.GetList(link.TskID).Tables[0].Rows[0]["TaskID"].ToString());
            string lrd = SqlHelper.ExecuteScalar("select ContactID from FaxInfo.dbo.MailTask where TaskID=" + id);
            Assert.Equal(link.PsnID, SqlHelper.ExecuteScalar("select PsnID from LinkRecord where LrdID=" + lrd));
            TMailTask one = new TMailTask();
            one.TaskID = id;
            one.GetOne();
            Assert.Equal(mark, one.TargetName);
            Assert.Equal(2, new TMailTask().Delete(id));
            Assert.Equal("", SqlHelper.ExecuteScalar("select PsnID from LinkRecord where LrdID=" + lrd));
        }

        [Fact]
        public void SmsQueueReads()
        {
            TMessageTask sms = new TMessageTask();
            sms.Mobile = "13700000001";
            sms.content = Mark();
            int id = sms.Insert();
            TMessageTask one = new TMessageTask();
            one.TID = id.ToString();
            one.GetOne();
            Assert.Equal(sms.content, one.content);
            TMessageTask filter = new TMessageTask();
            filter.content = sms.content;
            Assert.Equal(1, filter.GetList().Tables[0].Rows.Count);
        }

        [Fact]
        public void AppointmentsAndTheBookingLimit()
        {
            string exh = TPersonJoinTests.NewExhibition();
            string booker = TPersonJoinTests.NewJoin(Person(Mark()), exh), other = TPersonJoinTests.NewJoin(Person(Mark()), exh);
            Assert.True(TMatchMakingInfo.CheckIfCanBook(booker, 2));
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
            Assert.False(TMatchMakingInfo.CheckIfCanBook(booker, 2));
            Assert.Equal("2", TMatchMakingInfo.GetInviteCountByState("已确认", other, "被预约"));
            TMatchMakingInfo list = new TMatchMakingInfo();
            list.MmiPersonID = booker;
            Assert.Equal(2, list.GetList().Tables[0].Rows.Count);
            Assert.Equal("展会", TMatchMakingInfo.GetExhiNameByExhID(exh));
            string visitor = Person(Mark());
            TPersonJoinTests.NewJoin(visitor, exh);
            TPersonJoinTests.NewJoin(visitor, TPersonJoinTests.NewExhibition());
            TMatchMakingInfo invite = new TMatchMakingInfo();
            invite.ExhID = exh;
            invite.MmiInvitePersonID = visitor;
            invite.MmiReson = "洽谈";
            Assert.True(invite.Insert() > 0);
            Assert.Single(new TMatchMakingInfo().GetPersonInviteList(exh).Tables[0].Rows);
        }

        [Fact]
        public void FieldChangesOfAPerson()
        {
            TPerson before = TPersonTests.BlankFilter(), after = TPersonTests.BlankFilter();
            before.PsnName = after.PsnName = "张三";
            before.PsnTel1 = "021-1";
            after.PsnTel1 = "021-1 ";
            TDataChangeHistory history = new TDataChangeHistory();
            Assert.False(history.CompVisitor(history, before, after));
            after.PsnTel1 = "021-2";
            Assert.True(history.CompVisitor(history, before, after));
            history.DchSource = "person";
            history.DchSourceID = "1";
            history.DchFieldDes = "电话";
            history.DchCreateTime = "2014-05-01 10:00:00";
            int id = history.Insert();
            Assert.Equal("2014-05-01 10:00:00", SqlHelper.ExecuteScalar("select convert(varchar(19),DchCreateTime,120) from DataChangeHistory where DchID=" + id));
        }

        [Fact]
        public void PhotoAndCardUrls()
        {
            string psn = Person(Mark());
            TPersonExtend ext = new TPersonExtend();
            ext.PsnID = psn;
            ext.PedPhotoUrl = "/photo/" + psn + ".jpg";
            Assert.Equal(1, ext.Insert());
            TPersonExtend one = new TPersonExtend();
            one.PsnID = psn;
            one.GetOne();
            Assert.Equal("/photo/" + psn + ".jpg", one.PedPhotoUrl);
        }
    }
}
