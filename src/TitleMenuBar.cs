/*
 * Draws the application's top menu bar on every GUI pass. It shows four dropdowns for file, edit,
 * window and help actions, a trial notice with a purchase button, an update button, a fullscreen
 * exit button and the current scene path. Each dropdown is described by parallel arrays of labels,
 * hotkey texts and enabled flags, and their indices match the cases of the callback passed to
 * DropdownList. All DropdownList calls share m_menuOpen and m_selectedMenu, so only one list is
 * open at a time, and while a list is open, hovering another menu button switches to that menu.
 * GUI.enabled follows whether the main window is active, so the menus do nothing while another
 * window has focus.
 */
using UnityEngine;
using System.Linq;
using System;

public class TitleMenuBar : MonoBehaviour {
	/// <summary>
	/// Only used to build the hotkey texts shown beside menu items; no keys are bound here.
	/// </summary>
	private static string ActionKey { get { return "Ctrl"; } }

	/// <summary>
	/// Item order must match the case numbers in the File callback in OnGUI, and the hotkey and
	/// flag at the same index.
	/// </summary>
	private string[] fileMenuItems = new string[] { "New", "Save", "Save As", "Open", "Quit" };
	private string[] fileMenuHotkeys = new string[] { ActionKey + "+N", ActionKey + "+S", ActionKey + "+Shift+S", ActionKey + "+O", ActionKey + "+Q" };
	private bool[] fileEnabled = new bool[] { true, true, true, true, true };

	/// <summary>
	/// Entry 0 is rewritten on every pass so that it names the latest undo step.
	/// </summary>
	private string[] editItems = new string[] { "Undo", "Duplicate" };
	private string[] editHotkeys = new string[] { ActionKey + "+Z", ActionKey + "+D" };
	private bool[] editEnabled = new bool[] { true, true };

	private string[] windowItems = new string[] { "Scene Objects", "Inspector", "Texture Browser", "Output Textures", "Settings" };

	private string[] helpItems = new string[] { "About", "Documentation", "Check for updates", "Manage License", "Support" };

	/// <summary>
	/// Shared by every DropdownList call: whether any list is open, and the button text of the menu
	/// that is open.
	/// </summary>
	private bool m_menuOpen=false;
	private string m_selectedMenu;
	
	void OnGUI() {
		// Set the correct enabled state:
		if (FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.Main) {
			GUI.enabled = true;
		} else {
			GUI.enabled = false;
		}

		// A lower depth draws on top, which keeps the bar and its open lists above GUI drawn with
		// a higher depth.
		GUI.depth = -25;
		
		GUI.skin = GuiSkinManager.Main;
		
		GUI.Box(FlowApplication.LayoutManager.TitleMenuPosition, string.Empty, "TitleBackground");
		
		GUILayout.BeginHorizontal();
		// Escape closes any open list before the menus are drawn in this pass.
		if (Event.current.keyCode == KeyCode.Escape) {
			m_menuOpen = false;	
		}
		DropdownList("File", fileMenuItems, fileMenuHotkeys, fileEnabled, delegate(int selectedIndex) {
			switch (selectedIndex) {
			case 0: FlowApplication.NewScene(); break;
			case 1: FlowApplication.SaveScene(); break;
			case 2: FlowApplication.SaveSceneAs(); break;
			case 3: FlowApplication.LoadScene(); break;
			case 4: FlowApplication.Quit(); break;
			}
		});

		// Recomputed on every pass so the Undo item names the step it would revert, and is
		// disabled when the stack is empty, because UndoLast expects a non-empty stack.
		if (UndoManager.CanUndo) {
			editItems[0] = "Undo " + UndoManager.LastUndoDescription;
			editEnabled[0] = true;
		} else {
			editItems[0] = "Undo";
			editEnabled[0] = false;
		}

		// Duplicate is offered only while at least one object is selected.
		if (RuntimeObjectSelection.SelectedObjects.Length > 0) {
			editEnabled[1] = true;
		} else {
			editEnabled[1] = false;
		}

		DropdownList("Edit", editItems, editHotkeys, editEnabled, delegate(int selectedIndex) {
			switch (selectedIndex) {
			case 0: UndoManager.UndoLast(); break;
			case 1: RuntimeObjectSelection.DuplicateSelection(); break;
			}
		});

		DropdownList("Window", windowItems, null, null, delegate(int selectedIndex) {
			switch (selectedIndex) {
			case 0: FlowApplication.Outliner.Open = true; break;
			case 1: FlowApplication.Inspector.Open = true; break;
			case 2: TextureBrowser.Open(); break;
			case 3: FlowApplication.OutputTextureViewer.Display(); break;
			case 4: SettingsWindow.Display(); break;
			}
		});

		DropdownList("Help", helpItems, null, null, delegate(int selectedIndex) {
			switch (selectedIndex) {
			case 0:
				PopupDialog.GetPopup("About", 400, 200, delegate(Rect position, PopupDialog dialog) {
					GUILayout.Label("Flowmap Generator");
					GUILayout.Label("Version: " + FlowApplication.CurrentVersion.ToString());
					GUILayout.Label("Licensed to: " + FlowApplication.LicenseManager.LicensedUser);
					GUILayout.Label("Serial: " + FlowApplication.LicenseManager.LicensedSerial);

					GUILayout.FlexibleSpace();
					GUILayout.Label("(c) 2013 Torrelio Games");

					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
					if (GUILayout.Button("Close")) {
						dialog.Close();
					}
					GUILayout.EndHorizontal();
				});
				break;
			case 1: Application.OpenURL("http://www.toolvendor.example/products/flowmap-generator/documentation/"); break;
			case 2: FlowApplication.CheckForLatestVersion(false); break;
			case 3: FlowApplication.LicenseManager.ManageLicense(); break;
			case 4: Application.OpenURL("http://www.toolvendor.example/products/flowmap-generator/support/"); break;
			}
		});

		// The trial notice is drawn enabled whichever window is active.
		GUI.enabled = true;

		if (FlowApplication.IsTrial) {
			// Shown only while the days left are zero or more; the suffix gives "day" for 1 and
			// "days" otherwise, e.g. "Trial: 0 days left".
			if (FlowApplication.LicenseManager.GetTrialDaysLeft() > -1) {
				GUILayout.Label("Trial: " + FlowApplication.LicenseManager.GetTrialDaysLeft() + " day" + (FlowApplication.LicenseManager.GetTrialDaysLeft() != 1 ? "s" : string.Empty) + " left", "TitleMenuLabel", GUILayout.ExpandWidth(false));
				if (GUILayout.Button("Buy Now", "TitleMenuButtonUpdate")) {
					Application.OpenURL(FlowApplication.LicenseManager.PurchaseUrl);
				}
			}
		}
		
		if (FlowApplication.UpdateAvailable) {
			// Set the correct enabled state:
			GUI.enabled = (FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.Main) || (FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.PopupDialog);
			
			// Unlike the menus, this button also stays usable while a popup dialog is the active
			// window.
			if (GUILayout.Button("Update Available", "TitleMenuButtonUpdate")) {
				// Open the update dialog:
				FlowApplication.CheckForLatestVersion(false);
			}
		}
		
		// Set the correct enabled state:
		if (FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.Main) {
			GUI.enabled = true;
		} else {
			GUI.enabled = false;
		}
		
		if (Screen.fullScreen) {
			if (GUILayout.Button("Exit Fullscreen")) {
				Screen.fullScreen = false;
			}
		}

		
		GUILayout.Space(12);
		GUILayout.FlexibleSpace();
		
		// The title is the scene path, or "untitled" when no path is set, with "*" appended while
		// changes are unsaved.
		string labelString = (FlowApplication.LoadedScenePath == string.Empty ? "untitled" : FlowApplication.LoadedScenePath) + (FlowApplication.SceneSaved ? string.Empty : "*");
		
		Rect labelRect = GUILayoutUtility.GetRect(new GUIContent(labelString), "TitleMenuLabel", GUILayout.MaxHeight(23));
		// Stretches the label to end 8 pixels from the screen's right edge.
		labelRect.xMax = Screen.width - 8;
		
		string labelText = labelString;
		
		// Allows about one character per 7 pixels, never fewer than 16: a 280-pixel label allows
		// 40 characters, and a 70-pixel one still allows 16.
		int maxLabelChars = Math.Max(16, (int)(labelRect.width / 7));

		// Too-long paths keep their last characters after a leading "...", so the end of the path
		// stays visible.
		if (labelText.Length > maxLabelChars) {
			labelText = "..." + labelText.Substring(labelText.Length - maxLabelChars, maxLabelChars);
		}
		
		GUI.Label(labelRect, labelText, "TitleMenuLabel");

		GUILayout.FlexibleSpace();
		
		GUILayout.EndHorizontal();
		
		// While a list is open the scroll wheel event is used, so GUI code that handles it
		// afterwards sees it as consumed.
		if (m_menuOpen) {
			if (Event.current.type == EventType.ScrollWheel) {
				Event.current.Use();
			}
		}
	}

	public delegate void DropdownCallback(int selectedIndex);

	/// <summary>
	/// Draws one menu button and, when it is the open menu, its list; the callback gets the index
	/// of the item released on, but only if that item is enabled. Null hotkeys or enabledItems mean
	/// no hotkey texts and every item enabled; non-null arrays need at least items.Length entries.
	/// </summary>
	public void DropdownList(string buttonText, string[] items, string[] hotkeys, bool[] enabledItems, DropdownCallback callback) {
		Rect buttonRect = GUILayoutUtility.GetRect(new GUIContent(buttonText), "TitleMenuButton", GUILayout.ExpandWidth(false));
		
		GUI.SetNextControlName(buttonText);

		// Clicking toggles the shared open flag and makes this the selected menu.
		if (GUI.Button(buttonRect, buttonText, (m_selectedMenu == buttonText && m_menuOpen) ? "TitleMenuButtonSelected" : "TitleMenuButton")) {
			m_menuOpen = !m_menuOpen;
			m_selectedMenu = buttonText;
		}

		if (m_menuOpen) {
			// While any list is open, hovering this button makes it the selected menu, so the open
			// list follows the mouse across the bar.
			if (buttonRect.Contains(Event.current.mousePosition)) {
				m_selectedMenu = buttonText;
			}
		}
		
		if (m_menuOpen && m_selectedMenu == buttonText) {
			int itemHeight = 24;

			// Width fits the longest label at 8 pixels per character plus 64, with 160 as the
			// minimum: "Check for updates" (17 characters) gives 200.
			int maxCharLength = Enumerable.First(items.OrderByDescending(i => i.Length)).Length;
			float width = Mathf.Max(20 * 8, maxCharLength * 8 + 64);
			
			// The list rect starts 2 pixels above the items, overlapping the button's bottom edge;
			// it is used for the shadow and for the outside-click test.
			Rect dropdownRect = new Rect(buttonRect.x, buttonRect.y + buttonRect.height-2, width, items.Length * itemHeight);
			GUI.Box(new Rect(dropdownRect.x - 6, dropdownRect.y-1, dropdownRect.width+12, dropdownRect.height+7), string.Empty, "TitleMenuShadow");

			for (int i = 0; i < items.Length; i++) {
				Rect itemRect = new Rect(buttonRect.x, buttonRect.y + buttonRect.height +i * itemHeight, width, itemHeight);

				// Using the MouseDown over an item keeps the outside-click test below from closing
				// the list; the item is chosen on MouseUp.
				if (Event.current.type == EventType.MouseDown) {
					if (itemRect.Contains(Event.current.mousePosition)) {
						Event.current.Use();
					}
				}
				if (Event.current.type == EventType.MouseUp) {
					if (itemRect.Contains(Event.current.mousePosition)) {
						// A release on a disabled item is consumed but leaves the list open.
						if (enabledItems == null || enabledItems[i]) {
							callback(i);
							m_menuOpen = false;
							m_selectedMenu = string.Empty;
						}
						Event.current.Use();
					}
				}
				
				GUI.Box(itemRect, string.Empty, enabledItems == null || enabledItems[i] ? GUI.skin.FindStyle("FileMenu") : GUI.skin.FindStyle("FileMenuDisabled"));
				
				GUI.enabled = enabledItems == null || enabledItems[i];

				GUI.Label(itemRect, items[i], GUI.skin.FindStyle("FileMenuLabel"));

				if (hotkeys != null) {
					GUI.Label(itemRect, hotkeys[i], GUI.skin.FindStyle("FileMenuHotkey"));
				}
				
				// Restores the bar's enabled state after each item's own setting.
				GUI.enabled = FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.Main;
			}

			// A press anywhere outside the list closes it and is used, so controls drawn later in
			// this pass don't receive it.
			if (Event.current.type == EventType.MouseDown) {
				if (!dropdownRect.Contains(Event.current.mousePosition)) {
					m_menuOpen = false;
					m_selectedMenu = string.Empty;
					Event.current.Use();
				}
			}
		}
	}
}
