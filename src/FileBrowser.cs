/*
 * The file and folder picker that FileBrowserUi shows. It lists the current folder (the working
 * directory at first, then the last one used) with its subfolders and the files that match the
 * selection patterns; a click enters a folder or picks a file, and a folder typed into the path
 * field is entered once it exists. Select (File, Directory) or Save (SaveFile) answers the picked
 * file, the current folder joined with the typed name, or the current folder, and is disabled
 * while the path field shows another folder; Cancel answers string.Empty.
 */
using System;
using System.IO;
using UnityEngine;

public class FileBrowser
{
	public delegate void FinishedCallback(string path);

	private static string s_lastDirectory = Directory.GetCurrentDirectory();

	private string m_title;
	private FileBrowserType m_type;
	private string[] m_selectionPatterns;
	private FinishedCallback m_callback;

	private string m_directory;
	private string m_directoryInput;
	private string[] m_directories = new string[0];
	private string[] m_files = new string[0];
	private string m_selectedFile;
	private string m_fileName = string.Empty;
	private Vector2 m_scrollPosition;

	public Rect ScreenRect { get; set; }
	public Texture2D DirectoryImage { get; set; }
	public Texture2D FileImage { get; set; }

	public FileBrowser(Rect screenRect, string title, FinishedCallback callback)
	{
		ScreenRect = screenRect;
		Init(title, FileBrowserType.File, new string[] { string.Empty }, callback);
	}

	public void Init(string title, FileBrowserType type, string[] selectionPatterns, FinishedCallback callback)
	{
		m_title = title;
		m_type = type;
		m_selectionPatterns = selectionPatterns;
		m_callback = callback;
		m_fileName = string.Empty;
		SetDirectory(s_lastDirectory);
	}

	/// <summary>
	/// The path Select or Save would answer, or null while there is nothing to answer.
	/// </summary>
	private string ChosenPath {
		get {
			switch (m_type) {
			case FileBrowserType.File:
				return m_selectedFile;
			case FileBrowserType.SaveFile:
				return m_fileName == string.Empty ? null : Path.Combine(m_directory, m_fileName);
			default:
				return m_directory;
			}
		}
	}

	private void SetDirectory(string directory)
	{
		m_directory = m_directoryInput = s_lastDirectory = directory;
		m_selectedFile = null;
		m_scrollPosition = Vector2.zero;
		try {
			m_directories = Directory.GetDirectories(directory);
			m_files = Array.FindAll(Directory.GetFiles(directory), Matches);
		} catch (Exception) {
			m_directories = m_files = new string[0];
		}
		Array.Sort(m_directories, StringComparer.Ordinal);
		Array.Sort(m_files, StringComparer.Ordinal);
	}

	/// <summary>
	/// ".obj" and "*.obj" both match "rock.obj"; an empty pattern (folders only) matches no file.
	/// </summary>
	private bool Matches(string file)
	{
		foreach (string pattern in m_selectionPatterns) {
			string extension = pattern.TrimStart('*');
			if (extension != string.Empty && file.EndsWith(extension, StringComparison.OrdinalIgnoreCase)) {
				return true;
			}
		}
		return false;
	}

	public void OnGUI()
	{
		GUILayout.BeginArea(ScreenRect, m_title, "window");

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Up", GUILayout.ExpandWidth(false)) && Directory.GetParent(m_directory) != null) {
			SetDirectory(Directory.GetParent(m_directory).FullName);
		}
		m_directoryInput = GUILayout.TextField(m_directoryInput);
		if (m_directoryInput != m_directory && Path.IsPathRooted(m_directoryInput) && Directory.Exists(m_directoryInput)) {
			SetDirectory(m_directoryInput);
		}
		GUILayout.EndHorizontal();

		if (m_type == FileBrowserType.SaveFile) {
			GUILayout.BeginHorizontal();
			GUILayout.Label("File name", GUILayout.Width(80));
			m_fileName = GUILayout.TextField(m_fileName);
			GUILayout.EndHorizontal();
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label(m_selectedFile != null ? Path.GetFileName(m_selectedFile) : string.Empty);
		if (GUILayout.Button("Cancel", GUILayout.ExpandWidth(false))) {
			m_callback(string.Empty);
		}
		bool enabled = GUI.enabled;
		GUI.enabled = enabled && ChosenPath != null && m_directoryInput == m_directory;
		if (GUILayout.Button(m_type == FileBrowserType.SaveFile ? "Save" : "Select", GUILayout.ExpandWidth(false))) {
			m_callback(ChosenPath);
		}
		GUI.enabled = enabled;
		GUILayout.EndHorizontal();

		m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition);
		foreach (string directory in m_directories) {
			if (GUILayout.Button(new GUIContent(Path.GetFileName(directory), DirectoryImage))) {
				SetDirectory(directory);
				break;
			}
		}
		foreach (string file in m_files) {
			if (GUILayout.Button(new GUIContent(Path.GetFileName(file), FileImage))) {
				if (m_type == FileBrowserType.SaveFile) {
					m_fileName = Path.GetFileName(file);
				} else {
					m_selectedFile = file;
				}
			}
		}
		GUILayout.EndScrollView();

		GUILayout.EndArea();
	}
}
