/*
 * Runs a modal texture browser drawn with immediate-mode GUI. Open stores an optional callback and
 * selection, locks background interaction and makes this the active window. OnGUI then draws the
 * toolbar, the selection details and a grid of thumbnails until Close or CloseAndSelectCurrent
 * releases the lock and restores the previous window. RAW files go through a file browser and then
 * a popup whose shared m_raw fields decide whether it imports, replaces a missing file or
 * reimports.
 */
using UnityEngine;

public class TextureBrowser : MonoBehaviour
{
	#region Static
	private static TextureBrowser				_instance;
	#endregion

	#region Serialized
	[SerializeField]
	private System.Action<TextureAsset>			m_onSelectedCallback				= null;
	[SerializeField]
	private TextureAsset						m_selectedTexture					= null;
	/// <summary>
	/// -1 means no selection. CloseAndSelectCurrent reads TextureLibrary.Textures at this index, so
	/// it is updated whenever the grid finds the selected asset.
	/// </summary>
	[SerializeField]
	private int									m_selectedTextureIndex;
	private Vector2								m_scrollPosition					= Vector2.zero;
	[SerializeField]
	private bool								m_display							= false;
	[SerializeField]
	private GUIStyle							m_thumbnailStyle					= null;
	[SerializeField]
	private GUIStyle							m_thumbnailStyleSelected			= null;
	[SerializeField]
	private string								m_rawImportPath;
	[SerializeField]
	private string								m_rawImportWidth;
	[SerializeField]
	private string								m_rawImportHeight;
	/// <summary>
	/// When this is non-null the RAW dialog shows Replace and hands this asset to ReplaceRawTexture
	/// instead of importing a new one.
	/// </summary>
	[SerializeField]
	private TextureAsset						m_rawAssetToReplace					= null;
	[SerializeField]
	private ByteOrder							m_rawImportByteOrder;
	[SerializeField]
	private bool								m_rawImportByteDropdownOpened		= false;
	[SerializeField]
	private string								m_rawImportError					= null;
	/// <summary>
	/// When this is true the RAW dialog shows Reimport for the selected asset in place of Import or
	/// Replace.
	/// </summary>
	[SerializeField]
	private bool								m_rawIsReimporting					= false;
	[SerializeField]
	private Texture2D							m_missingTexture					= null;
	#endregion

	#region Properties
	/// <summary>
	/// Looks up the object named TextureBrowser when it is used before Awake has assigned the
	/// instance.
	/// </summary>
	public static TextureBrowser Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance						= GameObject.Find("TextureBrowser").GetComponent<TextureBrowser>();
			}

			return _instance;
		}
	}
	#endregion // Instance

	#region Public
	public static void Open(TextureAsset currentlySelected, System.Action<TextureAsset> callback)
	{
		Instance.Init(currentlySelected, callback);
	}

	/// <summary>
	/// With no callback, the browser only manages the library and returns nothing.
	/// </summary>
	public static void Open()
	{
		Instance.Init(null, null);
	}
	#endregion // Public

	#region MonoBehaviour
	private void Awake()
	{
		_instance											= this;
	}
	#endregion

	#region Main
	/// <summary>
	/// Close removes the interaction lock added here and switches back to the previous active
	/// window.
	/// </summary>
	private void Init(TextureAsset selected, System.Action<TextureAsset> callback)
	{
		m_onSelectedCallback								= callback;
		m_selectedTexture									= selected;
		m_display											= true;

		// Add interaction lock so user can't interact with the background.
		InteractTools.AddLock();

		// Reset variables.
		m_selectedTextureIndex								= -1;

		// Update active window.
		FlowApplication.LayoutManager.SetActiveWindow(LayoutManager.ActiveWindowTypes.TextureBrowser);

		// Reset raw import path.
		m_rawImportPath										= string.Empty;
	}

	private void Close()
	{
		// Cleanup event listeners.
		m_onSelectedCallback								= null;

		// Cleanup selected texture.
		m_selectedTexture									= null;

		// Close this window.
		m_display											= false;

		// Remove interaction lock.
		InteractTools.RemoveLock();

		// Change active window to previous one to avoid dumb bugs.
		FlowApplication.LayoutManager.SetPreviousActiveWindow();
	}

	private void OnGUI()
	{
		// A hidden browser draws nothing and takes no input.
		if (!m_display) return;

		// Lower GUI.depth values draw on top, so the window covers other GUI drawn at higher
		// depths.
		GUI.depth											= -25;
		GUI.skin											= GuiSkinManager.Main;

		// While another window, such as a popup, is active, the buttons here are disabled and
		// Escape is ignored.
		bool activeWindow									= FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.TextureBrowser;

		m_thumbnailStyle									= GUI.skin.FindStyle("TextureBrowserThumbnail");
		m_thumbnailStyleSelected							= GUI.skin.FindStyle("TextureBrowserThumbnailSelected");

		// Check if user pressed escape button to cancel.
		if (activeWindow && Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape)
		{
			Close();
			Event.current.Use();
			return;
		}
		
		// Calculate window size and position.
		Rect position										= new Rect(
																Screen.width * 0.5f - Screen.width * 0.45f,
																FlowApplication.LayoutManager.ViewportRect.y + 16 - 24,
																Screen.width * 0.9f,
																Screen.height - FlowApplication.LayoutManager.ViewportRect.y - 32f);
		Rect windowRect										= position;
		
		// Display the window.
		GUILayout.BeginArea(position, "Texture Browser", "window");

		// Buttons.
		GUILayout.BeginHorizontal();
		if (m_onSelectedCallback != null)
		{
			GUI.enabled										= activeWindow && m_selectedTexture != null;
			if (GUILayout.Button("Select", GUILayout.ExpandWidth(false)))
			{
				CloseAndSelectCurrent();
			}

			GUI.enabled										= activeWindow;
			if (GUILayout.Button("Cancel", GUILayout.ExpandWidth(false)))
			{
				Close();
			}
		}

		// The chosen file is passed to ImportTexture. A cancelled browser passes an empty path,
		// which is ignored.
		if (GUILayout.Button("Import", GUILayout.ExpandWidth(false)))
		{
			FileBrowserUi.Display("Import Texture", ImportTexture, FileBrowserType.File, new string[] { ".png", ".jpg", ".tga" });
		}

		if (GUILayout.Button("Import 16bit RAW", GUILayout.ExpandWidth(false)))
		{
			// A new import replaces nothing, whatever an earlier Replace Missing left behind.
			m_rawAssetToReplace								= null;
			FileBrowserUi.Display("Import Texture", ImportRawTexture, FileBrowserType.File, ".raw");
		}

		string selectedButtonLabel							= "Reimport Selected";
		if (m_selectedTexture != null && m_selectedTexture.MissingFile) selectedButtonLabel = "Replace Missing";
		// Enabled only when a texture is selected and it has a non-empty file path.
		GUI.enabled											= activeWindow && m_selectedTexture != null && !string.IsNullOrEmpty(m_selectedTexture.FilePath);

		if (GUILayout.Button(selectedButtonLabel, GUILayout.ExpandWidth(false)))
		{
			// A missing RAW file needs a new path and sizes, so the file browser leads into the
			// RAW dialog with this asset as the replace target. Other formats go straight to
			// ReplaceTexture.
			if (m_selectedTexture.MissingFile)
			{
				if (m_selectedTexture.IsRaw)
				{
					m_rawAssetToReplace					= m_selectedTexture;
					m_rawIsReimporting					= false;
					FileBrowserUi.Display("Replace Missing Texture", ImportRawTexture, FileBrowserType.File, ".raw");
				}
				else
				{
					FileBrowserUi.Display("Replace Missing Texture", ReplaceTexture, FileBrowserType.File, new string[] { ".png", ".jpg", ".tga" });
				}
			}
			else
			{
			if (!m_selectedTexture.IsRaw)
			{
				// The reimport destroys the old asset, which clears its guid, so the guid is kept first.
				string guid							= m_selectedTexture.Guid;
				TextureLibrary.Reimport(m_selectedTexture);
				m_selectedTexture					= TextureLibrary.GetTextureAssetWithGuid(guid);
			}
			else
			{
				// A RAW reimport skips the file browser and fills the dialog from the asset's
				// stored size and byte order, so only those can be changed.
				m_rawImportPath						= m_selectedTexture.FilePath;
				m_rawImportWidth					= m_selectedTexture.RawWidth.ToString();
				m_rawImportHeight					= m_selectedTexture.RawHeight.ToString();
				m_rawImportByteOrder				= m_selectedTexture.RawByteOrder;
				m_rawImportError					= null;
				m_rawIsReimporting					= true;
				PopupDialog.GetPopup("Import RAW", 400, 200, RawImportDialog);
			}
			}
		}

		GUI.enabled											= activeWindow;
		if (GUILayout.Button("Reimport All", GUILayout.ExpandWidth(false)))
		{
			TextureLibrary.ReimportAll();
			StatusBar.PushMessage("All non-raw textures reimported. Raw textures must be reimported one by one.");
		}
		
		GUI.enabled											= activeWindow && m_selectedTexture != null && m_selectedTexture.FilePath != string.Empty;
		if (GUILayout.Button("Remove", GUILayout.ExpandWidth(false)))
		{
			// The selection is cleared so that later frames do not keep the removed asset.
			TextureLibrary.Remove(m_selectedTexture);
			m_selectedTexture								= null;
			m_selectedTextureIndex							= -1;
		}

		GUI.enabled											= activeWindow;
		GUILayout.EndHorizontal();

		// Textures to display.
		TextureAsset[] textures								= TextureLibrary.Textures;

		// General info.
		GUILayout.BeginHorizontal();
		GUILayout.Label("Selected: ", GUILayout.Width(72));
		if (m_selectedTexture != null) GUILayout.Label(m_selectedTexture.Name, GUILayout.ExpandWidth(false));
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Filepath: ", GUILayout.Width(72));
		if (m_selectedTexture != null) GUILayout.Label(m_selectedTexture.FilePath, GUILayout.ExpandWidth(false));
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Bit depth: ", GUILayout.Width(72));
		if (m_selectedTexture != null) GUILayout.Label(m_selectedTexture.IsRaw ? "16" : "8", GUILayout.ExpandWidth(false));
		GUILayout.EndHorizontal();
		
		// Display textures.
		m_scrollPosition									= GUILayout.BeginScrollView(m_scrollPosition, false, true);
		const float thumbnailSize							= 128;
		// Cells are 128 wide plus 4 spacing, and 32 is kept for margins and the scrollbar.
		// Example: a width of 900 gives floor(868/132)=6 columns.
		int columnsToDisplay								= Mathf.FloorToInt((position.width - 32) / (thumbnailSize + 4));
		for (int i = 0; i < textures.Length; i++)
		{
			if (i % columnsToDisplay == 0 || i == 0)
			{
				GUILayout.BeginHorizontal();
			}

			// Matching by reference keeps the index in step with the list each frame. If no entry
			// matches, the index keeps its previous value.
			if (textures[i] == m_selectedTexture && m_selectedTexture != null) m_selectedTextureIndex = i;
				
			// Each cell is 128 by 152: a 128-pixel image area with a 24-pixel name label under it.
			Rect buttonRect									= GUILayoutUtility.GetRect(thumbnailSize, thumbnailSize + 24.0f, GUILayout.ExpandWidth(false), GUILayout.ExpandHeight(false));
			Rect imageRect									= new Rect(
																buttonRect.x,
																buttonRect.y,
																buttonRect.width,
																thumbnailSize);
			Rect labelRect									= new Rect(
																buttonRect.x,
																buttonRect.y + thumbnailSize,
																buttonRect.width,
																24.0f);
			GUIStyle buttonStyle							= m_selectedTextureIndex == i ? m_thumbnailStyleSelected : m_thumbnailStyle;

			GUI.Box(buttonRect, string.Empty, buttonStyle);
			// RAW assets show their preview texture. If there is no texture and the file is not
			// missing, the image area stays empty.
			Texture tex										= textures[i].IsRaw ? textures[i].PreviewTexture : textures[i].Texture;

			if (tex != null)
			{
				GUI.DrawTexture(imageRect, tex, ScaleMode.ScaleToFit);
			}
			else if (textures[i].MissingFile)
			{
					GUI.Label(imageRect, "File not found");
			}

			GUI.Label(labelRect, textures[i].Name, buttonStyle);

			// Any left-button mouse event inside the cell selects it. A double click also calls
			// the callback and closes the browser.
			if (Event.current.isMouse && Event.current.button == 0 && buttonRect.Contains(Event.current.mousePosition))
			{
				m_selectedTexture							= textures[i];
				m_selectedTextureIndex						= i;

				if (Event.current.clickCount == 2)
				{
					Event.current.Use();
					CloseAndSelectCurrent();
				}

				Event.current.Use();
			}

			GUILayout.Space(4);
			
			// A row closes after every full set of columns and after the last texture. With no
			// textures, no row is opened or closed.
			if ((i + 1) % columnsToDisplay == 0 || i == textures.Length - 1)
			{
				GUILayout.EndHorizontal();
			}
		}
		GUILayout.EndScrollView();

		// End display.
		GUILayout.EndArea();

		GUI.enabled											= activeWindow;
		
		// Handle close
		if (GUI.Button(new Rect(position.xMax - 30f, position.y + 10f, 23f, 23f), "x"))
		{
			CloseAndSelectCurrent();
			return;
		}
	}

	/// <summary>
	/// Example: with index 3 the callback receives TextureLibrary.Textures[3]. With -1 it receives
	/// null. Close runs in both cases.
	/// </summary>
	private void CloseAndSelectCurrent()
	{
		if (m_onSelectedCallback != null)
		{
			if (m_selectedTextureIndex > -1)
			{
				m_onSelectedCallback.Invoke(
					TextureLibrary.Textures[m_selectedTextureIndex]);
			}
			else
			{
				m_onSelectedCallback.Invoke(null);
			}
		}

		Close();
	}

	private void ImportTexture(string path)
	{
		if (!string.IsNullOrEmpty(path))
		{
			TextureLibrary.ImportTextureAtPath(path);
			// The new asset is taken to be the last entry of the library after the import.
			m_selectedTexture								= TextureLibrary.Textures[TextureLibrary.Textures.Length - 1];
		}
	}

	private void ReplaceTexture(string path)
	{
		if (!string.IsNullOrEmpty(path))
		{
			// The guid is kept before the replace and used afterwards to find the asset again, as
			// in the reimport path.
			string guid										= m_selectedTexture.Guid;
			TextureLibrary.ReplaceTexture(m_selectedTexture, path);
			m_selectedTexture								= TextureLibrary.GetTextureAssetWithGuid(guid);
		}
	}

	/// <summary>
	/// Starts each new import at 256 by 256 with PC byte order. m_rawAssetToReplace is left as the
	/// caller set it: null from Import, the missing asset from Replace Missing.
	/// </summary>
	private void ImportRawTexture(string path)
	{
		if (!string.IsNullOrEmpty(path))
		{
			m_rawImportPath										= path;
			m_rawImportWidth									= "256";
			m_rawImportHeight									= "256";
			m_rawImportByteOrder								= ByteOrder.PC;
			m_rawImportError									= null;
			m_rawIsReimporting									= false;
			PopupDialog.GetPopup("Import RAW", 400, 250, RawImportDialog);
		}
	}

	/// <summary>
	/// Runs on every GUI pass of the popup, reading and writing the shared m_raw fields.
	/// </summary>
	private void RawImportDialog(Rect position, PopupDialog dialog)
	{
		GUI.skin											= GuiSkinManager.Main;

		// File name.
		string displayedPath								= m_rawImportPath;
		// Example: a 100-character path is shown as "..." followed by its last 92 characters.
		if (displayedPath.Length > 92) displayedPath		= "..." + m_rawImportPath.Substring(m_rawImportPath.Length - 92);
		GUILayout.Label(displayedPath);

		// Width.
		GUILayout.BeginHorizontal();
		GUILayout.Label("Width", GUILayout.Width(160));
		m_rawImportWidth									= ValidateIntString(GUILayout.TextField(m_rawImportWidth));
		GUILayout.EndHorizontal();

		// Height.
		GUILayout.BeginHorizontal();
		GUILayout.Label("Height", GUILayout.Width(160));
		m_rawImportHeight									= ValidateIntString(GUILayout.TextField(m_rawImportHeight));
		GUILayout.EndHorizontal();

		// Byte order.
		GUILayout.BeginHorizontal();
		GUILayout.Label("Byte Order", GUILayout.Width(160));
		// The dropdown index is cast straight to ByteOrder, so the item order must match the
		// enum's numeric values.
		m_rawImportByteOrder								= (ByteOrder)Dropdown((int)m_rawImportByteOrder, ref m_rawImportByteDropdownOpened, new string[] { "IMB PC", "Mac" });
		GUILayout.EndHorizontal();
		
		// Clear error field if any field changed.
		if (m_rawImportError != null && GUI.changed) m_rawImportError = null;

		// Controls.
		GUILayout.BeginVertical();
			GUILayout.FlexibleSpace();
			if (m_rawImportError != null) GUILayout.Label(m_rawImportError);
			GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				if (GUILayout.Button("Cancel", GUILayout.ExpandWidth(false)))
				{
					dialog.Close();
				}

				if (!m_rawIsReimporting)
				{
					if (GUILayout.Button(m_rawAssetToReplace == null ? "Import" : "Replace", GUILayout.ExpandWidth(false)))
					{
						// int.Parse throws on an empty field or a number too large for an int.
						// That exception, like any the library throws, is caught and shown as the
						// size message, and the dialog stays open.
						try
						{
							if (m_rawAssetToReplace == null)
							{
								TextureLibrary.ImportRawTextureAtPath(
									m_rawImportPath,
									int.Parse(m_rawImportWidth),
									int.Parse(m_rawImportHeight),
									m_rawImportByteOrder);
							}
							else
							{
								string guid					= m_rawAssetToReplace.Guid;
								TextureLibrary.ReplaceRawTexture(
									m_rawAssetToReplace,
									m_rawImportPath,
									int.Parse(m_rawImportWidth),
									int.Parse(m_rawImportHeight),
									m_rawImportByteOrder);

								// The asset is found again by its kept guid, and the replace
								// target is cleared so that the next RAW import is a plain import.
								m_selectedTexture			= TextureLibrary.GetTextureAssetWithGuid(guid);
								m_rawAssetToReplace			= null;
							}

							dialog.Close();
						}
						catch
						{
							m_rawImportError			= "Width and/or height don't match the file.";
						}
					}
				}
				else if (GUILayout.Button("Reimport", GUILayout.ExpandWidth(false)))
				{
					try
					{
						string guid					= m_selectedTexture.Guid;
						TextureLibrary.ReimportRaw(
							m_selectedTexture,
							int.Parse(m_rawImportWidth),
							int.Parse(m_rawImportHeight),
							m_rawImportByteOrder);
						dialog.Close();

						// The asset is found again by the guid kept before ReimportRaw, so the
						// selection points at the reimported asset.
						m_selectedTexture			= TextureLibrary.GetTextureAssetWithGuid(guid);
					}
					catch
					{
						m_rawImportError			= "Width and/or height don't match the file.";
					}
				}
			GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}
	#endregion

	#region Internal
	/// <summary>
	/// Keeps only the ASCII digits 0 to 9. Example: "12a3" becomes "123" and "-5" becomes "5". Text
	/// with no digits becomes empty, which int.Parse later rejects.
	/// </summary>
	private string ValidateIntString(string data)
	{
		string returnString = string.Empty;

		for(int i = 0; i < data.Length; i++)
		{
			if(data[i] < '0' || data[i] > '9') continue;

			returnString += data[i];
		}

		return returnString;
	}

	/// <summary>
	/// The button toggles the list. Each item i is placed (i+1) button heights below the button and
	/// drawn only on Repaint. A left mouse-down on an item returns its index and closes the list.
	/// With no such click, the passed index comes back unchanged, and it must be a valid index into
	/// items.
	/// </summary>
	private int Dropdown(int selected, ref bool opened, string[] items, params GUILayoutOption[] guiOptions)
	{
		Rect rect									= GUILayoutUtility.GetRect(new GUIContent(items[selected]), GUI.skin.FindStyle("DropdownButton"));

		if (GUI.Button(rect, items[selected], GUI.skin.FindStyle("DropdownButton"))) // It needs to render in OnGUI calls
		{
			opened									= !opened;
		}

		if (opened)
		{
			for (int i = 0; i < items.Length; i++)
			{
				Rect itemRect						= new Rect(rect.x, rect.y + rect.height + rect.height * i, rect.width, rect.height);
				
				if (Event.current.type == EventType.Repaint) // Outside of the ui rendering it sometimes messes up the gui state, so needs to render only in Repaint calls.
				{
					GUI.Box(itemRect, items[i], i == selected ? GUI.skin.FindStyle("DropdownListSelected") : GUI.skin.FindStyle("DropdownList"));
				}

				if (Event.current.type == EventType.MouseDown && Event.current.button == 0 && itemRect.Contains(Event.current.mousePosition))
				{
					selected							= i;
					opened								= false;
				}
			}
		}

		return selected;
	}
	#endregion
}
