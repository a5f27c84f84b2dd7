/*
 * Lists the categories of one type for one exhibition as ID and name pairs ordered by TypID; a
 * failed query yields an empty list.
 */
using System.Collections.Generic;
using System.Data;
using CommonBasic.Data;

namespace AlleVio.Models
{
    /// <summary>
    /// 类别（TypeInfo表），如展品类别
    /// </summary>
    public class TypeInfo
    {
        public int TypID;
        public string TypName;

        /// <summary>
        /// 展览会某种类别的正常项
        /// </summary>
        public static List<TypeInfo> GetTypeInfoList(string typType, int exhID)
        {
            List<TypeInfo> list = new List<TypeInfo>();
            DataSet ds = DbAutoUtil.ExecuteDataSet("select TypID,TypName from TypeInfo where TypType=@p0 and ExhID=@p1"
                + " and isnull(TypSysState,'正常')='正常' order by TypID", new object[] { typType, exhID }, "");
            if (ds == null) return list;
            foreach (DataRow row in ds.Tables[0].Rows)
                list.Add(new TypeInfo { TypID = (int)row["TypID"], TypName = row["TypName"].ToString() });
            return list;
        }
    }
}
