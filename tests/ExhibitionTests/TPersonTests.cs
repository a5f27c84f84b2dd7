/*
 * Runs the person business class TPerson against a live database, the way the program calls it,
 * using rows each test makes for itself. Each test tags its rows with a fresh mark, a random user
 * id or a new exhibition, so most assertions are scoped by that tag rather than by table totals.
 * The static helpers are shared fixtures that TaskTests also imports. Mark makes the tag,
 * NewPerson saves a company and a person, Blank builds an all-empty search filter, and Sql/Table
 * run parameterised fixture SQL. Exhibitions and registrations come from TPersonJoinTests through
 * the static import, and rows are left in place when a test ends.
 */
using System;
using System.Data;
using System.Reflection;
using BusinessWorkBench;
using CommonBasic.Data;
using RenroRen.Business.Person;
using Xunit;
using static ExhibitionTests.TPersonJoinTests;

namespace ExhibitionTests
{
    /// <summary>TPerson's jobs, called as the program calls them, against the database with data of the test's own.</summary>
    public class TPersonTests
    {
        /// <summary>
        /// One generator shared by every helper, so values drawn in quick succession differ: it
        /// feeds phone numbers, email and login suffixes and the six-digit user ids.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// "m" followed by the first 10 hex digits of a new GUID, giving an 11-character tag; a
        /// query filtered by it sees only the rows of the test that made it.
        /// </summary>
        public static string Mark() { return "m" + Guid.NewGuid().ToString("N").Substring(0, 10); }

        /// <summary>A saved person whose name holds the mark; returns its PsnID.</summary>
        public static string NewPerson(string mark, string name = "张三", string com = "上海华为电子科技有限公司")
        {
            // The fields set here are the ones later tests read back: the remark carries the mark,
            // and state 正常 is the active state (CheckLogin answers 3 once it becomes 删除). The
            // login name is the mark plus 0..999, so CheckLoginCodes makes a duplicate login
            // explicitly instead of relying on a collision.
            TPerson p = new TPerson();
            p.PsnName = name;
            p.PsnComName = com;
            p.PsnRemark = mark;
            p.PsnTel1 = "021-" + random.Next(1000000, 9999999);
            p.PsnEmail = mark + random.Next(1000) + "@test.cn";
            p.PsnMobile = "139" + random.Next(10000000, 99999999);
            p.PsnLoginName = mark + random.Next(1000);
            p.PsnLoginPwd = "pwd";
            p.PsnSysState = "正常";
            p.PsnType = "主联系人";
            p.PsnCity = "上海";
            p.PsnCreateTime = "2014-03-01 09:00:00";
            // A new Company row is inserted for every person even when names repeat, and the
            // @@identity of that insert becomes ComID, so each person has a company of its own;
            // tests that look up ComID rely on this.
            p.ComID = Sql("insert into Company(ComName,ComSysState) values (@p0,'正常') select @@identity", com);
            // Insert returns the new key; a value of 0 or less fails the test here, before callers
            // use the id.
            int id = p.Insert();
            Assert.True(id > 0);
            return id.ToString();
        }

        /// <summary>A search filter: every string field blank, as the search pages post it.</summary>
        public static T Blank<T>() where T : new()
        {
            T p = new T();
            // Only public fields are visited, and only string ones are blanked. The four metadata
            // names are skipped so they keep whatever new T() gave them; non-string fields stay as
            // constructed.
            foreach (FieldInfo f in typeof(T).GetFields())
                if (f.FieldType == typeof(string) && f.Name != "TableName" && f.Name != "DatabaseColVsFieldName" && f.Name != "IdColumnName" && f.Name != "ElseString")
                    f.SetValue(p, "");
            return p;
        }

        public static TPerson BlankFilter() { return Blank<TPerson>(); }

        /// <summary>Fixture SQL with its values bound as @p0, @p1, ...: the first cell of its result, "" if none.</summary>
        public static string Sql(string sql, params object[] values)
        {
            DataTable t = Table(sql, values);
            // A missing table or an empty result gives ""; otherwise the first cell is turned into
            // text, so counts and identities come back as strings such as "2", and a NULL cell
            // (DBNull) also gives "".
            return t == null || t.Rows.Count == 0 ? "" : t.Rows[0][0].ToString();
        }

        /// <summary>Fixture SQL with its values bound as @p0, @p1, ...: its first result (null if it has none).</summary>
        public static DataTable Table(string sql, params object[] values)
        {
            // The values array binds in order to @p0, @p1, ...; the NotNull assert makes a failing
            // fixture statement fail the test instead of returning quietly.
            DataSet ds = DbAutoUtil.ExecuteDataSet(sql, values, "");
            Assert.NotNull(ds);
            // Statements that return no result set, such as a plain update, yield no tables, hence
            // null, which Sql turns into "".
            return ds.Tables.Count == 0 ? null : ds.Tables[0];
        }

        /// <summary>
        /// A random six-digit user id, so UserDataBox rows, saved searches and log entries of this
        /// test are unlikely to mix with those of other runs.
        /// </summary>
        static string UserID() { return random.Next(100000, 999999).ToString(); }

        [Fact]
        public void LoadAndSaveOnePerson()
        {
            // Round trip: save, read back by PsnID, change one column, read again, then delete and
            // confirm the row is gone.
            string mark = Mark();
            string id = NewPerson(mark);
            TPerson p = new TPerson();
            p.PsnID = id;
            p.GetOne();
            Assert.Equal("张三", p.PsnName);
            Assert.Equal(mark, p.PsnRemark);
            // A fresh object with only the key and the rank set; the reads that follow show Update
            // changes just that column and leaves the name as it was rather than blanking it.
            TPerson change = new TPerson();
            change.PsnID = id;
            change.PsnRank = "经理";
            Assert.Equal(1, change.Update());
            p = new TPerson();
            p.PsnID = id;
            p.GetOne();
            Assert.Equal("经理", p.PsnRank);
            Assert.Equal("张三", p.PsnName);
            // Update also stamps PsnModifyTime, so the field is no longer empty.
            Assert.NotEqual("", TPerson.GetVisitorFieldByID("PsnModifyTime", id));
            Assert.Equal(1, TPerson.Delete(id));
            // After Delete the lookup by id finds no row and gives "".
            Assert.Equal("", TPerson.GetVisitorFieldByID("PsnName", id));
        }

        [Fact]
        public void QueryByExample()
        {
            string mark = Mark();
            NewPerson(mark, "李四");
            NewPerson(mark, "王五");
            // Query by example: fields that are set narrow the search and fields left null add no
            // condition, so of two persons sharing the mark only the name picks 李四.
            TPerson filter = new TPerson();
            filter.PsnRemark = mark;
            filter.PsnName = "李四";
            DataSet ds = filter.GetList();
            Assert.Equal(1, ds.Tables[0].Rows.Count);
            Assert.Equal("李四", ds.Tables[0].Rows[0]["PsnName"]);
            Assert.Empty(TPerson.GetVisitorListFromVisitorIDs(new[] { " " }).Rows);   // no ids, no persons
        }

        [Fact]
        public void CheckLoginCodes()
        {
            string mark = Mark();
            string id = NewPerson(mark);
            TPerson p = new TPerson();
            p.PsnID = id;
            p.GetOne();
            string login = p.PsnLoginName;
            // Return codes traced by these calls: 0 for a match, 1 for an unknown login, 2 for a
            // wrong password, 3 for a person whose state is not 正常, 4 for a login name held by two
            // persons.
            Assert.Equal(0, new TPerson().CheckLogin("loginname", login, "loginpwd", "pwd"));
            Assert.Equal(1, new TPerson().CheckLogin("loginname", login + "x", "loginpwd", "pwd"));
            Assert.Equal(2, new TPerson().CheckLogin("loginname", login, "loginpwd", "bad"));
            // The state is put back to 正常 afterwards, so the duplicate check below starts from an
            // active person.
            Sql("update Person set PsnSysState='删除' where PsnID=@p0", id);
            Assert.Equal(3, new TPerson().CheckLogin("loginname", login, "loginpwd", "pwd"));
            Sql("update Person set PsnSysState='正常' where PsnID=@p0", id);
            // The twin shares the mark; its login name is then overwritten with the first person's
            // to make the duplicate that gives code 4.
            string twin = NewPerson(mark);
            Sql("update Person set PsnLoginName=@p0 where PsnID=@p1", login, twin);
            Assert.Equal(4, new TPerson().CheckLogin("loginname", login, "loginpwd", "pwd"));
            // An empty login name finds nobody, and PsnID stays null instead of being set to "".
            TPerson nobody = new TPerson();
            nobody.PsnLoginName = "";
            nobody.GetOneByPsnLoginName();
            Assert.Null(nobody.PsnID);

            // Returns 2 because both persons now share the login name, so both passwords change to
            // "new".
            Assert.Equal(2, TPerson.UpdateLoginPwd(login, "new"));
            TPerson again = new TPerson();
            again.PsnLoginName = login;
            again.PsnLoginPwd = "new";
            again.GetOneByPsnLoginNameAndPwd();
            Assert.NotNull(again.PsnID);
            // Login name and password alone now match two persons; adding the exhibition narrows
            // it, and only the first person is registered there, so PsnID comes back as id and not
            // the twin.
            again = new TPerson();
            again.PsnLoginName = login;
            again.PsnLoginPwd = "new";
            again.ExhID = NewExhibition();
            NewJoin(id, again.ExhID);
            again.GetOneByPsnLoginNameAndPwdAndExhID();
            Assert.Equal(id, again.PsnID);
        }

        [Fact]
        public void NormaliseNameAreaAndAddress()
        {
            // Makes sure ZipTel has a 苏州 row (area code 0512, zip 215000) for CreatArea to find;
            // the guard keeps reruns from adding duplicates.
            SqlHelper.ExecuteSQL("if not exists (select * from ZipTel where ZptCity='苏州') begin insert into ZipTel(ZptProvince,ZptCity,ZptArea,ZptCityCode,ZptZipCode) values ('江苏','苏州','华东','0512','215000') end");
            TVisDeal deal = new TVisDeal();
            TPerson p = BlankFilter();
            p.PsnName = "欧阳修先生";
            // The trailing honorific 先生 is split off into PsnGender, and the English names are
            // filled in with the two-character surname 欧阳 kept as one surname: Ouyang and Xiu.
            p.UnifyVisName(",", ";", deal, "1");
            Assert.Equal("欧阳修", p.PsnName);
            Assert.Equal("先生", p.PsnGender);
            Assert.Equal("Ouyang", p.PsnLastEName);
            Assert.Equal("Xiu", p.PsnFirstEName);

            p.PsnComName = "某某公司";
            p.PsnTel1 = "0512-66778899";
            p.PsnAddress = "江苏省苏州市人民路1号";
            // City, province, country and zip are derived from the phone area code and the
            // address; country comes out as 中国 and the zip is the 215000 of the ZipTel row.
            p.CreatArea(deal);
            Assert.Equal("苏州", p.PsnCity);
            Assert.Equal("江苏", p.PsnProvince);
            Assert.Equal("中国", p.PsnCountry);
            Assert.Equal("215000", p.PsnZipCode);
            // The instance form joins the province-and-city part and the street with a comma.
            Assert.Equal("江苏省苏州市,人民路1号", p.CreatMailAddress(deal));
            // The static form only prefixes the province name to the street, with no comma and no
            // city.
            Assert.Equal("宁夏人民路1号", TPerson.CreatMailAddress("人民路1号", "宁夏", "银川", deal));

            p.PsnComName = "苏州华为电子科技有限公司";
            // UnitNameUnify needs an open connection; it returns the company name cut into
            // pipe-separated parts (city, key name, trade words, legal form) and stores the city
            // and key name on the person, as the next two asserts show.
            using (System.Data.Common.DbConnection cnn = System.Data.Common.DbProviderFactories.GetFactory("SqlServerStandIn").CreateConnection())
            {
                cnn.ConnectionString = DataLayerTests.Conn;
                cnn.Open();
                Assert.Equal("苏州|华为|科技|电子|有限公司", p.UnitNameUnify(cnn));
            }
            Assert.Equal("苏州", p.PsnComCityKey);
            Assert.Equal("华为", p.PsnComNameKey);

            string rank = Mark();
            // A UnifyDict row keyed by a fresh mark maps to rank 经理; asked for the 职位 type,
            // GetUnifyInfo returns it wrapped in semicolons.
            Sql("insert into UnifyDict(UfdKey,UfdUnifyRank) values (@p0,'经理')", rank);
            Assert.Equal(";经理;", TPerson.GetUnifyInfo(rank, "", "", "", "职位"));
        }

        [Fact]
        public void SearchByProfileFieldsWithBlankAndNotBlankKeywords()
        {
            string mark = Mark();
            string user = UserID();
            NewPerson(mark);
            string noTel = NewPerson(mark);
            Sql("update Person set PsnTel1='' where PsnID=@p0", noTel);
            // An SQL fragment appended to every search below, so counts include only this test's
            // two persons.
            string scope = " and PsnRemark='" + mark + "'";
            TPerson filter = BlankFilter();
            // 空白 and 非空 are keywords for an empty and a non-empty field, not literal text; with
            // one of the two phones cleared, each finds 1.
            filter.PsnTel = "空白";
            // These search methods return the match count as the first cell of the first table.
            Assert.Equal("1", TPerson.GetPersonListByInfo(filter, "", user, "u", "", "", "", scope).Tables[0].Rows[0][0].ToString());
            filter.PsnTel = "非空";
            Assert.Equal("1", TPerson.GetPersonListByInfo(filter, "", user, "u", "", "", "", scope).Tables[0].Rows[0][0].ToString());
            filter.PsnTel = "";
            filter.PsnName = "张";
            Assert.Equal("2", TPerson.GetPersonListByInfo(filter, "", user, "u", "", "", "", scope).Tables[0].Rows[0][0].ToString());
            // Gives 2, the same count as the search just run under this user id and user type.
            Assert.Equal("2", TPerson.GetSearchPersonCount(user, "u"));
            // The mark is matched inside PsnEmail, and both emails start with it.
            Assert.Equal("2", TPerson.GetPersonListByUnitKey("PsnEmail", "0", new[] { mark }, "", user, "u", scope, "").Tables[0].Rows[0][0].ToString());
            Sql("update Person set PsnRank='经理' where PsnID=@p0", noTel);
            // The field list names two columns; only noTel has rank 经理, so the count is 1.
            Assert.Equal("1", TPerson.GetVisitorListByRankDept("PsnRank,PsnDept", new[] { "经理" }, "", user, "u", "Potential", scope).Tables[0].Rows[0][0].ToString());
            // The value list is comma-separated, and one of its entries contains a single quote;
            // the search still runs and both persons match by company.
            Assert.Equal("2", TPerson.GetVisitorListByFilter("PsnComName", "O'Brien Ltd,上海华为电子科技有限公司", "", user, "u", scope).Tables[0].Rows[0][0].ToString());   // a name with a quote
            Assert.Equal("2", TPerson.GetVisitorListByFull(new[] { "PsnRemark,5" }, "", user, "u", scope).Tables[0].Rows[0][0].ToString());
            // The answer rows reuse noTel's id as PasID; the filter ";7:8:;" asks for question 7
            // answered with 8, which only noTel has.
            Sql("insert into PersonAnswers(PasID,PsnID) values (@p0,@p0) insert into AnswerAndQuestion(PasID,QusID,AnsID) values (@p0,7,8)", noTel);
            Assert.Equal("1", TPerson.GetVisitorListByExhiQa(";7:8:;", "", "", user, "u", scope).Tables[0].Rows[0][0].ToString());
        }

        [Fact]
        public void SearchByParticipation()
        {
            string mark = Mark();
            string user = UserID();
            string exh = NewExhibition();
            // Two persons, only one registered for exh, so the registration list counts 1.
            NewJoin(NewPerson(mark), exh);
            NewPerson(mark);
            Assert.Equal("1", TPerson.GetPersonListFromReg(exh, "", user, "u").Tables[0].Rows[0][0].ToString());
            Sql("update PersonJoin set PsjAddress='人民路1号' where PsjPreExhID=@p0", exh);
            // A PersonJoin filter with every field blank; the address uses % as a wildcard.
            TPersonJoin psj = TPersonJoinTests.BlankFilter();
            psj.PsjAddress = "人民路%";
            Assert.Equal("1", TPerson.GetSearchDataSetPerjoin("", user, "s", psj, " and PsjPreExhID=" + exh).Tables[0].Rows[0][0].ToString());
            string exh2 = NewExhibition(), spotted = NewPerson(mark);
            // The spotted person is registered for both exhibitions. Each registration gets the
            // mark as visitor card and a SpotArrival row with position 经理, so the "and" search
            // over both ids finds that one person.
            foreach (string e in new[] { exh, exh2 })
                Sql("update PersonJoin set PsjVisitorCard=@p0 where PsjID=@p1 insert into SpotArrival(SalVisitorCard,SalPosition,PsnExhIDs) values (@p0,'经理',@p2)", mark, NewJoin(spotted, e), e);
            Assert.Equal("1", TPerson.GetVisitorListBySpot("经理", "", exh + "," + exh2, "and", "", "", false, user, "u").Tables[0].Rows[0][0].ToString());
            string contact = NewPerson(mark);
            TActor actor = new TActor();
            // An exhibitor row for the contact's company, then a registration of type 展商 changed
            // to 联系人, which GetPersonListFromAtrJoin counts as the exhibitor's contact.
            actor.AtrID = Sql("insert into Actor(ExhID,ComID) values (@p0,@p1) select @@identity", exh, TPerson.GetVisitorFieldByID("ComID", contact));
            Sql("update PersonJoin set PsjType='联系人' where PsjID=@p0", NewJoin(contact, exh, "展商"));
            Assert.Equal("1", TPerson.GetPersonListFromAtrJoin(exh, "", user, actor, "u").Tables[0].Rows[0][0].ToString());   // the exhibitor's contact
            Assert.Equal("1", TPerson.GetVisitorListBySpot("经理", " and SalVisitorCard='" + mark + "'", "", "", "", "", false, user, "u").Tables[0].Rows[0][0].ToString());   // no exhibition chosen
            // Three persons are registered for exh (the first, spotted and contact), and all get
            // continent 亚洲. The 空白 search still counts 3, because it tests the registration's
            // continent.
            Sql("update Person set PsnContinent='亚洲' where PsnID in (select PsnID from PersonJoin where PsjPreExhID=@p0)", exh);
            TPerson blankContinent = BlankFilter();
            blankContinent.PsnContinent = "空白";     // of the registration, not of the person
            Assert.Equal("3", TPerson.GetVisitorListByInfo(blankContinent, exh, "", user, "u", "", "", "").Tables[0].Rows[0][0].ToString());
        }

        [Fact]
        public void SearchByContactResults()
        {
            string mark = Mark();
            string user = UserID();
            string id = NewPerson(mark);
            NewPerson(mark);
            // One contact record with state 已联络 for one of the two persons; the condition refers
            // to the person table through alias a.
            Sql("insert into LinkRecord(PsnID,TskID,LrdLinkState,LrdSysState) values (@p0,0,'已联络','正常')", id);
            Assert.Equal("1", TPerson.GetVisitorListByLink(" and LrdLinkState='已联络' and a.PsnID in (select PsnID from Person where PsnRemark='" + mark + "')", "", user, "u", "").Tables[0].Rows[0][0].ToString());
        }

        [Fact]
        public void SearchPlumbing()
        {
            string mark = Mark();
            string user = UserID();
            string id = NewPerson(mark);
            // Puts the person into the user's box with source 'v'; the scope condition built next
            // limits a search to that box, so the raw query counts 1.
            Sql("insert into UserDataBox(UdbUserID,UdbUserType,UdbSource,UdbSourceID) values (@p0,'u','v',@p1)", user, id);
            string scope = TPerson.GetUserDataScopeCondition(user, "u", "1", false, "", "", "", "");
            Assert.Equal(1, TPerson.GetPersonSearchResult("select PsnID from Person where 1=1 " + scope, "u", user));
            Assert.Equal("1", TPerson.GetSearchDataSet("", user, "u").Tables[0].Rows[0][0].ToString());
            string exh = NewExhibition();
            NewJoin(id, exh);
            // With one registrant in exh, the first company of the generated unit list is that
            // person's company.
            Assert.Equal(TPerson.GetVisitorFieldByID("ComID", id), TPerson.GenerateUnitListAndGetFirst(exh, "2014-02-01", "2014-04-01", "", "or", "", "ComID", user, "u"));
            // Mode "0" builds a contains match with % on both sides.
            Assert.Equal("PsnName like '%张%'", TPerson.PareSql("PsnName", "张", "0"));
        }

        [Fact]
        public void StatisticsByFieldLogTheExport()
        {
            string mark = Mark();
            string user = UserID();
            NewPerson(mark);
            NewPerson(mark);
            // Grouping by City puts both marked persons under 上海. The "Export" purpose also writes
            // an OperationLog row under the user id, which the last assert checks for.
            DataSet ds = TPerson.GetStatListByKey("City", false, false, "u", user, "", "", "Export", " and PsnRemark='" + mark + "'");
            Assert.Equal("上海", ds.Tables[0].Rows[0]["charkey"]);
            Assert.StartsWith("2", ds.Tables[0].Rows[0]["StatCount"].ToString());
            Assert.NotEqual("0", Sql("select count(*) from OperationLog where OplUserID=@p0", user));
        }

        [Fact]
        public void FindDuplicatesAndMergeAllOrNothing()
        {
            string mark = Mark();
            // Replaces the duplicate rules of type 'v' with two: Rate 50 and PsnComName 60.
            Sql("delete from RepeatSet where RpsType='v' insert into RepeatSet(RpsType,RpsFieldName,RpsPercent) values ('v','Rate','50'),('v','PsnComName','60')");
            string first = NewPerson(mark, "赵六" + mark);
            TPerson twin = BlankFilter();
            // PsnID "0" marks an unsaved person. FindRepeat returns the id of the saved person it
            // duplicates, here first, and "0" once the company differs.
            twin.PsnID = "0";
            twin.PsnName = "赵六" + mark;
            twin.PsnComName = "上海华为电子科技有限公司";
            Assert.Equal(first, twin.FindRepeat());
            twin.PsnComName = "别的公司";
            Assert.Equal("0", twin.FindRepeat());

            // Second duplicates first and has a registration. Merging into first moves the
            // registration to first and deletes second, while the other person's two registrations
            // in otherExh stay 正常.
            string second = NewPerson(mark, "赵六" + mark);
            string exh = NewExhibition();
            NewJoin(second, exh);
            string other = NewPerson(mark), otherExh = NewExhibition(), otherPre = NewJoin(other, otherExh);
            NewJoin(other, otherExh, "现场观众");
            TPerson keep = new TPerson();
            keep.PsnID = first;
            keep.GetOne();
            Assert.Equal(first, keep.MergePerson(second));
            Assert.Equal(first, Sql("select PsnID from PersonJoin where PsjPreExhID=@p0", exh));
            Assert.Equal("0", Sql("select count(*) from Person where PsnID=@p0", second));
            Assert.Equal("正常", Sql("select PsjSysState from PersonJoin where PsjID=@p0", otherPre));

            // a failing statement leaves everything as it was
            SqlHelper.ExecuteSQL("alter table TelHistory rename column PsnID to PsnIDx");
            try
            {
                string third = NewPerson(mark, "赵六" + mark);
                NewJoin(third, exh);
                Assert.Equal("", keep.MergePerson(third));
                Assert.Equal("1", Sql("select count(*) from Person where PsnID=@p0", third));
                // The highest PsnID registered for exh is still third, since third was saved after
                // first.
                Assert.Equal(third, Sql("select max(PsnID) from PersonJoin where PsjPreExhID=@p0", exh));
            }
            finally { SqlHelper.ExecuteSQL("alter table TelHistory rename column PsnIDx to PsnID"); }
        }

        [Fact]
        public void DeleteAndRecycleBin()
        {
            string mark = Mark();
            string a = NewPerson(mark), b = NewPerson(mark);
            // b gets a contact record; LogicDelete then marks only a as 删除 and returns 1, leaving
            // b active.
            Sql("insert into LinkRecord(PsnID,TskID) values (@p0,0)", b);
            Assert.Equal(1, TPerson.LogicDelete(a + "," + b, "7"));
            Assert.Equal("删除", TPerson.GetVisitorFieldByID("PsnSysState", a));
            Assert.Equal("正常", TPerson.GetVisitorFieldByID("PsnSysState", b));
            Assert.True(TPerson.GetDeletedPersonList().Tables[0].Select("PsnID=" + a).Length == 1);
            // Rollback restores 正常. ClearDeletedPerson works on a logically deleted person, hence
            // the second LogicDelete, and removes the row.
            TPerson.RollBackDeletedPerson(a);
            Assert.Equal("正常", TPerson.GetVisitorFieldByID("PsnSysState", a));
            TPerson.LogicDelete(a, "7");
            Assert.True(TPerson.ClearDeletedPerson(a) > 0);
            Assert.Equal("", TPerson.GetVisitorFieldByID("PsnID", a));
        }

        [Fact]
        public void ContactBox()
        {
            string mark = Mark();
            string user = UserID();
            string a = NewPerson(mark), b = NewPerson(mark);
            // Both persons go into the user's box with source 'v', which the box methods below
            // read.
            foreach (string id in new[] { a, b })
                Sql("insert into UserDataBox(UdbUserID,UdbUserType,UdbSource,UdbSourceID) values (@p0,'u','v',@p1)", user, id);
            Assert.Equal(2, TPerson.GetPersonListInBox(user, "u", "v").Tables[0].Rows.Count);
            Sql("update Person set PsnComName='别的公司' where PsnID=@p0", b);
            Assert.Equal("2", TPerson.GetVisitorListByMid("PsnComName", "0", "", "", "", user, "u").Tables[0].Rows[0][0].ToString());
            Sql("update Person set PsnRank='经理' where PsnID=@p0", a);
            // Blanks the named column for the persons in this user's box.
            TPerson.ClearPersonColumns("PsnRank", user, "u", "v");
            Assert.Equal("", TPerson.GetVisitorFieldByID("PsnRank", a));
            Assert.Equal(2, TPerson.GetExportDataFromBox("", user, "u", "v").Tables[0].Rows.Count);
            // Takes only a out of the box, so one person remains.
            Assert.Equal(1, TPerson.ClearPersonInBox(a, user, "u", "v"));
            Assert.Equal(1, TPerson.GetPersonListInBox(user, "u", "v").Tables[0].Rows.Count);
        }

        [Fact]
        public void HandPersonsToStaff()
        {
            string mark = Mark();
            string id = NewPerson(mark);
            Assert.True(TPerson.CheckVisibility("56", id));      // nobody named: visible to all
            // Once granted to user 55, the person is visible to 55 only; revoking makes it visible
            // to all again.
            Assert.Equal(1, TPerson.GrantPersonToUser("55", id, "1"));
            Assert.True(TPerson.CheckVisibility("55", id));
            Assert.False(TPerson.CheckVisibility("56", id));
            Assert.Equal(1, TPerson.RevokePerson("55", id, "1"));
            Assert.True(TPerson.CheckVisibility("56", id));
        }

        [Fact]
        public void ProfileHistoryViews()
        {
            string mark = Mark();
            string id = NewPerson(mark);
            string exh = NewExhibition();
            NewJoin(id, exh);
            Assert.Equal(1, TPerson.GetJoinHis(id).Rows.Count);
            // Two change entries for the person; GetChangedFiled returns their field descriptions
            // comma-joined, 地址 before 电话.
            Sql("insert into DataChangeHistory(DchSource,DchSourceID,DchFieldDes) values ('person',@p0,'电话'),('person',@p0,'地址')", id);
            Assert.Equal("地址,电话", TPerson.GetChangedFiled(id));
            // No phone history before the batch below inserts one.
            Assert.Equal(0, TPerson.GetTelHistory(id).Rows.Count);
            // One batch inserts a questionnaire and an answer, a phone history row, and an
            // activity with its application; @@identity in the last insert takes the Activity id
            // inserted just before it.
            Sql("insert into Questionnaires(QsnID,QsnName) values (@p0,'问卷') insert into PersonAnswers(PsnID,QsnID,PasTime,PasSource) values (@p0,@p0,getdate(),'网站')"
                + " insert into TelHistory(PsnID,LrdID,ThyLinkNum,ThyResult,ThyReason,ThyLinkTime,StfName) values (@p0,0,@p1,'已联络','会来','2014-05-01','王')"
                + " insert into Activity(AtyDate,AtyBTime,AtyETime,AtySource) values ('2014-05-01','09:00','11:00','主办') insert into ActivityApply(AtyID,AtaSource,AtaSourceID) values (@@identity,'观众',@p0)",
                id, mark);
            Assert.Equal("网站", TPerson.GetAnserInfo(id).Rows[0]["PasSource"]);
            // LinkResult joins staff name, result, reason and time with underscores; the mark,
            // used as the link number, selects this row.
            Assert.Equal("王_已联络_会来_2014-05-01 00:00:00.000", TPerson.GetRecentLinkInfoByNum("-1", "", mark, "").Tables[0].Rows[0]["LinkResult"]);
            // AtyTime is the date followed by begin and end times in brackets.
            Assert.Equal("2014-05-01(09:00-11:00)", TPerson.GetActivityJoinHistory(id).Rows[0]["AtyTime"]);
        }

        [Fact]
        public void KeepParticipationInSync()
        {
            string mark = Mark();
            string id = NewPerson(mark);
            string e1 = NewExhibition(), e2 = NewExhibition();
            NewJoin(id, e1);
            NewJoin(id, e2);
            // Writes the person's exhibitions into PsnExhIDs as a comma list: two registrations
            // give two parts.
            Assert.True(TPerson.GeneratePersonJoinExhiInfo(id));
            Assert.Equal(2, TPerson.GetVisitorFieldByID("PsnExhIDs", id).Split(',').Length);
            string code = Sql("select ExhCode from Exhibition where ExhID=@p0", e1);
            Assert.True(TPerson.CheckIsVisitorInExhi(id, code));
            TPerson p = new TPerson();
            p.PsnID = id;
            p.GetOne();
            // Leaving the job clears the company name and appends 确认离职 to the remark.
            Assert.True(p.QuitJob("1"));
            Assert.Equal("", TPerson.GetVisitorFieldByID("PsnComName", id));
            Assert.EndsWith("确认离职", TPerson.GetVisitorFieldByID("PsnRemark", id));
            p.ComID = "-1";
            Assert.False(p.QuitJob("1"));       // not of that company
        }

        [Fact]
        public void VisitorCardNumbers()
        {
            string exh = NewExhibition();
            // The card number is stored as given, leading zeros included.
            Assert.Equal(1, TPerson.SetMaxCardNo(exh, "000100"));
            Assert.Equal("000100", TPerson.GetExhiMaxCardNo(exh));
            // Cards 0001, 9 and 10 are set; the current number is "10", so the comparison is
            // numeric (as text, "9" would win).
            foreach (string card in new[] { "0001", "9", "10" })
                Sql("update PersonJoin set PsjVisitorCard=@p0 where PsjID=@p1", card, NewJoin(NewPerson(Mark()), exh));
            Assert.Equal("10", TPerson.GetVisitorCurrentCardNo(Sql("select ExhCode from Exhibition where ExhID=@p0", exh)));
        }

        [Fact]
        public void NearbyContacts()
        {
            string mark = Mark();
            string a = NewPerson(mark), b = NewPerson(mark, "李四");
            // Both persons get zip and city equal to the mark, so they are each other's only
            // neighbours.
            Sql("update Person set PsnZipCode=@p0,PsnCity=@p0 where PsnRemark=@p0", mark);
            TPerson p = new TPerson();
            p.PsnID = a;
            p.PsnZipCode = mark;
            // The person asked about is left out, so b is the only row returned.
            Assert.Equal(b, p.GetNearbyPerson().Tables[0].Rows[0]["PsnID"].ToString());   // TOP in each branch of the UNION
            Assert.Single(p.GetNearbyPerson().Tables[0].Rows);
        }

        [Fact]
        public void BulkAttributeUpdateChecksTheColumn()
        {
            string mark = Mark();
            string a = NewPerson(mark), b = NewPerson(mark);
            // The argument is "ids;column;value" with ids comma-separated; both persons are
            // updated, giving 2.
            Assert.Equal(2, TPerson.UpdateVisitorAttr(a + "," + b + ";PsnLevel;VIP"));
            Assert.Equal("VIP", TPerson.GetVisitorFieldByID("PsnLevel", b));
            // A column part that is not a plain column name throws ArgumentException.
            Assert.Throws<ArgumentException>(() => TPerson.UpdateVisitorAttr(a + ";PsnLevel=1--;x"));
        }

        [Fact]
        public void MergeTemplate()
        {
            // A 链接域 entry named 网址 turns the 网址 column into a link whose URL has ($ID$) replaced
            // by the row's ID.
            SqlHelper.ExecuteSQL("if not exists (select * from Dict where DctType='链接域' and DctName='网址') begin insert into Dict(DctType,DctName,DctCode) values ('链接域','网址','http://x.cn/?id=($ID$)') end");
            DataSet ds = new DataSet();
            DataTable t = ds.Tables.Add();
            t.Columns.Add("ID");
            t.Columns.Add("姓名");
            t.Columns.Add("网址");
            t.Rows.Add("5", "Smith & Sons", "主页");
            // Each $column$ is replaced by that row's value, HTML-escaped (& becomes &amp;), and
            // the result lands in a new ReturnInfo column; the link text is the cell's own value.
            Assert.True(TPerson.MergeTemplate(ds, "$姓名$您好 $网址$", ""));
            Assert.Equal("Smith &amp; Sons您好 <a href=\"http://x.cn/?id=5\" target=\"_blank\">主页</a>", t.Rows[0]["ReturnInfo"]);
        }
    }
}
