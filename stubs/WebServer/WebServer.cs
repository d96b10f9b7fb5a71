// Stand-in for the update server and the licence server: one small HTTP server on 127.0.0.1 that the
// program reaches as its http_proxy. The update check answers "<version><br><download address>",
// the version from the LATEST_VERSION setting (by default the program's own, 1.2.2); every licence
// call is refused with the code the program reads as "Email not found.".
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class WebServer
{
	private readonly TcpListener m_listener;
	private readonly string m_version;
	private Thread m_thread;

	public WebServer(int port, string version)
	{
		m_listener = new TcpListener(IPAddress.Loopback, port);
		m_version = version;
	}

	public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

	public static int Main(string[] args)
	{
		if (args.Length < 1) {
			Console.Error.WriteLine("usage: WebServer PORT   (LATEST_VERSION sets the version the update check answers)");
			return 2;
		}
		WebServer server = new WebServer(int.Parse(args[0]), Environment.GetEnvironmentVariable("LATEST_VERSION") ?? "1.2.2");
		server.Start();
		Console.WriteLine("Web server stand-in on 127.0.0.1:" + server.Port);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	public void Start()
	{
		m_listener.Start();
		m_thread = new Thread(Serve) { IsBackground = true };
		m_thread.Start();
	}

	public void Stop()
	{
		m_listener.Stop();
	}

	/// <summary>
	/// The answer for a request path; the licence codes are those the program's switch reads as
	/// "Email not found.": 3 for validate, deactivate and reset, 2 for resend.
	/// </summary>
	public string Answer(string path)
	{
		if (path.EndsWith("/latest_version_standalone.php")) return m_version + "<br>http://www.updates.example/files/flowmap_generator/download/";
		if (path.EndsWith("/resend_unity.php")) return "2";
		if (path.EndsWith("/validate_user.php") || path.EndsWith("/deactivate_license.php") || path.EndsWith("/reset_unity.php")) return "3";
		return null;
	}

	private void Serve()
	{
		while (true) {
			TcpClient client;
			try {
				client = m_listener.AcceptTcpClient();
			} catch (Exception) {
				return;
			}
			using (client) {
				try {
					Respond(client.GetStream());
				} catch (IOException) {
				}
			}
		}
	}

	private void Respond(NetworkStream stream)
	{
		StreamReader reader = new StreamReader(stream, Encoding.ASCII);
		string[] requestLine = (reader.ReadLine() ?? string.Empty).Split(' ');
		int contentLength = 0;
		string header;
		while (!string.IsNullOrEmpty(header = reader.ReadLine())) {
			if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) contentLength = int.Parse(header.Substring(15).Trim());
		}
		reader.ReadBlock(new char[contentLength], 0, contentLength);

		// As a proxy it gets the absolute address; a plain request gets the path.
		string target = requestLine.Length > 1 ? requestLine[1] : "/";
		Uri uri;
		string path = Uri.TryCreate(target, UriKind.Absolute, out uri) ? uri.AbsolutePath : target;
		string body = Answer(path);
		string status = body != null ? "200 OK" : "404 Not Found";
		byte[] content = Encoding.ASCII.GetBytes(body ?? "not found");
		byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
		stream.Write(head, 0, head.Length);
		stream.Write(content, 0, content.Length);
	}
}
