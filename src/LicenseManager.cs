/*
 * Runs a modal license dialog drawn with Unity's immediate-mode GUI, backed by license state
 * persisted in PlayerPrefs. DisplayIfTrialOrNoLicense or ManageLicense loads the stored license,
 * picks the panel to show, sets m_open and switches the layout to the popup window. OnGUI then
 * draws that panel on each GUI pass until Close restores the previous window. Activation,
 * deactivation, reset and resend post form fields to a server, wait for the reply and map its text
 * code to success or to an error message shown in the panel. A trial lasts 30 days from a stored
 * start time.
 */
using UnityEngine;
using System.Text;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

public class LicenseManager : MonoBehaviour
{
    /// <summary>
    /// Panels OnGUI can draw; m_guiToShow selects one of them.
    /// </summary>
    private enum GuiToShow
    {
        NoLicense,
        ContinueTrial,
        EnterLicense,
        ManageLicense,
    }

    //Make to serialize so assemblies will reload if opened
    [SerializeField]
    private bool m_open;

    /// <summary>
    /// Panel drawn while open, chosen by the public entry points and changed by button presses.
    /// </summary>
    private GuiToShow m_guiToShow;

    /// <summary>
    /// Current license, or null when none is stored. A trial holds "Trial" as its email and an
    /// empty serial.
    /// </summary>
    private UserLicense m_active;

    /// <summary>
    /// Dialog size in pixels; OnGUI centers a rectangle of this size on screen.
    /// </summary>
    private float m_width = 400f;
    private float m_height = 180f;

    string m_validateUserUrl = "http://www.license-server.example/files/flowmap_generator/validate_user.php";
    string m_deactiveUrl = "http://www.license-server.example/files/flowmap_generator/deactivate_license.php";
    string m_resetUrl = "http://www.license-server.example/files/flowmap_generator/reset_unity.php";
    string m_resendUrl = "http://www.license-server.example/files/flowmap_generator/resend_unity.php";

    string m_purchaseUrl = "http://www.license-server.example/products/flowmap-generator/buy/";

    // form variables
    private string m_userEmail = string.Empty;
    /// <summary>
    /// Form text bound to the text fields; ManageLicense fills both from the stored license, and
    /// DeactivateLicense sets the serial to null.
    /// </summary>
    private string m_userSerial = string.Empty;

    /// <summary>
    /// Last error text, cleared before each request and drawn below the form or license details.
    /// </summary>
    private String m_activateErrorMsg;

    static Dictionary<string, int> pipeTable;
    static Dictionary<string, int> pipeRetTable;
    static Dictionary<string, int> indexPipeTable;
    static Dictionary<string, int> hexChars;

    public bool Open { get { return m_open; } }

    public string PurchaseUrl { get { return m_purchaseUrl; } }

    /// <summary>
    /// Returns "Trial" when the stored email is empty; a trial already stores "Trial" as its email,
    /// so both cases display the same.
    /// </summary>
    public string LicensedUser
    {
        get
        {
            if (!String.IsNullOrEmpty(m_active.Email))
            {
                return m_active.Email;
            }
            return "Trial";
        }
    }

    public string LicensedSerial
    {
        get
        {
            if (!String.IsNullOrEmpty(m_active.Serial))
            {
                return m_active.Serial;
            }
            return "Trial";
        }
    }

    /// <summary>
    /// A missing license counts as a trial here.
    /// </summary>
    public bool IsTrial
    {
        get
        {
            if (m_active == null || m_active.IsTrial)
            {
                return true;
            }
            return false;
        }
    }
  
    void OnGUI()
    {
        if (!m_open)
        {
            return;
        }

        // Lower depth values draw on top, so the dialog sits above GUI drawn with higher depth.
        GUI.depth = -50;
        GUI.skin = GuiSkinManager.Main;

        // Centers the window, e.g. on 1920x1080: x = 960 - 200 = 760, y = 540 - 90 = 450.
        Rect rect =
            new Rect(
            (Screen.width/ 2) - m_width /2,
            (Screen.height/ 2) - m_height /2,
            m_width,
            m_height);

        // Draws the area with the "window" style; the EndArea below must always pair with it.
        GUILayout.BeginArea(rect, "License Manager", "window");

        switch (m_guiToShow)
        {
            case GuiToShow.ContinueTrial:
                ContinueTrialGUI();
                break;
            case GuiToShow.EnterLicense:
                EnterLicenseKeyGUI();
                break;
            case GuiToShow.NoLicense:
                NoLicenseFoundGUI();
                break;
            case GuiToShow.ManageLicense:
                ManageLicenseGUI();
                break;

        }

        GUILayout.EndArea();
    }

    void Close()
    {
        m_open = false;

        FlowApplication.LayoutManager.SetPreviousActiveWindow();
    }

    void NoLicenseFoundGUI()
    {
        GUILayout.Label("No license found.");
        GUILayout.BeginHorizontal();
        // Saves a trial starting now and closes the dialog.
        if (GUILayout.Button("Start 30 day trial"))
        {
            StartTrial();
            Close();
        }
        if (GUILayout.Button("Enter license key"))
        {
            m_guiToShow = GuiToShow.EnterLicense;
        }
        if (GUILayout.Button("Purchase"))
        {
            Application.OpenURL(m_purchaseUrl);
        }
        if (GUILayout.Button("Quit"))
        {
            FlowApplication.Quit();
        }
        GUILayout.EndHorizontal();
    }

    void ContinueTrialGUI()
    {
        int daysLeft = GetTrialDaysLeft();
        // Singular and plural wording; 0 means expired, since GetTrialDaysLeft never returns below
        // 0 for a trial.
        if (daysLeft > 1)
        {
            GUILayout.Label("Using 30 day trial.");
            GUILayout.Label("" + daysLeft + " days left.");
        }
        else if (daysLeft == 1) 
        {
            GUILayout.Label("Using 30 day trial.");
            GUILayout.Label("" + daysLeft + " day left.");
        }
        else
        {
            GUILayout.Label("Trial expired.");
        }
        GUILayout.BeginHorizontal();
        // The && short-circuits, so the Continue button is not even drawn once the trial has
        // expired.
        if (daysLeft > 0 && GUILayout.Button("Continue"))
        {
            Close();
        }
        if (GUILayout.Button("Enter license key"))
        {
            m_guiToShow = GuiToShow.EnterLicense;
        }
        if (GUILayout.Button("Purchase"))
        {
            Application.OpenURL(m_purchaseUrl);
        }
        if (GUILayout.Button("Quit"))
        {
            FlowApplication.Quit();
        }
        GUILayout.EndHorizontal();
    }

    void EnterLicenseKeyGUI()
    {
        // DeactivateLicense can null the serial, and GUILayout.TextField needs a string value to
        // edit.
        if (m_userEmail == null)
        {
            m_userEmail = "";
        }
        if (m_userSerial == null)
        {
            m_userSerial = "";
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("Email", GUILayout.Width(140));
        m_userEmail = GUILayout.TextField(m_userEmail);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Serial Key", GUILayout.Width(140));
        m_userSerial = GUILayout.TextField(m_userSerial);
        GUILayout.EndHorizontal();

        if (!String.IsNullOrEmpty(m_activateErrorMsg))
        {
            GUILayout.Label(m_activateErrorMsg);
        }

        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("Cancel"))
        {
            //if trial then continue trial
            //else go into no license found

            if (m_active != null && m_active.IsTrial)
            {
                m_guiToShow = GuiToShow.ContinueTrial;
            }
            else if (m_active == null || String.IsNullOrEmpty(m_active.Email))
            {
                m_guiToShow = GuiToShow.NoLicense;
            }
        }
        // GUI.enabled gates each button: Reset and Activate need both fields, Resend needs only
        // the email, and the flag is set back to true afterwards so later GUI is not disabled.
        GUI.enabled = m_userEmail != string.Empty && m_userSerial != string.Empty;
        if (GUILayout.Button("Reset license"))
        {
            m_activateErrorMsg = null;
            if (ResetLicense(m_userEmail, m_userSerial))
            {
                PopupDialog.GetConfirmPopup("Reset link emailed", "Reset license link sent to email address: " + m_userEmail,
                    "Continue", String.Empty, null);
            }
        }
        GUI.enabled = m_userEmail != string.Empty;
        if (GUILayout.Button("Resend Serial"))
        {
            m_activateErrorMsg = null;
            if (ResendLicense(m_userEmail))
            {
                PopupDialog.GetConfirmPopup("Serial emailed", "Serial sent to email address: " + m_userEmail,
                    "Continue", String.Empty, null);
            }
        }
        GUI.enabled = m_userEmail != string.Empty && m_userSerial != string.Empty;
        if (GUILayout.Button("Activate"))
        {
            m_activateErrorMsg = null;
            // On success the dialog closes and a confirmation popup follows; on failure
            // m_activateErrorMsg holds the reason.
            if (ActivateLicense(m_userEmail, m_userSerial))
            {
                Close();
                PopupDialog.GetConfirmPopup("License activated", "License activated, thank you for purchasing Flowmap Generator.",
                    "Continue", String.Empty, null);
            }
        }
        GUI.enabled = true;
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }

    void ManageLicenseGUI()
    {
        // Draws nothing unless a non-trial license is loaded.
        if(m_active != null && !m_active.IsTrial)
        {
            GUILayout.Label("Licensed to:");
            GUILayout.BeginHorizontal();
            GUILayout.Label("Email", GUILayout.Width(140));
            GUILayout.Label(m_active.Email);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Serial Key", GUILayout.Width(140));
            GUILayout.Label(m_active.Serial);
            GUILayout.EndHorizontal();

            if (!String.IsNullOrEmpty(m_activateErrorMsg))
            {
                GUILayout.Label(m_activateErrorMsg);
            }


            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Deactivate"))
            {
                // Sends the form fields ManageLicense copied from the stored license; on success
                // the dialog shows the trial panel, which reads as expired.
                if (DeactivateLicense(m_userEmail, m_userSerial))
                {
                    m_guiToShow = GuiToShow.ContinueTrial;
                }
            }
            if (GUILayout.Button("Close"))
            {
                Close();
            }
            GUILayout.EndHorizontal();
        }
    }

    /// <summary>
    /// Posts email, serial and the device identifier. The empty loop polls isDone, so the call
    /// returns only after the request finishes and the frame waits for it. Reply "1" saves the
    /// license; "2", "3", "5" and anything else set matching error texts.
    /// </summary>
    bool ActivateLicense(String email, String serial)
    {
        WWWForm form = new WWWForm();
        form.AddField("email", email);
        form.AddField("serial", serial);
        form.AddField("device", SystemInfo.deviceUniqueIdentifier);

        WWW www = new WWW(m_validateUserUrl, form);
        while (!(www.isDone))
        {
        }

        // Transport failures are reported before the reply text is read.
        if (!String.IsNullOrEmpty(www.error))
        {
            m_activateErrorMsg = "Error connecting to license server.";
            return false;
        }

        switch (www.text)
        {
            default:
                m_activateErrorMsg = "Error activating license.";
                return false;
            case "5":
                m_activateErrorMsg = "The serial key entered for this email is already being used on another computer. Please deactivate the license on that computer first.";
                return false;
            case "1": //A serial number and corresponding email have been found that match and the serial number has been activated on that computer
                // StartTrialTime is set but only read for trials, so its value here does not
                // affect days left.
                m_active = new UserLicense(email, serial, false, DateTime.Now);
                SaveActivatedToPrefs();
                return true;
            case "2":
                m_activateErrorMsg = "Serial key doesn't match the email provided.";
                return false;
            case "3":
                m_activateErrorMsg = "Email not found.";
                return false;
        }
    }

    /// <summary>
    /// Same request pattern as ActivateLicense, without the device field.
    /// </summary>
    bool DeactivateLicense(String userEmail, String serial)
    {
        WWWForm form = new WWWForm(); //here you create a new form connection
        form.AddField("email", userEmail);
        form.AddField("serial", serial);

        WWW www = new WWW(m_deactiveUrl, form);
        while (!(www.isDone))
        {
        }

        if (!String.IsNullOrEmpty(www.error))
        {
            m_activateErrorMsg = "Error connecting to license server.";
            return false;
        }

        switch (www.text)
        {
            default:
                m_activateErrorMsg = "Error deactivating.";
                return false;
            case "1":
                m_userSerial = null;
                // The trial start is set 31 days back, so GetTrialDaysLeft gives max(0, 30 - 31) =
                // 0: deactivating yields an expired trial, not a fresh one.
                m_active = new UserLicense("Trial", String.Empty, true, DateTime.Now.Subtract(new TimeSpan(31, 0, 0, 0)));
                SaveActivatedToPrefs();
                return true;
            case "2":
                m_activateErrorMsg = "Serial key doesn't match the email provided.";
                return false;
            case "3":
                m_activateErrorMsg = "Email not found.";
                return false;
        }
    }

    /// <summary>
    /// Asks the server to email a reset link; only reply "1" counts as success.
    /// </summary>
    bool ResetLicense(String userEmail, String serial)
    {
        WWWForm form = new WWWForm(); //here you create a new form connection
        form.AddField("email", userEmail);
        form.AddField("serial", serial);

        WWW www = new WWW(m_resetUrl, form);
        while (!(www.isDone))
        {
        }

        if (!String.IsNullOrEmpty(www.error))
        {
            m_activateErrorMsg = "Error connecting to license server.";
            return false;
        }

        switch (www.text)
        {
            default:
                m_activateErrorMsg = "Error sending reset email.";
                return false;
            case "1":
                return true;
            case "2":
                m_activateErrorMsg = "Serial key doesn't match the email provided.";
                return false;
            case "3":
                m_activateErrorMsg = "Email not found.";
                return false;
        }
    }

    /// <summary>
    /// Sends only the email; reply "2" here means the email was not found.
    /// </summary>
    bool ResendLicense(String userEmail)
    {
        WWWForm form = new WWWForm(); //here you create a new form connection
        form.AddField("email", userEmail);

        WWW www = new WWW(m_resendUrl, form);
        while (!(www.isDone))
        {
        }

        if (!String.IsNullOrEmpty(www.error))
        {
            m_activateErrorMsg = "Error connecting to license server.";
            return false;
        }

        switch (www.text)
        {
            default:
                m_activateErrorMsg = "Error sending reset email.";
                return false;
            case "1":
                return true;
            case "2":
                m_activateErrorMsg = "Email not found.";
                return false;
        }
    }

    /// <summary>
    /// Overwrites any stored license with a trial starting now.
    /// </summary>
    public void StartTrial()
    {
        m_active = new UserLicense("Trial", string.Empty, true, DateTime.Now);

        SaveActivatedToPrefs();
    }

    /// <summary>
    /// Precedence: both email and serial stored gives a licensed state; otherwise a trial flag of
    /// "true" gives a trial with the stored start; otherwise null.
    /// </summary>
    void LoadActiveFromPrefs()
    {        
        string activeEmail = PlayerPrefs.GetString("license_email", String.Empty);
        string activeSerial = PlayerPrefs.GetString("license_serial", String.Empty);
        string activeTrial = PlayerPrefs.GetString("license_trial", "false");
        string activeTrialStart = PlayerPrefs.GetString("license_trial_start", DateTime.Now.ToString());

        if(activeEmail != String.Empty && activeSerial != String.Empty)
        {
            m_active = new UserLicense(activeEmail, activeSerial, false, DateTime.Now);
        }
        else if (activeTrial == "true")
        {
            DateTime startTrialTime = DateTime.Now;
            // On a failed parse TryParse writes DateTime.MinValue over the preset value, so an
            // unreadable start date gives 0 days left.
            DateTime.TryParse(activeTrialStart, out startTrialTime);

            m_active = new UserLicense("Trial", String.Empty, true, startTrialTime);
        }
        else
        {
            m_active = null;
        }
    }

    /// <summary>
    /// Writes all four keys and flushes them; with no license it writes nothing, so earlier prefs
    /// stay.
    /// </summary>
    void SaveActivatedToPrefs()
    {
        if(m_active != null) 
        {
            PlayerPrefs.SetString("license_email", m_active.Email);
            PlayerPrefs.SetString("license_serial", m_active.Serial);
            PlayerPrefs.SetString("license_trial", m_active.IsTrial ? "true" : "false");
            // Stored with ToString and read back with TryParse, both using the current culture's
            // date format.
            PlayerPrefs.SetString("license_trial_start", m_active.StartTrialTime.ToString());
            PlayerPrefs.Save();
        }        
    }

    /// <summary>
    /// Counts whole elapsed days: a start 10.5 days ago gives time.Days = 10 and 20 days left, and
    /// after 30 days it stays 0. Returns -1 for a licensed or missing license.
    /// </summary>
    public int GetTrialDaysLeft()
    {
        if (m_active != null && m_active.IsTrial)
        {
            TimeSpan time = DateTime.Now - m_active.StartTrialTime;

            return Math.Max(0, 30 - time.Days);
        }
        return -1;
    }

    /// <summary>
    /// Startup check: a trial shows its panel; a stored license is validated again with the server
    /// on each call; null or a failed check shows NoLicense. A successful check leaves the dialog
    /// closed.
    /// </summary>
    public void DisplayIfTrialOrNoLicense()
    {
        LoadActiveFromPrefs();
        if (m_active != null && m_active.IsTrial)
        {
            m_guiToShow = GuiToShow.ContinueTrial;
            m_open = true;

            FlowApplication.LayoutManager.SetActiveWindow(LayoutManager.ActiveWindowTypes.PopupDialog);
        }
        else if (m_active == null || ActivateLicense(m_active.Email, m_active.Serial) == false)
        {
            m_guiToShow = GuiToShow.NoLicense;
            m_open = true;
            // Clears any message ActivateLicense just set, so the NoLicense panel opens without
            // it.
            m_activateErrorMsg = String.Empty;

            FlowApplication.LayoutManager.SetActiveWindow(LayoutManager.ActiveWindowTypes.PopupDialog);
        }
    }

    /// <summary>
    /// A trial opens its trial panel; otherwise the stored email and serial are copied into the
    /// form fields that the Deactivate button sends.
    /// </summary>
    public void ManageLicense()
    {
        LoadActiveFromPrefs();

        if (m_active != null && m_active.IsTrial)
        {
            m_guiToShow = GuiToShow.ContinueTrial;
        }
        else
        {
            m_userEmail = m_active.Email;
            m_userSerial = m_active.Serial;
            m_guiToShow = GuiToShow.ManageLicense;
        }
        m_open = true;

        m_activateErrorMsg = String.Empty;

        FlowApplication.LayoutManager.SetActiveWindow(LayoutManager.ActiveWindowTypes.PopupDialog);
    }

    /// <summary>
    /// Reads the last recorded use time and stores the current time in its place.
    /// </summary>
    void CheckClockRollback()
    {
        DateTime latestUseTime = DateTime.Parse(PlayerPrefs.GetString("latestUseTime", DateTime.Now.ToString()));
        PlayerPrefs.SetString("latestUseTime", DateTime.Now.ToString());
        PlayerPrefs.Save();
    }
}
