/*
 * Shows a pop-up file or folder picker as one window of the multi-window layout and reports the
 * chosen path back to the caller. Display stores the caller's callback, initializes the shared
 * browser with this class's own completion handler, and asks the layout manager to focus the
 * browser window. OnGUI draws the browser each frame while it is shown and treats Escape as a
 * cancel with an empty path. Every finish, by selection or Escape, passes through
 * FinishedCallback, which hides the window and restores the previous window before calling the
 * caller.
 */
using UnityEngine;

/// <summary>
/// Class that creates the UnityGUI window of the FileBrowser. Allows the usage of the FileBrowser as
/// one of the windows in a multi window user interface.
/// </summary>
public class FileBrowserUi : MonoBehaviour
{
#region private members
    /// <summary>
    /// Cached by the Instance getter, so the scene lookup runs only until it first succeeds.
    /// </summary>
    private static FileBrowserUi mInstance;
    private FileBrowser mFileBrowser = null;
    /// <summary>
    /// Controls whether OnGUI draws the browser at all; Display sets it and FinishedCallback clears
    /// it.
    /// </summary>
    [SerializeField]
    private bool m_display = false;
    [SerializeField]
    private Rect m_position = new Rect(300, 200, 300, 400);
    [SerializeField]
    private Texture2D m_folderIcon;
    [SerializeField]
    private Texture2D m_fileIcon;
    /// <summary>
    /// The caller's callback, kept here so this class's own handler can run first.
    /// </summary>
    private FileBrowser.FinishedCallback mFinishedCallback = null;
#endregion

    /// <summary>
    /// Gets the instance of the FileBrowserUi object. If it does not exist, try to find one through
    /// GameObject.Find.
    /// </summary>
    private static FileBrowserUi Instance
    {
        get
        {
            if (mInstance == null)
            {
                // Requires a scene GameObject named exactly FileBrowserUi that carries this
                // component.
                mInstance = GameObject.Find("FileBrowserUi").GetComponent<FileBrowserUi>();
            }
            return mInstance;
        }
    }

    
    /// <summary>
    /// Displays a FileBrowserUi and sets a function to call when the user has selected a path. The path parameter of the
    /// callback will be string.Empty if the user has aborted the file selection. 
    /// </summary>
    /// <param name="name">The title of the FileBrowser Ui window.</param>
    /// <param name="callback">Function to call when file selection is finished.</param>
    /// <param name="type">The type to use: FileBrowserType.File or FileBrowserType.Directory</param>
    /// <param name="selectionPattern">The filter for icons to appear selectable in the browser.</param>
    public static void Display(string name, FileBrowser.FinishedCallback callback, FileBrowserType type, string selectionPattern)
    {
        // Wraps the single pattern in a one-element array, so both overloads share one path.
        Display(name, callback, type, new string[] { selectionPattern });
    }

    /// <summary>
    /// Displays a FileBrowserUi and sets a function to call when the user has selected a path. The path parameter of the
    /// callback will be string.Empty if the user has aborted the file selection. 
    /// </summary>
    /// <param name="name">The title of the FileBrowser Ui window.</param>
    /// <param name="callback">Function to call when file selection is finished.</param>
    /// <param name="type">The type to use: FileBrowserType.File or FileBrowserType.Directory</param>
    /// <param name="selectionPatterns">Array of filters for icons to appear selectable in the browser.</param>
    public static void Display(string name, FileBrowser.FinishedCallback callback, FileBrowserType type, string[] selectionPatterns)
    {
        Instance.mFinishedCallback = callback;
        // Passes this class's handler rather than the caller's, so finishing always closes the
        // window first.
        Instance.FileBrowser.Init(name, type, selectionPatterns, Instance.FinishedCallback); 
        Instance.m_display = true;
        Instance.FileBrowser.DirectoryImage = Instance.m_folderIcon;
        Instance.FileBrowser.FileImage = Instance.m_fileIcon;

        // The browser window becomes active only on the next frame, not during this call.
        FlowApplication.LayoutManager.SetActiveWindowNextFrame(LayoutManager.ActiveWindowTypes.FileBrowser);
    } 

    /// <summary>
    /// Gets the file browser object. This will create it if it does not exist.
    /// </summary>
    private FileBrowser FileBrowser
    {
        get
        {
            if (mFileBrowser == null)
            {
                // Title and callback start empty here because Init supplies them on every Display.
                mFileBrowser = new FileBrowser(m_position, string.Empty, null);                
            }
            return mFileBrowser;
        }
    }

    void OnGUI()
    {   
        // A lower depth draws on top of GUI from scripts with a higher depth.
        GUI.depth = -50;
        GUI.skin = GuiSkinManager.Main;

        if (m_display)
        {
            // Follows the layout manager's current rectangle, so the browser moves with layout
            // changes.
            FileBrowser.ScreenRect = FlowApplication.LayoutManager.FileBrowserPosition;
            FileBrowser.OnGUI();
            
            // Exit file browsing if ESC pressed
            if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape)
            {                
                // Marking the event as used stops later GUI code from also reacting to this
                // Escape.
                Event.current.Use(); // no other use for the escape key
                FinishedCallback(string.Empty);
            }
        }
    }

    /// <summary>
    /// Called if the FileBrowser has finished interaction with the user.
    /// </summary>
    /// <param name="path">The path that the user has selected.</param>
    private void FinishedCallback(string path)
    {
        // The guard restores the previous window only once, even if both a selection and Escape
        // arrive.
        if (m_display)
        {
            m_display = false; 
            FlowApplication.LayoutManager.SetPreviousActiveWindow();
        }
        // The caller is notified even when the window was already hidden.
        mFinishedCallback(path);
    } 
}
