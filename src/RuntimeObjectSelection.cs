/*
 * Keeps an ordered list of selected scene objects behind static accessors, which reach a singleton
 * component that is found by name when needed. Update turns left-button presses inside the camera
 * viewport into either a raycast pick, when the pointer moved under 4 pixels, or a screen-space
 * marquee test over every SelectableObject, with Shift adding and Control removing. Each change
 * goes through SetSelectedObjects, which pushes an undo command restoring the previous list and
 * sends OnDeselected and OnSelected messages. Duplicate and Delete bracket their work, including
 * the selection change, with StartGroupedUndo and EndGroupedUndo, and OnGUI draws the marquee
 * while dragging.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RuntimeObjectSelection : MonoBehaviour {

	/// <summary>
	/// Set in Awake; until then the Instance getter looks up the GameObject named "SceneInput", so
	/// static members work only if that object carries this component.
	/// </summary>
	static RuntimeObjectSelection _instance;
	/// <summary>
	/// True from a left-button press inside the camera viewport until release, or until a widget,
	/// lock or CanSelect=false resets it in Update.
	/// </summary>
	[HideInInspector, SerializeField] bool m_isSelecting;
	/// <summary>
	/// Screen pixels at the press, with origin at the bottom left as Input.mousePosition reports.
	/// </summary>
	Vector3 m_marqueeSelectStartPos;
	[SerializeField] bool m_canSelect = true;
	/// <summary>
	/// Order matters: the last entry is ActiveObject, and additions are appended, so the most
	/// recently added object becomes active.
	/// </summary>
	[SerializeField] List<SelectableObject> m_selectedObjects = new List<SelectableObject>();

	static RuntimeObjectSelection Instance {
		get {
			if ( _instance == null )
				_instance = GameObject.Find("SceneInput").GetComponent<RuntimeObjectSelection>();
			return _instance;
		}
	}

	public static SelectableObject ActiveObject {
		get { return ( Instance.m_selectedObjects.Count > 0 )? Instance.m_selectedObjects[ Instance.m_selectedObjects.Count - 1 ] : null; }
		// Replaces the whole selection; assigning null clears it.
		set { Instance.SetSelectedObject(value); }
	}

	public static SelectableObject[] SelectedObjects {
		// Returns a copy, so callers cannot change the internal list through it.
		get { return Instance.m_selectedObjects.ToArray(); }
	}

	public static bool CanSelect {
		get {return Instance.m_canSelect;}
		set {Instance.m_canSelect = value;}
	}

	public static bool IsSelecting {
		get {return Instance.m_isSelecting;}
	}

    public static void DuplicateSelection()
    {
        Instance.Duplicate();
    }

    public static void DeleteSelection()
    {
        Instance.Delete();
        
    }
    public static void SetSelected(SelectableObject obj)
    {
        Instance.SetSelectedObject(obj);
    }
    public static void SetSelected(SelectableObject[] objs)
    {
        Instance.SetSelectedObjects(objs);
    }
    public static void AddSelected(SelectableObject obj)
    {
        Instance.AddSelectedObject(obj);
    }
    public static void AddSelected(SelectableObject[] obj)
    {
        Instance.AddSelectedObjects(obj);
    }
    public static void RemoveSelected(SelectableObject obj)
    {
        Instance.RemoveObject(obj);
    }
    public static void RemoveSelected(SelectableObject[] obj)
    {
        Instance.RemoveObjects(obj);
    }
    

	void Awake() {
		_instance = this;
	}

	/// <summary>
	/// Wraps one object in a one-element array; null passes through as null and clears the
	/// selection.
	/// </summary>
	void SetSelectedObject(SelectableObject selection) {
		if ( selection != null ) {
			SetSelectedObjects( new SelectableObject[]{selection} );
		} else {
			SetSelectedObjects( null );
		}
	}

	/// <summary>
	/// Central mutator behind every selection change. Clearing an already empty selection returns
	/// before any undo is recorded; any other call, including one that changes nothing, pushes an
	/// undo entry.
	/// </summary>
	void SetSelectedObjects(SelectableObject[] newSelection) {
		if ( newSelection == null && m_selectedObjects.Count == 0 )
			return;

		// Snapshot taken before Clear; the undo closure captures this array, not the live list.
		// The closure turns UndoManager off around the nested SetSelectedObjects call, so its
		// PushUndo runs with recording disabled.
		var previousObjects = m_selectedObjects.ToArray();
		UndoManager.PushUndo( new UndoCommand( ()=> {
			UndoManager.SetEnabled(false);
			SetSelectedObjects(previousObjects);
			UndoManager.SetEnabled(true);
		}, "Change Selection"));

		// Old entries get OnDeselected before the new ones get OnSelected, so an object kept in
		// both lists receives both messages. Destroyed objects compare equal to null and are
		// skipped.
		foreach ( var o in m_selectedObjects  ) {
			if ( o == null )
				continue;
			o.SendMessage("OnDeselected", SendMessageOptions.DontRequireReceiver);
		}
		
		m_selectedObjects.Clear();

		// An empty array acts like null and leaves the selection cleared.
		if ( newSelection != null && newSelection.Length > 0 ) {
			// Entries are added as given; null entries stay in the list but receive no message.
			m_selectedObjects.AddRange(newSelection);
			foreach ( var o in m_selectedObjects  ) {
				if ( o != null )
					o.SendMessage("OnSelected", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void AddSelectedObject(SelectableObject selection) {
		// Ignores null and already selected objects. The copy keeps the current order and appends
		// the new object, e.g. [A,B] plus C gives [A,B,C] with C active.
		if ( selection != null && !m_selectedObjects.Contains(selection) ) {
			var newSelection = new SelectableObject[m_selectedObjects.Count + 1];
			for (int i=0; i < m_selectedObjects.Count; i++) {
				newSelection[i] = m_selectedObjects[i];
			}
			newSelection[newSelection.Length - 1] = selection;
			SetSelectedObjects(newSelection);
		}
	}

	void AddSelectedObjects(SelectableObject[] selection) {
		if ( selection != null )
			selection = selection.Where( i => !m_selectedObjects.Contains(i) ).ToArray();
		if ( selection != null && selection.Length > 0 ) {
			// Example: current [A,B] and selection [C,D] give length 4; indices 2 and 3 take
			// selection[0] and selection[1].
			var newSelection = new SelectableObject[m_selectedObjects.Count + selection.Length];
			for (int i=0; i < m_selectedObjects.Count; i++) {
				newSelection[i] = m_selectedObjects[i];
			}
			for (int i=m_selectedObjects.Count; i<newSelection.Length; i++) {
				newSelection[i] = selection[i - m_selectedObjects.Count];
			}
			SetSelectedObjects(newSelection);
		}
	}

	void RemoveObject(SelectableObject selection) {
		// Removes every occurrence and still goes through SetSelectedObjects even when the object
		// was not selected.
		SelectableObject[] newSelection = m_selectedObjects.FindAll( i => i != selection).ToArray();
		SetSelectedObjects(newSelection);
	}

	void RemoveObjects(SelectableObject[] selection) {
		SelectableObject[] newSelection = m_selectedObjects.FindAll( i => !selection.Contains(i)).ToArray();
		SetSelectedObjects(newSelection);
	}

	void Duplicate() {

		// Nothing to copy; no undo group is opened.
		if ( m_selectedObjects.Count == 0 )
			return;

		UndoManager.StartGroupedUndo("Duplicate Selection");

		var newSelection = new SelectableObject[m_selectedObjects.Count];
		for (int i=0; i < newSelection.Length; i++) {
			// Each selected object needs a SerializableObject, and the duplicate must carry a
			// SelectableObject; copies keep the original order, so the copy of the active object
			// becomes active.
			var so = m_selectedObjects[i].GetComponent<SerializableObject>();
		    var go = so.GetDuplicate();
			newSelection[i] = go.GetComponent<SelectableObject>();
		}

		SetSelectedObjects(newSelection);
		UndoManager.EndGroupedUndo();
	}

	void Update() {

		// Resetting here means a drag interrupted by a widget, a lock or disabled selection never
		// completes on release.
		if ( InteractTools.UsingWidget || InteractTools.Locked || !m_canSelect ) {
			m_isSelecting = false;
			return;
		}

		//mouse and marquee selection
		if ( FlowApplication.LayoutManager.CameraViewportRect.Contains(Input.mousePosition) ) {
			// Only the press must be inside the viewport; the release may happen anywhere.
			if ( Input.GetMouseButtonDown(0)) {
				m_marqueeSelectStartPos = Input.mousePosition;
				m_isSelecting = true;
			}
		}
		
		if ( Input.GetMouseButtonUp(0) && m_isSelecting ) {
			
			// Less than 4 pixels of travel counts as a click, matching the threshold OnGUI uses
			// for drawing the box.
			if ( Vector3.Distance(m_marqueeSelectStartPos, Input.mousePosition) < 4 ) {			
				RaycastHit hitObj;
				SelectableObject obj = null;
				// Gizmos layer is tested first and an IconGizmo hit maps to its SelectableObject;
				// the raycast against all layers runs only when no gizmo collider is hit within
				// 10000 units.
				if ( Physics.Raycast(RuntimeSceneCameraController.SceneCamera.ScreenPointToRay(Input.mousePosition), out hitObj, 10000, 1 << LayerMask.NameToLayer("Gizmos") ) ) {
					var iconGizmo = hitObj.collider.gameObject.GetComponent<IconGizmo>();
					if ( iconGizmo ) {
						obj = iconGizmo.SelectableObject;
					}
				} else if (Physics.Raycast(RuntimeSceneCameraController.SceneCamera.ScreenPointToRay(Input.mousePosition), out hitObj, 10000 )) {
					obj = hitObj.collider.gameObject.GetComponent<SelectableObject>();
				}

				// Shift adds, Control removes, otherwise the pick replaces the selection. Clicking
				// empty space clears the selection unless Shift is held, Control included.
				if ( obj != null ) {
					if ( Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ) {
						AddSelectedObject(obj);
					} else
					if ( Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ) {
						RemoveObject(obj);
					} else {
						SetSelectedObject(obj);
					}
				} else
				if ( !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift) ) {
					SetSelectedObject(null);
				}
			} else {

				var objList = new List<SelectableObject>();
				// Only each object's transform position is projected. It counts when in front of
				// the camera (z > 0) and strictly inside the box, whose x bounds are clamped to
				// ViewportRect and y bounds to CameraViewportRect. Example: press at (100,300),
				// release at (50,200) gives x 50..100 and y 200..300 before clamping.
				foreach (SelectableObject obj in Object.FindObjectsOfType(typeof(SelectableObject)) ) {
					var camPos = RuntimeSceneCameraController.SceneCamera.WorldToScreenPoint(obj.transform.position);

					if ( camPos.z > 0 && camPos.x > Mathf.Clamp( Mathf.Min(m_marqueeSelectStartPos.x, Input.mousePosition.x), FlowApplication.LayoutManager.ViewportRect.xMin, FlowApplication.LayoutManager.ViewportRect.xMax) ) {
					if ( camPos.x < Mathf.Clamp( Mathf.Max(m_marqueeSelectStartPos.x, Input.mousePosition.x), FlowApplication.LayoutManager.ViewportRect.xMin, FlowApplication.LayoutManager.ViewportRect.xMax ) ) {
					if ( camPos.y > Mathf.Clamp( Mathf.Min(m_marqueeSelectStartPos.y, Input.mousePosition.y), FlowApplication.LayoutManager.CameraViewportRect.yMin, FlowApplication.LayoutManager.CameraViewportRect.yMax) ) {
					if ( camPos.y < Mathf.Clamp( Mathf.Max(m_marqueeSelectStartPos.y, Input.mousePosition.y), FlowApplication.LayoutManager.CameraViewportRect.yMin, FlowApplication.LayoutManager.CameraViewportRect.yMax) ) {					
						objList.Add(obj);
					}}}}
				}
				
				// Same modifier rules as a click; a plain drag enclosing nothing clears the
				// selection.
				if ( Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ) {
					AddSelectedObjects(objList.ToArray());
				} else
				if ( Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ) {
					RemoveObjects(objList.ToArray());
				} else {
					SetSelectedObjects(objList.ToArray());
				}
			}

			m_isSelecting = false;
		}
	}

	void Delete() {
		// Each selected GameObject goes to PushDeleteUndo inside one group, then the selection is
		// cleared; with nothing selected the group is still opened and closed.
		UndoManager.StartGroupedUndo("Delete Selection");

		for (int i=0; i < m_selectedObjects.Count; i++) {
			var obj = m_selectedObjects[i];
			UndoManager.PushDeleteUndo( new UndoDeleteCommand(obj.gameObject, "Delete " + obj.name ) );
		}

		SetSelectedObjects(null);
		UndoManager.EndGroupedUndo();
	}
	
	void OnGUI() {
		GUI.skin = GuiSkinManager.Main;
		// Drawn only past 4 pixels of travel, so a click shows no box.
		if ( m_canSelect && m_isSelecting && Vector3.Distance(m_marqueeSelectStartPos, Input.mousePosition) > 4 )
			GUI.Box( GetSelectionRect(false), "", GUI.skin.FindStyle("MarqueeSelection") );
	}

	/// <summary>
	/// Builds the marquee in GUI coordinates, where y grows downward, by subtracting mouse y from
	/// Screen.height and clamping to ViewportRect. Example: Screen.height 600, press y 300, current
	/// y 200 gives start_y 300 and height 100 before clamping. With invertY true, y stays in mouse
	/// space and is clamped to CameraViewportRect, so the height comes out as min minus max.
	/// </summary>
	Rect GetSelectionRect(bool invertY) {

		float start_x = Mathf.Clamp( Mathf.Min(m_marqueeSelectStartPos.x, Input.mousePosition.x), FlowApplication.LayoutManager.ViewportRect.xMin, FlowApplication.LayoutManager.ViewportRect.xMax);
		float start_y = Mathf.Clamp( Screen.height - Mathf.Max(m_marqueeSelectStartPos.y, Input.mousePosition.y), FlowApplication.LayoutManager.ViewportRect.yMin, FlowApplication.LayoutManager.ViewportRect.yMax);
		
		if ( invertY ) {
			start_y = Mathf.Clamp(Mathf.Max(m_marqueeSelectStartPos.y, Input.mousePosition.y), FlowApplication.LayoutManager.CameraViewportRect.yMin, FlowApplication.LayoutManager.CameraViewportRect.yMax);
		}
		
		float distance_x = Mathf.Clamp( Mathf.Max(m_marqueeSelectStartPos.x, Input.mousePosition.x), FlowApplication.LayoutManager.ViewportRect.xMin, FlowApplication.LayoutManager.ViewportRect.xMax) - start_x;
		float distance_y = Mathf.Clamp( Screen.height - Mathf.Min(m_marqueeSelectStartPos.y, Input.mousePosition.y), FlowApplication.LayoutManager.ViewportRect.yMin, FlowApplication.LayoutManager.ViewportRect.yMax) - start_y;

		if ( invertY ) {
			distance_y = Mathf.Clamp( Mathf.Min(m_marqueeSelectStartPos.y, Input.mousePosition.y), FlowApplication.LayoutManager.CameraViewportRect.yMin, FlowApplication.LayoutManager.CameraViewportRect.yMax) - start_y;
		}

		return new Rect( start_x, start_y, distance_x, distance_y );
	}
}
