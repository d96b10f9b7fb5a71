/*
 * Shows one modal dialog that lives on a GameObject named "PopupDialog", which is found or created
 * when first needed. Static Get methods fill its fields and switch the layout manager's active
 * window to PopupDialog, so panels that check for the Main window are disabled. OnGUI centres a
 * window and hands its contents to m_guiHandler. Close restores the previous window and destroys
 * the object. The confirm and yes/no/cancel variants are built on GetPopup at 400 by 300, each
 * with its own handler.
 */
using UnityEngine;

public class PopupDialog : MonoBehaviour
{
    /// <summary>
    /// Cached instance, cleared by Close.
    /// </summary>
    private static PopupDialog _instance;

    [SerializeField] private string m_title;
    [SerializeField] private float m_width;
    [SerializeField] private float m_height;
    [SerializeField] private PopupOnGUI m_guiHandler;
    [SerializeField] private string m_text;
    [SerializeField] private string m_confirmLabel;
    [SerializeField] private string m_cancelLabel;
    [SerializeField] private string m_noLabel;
    [SerializeField] private ConfirmCallback m_confirmCallback;
    private ConfirmCallback m_noCallback;

    private static PopupDialog Instance
    {
        get
        {
            // Unity's == null is also true for a destroyed object, so a dialog that was closed is
            // looked up or created again.
            if (_instance == null)
            {
                var popupDialog = GameObject.Find("PopupDialog");
                if (popupDialog)
                {
                    _instance = popupDialog.GetComponent<PopupDialog>();
                }
                else
                {
                    _instance = new GameObject("PopupDialog", typeof(PopupDialog)).GetComponent<PopupDialog>();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Overwrites the fields of the current instance, so calling this while a dialog is open
    /// replaces what it shows.
    /// </summary>
    public static void GetPopup(string title, float width, float height, PopupOnGUI guiHandler)
    {
        Instance.m_title = title;
        Instance.m_width = width;
        Instance.m_height = height;
        Instance.m_guiHandler = guiHandler;

        FlowApplication.LayoutManager.SetActiveWindow(LayoutManager.ActiveWindowTypes.PopupDialog);
    }

    public static void GetConfirmPopup(string title, string text, string confirmLabel, string cancelLabel,
                                       ConfirmCallback callback)
    {
        Instance.m_text = text;
        Instance.m_confirmLabel = confirmLabel;
        Instance.m_cancelLabel = cancelLabel;
        Instance.m_confirmCallback = callback;

        // Instance.ConfirmGUI is a delegate bound to this same instance, and it reads the fields
        // set above.
        GetPopup(title, 400f, 300f, Instance.ConfirmGUI);
    }

    public static void GetYesNoCancelPopup(string title, string text, string confirmLabel, string cancelLabel,
                                           string noLabel,
                                           ConfirmCallback yesCallback, ConfirmCallback noCallback)
    {
        Instance.m_text = text;
        Instance.m_confirmLabel = confirmLabel;
        Instance.m_cancelLabel = cancelLabel;
        Instance.m_noLabel = noLabel;
        Instance.m_confirmCallback = yesCallback;
        Instance.m_noCallback = noCallback;

        GetPopup(title, 400f, 300f, Instance.YesNoCancelGUI);
    }

    private void OnGUI()
    {
        GUI.skin = GuiSkinManager.Main;
        GUI.depth = -60;

        // Centres the dialog. For example, a 400 by 300 dialog on a 1920 by 1080 screen goes at x
        // 760, y 390.
        var position = new Rect(Screen.width / 2 - m_width / 2, Screen.height / 2 - m_height / 2, m_width, m_height);
        GUILayout.BeginArea(position, m_title, GUI.skin.window);
        // The handler receives the dialog, so static handlers such as SettingsWindow's can call
        // Close on it.
        m_guiHandler(position, Instance);
        GUILayout.EndArea();
    }

    public void Close()
    {
        FlowApplication.LayoutManager.SetPreviousActiveWindow();
        // Destroy waits for the frame's end: a popup asked for before then gets a new dialog.
        _instance = null;
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    private void ConfirmGUI(Rect position, PopupDialog dialog)
    {
        GUILayout.Label(m_text);

        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();

        GUILayout.FlexibleSpace();
        // The cancel button is left out when its label is empty. The confirm button is always
        // drawn.
        if (!string.IsNullOrEmpty(m_cancelLabel) && GUILayout.Button(m_cancelLabel))
        {
            Close();
        }
        if (GUILayout.Button(m_confirmLabel))
        {
            // Close runs before the callback, so the previous window is already restored when the
            // callback runs.
            Close();
            if (m_confirmCallback != null)
            {
                m_confirmCallback();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }

    private void YesNoCancelGUI(Rect position, PopupDialog dialog)
    {
        GUILayout.Label(m_text);

        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();

        GUILayout.FlexibleSpace();
        // From left to right, after the flexible space, the buttons are No, Cancel, then the
        // confirm label.
        if (GUILayout.Button(m_noLabel))
        {
            Close();
            if (m_noCallback != null)
            {
                m_noCallback();
            }
        }
        if (GUILayout.Button(m_cancelLabel))
        {
            Close();
        }
        if (GUILayout.Button(m_confirmLabel))
        {
            Close();
            if (m_confirmCallback != null)
            {
                m_confirmCallback();
            }
        }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }
}
