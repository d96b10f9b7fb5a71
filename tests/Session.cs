// Test helper: a fresh engine with the player's scene, its own preferences file and folder, and the
// web server stand-in as its proxy; commands go through the player's own command code.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Session : IDisposable
{
	private static WebServer s_server;
	private static readonly string s_root = CreateRoot();

	public readonly StringWriter Output = new StringWriter();
	public readonly Commands Commands;
	public readonly string Folder;

	/// <summary>Starts the program on empty preferences, or on those of an earlier session's folder.</summary>
	public Session(string latestVersion = "1.2.2", string folder = null)
	{
		s_server?.Stop();
		s_server = new WebServer(0, latestVersion);
		s_server.Start();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + s_server.Port);
		Folder = folder ?? NewFolder();
		Host.Reset();
		// The undo history is a static of the program: a fresh process starts with none.
		typeof(UndoManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		Host.PlayerPrefsPath = Path.Combine(Folder, "prefs");
		Commands = new Commands(Output);
		Commands.Start();
	}

	/// <summary>A new folder under the run's temporary root, which goes when the run ends.</summary>
	public static string NewFolder()
	{
		return Directory.CreateDirectory(Path.Combine(s_root, Guid.NewGuid().ToString("N"))).FullName;
	}

	private static string CreateRoot()
	{
		string root = Directory.CreateTempSubdirectory("flowmap-tests").FullName;
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(root, true);
		return root;
	}

	/// <summary>A session already past the licence gate on a running trial.</summary>
	public static Session WithTrial()
	{
		Session session = new Session();
		session.Run("click Start 30 day trial");
		return session;
	}

	public Session Run(params string[] commands)
	{
		foreach (string command in commands) {
			Commands.Run(command);
		}
		return this;
	}

	public string[] Texts { get { return Host.DrawnControls.Select(c => c.Text).ToArray(); } }

	public DrawnControl Control(string text)
	{
		return Host.DrawnControls.First(c => c.Text == text);
	}

	public void Dispose()
	{
		Host.Reset();
	}
}
