/*
 * Holds one scene-wide editing tool state behind static accessors that resolve a single component
 * instance: the active transform tool, the coordinate space, a lock counter and two flags. Awake
 * registers the instance, and a static access that comes before Awake looks up the GameObject
 * named "InteractTools" instead. Every frame, and again on each SetActive, UpdateWidgets shows at
 * most the one widget that matches the active tool, and only while a selection exists. Locked
 * combines the lock counter with whether the main layout window has focus, so other components can
 * tell when editing input should be ignored.
 */
using UnityEngine;
using System;

public class InteractTools : MonoBehaviour 
{
    /// <summary>
    /// Cached component behind the static API; Awake sets it, or the Instance getter fills it on
    /// first use.
    /// </summary>
    static private InteractTools _instance;

    [SerializeField]
    private InteractTool m_active;

    [SerializeField]
    private MoveWidget m_moveWidget;

    [SerializeField]
    private RotateWidget m_rotateWidget;

    [SerializeField]
    private ScaleWidget m_scaleWidget;

    [SerializeField]
    private ScaleBoundsWidget m_scaleBoundsWidget;

    [SerializeField]
    private Space m_coordinateSpace = Space.World;

    [SerializeField]
    private bool m_usingWidget;

    [SerializeField]
    private int m_lockCount;

    [SerializeField]
    private bool m_editingScene;

    /// <summary>
    /// Display labels for the five tools, one per InteractTool case handled in UpdateWidgets.
    /// </summary>
    public static string[] ToolNames =
    {
        "Select",
        "Move",
        "Rotate",
        "Scale",
        "Scale Bounds"
    };

    private static InteractTools Instance
    {
        get
        {
            // This fallback covers static calls made before this component's Awake has run.
            if (_instance == null)
            {
                _instance = GameObject.Find("InteractTools").GetComponent<InteractTools>();
            }
            return _instance;
        }
    }

    public static void SetActive(InteractTool tool)
    {
        Instance.m_active = tool;
        // Refreshing here makes the change visible at once instead of on the next Update.
        Instance.UpdateWidgets();
    }

    public static InteractTool Active { get { return Instance.m_active; } }

    public static void SetSpace(Space space)
    {
        Instance.m_coordinateSpace = space;
    }

    /// <summary>
    /// Space has only World and Self, so each call swaps between the two.
    /// </summary>
    public static void ToggleSpace()
    {
        if(Instance.m_coordinateSpace == Space.World)
        {
            Instance.m_coordinateSpace = Space.Self;
        }
        else
        {
            Instance.m_coordinateSpace = Space.World;
        }
    }

    public static Space Space { get { return Instance.m_coordinateSpace; } }

    public static void SetUsingWidget(bool state)
    {
        Instance.m_usingWidget = state;
    }

    public static bool UsingWidget { get { return Instance.m_usingWidget; } }

    /// <summary>
    /// Locks nest: each AddLock needs a matching RemoveLock before Locked can return false.
    /// </summary>
    public static void AddLock() 
    { 
        Instance.m_lockCount++; 
    }

    public static void RemoveLock() 
    { 
        // Clamped at zero, so an extra RemoveLock leaves the count at 0 rather than -1, which
        // would let a later AddLock leave Locked false.
        Instance.m_lockCount = Math.Max(0, Instance.m_lockCount - 1);
    }

    /// <summary>
    /// True while any lock is held or while any window other than Main is active, for example while
    /// the license dialog has the popup window active.
    /// </summary>
    public static bool Locked 
    { 
        get 
        { 
            return (Instance.m_lockCount > 0 
                || FlowApplication.LayoutManager.ActiveWindow != LayoutManager.ActiveWindowTypes.Main); 
        } 
    }

    public static bool EditingScene
    {
        get
        {
            return Instance.m_editingScene;
        }
        set
        {
            Instance.m_editingScene = value;
        }
    }
	
    void Awake()
    {
        // Overwrites any instance the Instance getter may have found earlier.
        _instance = this;
        UpdateWidgets();
    }

    void Update()
    {
        // Run every frame because the selection can change without any tool change, and the widget
        // must appear or disappear to match.
        UpdateWidgets();
    }

    /// <summary>
    /// Each case turns off the other three widgets, and Select shows none. The chosen widget is
    /// shown only when RuntimeObjectSelection.ActiveObject is non-null. A value outside these five
    /// cases leaves every widget as it was.
    /// </summary>
    private void UpdateWidgets()
    {
        switch (m_active)
        {
            case InteractTool.Select:
                m_moveWidget.gameObject.SetActive(false);
                m_rotateWidget.gameObject.SetActive(false);
                m_scaleWidget.gameObject.SetActive(false);
                m_scaleBoundsWidget.gameObject.SetActive(false);
                break;
            case InteractTool.Move:
                m_moveWidget.gameObject.SetActive(RuntimeObjectSelection.ActiveObject != null);
                m_rotateWidget.gameObject.SetActive(false);
                m_scaleWidget.gameObject.SetActive(false);
                m_scaleBoundsWidget.gameObject.SetActive(false);
                break;
            case InteractTool.Rotate:
                m_moveWidget.gameObject.SetActive(false);
                m_rotateWidget.gameObject.SetActive(RuntimeObjectSelection.ActiveObject != null);
                m_scaleWidget.gameObject.SetActive(false);
                m_scaleBoundsWidget.gameObject.SetActive(false);
                break;
            case InteractTool.Scale:
                m_moveWidget.gameObject.SetActive(false);
                m_rotateWidget.gameObject.SetActive(false);
                m_scaleWidget.gameObject.SetActive(RuntimeObjectSelection.ActiveObject != null);
                m_scaleBoundsWidget.gameObject.SetActive(false);
                break;
            case InteractTool.ScaleBounds:
                m_moveWidget.gameObject.SetActive(false);
                m_rotateWidget.gameObject.SetActive(false);
                m_scaleWidget.gameObject.SetActive(false);
                m_scaleBoundsWidget.gameObject.SetActive(RuntimeObjectSelection.ActiveObject != null);
                break;
        }
    }
}
