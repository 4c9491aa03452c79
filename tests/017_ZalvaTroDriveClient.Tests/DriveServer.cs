using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>In-memory drive service on 127.0.0.1 that answers the client's calls from what it was sent.</summary>
sealed class DriveServer : IDisposable
{
    public const string User = "user", Password = "secret";
    public readonly string Url;
    public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    public readonly Dictionary<string, string> LastForm = new Dictionary<string, string>();
    public string Drives = "{\"cust1\":\"rw\"}", FailBody = "", Roles = "admin";
    public HttpStatusCode? FailWith;
    readonly HttpListener _listener = new HttpListener();
    readonly string _header = B64("{\"alg\":\"none\"}");

    public DriveServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        new Thread(Loop) { IsBackground = true }.Start();
    }

    public void Dispose() => _listener.Close();

    static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    void Loop()
    {
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = _listener.GetContext(); } catch { return; }
            int status = 200;
            string body;
            try { body = Handle(ctx.Request, ref status); } catch (Exception ex) { status = 500; body = ex.Message; }
            ctx.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    string Handle(HttpListenerRequest req, ref int status)
    {
        string path = req.Url.AbsolutePath, drive = req.QueryString["drive"];
        string bearer = (req.Headers["Authorization"] ?? "").Replace("Bearer ", "");
        if (path == "/login")
        {
            string ekey = req.Headers["ekey"];
            var creds = JObject.Parse(OpenSslDecrypt(bearer, ekey));
            string hash = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(ekey + Password)).Select(b => b.ToString("x2")));
            if ((string)creds["username"] != User || (string)creds["password"] != hash) { status = 401; return ""; }
            string payload = JsonConvert.SerializeObject(new { drives = Drives, roles = Roles });
            return JsonConvert.SerializeObject(new { jwttoken = _header + "." + B64(payload) + ".sig" });
        }
        if (!bearer.StartsWith(_header + ".")) { status = 401; return ""; }
        if (FailWith != null) { status = (int)FailWith; return FailBody; }
        if (path == "/appStore/uploadobject" || path == "/appStore/replaceobject")
        {
            var content = new StreamContent(req.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(req.ContentType);
            LastForm.Clear();
            byte[] data = null;
            foreach (var part in content.ReadAsMultipartAsync().Result.Contents)
            {
                string name = part.Headers.ContentDisposition.Name.Trim('"');
                if (name == "file") data = part.ReadAsByteArrayAsync().Result;
                else LastForm[name] = part.ReadAsStringAsync().Result;
            }
            string key = path.EndsWith("uploadobject") ? LastForm["clientfilename"] : LastForm["key"];
            if (path.EndsWith("replaceobject") && !Files.ContainsKey(drive + "/" + key)) { status = 404; return ""; }
            Files[drive + "/" + key] = data;
            return "{\"jwttoken\":\"\"}\n" + JsonConvert.SerializeObject(new { drive, key, name = LastForm["name"] });
        }
        if (path.StartsWith("/appStore/deleteobject/") || path.StartsWith("/appStore/duplicateobject/"))
        {
            string key = drive + "/" + path.Substring(path.IndexOf('/', 10) + 1);
            if (!Files.TryGetValue(key, out byte[] data)) { status = 404; return "no such object"; }
            if (path.Contains("delete")) Files.Remove(key); else Files[key + "_copy"] = data;
            return "";
        }
        if (path == "/appStore/getquota")
        {
            var items = Files.Where(f => f.Key.StartsWith(drive + "/")).ToList();
            return JsonConvert.SerializeObject(new { totalBytes = items.Sum(f => f.Value.Length), maxBytes = 1000, numItems = items.Count,
                items = items.Select(f => new { key = f.Key, objectSize = f.Value.Length, metadataSize = 2 }) });
        }
        if (path == "/appStore/getmydrives") return "{\"cust1\":[\"upload\",\"quota\"],\"other\":[\"quota\"]}";
        status = 404;
        return "";
    }

    /// <summary>Reads what `openssl enc -aes-256-cbc -md md5 -base64` writes.</summary>
    static string OpenSslDecrypt(string base64, string passphrase)
    {
        byte[] all = Convert.FromBase64String(base64), salt = all.Skip(8).Take(8).ToArray(), pass = Encoding.UTF8.GetBytes(passphrase);
        var keyIv = new List<byte>();
        byte[] block = new byte[0];
        using (var md5 = MD5.Create())
            while (keyIv.Count < 48) { block = md5.ComputeHash(block.Concat(pass).Concat(salt).ToArray()); keyIv.AddRange(block); }
        using (var aes = Aes.Create())
        using (var dec = aes.CreateDecryptor(keyIv.Take(32).ToArray(), keyIv.Skip(32).Take(16).ToArray()))
            return Encoding.UTF8.GetString(dec.TransformFinalBlock(all, 16, all.Length - 16));
    }
}
