/*
 * Lists one person's meetings in the current exhibition and company for the meeting-info view. A
 * single T-SQL batch unions two reads of MatchMakingInfo. One read matches rows by ComID and
 * MmiInvitePersonID, in states '确认', '申请' or '重预订'. The other matches by InviteComID and
 * MmiPersonID, in state '确认' only. Each row is tagged with a literal Type column, and the first
 * result table is handed to the view through ViewData.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CommonBasic.Data;
using System.Text;
using System.Drawing.Imaging;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace AlleVio.Controllers
{
    public partial class ExhibitorController : Controller
    {
        #region 被预约
        public ActionResult ShowMeetingInfo(int id) {
            Models.Helper.InitialConfig();
            // Convert.ToInt32 on a missing session entry (null object) yields 0 rather than
            // throwing, so an empty session still produces a query.
            int exhID = Convert.ToInt32(Session["ExhID"]);
            int comID = Convert.ToInt32(Session["ComID"]);
            int psnID = id;
            System.Text.StringBuilder sbtemp = new System.Text.StringBuilder();
            // The ids are declared once as batch variables so both halves of the union share them;
            // each value is an int, written into the text as digits.
            sbtemp.Append("declare @ExhID int;");
            sbtemp.Append("declare @ComID int;");
            sbtemp.Append("declare @PsnID int;");
            sbtemp.Append("set @ExhID=" + exhID + ";");
            sbtemp.Append("set @ComID=" + comID + ";");
            sbtemp.Append("set @PsnID=" + psnID + ";");
            //预约
            sbtemp.Append("(");
            // Name and company are looked up from Person by MmiInvitePersonID in the same
            // exhibition, TktName from Ticket by MmiPersonID. MmiBTime prefers MmiReBegionTime and
            // falls back to MmiBTime when it is null.
            sbtemp.Append("select MmiID,MmiInviteArea,MmiReason,PsnName=(select PsnName from Person where ExhID=m.ExhID and PsnID=m.MmiInvitePersonID),PsnComName=(select PsnComName from Person where ExhID=m.ExhID and PsnID=m.MmiInvitePersonID),TktName=(select TktName from Ticket where TktID=m.MmiPersonID),MmiBTime=isnull(MmiReBegionTime,MmiBTime),Type='预约',MmiSysState");
            sbtemp.Append(" from MatchMakingInfo m ");
            sbtemp.Append("where ExhID=@ExhID and ComID=@ComID and MmiInvitePersonID=@PsnID and MmiSysState in ('确认','申请','重预订')");
            sbtemp.Append(")");
            // UNION removes duplicate rows, but the differing Type literal keeps a row from one
            // half from merging with a row from the other.
            sbtemp.Append("union");
            sbtemp.Append("(");
            //被预约
            sbtemp.Append("select MmiID,MmiInviteArea,MmiReason,PsnName=(select PsnName from Person where ExhID=m.ExhID and PsnID=m.MmiPersonID),PsnComName=(select PsnComName from Person where ExhID=m.ExhID and PsnID=m.MmiPersonID),TktName=(select TktName from Ticket where TktID=m.MmiInvitePersonID),MmiBTime=isnull(MmiReBegionTime,MmiBTime),Type='被预约',MmiSysState");
            sbtemp.Append(" from MatchMakingInfo m ");
            sbtemp.Append("where ExhID=@ExhID and InviteComID=@ComID and MmiPersonID=@PsnID and MmiSysState='确认'");
            sbtemp.Append(")");
            System.Data.DataSet ds = CommonBasic.Data.SqlHelper.ExecuteDataset(sbtemp.ToString());
            ViewData["DataTable"] = ds.Tables[0];
            return View();
        }
        #endregion
    }
}
