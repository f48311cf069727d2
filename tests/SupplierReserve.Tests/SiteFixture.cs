/*
 * Starts the site once per test class with run.sh, after deleting the database and outbox files.
 * It polls ReserveManage.aspx until the site answers and stops the process tree on Dispose. Post
 * and Save send the handler's url-encoded and multipart forms and parse the JSON answer, while
 * Bookings, Outbox and SmsTo read results back. Parallel runs are turned off for the assembly
 * because every test shares this one site, its database and its outboxes, and WithServiceDown
 * kills the OA and delivery service process for all of them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupplierReserve.Tests
{
    /// <summary>
    /// 像 README 那样用 ./run.sh 在新的替身数据库上启动站点，测试结束时停掉它。
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/";
        public readonly string Root;
        /// <summary>
        /// With UseCookies off, a request carries only a Cookie header that the test sets itself.
        /// </summary>
        public readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseCookies = false }) { BaseAddress = new Uri(Url) };
        private readonly Process site;
        /// <summary>
        /// The service process started by WithServiceDown. It is not a child of run.sh, so Dispose
        /// kills it separately.
        /// </summary>
        private Process restartedService;
        /// <summary>
        /// The counter behind NewMobile, shared by all tests using the fixture; for example, the
        /// first call gives 13700000001, which is 11 digits starting with 1.
        /// </summary>
        private int mobileSeed;

        public SiteFixture()
        {
            Root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "run.sh"))) Root = Path.GetDirectoryName(Root);
            // Deleting these files makes the site start on an empty database, which SqlHelper
            // builds from schema.sql, and on outboxes that hold only this run's messages.
            foreach (string file in new[] { "SupplierReserve.db", "SmsOutbox.txt", "OAOutbox.txt" }) File.Delete(AppData(file));
            site = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "run.sh")) { WorkingDirectory = Root });
            // Up to 180 tries one second apart, about three minutes. AggregateException is what
            // .Result throws while nothing listens on the port yet.
            for (int i = 0; i < 180; i++)
            {
                try
                {
                    if (Http.GetAsync("ReserveManage.aspx").Result.IsSuccessStatusCode) return;
                }
                catch (AggregateException) { }
                Thread.Sleep(1000);
            }
            // Kills the half-started site before failing so no process is left running;
            // restartedService is still null at this point.
            Dispose();
            throw new TimeoutException("站点没有启动");
        }

        public string AppData(string file) => Path.Combine(Root, "src", "App_Data", file);

        /// <summary>每个测试用自己的司机手机号，从发件箱里只找自己的短信</summary>
        public string NewMobile() => "137" + Interlocked.Increment(ref mobileSeed).ToString("D8");

        /// <summary>
        /// Dates are formatted as yyyy-MM-dd, and negative offsets give past days.
        /// </summary>
        public static string Day(int daysFromToday) => DateTime.Today.AddDays(daysFromToday).ToString("yyyy-MM-dd");

        public JsonNode Post(string action, params (string name, string value)[] fields)
        {
            // The action field is appended after the others; for example, Post("x", ("a","1"))
            // sends a=1&action=x.
            var form = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.name, f.value)).Append(new("action", action)));
            return JsonNode.Parse(Http.PostAsync("ReserveHandler.ashx", form).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>按供应商页面的表单提交预约，可带上传文件（文件名, 内容）</summary>
        public JsonNode Save(string date, string slot, string driverMobile, string supplier = "宁波华翔", params (string fileName, string text)[] files)
        {
            // Sent as multipart so that files can go along, each under the field name file. The
            // time span is built from the slot text: slot 2 gives 02:00-02:59, while slot 12 would
            // give 012:00-012:59.
            var form = new MultipartFormDataContent();
            var fields = new Dictionary<string, string>
            {
                ["action"] = "SaveDateReserve", ["formSupplierAddDate"] = date, ["formSupplierAddTimeIndex"] = slot,
                ["formSupplierAddTimeSpan"] = "0" + slot + ":00-0" + slot + ":59", ["formSupplierAddSupplier"] = supplier,
                ["formSupplierAddContact"] = "王五", ["formSupplierAddContactMoblie"] = "13800000000", ["formSupplierAddCarLicense"] = "沪A12345",
                ["formSupplierAddCarType"] = "厢式货车", ["formSupplierAddDriverName"] = "赵六",
                ["formSupplierAddDriverMoblie"] = driverMobile, ["formSupplierAddRemark"] = "测试",
            };
            foreach (var field in fields) form.Add(new StringContent(field.Value), field.Key);
            foreach (var file in files) form.Add(new StringContent(file.text), "file", file.fileName);
            return JsonNode.Parse(Http.PostAsync("ReserveHandler.ashx", form).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Sends the day as a date-time at midnight.
        /// </summary>
        public JsonArray Bookings(string loginID, string date) =>
            Post("queryReserveInfo", ("loginID", loginID), ("selectDate", date + "T00:00:00"))["data"].AsArray();

        /// <summary>
        /// admin sees bookings in every state, so this finds a slot whatever its status. Single
        /// throws if the slot has no booking or more than one.
        /// </summary>
        public JsonNode Booking(string date, string slot) =>
            Bookings("admin", date).Single(b => (string)b["ReserveTimeIndex"] == slot);

        /// <summary>
        /// Adds both names again on each call, so that cg and wk each have at least one OA
        /// recipient.
        /// </summary>
        public void AddOANames()
        {
            Post("addOAName", ("LogUser", "cg"), ("formOANameAddName", "采购张三"));
            Post("addOAName", ("LogUser", "wk"), ("formOANameAddName", "物控李四"));
        }

        /// <summary>
        /// A missing file, as right after the constructor deleted it, reads as no messages;
        /// otherwise each line is parsed as one JSON object.
        /// </summary>
        public List<JsonNode> Outbox(string file) =>
            File.Exists(AppData(file)) ? File.ReadAllLines(AppData(file)).Select(l => JsonNode.Parse(l)).ToList() : new List<JsonNode>();

        public List<JsonNode> SmsTo(string mobile) => Outbox("SmsOutbox.txt").Where(m => (string)m["PhoneNumber"] == mobile).ToList();

        /// <summary>停掉送货单与 OA 服务替身做 action，之后重新启动它</summary>
        public void WithServiceDown(Action action)
        {
            // Finds the service by reading /proc/<pid>/cmdline, which exists only on Linux, and
            // waits for each kill so the action meets a closed port.
            foreach (var p in Process.GetProcessesByName("dotnet").Where(p => File.ReadAllText($"/proc/{p.Id}/cmdline").Contains("EosService.dll")))
            {
                p.Kill();
                p.WaitForExit();
            }
            try
            {
                action();
            }
            finally
            {
                // Restarted in finally so that later tests have the service even when the action's
                // assertions fail. The arguments are the listen prefix and the OA outbox path that
                // EosService expects.
                var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
                foreach (string arg in new[] { Path.Combine(Root, "stubs", "EosService", "bin", "EosService.dll"), "http://127.0.0.1:8100/", AppData("OAOutbox.txt") }) start.ArgumentList.Add(arg);
                restartedService = Process.Start(start);
                restartedService.StandardOutput.ReadLine(); // 替身开始监听后才打印第一行
            }
        }

        public void Dispose()
        {
            // Kill(true) ends the whole tree started through bash and run.sh, but not
            // restartedService, which is therefore killed first.
            restartedService?.Kill();
            site.Kill(true);
            site.WaitForExit();
        }
    }
}
