/*
 * Drives the running site end to end through SiteFixture. Tests post forms to ReserveHandler.ashx
 * or request pages, then check three things: the JSON answer, the bookings read back through
 * queryReserveInfo, and the SMS and OA outbox files. All tests share one site and database, so
 * each works on its own day offset and its own driver mobile from NewMobile, which keeps other
 * tests' bookings and messages out of its checks. Tests that cause OA notifications call
 * AddOANames first, because a database without OA names makes the OA service refuse for lack of
 * recipients. ServiceRefusals deletes the database file, and the next request gets a fresh one
 * built from schema.sql.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace SupplierReserve.Tests
{
    public class ReserveTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture site;

        public ReserveTests(SiteFixture site) => this.site = site;

        /// <summary>
        /// ReserveID is read with ToString so that a JSON number works. driverMobile is passed
        /// separately so a test can aim the driver SMS at its own number or at a malformed one.
        /// </summary>
        private JsonNode Decide(string action, string loginID, JsonNode booking, string driverMobile, string carLicense = "沪A12345") =>
            site.Post(action, ("loginID", loginID), ("reserveID", booking["ReserveID"].ToString()), ("supplierName", (string)booking["SupplierName"]),
                ("driverName", (string)booking["DriverName"]), ("driverMobile", driverMobile), ("applyTime", "2026-12-31 09:00-09:59"), ("carLicense", carLicense));

        /// <summary>
        /// success is read with ToString, which yields "true" whether the handler sends a JSON
        /// boolean or the string "true".
        /// </summary>
        private static void AssertOK(JsonNode answer, string action)
        {
            Assert.Equal(action, (string)answer["action"]);
            Assert.Equal("true", answer["success"].ToString());
        }

        [Fact]
        public void SupplierReservePage_SetsDeliveryNoteCookie()
        {
            // 8346174 is a DSIM_ID in DeliveryNotes.json. The page puts that note's JSON into the
            // DSIMInfo cookie URL-encoded, so the DeliveryNo is checked only after decoding.
            var known = site.Http.GetAsync("SupplierReserve.aspx?disimID=8346174").Result;
            string cookie = WebUtility.UrlDecode(known.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("DSIMInfo=")));
            Assert.Contains("\"DeliveryNo\": \"54X070407025\"", cookie);

            // A cleared cookie is an empty DSIMInfo whose expires date is yesterday in UTC. The
            // check compares only the day part, so the time of the request does not matter.
            bool Expired(HttpResponseMessage page) => page.Headers.GetValues("Set-Cookie").Any(c => c.StartsWith("DSIMInfo=;") && c.Contains("expires=" + DateTime.UtcNow.AddDays(-1).ToString("ddd, dd MMM yyyy")));
            // A disimID of abc gives no delivery note, and the page clears the cookie.
            Assert.True(Expired(site.Http.GetAsync("SupplierReserve.aspx?disimID=abc").Result));

            site.WithServiceDown(() =>
            {
                // The Cookie header is set by hand because Http does not keep cookies. With the
                // service down, the page reports the failure in an errorinfo cookie and still
                // clears DSIMInfo.
                var failed = site.Http.Send(new HttpRequestMessage(HttpMethod.Get, "SupplierReserve.aspx?disimID=8346175") { Headers = { { "Cookie", "DSIMInfo=8346174" } } });
                Assert.Contains(failed.Headers.GetValues("Set-Cookie"), c => c.StartsWith("errorinfo="));
                Assert.True(Expired(failed));
            });
        }

        [Fact]
        public void ReserveManagePage_Opens()
        {
            string page = site.Http.GetStringAsync("ReserveManage.aspx").Result;
            Assert.Contains("id=\"form1\"", page);
        }

        [Fact]
        public void CheckDateReserve_ListsTheDaysBookedSlots()
        {
            site.AddOANames();
            string day = SiteFixture.Day(3);
            site.Save(day, "4", site.NewMobile());
            // currentDate is accepted both as an ISO date-time and, below, in the yyyy年MM月dd日
            // form; both find the one slot 4 booked on this day.
            var answer = site.Post("checkDateReserve", ("currentDate", day + "T00:00:00"));
            AssertOK(answer, "checkDateReserve");
            Assert.Equal("4", (string)answer["data"].AsArray().Single()["ReserveTimeIndex"]);
            var chinese = site.Post("checkDateReserve", ("currentDate", DateTime.Parse(day).ToString("yyyy年MM月dd日")));
            Assert.Equal("4", (string)chinese["data"].AsArray().Single()["ReserveTimeIndex"]);

            // Without currentDate, the handler answers with success false and a message rather
            // than an error page.
            var missing = site.Post("checkDateReserve");
            Assert.Equal("false", (string)missing["success"]);
            Assert.Equal("请求异常！日期不能为空！", (string)missing["errorinfo"]);
        }

        [Fact]
        public void SaveDateReserve_StoresBookingAndNotifiesPurchasingAndDriver()
        {
            site.AddOANames();
            string day = SiteFixture.Day(4), mobile = site.NewMobile();
            // The supplier name holds an ampersand to check that it survives the SOAP call and
            // arrives unescaped in the OA message content.
            AssertOK(site.Save(day, "2", mobile, supplier: "常州恒远&精工"), "SendOA");

            var booking = site.Booking(day, "2");
            // CheckStatue 0 is a new booking still waiting for cg; DriverMoblie is the stored
            // field's own spelling.
            Assert.Equal("0", (string)booking["CheckStatue"]);
            Assert.Equal(mobile, (string)booking["DriverMoblie"]);
            // Saving sends an OA message to the cg name added by AddOANames. It also sends the
            // driver an SMS in which the name is masked to its first character followed by 先生.
            var oa = site.Outbox("OAOutbox.txt").Last();
            Assert.Equal("采购张三", (string)oa["toName"]);
            Assert.Contains("常州恒远&精工", (string)oa["content"]);
            var sms = site.SmsTo(mobile).Single()["TemplateParam"];
            Assert.Equal("赵先生", (string)sms["driverName"]);
            Assert.StartsWith("已提交审批", (string)sms["message"]);
        }

        [Fact]
        public void SaveDateReserve_RefusesWithoutStoringOrSending()
        {
            site.AddOANames();
            string day = SiteFixture.Day(5), mobile = site.NewMobile();
            int oaCount = site.Outbox("OAOutbox.txt").Count;

            // A seven-digit mobile and a past date are both refused before anything is stored or
            // sent. Neither day gets a booking, the OA outbox keeps its length, and the driver
            // gets no SMS.
            Assert.Equal("电话位数不够！请检查联系电话！", (string)site.Save(day, "1", "1390000")["errorinfo"]);
            Assert.Equal("不允许选择已经过去的日期！", (string)site.Save(SiteFixture.Day(-1), "1", mobile)["errorinfo"]);
            Assert.Empty(site.Bookings("admin", day));
            Assert.Empty(site.Bookings("admin", SiteFixture.Day(-1)));
            Assert.Equal(oaCount, site.Outbox("OAOutbox.txt").Count);
            Assert.Empty(site.SmsTo(mobile));

            // Booking the same day and slot twice: the second request is refused, leaving one
            // booking and only the first request's SMS.
            site.Save(day, "1", mobile);
            var second = site.Save(day, "1", mobile);
            Assert.Equal("false", (string)second["success"]);
            Assert.Equal("所选日期时间段已有预约！请刷新页面重新预约！", (string)second["errorinfo"]);
            Assert.Single(site.Bookings("admin", day));
            Assert.Single(site.SmsTo(mobile));
        }

        [Fact]
        public void QueryReserveFileInfo_ListsSavedFilesKeptInsideUploadFiles()
        {
            site.AddOANames();
            string day = SiteFixture.Day(6);
            site.Save(day, "1", site.NewMobile(), files: new[] { ("drawing.txt", "drawing"), ("../../escape.txt", "escape"), ("page.aspx", "page") });
            var files = site.Post("queryReserveFileInfo", ("reserveID", site.Booking(day, "1")["ReserveID"].ToString()))["data"].AsArray();

            Assert.Equal(2, files.Count);
            string uploads = Path.Combine(site.Root, "src", "UploadFiles");
            // Zip pairs the answers with the expectations in upload order, so the check assumes
            // the handler lists files in that order. Each stored name is a 14-digit prefix plus
            // the original name, and its content is read back from FilePath.
            foreach (var (file, name, text) in files.Zip(new[] { ("drawing.txt", "drawing"), ("escape.txt", "escape") }, (f, e) => (f, e.Item1, e.Item2)))
            {
                Assert.Matches(@"^\d{14}" + name + "$", (string)file["FileName"]);
                Assert.Equal(Path.Combine(uploads, (string)file["FileName"]), (string)file["FilePath"]);
                Assert.Equal(text, File.ReadAllText((string)file["FilePath"]));
            }
        }

        [Fact]
        public void QuerySendLabel_AnswersTheDeliveryNoteOfTheThirdPart()
        {
            // The label has three parts separated by /, and the third, 8346174, is the DSIM_ID
            // looked up; a label with only two parts is refused.
            var answer = site.Post("QuerySendLabel", ("scanLabel", "54X070407025/24/8346174"));
            AssertOK(answer, "QuerySendLabel");
            Assert.Equal(8346174, (int)answer["data"]["DSIM_ID"]);

            var bad = site.Post("QuerySendLabel", ("scanLabel", "54X070407025/24"));
            Assert.Equal("扫描二维码数据异常！请检查是否为送货单二维码！", (string)bad["errorinfo"]);
        }

        [Fact]
        public void QueryReserveInfo_ShowsEachRoleItsStates()
        {
            site.AddOANames();
            string day = SiteFixture.Day(7), mobile = site.NewMobile();
            // Slots 1 to 5 are booked on one day, plus one booking the next day, which the date
            // queries below must not show.
            for (int slot = 1; slot <= 5; slot++) site.Save(day, slot.ToString(), mobile);
            site.Save(SiteFixture.Day(8), "1", mobile);
            // Trace of CheckStatue: slot 1 stays 0; slot 2, approved by cg, gives 1; slot 3,
            // approved by cg then wk, gives 2; slot 4, rejected by cg, gives 5; slot 5, rejected
            // by wk straight from 0, gives 6.
            Decide("approveReserve", "cg", site.Booking(day, "2"), mobile);
            Decide("approveReserve", "cg", site.Booking(day, "3"), mobile);
            Decide("approveReserve", "wk", site.Booking(day, "3"), mobile);
            Decide("rejectReserve", "cg", site.Booking(day, "4"), mobile);
            Decide("rejectReserve", "wk", site.Booking(day, "5"), mobile);

            // States sorts the CheckStatue values each role sees. cg sees only bookings waiting
            // for it (0), wk only those cg passed (1), and manager all five.
            string States(string loginID) => string.Join(",", site.Bookings(loginID, day).Select(b => (string)b["CheckStatue"]).OrderBy(s => s));
            Assert.Equal("0", States("cg"));
            Assert.Equal("1", States("wk"));
            Assert.Equal("0,1,2,5,6", States("manager"));
            // selectDate also works without the T00:00:00 suffix that Bookings adds.
            Assert.Equal(5, site.Post("queryReserveInfo", ("loginID", "manager"), ("selectDate", day))["data"].AsArray().Count);
        }

        [Fact]
        public void ApproveReserve_ByRole()
        {
            site.AddOANames();
            string day = SiteFixture.Day(9), mobile = site.NewMobile();
            site.Save(day, "1", mobile, supplier: "无锡精工");
            var booking = site.Booking(day, "1");

            // An empty loginID is answered as success but leaves the status at 0.
            AssertOK(Decide("approveReserve", "", booking, mobile), "approveReserve");
            Assert.Equal("0", (string)site.Booking(day, "1")["CheckStatue"]);

            // cg approval sets the status to 1 and sends the wk name an OA message naming the
            // supplier. It sends no driver SMS: the only SMS so far is the one from saving.
            AssertOK(Decide("approveReserve", "cg", booking, mobile), "approveReserve");
            Assert.Equal("1", (string)site.Booking(day, "1")["CheckStatue"]);
            var oa = site.Outbox("OAOutbox.txt").Last();
            Assert.Equal("物控李四", (string)oa["toName"]);
            Assert.Contains("无锡精工", (string)oa["content"]);
            Assert.Single(site.SmsTo(mobile));

            // wk approval sets the status to 2 and sends the driver a second SMS whose message
            // starts with 已通过审批.
            AssertOK(Decide("approveReserve", "wk", booking, mobile), "approveReserve");
            Assert.Equal("2", (string)site.Booking(day, "1")["CheckStatue"]);
            Assert.StartsWith("已通过审批", (string)site.SmsTo(mobile).Last()["TemplateParam"]["message"]);
        }

        [Fact]
        public void RejectReserve_ByRoleTellsTheDriver()
        {
            site.AddOANames();
            string day = SiteFixture.Day(10), mobile = site.NewMobile();
            site.Save(day, "1", mobile);
            site.Save(day, "2", mobile);

            AssertOK(Decide("rejectReserve", "cg", site.Booking(day, "1"), mobile), "rejectReserve");
            AssertOK(Decide("rejectReserve", "wk", site.Booking(day, "2"), mobile), "rejectReserve");
            // A rejection by cg gives 5 and a rejection by wk gives 6.
            Assert.Equal("5", (string)site.Booking(day, "1")["CheckStatue"]);
            Assert.Equal("6", (string)site.Booking(day, "2")["CheckStatue"]);
            // Skip(2) drops the two SMS sent when the bookings were saved, leaving one rejection
            // SMS per decision.
            var rejections = site.SmsTo(mobile).Skip(2).ToList();
            Assert.Equal(2, rejections.Count);
            Assert.All(rejections, m => Assert.StartsWith("未通过审批", (string)m["TemplateParam"]["message"]));
        }

        [Fact]
        public void DriverSms_MasksNameAndPlate()
        {
            string mobile = site.NewMobile();
            // A made-up booking with ReserveID 0 and an empty loginID still produces the driver
            // SMS, which is all this test reads.
            var booking = JsonNode.Parse("{\"ReserveID\":0,\"SupplierName\":\"x\",\"DriverName\":\"欧阳娜娜\"}");
            Decide("rejectReserve", "", booking, mobile, "沪A12345");
            Decide("rejectReserve", "", booking, mobile, "沪A1");

            var sms = site.SmsTo(mobile).Select(m => m["TemplateParam"]).ToList();
            // Masking as traced here: the four-character name keeps only its first character,
            // followed by 先生. 沪A12345 keeps two characters at each end to give 沪A***45, and the
            // three-character 沪A1 keeps its first two characters and stars the rest.
            Assert.Equal("欧先生", (string)sms[0]["driverName"]);
            Assert.Equal("沪A***45", (string)sms[0]["carLicense"]);
            Assert.Equal("沪A*", (string)sms[1]["carLicense"]);
        }

        [Fact]
        public void ServiceRefusals_ReachTheUser()
        {
            site.AddOANames();
            string day = SiteFixture.Day(11);
            site.Save(day, "1", site.NewMobile());
            // 1370000000x fails the SMS format check, and the refusal text becomes errorinfo
            // unchanged.
            var sms = Decide("rejectReserve", "cg", site.Booking(day, "1"), "1370000000x");
            Assert.Equal("false", (string)sms["success"]);
            Assert.Equal("手机号码格式错误:1370000000x", (string)sms["errorinfo"]);

            // Deleting the database file makes the next request build an empty one from
            // schema.sql. It has no OA names, so the OA service refuses for lack of recipients,
            // and the answer carries action SendOA.
            File.Delete(site.AppData("SupplierReserve.db"));
            var oa = site.Save(day, "1", site.NewMobile());
            Assert.Equal("SendOA", (string)oa["action"]);
            Assert.Equal("请求失败！收件人不能为空！", (string)oa["errorinfo"]);

            // Slot 2 is used because slot 1 was just booked again in the fresh database. With the
            // service process killed, the connection error text reaches errorinfo.
            site.WithServiceDown(() => Assert.Equal("调用服务出错！Connection refused！", (string)site.Save(day, "2", site.NewMobile())["errorinfo"]));
        }

        [Fact]
        public void OANames_AddAndQueryByRole()
        {
            // A name is stored under the role given as LogUser, cg here, and queryOANameInfo lists
            // only the names of the asking role.
            AssertOK(site.Post("addOAName", ("LogUser", "cg"), ("formOANameAddName", "采购王五")), "addOAName");
            var names = site.Post("queryOANameInfo", ("LogUser", "cg"))["data"].AsArray();
            Assert.Contains(names, n => (string)n["SendOAName"] == "采购王五" && (string)n["SendOAType"] == "cg");
            Assert.DoesNotContain(site.Post("queryOANameInfo", ("LogUser", "wk"))["data"].AsArray(), n => (string)n["SendOAName"] == "采购王五");
        }
    }
}
