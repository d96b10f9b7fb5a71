/*
 * Computes the screen rectangle of each editor panel from serialized sizes and the current screen
 * size, in top-left-origin GUI coordinates. Panels stack from the title menu and optional button
 * ribbon down to the status bar, with the outliner and inspector at the sides and the viewport and
 * output texture between them. A collapsed outliner or inspector keeps a 12 px strip. The class
 * also records which window holds input, keeping earlier windows on a stack so they can be
 * restored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LayoutManager : MonoBehaviour
{
	public enum ActiveWindowTypes
	{
		Main,
		FileBrowser,
		TextureBrowser,
		PopupDialog
	};

	[SerializeField] private ActiveWindowTypes m_activeWindow;
	
	[SerializeField] private float titleMenuHeight = 23.0f;
	public Rect TitleMenuPosition
	{
		get { return new Rect(0, 0, Screen.width, titleMenuHeight); }
	}

	[SerializeField] private float mainButtonRibbonHeight = 56.0f;
	[SerializeField] private bool displayMainButtonRibbon = true;
	public Rect MainButtonRibbonPosition
	{
		get { return new Rect(0, titleMenuHeight, Screen.width, mainButtonRibbonHeight); }
	}

	[SerializeField] private float outlinerWidth = 250.0f;
	public Rect OutlinerPosition
	{
		get
		{
			// Example with the defaults on a 1080-high screen: y = 23+56 = 79 and height =
			// 1080-24-79 = 977.
			return new Rect(0, titleMenuHeight + (displayMainButtonRibbon ? mainButtonRibbonHeight : 0), OutlinerWidth,
				Screen.height - statusBarHeight - (titleMenuHeight + (displayMainButtonRibbon ? mainButtonRibbonHeight : 0)));
		}
	}
	public float OutlinerWidth
	{
		get { return FlowApplication.Outliner.Open ? outlinerWidth : 12.0f; }
	}

	[SerializeField] private float inspectorWidth = 340.0f;
	public Rect InspectorPosition
	{
		get
		{
			return new Rect(Screen.width - InspectorWidth, titleMenuHeight + (displayMainButtonRibbon ? mainButtonRibbonHeight : 0),
				InspectorWidth, Screen.height - statusBarHeight - (titleMenuHeight + (displayMainButtonRibbon ? mainButtonRibbonHeight : 0)));
		}
	}
	public float InspectorWidth
	{
		get { return FlowApplication.Inspector.Open ? inspectorWidth : 12.0f; }
	}

	public Rect ViewportRect
	{
		get
		{
			float x = OutlinerWidth;
			float y = titleMenuHeight + (displayMainButtonRibbon ? mainButtonRibbonHeight : 0);
			// The viewport fills the gap between the side panels and ends above the output texture
			// and the status bar.
			float width = Screen.width - (OutlinerWidth + InspectorWidth);
			return new Rect(x, y, width,
				Screen.height - (titleMenuHeight + (displayMainButtonRibbon ? mainButtonRibbonHeight : 0) + OutputTextureHeight + statusBarHeight));
		}
	}

	public Rect CameraViewportRect
	{
		get
		{
			Rect rect = ViewportRect;
			// Converts to a bottom-left origin, as camera pixel rects use; the result works out to
			// output texture height plus status bar height.
			rect.y = Screen.height - rect.height - (displayMainButtonRibbon ? mainButtonRibbonHeight : 0) - titleMenuHeight;
			return rect;
		}
	}

	public float OutputTextureHeight
	{
		get
		{
			// 45% of the height below the title and ribbon, capped at 300. On a 1080-high screen
			// this gives min(300, 450.45) = 300. The ribbon height is subtracted even when the
			// ribbon is hidden.
			return FlowApplication.OutputTextureViewer.Open
				? Mathf.Min(300, (Screen.height - titleMenuHeight - mainButtonRibbonHeight) * 0.45f)
				: 0;
		}
	}

	public Rect OutputTexturePosition
	{
		get
		{
			Rect rect = ViewportRect;
			rect.y = ViewportRect.yMax;
			rect.height = OutputTextureHeight;
			return rect;
		}
	}

	public Rect GeneratorControlsPosition
	{
		get
		{
			// A closed side panel counts as zero width here, not as its 12 px strip.
			float x = ((FlowApplication.Outliner.Open) ? OutlinerWidth : 0);
			float y = titleMenuHeight + (displayMainButtonRibbon ? mainButtonRibbonHeight : 0);
			float width = Screen.width - ((FlowApplication.Outliner.Open ? OutlinerWidth : 0) +
				(FlowApplication.Inspector.Open ? InspectorWidth : 0));
			float height = 32;

			Rect rect = new Rect(x, y, width, height);
			return rect;
		}
	}

	[SerializeField] private float statusBarHeight = 24.0f;
	public Rect StatusBarPosition
	{
		get
		{
			return new Rect(0, Screen.height - statusBarHeight, Screen.width, statusBarHeight);
		}
	}
	
	
	public ActiveWindowTypes ActiveWindow { get { return m_activeWindow; } }

	public Texture2D collapsibleArrowLeft;
	public Texture2D collapsibleArrowRight;

	/// <summary>
	/// SetActiveWindow pushes the current window before replacing it, and SetPreviousActiveWindow
	/// pops it back; an empty stack leaves the window unchanged.
	/// </summary>
	[SerializeField] private Stack<ActiveWindowTypes> m_activeWindowStack = new Stack<ActiveWindowTypes>();

	public void SetActiveWindow(ActiveWindowTypes window)
	{
		m_activeWindowStack.Push(m_activeWindow);
		m_activeWindow = window;
	}

	public void SetActiveWindowNextFrame(ActiveWindowTypes window)
	{
		StartCoroutine(SetActiveWindowWaitNextFrame(window));
	}

	private IEnumerator SetActiveWindowWaitNextFrame(ActiveWindowTypes window)
	{
		// Waits one frame so the switch applies only after the current frame's input has been
		// handled.
		yield return null;
		m_activeWindowStack.Push(m_activeWindow);
		m_activeWindow = window;
	}

	public void SetPreviousActiveWindow()
	{
		StartCoroutine(SetPreviousWindowNextFrame());
	}

	private IEnumerator SetPreviousWindowNextFrame()
	{
		yield return null;
		if (m_activeWindowStack.Count > 0)
		{
			m_activeWindow = m_activeWindowStack.Pop();
		}
		// Clears input axes so input from the closing window does not carry over.
		Input.ResetInputAxes();
	}

	public Rect FileBrowserPosition
	{
		get
		{
			// Centred horizontally with at most 800x600, a 16 px margin on each side, and placed
			// 32 px below the ribbon.
			float width = Mathf.Min(Screen.width - 32, 800);
			float height = Mathf.Min(Screen.height - TitleMenuPosition.height - MainButtonRibbonPosition.height -
				StatusBarPosition.height - 32.0f, 600);
			return new Rect(Screen.width / 2 - width / 2, TitleMenuPosition.height + MainButtonRibbonPosition.height + 32.0f,
				width, height);
		}
	}
}
