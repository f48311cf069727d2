/*
 * Defines the JSON reply shape the handler serializes and the object whose fields fill the driver
 * SMS template.
 */
namespace SupplierReserve.Model
{
    public class ResponseModel
    {
        public bool success { get; set; }

        /// <summary>
        /// Defaults to empty so a serialized reply carries "" rather than null.
        /// </summary>
        public string errorinfo { get; set; }="";

        public object data { get; set; }

        public int totalCount { get; set; }
    }

    /// <summary>
    /// 发送给司机的短信提示
    /// </summary>
    public class MessageAlCloud
    {
        public string driverName { get; set; }

        public string time { get; set; }

        public string carLicense { get; set; }

        public string message { get; set; }
    }
}
