// The start: does the engine player's part. It builds the scene, runs frames of the engine
// stand-in and reads typed commands from standard input or from a file named on its command line;
// it ends when the application quits or the input ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class Program
{
	public static int Main(string[] args)
	{
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		Commands commands = new Commands(Console.Out);
		commands.Start();
		string line;
		while (!Host.QuitRequested && (line = input.ReadLine()) != null) {
			if (line.Trim() == string.Empty || line.TrimStart().StartsWith("#")) continue;
			if (args.Length > 0) Console.WriteLine("> " + line);
			try {
				commands.Run(line);
			} catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException) {
				Console.WriteLine("? " + e.Message);
			}
		}
		return 0;
	}
}

/// <summary>
/// The typed commands: each input command queues its events and runs the frames that deliver
/// them, plus one so the result is drawn.
/// </summary>
public class Commands
{
	private readonly TextWriter m_output;
	private Vector2 m_mouse;
	private int m_lastClickFrame = -100;
	private Vector2 m_lastClickPosition;
	private int m_clickCount;
	private readonly HashSet<KeyCode> m_heldModifiers = new HashSet<KeyCode>();

	public Commands(TextWriter output)
	{
		m_output = output;
	}

	/// <summary>Builds the scene and runs the first frames.</summary>
	public void Start()
	{
		Scene.Load();
		// The window has the focus from the start, as the engine's player tells the scripts.
		Host.SetApplicationFocus(true);
		Frames(3);
	}

	public void Frames(int count)
	{
		for (int i = 0; i < count && !Host.QuitRequested; i++) {
			Host.RunFrame();
		}
	}

	public void Run(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Trim().Substring(words[0].Length).Trim();
		switch (words[0]) {
		case "frames":
			Frames(int.Parse(words[1]));
			break;
		case "click":
			float x, y;
			if (words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				&& float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
				Click(new Vector2(x, y));
			} else {
				ClickText(rest);
			}
			break;
		case "type":
			foreach (char c in rest) {
				Host.QueueInput(new HostInput { type = HostInputType.KeyDown, position = m_mouse, character = c });
			}
			Frames(2);
			break;
		case "key":
			Key(rest);
			break;
		case "mouse":
			Mouse(words);
			break;
		case "scroll":
			Host.QueueInput(new HostInput { type = HostInputType.ScrollWheel, position = m_mouse, delta = float.Parse(words[1], CultureInfo.InvariantCulture) });
			Frames(2);
			break;
		case "resize":
			Host.SetScreenSize(int.Parse(words[1]), int.Parse(words[2]));
			Frames(3);
			break;
		case "screen":
			foreach (DrawnControl control in Host.DrawnControls) {
				m_output.WriteLine(control);
			}
			break;
		case "objects":
			Objects();
			break;
		case "quit":
			Application.Quit();
			Frames(3);
			break;
		default:
			throw new FormatException("unknown command: " + words[0]);
		}
	}

	/// <summary>
	/// "TEXT" clicks the first control drawn last frame with that text; "TEXT +K" the K-th after it.
	/// </summary>
	public void ClickText(string text)
	{
		int offset = 0;
		int plus = text.LastIndexOf(" +", StringComparison.Ordinal);
		if (plus >= 0 && int.TryParse(text.Substring(plus + 2), out offset)) {
			text = text.Substring(0, plus);
		} else {
			offset = 0;
		}
		List<DrawnControl> controls = Host.DrawnControls.ToList();
		int index = controls.FindIndex(c => c.Text != null && c.Text.Trim() == text);
		if (index < 0 || index + offset >= controls.Count) {
			throw new InvalidOperationException("no control \"" + text + "\" on screen");
		}
		Rect rect = controls[index + offset].Rect;
		Click(new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f));
	}

	public void Click(Vector2 position)
	{
		ReleaseModifiers();
		// A second click at the same point soon after the first counts as a double click.
		m_clickCount = position == m_lastClickPosition && Time.frameCount - m_lastClickFrame < 30 ? m_clickCount + 1 : 1;
		MoveTo(position);
		Host.QueueInput(new HostInput { type = HostInputType.MouseDown, position = position, button = 0, clickCount = m_clickCount });
		Host.RunFrame();
		Host.QueueInput(new HostInput { type = HostInputType.MouseUp, position = position, button = 0, clickCount = m_clickCount });
		Host.RunFrame();
		m_lastClickFrame = Time.frameCount;
		m_lastClickPosition = position;
		Frames(2);
	}

	/// <summary>"ctrl+shift+s": the keys go down together for a frame, then up.</summary>
	public void Key(string keys)
	{
		ReleaseModifiers();
		List<KeyCode> codes = keys.Split('+').Select(KeyFromName).ToList();
		foreach (KeyCode code in codes) {
			Host.QueueInput(new HostInput { type = HostInputType.KeyDown, position = m_mouse, keyCode = code });
		}
		Host.RunFrame();
		foreach (KeyCode code in codes) {
			Host.QueueInput(new HostInput { type = HostInputType.KeyUp, position = m_mouse, keyCode = code });
		}
		Frames(3);
	}

	private static KeyCode KeyFromName(string name)
	{
		switch (name.ToLowerInvariant()) {
		case "ctrl": return KeyCode.LeftControl;
		case "shift": return KeyCode.LeftShift;
		case "alt": return KeyCode.LeftAlt;
		case "enter": return KeyCode.Return;
		case "del": return KeyCode.Delete;
		case "esc": return KeyCode.Escape;
		}
		if (name.Length == 1 && char.IsDigit(name[0])) return (KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + name);
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	/// <summary>Lets go of the modifiers that the last mouse event held: a click or a key comes without them.</summary>
	private void ReleaseModifiers()
	{
		foreach (KeyCode code in m_heldModifiers) {
			Host.QueueInput(new HostInput { type = HostInputType.KeyUp, position = m_mouse, keyCode = code });
		}
		m_heldModifiers.Clear();
	}

	/// <summary>"mouse down|move|up X Y [left|right|middle] [alt|shift|ctrl]": one mouse event.</summary>
	public void Mouse(string[] words)
	{
		Vector2 position = new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));
		int button = 0;
		HashSet<KeyCode> modifiers = new HashSet<KeyCode>();
		foreach (string word in words.Skip(4)) {
			switch (word) {
			case "left": button = 0; break;
			case "right": button = 1; break;
			case "middle": button = 2; break;
			default: modifiers.Add(KeyFromName(word)); break;
			}
		}
		// The named modifiers are held for this event; others are let go.
		foreach (KeyCode code in m_heldModifiers.Except(modifiers).ToList()) {
			Host.QueueInput(new HostInput { type = HostInputType.KeyUp, position = m_mouse, keyCode = code });
			m_heldModifiers.Remove(code);
		}
		foreach (KeyCode code in modifiers.Except(m_heldModifiers).ToList()) {
			Host.QueueInput(new HostInput { type = HostInputType.KeyDown, position = m_mouse, keyCode = code });
			m_heldModifiers.Add(code);
		}
		HostInputType type;
		switch (words[1]) {
		case "down": type = HostInputType.MouseDown; break;
		case "up": type = HostInputType.MouseUp; break;
		case "move": type = HostInputType.MouseMove; break;
		default: throw new FormatException("mouse down, move or up");
		}
		if (type != HostInputType.MouseMove) MoveTo(position);
		m_mouse = position;
		Host.QueueInput(new HostInput { type = type, position = position, button = button, clickCount = 1 });
		Host.RunFrame();
		if (type == HostInputType.MouseUp) {
			Frames(1);
		}
	}

	/// <summary>A real mouse reaches a point before it presses or lets go there: the pointer moves in a frame of its own.</summary>
	private void MoveTo(Vector2 position)
	{
		if (position == m_mouse) return;
		m_mouse = position;
		Host.QueueInput(new HostInput { type = HostInputType.MouseMove, position = position });
		Host.RunFrame();
	}

	/// <summary>Active scene objects that can be clicked: name, world position, point on screen.</summary>
	public void Objects()
	{
		Camera camera = RuntimeSceneCameraController.SceneCamera;
		foreach (GameObject go in Host.AllGameObjects) {
			if (!go.activeInHierarchy || (go.GetComponent<SelectableObject>() == null && go.GetComponent<Collider>() == null)) continue;
			Vector3 world = go.transform.position;
			Vector3 screen = camera.WorldToScreenPoint(world);
			m_output.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}  world ({1:0.###}, {2:0.###}, {3:0.###})  screen ({4:0}, {5:0}){6}",
				go.name, world.x, world.y, world.z, screen.x, Screen.height - screen.y, screen.z < 0 ? " behind camera" : string.Empty));
		}
	}
}
