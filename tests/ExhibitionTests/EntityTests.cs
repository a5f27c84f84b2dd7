/*
 * Drives the Entity behaviour through the TMessageTask SMS queue class, checking insert, filtered
 * list, partial update, reload and delete against the database. It then checks ObjectUtil's
 * conversions between entities, XML and DataSets, and finally an ODBC read. NewSms builds a fully
 * filled message, and the tests vary it by mobile number.
 */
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
            // The apostrophe checks that text reaches the database unchanged, since the inserted
            // content is compared with the stored one below.
            sms.content = "您好 O'Neil";
            sms.SysState = "未发送";
            sms.CreateTime = "2014-05-01 10:00:00";
            sms.ContactID = "";
            return sms;
        }

        /// <summary>The SMS queue (TMessageTask) through Entity's insert, update and delete, and its own reads.</summary>
        [Fact]
        public void SmsQueueThroughTheOverrides()
        {
            TMessageTask sms = NewSms("13900000001");
            // Mark makes the content unique to this run, so the filter below finds exactly one
            // row.
            sms.content += TPersonTests.Mark();
            // Insert returns the new TID, which every later step keys on.
            int id = sms.Insert();
            Assert.True(id > 0);
            DataRow row = TPersonTests.Table("select * from MessageTask where TID=@p0", id).Rows[0];
            Assert.Equal(sms.content, row["content"]);
            Assert.Equal(0, row["ContactID"]);           // '' in a number column is 0, as SQL Server stores it
            Assert.Equal(DBNull.Value, row["SendTime"]);  // a field left null is not written
            // With only content set, the new entity acts as a filter, and GetList matches the one
            // row inserted above.
            TMessageTask filter = new TMessageTask();
            filter.content = sms.content;
            Assert.Equal(1, filter.GetList().Tables[0].Rows.Count);

            // Only TID and SysState are set, so Update writes just SysState, and GetOne then
            // reloads the other fields by TID.
            TMessageTask change = new TMessageTask();
            change.TID = id.ToString();
            change.SysState = "已发送";
            Assert.Equal(1, change.Update());
            change.GetOne();
            Assert.Equal("已发送", change.SysState);
            Assert.Equal("13900000001", change.Mobile);   // null fields stay as they were

            // Delete keys on the same TID, and 1 row goes.
            Assert.Equal(1, change.Delete());
            Assert.Equal("0", TPersonTests.Sql("select count(*) from MessageTask where TID=@p0", id));
        }

        [Fact]
        public void EntitiesToXmlAndDataSets()
        {
            ObjectUtil util = new ObjectUtil();
            TMessageTask sms = NewSms("13900000003");
            sms.charRemark = "Tom & Jerry";
            string xml = util.ObjectToXML(sms);
            Assert.Equal(20, System.Text.RegularExpressions.Regex.Matches(xml, "=\"").Count);   // every mapped column, the last too
            // A field never set, such as dtPlanTime, appears as an empty attribute instead of
            // being left out.
            Assert.Contains("dtPlanTime=\"\"", xml);
            // ObjectToDataRowXML writes fields as elements, not attributes.
            Assert.Contains("<Mobile>13900000003</Mobile>", util.ObjectToDataRowXML(sms));

            DataSet ds = new DataSet();
            // A list of two entities becomes one table with one row each, in list order.
            ds.ReadXml(new StringReader(util.ObjectListToDataSetXML(new ArrayList { sms, NewSms("13900000004") })));
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("13900000004", ds.Tables[0].Rows[1]["Mobile"]);

            // DataSetToXML turns columns back into attributes.
            string attributes = util.DataSetToXML(ds);
            Assert.Contains("Mobile=\"13900000003\"", attributes);
            DataSet back = new DataSet();
            // XMLToDataSetXML turns that attribute form into XML that a DataSet can read again,
            // keeping row order.
            back.ReadXml(new StringReader(util.XMLToDataSetXML(attributes)));
            Assert.Equal("13900000004", back.Tables[0].Rows[1]["Mobile"]);
        }

        [Fact]
        public void OdbcReadsThroughTheMachinesDriver()
        {
            // Goes through the PostgreSQL Unicode ODBC driver installed on the machine, so the
            // test needs that driver present.
            DataSet ds = DbUtil.GetOdbcDataSet("select 'odbc' as Source", 0, 0, "t",
                "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=exhibition;Uid=exhibition;Pwd=exhibition");
            Assert.Equal("odbc", ds.Tables["t"].Rows[0]["Source"]);
        }
    }
}
