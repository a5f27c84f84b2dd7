/*
 * Site-wide helpers used by the controllers: copying data-layer switches from Web.config into
 * DbBaseUtil, drawing a captcha whose code is kept in Session, wrapping a query as a derived table
 * for counting and paging, and producing exhibitor invitations. The invitation parts share one
 * flow: InviteUrl builds the pre-registration link, the QR methods encode it into a PNG under
 * Root/DataFile/QRCode, InvitationImg loads that PNG back through the returned path, and
 * SendInviteEmail mails the link as text.
 */
using System;
using System.Data;
using System.Drawing;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web.Hosting;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using CommonBasic.Config;
using CommonBasic.Data;
using QRCoder;

namespace AlleVio.Models
{
    /// <summary>
    /// 站点公用方法
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// 将Web.config中的数据访问设置交给数据层
        /// </summary>
        public static void InitialConfig()
        {
            // Missing keys fall back to "0"; with IsDevelopModal set to "1", DbAutoUtil.Execute
            // writes each SQL statement to the log.
            DbBaseUtil.IsDevelopModal = GetWebConfig("IsDevelopModal") ?? "0";
            DbBaseUtil.SessionDbSwitch = GetWebConfig("SessionDbSwitch") ?? "0";
        }

        /// <summary>
        /// 读取Web.config中appSettings的值
        /// </summary>
        public static string GetWebConfig(string key)
        {
            return ConfigUtil.GetValueFromWebConfig(key);
        }

        /// <summary>
        /// One Random instance serves every captcha call instead of creating a new one per call.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// 验证码图片：随机4位码存入Session["ValidateCode"]，返回其JPEG图片
        /// </summary>
        public static MemoryStream GetVImageStream()
        {
            // The alphabet has no I, O, 0 or 1, leaving 32 symbols; four picks give 32^4 =
            // 1,048,576 possible codes.
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string code = "";
            for (int i = 0; i < 4; i++) code += chars[random.Next(chars.Length)];
            // The code is stored before drawing, so the session value is set even if image
            // creation later throws.
            HttpContext.Current.Session["ValidateCode"] = code;
            MemoryStream ms = new MemoryStream();
            using (Bitmap image = new Bitmap(80, 30))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 15, FontStyle.Bold))
            {
                g.Clear(Color.White);
                // Six silver lines with random endpoints inside the 80x30 image act as background
                // noise.
                for (int i = 0; i < 6; i++)
                    g.DrawLine(Pens.Silver, random.Next(80), random.Next(30), random.Next(80), random.Next(30));
                for (int i = 0; i < code.Length; i++)
                    g.DrawString(code[i].ToString(), font, Brushes.DarkBlue, 4 + i * 18, random.Next(2, 6));
                image.Save(ms, ImageFormat.Jpeg);
            }
            // The stream is returned positioned at the end of the written JPEG.
            return ms;
        }

        #region 分页
        /// <summary>
        /// 查询的记录总数
        /// </summary>
        public static int GetTotalNum(string sql)
        {
            // The query is wrapped as derived table t, so sql must be valid as a subquery.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from (" + sql + ") t"));
        }

        /// <summary>
        /// 最大页数（至少1页）
        /// </summary>
        public static int GetMaxPage(int totalNum, int pageSize)
        {
            // Rounds up: 45 rows at 20 per page gives (45 + 19) / 20 = 3; 0 rows still gives 1
            // page; pageSize must be positive.
            return Math.Max(1, (totalNum + pageSize - 1) / pageSize);
        }

        /// <summary>
        /// 查询按排序（如"PdtIfrec desc, Num desc"）的第page页
        /// </summary>
        public static DataSet GetPagingDataSet(string sql, int page, int pageSize, string orderBy)
        {
            // A page below 1 is treated as page 1; orderBy is inserted as SQL text after the
            // derived table.
            return SqlHelper.ExecuteDatasetPage("select * from (" + sql + ") t order by " + orderBy, pageSize, Math.Max(page, 1));
        }

        /// <summary>
        /// 查询按字段与方向（如"ImeLastSendTime","Desc"）排序的第page页
        /// </summary>
        public static DataSet GetPagingDataSet(string sql, int page, int pageSize, string orderField, string orderDirection)
        {
            // Field and direction are joined with a space, e.g. "ImeLastSendTime Desc", and passed
            // to the overload above.
            return GetPagingDataSet(sql, page, pageSize, orderField + " " + orderDirection);
        }
        #endregion

        #region 邀请函
        /// <summary>
        /// 发送电子邀请函（System.Net.Mail，按Web.config的mailSettings发出；投递目录可写为~/开头的站点路径）
        /// </summary>
        public static void SendInviteEmail(string toEmail, string atrName, string atrEName, string bthCode, int exhID, int atrID, string atrEmail, string recipientName)
        {
            // An unknown exhibition leaves its name empty in both subject and body rather than
            // stopping the mail.
            Exhibition exh = Exhibition.GetExhibitionByExhID(exhID);
            MailMessage mail = new MailMessage();
            mail.To.Add(toEmail);
            if (!string.IsNullOrEmpty(atrEmail))
            {
                mail.ReplyToList.Add(atrEmail);
                mail.Headers["Reply-To"] = atrEmail;     // Mono写入拾取目录时不写ReplyToList，故也写入邮件头
            }
            mail.Subject = (exh == null ? "" : exh.ExhName) + " 邀请函 - " + atrName;
            // The chained assignment sets both subject and body encoding to UTF-8.
            mail.SubjectEncoding = mail.BodyEncoding = System.Text.Encoding.UTF8;
            mail.IsBodyHtml = true;
            // Every inserted value, including the invite URL, is HTML-encoded, so the link appears
            // as plain text rather than an anchor.
            mail.Body = "<p>尊敬的" + HttpUtility.HtmlEncode(recipientName) + "：</p><p>" + HttpUtility.HtmlEncode(atrName) + "（" + HttpUtility.HtmlEncode(atrEName)
                + "）诚邀您参观" + HttpUtility.HtmlEncode(exh == null ? "" : exh.ExhName) + "，展位号：" + HttpUtility.HtmlEncode(bthCode) + "。</p><p>"
                + HttpUtility.HtmlEncode(InviteUrl(atrID.ToString(), exhID.ToString())) + "</p>";
            using (SmtpClient client = new SmtpClient())
            {
                // 投递方式在此设置：Mono的SmtpClient只读取网络设置
                SmtpSection smtp = (SmtpSection)System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                if (smtp != null && smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    // A pickup folder starting with ~ is mapped to a physical site path, and the
                    // folder is created so Send can write into it.
                    string folder = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = folder.StartsWith("~") ? HostingEnvironment.MapPath(folder) : folder;
                    Directory.CreateDirectory(client.PickupDirectoryLocation);
                }
                // When no sender is set, the From address of the smtp section is used; without
                // that section From stays empty.
                if (mail.From == null && smtp != null) mail.From = new MailAddress(smtp.From);
                client.Send(mail);
            }
        }

        /// <summary>
        /// 展商邀请观众预登记的地址（Web.config的InviteUrl，带展会与展商编号）
        /// </summary>
        private static string InviteUrl(string atrID, string exhID)
        {
            // ExhID comes first in the query string, then AtrID; the QR and mail methods all build
            // their link here.
            return GetWebConfig("InviteUrl") + "?ExhID=" + exhID + "&AtrID=" + atrID;
        }

        /// <summary>
        /// 生成二维码图片，保存在站点数据目录（Root）下，返回其站点地址
        /// </summary>
        private static string SaveQRCode(string content, string fileName)
        {
            // Error correction level M and GetGraphic(6), which draws six pixels per QR module.
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            using (QRCode code = new QRCode(data))
            using (Bitmap image = code.GetGraphic(6))
                return SaveImage(image, fileName);
        }

        private static string SaveImage(Image image, string fileName)
        {
            // Root comes from Web.config and, inside the site, may already be a MapPath result of
            // a ~/ value.
            string folder = Path.Combine(GetWebConfig("Root"), "DataFile", "QRCode");
            Directory.CreateDirectory(folder);
            // File names depend only on prefix, exhibition and exhibitor, so a repeat call
            // replaces the earlier image.
            image.Save(Path.Combine(folder, fileName), ImageFormat.Png);
            // InvitationImg reverses this path by trimming the leading slash and combining it with
            // Root.
            return "/DataFile/QRCode/" + fileName;
        }

        /// <summary>
        /// 展商邀请函的二维码（内容为邀请预登记地址），返回图片地址
        /// </summary>
        public static string DimensionalBarCode(string atrID, string exhID)
        {
            return SaveQRCode(InviteUrl(atrID, exhID), "Invite_" + exhID + "_" + atrID + ".png");
        }

        /// <summary>
        /// 微信邀请码：带微信来源的邀请预登记地址的二维码，返回图片地址
        /// </summary>
        public static string wexinDimensionalBarCode(string atrID, string exhID)
        {
            // Same link plus the WeChat source marker, saved under a separate prefix so both
            // images can exist side by side.
            return SaveQRCode(InviteUrl(atrID, exhID) + "&Source=WeChat", "WeChat_" + exhID + "_" + atrID + ".png");
        }

        /// <summary>
        /// 邀请函图片：展会、展商、展位与二维码，返回图片地址
        /// </summary>
        public static string InvitationImg(int atrID, int exhID, string barCode)
        {
            Exhibition exh = Exhibition.GetExhibitionByExhID(exhID);
            DataSet ds = DbAutoUtil.ExecuteDataSet("select AtrName,BthCode from Actor where AtrID=@p0", new object[] { atrID }, "");
            // actor is null when the query fails or finds no row; the image then shows only title
            // and exhibition name.
            DataRow actor = ds != null && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
            using (Bitmap ticket = new Bitmap(600, 360))
            using (Graphics g = Graphics.FromImage(ticket))
            using (Font title = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold))
            using (Font text = new Font(FontFamily.GenericSansSerif, 13))
            using (Image code = Image.FromFile(Path.Combine(GetWebConfig("Root"), barCode.TrimStart('/'))))
            {
                g.Clear(Color.White);
                g.DrawString("邀请函 Invitation", title, Brushes.DarkRed, 20, 20);
                g.DrawString(exh == null ? "" : exh.ExhName, text, Brushes.Black, 20, 80);
                if (actor != null)
                {
                    g.DrawString(actor["AtrName"].ToString(), text, Brushes.Black, 20, 120);
                    g.DrawString("展位 Booth: " + actor["BthCode"], text, Brushes.Black, 20, 160);
                }
                // The QR image is scaled to 220x220 at (360, 90), ending at x 580 and y 310 inside
                // the 600x360 canvas.
                g.DrawImage(code, 360, 90, 220, 220);
                return SaveImage(ticket, "Ticket_" + exhID + "_" + atrID + ".png");
            }
        }
        #endregion
    }
}
