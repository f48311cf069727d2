/*
 * Passes supplier delivery reservations between the web layer and DAL.ReserveDAL, rewriting
 * incoming date strings into dash-separated form before they reach the data layer. The validation
 * methods return an empty string when input passes and a Chinese message otherwise, so a caller
 * can test for empty before saving. Review actions map the login ID "cg" or "wk" to a
 * ReserveStatue member and store its integer value, and the listing query maps the same login IDs
 * to the statuses they may see. Every method is static and holds no state between calls; storage
 * is delegated to the DAL.
 */
using System;
using System.Data;
using System.Web;

namespace SupplierReserve.BLL
{
    public class ReserveBLL
    {
        /// <summary>
        /// 检查日期预约信息
        /// </summary>
        /// <param name="currentDate"></param>
        /// <returns></returns>
        internal static DataTable CheckDateReserveInfo(string currentDate)
        {
            // The Chinese year and month markers become dashes and the day marker is dropped, so a
            // date written with them maps to yyyy-MM-dd.
            string chromeFixDate = currentDate.Replace('年', '-').Replace('月', '-').Replace("日", "");
            // Everything from the first 'T' onward is dropped; a date without a 'T' stays whole.
            chromeFixDate = chromeFixDate.Split('T')[0];

            DataTable checkTable = DAL.ReserveDAL.GetDateReserveInfo(chromeFixDate);
            return checkTable;
        }

        internal static string CheckPhoneNumber(string formSupplierAddContactMoblie, string formSupplierAddDriverMoblie, string formSupplierAddDate)
        {
            // Stays empty when both checks pass; otherwise it holds the message for the last check
            // that failed.
            string resultAny = "";

            // Only length is tested, so a driver number of 11 or more characters passes whatever
            // it contains.
            if(formSupplierAddDriverMoblie.Length < 11)
            {
                resultAny = "电话位数不够！请检查联系电话！";
            }

            // Convert.ToDateTime throws a FormatException on text it cannot parse, so a malformed
            // date raises an exception instead of returning a message.
            DateTime selectDate = Convert.ToDateTime(formSupplierAddDate);
            // Comparing against today's date at midnight lets today pass and rejects yesterday.
            // This check runs second and overwrites resultAny, so when both checks fail only this
            // date message is returned.
            if(selectDate < DateTime.Now.Date)
            {
                resultAny = "不允许选择已经过去的日期！";
            }

            return resultAny;
        }

        internal static int SaveDateReserveInfo(string formSupplierAddDate, string formSupplierAddTimeIndex, 
            string formSupplierAddTimeSpan, string formSupplierAddSupplier, 
            string formSupplierAddContact, string formSupplierAddContactMoblie, 
            string formSupplierAddCarLicense, string formSupplierAddCarType, string formSupplierAddDriverName, string formSupplierAddDriverMoblie, string formSupplierAddRemark)
        {
            //2019/7/13替换成2019-7-13
            string newFormSupplierAddDate = formSupplierAddDate.Replace('/', '-');
            // The DAL's integer result is returned unchanged.
            int insertResult = DAL.ReserveDAL.InsertDateReserveInfo(newFormSupplierAddDate, formSupplierAddTimeIndex, formSupplierAddTimeSpan,
                    formSupplierAddSupplier, formSupplierAddContact, formSupplierAddContactMoblie, formSupplierAddCarLicense, formSupplierAddCarType, formSupplierAddDriverName, formSupplierAddDriverMoblie, formSupplierAddRemark);

            return insertResult;
        }

        internal static DataTable GetReserveInfo(string loginid, string queryDate)
        {
            string statue;

            // ToString("D") writes the enum's decimal value, so "cg" gets "0" and "wk" gets "1".
            if(loginid == "cg")
            {
                statue = (Model.ReserveStatue.采购部审核中).ToString("D");
            }
            else if(loginid == "wk")
            {
                statue = (Model.ReserveStatue.采购部审核通过).ToString("D");
            }
            else
            {
                // Any other login gets the comma-joined text "1,2,6,0,5", covering all five
                // statuses.
                statue = Model.ReserveStatue.采购部审核通过.ToString("D") + "," + Model.ReserveStatue.物控部审核通过.ToString("D") + "," +
                    Model.ReserveStatue.物控审驳回申请.ToString("D") + "," + Model.ReserveStatue.采购部审核中.ToString("D") + "," + 
                    Model.ReserveStatue.采购部驳回申请.ToString("D");
            }

            DataTable resultTable = DAL.ReserveDAL.GetReserveInfo(statue, queryDate);

            return resultTable;
        }

        /// <summary>
        /// 插入OA名字
        /// </summary>
        internal static void InsertOAName(string loginID, string OAName)
        {
            DAL.ReserveDAL.InsertOAName(loginID, OAName);
        }

        /// <summary>
        /// 获取CG和WK对应的名字
        /// </summary>
        /// <returns></returns>
        internal static object GetOANameInfo(string loginID)
        {
            return DAL.ReserveDAL.GetOANameInfo(loginID);
        }

        /// <summary>
        /// 获取图纸信息
        /// </summary>
        /// <param name="reserveID"></param>
        /// <returns></returns>
        internal static DataTable GetReserveFileInfo(string reserveID)
        {
            DataTable fileDataTable = DAL.ReserveDAL.GetReserveFileInfo(reserveID);
            return fileDataTable;
        }

        /// <summary>
        /// 驳回预约信息
        /// </summary>
        /// <param name="loginID"></param>
        /// <param name="reserveID"></param>
        internal static void RejectReserveInfo(string loginID, string reserveID)
        {
            // This starting value is kept for any login other than "cg" or "wk", so such a call
            // writes the reservation back as 采购部审核中 (0).
            int status = (int)Model.ReserveStatue.采购部审核中;

            switch (loginID)
            {
                case "cg":
                    // A rejection by "cg" stores 5 and one by "wk" stores 6, matching the enum's
                    // numbering.
                    status = (int)Model.ReserveStatue.采购部驳回申请;
                    break;
                case "wk":
                    status = (int)Model.ReserveStatue.物控审驳回申请;
                    break;
                default:
                    break;
            }

            DAL.ReserveDAL.UpdateReserveInfo(status, reserveID);
        }

        /// <summary>
        /// 审批预约
        /// </summary>
        /// <param name="loginID"></param>
        /// <param name="reserveID"></param>
        internal static void ApproveReserveInfo(string loginID, string reserveID)
        {
            // As in RejectReserveInfo, a login other than "cg" or "wk" stores 采购部审核中 (0).
            int status = (int)Model.ReserveStatue.采购部审核中;

            switch (loginID)
            {
                case "cg":
                    // Approval by "cg" stores 1 and approval by "wk" stores 2.
                    status = (int)Model.ReserveStatue.采购部审核通过;
                    break;
                case "wk":
                    status = (int)Model.ReserveStatue.物控部审核通过;
                    break;
                default:
                    break;
            }

            DAL.ReserveDAL.UpdateReserveInfo(status, reserveID);
        }

        /// <summary>
        /// 获取审批名称
        /// </summary>
        internal static string GetSendNames(string sendtype)
        {
            // Every space is removed, including spaces inside the names.
            string resultNames = DAL.ReserveDAL.GetSendNames(sendtype).Replace(" ", "");
            return resultNames;
        }

        /// <summary>
        /// 新增图纸文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="refileName"></param>
        /// <param name="savePath"></param>
        /// <param name="reserveID"></param>
        internal static void SaveFileInfo(string fileName, string refileName, string savePath, int reserveID)
        {
            DAL.ReserveDAL.InsertFileInfo(fileName, refileName, savePath, reserveID);
        }

        /// <summary>
        /// 检查预约时间段是否已经存在预约
        /// </summary>
        /// <param name="formSupplierAddDate"></param>
        /// <param name="formSupplierAddTimeIndex"></param>
        /// <returns></returns>
        internal static string CheckTime(string formSupplierAddDate, string formSupplierAddTimeIndex)
        {
            // This is the same '/'-to-'-' rewrite used in SaveDateReserveInfo, so the count is
            // taken against dates in the form the insert writes.
            string newFormSupplierAddDate = formSupplierAddDate.Replace('/', '-');
            int reserveCount = DAL.ReserveDAL.GetDateReserveCount(newFormSupplierAddDate, formSupplierAddTimeIndex);

            // A single existing reservation in the date and time slot is enough to block it; an
            // empty string means the slot is free.
            if(reserveCount > 0)
            {
                return "所选日期时间段已有预约！请刷新页面重新预约！";
            }

            return "";
        }
    }
}
