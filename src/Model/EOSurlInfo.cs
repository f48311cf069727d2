/*
 * Exposes the two SOAP service endpoints, read from appSettings once, with a fixed fallback used
 * when a key is absent.
 */
using System.Configuration;

namespace SupplierReserve.Model
{
    public class EOSurlInfo
    {
        public static string url = ConfigurationManager.AppSettings["EOSurl"] ?? "http://203.0.113.10:8100/Test_WSS/Service.svc";
        public static string urltestOA = ConfigurationManager.AppSettings["EOSurltestOA"] ?? "http://203.0.113.10:8100/Test_WSS_Test/Service.svc";
    }
}
