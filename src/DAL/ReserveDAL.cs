/*
 * Holds the SQL for three tables: bookings in ReserveInfo, notification recipients in SendOAName
 * and upload records in UploadFile. Each method builds one command and runs it through SqlHelper
 * on the shared connection string. It then returns the first table of a dataset, a scalar, or
 * nothing. Values travel as parameters made by NewParameter, except the two status values, which
 * are written into the SQL text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MS.DataAccess;

namespace SupplierReserve.DAL
{
    public class ReserveDAL
    {
        /// <summary>
        /// Every parameter here is built through this method; a null value becomes an empty string,
        /// so a missing request field is stored and compared as '' rather than sent without a
        /// value.
        /// </summary>
        private static SqlParameter NewParameter(string name, object value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }

        internal static DataTable GetDateReserveInfo(string sqlDate)
        {
            // Returns only the date and time-slot index of each booking on the given date.
            string sql = "select ReserveDate,ReserveTimeIndex from ReserveInfo where ReserveDate = @ReserveDate";
            return SqlHelper.ExecuteDataset(SqlHelper.ConnectionString, CommandType.Text, sql,
                NewParameter("@ReserveDate", sqlDate)).Tables[0];
        }

        internal static int InsertDateReserveInfo(string formSupplierAddDate,
            string formSupplierAddTimeIndex,
            string formSupplierAddTimeSpan,
            string formSupplierAddSupplier,
            string formSupplierAddContact,
            string formSupplierAddContactMoblie,
            string formSupplierAddCarLicense,
            string formSupplierAddCarType,
            string formSupplierAddDriverName,
            string formSupplierAddDriverMoblie,
            string formSupplierAddRemark)
        {
            // The batch inserts the row with CheckStatue fixed at '0', then selects @@IDENTITY,
            // the last identity value made in this session, so the scalar is the new ReserveID;
            // Convert.ToInt32 turns it into the int that upload records reference.
            string sql = "insert into ReserveInfo(CheckStatue,ReserveDate,ReserveTimeIndex,ReserveTimeSpan,SupplierName,Contact,ContactMoblie,CarLicense,CarType,DriverName,DriverMoblie,Remark)values('0',@ReserveDate,@ReserveTimeIndex,@ReserveTimeSpan,@SupplierName,@Contact,@ContactMoblie,@CarLicense,@CarType,@DriverName,@DriverMoblie,@Remark) select @@IDENTITY";
            int insertID = Convert.ToInt32(SqlHelper.ExecuteScalar(SqlHelper.ConnectionString, CommandType.Text, sql,
                NewParameter("@ReserveDate", formSupplierAddDate),
                NewParameter("@ReserveTimeIndex", formSupplierAddTimeIndex),
                NewParameter("@ReserveTimeSpan", formSupplierAddTimeSpan),
                NewParameter("@SupplierName", formSupplierAddSupplier),
                NewParameter("@Contact", formSupplierAddContact),
                NewParameter("@ContactMoblie", formSupplierAddContactMoblie),
                NewParameter("@CarLicense", formSupplierAddCarLicense),
                NewParameter("@CarType", formSupplierAddCarType),
                NewParameter("@DriverName", formSupplierAddDriverName),
                NewParameter("@DriverMoblie", formSupplierAddDriverMoblie),
                NewParameter("@Remark", formSupplierAddRemark)));
            return insertID;
        }

      

        internal static DataTable GetReserveInfo(string statues, string queryDate)
        {
            // statues is spliced verbatim into the IN list, so it must already be SQL text such as
            // 0,1 for the query to parse; the date is matched for equality against ReserveDate.
            string strSql = @"SELECT ReserveDate,ReserveTimeIndex,ReserveTimeSpan,SupplierName,Contact,ContactMoblie,CarLicense,CarType,DriverName,DriverMoblie,Remark,ReserveID,CheckStatue
                           FROM ReserveInfo
                           where ReserveDate=@ReserveDate and CheckStatue in(" + statues + ")";
            return SqlHelper.ExecuteDataset(SqlHelper.ConnectionString, CommandType.Text, strSql,
                NewParameter("@ReserveDate", queryDate)).Tables[0];
        }

        internal static void UpdateReserveInfo(int statues, string reserveID)
        {
            // The status is an int formatted into the text, so only a number lands there; the
            // reservation key stays parameterised.
            string strSql = string.Format(@"update ReserveInfo set CheckStatue={0}
                            where ReserveID=@ReserveID", statues);
            SqlHelper.ExecuteNonQuery(SqlHelper.ConnectionString, CommandType.Text, strSql,
                NewParameter("@ReserveID", reserveID));
        }

        internal static string GetSendNames(string sendtype)
        {
            // FOR XML PATH('') joins the distinct ', '-prefixed names of one SendType and STUFF
            // deletes the first two characters, e.g. A and B give ', A, B' then 'A, B'; with no
            // matching rows the result is NULL.
            string strSql = @"SELECT STUFF(
            (SELECT distinct RTRIM(', ' + SendName)
            FROM SendOAName where SendType=@SendType FOR XML PATH('') ), 1, 2, '') AS CombinedNames";
            object sendNames = SqlHelper.ExecuteScalar(SqlHelper.ConnectionString, CommandType.Text, strSql,
                NewParameter("@SendType", sendtype));
            return sendNames.ToString();
        }

        internal static void InsertOAName(string loginID, string OAName)
        {
            // The caller's login ID is stored as SendType, so GetSendNames later picks names
            // grouped by that ID.
            string strSql = "insert into SendOAName(SendType,SendName)values(@SendType,@SendName)";
            SqlHelper.ExecuteNonQuery(SqlHelper.ConnectionString, CommandType.Text, strSql,
                NewParameter("@SendType", loginID),
                NewParameter("@SendName", OAName));
        }

        internal static object GetOANameInfo(string loginID)
        {
            string strSql = @"select SendName as SendOAName,SendType as SendOAType from SendOAName where SendType=@SendType";
            return SqlHelper.ExecuteDataset(SqlHelper.ConnectionString, CommandType.Text, strSql,
                NewParameter("@SendType", loginID)).Tables[0];
        }

        internal static DataTable GetReserveFileInfo(string reserveID)
        {
            // UploadFile's key column is named ReverseID; the stored renamed file name is aliased
            // to FileName for the caller.
            string strSql = @"select ReFileName as FileName,FilePath from  UploadFile where ReverseID=@ReverseID";
            return SqlHelper.ExecuteDataset(SqlHelper.ConnectionString, CommandType.Text, strSql,
                NewParameter("@ReverseID", reserveID)).Tables[0];
        }

        internal static void InsertFileInfo(string fileName, string refileName, string savePath, int reserveID)
        {
            // InsertTime is written as text in style 120 (yyyy-mm-dd hh:mi:ss) from the database
            // clock, and Source is a fixed literal.
            string sql = @"INSERT INTO UploadFile(FileName,ReFileName,FilePath,InsertTime,Source,ReverseID) 
                                        values(@FileName,@ReFileName,@FilePath,CONVERT(nvarchar(20),GETDATE(),120),'SupplierReserve',@ReverseID);";
            SqlHelper.ExecuteNonQuery(SqlHelper.ConnectionString, CommandType.Text, sql,
                NewParameter("@FileName", fileName),
                NewParameter("@ReFileName", refileName),
                NewParameter("@FilePath", savePath),
                NewParameter("@ReverseID", reserveID));
        }

        internal static int GetDateReserveCount(string sqlDate, string formSupplierAddTimeIndex)
        {
            // Counts bookings for one date and slot index across every CheckStatue value.
            string sql = "select count(1) as countReversed from ReserveInfo  where ReserveDate=@ReserveDate and ReserveTimeIndex=@ReserveTimeIndex";
            int resultCount = Convert.ToInt32(SqlHelper.ExecuteScalar(SqlHelper.ConnectionString, CommandType.Text, sql,
                NewParameter("@ReserveDate", sqlDate),
                NewParameter("@ReserveTimeIndex", formSupplierAddTimeIndex)));
            return resultCount;
        }
    }
}
