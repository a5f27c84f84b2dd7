using System;
using System.Collections;
using System.Data;
using System.IO;
using CommonBasic.Data;
using RenroRen.Business.Person;
using Xunit;

namespace ExhibitionTests
{
    /// <summary>CommonBasic.Common.Entity and ObjectUtil through 001's entity classes, against the database.</summary>
    public class EntityTests
    {
        static TMessageTask NewSms(string mobile)
        {
            TMessageTask sms = new TMessageTask();
            sms.Mobile = mobile;
            sms.content = "您好 O'Neil";
            sms.SysState = "未发送";
            sms.CreateTime = "2014-05-01 10:00:00";
            sms.ContactID = "";
            return sms;
        }

        [Fact]
        public void InsertUpdateDeleteThroughTheOverrides()
        {
            TMessageTask sms = NewSms("13900000001");
            int id = sms.Insert();
            Assert.True(id > 0);
            DataRow row = SqlHelper.ExecuteDataset("select * from MessageTask where TID=" + id).Tables[0].Rows[0];
            Assert.Equal("您好 O'Neil", row["content"]);
            Assert.Equal(0, row["ContactID"]);           // '' in a number column is 0, as SQL Server stores it
            Assert.Equal(DBNull.Value, row["SendTime"]);  // a field left null is not written

            TMessageTask change = new TMessageTask();
            change.TID = id.ToString();
            change.SysState = "已发送";
            Assert.Equal(1, change.Update());
            row = SqlHelper.ExecuteDataset("select * from MessageTask where TID=" + id).Tables[0].Rows[0];
            Assert.Equal("已发送", row["SysState"]);
            Assert.Equal("13900000001", row["Mobile"]);   // null fields stay as they were
            Assert.Equal(1, DbAutoUtil.UpdateFromObj(change));

            Assert.Equal(1, change.Delete());
            Assert.Equal("0", SqlHelper.ExecuteScalar("select count(*) from MessageTask where TID=" + id));
        }

        [Fact]
        public void InsertAndUpdateSqlRunOnAnotherConnection()
        {
            TMessageTask sms = NewSms("13900000002");
            Assert.Equal(1, DbUtil.ExecuteSQL(sms.GetInsertSql(), DataLayerTests.Conn));
            string id = SqlHelper.ExecuteScalar("select max(TID) from MessageTask where Mobile='13900000002'");
            Assert.Equal("您好 O'Neil", SqlHelper.ExecuteScalar("select content from MessageTask where TID=" + id));
            TMessageTask change = new TMessageTask();
            change.TID = id;
            change.content = "改";
            Assert.Equal(1, DbUtil.ExecuteSQL(change.GetUpdateSql(), DataLayerTests.Conn));
            Assert.Equal("改", SqlHelper.ExecuteScalar("select content from MessageTask where TID=" + id));
        }

        [Fact]
        public void EntitiesToXmlAndDataSets()
        {
            ObjectUtil util = new ObjectUtil();
            TMessageTask sms = NewSms("13900000003");
            string xml = util.ObjectToXML(sms);
            Assert.Equal(20, System.Text.RegularExpressions.Regex.Matches(xml, "=\"").Count);   // every mapped column, the last too
            Assert.Contains("dtPlanTime=\"\"", xml);
            Assert.Contains("<Mobile>13900000003</Mobile>", util.ObjectToDataRowXML(sms));

            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(util.ObjectListToDataSetXML(new ArrayList { sms, NewSms("13900000004") })));
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("13900000004", ds.Tables[0].Rows[1]["Mobile"]);

            string attributes = util.DataSetToXML(ds);
            Assert.Contains("Mobile=\"13900000003\"", attributes);
            DataSet back = new DataSet();
            back.ReadXml(new StringReader(util.XMLToDataSetXML(attributes)));
            Assert.Equal("13900000004", back.Tables[0].Rows[1]["Mobile"]);
        }

        [Fact]
        public void OdbcReadsThroughTheMachinesDriver()
        {
            DataSet ds = DbUtil.GetOdbcDataSet("select 'odbc' as Source", 0, 0, "t",
                "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=exhibition;Uid=exhibition;Pwd=exhibition");
            Assert.Equal("odbc", ds.Tables["t"].Rows[0]["Source"]);
        }
    }
}
