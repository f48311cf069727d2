/*
 * Looks up a delivery by the disimID query value when the page loads and hands the outcome to the
 * browser through short-lived cookies: DSIMInfo carries the service's result text and errorinfo a
 * message. Each branch expires or overwrites the other cookie as needed, so a load freshly sets at
 * most one of them.
 */
using SupplierReserve.Model;
using System;
using System.Net;
using System.Web;
using System.Xml;

namespace SupplierReserve
{
    public partial class SupplierReserve : System.Web.UI.Page
    {
        public string disimID;

        public string templateError = "{{\"action\":\"{0}\",\"success\":\"false\",\"errorinfo\":\"{1}\",\"data\":[]}}";
        public string templateOK = "{{\"action\":\"{0}\",\"success\":\"true\",\"errorinfo\":\"\",\"data\":{1} }}";
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing value becomes empty, which fails TryParse and only clears DSIMInfo;
            // parsing also means only digits go into the envelope.
            disimID = Request.QueryString["disimID"] ?? string.Empty;
            int disimID_int;
            if (int.TryParse(disimID, out disimID_int))
            {
                // 构建SOAP请求内容
                string soapEnvelope = $@"<?xml version=""1.0"" encoding=""utf-8""?>
            <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""
                          xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                          xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
              <soap:Body>
                <Query_Delivery_Info_By_Scan_DSIM xmlns=""http://tempuri.org/"">
                  <DSIM_ID>{disimID_int}</DSIM_ID>
                </Query_Delivery_Info_By_Scan_DSIM>
              </soap:Body>
            </soap:Envelope>";
                 GetDSIMInfo(soapEnvelope, EOSurlInfo.url);
            }
            else
            {
                RemoveCookie("DSIMInfo");
            }

        }




        /// <summary>
        /// Sends the same request and uses the same XPath as the handler's lookup, but writes the
        /// outcome to cookies instead; the returned string is always empty and Page_Load ignores
        /// it.
        /// </summary>
        private string GetDSIMInfo(string soapEnvelope, string url)
        {
                string strResult = "";
            using (WebClient webClient = new WebClient())
            {
                try
                {
                    // 设置请求的内容类型和SOAPAction
                    webClient.Headers.Add("Content-Type", "text/xml;charset=utf-8");
                    webClient.Headers.Add("SOAPAction", "http://tempuri.org/IService/Query_Delivery_Info_By_Scan_DSIM");

                    // 发送请求并获取响应
                    string response = webClient.UploadString(url, soapEnvelope);
                    if (response != "")
                    {
                        // 解析XML响应，提取<dsimInfo>节点的详细信息
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(response);

                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                        nsmgr.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                        nsmgr.AddNamespace("temp", "http://tempuri.org/");

                        XmlNode resultNode = xmlDoc.SelectSingleNode("/s:Envelope/s:Body/temp:Query_Delivery_Info_By_Scan_DSIMResponse/temp:Query_Delivery_Info_By_Scan_DSIMResult", nsmgr);
                        // On success any earlier errorinfo is expired before DSIMInfo is set; a
                        // reply without the element only clears DSIMInfo and writes no message.
                        if (resultNode != null)
                        {
                            string resultxml = resultNode.InnerText;
                            RemoveCookie("errorinfo");
                            SetCookie("DSIMInfo", resultxml);
                        }
                        else
                        {
                            RemoveCookie("DSIMInfo");
                        }
                    }
                    else
                    {
                        RemoveCookie("DSIMInfo");
                        SetCookie("errorinfo", "二维码识别失败！请重新扫描二维码！");
                    }
                }//try
                catch (Exception ex)
                {
                    RemoveCookie("DSIMInfo");
                    SetCookie("errorinfo", ex.Message);
                }
            }
            return strResult;
        }

        public void SetCookie(string cookieName, string cookieValue)
        {
            HttpCookie cookie = new HttpCookie(cookieName);
            // URL-encoding lets result text with commas, semicolons or non-ASCII characters fit in
            // one cookie value, so readers have to decode it; the cookie lives five minutes.
            cookie.Value = HttpUtility.UrlEncode(cookieValue);
            cookie.Expires = DateTime.Now.AddMinutes(5);
            Response.Cookies.Add(cookie);
        }
        public void RemoveCookie(string cookieName)
        {
            // Indexing Response.Cookies creates the cookie when absent, so the browser always
            // receives an expiry a day in the past and drops any copy it holds.
            Response.Cookies[cookieName].Expires = DateTime.Now.AddDays(-1);
        }
  
    }
}
