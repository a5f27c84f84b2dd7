/*
 * Reads an exhibitor's tickets of one type in state '正常', ordered by TktID; a failed query returns
 * an empty DataTable without columns instead of null.
 */
using System.Data;
using CommonBasic.Data;

namespace AlleVio.Models
{
    /// <summary>
    /// 证件（Ticket表）
    /// </summary>
    public class Ticket
    {
        /// <summary>
        /// 展商某类正常证件的列表
        /// </summary>
        public static DataTable GetTicketList(int atrID, string type)
        {
            DataSet ds = DbAutoUtil.ExecuteDataSet("select TktID,TktName,TktRank,TktComName,TktCreateTime from Ticket where AtrID=@p0 and TktType=@p1 and TktSysState='正常' order by TktID",
                new object[] { atrID, type }, "");
            return ds == null ? new DataTable() : ds.Tables[0];
        }
    }
}
