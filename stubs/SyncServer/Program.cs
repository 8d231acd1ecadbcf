// Stands in for the company's sync server (not available here): serves the calls that Functies makes
// (DatumTijd, ControleerKeyTabId, bestanden) and checks what it gets.
// Usage: dotnet run --project stubs/SyncServer -- FOLDER KEY TABLET_ID...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using OtpNet;

namespace SyncServer
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length < 3)
      {
        Console.Error.WriteLine("usage: SyncServer FOLDER KEY TABLET_ID...");
        return 2;
      }
      string folder = Path.GetFullPath(args[0]);
      byte[] key = Encoding.ASCII.GetBytes(args[1]);
      var tablets = new HashSet<string>(args.Skip(2));
      string port = Environment.GetEnvironmentVariable("SYNCSERVER_PORT");
      if (string.IsNullOrWhiteSpace(port)) port = "8089";
      string prefix = $"http://localhost:{port}/api/v1/app/";

      var listener = new HttpListener();
      listener.Prefixes.Add(prefix);
      listener.Start();
      Console.WriteLine($"listening on {prefix} (folder {folder}, tablets {string.Join(", ", tablets)})");

      // Ctrl+C and SIGTERM end the loop below (waiting on the signal too, as Stop alone does not always
      // wake a pending GetContext).
      var stopped = new TaskCompletionSource();
      Action<PosixSignalContext> stop = ctx => { ctx.Cancel = true; stopped.TrySetResult(); };
      using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, stop);
      using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop);

      while (true)
      {
        Task<HttpListenerContext> next = listener.GetContextAsync();
        if (Task.WaitAny(next, stopped.Task) == 1) break;
        HttpListenerContext context;
        try { context = next.Result; }
        catch (AggregateException) { if (!listener.IsListening) break; continue; }
        Handle(context, folder, key, tablets);
      }
      listener.Close();
      Console.WriteLine("stopped");
      return 0;
    }

    private static void Handle(HttpListenerContext context, string folder, byte[] key, HashSet<string> tablets)
    {
      var request = context.Request;
      string path = request.RawUrl ?? "/";
      int query = path.IndexOf('?');
      if (query >= 0) path = path.Substring(0, query);
      const string basePath = "/api/v1/app/";
      path = path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? path.Substring(basePath.Length) : path.TrimStart('/');
      string[] parts = path.Split('/').Select(Uri.UnescapeDataString).ToArray();

      // Logged without the password (the second segment of ControleerKeyTabId and bestanden).
      string logged = (parts[0] == "ControleerKeyTabId" || parts[0] == "bestanden") && parts.Length > 1
        ? string.Join("/", parts.Select((p, i) => i == 1 ? "***" : p)) : path;
      int status;
      string body = "";
      try
      {
        if (request.HttpMethod == "GET" && parts.Length == 1 && parts[0] == "DatumTijd")
        {
          status = 200;
          body = "\"" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "\"";
        }
        else if (request.HttpMethod == "GET" && parts.Length == 3 && parts[0] == "ControleerKeyTabId")
        {
          status = Allowed(key, tablets, parts[1], parts[2]) ? 200 : 401;
        }
        else if (request.HttpMethod == "POST" && parts.Length == 5 && parts[0] == "bestanden")
        {
          status = Store(request, folder, key, tablets, parts[1], parts[2], parts[3], parts[4]);
        }
        else
        {
          status = 404;
        }
      }
      catch (Exception ex)
      {
        status = 500;
        body = ex.Message;
      }

      try
      {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = status == 200 && body.Length > 0 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
      }
      catch (Exception ex)
      {
        Console.WriteLine($"  response failed: {ex.Message}");
      }
      Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {logged} {status}" + (status == 500 ? $" ({body})" : ""));
    }

    // The tablet is known and the password is the TOTP of the server's time (the time DatumTijd gives, in whole
    // seconds), one 30 s step either side allowed.
    private static bool Allowed(byte[] key, HashSet<string> tablets, string password, string id)
    {
      if (!tablets.Contains(id)) return false;
      DateTime now = DateTime.Now;
      now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
      return new Totp(key).VerifyTotp(now, password, out _, new VerificationWindow(1, 1));
    }

    private static int Store(HttpListenerRequest request, string folder, byte[] key, HashSet<string> tablets,
                             string password, string id, string fileName, string soort)
    {
      if (!Allowed(key, tablets, password, id)) return 401;
      string sub = soort == "1" ? "fotos" : soort == "2" ? "scans" : null;
      if (sub == null || fileName.Length == 0 || fileName.Contains('/') || fileName.Contains("..")) return 400;

      string text;
      using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        text = reader.ReadToEnd().Trim();
      byte[] data;
      try { data = Convert.FromBase64String(text); }
      catch (FormatException) { return 400; }

      string dir = Path.Combine(folder, id, sub);
      Directory.CreateDirectory(dir);
      File.WriteAllBytes(Path.Combine(dir, fileName), data);
      return 200;
    }
  }
}
