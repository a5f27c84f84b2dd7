/*
 * Loads exhibitions into simple objects: both queries feed the private ToList, which copies ID,
 * name and the raw start and end values of each row; GetList orders newest first, using ExhID as
 * tie-break.
 */
using System.Collections.Generic;
using System.Data;
using CommonBasic.Data;

namespace AlleVio.Models
{
    /// <summary>
    /// 展览会（Exhibition表）
    /// </summary>
    public class Exhibition
    {
        public int ExhID;
        public string ExhName;
        /// <summary>
        /// Start and end are kept as the raw column values, so a missing date stays DBNull rather
        /// than becoming a DateTime.
        /// </summary>
        public object ExhBTime;
        public object ExhETime;

        /// <summary>
        /// 全部展览会，按开始时间倒序
        /// </summary>
        public static List<Exhibition> GetList()
        {
            return ToList(DbAutoUtil.ExecuteDataSet("select ExhID,ExhName,ExhBTime,ExhETime from Exhibition order by ExhBTime desc, ExhID desc", new object[0], ""));
        }

        /// <summary>
        /// 按编号取展览会，没有时为null
        /// </summary>
        public static Exhibition GetExhibitionByExhID(int exhID)
        {
            List<Exhibition> list = ToList(DbAutoUtil.ExecuteDataSet("select ExhID,ExhName,ExhBTime,ExhETime from Exhibition where ExhID=@p0", new object[] { exhID }, ""));
            return list.Count == 0 ? null : list[0];
        }

        private static List<Exhibition> ToList(DataSet ds)
        {
            List<Exhibition> list = new List<Exhibition>();
            // A failed query gives an empty list, so GetExhibitionByExhID returns null both for an
            // unknown ID and for a database error.
            if (ds == null) return list;
            foreach (DataRow row in ds.Tables[0].Rows)
                list.Add(new Exhibition { ExhID = (int)row["ExhID"], ExhName = row["ExhName"].ToString(), ExhBTime = row["ExhBTime"], ExhETime = row["ExhETime"] });
            return list;
        }
    }
}
