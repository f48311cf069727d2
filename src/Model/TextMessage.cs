/*
 * Holds the static settings SendMsgByTelephone reads to build its SMS client profile, endpoint and
 * request: region, product, domain, credentials, signature and template codes. They are mutable
 * statics, so a change affects every later send in the process.
 */
namespace SupplierReserve.Model
{
    public class TextMessage
    {
        /// <summary>
        /// 产品名称:云通信短信API产品,开发者无需替换
        /// </summary>
        public static string product { get; set; } = "Dysmsapi";

        /// <summary>
        /// 产品域名,开发者无需替换
        /// </summary>
        public static string domain { get; set; } = "dysmsapi.aliyuncs.com";

        public static string accessId { get; set; } = "<your-access-key-id>";

        public static string accessSecret { get; set; } = "<your-access-key-secret>";

        public static string regionIdForPop { get; set; } = "cn-hangzhou";

        /// <summary>
        /// 申请文本时所填的名称
        /// </summary>
        public static string signName { get; set; } = "上海胜华波汽车电器";

        /// <summary>
        /// 申请的短信模板编号
        /// </summary>
        public static string TemplateCodeToCustomer { get; set; } = "SMS_202730259";
        public static string TemplateCodeToDriver { get; set; } = "SMS_492465327";

    }





}
