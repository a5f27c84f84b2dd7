/*
 * Describes one DataChangeHistory row as string fields and compares two person snapshots field by
 * field. Both constructors call InitializeObj, which sets the inherited TableName,
 * DatabaseColVsFieldName and IdColumnName, so every instance carries its column map before use.
 * CompVisitor reads only its two TPerson arguments, runs all eighteen comparisons without stopping
 * early, and returns true if any normalized pair differs. It writes nothing back to either object.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using CommonBasic.Common;
using CommonBasic.Data;


namespace RenroRen.Business.Person
{
    public class TDataChangeHistory : Entity
    {
        /// <summary>
        /// Every column is held as a string, including the int and bit ones; the SQL type for each
        /// column lives only in the map built by InitializeObj.
        /// </summary>
        public string DchID ;
        public string TskID;
        public string DchSource; 
        public string DchSourceID;
        public string DchFieldDes;
        public string DchFieldName;
        public string DchBackSql;
        public string DchBeforeChange;
        public string DchAfterChange;
        public string DchIfEng;
        public string DchCreateTime ;
        public string DchCreatorID ;
        public string DchSysState ;
        public string DchRemark ;
        public string DchIfAudited;
        /// <summary>
        /// FunctionCode has no entry in the column map and starts as an empty string rather than
        /// null.
        /// </summary>
        public string FunctionCode = "";

        #region 基本方法
        /// <summary>
        /// TDataChangeHistory构造函数
        /// </summary>
        public TDataChangeHistory()
        {
            this.InitializeObj();
        }
        /// <summary>
        /// 带参数TDataChangeHistory构造函数
        /// </summary>
        /// <param name="TableEName"></param>
        public TDataChangeHistory(string TableEName)
        {
            // Runs the same initialization as the parameterless constructor, so both constructors
            // produce an identical column map.
            this.InitializeObj();
        }
        /// <summary>
        /// 初始化TDataChangeHistory类
        /// </summary>
        public void InitializeObj()
        {
            this.TableName = "DataChangeHistory";
            // Each entry is a comma-separated record ending in a semicolon: field name, table,
            // column, three empty slots, description, SQL type, a flag code and one trailing empty
            // slot. The entries follow the order of the field declarations above.
            StringBuilder strTmp = new StringBuilder();
            strTmp.Append("DchID,DataChangeHistory,DchID,,,,流水号,int,QLMVPS,;");
            strTmp.Append("TskID,DataChangeHistory,TskID,,,,任务ID,int,QLMVE,;");
            strTmp.Append("DchSource,DataChangeHistory,DchSource,,,,数据类型,varchar,QLMVE,;");
            strTmp.Append("DchSourceID,DataChangeHistory,DchSourceID,,,,观众ID,int,QLMVE,;");
            strTmp.Append("DchFieldDes,DataChangeHistory,DchFieldDes,,,,修改的观众信息字段,varchar,QLMVE,;");
            strTmp.Append("DchFieldName,DataChangeHistory,DchFieldName,,,,修改的观众信息字段英文,varchar,QLMVE,;");
            strTmp.Append("DchBackSql,DataChangeHistory,DchBackSql,,,,使用的字段,varchar,QLMVE,;");
            strTmp.Append("DchBeforeChange,DataChangeHistory,DchBeforeChange,,,,修改前的内容,varchar,QLMVE,;");
            strTmp.Append("DchAfterChange,DataChangeHistory,DchAfterChange,,,,修改后的内容,varchar,QLMVE,;");
            strTmp.Append("DchIfEng,DataChangeHistory,DchIfEng,,,,修改后的内容,int,QLMVE,;");
            strTmp.Append("DchCreateTime,DataChangeHistory,DchCreateTime,,,,修改的是英文否,bit,QLMVE,;");
            strTmp.Append("DchCreatorID,DataChangeHistory,DchCreatorID,,,,修改人,int,QLMVE,;");
            strTmp.Append("DchSysState,DataChangeHistory,DchSysState,,,,状态,varchar,QLMVE,;");
            strTmp.Append("DchRemark,DataChangeHistory,DchRemark,,,,备注,varchar,QLMVE,;");
            strTmp.Append("DchIfAudited,DataChangeHistory,DchIfAudited,,,,修改是否已审核,int,QLMVE,;");
            this.DatabaseColVsFieldName = strTmp.ToString();
            // Names DchID as the key column, matching the first entry in the map.
            this.IdColumnName = "DchID";
        }
        #endregion

      

        public bool CompVisitor(TDataChangeHistory oVischange,TPerson VisBeginobj,TPerson VisEndobj)
        {
            // blnSame starts false and any mismatch sets it true, so the result is true when at
            // least one field differs. Apart from PsnEDept and PsnERank on the end object, every
            // field read here must be non-null, because calling Replace on null throws
            // NullReferenceException.
            bool blnSame = false;
            // Spaces are removed from both sides, but asterisks only from the end object. For
            // example, a begin value "A B" and an end value "A*B " both reduce to "AB", so they
            // count as equal.
            if (VisBeginobj.PsnName.Replace(" ", "").Trim() != VisEndobj.PsnName.Replace(" ", "").Replace("*", "").Trim())
            {
                blnSame = true;
            }

            // First and last English names are joined before the comparison, so a part moved from
            // one to the other doesn't count as a change. For example, "ab"+"cd" and "AB*"+"CD"
            // both become "ABCD".
            if ((VisBeginobj.PsnFirstEName + VisBeginobj.PsnLastEName).Replace(" ", "").Trim().ToUpper()
                != (VisEndobj.PsnFirstEName + VisEndobj.PsnLastEName).Replace(" ", "").Replace("*", "").Trim().ToUpper())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnComName.Replace(" ", "").Trim() != VisEndobj.PsnComName.Replace(" ", "").Replace("*", "").Trim())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnComEName.Replace(" ", "").Trim().ToUpper() !=
                VisEndobj.PsnComEName.Replace(" ", "").Replace("*", "").Trim().ToUpper())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnDept.Replace(" ", "").Trim() != VisEndobj.PsnDept.Replace(" ", "").Replace("*", "").Trim())
            {
                blnSame = true;
            }

            // A null end value becomes "", so it matches a begin value that is empty or made only
            // of spaces. The begin side has no such guard.
            string strTmp = "";
            if (VisEndobj.PsnEDept != null)
            {
                strTmp = VisEndobj.PsnEDept.Replace(" ", "").Replace("*", "").Trim().ToUpper();
            }
            if (VisBeginobj.PsnEDept.Replace(" ", "").Trim().ToUpper() != strTmp)
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnRank.Replace(" ", "").Trim() != VisEndobj.PsnRank.Replace(" ", "").Replace("*", "").Trim())
            {
                blnSame = true;
            }

            strTmp = "";
            if (VisEndobj.PsnERank != null)
            {
                strTmp = VisEndobj.PsnERank.Replace(" ", "").Replace("*", "").Trim().ToUpper();
            }
            if (VisBeginobj.PsnERank.Replace(" ", "").Trim().ToUpper() != strTmp)
            {
                blnSame = true;
            }

            // Comparisons with ToUpper on both sides ignore letter case; those without it, such as
            // PsnName and PsnAddress, treat a case change as a difference.
            if (VisBeginobj.PsnWebUrl.Replace(" ", "").Trim().ToUpper() !=
                VisEndobj.PsnWebUrl.Replace(" ", "").Replace("*", "").Trim().ToUpper())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnZipCode.Replace(" ", "").Trim().ToUpper() !=
                VisEndobj.PsnZipCode.Replace(" ", "").Replace("*", "").Trim().ToUpper())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnAddress.Replace(" ", "").Trim() != VisEndobj.PsnAddress.Replace(" ", "").Replace("*", "").Trim())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnEAddress.Replace(" ", "").Trim().ToUpper() !=
                VisEndobj.PsnEAddress.Replace(" ", "").Replace("*", "").Trim().ToUpper())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnEmail.Replace(" ", "").Trim().ToUpper() !=
                VisEndobj.PsnEmail.Replace(" ", "").Replace("*", "").Trim().ToUpper())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnMobile.Replace(" ", "").Trim() != VisEndobj.PsnMobile.Replace(" ", "").Replace("*", "").Trim())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnTel1.Replace(" ", "").Trim() != VisEndobj.PsnTel1.Replace(" ", "").Replace("*", "").Trim().ToUpper())
            {
                blnSame = true;
            }


            if (VisBeginobj.PsnTel2.Replace(" ", "").Trim() != VisEndobj.PsnTel2.Replace(" ", "").Replace("*", "").Trim())
            {
                blnSame = true;
            }


            if (VisBeginobj.PsnFax1.Replace(" ", "").Trim() != VisEndobj.PsnFax1.Replace(" ", "").Replace("*", "").Trim())
            {
                blnSame = true;
            }

            if (VisBeginobj.PsnFax2.Replace(" ", "").Trim() != VisEndobj.PsnFax2.Replace(" ", "").Replace("*", "").Trim())
            {
                blnSame = true;
            }
            // Returns true if any of the eighteen checks found a difference, and false only when
            // every pair matched.
            return blnSame;
        }
    }
}
