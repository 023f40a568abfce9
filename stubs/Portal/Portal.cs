// Stand-in for the office portal's web service, for builds not on Windows.
// Serves on http://127.0.0.1:<port>/ what the program calls:
//   POST .../ImportData/GetSoftwareUser/...  (form field userId) -> {respuesta, error, software, ruta}
//   POST .../ImportData/PutSoftwareUser/...  (userId, software, ruta) keeps them for that userId
//   GET  /tmp_cer/<name>, /net/<name>        -> the file <folder>/<name> (404 when missing)
// RestSharp, as Importar uses it, posts to <base>GetSoftwareUser/resource/{id}: the last
// segment that names a method is taken. Saved choices live in <folder>/software_users.json.
// Usage: mono Portal.exe [port=8765] [folder=<dir of Portal.exe>/files]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

class Portal
{
    static JavaScriptSerializer json = new JavaScriptSerializer();
    static Dictionary<string, string[]> usuarios = new Dictionary<string, string[]>();
    static string carpeta, guardados;

    static void Main(string[] args)
    {
        string puerto = args.Length > 0 ? args[0] : "8765";
        carpeta = args.Length > 1 ? args[1]
            : Path.Combine(Path.GetDirectoryName(typeof(Portal).Assembly.Location), "files");
        Directory.CreateDirectory(carpeta);
        guardados = Path.Combine(carpeta, "software_users.json");
        if (File.Exists(guardados))
            usuarios = json.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(guardados));

        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
        listener.Start();
        Console.WriteLine("Portal en http://127.0.0.1:" + puerto + "/ sirviendo " + carpeta);
        while (true)
        {
            var ctx = listener.GetContext();
            try { Atender(ctx.Request, ctx.Response); }
            catch (Exception ex) { Console.WriteLine(ex); ctx.Response.StatusCode = 500; }
            ctx.Response.Close();
        }
    }

    static void Atender(HttpListenerRequest req, HttpListenerResponse res)
    {
        string[] partes = req.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        Console.WriteLine(req.HttpMethod + " " + req.Url.AbsolutePath);
        string metodo = partes.LastOrDefault(p => p == "GetSoftwareUser" || p == "PutSoftwareUser");

        if (req.HttpMethod == "POST" && metodo != null)
        {
            string cuerpo = new StreamReader(req.InputStream, req.ContentEncoding).ReadToEnd();
            var form = HttpUtility.ParseQueryString(cuerpo);
            string userId = form["userId"] ?? "";
            string[] guardado;
            if (metodo == "PutSoftwareUser")
            {
                guardado = new[] { form["software"], form["ruta"] };
                usuarios[userId] = guardado;
                File.WriteAllText(guardados, json.Serialize(usuarios));
            }
            else if (!usuarios.TryGetValue(userId, out guardado))
                guardado = new string[] { null, null };
            Responder(res, "application/json", Encoding.UTF8.GetBytes(json.Serialize(new Dictionary<string, string> {
                { "respuesta", "Ok" }, { "error", "" }, { "software", guardado[0] }, { "ruta", guardado[1] } })));
            return;
        }

        if (req.HttpMethod == "GET" && partes.Length == 2 && (partes[0] == "tmp_cer" || partes[0] == "net"))
        {
            string fichero = Path.Combine(carpeta, Path.GetFileName(Uri.UnescapeDataString(partes[1])));
            if (File.Exists(fichero))
            {
                Responder(res, "application/octet-stream", File.ReadAllBytes(fichero));
                return;
            }
        }
        res.StatusCode = 404;
    }

    static void Responder(HttpListenerResponse res, string tipo, byte[] datos)
    {
        res.ContentType = tipo;
        res.ContentLength64 = datos.Length;
        res.OutputStream.Write(datos, 0, datos.Length);
    }
}
