// Jobs 1 (start and licence gate), 2 (licence key against the licence server stand-in), 3 (update
// check), 4 (settings window), 20 (Help menu) and 21 (Quit), through the player's typed commands.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class LicenceAndUpdateTests
{
	/// <summary>
	/// This is the purchase address that both Buy Now and Purchase are expected to open.
	/// </summary>
	private const string BuyUrl = "http://www.license-server.example/products/flowmap-generator/buy/";

	/// <summary>What Application.OpenURL printed while the commands ran.</summary>
	private static string Opened(Session s, params string[] commands)
	{
		// OpenURL output goes to the console, so Console.Out is swapped for a StringWriter while
		// the commands run; finally puts it back even when a command throws.
		TextWriter old = Console.Out;
		StringWriter opened = new StringWriter();
		Console.SetOut(opened);
		try {
			s.Run(commands);
		} finally {
			Console.SetOut(old);
		}
		return opened.ToString();
	}

	/// <summary>The main window is locked while the menus are disabled.</summary>
	private static bool Locked(Session s)
	{
		return !s.Control("File").Enabled;
	}

	private static string StartupCheckToggle()
	{
		// The toggle is the control drawn right after its label. ElementAt throws if the label is
		// missing or is the last control.
		return Host.DrawnControls.SkipWhile(c => c.Text != "Check for updates on startup").ElementAt(1).Value;
	}

	private static void WritePrefs(string folder, params (string key, string value)[] values)
	{
		// Points the prefs store at a file in the given folder and saves there, so a later Session
		// in that folder starts with these values.
		Host.PlayerPrefsPath = Path.Combine(folder, "prefs");
		foreach (var (key, value) in values) {
			PlayerPrefs.SetString(key, value);
		}
		PlayerPrefs.Save();
	}

	[Fact]
	public void NoLicenceOffersATrialWhichContinuesOnTheNextStartUntilItExpires()
	{
		string folder;
		// A fresh session has no licence and opens locked behind the licence window.
		using (var s = new Session()) {
			folder = s.Folder;
			Assert.Contains("No license found.", s.Texts);
			Assert.True(Locked(s));
			s.Run("click Start 30 day trial");
			Assert.DoesNotContain("No license found.", s.Texts);
			Assert.False(Locked(s));
			Assert.Contains("Trial: 30 days left", s.Texts);
		}

		// A second session in the same folder finds the trial running and stays locked until
		// Continue is clicked.
		using (var s = new Session(folder: folder)) {
			Assert.Contains("Using 30 day trial.", s.Texts);
			Assert.Contains("30 days left.", s.Texts);
			Assert.True(Locked(s));
			s.Run("click Continue");
			Assert.False(Locked(s));
		}

		// A start 31 days back is past the 30-day trial, so it has expired and no Continue is
		// offered.
		WritePrefs(folder, ("license_trial_start", DateTime.Now.AddDays(-31).ToString()));
		using (var s = new Session(folder: folder)) {
			Assert.Contains("Trial expired.", s.Texts);
			Assert.DoesNotContain("Continue", s.Texts);
			Assert.Contains("Enter license key", s.Texts);
			Assert.True(Locked(s));
		}
	}

	[Fact]
	public void AStoredLicenceKeyIsCheckedAtStartAndTheServersRefusalLocksTheProgram()
	{
		string folder = Session.NewFolder();
		// The server refuses the stored key, so at start the program shows no licence and stays
		// locked.
		WritePrefs(folder, ("license_email", "someone@mail.example"), ("license_serial", "1234-5678"), ("license_trial", "false"));
		using var s = new Session(folder: folder);
		Assert.Contains("No license found.", s.Texts);
		Assert.True(Locked(s));
	}

	[Fact]
	public void ActivateIsRefusedByTheLicenceServerAndTheTrialStaysInForce()
	{
		using var s = Session.WithTrial();
		s.Run("click Help", "click Manage License");
		Assert.Contains("Using 30 day trial.", s.Texts);
		s.Run("click Enter license key");
		Func<string, bool> enabled = text => s.Control(text).Enabled;

		// Activate and Reset license need both the email and the serial; Resend Serial the email.
		Assert.False(enabled("Activate") || enabled("Reset license") || enabled("Resend Serial"));
		s.Run("click Email +1", "type someone@mail.example");
		Assert.False(enabled("Activate") || enabled("Reset license"));
		Assert.True(enabled("Resend Serial"));
		s.Run("click Serial Key +1", "type 1234-5678");
		Assert.True(enabled("Activate") && enabled("Reset license"));

		s.Run("click Activate");
		// On refusal the error is shown and the typed email stays in the form.
		Assert.Contains("Email not found.", s.Texts);
		Assert.Contains("someone@mail.example", s.Texts);

		s.Run("click Email +1", "key backspace");
		// After a backspace in the email field, all three buttons are expected to be disabled
		// again.
		Assert.False(enabled("Activate") || enabled("Reset license") || enabled("Resend Serial"));

		s.Run("click Cancel");
		Assert.Contains("Using 30 day trial.", s.Texts);
		s.Run("click Continue");
		Assert.False(Locked(s));
		Assert.Contains("Trial: 30 days left", s.Texts);
		Assert.True(FlowApplication.IsTrial);
		Assert.Equal("true", PlayerPrefs.GetString("license_trial"));
		// The "unset" default would show only if the key were absent, so the serial is expected to
		// be stored as an empty string.
		Assert.Equal(string.Empty, PlayerPrefs.GetString("license_serial", "unset"));
	}

	[Fact]
	public void CheckForUpdatesSaysLatestVersionOrNoUpdatesWithoutAServer()
	{
		using var s = Session.WithTrial();
		s.Run("click Help", "click Check for updates");
		// 1.2.2 is the running version, which both the update check and About show.
		Assert.Contains("Running latest version: 1.2.2", s.Texts);
		Assert.DoesNotContain("Update Available", s.Texts);
		s.Run("click Ok");

		// No server: the proxy is a port that nothing listens on.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + closedPort);
		s.Run("click Help", "click Check for updates");
		Assert.Contains("No updates found.", s.Texts);
		Assert.Contains("Couldn't connect to sever to check for updates.", s.Texts);
		Assert.DoesNotContain("Update Available", s.Texts);

		// A dialog that a closing dialog's Ok opens stays up.
		s.Run("click Ok");
		// The first popup's Ok callback opens a second popup, and after two frames the second must
		// still be drawn.
		PopupDialog.GetConfirmPopup("Updates", "First", "Ok", string.Empty, () => PopupDialog.GetConfirmPopup("Updates", "Second", "Ok", string.Empty, null));
		s.Run("frames 1", "click Ok", "frames 2");
		Assert.Contains("Second", s.Texts);
	}

	[Fact]
	public void ANewerVersionShowsUpdateAvailableAtStartAndOffersTheDownloadPage()
	{
		// The session is started with "1.3.0", which the asserts treat as newer than the running
		// 1.2.2.
		using var s = new Session("1.3.0");
		s.Run("click Start 30 day trial");
		Assert.Contains("Update Available", s.Texts);
		s.Run("click Update Available");
		Assert.Contains("A newer version of Flowmap Generator is available, do you want to download it?", s.Texts);
		string opened = Opened(s, "click Open Download Page in browser");
		Assert.Contains("OpenURL: http://www.updates.example/files/flowmap_generator/download/", opened);
		Assert.DoesNotContain("Open Download Page in browser", s.Texts);
	}

	[Fact]
	public void SettingsApplyStoresTheStartupCheckAndCancelDoesNot()
	{
		string folder;
		using (var s = Session.WithTrial()) {
			folder = s.Folder;
			s.Run("click Window", "click Settings");
			Assert.Equal("on", StartupCheckToggle());
			s.Run("click Check for updates on startup +1", "click Cancel");
			// The default of 1 reads as "on", so Cancel must have stored nothing.
			Assert.Equal(1, PlayerPrefs.GetInt("autoUpdateCheck", 1));

			s.Run("click Window", "click Settings");
			Assert.Equal("on", StartupCheckToggle());
			s.Run("click Check for updates on startup +1", "click Apply");
			// Apply stores 0 for the unticked toggle and closes the window.
			Assert.Equal(0, PlayerPrefs.GetInt("autoUpdateCheck", 1));
			Assert.DoesNotContain("Apply", s.Texts);
		}

		// With the check off, a newer version on the server goes unseen at start.
		using (var s = new Session("1.3.0", folder)) {
			// With the startup check off and a newer version, only a manual check shows the
			// update.
			s.Run("click Continue");
			Assert.DoesNotContain("Update Available", s.Texts);
			s.Run("click Help", "click Check for updates");
			Assert.Contains("Update Available", s.Texts);
		}
	}

	[Fact]
	public void HelpShowsAboutAndOpensTheDocumentationSupportAndPurchaseAddresses()
	{
		using var s = Session.WithTrial();
		s.Run("click Help", "click About");
		Assert.Contains("Version: 1.2.2", s.Texts);
		Assert.Contains("Licensed to: Trial", s.Texts);
		Assert.Contains("Serial: Trial", s.Texts);
		s.Run("click Close");
		Assert.DoesNotContain("Version: 1.2.2", s.Texts);

		Assert.Contains("OpenURL: http://www.toolvendor.example/products/flowmap-generator/documentation/", Opened(s, "click Help", "click Documentation"));
		Assert.Contains("OpenURL: http://www.toolvendor.example/products/flowmap-generator/support/", Opened(s, "click Help", "click Support"));
		Assert.Contains("OpenURL: " + BuyUrl, Opened(s, "click Buy Now"));
		s.Run("click Help", "click Manage License");
		Assert.Contains("OpenURL: " + BuyUrl, Opened(s, "click Purchase"));
	}

	/// <summary>
	/// Each case gives one way of quitting as a list of commands.
	/// </summary>
	[Theory]
	[InlineData("click File", "click Quit")]
	[InlineData("key ctrl+q")]
	[InlineData("quit")]
	public void QuitAsksAboutUnsavedChangesAndDontSaveQuits(params string[] quit)
	{
		using var s = Session.WithTrial();
		s.Run("click Generator");
		s.Run(quit);
		Assert.Contains("Do you want to save the current unsaved scene before quiting?", s.Texts);
		s.Run("click Cancel");
		Assert.False(Host.QuitRequested);
		Assert.NotNull(GameObject.Find("Flowmap Generator"));

		s.Run(quit);
		s.Run("click Don't Save");
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void QuitSavesFirstWhenAskedAndQuitsAtOnceWithNothingUnsaved()
	{
		using (var s = Session.WithTrial()) {
			s.Run("click File", "click Quit");
			// With nothing changed, Quit exits without a prompt.
			Assert.True(Host.QuitRequested);
		}

		using (var s = Session.WithTrial()) {
			s.Run("click Generator", "key ctrl+q", "click Save");
			Assert.Contains("Save Scene As", s.Texts);
			// Return commits the typed folder before the file name is entered, and quitting
			// follows the save.
			s.Run("click Up +1", "type " + s.Folder, "key return", "click File name +1", "type river", "click Save");
			Assert.True(File.Exists(Path.Combine(s.Folder, "river.flow")));
			Assert.True(Host.QuitRequested);
		}
	}
}
