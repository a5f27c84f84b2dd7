/*
 * Plain data holder for one exhibition application: public fields for the applicant company's
 * names, contact person and details, product type, and the exhibition ID.
 */
namespace AlleVio.Models
{
    /// <summary>
    /// 参展申请（ActorApply表）
    /// </summary>
    public class ActorApply
    {
        public string AlyComName;
        public string AlyComEName;
        public string AlyPsnName;
        public string AlyCountry;
        public string AlyTel;
        public string AlyFax;
        public string AlyEmail;
        public string AlyWebUrl;
        public string AlyAddress;
        public string AlyZipCode;
        public string AlyPdtType;
        public int ExhID;
    }
}
