/*
 * Settings popup with one option, whether to check for updates on startup, stored in PlayerPrefs
 * under "autoUpdateCheck". Display loads the stored value into a static field and the popup edits
 * that copy. Apply writes it back and saves, and Cancel discards the change.
 */
using UnityEngine;

public class SettingsWindow : MonoBehaviour
{
    private static int AutoUpdate;

    private static float LabelWidth = 200f;

    public static void Display()
    {
        // When the key is absent it defaults to 1, so the check is on.
        AutoUpdate = PlayerPrefs.GetInt("autoUpdateCheck", 1);
        PopupDialog.GetPopup("Settings", 400f, 300f, SettingsPopup);
    }

    private static void SettingsPopup(Rect position, PopupDialog dialog)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Check for updates on startup", GUILayout.Width(LabelWidth));
        // Stored as 1 or 0, because PlayerPrefs has no bool type.
        AutoUpdate = GUILayout.Toggle(AutoUpdate == 1, string.Empty) ? 1 : 0;
        GUILayout.EndHorizontal();

        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("Cancel"))
        {
            dialog.Close();
        }
        if (GUILayout.Button("Apply"))
        {
            PlayerPrefs.SetInt("autoUpdateCheck", AutoUpdate);
            // Save writes the preferences out at once instead of waiting for the application to
            // quit.
            PlayerPrefs.Save();
            dialog.Close();
        }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }
}
