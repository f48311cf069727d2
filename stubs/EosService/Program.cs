// 替身（stand-in）：公司的送货单与 OA 消息 Web 服务（SOAP 1.1）。
// 在 127.0.0.1 上监听，两个服务地址都回答两个操作：
// Query_Delivery_Info_By_Scan_DSIM 在 DeliveryNotes.json 里按 DSIM_ID 查送货单，回答其 JSON 文本（查不到则为空）；
// Send_Msg_To_OA 给 toNameList 里的每个名字往 OA 发件箱文件追加一行 JSON。
// 用法: EosService <监听前缀, 如 http://127.0.0.1:8100/> <OA 发件箱文件>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Xml.Linq;

// Handles one request at a time in an endless loop: the operation is the first element in the
// tempuri namespace anywhere in the posted XML, and the answer is wrapped in a SOAP envelope. Any
// exception, including malformed XML or an unknown operation, becomes a SOAP Fault with status
// 500.
XNamespace tempuri = "http://tempuri.org/";
var notes = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DeliveryNotes.json"))).RootElement;
var outboxJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
Console.WriteLine("EosService listening on " + args[0]);
while (true)
{
    var context = listener.GetContext();
    string result;
    try
    {
        var body = XDocument.Load(context.Request.InputStream).Descendants().First(e => e.Name.Namespace == tempuri);
        string operation = body.Name.LocalName;
        if (operation == "Query_Delivery_Info_By_Scan_DSIM")
        {
            string text = notes.TryGetProperty((string)body.Element(tempuri + "DSIM_ID") ?? "", out var note) ? note.GetRawText() : "";
            result = $"<{operation}Result>{SecurityElement.Escape(text)}</{operation}Result>";
        }
        else if (operation == "Send_Msg_To_OA")
        {
            string[] names = ((string)body.Element(tempuri + "toNameList") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            string errorInfo = names.Length == 0 ? "收件人不能为空" : "发送信息成功";
            foreach (string name in names)
            {
                File.AppendAllText(args[1], JsonSerializer.Serialize(new
                {
                    toName = name,
                    sender = (string)body.Element(tempuri + "SenderName"),
                    title = (string)body.Element(tempuri + "title"),
                    content = (string)body.Element(tempuri + "content"),
                }, outboxJson) + Environment.NewLine);
            }
            result = $"<{operation}Result xmlns:a=\"http://schemas.datacontract.org/2004/07/\"><a:ErrorInfo>{errorInfo}</a:ErrorInfo></{operation}Result>";
        }
        else
        {
            throw new InvalidOperationException("未知操作 " + operation);
        }
        result = $"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><{operation}Response xmlns=\"http://tempuri.org/\">{result}</{operation}Response></s:Body></s:Envelope>";
    }
    catch (Exception ex)
    {
        context.Response.StatusCode = 500;
        result = $"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault><faultcode>s:Client</faultcode><faultstring>{SecurityElement.Escape(ex.Message)}</faultstring></s:Fault></s:Body></s:Envelope>";
    }
    byte[] bytes = Encoding.UTF8.GetBytes(result);
    context.Response.ContentType = "text/xml; charset=utf-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}
