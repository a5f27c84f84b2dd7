/*
 * Exercises the SqlHelper, DbUniversalUtil and DbUtil data helpers straight against the database,
 * checking row counts, scalars, error results, the refusal and logging of suspicious SQL,
 * transactions and paging. Each test works only on Dict rows of a freshly generated DctType, so
 * tests can run together without seeing each other's rows. Setup rows go in through the
 * parameterised TPersonTests.Sql, while the helpers under test take SQL built by string
 * concatenation.
 */
using System;
using System.Data;
using System.IO;
using CommonBasic.Data;
using CommonBasic.File;
using Xunit;

namespace ExhibitionTests
{
    /// <summary>CommonBasic.Data against the database, through SQL Server's stand-in.</summary>
    public class DataLayerTests
    {
        /// <summary>
        /// Passed to the overloads that take an explicit connection string; the overloads without
        /// it use whatever connection the helpers are set up with.
        /// </summary>
        public const string Conn = "Host=127.0.0.1;Port=5432;Database=exhibition;Username=exhibition;Password=exhibition";

        /// <summary>A dictionary type of this test's own, so tests don't see each other's rows.</summary>
        static string NewType() { return "t" + Guid.NewGuid().ToString("N").Substring(0, 12); }

        /// <summary>
        /// Inserts through TPersonTests.Sql rather than a helper under test, so setup does not
        /// depend on the code being checked; DctSort is 1 for every row.
        /// </summary>
        static void AddDict(string type, string code, string name)
        {
            TPersonTests.Sql("insert into Dict(DctType,DctCode,DctName,DctSort) values (@p0,@p1,@p2,1)", type, code, name);
        }

        [Fact]
        public void SqlHelperQueriesChangesAndScalars()
        {
            string type = NewType();
            AddDict(type, "a", "甲");
            AddDict(type, "b", "乙");
            // order by DctCode puts a before b, so row 0 carries 甲.
            DataSet ds = SqlHelper.ExecuteDataset("select DctCode, DctName from Dict where DctType='" + type + "' order by DctCode");
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("甲", ds.Tables[0].Rows[0]["DctName"]);
            // The rows land in a DataSet table named after the fourth argument, t.
            Assert.Equal(2, DbUniversalUtil.GetSqlDataSet("select DctCode from Dict where DctType='" + type + "'", 0, 0, "t", Conn).Tables["t"].Rows.Count);
            // ExecuteSQL returns the affected row count, here 2, one for each Dict row of this
            // type.
            Assert.Equal(2, SqlHelper.ExecuteSQL("update Dict set DctSort=2 where DctType='" + type + "'"));
            // Scalars come back as strings, so the 2 written above reads as "2".
            Assert.Equal("2", SqlHelper.ExecuteScalar("select top 1 DctSort from Dict where DctType='" + type + "'"));
            Assert.Equal(1, SqlHelper.ExecuteSQL("update Dict set DctName='O＇Neil' where DctType='" + type + "' and DctCode='b'"));   // the full-width apostrophe stays
            // No matching row gives an empty string, not null.
            Assert.Equal("", SqlHelper.ExecuteScalar("select DctSort from Dict where DctType='none" + type + "'"));
            // The overloads taking Conn behave alike: deleting one of the two rows leaves a count
            // of 1.
            Assert.Equal(1, SqlHelper.ExecuteSQL("delete from Dict where DctType='" + type + "' and DctCode='a'", Conn));
            Assert.Equal("1", SqlHelper.ExecuteScalar("select count(*) from Dict where DctType='" + type + "'", Conn));
        }

        [Fact]
        public void SqlHelperErrorsGiveZeroOrMinusOne()
        {
            // A failing statement gives 0 from the default-connection overload but -1 from the one
            // taking a connection string, so callers must check for both.
            Assert.Equal(0, SqlHelper.ExecuteSQL("update NoSuchTable set x=1"));
            Assert.Equal(-1, SqlHelper.ExecuteSQL("update NoSuchTable set x=1", Conn));
            // A failed query gives null rather than an empty DataSet.
            Assert.Null(SqlHelper.ExecuteDataset("select * from NoSuchTable"));
        }

        [Fact]
        public void SuspiciousSqlIsRefusedAndLogged()
        {
            string type = NewType();
            // A value holding a script tag is refused with 0 rows, and the count below shows
            // nothing was inserted.
            Assert.Equal(0, SqlHelper.ExecuteSQL("insert into Dict(DctType,DctName) values ('" + type + "','<script>')"));
            // A hexadecimal literal in the SQL is refused as well, with null.
            Assert.Null(SqlHelper.ExecuteDataset("select * from Dict where DctSort=0x01"));
            Assert.Equal("0", SqlHelper.ExecuteScalar("select count(*) from Dict where DctType='" + type + "'"));
            // Refusals go to a log file named after today's date in FileLog.LogFolder.
            string log = File.ReadAllText(Path.Combine(FileLog.LogFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Contains("可疑的SQL注入", log);
            // The log keeps the refused SQL text, which is why this test's own type string shows
            // up in it.
            Assert.Contains(type, log);
        }

        [Fact]
        public void TransactionRunsAllOrNone()
        {
            string type = NewType();
            // Both inserts commit together.
            Assert.True(SqlHelper.ExecuteTransaction(new[] {
                "insert into Dict(DctType,DctCode) values ('" + type + "','a')",
                "insert into Dict(DctType,DctCode) values ('" + type + "','b')" }));
            // The failing second statement rolls back the first, so c is never kept and the count
            // stays at 2.
            Assert.False(SqlHelper.ExecuteTransaction(new[] {
                "insert into Dict(DctType,DctCode) values ('" + type + "','c')",
                "insert into NoSuchTable values (1)" }));
            Assert.Equal("2", SqlHelper.ExecuteScalar("select count(*) from Dict where DctType='" + type + "'"));
            // Returns the last statement's result, and the select sees the update run before it in
            // the same transaction: row 1, code b, has DctName x.
            DataSet last = SqlHelper.ExecuteDataSetTransaction(new[] {
                "update Dict set DctName='x' where DctType='" + type + "'",
                "select DctCode, DctName from Dict where DctType='" + type + "' order by DctCode" });
            Assert.Equal(2, last.Tables[0].Rows.Count);
            Assert.Equal("x", last.Tables[0].Rows[1]["DctName"]);
        }

        [Fact]
        public void PagingReturnsTheRequestedPage()
        {
            string type = NewType();
            for (int i = 1; i <= 5; i++) AddDict(type, "c" + i, "n" + i);
            // Both paging arguments are 2, so this call does not tell page number from page size.
            // Either way, page 2 of two rows out of c1 to c5 is c3 and c4.
            DataSet page = SqlHelper.ExecuteDatasetPage("select DctCode from Dict where DctType='" + type + "' order by DctCode", 2, 2);
            Assert.Equal(2, page.Tables[0].Rows.Count);
            Assert.Equal("c3", page.Tables[0].Rows[0][0]);
            Assert.Equal("c4", page.Tables[0].Rows[1][0]);
        }

        [Fact]
        public void DbUtilReadsDictionariesAndDataSets()
        {
            string type = NewType();
            // Codes start with the type so they stay unique across tests, because the lookups
            // below search by code alone.
            AddDict(type, type + "1", "北京");
            AddDict(type, type + "2", "上海");
            Assert.Equal("上海", DbUtil.GetDictionaryNameByCode("DctCode", "DctName", "Dict", type + "2"));
            // The code list is accepted both quoted and as bare comma-separated codes, and the
            // names come back joined by commas, here 北京 then 上海.
            Assert.Equal("北京,上海", DbUtil.GetDictionaryNamesByCodeValue("DctCode", "DctName", "Dict", "'" + type + "1','" + type + "2'"));
            Assert.Equal("北京,上海", DbUtil.GetDictionaryNamesByCodeValue("DctCode", "DctName", "Dict", type + "1," + type + "2"));
            // A given table name names the DataSet table.
            DataSet ds = DbUtil.GetSqlDataSet("select DctName from Dict where DctType='" + type + "'", "dict", "");
            Assert.Equal(2, ds.Tables["dict"].Rows.Count);
            // An empty table name leaves the DataSet's default name, Table.
            ds = DbUtil.GetSqlDataSet("select DctName from Dict where DctType='" + type + "'", "", Conn);
            Assert.Equal(2, ds.Tables["Table"].Rows.Count);
            Assert.Equal(2, DbUtil.ExecuteSQL("update Dict set DctSort=5 where DctType='" + type + "'", Conn));
            Assert.Equal(-1, DbUtil.ExecuteSQL("update NoSuchTable set x=1", Conn));
            // The person created after this read takes a later value from the same sequence, so
            // its ID must be greater.
            int next = DbUtil.GetCurrentSequenceValue("person_psnid_seq", 1);
            Assert.True(int.Parse(TPersonTests.NewPerson(type)) > next);
        }
    }
}
