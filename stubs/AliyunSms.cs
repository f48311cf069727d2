// 替身（stand-in）：阿里云短信 SDK（Aliyun.Acs.*）以及它背后的短信服务。
// 只有 ReserveHandler.SendMsgByTelephone 用到的成员。检查请求后把短信追加到
// 站点目录下的 App_Data/SmsOutbox.txt（每行一条 JSON），回答 Message "OK"；否则回答错误原因。
using System;
using System.IO;
using System.Text.RegularExpressions;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Aliyun.Acs.Core.Http
{
    public enum FormatType { JSON }
}

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile { }

    public class DefaultProfile : IClientProfile
    {
        public static DefaultProfile GetProfile(string regionId, string accessKeyId, string secret)
        {
            return new DefaultProfile();
        }

        /// <summary>
        /// Does nothing in this stub; in the Aliyun SDK this call records the endpoint that maps a
        /// product and region to a service domain.
        /// </summary>
        public static void AddEndpoint(string endpointName, string regionId, string product, string domain) { }
    }
}

namespace Aliyun.Acs.Dysmsapi.Model.V20170525
{
    public class SendSmsRequest
    {
        public string PhoneNumbers { get; set; }
        public string SignName { get; set; }
        public string TemplateCode { get; set; }
        public string TemplateParam { get; set; }
        public FormatType AcceptFormat { get; set; }
    }

    public class SendSmsResponse
    {
        public string Message { get; set; }
    }
}

namespace Aliyun.Acs.Core
{
    public interface IAcsClient
    {
        SendSmsResponse GetAcsResponse(SendSmsRequest request);
    }

    public class DefaultAcsClient : IAcsClient
    {
        private static readonly object outboxLock = new object();

        /// <summary>
        /// Ignores the profile, so the region and keys given to GetProfile have no effect here; the
        /// SDK client signs and routes each request with them.
        /// </summary>
        public DefaultAcsClient(IClientProfile profile) { }

        public SendSmsResponse GetAcsResponse(SendSmsRequest request)
        {
            string[] numbers = (request.PhoneNumbers ?? "").Split(',');
            foreach (string number in numbers)
            {
                if (!Regex.IsMatch(number, @"^1\d{10}$"))
                {
                    return new SendSmsResponse { Message = "手机号码格式错误:" + number };
                }
            }
            if (string.IsNullOrEmpty(request.SignName) || string.IsNullOrEmpty(request.TemplateCode))
            {
                return new SendSmsResponse { Message = "短信签名或模板不能为空" };
            }
            JObject param;
            try
            {
                param = JObject.Parse(request.TemplateParam ?? "");
            }
            catch (JsonException)
            {
                return new SendSmsResponse { Message = "模板变量不是JSON对象" };
            }
            string outbox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "SmsOutbox.txt");
            lock (outboxLock)
            {
                foreach (string number in numbers)
                {
                    File.AppendAllText(outbox, JsonConvert.SerializeObject(new { PhoneNumber = number, request.SignName, request.TemplateCode, TemplateParam = param }) + Environment.NewLine);
                }
            }
            return new SendSmsResponse { Message = "OK" };
        }
    }
}
