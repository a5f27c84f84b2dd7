using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using CommonBasic.Config;
using CommonBasic.Data;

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
    

        private static readonly Random random = new Random();

        /// <summary>
        /// 验证码图片：随机4位码存入Session["ValidateCode"]，返回其JPEG图片
        /// </summary>
        public static MemoryStream GetVImageStream()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string code = "";
            for (int i = 0; i < 4; i++) code += chars[random.Next(chars.Length)];
            HttpContext.Current.Session["ValidateCode"] = code;
            MemoryStream ms = new MemoryStream();
            using (Bitmap image = new Bitmap(80, 30))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 15, FontStyle.Bold))
            {
                g.Clear(Color.White);
                for (int i = 0; i < 6; i++)
                    g.DrawLine(Pens.Silver, random.Next(80), random.Next(30), random.Next(80), random.Next(30));
                for (int i = 0; i < code.Length; i++)
                    g.DrawString(code[i].ToString(), font, Brushes.DarkBlue, 4 + i * 18, random.Next(2, 6));
                image.Save(ms, ImageFormat.Jpeg);
            }
            return ms;
        }
    }
}
