/*
 * Serves the reservation pages' AJAX calls: ProcessRequest reads the action parameter into a
 * field, dispatches to one private method and writes that method's JSON text back as text/plain.
 * Submitting a booking validates phone and time via ReserveBLL, inserts the row and stores uploads
 * against its new ID. It then posts a SOAP notice to the cg recipients and texts the driver.
 * Approval by cg forwards a notice to the wk recipients, approval by wk texts the driver, and
 * rejection texts the driver. Replies come either from the format templates or from a serialized
 * ResponseModel.
 */
using System;
using System.Web;
using System.Data;
using System.Net.Http;
using System.Net;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using SupplierReserve.BLL;
using System.Text.RegularExpressions;
using SupplierReserve.Model;

namespace SupplierReserve
{
    /// <summary>
    /// ReserveHandler 的摘要说明
    /// </summary>
    public class ReserveHandler : IHttpHandler
    {
        /// <summary>
        /// Both templates go through string.Format, so doubled braces emit literal JSON braces; {0}
        /// takes the action and {1} an error text or, in templateOK, a value that must already be
        /// JSON, such as [] or a serialized table, because it is inserted without quotes.
        /// </summary>
        public string templateError = "{{\"action\":\"{0}\",\"success\":\"false\",\"errorinfo\":\"{1}\",\"data\":[]}}";
        public string templateOK = "{{\"action\":\"{0}\",\"success\":\"true\",\"errorinfo\":\"\",\"data\":{1} }}";

        /// <summary>
        /// Set once per request in ProcessRequest and read by every helper for the reply's action
        /// field; XmlHttprequest has a parameter of the same name that hides it.
        /// </summary>
        public string action;

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            action = context.Request.Params["action"];
            string strResult = "";
            // An absent or unknown action matches no case and leaves an empty body.
            switch (action)
            {
                case "checkDateReserve":
                    strResult = checkDateReserve(context); 
                    break;
                case "SaveDateReserve":
                    strResult = SaveDateReserve(context); 
                    break;
                case "QuerySendLabel":
                    strResult = QuerySendLabel(context);
                    break;
                case "queryReserveInfo":
                    strResult = QueryReserveInfo(context);
                    break;
                case "queryReserveFileInfo":
                    strResult = queryReserveFileInfo(context);
                    break;
                case "approveReserve":
                    strResult = ApproveReserve(context);
                    break;
                case "rejectReserve":
                    strResult = RejectReserve(context);
                    break;
                case "queryOANameInfo":
                    strResult = QueryOANameInfo(context);
                    break;
                case "addOAName":
                    strResult = AddOAName(context);
                    break;
                default: break;
            }
            context.Response.Write(strResult);
        }

        private string AddOAName(HttpContext context)
        {
            string loginID = context.Request.Params["LogUser"];
            string formOANameAddName = context.Request.Params["formOANameAddName"];
            ReserveBLL.InsertOAName(loginID, formOANameAddName);
            // The reply is OK with empty data whenever InsertOAName returns; a database exception
            // is not caught here.
            return string.Format(templateOK, action, "[]");
        }

        private string QueryOANameInfo(HttpContext context)
        {
            string loginID = context.Request.Params["LogUser"];
            // Unlike the template replies, this shape serializes success as a JSON boolean and
            // errorinfo as an empty string, with the recipient table as data.
            ResponseModel responseModel = new ResponseModel
            {
                success = true,
                data = ReserveBLL.GetOANameInfo(loginID),
            };
            string json = JsonConvert.SerializeObject(responseModel);
            return json;
        }

        private string queryReserveFileInfo(HttpContext context)
        {
            string loginID = context.Request.Params["loginID"];
            string reserveID = context.Request.Params["reserveID"];
            // Returns the upload rows for reserveID, each carrying the stored name as FileName and
            // its full path.
            ResponseModel responseModel = new ResponseModel
            {
                success = true,
                data = ReserveBLL.GetReserveFileInfo(reserveID)
            };
            string json = JsonConvert.SerializeObject(responseModel);
            return json;
        }

        private string RejectReserve(HttpContext context)
        {
            string strResult = "";
            string loginID = context.Request.Params["loginID"];
            string reserveID = context.Request.Params["reserveID"];
            string driverName = context.Request.Params["driverName"];
            string driverMobile = context.Request.Params["driverMobile"];
            string applyTime = context.Request.Params["applyTime"];
            string carLicense = context.Request.Params["carLicense"];
            // The status update runs only when a loginID was sent, but the driver SMS below is
            // attempted either way.
            if (!string.IsNullOrEmpty(loginID))
            {
                ReserveBLL.RejectReserveInfo(loginID, reserveID);
            }
            // Name and plate are masked before they go into the message parameters, e.g. plate
            // AB1234 becomes AB**34.
            MessageAlCloud messageObj = new MessageAlCloud
            {
                driverName = NameEncrypt(driverName),
                carLicense = CarLicenseEncrypt(carLicense),
                time = applyTime,
                message = "未通过审批，请联系采购/物控负责人了解原因并重新提交申请！"//发送给司机的短信
            };
            string result = SendMsgByTelephone(driverMobile, TextMessage.TemplateCodeToDriver, JsonConvert.SerializeObject(messageObj));
            // SendMsgByTelephone returns the provider's Message text or an exception message, so
            // any other value becomes the error text.
            if (result != "OK"&& result!="true")
            {
                return string.Format(templateError, action, result);
            }
            strResult = string.Format(templateOK, action, "[]");
            return strResult;
        }

        private string ApproveReserve(HttpContext context)
        {
            string strResult = null;
            string loginID = context.Request.Params["loginID"];
            string reserveID = context.Request.Params["reserveID"];
            string driverName = context.Request.Params["driverName"];
            string supplierName = context.Request.Params["supplierName"];
            string driverMobile = context.Request.Params["driverMobile"];
            string applyTime = context.Request.Params["applyTime"];
            string carLicense = context.Request.Params["carLicense"];
            if (!string.IsNullOrEmpty(loginID))
            {
                ReserveBLL.ApproveReserveInfo(loginID, reserveID);
            }
            // The next step depends on who approved: cg sends an OA notice to the wk group, wk
            // texts the driver, and any other ID only updates the status.
            if (loginID == "cg")
            {
                string requestxml = GetSenderInfo("wk", supplierName, applyTime);
                 strResult = XmlHttprequest("SendOA", EOSurlInfo.urltestOA, requestxml);
                // XmlHttprequest builds its failures from templateError, so the success-false
                // marker identifies a failed notice; a successful reply is discarded and replaced
                // below.
                if (strResult.Contains("\"success\":\"false\""))
                {
                    return strResult;
                }
            }
            else if (loginID == "wk")
            {
                MessageAlCloud messageObj = new MessageAlCloud
                {
                    driverName = NameEncrypt(driverName),
                    carLicense =CarLicenseEncrypt(carLicense),
                    time = applyTime,
                    message = "已通过审批。请按时入厂！谢谢您的配合！"//发送给司机的短信
                };
                string result = SendMsgByTelephone(driverMobile, TextMessage.TemplateCodeToDriver, JsonConvert.SerializeObject(messageObj));
                if (result != "OK"&& result!="true")
                {
                    return string.Format(templateError, action, result);
                }
            }
            strResult = string.Format(templateOK, action, "[]");
            return strResult;
        }

        private string QueryReserveInfo(HttpContext context)
        {

            string loginID = context.Request.Params["loginID"];
            string queryDate = context.Request.Params["selectDate"];
            // Keeps the text before the first T, so an ISO date-time value is cut to its date
            // part; a value without T passes through whole.
            string queryDateTrim = queryDate.Split('T')[0];
            ResponseModel responseModel = new ResponseModel
            {
                success = true,
                data = ReserveBLL.GetReserveInfo(loginID, queryDateTrim)
            };
            string json = JsonConvert.SerializeObject(responseModel);
            return json;
        }

        private string QuerySendLabel(HttpContext context)
        {
            string scanLabel = context.Request.Params["scanLabel"];

            //直接解析传来的二维码的值，不要另写服务查询
            //有可能出现54X070407025/24/8346174此类数据
            string[] scanInfos = scanLabel.Split('/');
            string strResult = "";
            // Fewer than three slash-separated segments is rejected; otherwise the third segment
            // is the DSIM ID, e.g. 8346174 in the sample above, and later segments are ignored.
            if (scanInfos.Length < 3)
            {
                return string.Format(templateError, action, "扫描二维码数据异常！请检查是否为送货单二维码！");
            }
            // A non-numeric segment makes Convert.ToInt32 throw a FormatException out of the
            // handler; as an int, only digits reach the envelope.
            int DSIM_ID = Convert.ToInt32(scanInfos[2]);
            string soapEnvelope = $@"<?xml version=""1.0"" encoding=""utf-8""?>
            <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""
                          xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                          xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
              <soap:Body>
                <Query_Delivery_Info_By_Scan_DSIM xmlns=""http://tempuri.org/"">
                  <DSIM_ID>{DSIM_ID}</DSIM_ID>
                </Query_Delivery_Info_By_Scan_DSIM>
              </soap:Body>
            </soap:Envelope>";
            strResult = GetDSIMInfo(soapEnvelope, EOSurlInfo.url);
            return strResult;
        }

        /// <summary>
        /// Posts the envelope with WebClient and wraps the text of the result element in
        /// templateOK, where it becomes the data value unquoted, so the service must answer with
        /// JSON text.
        /// </summary>
        public string GetDSIMInfo(string soapEnvelope, string url)
        {
            string strResult = "";
            using (System.Net.WebClient webClient = new WebClient())
            {
                try
                {
                    // 设置请求的内容类型和SOAPAction
                    webClient.Headers.Add("Content-Type", "text/xml;charset=utf-8");
                    webClient.Headers.Add("SOAPAction", "http://tempuri.org/IService/Query_Delivery_Info_By_Scan_DSIM");

                    // 发送请求并获取响应
                    string response = webClient.UploadString(url, soapEnvelope);
                    // An empty body is reported as a failure; a non-empty body that isn't XML
                    // throws in LoadXml and is reported by the catch.
                    if (response != "")
                    {
                        // 解析XML响应，提取<dsimInfo>节点的详细信息
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(response);

                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                        nsmgr.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                        nsmgr.AddNamespace("temp", "http://tempuri.org/");

                        XmlNode resultNode = xmlDoc.SelectSingleNode("/s:Envelope/s:Body/temp:Query_Delivery_Info_By_Scan_DSIMResponse/temp:Query_Delivery_Info_By_Scan_DSIMResult", nsmgr);
                        // If the result element is absent the method returns the initial empty
                        // string, not an error reply.
                        if (resultNode != null)
                        {
                            string resultxml = resultNode.InnerText;
                            strResult = string.Format(templateOK, action, resultxml);
                        }
                    }
                    else
                    {
                        strResult = string.Format(templateError, action, "请求失败！" + response + "！");
                        return strResult;
                    }
                }
                catch (Exception ex)
                {
                    strResult = string.Format(templateError, action, "调用服务出错！" + ex.Message + "！");
                    return strResult;
                }
            }
            return strResult;
        }


        private string SaveDateReserve(HttpContext context)
        {
            string strResult = null;
            //校验
            string formSupplierAddDate = context.Request.Params["formSupplierAddDate"];
            string formSupplierAddTimeIndex = context.Request.Params["formSupplierAddTimeIndex"];
            string formSupplierAddTimeSpan = context.Request.Params["formSupplierAddTimeSpan"];
            string formSupplierAddSupplier = context.Request.Params["formSupplierAddSupplier"];
            string formSupplierAddContact = context.Request.Params["formSupplierAddContact"];
            string formSupplierAddContactMoblie = context.Request.Params["formSupplierAddContactMoblie"];
            string formSupplierAddCarLicense = context.Request.Params["formSupplierAddCarLicense"];
            string formSupplierAddCarType = context.Request.Params["formSupplierAddCarType"];
            string formSupplierAddDriverName = context.Request.Params["formSupplierAddDriverName"];
            string formSupplierAddDriverMoblie = context.Request.Params["formSupplierAddDriverMoblie"];
            string formSupplierAddRemark = context.Request.Params["formSupplierAddRemark"];
            HttpFileCollection fileCol = context.Request.Files;
            // Each check returns an empty string when it passes; otherwise both messages are
            // joined into one error and nothing is saved.
            string phoneResult = ReserveBLL.CheckPhoneNumber(formSupplierAddContactMoblie, formSupplierAddDriverMoblie, formSupplierAddDate);
            string timeResult = ReserveBLL.CheckTime(formSupplierAddDate, formSupplierAddTimeIndex);
            int insertID = 0;
            if (!string.IsNullOrEmpty(phoneResult) || !string.IsNullOrEmpty(timeResult))
            {
                return string.Format(templateError, action, phoneResult + timeResult);
            }
            else
            {
                // The new ReserveID returned here keys every upload record saved below.
                insertID = ReserveBLL.SaveDateReserveInfo(formSupplierAddDate, formSupplierAddTimeIndex, formSupplierAddTimeSpan, formSupplierAddSupplier, formSupplierAddContact,
                formSupplierAddContactMoblie, formSupplierAddCarLicense, formSupplierAddCarType, formSupplierAddDriverName, formSupplierAddDriverMoblie, formSupplierAddRemark);
                strResult = string.Format(templateOK, action, "[]");
                string path = context.Server.MapPath(@"UploadFiles\");
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                // One timestamp of the form yyyyMMddHHmmss prefixes every stored name from this
                // request, giving names such as that prefix followed by plan.pdf.
                string strdatedir = DateTime.Now.ToString("yyyyMMddHHmmss");
                //服务器会执行的文件类型不保存到站点目录下
                string[] serverExtensions = { ".aspx", ".ashx", ".asmx", ".soap", ".rem", ".svc", ".xamlx" };
                for (int i = 0; i < fileCol.Count; i++)
                {
                    //获取文件路径+文件名
                    string fileName = System.IO.Path.GetFileName(fileCol[i].FileName);
                    string savePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, strdatedir + fileName));
                    // GetFileName dropped any client-side folder and GetFullPath resolved the
                    // combined path, so this test compares absolute paths; a name resolving
                    // outside the upload folder, or ending in a server-run extension compared in
                    // lower case (report.ASPX counts as .aspx), is skipped silently.
                    if (!savePath.StartsWith(System.IO.Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase)
                        || Array.IndexOf(serverExtensions, System.IO.Path.GetExtension(fileName).ToLowerInvariant()) >= 0)
                    {
                        continue;
                    }

                    //文件保存目录路径
                    fileCol[i].SaveAs(savePath);
                    // The record keeps the original name, the prefixed stored name and the full
                    // saved path.
                    ReserveBLL.SaveFileInfo(fileName, strdatedir + fileName, savePath, insertID);
                }

                // Once the row and files are stored, the OA notice goes to the cg group and its
                // reply becomes the result; the SMS only overrides it on failure, so a failed
                // notice still returns an error although the booking was saved.
                string requestxml = GetSenderInfo("cg", formSupplierAddSupplier, formSupplierAddDate + " " + formSupplierAddTimeSpan);
                strResult = XmlHttprequest("SendOA", EOSurlInfo.urltestOA, requestxml);
                MessageAlCloud messageObj = new MessageAlCloud
                {
                    driverName = NameEncrypt(formSupplierAddDriverName),
                    time = formSupplierAddDate + " " + formSupplierAddTimeSpan,
                    carLicense = CarLicenseEncrypt(formSupplierAddCarLicense),
                    message = "已提交审批。请在收到审批通过短信后按时入厂！谢谢您的配合！"//发送给司机的短信
                };
                string smsResult = SendMsgByTelephone(formSupplierAddDriverMoblie, TextMessage.TemplateCodeToDriver, JsonConvert.SerializeObject(messageObj));
                if (smsResult != "OK" && smsResult != "true")
                {
                    return string.Format(templateError, action, smsResult);
                }
                return strResult;
            }
        }

        //供应商提交申请后，向OA传送信息
        public string GetSenderInfo(string sendtype, string supplierName, string applyTime)
        {
            // Builds the Send_Msg_To_OA envelope addressed to the comma-separated names of the
            // given SendType; the supplier name passes through SecurityElement.Escape so
            // characters like & and < stay text inside the XML.
            string sendName = ReserveBLL.GetSendNames(sendtype);
            string soapEnvelope = $@"<?xml version=""1.0"" encoding=""utf-8""?>
                                            <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                                              <soap:Body>
                                                <Send_Msg_To_OA xmlns=""http://tempuri.org/"">
                                                  <SenderName>车辆到访预约程序</SenderName>
                                                  <toNameList>{sendName}</toNameList>
                                                  <title>司机预约审批提醒</title>
                                                  <content>您有新的供应商：{System.Security.SecurityElement.Escape(supplierName)} 司机于时间：{ applyTime} 的入厂申请待审批！请及时处理！</content>
                                                </Send_Msg_To_OA>
                                              </soap:Body>
                                            </soap:Envelope>";
            return soapEnvelope;
        }

        public string NameEncrypt(string name)
        {
            // Keeps the first character of the name and appends a fixed honorific, so a
            // three-character name yields its first character plus that suffix.
            return name.Substring(0, 1) + "先生";
        }

        public string CarLicenseEncrypt(string carLicense)
        {
            // The pattern matches any single-line value of four or more characters and stars out
            // the middle: AB1234 gives AB**34, and a four-character value has an empty middle and
            // stays unchanged. A three-character value falls to the next branch, ABC giving AB*,
            // and two characters or fewer return as given.
            Regex reg = new Regex(@"^(.{2})(.*)(.{2})$");
            if (reg.IsMatch(carLicense))
            {
                var newCarLicense = reg.Replace(carLicense, m =>
                {
                    var start = m.Groups[1].Value;
                    var middle = m.Groups[2].Value;
                    var end = m.Groups[3].Value;
                    string masked = new string('*', middle.Length);
                    return start + masked + end;
                });
                return newCarLicense;
            }
            else if (carLicense.Length > 2)
            {
                var newCarLicense = carLicense.Substring(0, 2) + new string('*', carLicense.Length - 2);
                return newCarLicense;
            }
            return carLicense;
        }

        /// <summary>
        /// 向客户发送阿里云短信
        /// </summary>
        /// <param name="phoneNumber">收件人手机号</param>
        /// <param name="templateCode">短信模板</param>
        /// <param name="templateParam">短信参数</param>
        /// <returns></returns>
        public static string SendMsgByTelephone(string phoneNumber, string templateCode, string templateParam)
        {
            // The profile and client are created, and the endpoint registered, on every call from
            // the static TextMessage settings, so a change to those statics applies to the next
            // send.
            IClientProfile profile = DefaultProfile.GetProfile(TextMessage.regionIdForPop, TextMessage.accessId, TextMessage.accessSecret);
            DefaultProfile.AddEndpoint(TextMessage.regionIdForPop, TextMessage.regionIdForPop, TextMessage.product, TextMessage.domain);
            IAcsClient acsClient = new DefaultAcsClient(profile);
            SendSmsRequest request = new SendSmsRequest();
            //必填:待发送手机号。支持以逗号分隔的形式进行批量调用，批量上限为1000个手机号码,批量调用相对于单条调用及时性稍微有一定的延迟。
            //发送国际/港澳台消息时，接收号码格式为：国际区号+号码，如“85200000000”
            request.PhoneNumbers = phoneNumber;
            //必填:短信签名-可在短信控制台中找到
            request.SignName = TextMessage.signName;
            //必填:短信模板-可在短信控制台中找到，发送国际/港澳台消息时，请使用国际/港澳台短信模版
            request.TemplateCode = templateCode;
            // The template parameters are the serialized MessageAlCloud JSON, whose keys fill the
            // template's variables.
            request.TemplateParam = templateParam;
            request.AcceptFormat = FormatType.JSON;
            // The provider's Message text is returned for callers to compare with OK; an exception
            // is turned into its message, so a failure reaches callers as a different string
            // rather than a throw.
            try
            {
                var sendSmsResponse = acsClient.GetAcsResponse(request);
                return sendSmsResponse.Message;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return e.Message;
            }
        }


        
        private string checkDateReserve(HttpContext context)
        {
            string strResult = null;
            string currentDate = context.Request.Params["currentDate"];
            if (string.IsNullOrEmpty(currentDate))
            {
                return string.Format(templateError, action, "请求异常！日期不能为空！");
            }
            // The DataTable of date and slot rows is serialized as the data value; an empty table
            // gives [].
            DataTable datereserve = ReserveBLL.CheckDateReserveInfo(currentDate);
            strResult = string.Format(templateOK, action, JsonConvert.SerializeObject(datereserve));
            return strResult;
        }

        /// <summary>
        /// Posts the XML with HttpClient, blocking on each task via Result, and maps the SOAP reply
        /// to a template; the action argument both labels the reply and selects the XPath, while
        /// the SOAPAction header is always Send_Msg_To_OA.
        /// </summary>
        public string XmlHttprequest(string action, string url, string requestxml)
        {
            string strResult = null;
            using (var client = new HttpClient())
            {
                try
                {
                    var content = new StringContent(requestxml, System.Text.Encoding.UTF8, "text/xml");
                    content.Headers.Add("SOAPAction", "http://tempuri.org/IService/Send_Msg_To_OA");

                    var response = client.PostAsync(url, content).Result;
                    string resultXML = response.Content.ReadAsStringAsync().Result;

                    if (resultXML != "")
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(resultXML);

                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                        nsmgr.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                        nsmgr.AddNamespace("temp", "http://tempuri.org/");
                        nsmgr.AddNamespace("a", "http://schemas.datacontract.org/2004/07/");

                        XmlNode resultNode;
                        // SendOA reads the ErrorInfo element in the data-contract namespace,
                        // QueryLabel reads the delivery result, and any other action finds nothing
                        // and is reported as no result.
                        if(action=="SendOA")
                        {
                             resultNode = xmlDoc.SelectSingleNode("/s:Envelope/s:Body/temp:Send_Msg_To_OAResponse/temp:Send_Msg_To_OAResult/a:ErrorInfo", nsmgr);
                        }
                        else if (action == "QueryLabel")
                        {
                             resultNode = xmlDoc.SelectSingleNode("/s:Envelope/s:Body/temp:Query_Delivery_Info_By_Scan_DSIMResponse/temp:Query_Delivery_Info_By_Scan_DSIMResult", nsmgr);
                        }
                        else
                        {
                             resultNode = null;
                        }
                        
                        if (resultNode != null)
                        {
                            string result = resultNode.InnerText;
                            // Only an exact match with the service's fixed success text counts as
                            // OK; any other text, including an empty element, becomes the error
                            // message.
                            if(result=="发送信息成功")
                            {
                                strResult = string.Format(templateOK, action,"[]");
                            }
                            else
                            {
                                strResult = string.Format(templateError, action,"请求失败！"+result+"！");
                            }
                        }
                        else
                        {
                            strResult = string.Format(templateError, action, "请求失败！服务未返回结果！");
                        }
                    }
                    else
                    {
                        return string.Format(templateError, action, "请求失败！" + resultXML + "！");
                    }
                }
                catch (WebException ex)
                { 
                    using (var stream = ex.Response.GetResponseStream())
                    {
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            string errorText = reader.ReadToEnd();
                            // 处理错误响应
                            strResult = string.Format(templateError, action, "HTTP 500 错误: " + errorText);
                        }
                    }
                    strResult = string.Format(templateError, action, "调用服务出错！" + ex.Message + "！");
                }
                catch (Exception ex)
                {
                    // Blocking on Result wraps failures in AggregateException, so GetBaseException
                    // reports the underlying cause's message.
                    strResult = string.Format(templateError, action, "调用服务出错！" + ex.GetBaseException().Message + "！");
                }
                return strResult;
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request, so the action field
        /// is never shared between requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        
    }
}
