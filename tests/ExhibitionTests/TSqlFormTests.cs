using System;
using System.Data;
using CommonBasic.Data;
using Xunit;

namespace ExhibitionTests
{
    /// <summary>The T-SQL forms the project sends, run through SqlHelper as the code runs them: one family a test.</summary>
    public class TSqlFormTests
    {
        static string NewType() { return "t" + Guid.NewGuid().ToString("N").Substring(0, 12); }

        /// <summary>Two Dict rows of a type of the test's own: code a (sort 1) and code b (sort 2).</summary>
        static string TwoDicts()
        {
            string type = NewType();
            SqlHelper.ExecuteSQL("insert into Dict(DctType,DctCode,DctName,DctSort,DctCraeteTime) values ('" + type + "','a','Alpha ',1,'2014-03-05 08:09:10')");
            SqlHelper.ExecuteSQL("insert into Dict(DctType,DctCode,DctName,DctSort,DctCraeteTime) values ('" + type + "','b','Beta',2,'2014-03-06 00:00:00')");
            return type;
        }

        [Fact]
        public void TopAndAliasEqualsExpression()
        {
            string type = TwoDicts();
            DataTable dt = SqlHelper.ExecuteDataset("select top 1 DctCode, Name=DctName, Other=(select top (1+0) DctCode from Dict where DctType='"
                + type + "' order by DctSort desc) from Dict where DctType='" + type + "' order by DctSort").Tables[0];
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("a", dt.Rows[0]["DctCode"]);
            Assert.Equal("Alpha ", dt.Rows[0]["Name"]);
            Assert.Equal("b", dt.Rows[0]["Other"]);
            // INSERT ... SELECT with alias = expr items; INSERT without INTO
            Assert.Equal(1, SqlHelper.ExecuteSQL("insert Dict(DctType,DctCode,DctName) select DctType=DctType, DctCode='c', DctName=(select DctName from Dict where DctType='"
                + type + "' and DctCode='b') from Dict where DctType='" + type + "' and DctCode='a'"));
            Assert.Equal("Beta", SqlHelper.ExecuteScalar("select DctName from Dict where DctType='" + type + "' and DctCode='c'"));
        }

        [Fact]
        public void BuiltInFunctions()
        {
            string type = TwoDicts();
            DataRow r = SqlHelper.ExecuteDataset("select Convert(Char(10),DctCraeteTime,120) as d120, convert(varchar(19),DctCraeteTime,120) as t120,"
                + " convert(varchar,DctCraeteTime,111) as d111, convert(varchar(23),DctCraeteTime,21) as t21, cast(DctSort as varchar(5))+'x' as c,"
                + " convert(int,'12')+1 as i, len(DctName) as l, charindex('ph',DctName) as ci, left(DctName,2)+right(DctCode,1) as lr,"
                + " substring(DctName,2,3) as s, year(DctCraeteTime) as y, datediff(d,DctCraeteTime,dateadd(dd,3,DctCraeteTime)) as dd,"
                + " datediff(n,DctCraeteTime,dateadd(mi,5,DctCraeteTime)) as dm, dateadd(ss,rand()*0,DctCraeteTime) as ss,"
                + " isnull(DctRemarks,'none') as nl, 'No.'+convert(varchar,DctSort)+' '+DctCode as cat, datediff(d,getdate(),getdate()) as g"
                + " from Dict where DctType='" + type + "' and DctCode='a'").Tables[0].Rows[0];
            Assert.Equal("2014-03-05", r["d120"]);
            Assert.Equal("2014-03-05 08:09:10", r["t120"]);
            Assert.Equal("2014/03/05", r["d111"]);
            Assert.Equal("2014-03-05 08:09:10.000", r["t21"]);
            Assert.Equal("1x", r["c"]);
            Assert.Equal(13, Convert.ToInt32(r["i"]));
            Assert.Equal(5, Convert.ToInt32(r["l"]));
            Assert.Equal(3, Convert.ToInt32(r["ci"]));
            Assert.Equal("Ala", r["lr"]);
            Assert.Equal("lph", r["s"]);
            Assert.Equal(2014, Convert.ToInt32(r["y"]));
            Assert.Equal(3, Convert.ToInt32(r["dd"]));
            Assert.Equal(5, Convert.ToInt32(r["dm"]));
            Assert.Equal(new DateTime(2014, 3, 5, 8, 9, 10), r["ss"]);
            Assert.Equal("none", r["nl"]);
            Assert.Equal("No.1 a", r["cat"]);
            Assert.Equal(0, Convert.ToInt32(r["g"]));
        }

        [Fact]
        public void IdentityAfterInsertInOneBatch()
        {
            string type = NewType();
            string id = SqlHelper.ExecuteScalar("insert into [Dict]([DctType],[DctCode]) values (N'" + type + "','a') select @@identity");
            Assert.Equal(type, SqlHelper.ExecuteScalar("select DctType from dbo.Dict where DctID=" + id));
        }

        [Fact]
        public void VariablesAndConditionsInABatch()
        {
            string type = TwoDicts();
            // string aggregation over rows, IF ... BEGIN ... END, and the final select of the variable
            string list = SqlHelper.ExecuteScalar(" declare @List varchar(200) select @List='' select @List=@List+','+DctCode from (select DctCode,DctSort from Dict where DctType='"
                + type + "') x order by DctSort desc if(@List!='') begin set @List= substring(@List,2,len(@List)-1) end select @List ");
            Assert.Equal("b,a", list);
            // IF NOT EXISTS (...) BEGIN INSERT ... END runs the insert only once
            string add = " if not exists (select * from Dict where DctType='" + type + "' and DctCode='z') begin insert into Dict(DctType,DctCode) values ('" + type + "','z') end ";
            Assert.Equal(1, SqlHelper.ExecuteSQL(add));
            Assert.Equal(0, SqlHelper.ExecuteSQL(add));
            // a variable set from a query, then used by an UPDATE in the same batch
            SqlHelper.ExecuteSQL(" declare @Sort int set @Sort=(select max(DctSort) from Dict where DctType='" + type + "') update Dict set DctSort=@Sort+10 where DctType='" + type + "' and DctCode='z'");
            Assert.Equal("12", SqlHelper.ExecuteScalar("select DctSort from Dict where DctType='" + type + "' and DctCode='z'"));
        }

        [Fact]
        public void ProceduresWithOutputAndResults()
        {
            string exh = SqlHelper.ExecuteScalar("insert into Exhibition(ExhName,ExhCode,ExhMaxCurrentCard) values ('Expo','" + NewType() + "','00098') select @@identity");
            string next = " declare @PsjVisitorCard nvarchar(50) exec Spm_GetNextVisCard '" + exh + "','','','',@PsjVisitorCard output select @PsjVisitorCard";
            Assert.Equal("00098", SqlHelper.ExecuteScalar(next));
            Assert.Equal("00099", SqlHelper.ExecuteScalar(next));
            Assert.Equal("00100", SqlHelper.ExecuteScalar("select ExhMaxCurrentCard from Exhibition where ExhID=" + exh));
            // a task with the same person twice loses the second record
            string task = SqlHelper.ExecuteScalar("insert into Task(TskName) values ('call') select @@identity");
            for (int i = 0; i < 3; i++) SqlHelper.ExecuteSQL("insert into LinkRecord(TskID,PsnID) values (" + task + "," + (i < 2 ? 7 : 8) + ")");
            Assert.Equal("1", SqlHelper.ExecuteDataset("exec Sp_DelRepateRecord " + task).Tables[0].Rows[0][0].ToString());
            Assert.Equal("2", SqlHelper.ExecuteScalar("select count(*) from LinkRecord where TskID=" + task));
        }

        [Fact]
        public void UpdateFromJoinsAndOtherDatabases()
        {
            string type = TwoDicts();
            // UPDATE ... SET ... FROM t a, b WHERE ...: the joined row's value
            SqlHelper.ExecuteSQL("update Dict set DctRemarks=b.DctName from Dict a, Dict b where a.DctType='" + type + "' and b.DctType=a.DctType and a.DctCode='a' and b.DctCode='b'");
            Assert.Equal("Beta", SqlHelper.ExecuteScalar("select DctRemarks from Dict where DctType='" + type + "' and DctCode='a'"));
            // UPDATE ... FROM t a LEFT JOIN b ON ...: no partner gives the ISNULL default
            SqlHelper.ExecuteSQL("update Dict set DctValue=isnull(b.DctCode,'-') from Dict a left join Dict b on b.DctType=a.DctType and b.DctSort=a.DctSort+1 where a.DctType='" + type + "'");
            DataTable dt = SqlHelper.ExecuteDataset("select DctCode, DctValue from Dict where DctType='" + type + "' order by DctCode").Tables[0];
            Assert.Equal("b", dt.Rows[0]["DctValue"]);
            Assert.Equal("-", dt.Rows[1]["DctValue"]);
            // the three-part name of the mail queue's database
            string id = SqlHelper.ExecuteScalar("insert into FaxInfo.dbo.MailTask([TargetName],[Subject]) values ('" + type + "',N'主题') select @@identity");
            Assert.Equal("主题", SqlHelper.ExecuteScalar("select Subject from MailTask where TaskID=" + id));
        }

        [Fact]
        public void ComparisonsAsSqlServerMakesThem()
        {
            string type = TwoDicts();
            // several statements: the result is the last one's rows
            DataTable dt = SqlHelper.ExecuteDataset("update Dict set DctOwnerID='X' where DctType='" + type + "' select DctCode from Dict where DctType='" + type + "' and DctSort!='1'").Tables[0];
            Assert.Equal("b", dt.Rows[0][0]);
            // '' against a number column is 0; text compares without regard to case
            Assert.Equal("0", SqlHelper.ExecuteScalar("select count(*) from Dict where DctType='" + type + "' and isnull(DctSort,'')=''"));
            Assert.Equal("2", SqlHelper.ExecuteScalar("select count(*) from Dict where DctType='" + type.ToUpper() + "' and DctSort!='' and DctOwnerID='x'"));
            Assert.Equal("1", SqlHelper.ExecuteScalar("select count(*) from Dict where DctType='" + type + "' and DctName like '%ALP%'"));
        }
    }
}
