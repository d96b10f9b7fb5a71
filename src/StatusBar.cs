/*
 * Shows a one-line status message and an optional progress bar in the layout manager's status bar
 * rectangle. Static calls queue messages and set progress on the single scene instance. Update
 * moves messages from the queue into the current slot by their minimum and maximum display times,
 * and OnGUI draws the current slot each GUI pass.
 */
using System.Collections.Generic;

using UnityEngine;

public class StatusBar : MonoBehaviour
{
	#region Nested
	private struct StatusInfo
	{
		public string	message;
		public float	minTime;
		public float	maxTime;

		public StatusInfo(string message, float minTime, float maxTime)
		{
			this.message	= message;
			this.minTime	= minTime;
			this.maxTime	= maxTime;
		}
	}
	#endregion

	#region Static
	private static StatusBar					_instance;
	#endregion

	#region Serialized
	[SerializeField]
	private float								m_progress;
	[SerializeField]
	private StatusInfo							m_currentInfo;
	[SerializeField]
	private float								m_messageStartTime;
	[SerializeField]
	private Queue<StatusInfo>					m_messages							= new Queue<StatusInfo>();
	#endregion

	#region Properties
	/// <summary>
	/// Finds the object named StatusBar if Awake has not run yet, or if the stored object was
	/// destroyed, since Unity's object test counts destroyed objects as false.
	/// </summary>
	private static StatusBar Instance
	{
		get
		{
			if (!_instance)
			{
				_instance					= GameObject.Find("StatusBar").GetComponent<StatusBar>();
			}

			return _instance;
		}
	}
	#endregion

	#region Impulse
	public static void SetProgress(float amount)
	{
		Instance.m_progress					= Mathf.Clamp01(amount);
	}

	/// <summary>
	/// With no minimum time, any message queued later replaces this one at once, and it clears
	/// after 5 seconds.
	/// </summary>
	public static void PushMessage(string message)
	{
		PushMessage(message, 0, 5);
	}

	public static void PushMessage(string message, float minTime, float maxTime)
	{
		Instance.m_messages.Enqueue(new StatusInfo(message, minTime, maxTime));
	}
	#endregion

	#region MonoBehaviour
	private void Awake()
	{
		_instance										= this;
	}
	#endregion

	#region Main
	private void Update()
	{
		// Check if current info is valid and hasn't run out.
		if (m_currentInfo.minTime > 0 && Time.time - m_messageStartTime < m_currentInfo.minTime) return;

		// Once maxTime has passed, the next queued message is taken or the bar is cleared. The
		// cleared info has maxTime 0, so it stays until a message is pushed.
		if (m_currentInfo.maxTime > 0 && Time.time - m_messageStartTime > m_currentInfo.maxTime)
		{
			if (m_messages.Count > 0)
			{
				m_currentInfo			= m_messages.Dequeue();
			}
			else
			{
				m_currentInfo			= new StatusInfo(string.Empty, 0, 0);
			}

			m_messageStartTime			= Time.time;
		}
		else
		{
			// Inside its window, the current message gives way to a waiting one at once. For
			// example, a default message shown at t=10 is replaced at t=11 if another is queued
			// then.
			if (m_messages.Count > 0)
			{
				m_currentInfo			= m_messages.Dequeue();
				m_messageStartTime		= Time.time;
			}
		}
	}

	private void OnGUI()
	{
		GUI.skin						= GuiSkinManager.Main;
		GUI.Box(FlowApplication.LayoutManager.StatusBarPosition, string.Empty, "BoxSquare");
		GUILayout.BeginArea(FlowApplication.LayoutManager.StatusBarPosition);
		GUILayout.BeginHorizontal();

		// Display the progress bar.
		if (m_progress > 0 && m_progress < 1)
		{
			// Example: a progress of 0.37 fills (128-4)*0.37, about 46 pixels, inset 2 pixels
			// inside the box, and is labelled 37%. A progress of exactly 0 or 1 hides the bar.
			Rect progressRect			= GUILayoutUtility.GetRect(128, 24, GUILayout.ExpandWidth(false));

			GUI.Box(progressRect, string.Empty, "StatusProgress");
			progressRect.x				+= 2;
			progressRect.width			-= 4;
			progressRect.width			*= m_progress;
			progressRect.y				+= 2;
			progressRect.height			-= 4;

			GUI.Box(progressRect, (m_progress * 100f).ToString("f0") + "%", "StatusProgressValue");
		}

		// Display the message.
		GUILayout.Label(m_currentInfo.message, "StatusBar");

		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}
	#endregion
}
