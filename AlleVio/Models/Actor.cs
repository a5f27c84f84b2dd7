/*
 * Sums booth columns over all booths of one exhibitor through the shared private Sum, giving total
 * booth area and total card allowance; zero booths or a failed query yield 0.
 */
using System;
using System.Data;
using CommonBasic.Data;

namespace AlleVio.Models
{
    /// <summary>
    /// 展商（Actor表）及其展位（Booth表）
    /// </summary>
    public class Actor
    {
        /// <summary>
        /// 展商各展位面积之和（平方米）
        /// </summary>
        public static double GetActorBoothArea(int atrID)
        {
            return Convert.ToDouble(Sum("BthArea", atrID));
        }

        /// <summary>
        /// 展商可办参展证总数：各展位可办证数之和
        /// </summary>
        public static int GetActorCardNumTotal(int atrID)
        {
            return Convert.ToInt32(Sum("BthCardNum", atrID));
        }

        private static object Sum(string column, int atrID)
        {
            // isnull turns the null sum of zero matching booths into 0, and ds is null only when
            // the query failed.
            DataSet ds = DbAutoUtil.ExecuteDataSet("select isnull(sum(" + column + "),0) from Booth where AtrID=@p0", new object[] { atrID }, "");
            return ds == null ? 0 : ds.Tables[0].Rows[0][0];
        }
    }
}
