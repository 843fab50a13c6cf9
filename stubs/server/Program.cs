// 替身服务器：代替这里拿不到的两个服务器。
// 1. 程序的网络服务 http://localhost:8080/api.asmx（SOAP 1.1：IsLogin、GetUser、ICP、WX、GetVersion），
//    和更新文件 http://localhost:8080/UpdateFileClient.exe（放在本目录时才有）；
// 2. 检测服务器 TCP 88 端口：请求为 0 字节加 UTF-8 域名，回答为 0 字节加 ASCII 数字代码。
// 回答来自旁边的数据文件，字段以 ---- 分隔：users.txt、icp.txt、wx.txt、qq.txt、version.txt。
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

public static class 替身服务器
{
    const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    const string Tempuri = "http://tempuri.org/";
    static readonly string 目录 = AppContext.BaseDirectory;

    public static void Main()
    {
        启动();
        Console.WriteLine("替身服务器已启动：http://localhost:8080/api.asmx 与 TCP 88 端口");
        Thread.Sleep(Timeout.Infinite);
    }

    public static void 启动()
    {
        HttpListener http = new HttpListener();
        http.Prefixes.Add("http://localhost:8080/");
        http.Start();
        后台(() => { while (true) { HttpListenerContext c = http.GetContext(); 后台(() => 网络服务(c)); } });

        TcpListener tcp = new TcpListener(IPAddress.Loopback, 88);
        tcp.Start();
        后台(() => { while (true) { Socket s = tcp.AcceptSocket(); 后台(() => 检测服务(s)); } });
    }

    // 每个连接一个后台线程 连接出错只结束这个连接
    static void 后台(ThreadStart 任务)
    {
        new Thread(() =>
        {
            try { 任务(); }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }) { IsBackground = true }.Start();
    }

    // 读取数据文件 每行按 ---- 分成字段
    static List<string[]> 数据(string 文件)
    {
        return File.ReadAllLines(Path.Combine(目录, 文件)).Where(l => l.Trim() != "")
            .Select(l => l.Trim().Split("----")).ToList();
    }

    static void 网络服务(HttpListenerContext c)
    {
        using (c.Response)
        {
            string 更新文件 = Path.Combine(目录, "UpdateFileClient.exe");
            if (c.Request.Url.AbsolutePath == "/UpdateFileClient.exe" && File.Exists(更新文件))
            {
                using FileStream f = File.OpenRead(更新文件);
                c.Response.ContentLength64 = f.Length;
                f.CopyTo(c.Response.OutputStream);
                return;
            }
            if (c.Request.HttpMethod != "POST" || c.Request.Url.AbsolutePath != "/api.asmx")
            {
                c.Response.StatusCode = 404;
                return;
            }
            XElement 请求 = XDocument.Load(c.Request.InputStream).Descendants(XName.Get("Body", Soap)).First().Elements().First();
            string 参数(string 名) => (string)请求.Elements().FirstOrDefault(e => e.Name.LocalName == 名) ?? "";
            string 操作 = 请求.Name.LocalName;
            object 结果 = 操作 switch
            {
                "IsLogin" => 用户(参数("name"))?[1] == 参数("pass"),
                "GetUser" => 用户表(参数("name")),
                "ICP" => 密钥有效(参数("key")) ? ICP(参数("domain")) : "null",
                "WX" => 密钥有效(参数("key")) ? WX(参数("url")) : "null",
                "GetVersion" => 版本(),
                _ => null
            };
            if (结果 == null)
            {
                c.Response.StatusCode = 500;
                return;
            }
            c.Response.ContentType = "text/xml; charset=utf-8";
            using XmlWriter w = XmlWriter.Create(c.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
            w.WriteStartElement("soap", "Envelope", Soap);
            w.WriteStartElement("soap", "Body", Soap);
            // 回答元素带前缀 不设默认命名空间 否则 DataSet 会被读到错误的命名空间里
            w.WriteStartElement("t", 操作 + "Response", Tempuri);
            w.WriteStartElement("t", 操作 + "Result", Tempuri);
            if (结果 is DataSet ds)
            {
                ds.WriteXmlSchema(w);
                ds.WriteXml(w, XmlWriteMode.DiffGram);
            }
            else
            {
                w.WriteString(结果 is bool b ? XmlConvert.ToString(b) : (string)结果);
            }
            w.WriteEndDocument();
        }
    }

    // users.txt：账号----密码----到期时间----级别
    static string[] 用户(string 账号)
    {
        return 数据("users.txt").FirstOrDefault(u => u[0] == 账号);
    }

    static DataSet 用户表(string 账号)
    {
        DataTable 表 = new DataTable("Table");
        表.Columns.Add("账号");
        表.Columns.Add("到期时间");
        表.Columns.Add("级别");
        string[] u = 用户(账号);
        if (u != null) 表.Rows.Add(u[0], u[2], u[3]);
        DataSet ds = new DataSet("NewDataSet");
        ds.Tables.Add(表);
        return ds;
    }

    // 游客的密钥为空 会员的密钥是 MD5(账号+密码) 的小写十六进制
    static bool 密钥有效(string 密钥)
    {
        return 密钥 == "" || 数据("users.txt").Any(u =>
            Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(u[0] + u[1]))) == 密钥);
    }

    // icp.txt：域名----主办单位名称----性质----备案号
    static string ICP(string 域名)
    {
        string[] 备案 = 数据("icp.txt").FirstOrDefault(r => r[0] == 域名);
        object code = 备案 == null
            ? new { status = "0" }
            : new { status = "1", info = new { lx = 备案[2], icpmc = 备案[1], icp = 备案[3] } };
        return JsonSerializer.Serialize(new { code });
    }

    // wx.txt：每行一个被屏蔽的域名
    static string WX(string url)
    {
        string 域名 = url.Replace("http://", "").Split('/')[0];
        bool 屏蔽 = 数据("wx.txt").Any(r => r[0] == 域名);
        return JsonSerializer.Serialize(new { Text = 屏蔽 ? "屏蔽" : "正常" });
    }

    // version.txt：版本----说明----强制（是 或 否）
    static string 版本()
    {
        string[] v = 数据("version.txt")[0];
        return JsonSerializer.Serialize(new { 版本 = v[0], 说明 = v[1], 强制 = v[2] == "是", 地址 = "http://localhost:8080/UpdateFileClient.exe" });
    }

    // qq.txt：域名----代码（1 已报毒 2 非官方 3 大V） 其他域名为 0
    static void 检测服务(Socket s)
    {
        using (s)
        {
            byte[] 缓冲 = new byte[4096];
            int 长度;
            while ((长度 = s.Receive(缓冲)) > 0)
            {
                string 域名 = Encoding.UTF8.GetString(缓冲, 1, 长度 - 1);
                string 代码 = 数据("qq.txt").FirstOrDefault(r => r[0] == 域名)?[1] ?? "0";
                s.Send(new byte[] { 0 }.Concat(Encoding.ASCII.GetBytes(代码)).ToArray());
            }
        }
    }
}
