namespace SupplierReserve.Model
{
    public class EOSurlInfo
    {
        public static string url = "http://203.0.113.10:8100/Test_WSS/Service.svc";
        public static string urltestOA = "http://203.0.113.10:8100/Test_WSS_Test/Service.svc";
    }
}
