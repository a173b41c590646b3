// Stand-in for the game's login/version web server, which LoginServerHandler (through WWWFetch) asks
// whether a newer version of the game exists. A minimal HTTP/1.1 server on 127.0.0.1.
//
//   dotnet run --project stubs/VersionServer -- PORT [VERSIONSFILE] [--delay-ms N]
//
//   GET /ping                        200 "pong"                      (LoginServerHandler.pingURL = "ping")
//   GET /getVersion?type=T1|T2|...   the versions of those types     (LoginServerHandler.getVersionURL = "getVersion")
//                                    as <versions><version name=".." versionNum=".." sourceLink=".."/>...</versions>,
//                                    highest versionNum first, or the text "no such version"
//   anything else                    404
//
// VERSIONSFILE (default: versions.xml beside the program) is read anew for every request:
//   <versions><version name="0.1" versionNum="1" type="Release" sourceLink="AF_0.1.zip"/>...</versions>
// --delay-ms N holds back every version answer N milliseconds (not the ping), so that WWWFetch's
// time limit for the version request (2 s of game time) runs out first.
// PORT 0 takes a free port; the line "listening on http://127.0.0.1:PORT/" names the one in use.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

public static class VersionServer
{
	public const string PingPath = "/ping";
	public const string VersionPath = "/getVersion";
	public const string NoSuchVersion = "no such version";

	static string versionsFile;
	static int delayMs;

	public static int Main(string[] args)
	{
		List<string> plain = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--delay-ms" && i + 1 < args.Length && int.TryParse(args[i + 1], out delayMs) && delayMs >= 0)
				i++;
			else if (args[i].StartsWith("--"))
				return Usage("unknown option " + args[i]);
			else
				plain.Add(args[i]);
		}
		int port;
		if (plain.Count < 1 || plain.Count > 2 || !int.TryParse(plain[0], out port) || port < 0 || port > 65535)
			return Usage("a port is needed");
		versionsFile = Path.GetFullPath(plain.Count > 1 ? plain[1] : Path.Combine(AppContext.BaseDirectory, "versions.xml"));
		if (!File.Exists(versionsFile))
			return Usage("no versions file " + versionsFile);

		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		try
		{
			listener.Start();
		}
		catch (SocketException e)
		{
			Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + e.Message);
			return 1;
		}
		port = ((IPEndPoint)listener.LocalEndpoint).Port;
		Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
		Console.Out.Flush();

		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			Task.Run(() => Serve(client));
		}
	}

	static int Usage(string why)
	{
		Console.Error.WriteLine(why);
		Console.Error.WriteLine("usage: VersionServer PORT [VERSIONSFILE] [--delay-ms N]");
		return 2;
	}

	static async Task Serve(TcpClient client)
	{
		using (client)
		{
			try
			{
				client.ReceiveTimeout = 10000;
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				string requestLine = await reader.ReadLineAsync();
				if (string.IsNullOrEmpty(requestLine)) return;
				string header;
				while (!string.IsNullOrEmpty(header = await reader.ReadLineAsync())) { }	// Kopfzeilen werden nicht gebraucht

				string[] parts = requestLine.Split(' ');
				int status;
				string body;
				if (parts.Length != 3 || !parts[2].StartsWith("HTTP/"))
				{
					status = 400; body = "bad request";
				}
				else
				{
					string target = parts[1];
					if (target.StartsWith("http://") || target.StartsWith("https://"))
						target = new Uri(target).PathAndQuery;
					int q = target.IndexOf('?');
					string path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
					string query = q < 0 ? string.Empty : target.Substring(q + 1);
					if (path == PingPath)
					{
						status = 200; body = "pong";
					}
					else if (path == VersionPath)
					{
						if (delayMs > 0) await Task.Delay(delayMs);
						try
						{
							status = 200; body = Answer(QueryTypes(query));
						}
						catch (Exception e)
						{
							status = 500; body = "versions file " + versionsFile + ": " + e.Message;
						}
					}
					else
					{
						status = 404; body = "not found";
					}
				}
				Console.WriteLine(requestLine + " -> " + status);

				byte[] content = Encoding.UTF8.GetBytes(body);
				string head = "HTTP/1.1 " + status + " " + Reason(status) + "\r\n"
					+ "Content-Type: text/" + (body.StartsWith("<") ? "xml" : "plain") + "; charset=utf-8\r\n"
					+ "Content-Length: " + content.Length + "\r\n"
					+ "Connection: close\r\n\r\n";
				byte[] headBytes = Encoding.ASCII.GetBytes(head);
				await stream.WriteAsync(headBytes, 0, headBytes.Length);
				if (parts.Length < 1 || parts[0] != "HEAD")
					await stream.WriteAsync(content, 0, content.Length);
				await stream.FlushAsync();
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
			{
				// Client hat die Verbindung abgebrochen
			}
		}
	}

	static string Reason(int status)
	{
		switch (status)
		{
			case 200: return "OK";
			case 400: return "Bad Request";
			case 404: return "Not Found";
			default: return "Internal Server Error";
		}
	}

	/// <summary>
	/// The version types of the query "type=Hotfix|Test|Release" (several type=... parameters count too).
	/// </summary>
	public static HashSet<string> QueryTypes(string query)
	{
		HashSet<string> types = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (string pair in query.Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq < 0) continue;
			if (Uri.UnescapeDataString(pair.Substring(0, eq)) != "type") continue;
			foreach (string t in Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')).Split('|', ','))
			{
				if (t.Trim() != string.Empty) types.Add(t.Trim());
			}
		}
		return types;
	}

	/// <summary>
	/// The answer for these types, computed from the versions file: the matching versions, newest first,
	/// or "no such version".
	/// </summary>
	public static string Answer(HashSet<string> types)
	{
		XElement root = XDocument.Load(versionsFile).Root;
		List<XElement> matching = root.Elements("version")
			.Where(v => types.Contains((string)v.Attribute("type") ?? string.Empty))
			.OrderByDescending(v => int.Parse((string)v.Attribute("versionNum")))
			.ToList();
		if (matching.Count == 0) return NoSuchVersion;

		XElement answer = new XElement("versions");
		foreach (XElement v in matching)
		{
			answer.Add(new XElement("version",
				new XAttribute("name", (string)v.Attribute("name") ?? string.Empty),
				new XAttribute("versionNum", (string)v.Attribute("versionNum")),
				new XAttribute("sourceLink", (string)v.Attribute("sourceLink") ?? string.Empty)));
		}
		return answer.ToString(SaveOptions.DisableFormatting);
	}
}
