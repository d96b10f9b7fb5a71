/*
 * Coordinates the editor's session as one persistent object that other code reaches through static
 * members. The unsaved-changes flag drives every prompt: new, load and quit all ask to save first
 * when it is set. Answering Save parks the chosen continuation in OnFinishedSaving, where it runs
 * once the serializer reports that save done; a cancelled browser or overwrite question drops it.
 * New and load both reload the current Unity level and then re-find the scene's panels, which are
 * recreated by the reload. The object also starts the online version check, resets simulators
 * when the window is resized, and tracks window focus.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class FlowApplication : MonoBehaviour
{
	public delegate void VoidEvent();
	public event VoidEvent OnFinishedSaving;
	
	/// <summary>
	/// Resolved lazily by looking up a scene object named "FlowApplication", so it stays null until
	/// that object exists.
	/// </summary>
	private static FlowApplication _instance;
	private static FlowApplication Instance {
		get {
			if (_instance == null) {
				GameObject go = GameObject.Find("FlowApplication");
				if (go) {
					_instance = go.GetComponent<FlowApplication>();
				}
			}
			return _instance;
		}
	}
	
	public static void NewScene()
	{
		if (Instance.m_changedSinceLastSave) {
			// Save stores the pending action so that its save, finishing through FinishedSaving,
			// carries on into it; Don't Save runs the same action directly.
			PopupDialog.GetYesNoCancelPopup("Save scene?",
				"Do you want to save the current unsaved scene?",
				"Save", "Cancel", "Don't Save", SaveSceneThen(Instance.ConfirmedNewScene), Instance.ConfirmedNewScene);
			
		} else {
			Instance.ConfirmedNewScene();
		}
	}
	
	public static void SaveScene()
	{
		// An empty path means the scene was never saved or loaded, so the user has to pick a file
		// first.
		if (LoadedScenePath != string.Empty) {
			Instance.FileToSave = LoadedScenePath;
			Instance.DoSaveScene();
		} else {
			SaveSceneAs();
		}
	}
	
	/// <summary>The prompt's Save answer: the continuation waits for this save only.</summary>
	private static ConfirmCallback SaveSceneThen(VoidEvent next)
	{
		return delegate { Instance.OnFinishedSaving = next; SaveScene(); };
	}
	
	public static void SaveSceneAs()
	{
		FileBrowserUi.Display("Save Scene As", Instance.SaveSceneAsCallback, FileBrowserType.SaveFile, ".flow");
	}
	
	public static void LoadScene()
	{
		if (Instance.m_changedSinceLastSave) {
			// Same pattern as NewScene, except that the continuation opens the load browser
			// instead of clearing the scene.
			PopupDialog.GetYesNoCancelPopup("Save scene?",
				"Do you want to save the current unsaved scene?",
				"Save", "Cancel", "Don't Save", SaveSceneThen(Instance.BrowseForSceneToLoad), Instance.BrowseForSceneToLoad);
		} else {
			Instance.BrowseForSceneToLoad();
		}
	}
	
	public static void Quit()
	{
		if (Instance.m_changedSinceLastSave) {
			PopupDialog.GetYesNoCancelPopup("Save file?",
				"Do you want to save the current unsaved scene before quiting?",
				"Save", "Cancel", "Don't Save",	SaveSceneThen(Instance.ConfirmedQuit), Instance.ConfirmedQuit);
		} else {
			Instance.ConfirmedQuit();
		}
	}
	
	public static void ChangedScene()
	{
		Instance.m_changedSinceLastSave = true;
	}
	
	public static void CheckForLatestVersion(bool silent)
	{
		Instance.StartCoroutine(Instance.GetLatestVersionInfo(silent));
	}
	
	[SerializeField] private bool m_changedSinceLastSave;
	[SerializeField] private string m_loadedScenePath = string.Empty;
	
	[SerializeField] private int m_lastScreenWidth;
	[SerializeField] private int m_lastScreenHeight;
	
	[SerializeField] private Outliner m_outliner;
	public static Outliner Outliner { get { return Instance.m_outliner; } }
	
	[SerializeField] private Inspector m_inspector;
	public static Inspector Inspector { get { return Instance.m_inspector; } }
	
	[SerializeField] private LayoutManager m_layoutManager;
	public static LayoutManager LayoutManager { get { return Instance.m_layoutManager; } }
	
	[SerializeField] private OutputTextureViewer m_outputTextureViewer;
	public static OutputTextureViewer OutputTextureViewer { get { return Instance.m_outputTextureViewer; } }
	
	[SerializeField] private LicenseManager m_licenseManager;
	public static LicenseManager LicenseManager { get { return Instance.m_licenseManager; } }
	public static bool IsTrial { get { return Instance.m_licenseManager.IsTrial; } }
	
	private bool m_confirmedQuit = false;
	
	public string FileToSave { get; private set; }
	
	public static string LoadedScenePath { get { return Instance.m_loadedScenePath; } }
	
	/// <summary>
	/// Example: a loaded path "C:/maps/river.flow" gives "C:/maps", and an empty path gives an
	/// empty string rather than a Path error.
	/// </summary>
	public static string LoadedSceneDirectory {
		get {
			if (string.IsNullOrEmpty(Instance.m_loadedScenePath)) {
				return string.Empty;
			} else {
				return System.IO.Path.GetDirectoryName(Instance.m_loadedScenePath);
			}
		}
	}
	
	/// <summary>
	/// With the same path this gives "river"; a scene with no path is shown as "untitled".
	/// </summary>
	public static string LoadedSceneName {
		get {
			if (Instance.m_loadedScenePath != string.Empty) {
				return System.IO.Path.GetFileNameWithoutExtension(Instance.m_loadedScenePath);
			} else {
				return "untitled";
			}
		}
	}
	
	public struct LatestVersionInfo {
		public System.Version version;
		public string downloadUrl;
		public LatestVersionInfo(System.Version version, string downloadUrl) {
			this.version = version;
			this.downloadUrl = IsWebUrl(downloadUrl) ? downloadUrl : "http://www.updates.example";
		}
		
		private static bool IsWebUrl(string url)
		{
			System.Uri uri;
			return System.Uri.TryCreate(url, System.UriKind.Absolute, out uri)
				&& (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps);
		}
	}
	
	public static bool SceneSaved { get { return !Instance.m_changedSinceLastSave; } }
	/// <summary>
	/// This is compared against the version the server reports; with 1.2.2 here, a server value of
	/// "1.3.0" counts as an update.
	/// </summary>
	public static System.Version CurrentVersion { get { return new System.Version(1, 2, 2); } }
	
	private bool m_updateAvailable;
	private LatestVersionInfo m_latestVersionInfo;
	public static bool UpdateAvailable { get { return Instance.m_updateAvailable; } }
	
	private void Awake()
	{
		// Application.LoadLevel recreates the scene object; this copy survives through
		// DontDestroyOnLoad, so the recreated duplicate is destroyed and the original instance is
		// kept.
		if (Instance && Instance != this) {
			Object.Destroy(this.gameObject);
			return;
		} else {
			Object.DontDestroyOnLoad(this.gameObject);
			_instance = this;
		}
		
		m_licenseManager = this.gameObject.AddComponent<LicenseManager>();
		m_licenseManager.DisplayIfTrialOrNoLicense();
		
		m_lastScreenWidth = Screen.width;
		m_lastScreenHeight = Screen.height;
		
		// The preference defaults to 1, so automatic checking is on unless turned off, and it runs
		// silently.
		if (PlayerPrefs.GetInt("autoUpdateCheck", 1) == 1) {
			StartCoroutine(GetLatestVersionInfo(true));
		}
	}
	
	private void OnNewScene()
	{
		// These lookups must run after a level reload, because the old panel objects were
		// destroyed with the previous scene.
		m_outliner = GameObject.Find("Outliner").GetComponent<Outliner>();
		m_inspector = GameObject.Find("Inspector").GetComponent<Inspector>();
		m_layoutManager = GameObject.Find("LayoutManager").GetComponent<LayoutManager>();
		m_outputTextureViewer = GameObject.Find("OutputTextureViewer").GetComponent<OutputTextureViewer>();
	}
	
	private void BrowseForSceneToLoad()
	{
		FileBrowserUi.Display("Load Scene", LoadSceneCallback, FileBrowserType.File, ".flow");
	}
	
	private void LoadSceneCallback(string path)
	{
		if (!string.IsNullOrEmpty(path)) {
			StartCoroutine(DoLoadScene(path));
		}
	}
	
	private void ConfirmedNewScene()
	{
		// Clearing the continuation stops it from firing again after a later save.
		OnFinishedSaving = null;
		StartCoroutine(DoNewScene());
	}
	
	private IEnumerator DoNewScene()
	{
		SceneSerializer.NewScene();
		
		// The reload only takes effect at the end of the frame, so the yield lets the new scene's
		// objects exist before OnNewScene searches for them.
		Application.LoadLevel(Application.loadedLevel);
		yield return null;
		
		OnNewScene();
		
		m_loadedScenePath = string.Empty;
		
		UndoManager.Clear();
		m_changedSinceLastSave = false;
	}
	
	private IEnumerator DoLoadScene(string path)
	{
		Application.LoadLevel(Application.loadedLevel);
		yield return null;
		
		OnNewScene();
		
		// Undo is cleared and turned off while the serializer rebuilds objects (every factory
		// builder pushes an undo entry), and it is turned back on only in FinishedLoadingCallback.
		UndoManager.Clear();
		UndoManager.SetEnabled(false);
		
		SceneSerializer.LoadScene(path, FinishedLoadingCallback);
		
		// The path is recorded right after the load starts, before FinishedLoadingCallback clears
		// the changed flag.
		m_loadedScenePath = path;
	}
	
	private void ConfirmedQuit()
	{
		// Setting this flag lets OnApplicationQuit allow the quit that follows instead of
		// cancelling it again.
		m_confirmedQuit = true;
		Application.Quit();
	}
	
	private void FinishedLoadingCallback()
	{
		UndoManager.SetEnabled(true);
		
		m_changedSinceLastSave = false;
	}
	
	private void SaveSceneAsCallback(string path)
	{
		// The pending continuation goes on only with a save that goes ahead.
		VoidEvent next = OnFinishedSaving;
		OnFinishedSaving = null;
		if (!string.IsNullOrEmpty(path)) {
			
			if (!path.EndsWith(".flow")) {
				// Example: "river" becomes "river.flow", while "river.flow" is left as it is.
				path += ".flow";
			}
			
			if (File.Exists(path)) {
				// FileToSave is set before the dialog appears, because DoSaveScene runs later as
				// the confirm callback and reads it.
				FileToSave = path;
				PopupDialog.GetConfirmPopup("Overwrite existing file",
					"Are you sure you want to overwrite:\n\n" + path,
					"Ok", "Cancel", delegate { OnFinishedSaving = next; DoSaveScene(); });
			} else {
				FileToSave = path;
				OnFinishedSaving = next;
				DoSaveScene();
			}
		}
	}
	
	private void DoSaveScene()
	{
		SceneSerializer.SaveSceneAs(FileToSave, Instance.FinishedSaving);
	}
	
	private void FinishedSaving()
	{
		// A save can change the path through Save As, so the scene path follows the file that was
		// just written.
		m_loadedScenePath = FileToSave;
		m_changedSinceLastSave = false;
		
		if (OnFinishedSaving != null) {
			OnFinishedSaving();
		}
		// Cleared after invoking so that a continuation runs for one save only.
		OnFinishedSaving = null;
	}
	
	private void Update()
	{
		// The size is compared with the previous frame and then stored, so a drag-resize fires
		// once for every frame in which the size changes.
		if (Screen.width != m_lastScreenWidth || Screen.height != m_lastScreenHeight) {
			OnScreenResize();
		}
		
		m_lastScreenWidth = Screen.width;
		m_lastScreenHeight = Screen.height;
	}
	
	private void OnScreenResize()
	{
		StatusBar.PushMessage("Resizing the window resets the simulation when using GPU acceleration.");
		StartCoroutine(ResetAllSimulators());
	}
	
	private IEnumerator ResetAllSimulators()
	{
		// Waits one frame before re-initialising every FlowSimulator found in the scene.
		yield return null;
		foreach (FlowSimulator simulator in GameObject.FindObjectsOfType(typeof(FlowSimulator))) {
			simulator.Init();
		}
	}
	
	private void OnApplicationQuit()
	{
		// An unconfirmed quit with unsaved changes is cancelled and sent through the save prompt;
		// ConfirmedQuit later sets m_confirmedQuit so the second quit goes through.
		if (!m_confirmedQuit && m_changedSinceLastSave) {
			Application.CancelQuit();
			Quit();
		}
	}
	
	private IEnumerator GetLatestVersionInfo(bool silent)
	{
		string latestUrl = "http://www.updates.example/files/flowmap_generator/latest_version_standalone.php";
		
		// The download is polled once per frame until it finishes, so the check never blocks the
		// editor.
		WWW www = new WWW(latestUrl);
		while (!www.isDone) {
			yield return null;
		}
		
		// A transport error or a body of exactly "failed" is treated as no update available.
		if (!string.IsNullOrEmpty(www.error) || www.text == "failed") {
			m_updateAvailable = false;
			
			StatusBar.PushMessage("Couldn't connect to sever to check for updates.");
			m_latestVersionInfo = new LatestVersionInfo(CurrentVersion, null);
			if (!silent) {
				PopupDialog.GetConfirmPopup("Updates", "No updates found.", "Ok", string.Empty, null);
			}
			yield break;
		}
		
		string[] infoText = www.text.Split(new string[1] { "<br>" }, System.StringSplitOptions.None);
		m_latestVersionInfo = new LatestVersionInfo(new System.Version(infoText[0]), infoText[1]);
		m_updateAvailable = m_latestVersionInfo.version > CurrentVersion;
		
		// In silent mode only m_updateAvailable is updated, and no dialog is shown for a
		// successful check.
		if (!silent) {
			if (m_updateAvailable) {
				PopupDialog.GetConfirmPopup("Updates", "A newer version of Flowmap Generator is available, do you want to download it?",
						"Open Download Page in browser", "Cancel", OpenUpgradeUrl);
			} else if (m_latestVersionInfo.version <= CurrentVersion) {
				PopupDialog.GetConfirmPopup("Updates", "Running latest version: " + CurrentVersion.ToString(),
						"Ok", string.Empty, null);
			}
		}
	}
	
	private void OpenUpgradeUrl()
	{
		Application.OpenURL(m_latestVersionInfo.downloadUrl);
	}
	
	private bool m_applicationFocused = true;
	public static bool Focused { get { return Instance.m_applicationFocused; } }
	
	private void OnApplicationFocus(bool state)
	{
		m_applicationFocused = state;
	}
}
