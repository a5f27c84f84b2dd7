/*
 * Inserts one exhibitor activity record with state '未读' and the current server time, returning
 * DbAutoUtil.ExecuteSQL's affected-row count, or -1 when the insert fails.
 */
using System;
using CommonBasic.Data;

namespace AlleVio.Models
{
    /// <summary>
    /// 展商动态（Message表）：展商预定服务等操作的通知，供主办方查看
    /// </summary>
    public class Message
    {
        /// <summary>
        /// 记录一条展商动态
        /// </summary>
        public static int AddMessage(int exhID, string content, int atrID, string type)
        {
            return DbAutoUtil.ExecuteSQL("insert into Message(ExhID,AtrID,MsgContent,MsgType,MsgSysState,MsgCreateTime) values (@p0,@p1,@p2,@p3,'未读',@p4)",
                new object[] { exhID, atrID, content, type, DateTime.Now }, "");
        }
    }
}
