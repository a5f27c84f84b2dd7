/*
 * Maps the PersonExtend table, which holds a photo URL, a card URL and a creation time for each
 * person, onto an Entity subclass keyed by PsnID. The constructors call InitializeObj to set the
 * table name, the descriptor string and the id column, and GetOne then loads the row matching
 * PsnID into the same fields.
 */
using System;
using System.Data;
using CommonBasic.Common;
using CommonBasic.Data;
using System.Linq;
using System.Text;

namespace RenroRen.Business.Person
{
    /// <summary>
    /// TPersonExtend:人员附加信息(PersonExtend)
    /// </summary>
    public class TPersonExtend : Entity
    {
        #region "属性"
        public string PsnID;
        public string PedPhotoUrl;
        public string PedCardUrl;
        public string PedCreateTime;
        #endregion

        #region "构造"

        /// <summary>
        /// 人员附加信息:PersonExtend
        /// </summary>
        public TPersonExtend()
        {
            InitializeObj();
        }

        public TPersonExtend(string TableEName)
        {
            InitializeObj();
        }

        /// <summary>
        /// 初始化,从表PersonExtend获取映像
        /// </summary>
        public void InitializeObj()
        {
            this.TableName = "PersonExtend";
            StringBuilder strSql = new StringBuilder();
            // PsnID serves as the id column, yet its entry carries QLMV like every other column
            // here rather than PSQLMV.
            strSql.Append("PsnID,PersonExtend,PsnID,,,,人员ID,int,QLMV,,;");
            strSql.Append("PedPhotoUrl,PersonExtend,PedPhotoUrl,,,,人员照片地址,varchar,QLMV,,;");
            strSql.Append("PedCardUrl,PersonExtend,PedCardUrl,,,,人员名片地址,varchar,QLMV,,;");
            strSql.Append("PedCreateTime,PersonExtend,PedCreateTime,,,,创建时间,datetime,QLMV,,;");

            this.DatabaseColVsFieldName = strSql.ToString();  //定义数据库字段和对象属性之间的对应字符串；格式：对象属性,表,字段名;
            this.IdColumnName = "PsnID";   //标识字段名
        }

        #endregion

        #region "需重载"
        /// <summary>
        /// 获取一条记录；执行前先定义条件项
        /// </summary>
        public void GetOne()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  ");
            // PedCreateTime is selected without conversion, so it loads as the datetime's ToString
            // text, formatted by the current culture.
            strSql.Append("	PsnID,PedCardUrl,PedPhotoUrl,PedCreateTime");
            strSql.Append(" from PersonExtend");
            strSql.Append(" where  1=1 ");
            // Quotes are doubled inline here. With PsnID null, the first row of the table is
            // loaded, and a miss leaves all fields unchanged.
            if (PsnID != null) strSql.Append("	and PsnID = '" + PsnID.Replace("'", "''") + "'	");

            DataSet ds = SqlHelper.ExecuteDataset(strSql.ToString());
            if (ds == null || ds.Tables[0].Rows.Count < 1) return;

            DataRow dr = ds.Tables[0].Rows[0];

            PsnID = dr["PsnID"].ToString();
            PedCardUrl = dr["PedCardUrl"].ToString();
            PedPhotoUrl = dr["PedPhotoUrl"].ToString();
            PedCreateTime = dr["PedCreateTime"].ToString();

        }
        #endregion

    }
}
