/*
 * Draws the right-hand panel that edits whichever object is selected, and offers static field
 * helpers that the object's DrawInspectorGUI calls while OnGUI draws the panel. OnGUI resets a
 * shared control counter before each draw, so each numeric field gets a number matching its place
 * in the draw order; a field being typed into keeps its text in shared static state under that
 * number until focus leaves it. Dropdowns store their open id and item boxes in shared state,
 * which OnGUI hit-tests before the object draws and paints afterwards so they sit on top. A helper
 * that sees a changed value pushes an undo command that restores the selected object's serialized
 * state, captured before the helper returns the new value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class Inspector : MonoBehaviour
{
	private static Inspector _instance = null;
	/// <summary>
	/// Finds the GameObject named "Inspector" on first use and caches its component; the
	/// `!_instance` check uses Unity's overloaded bool, so a destroyed component is looked up
	/// again.
	/// </summary>
	private static Inspector Instance
	{
		get
		{
			if (!_instance)
			{
				_instance = GameObject.Find("Inspector").GetComponent<Inspector>();
			}
			return _instance;
		}
	}

	public static void PushUndoState(string description)
	{
		Instance.PushUndo(description);
	}

	[SerializeField] private bool m_open = true;
	public bool Open
	{
		get { return m_open; }
		set { m_open = value; }
	}

	/// <summary>
	/// The text being typed into one numeric field, and that field's control number. A value of -1
	/// means no field is mid-edit, and because both are static only one field can be mid-edit at a
	/// time.
	/// </summary>
	private static string editingTempValue = string.Empty;
	private static int editingControl = -1;

	/// <summary>
	/// Id of the open dropdown, or empty when none is open; ids come from m_dropdownListIndex in
	/// draw order.
	/// </summary>
	private static string openDropdownList = string.Empty;
	private static int dropdownSelected = 0;
	private static bool dropdownPickedSelection = false;
	private static bool displayDropdownAbove = false;
	private static Rect dropdownButtonPosition;
	
	/// <summary>
	/// Label and rectangle of each item in the open dropdown. DropdownList fills it when the list
	/// opens, and OnGUI rewrites the positions and styles on each pass.
	/// </summary>
	private List<DropdownListInfo> m_openDropdownBoxes = new List<DropdownListInfo>();
	/// <summary>
	/// Counts OnGUI passes since a dropdown opened or closed. Items are painted only once this
	/// exceeds 2, after the button position has been captured on a Repaint.
	/// </summary>
	private static int updatedDropdownPositions = 0;

	private static InspectableObject lastInspected = null;


	private static int controlID = 0;

	private Vector2 m_scrollviewPosition;
	private float m_tooltipChangeTime = 0.0f;
	private bool m_tooltipOff = true;

	/// <summary>
	/// Set to -1 before each draw and post-incremented by each dropdown, so the first dropdown's id
	/// is "-1", the next "0", and so on.
	/// </summary>
	private int m_dropdownListIndex = 0;

	private static float tooltipDelay = 0.5f;

	private static float editorLabelWidth = 150.0f;

	private GUIStyle m_horizontalScrollbarStyle;
	private Rect m_tooltipRect;




	public struct DropdownListInfo
	{
		public Rect position;
		public string label;
		public GUIStyle style;

		public DropdownListInfo(Rect position, string label)
		{
			this.position = position;
			this.label = label;

			// Placeholder style; OnGUI replaces it with "DropdownList" or "DropdownListSelected"
			// before the items are painted.
			this.style = GUI.skin.label;
		}
	}

	private void Update()
	{
		// A left click anywhere outside the panel drops any half-typed number, closes the open
		// dropdown and moves focus to the hidden button.
		if (Input.GetMouseButtonDown(0))
		{
			// Input.mousePosition has its origin at the bottom left, but the GUI rectangle uses
			// the top left, so y is flipped: on a 1080-high screen, mouse y 1000 becomes 80.
			if (!FlowApplication.LayoutManager.InspectorPosition.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
			{
				editingControl = -1;
				editingTempValue = string.Empty;
				openDropdownList = string.Empty;
				GUI.FocusControl("NullFocus");
			}
		}
	}
	
	private void OnGUI()
	{
		GUI.skin = GuiSkinManager.Main;
	
		bool active = true;
		// While a browser or dialog holds input, every control in this panel is drawn disabled and
		// tooltips are suppressed.
		if (FlowApplication.LayoutManager.ActiveWindow != LayoutManager.ActiveWindowTypes.Main)
		{
			active = false;
			GUI.enabled = false;
		}

		// When collapsed, InspectorWidth is 12, so the whole thin strip acts as one button that
		// reopens the panel.
		if (!m_open)
		{
			if (GUI.Button(FlowApplication.LayoutManager.InspectorPosition, new GUIContent(string.Empty, FlowApplication.LayoutManager.collapsibleArrowLeft), "CollapsibleSection"))
			{
				m_open = true;
			}
			return;
		}

		GUILayout.BeginArea(FlowApplication.LayoutManager.InspectorPosition, "Inspector", "SectionHeader");
		// This zero-size, off-screen button is the focus target used to clear keyboard focus.
		// Moving focus here makes a mid-edit numeric field see that it lost focus, and it then
		// commits its text.
		GUI.SetNextControlName("NullFocus");
		GUI.Button(new Rect(-10000, -10000, 0, 0), string.Empty);

		
		Event e = Event.current;
		// Enter or keypad Enter commits a numeric edit by moving focus to the hidden button.
		if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
		{
			GUI.FocusControl("NullFocus");
		}

		// A zero-size style hides the horizontal scrollbar while keeping the vertical one.
		m_horizontalScrollbarStyle = new GUIStyle(GUI.skin.horizontalScrollbar);
		m_horizontalScrollbarStyle.fixedHeight = m_horizontalScrollbarStyle.fixedWidth = 0.0f;

		m_scrollviewPosition = GUILayout.BeginScrollView(m_scrollviewPosition, false, false, m_horizontalScrollbarStyle, GUI.skin.verticalScrollbar);

		if (RuntimeObjectSelection.ActiveObject)
		{			
			SelectableObject obj = RuntimeObjectSelection.ActiveObject;

			InspectableObject inspected = obj.GetComponent<InspectableObject>();

			// A new selection drops edit and dropdown state that belonged to the old object.
			if (lastInspected != inspected)
			{
				OnChangeSelection(obj);
			}
			lastInspected = inspected;

			// Drawn with an empty label, so the name field takes the full row. It appears even
			// when the object has no InspectableObject.
			obj.name = EditorTextField(string.Empty, string.Empty, obj.name);

			if (inspected)
			{				
				// Runs before DrawInspectorGUI so that a click on a list item is consumed by
				// Event.Use before the controls drawn beneath it can see the MouseDown.
				if (openDropdownList != string.Empty)
				{
					float dropDownBoxesHeight = 24 * m_openDropdownBoxes.Count;
					if (Event.current.type == EventType.Repaint)
					{
						// The list's bottom edge in scroll-content space is converted to screen y
						// by adding the panel top and fixed offsets and subtracting the scroll
						// offset. If it would fall within 8 px of the screen bottom, the list
						// opens above the button. With 5 items, the list bottom is the button y
						// plus 24 plus 120.
						float height = dropdownButtonPosition.y + 24.0f + 24 * m_openDropdownBoxes.Count;

						float screenPosition = FlowApplication.LayoutManager.InspectorPosition.y + 12.0f + 24.0f + height - m_scrollviewPosition.y;
						if (screenPosition > Screen.height - 8)
						{
							displayDropdownAbove = true;
						}
						else
						{
							displayDropdownAbove = false;
						}
					}

					// List elements are struct copies and cannot be changed in place, so edited
					// copies go into an array that replaces the list contents afterwards.
					DropdownListInfo[] dropdownBoxes = m_openDropdownBoxes.ToArray();
					for (int i = 0; i < m_openDropdownBoxes.Count; i++)
					{
						// Item i sits 24*(i+1) below the button top. When the list is flipped, the
						// total height plus 24 is subtracted: with 3 items, item 0 moves to the
						// button y minus 72, so the list ends at the button's top edge.
						Rect rect = new Rect(dropdownButtonPosition.x, dropdownButtonPosition.y + 24.0f + i * 24, dropdownButtonPosition.width, 24);

						if (displayDropdownAbove)
						{
							rect.y -= dropDownBoxesHeight + 24.0f;
						}

						bool contains = rect.Contains(Event.current.mousePosition);

						if (contains)
						{
							// A single click records the item index and raises a flag.
							// DropdownList applies the choice when it draws the dropdown whose id
							// is open.
							if (Event.current.type == EventType.MouseDown && Event.current.clickCount == 1)
							{
								dropdownSelected = i;
								dropdownPickedSelection = true;
								Event.current.Use();
							}
						}

						dropdownBoxes[i] = m_openDropdownBoxes[i];
						dropdownBoxes[i].position = rect;

						if (i == dropdownSelected)
						{
							dropdownBoxes[i].style = GUI.skin.FindStyle("DropdownListSelected");
						}
						else
						{
							dropdownBoxes[i].style = GUI.skin.FindStyle("DropdownList");
						}						
					}
					m_openDropdownBoxes.Clear();
					m_openDropdownBoxes.AddRange(dropdownBoxes);
					updatedDropdownPositions++;

					// When the mouse is clicked outside of the selection
					Rect groupRect = new Rect(dropdownButtonPosition.x, dropdownButtonPosition.y + 24.0f,
						dropdownButtonPosition.width, 24 * m_openDropdownBoxes.Count);

					if (displayDropdownAbove)
					{
						groupRect.y -= dropDownBoxesHeight + 24.0f;
					}

					if (Event.current.isMouse)
					{
						if (Event.current.button == 0)
						{
							if (!groupRect.Contains(Event.current.mousePosition))
							{
								openDropdownList = string.Empty;
							}
						}
					}
				}

				m_dropdownListIndex = -1;

				controlID = 0; // resets controll ID every frame

				inspected.DrawInspectorGUI();

				// Painted after DrawInspectorGUI so the boxes cover the controls drawn below the
				// button. The tooltip text "null" is ignored by the tooltip code further down.
				if (openDropdownList != string.Empty)
				{
					if (Event.current.type == EventType.Repaint)
					{
						if (updatedDropdownPositions > 2)
						{
							foreach (var dropDownBox in m_openDropdownBoxes)
							{
								GUI.Box(dropDownBox.position, new GUIContent(dropDownBox.label, "null"), dropDownBox.style);
							}
						}
					}
				}
			}
		}
		else
		{
			if (lastInspected != null)
			{
				OnChangeSelection(null);
			}
			lastInspected = null;
		}
		GUILayout.EndScrollView();

		GUILayout.EndArea();

		if (e.type == EventType.Repaint)
		{
			if (active && FlowApplication.Focused)
			{
				// A tooltip appears only after it has been present for tooltipDelay (0.5 s) of
				// Repaints. Its start time resets whenever no tooltip is present.
				if (GUI.tooltip != string.Empty && GUI.tooltip != "null")
				{
					if (m_tooltipOff)
					{
						m_tooltipChangeTime = Time.time;
						m_tooltipOff = false;
					}
					
					if (Time.time - m_tooltipChangeTime >= tooltipDelay)
					{	
						GUIStyle tooltipStyle = GUI.skin.FindStyle("Tooltip");

						float tooltipWidth = tooltipStyle.CalcSize(new GUIContent(GUI.tooltip)).x;
						float tooltipHeight = tooltipStyle.CalcHeight(new GUIContent(GUI.tooltip), tooltipWidth);
						// The tooltip is centred on the cursor horizontally, clamped to the right
						// edge, and placed 14 px below the cursor. If that would reach within 12
						// px of the bottom, it ends at the cursor instead. Example: height 40,
						// screen 1000, cursor GUI y 970 gives 40+970 > 988, so y = 1000-40-30 =
						// 930.
						float tooltipPositionX = Mathf.Min(Screen.width - tooltipWidth, Input.mousePosition.x - (tooltipWidth/2));
						float tooltipPositionY = 0;
						if (tooltipHeight + (Screen.height - Input.mousePosition.y) > Screen.height - 12)
						{
							tooltipPositionY = Screen.height - tooltipHeight - Input.mousePosition.y;
						}
						else
						{
							tooltipPositionY = Screen.height - Input.mousePosition.y + 14;
						}
						
						m_tooltipRect = new Rect(tooltipPositionX, tooltipPositionY, tooltipWidth, tooltipHeight);

						GUI.Box(m_tooltipRect, GUI.tooltip, "Tooltip");
					}
				}
				else
				{
					m_tooltipOff = true;
				}
			}
		}

		// Drawn after EndArea, so the close button is positioned in screen coordinates at the
		// panel's top right.
		if (GUI.Button(new Rect(FlowApplication.LayoutManager.InspectorPosition.xMax - 23,
			FlowApplication.LayoutManager.InspectorPosition.y, 23, 23), "x"))
		{
			m_open = false;
		}
	}
	
	private void PushUndo()
	{
		PushUndo("Edited " + RuntimeObjectSelection.ActiveObject.name);
	}

	/// <summary>
	/// Snapshots the selected object's serialized data; the undo command deserializes that snapshot
	/// back into the same object.
	/// </summary>
	private void PushUndo(string description)
	{
		SerializableObject previousObject = RuntimeObjectSelection.ActiveObject.GetComponent<SerializableObject>();

		SerializableObjectData previousState = previousObject.GetSerializedData();

		UndoManager.PushUndo(new UndoCommand(() => {
			previousObject.Deserialize(previousState);
		}, description));
	}
	
	private void OnChangeSelection(SelectableObject target)
	{
		editingControl = -1;
		editingTempValue = string.Empty;
		openDropdownList = string.Empty;

		GUI.FocusControl("NullFocus");

		lastInspected = null;
	}

	public static float EditorFloatField(string label, float floatValue)
	{		
		return EditorFloatField(label, string.Empty, floatValue, false);
	}

	public static float EditorFloatField(string label, string tooltip, float floatValue)
	{
		return EditorFloatField(label, tooltip, floatValue, false);
	}

	/// <summary>
	/// While a field is mid-edit it shows editingTempValue instead of the stored value. The typed
	/// text is parsed and returned only when focus moves away; until then the caller gets its value
	/// back unchanged.
	/// </summary>
	public static float EditorFloatField(string label, string tooltip, float floatValue, bool multiplePerLine)
	{
		controlID++;

		float prevValue = floatValue;

		if (!multiplePerLine)
		{
			GUILayout.BeginHorizontal();
		}
		
		GUI.SetNextControlName("Float " + controlID);
		GUILayout.Label(new GUIContent(label, tooltip), multiplePerLine ? GUILayout.ExpandWidth(false) : GUILayout.Width(editorLabelWidth));

		if (editingControl == controlID)
		{
			if (GUI.GetNameOfFocusedControl() != "Float " + controlID)
			{
				// Text emptied by the user commits as 0.
				if (editingTempValue.Length == 0)
				{
					editingTempValue = "0";
				}

				try
				{
					string floatInput = editingTempValue.Replace(',', '.');
					floatValue = Convert.ToSingle(floatInput, CultureInfo.InvariantCulture.NumberFormat);
					editingControl = -1;
					editingTempValue = string.Empty;
				}
				catch
				{
					editingControl = -1;
					editingTempValue = string.Empty;
				}
			}
		}

		GUI.SetNextControlName("Float " + controlID);
		string newFloatStr = GUILayout.TextField(editingControl == controlID ? editingTempValue : floatValue.ToString("f3", CultureInfo.InvariantCulture.NumberFormat), GUILayout.Width(64));

		if (!multiplePerLine)
		{
			GUILayout.EndHorizontal();
		}

		// GUI.changed may already be true from an earlier control, so the text is also compared
		// with the formatted value before an edit starts.
		if (GUI.changed)
		{
			if (newFloatStr != floatValue.ToString("f3", CultureInfo.InvariantCulture.NumberFormat))
			{
				bool isDecimalPoint = false;
				string str = string.Empty;
				// Keeps a leading minus, the first decimal separator and the digits. For example,
				// "1a2,5.3" becomes "12,53", which commits as 12.53 once ',' is replaced by '.'.
				for (int i = 0; i < newFloatStr.Length; i++)
				{
					char c = newFloatStr[i];
					if (c == '-')
					{
						if (i == 0)
						{
							str += c;
						}
					}
					else if (c == ',' || c == '.')
					{
						if (!isDecimalPoint)
						{
							isDecimalPoint = true;
							str += c;
						}
					}
					else if (c >= '0' && c <= '9')
					{
						str += c;
					}					
				}
				editingTempValue = str;
				editingControl = controlID;
			}
		}

		
		// Both values are truncated to thousandths to match the "f3" display. Differences below
		// that push no undo: 2.71828 shows as "2.718", parses back as 2.718, and both checks give
		// 2.718.
		float prevCheck = Mathf.Floor(prevValue * 1000.0f) / 1000.0f;
		float floatCheck = Mathf.Floor(floatValue * 1000.0f) / 1000.0f;
		if (editingControl == controlID)
		{
			if (prevValue != floatValue && !InteractTools.EditingScene)
			{ // if has been changed

				if (prevCheck != floatCheck)
				{	
					Instance.PushUndo();
				}
			}
			// While InteractTools.EditingScene is set, the incoming value is returned, so the
			// field cannot override it.
			return InteractTools.EditingScene ? prevValue : floatValue;
		}

		// When not editing, the text is the "f3" form of the value, so the returned value is
		// rounded to three decimals.
		floatValue = float.Parse(newFloatStr, CultureInfo.InvariantCulture.NumberFormat);

		if (prevValue != floatValue && !InteractTools.EditingScene)
		{ // if has been changed

			if (prevCheck != floatCheck)
			{
				Instance.PushUndo();
			}
		}

		return InteractTools.EditingScene ? prevValue : floatValue;
	}

	public static int EditorIntField(string label, string tooltip, int intValue)
	{
		return EditorIntField(label, tooltip, intValue, true);		
	}

	/// <summary>
	/// Works like the float field but accepts only a leading minus and digits, and the control name
	/// is "Int " plus the number. The label has a fixed width even when horizontalGroup is false.
	/// </summary>
	public static int EditorIntField(string label, string tooltip, int intValue, bool horizontalGroup)
	{
		controlID++;

		int prevValue = intValue;
		if (horizontalGroup)
		{
			GUILayout.BeginHorizontal();
		}
		GUILayout.Label(new GUIContent(label, tooltip), GUILayout.Width(editorLabelWidth));

		if (editingControl == controlID)
		{
			if (GUI.GetNameOfFocusedControl() != "Int " + controlID)
			{
				if (editingTempValue.Length == 0)
				{
					editingTempValue = "0";
				}
				try
				{
					intValue = Convert.ToInt32(editingTempValue, CultureInfo.InvariantCulture.NumberFormat);
					editingControl = -1;
					editingTempValue = string.Empty;
				}
				catch
				{
					editingControl = -1;
					editingTempValue = string.Empty;
				}
			}
		}

		GUI.SetNextControlName("Int " + controlID);
		string newIntStr = GUILayout.TextField(editingControl == controlID ? editingTempValue : intValue.ToString(), GUILayout.Width(64));

		if (horizontalGroup)
		{
			GUILayout.EndHorizontal();
		}

		if (GUI.changed)
		{
			// Starts an edit for this field when no field is editing or this one already is.
			if (editingControl == -1 || editingControl == controlID)
			{
				string str = string.Empty;
				for (int i = 0; i < newIntStr.Length; i++)
				{
					char c = newIntStr[i];
					if (c == '-')
					{
						if (i == 0)
						{
							str += c;
						}
					}
					else if (c >= '0' && c <= '9')
					{
						str += c;
					}
				}
				editingTempValue = str;
				editingControl = controlID;
			}
		}

		if (editingControl == controlID)
		{
			return intValue;
		}

		// Parses the displayed text back, which when not editing is just the incoming value's
		// string form.
		intValue = Convert.ToInt32(newIntStr, CultureInfo.InvariantCulture.NumberFormat);

		if (prevValue != intValue && !InteractTools.EditingScene)
		{
			Instance.PushUndo();
		}

		return intValue;
	}

	public static Vector2 EditorVector2Field(string label, string tooltip, Vector2 vector2Value)
	{
		Vector2 prevVector = vector2Value;

		GUILayout.Label(new GUIContent(label, tooltip), GUILayout.Width(editorLabelWidth));

		GUILayout.BeginHorizontal();
		GUILayout.Space(12.0f);

		// The undo pushes from both sub-fields and from this method fall between StartGroupedUndo
		// and EndGroupedUndo.
		UndoManager.StartGroupedUndo("Edited " + RuntimeObjectSelection.ActiveObject.name);

		vector2Value.x = EditorFloatField("X", string.Empty, vector2Value.x, true);
		vector2Value.y = EditorFloatField("Y", string.Empty, vector2Value.y, true);
		GUILayout.EndHorizontal();

		if (prevVector != vector2Value && !InteractTools.EditingScene)
		{
			Instance.PushUndo();
		}

		UndoManager.EndGroupedUndo();

		return vector2Value;
	}

	public static Enum EditorEnumDropdown(Enum selected, string label, string tooltip)
	{
		Enum prevEnum = selected;

		GUILayout.BeginHorizontal();

		int selectedIndex = -1;
		// Options follow Enum.GetValues order, and the current value's index is found by comparing
		// names.
		Array enumValues = Enum.GetValues(selected.GetType());
		string[] enumOptions = new string[enumValues.Length];
		for (int i = 0; i < enumOptions.Length; i++)
		{
			enumOptions[i] = enumValues.GetValue(i).ToString();
			if ((enumValues.GetValue(i) as Enum).ToString() == selected.ToString())
			{
				selectedIndex = i;
			}
		}	

		GUILayout.Label(new GUIContent(label, tooltip), GUILayout.Width(editorLabelWidth));
		selectedIndex = DropdownList(enumOptions, selectedIndex, (Instance.m_dropdownListIndex++).ToString());
		selected = enumValues.GetValue(selectedIndex) as Enum;

		GUILayout.EndHorizontal();

		if (prevEnum.ToString() != selected.ToString())
		{
			Instance.PushUndo();
		}

		return selected;
	}

	public static int EditorIntDropdown(int selected, string label, string tooltip, string[] items)
	{
		int prevIndex = selected;

		GUILayout.BeginHorizontal();

		GUILayout.Label(new GUIContent(label, tooltip), GUILayout.Width(editorLabelWidth));
		
		// Here selected is an index into items, not an item value.
		selected = DropdownList(items, selected, (Instance.m_dropdownListIndex++).ToString());

		GUILayout.EndHorizontal();

		if (prevIndex != selected)
		{
			Instance.PushUndo();
		}

		return selected;
	}

	private static int DropdownList(string[] items, int selected, string id)
	{
		// The initial item width is the panel width less the label width and 38 px; OnGUI later
		// replaces it with the captured button width.
		float width = FlowApplication.LayoutManager.InspectorWidth - editorLabelWidth - 38.0f;
		Rect rect = GUILayoutUtility.GetRect(new GUIContent(string.Empty), GUI.skin.button, GUILayout.ExpandWidth(true));

		if (openDropdownList == id)
		{			
			// Layout rectangles are final only during Repaint, so the button position used by
			// OnGUI is captured only then.
			if (Event.current.type == EventType.Repaint)
			{
				dropdownButtonPosition = rect;
			}
		}
		
		GUI.SetNextControlName(id);
		// Clicking the button toggles the list. Opening it rebuilds the item boxes 24 px apart
		// below the button and resets the picked flag and highlighted index.
		if (GUI.Button(new Rect(rect.x, rect.y, rect.width, 24), items[selected], GUI.skin.FindStyle("DropdownButton")))
		{
			if (openDropdownList == id)
			{
				openDropdownList = string.Empty;
				GUI.FocusControl("NullFocus");
				updatedDropdownPositions = 0;
			}
			else
			{
				updatedDropdownPositions = 0;
				openDropdownList = id;
				GUI.FocusControl(openDropdownList);
				dropdownPickedSelection = false;
				dropdownSelected = selected;

				Instance.m_openDropdownBoxes.Clear();
				for (int i = 0; i < items.Length; i++)
				{					
					Rect r = new Rect(rect.x, rect.y + i * 24 + 24, width, 24);
					Instance.m_openDropdownBoxes.Add(new DropdownListInfo(r, items[i]));
				}
			}
		}

		// A pick made in OnGUI is applied only by the dropdown whose id is open, and applying it
		// closes the list.
		if (dropdownPickedSelection)
		{
			if (openDropdownList == id)
			{
				if (openDropdownList != string.Empty)
				{
					openDropdownList = string.Empty;
					selected = dropdownSelected;

					dropdownPickedSelection = false;
					
					Instance.m_openDropdownBoxes.Clear();
				}
			}
		}

		return selected;
	}

	public static TextureAsset EditorTextureField(string label, string tooltip, TextureAsset textureAsset,
		Action<TextureAsset> assignTextureAction)
	{
		TextureAsset prevTextureAsset = textureAsset;

		if (textureAsset == null)
		{
			// A null asset is replaced, for display, with whatever the library returns for null.
			textureAsset = TextureLibrary.GetTextureAsset(null);
		}

		GUILayout.BeginHorizontal();

		GUILayout.Label(new GUIContent(label, tooltip), GUILayout.Width(editorLabelWidth));

		string texLabelResized = textureAsset.Name;
		// Names longer than 20 characters are cut to 20 and get "...", so a 25-character name
		// shows as 23 characters.
		if (texLabelResized != null && texLabelResized.Length > 20)
		{
			texLabelResized = texLabelResized.Substring(0, 20);
			texLabelResized += "...";
		}

		Rect rect = GUILayoutUtility.GetRect(new GUIContent(texLabelResized), "InspectorTexture");
		if (GUI.Button(rect, new GUIContent(texLabelResized,
		(textureAsset.IsRaw) ? textureAsset.PreviewTexture : textureAsset.Texture), "InspectorTexture"))
		{
			// A texture picked in the browser reaches the caller through assignTextureAction, not
			// through this method's return value.
			TextureBrowser.Open(textureAsset, assignTextureAction);
		}		

		GUILayout.EndHorizontal();

		if (textureAsset != null)
		{
			if (prevTextureAsset != textureAsset)
			{
				Instance.PushUndo();
			}
			return textureAsset;
		}
		else if (prevTextureAsset != null)
		{
			Instance.PushUndo();
		}
		return null;
	}

	public static bool EditorToggleField(string label, string tooltip, bool toggleValue)
	{
		bool prevValue = toggleValue;

		GUILayout.BeginHorizontal();

		GUILayout.Label(new GUIContent(label, tooltip), GUILayout.Width(editorLabelWidth));
		toggleValue = GUILayout.Toggle(toggleValue, new GUIContent(string.Empty, tooltip));

		GUILayout.EndHorizontal();

		if (prevValue != toggleValue)
		{
			Instance.PushUndo();
		}

		return toggleValue;
	}

	public static string EditorTextField(string label, string tooltip, string text)
	{
		string prevString = text;

		GUILayout.BeginHorizontal();

		// With an empty label, the text field spans the whole row.
		if (!string.IsNullOrEmpty(label))
		{
			GUILayout.Label(new GUIContent(label, tooltip), GUILayout.Width(editorLabelWidth));
		}

		text = GUILayout.TextField(text);

		GUILayout.EndHorizontal();

		if (prevString != text)
		{
			Instance.PushUndo();
		}

		return text;
	}

	public static string EditorTextField(string text, int maxWidth)
	{
		string prevString = text;

		text = GUILayout.TextField(text, GUILayout.Width(maxWidth));

		if (prevString != text)
		{
			Instance.PushUndo();
		}

		return text;
	}
}
