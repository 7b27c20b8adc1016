// Stand-in for the game's server (not in this repository): answers the client's POST /gameapi
// protocol (GameHTTPClient, GameCommandQueue, the Game*Command classes) on localhost, from the
// plain JSON files in Data/, and GET /macros/s/<id>/exec?sheet=<Name>&action=GetData as the spreadsheet
// service (SpreadsheetConnector). Port: first argument, else env GAME_SERVER_PORT, else 9000.
// A client build below env GAME_SERVER_MIN_BUILD is refused with the store's address (the new-build popup).
// Stops on Ctrl+C or when its stdin (a pipe or terminal) is closed.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

static class Program
{
	static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	static int Main(string[] args)
	{
		string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		int port = 9000;
		if (!string.IsNullOrEmpty(portText) && !int.TryParse(portText, out port))
		{
			Console.Error.WriteLine("bad port: " + portText);
			return 2;
		}

		Server server = new Server(Path.Combine(AppContext.BaseDirectory, "Data"));
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://localhost:" + port + "/");
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("GameServer listening on http://localhost:" + port + "/gameapi");

		ManualResetEvent stop = new ManualResetEvent(false);
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
		if (StdinIsLive())
			new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
		new Thread(() => Serve(listener, server)) { IsBackground = true }.Start();

		stop.WaitOne();
		listener.Close();
		Console.WriteLine("GameServer stopped");
		return 0;
	}

	// stdin from /dev/null (a background job) closes at once; only a pipe or terminal counts
	static bool StdinIsLive()
	{
		try { return File.ResolveLinkTarget("/proc/self/fd/0", false)?.FullName != "/dev/null"; }
		catch (Exception) { return true; }
	}

	static void Serve(HttpListener listener, Server server)
	{
		while (listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = listener.GetContext(); }
			catch (Exception) { return; }
			try { Handle(ctx, server); }
			catch (Exception ex) { Console.Error.WriteLine(ex); try { ctx.Response.Abort(); } catch (Exception) { } }
		}
	}

	static void Handle(HttpListenerContext ctx, Server server)
	{
		string answer;
		// a config sheet's rows; one not held (Battles: ParseBattles reads none) is empty
		if (ctx.Request.HttpMethod == "GET" && ctx.Request.Url.AbsolutePath.StartsWith("/macros/s/") && ctx.Request.QueryString["action"] == "GetData")
			answer = server.Sheet(ctx.Request.QueryString["sheet"]).ToJsonString(Plain);
		else if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url.AbsolutePath.TrimEnd('/') != "/gameapi")
		{
			ctx.Response.StatusCode = 404;
			answer = Server.Error("not found").ToJsonString(Plain);
		}
		else
		{
			string body;
			using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			JsonNode request = null;
			try { request = JsonNode.Parse(body); }
			catch (Exception) { }
			lock (server)
				answer = (request is JsonObject obj ? server.Answer(obj) : Server.Error("request is not JSON")).ToJsonString(Plain);
		}
		byte[] bytes = Encoding.UTF8.GetBytes(answer);
		ctx.Response.ContentType = "application/json";
		ctx.Response.ContentLength64 = bytes.Length;
		ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		ctx.Response.Close();
	}
}
