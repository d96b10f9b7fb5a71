// Jobs 16 (selection), 17 (transform tools) and 18 (scene camera), through the player's
// typed mouse and key commands on the scene view.
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ViewportTests
{
	/// <summary>A generator at the origin, an add field at (3,0,0) and a force field at (-3,0,2).</summary>
	private static Session ThreeObjects(out SelectableObject generator, out SelectableObject add, out SelectableObject force)
	{
		Session s = Session.WithTrial();
		s.Run("click Generator", "click Fluid Add", "click Force");
		generator = GameObject.Find("Flowmap Generator").GetComponent<SelectableObject>();
		add = GameObject.Find("Fluid Add").GetComponent<SelectableObject>();
		force = GameObject.Find("Fluid Force").GetComponent<SelectableObject>();
		add.transform.position = new Vector3(3, 0, 0);
		force.transform.position = new Vector3(-3, 0, 2);
		s.Run("frames 2");
		return s;
	}

	/// <summary>The screen point (top-left origin) of a world point, as the commands take it.</summary>
	private static string At(Vector3 world) { return At(world, 0, 0); }

	private static string At(SelectableObject o) { return At(o.transform.position); }

	/// <summary>
	/// Pixels right and up of a world point's screen point. Whole tens of pixels give drags of round
	/// amounts, which the inspector's three-decimal fields keep as they are.
	/// </summary>
	private static string At(Vector3 world, int right, int up)
	{
		Vector3 p = RuntimeSceneCameraController.SceneCamera.WorldToScreenPoint(world);
		return string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}", Mathf.Round(p.x) + right, Mathf.Round(Screen.height - p.y) - up);
	}

	private static string Row(Session s, SelectableObject o)
	{
		Rect r = s.Control(" " + o.name).Rect;
		return string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}", r.center.x, r.center.y);
	}

	/// <summary>The active handle named so, under a parent named so (a widget or a handle).</summary>
	private static Vector3 Handle(string parent, string name)
	{
		return Host.AllGameObjects.First(g => g.activeInHierarchy && g.name == name && g.transform.parent != null
			&& g.transform.parent.gameObject.name == parent).transform.position;
	}

	/// <summary>The pointer goes to the start, presses, drags and lets go, with modifiers held.</summary>
	private static void Drag(Session s, string from, string to, string buttonAndModifiers = "left")
	{
		s.Run("mouse move " + from, "mouse down " + from + " " + buttonAndModifiers,
			"mouse move " + to + " " + buttonAndModifiers, "mouse up " + to + " " + buttonAndModifiers);
	}

	private static SelectableObject[] Selected { get { return RuntimeObjectSelection.SelectedObjects; } }

	[Fact]
	public void OutlinerClickShiftRangeCtrlToggleAndEmptySpace()
	{
		using var s = ThreeObjects(out var generator, out var add, out var force);

		s.Run("click " + Row(s, add));
		Assert.Equal(new[] { add }, Selected);
		s.Run("mouse down " + Row(s, generator) + " left shift", "mouse up " + Row(s, generator) + " left shift");
		Assert.Equal(new[] { generator, add }, Selected);
		s.Run("mouse down " + Row(s, force) + " left ctrl", "mouse up " + Row(s, force) + " left ctrl");
		s.Run("mouse down " + Row(s, generator) + " left ctrl", "mouse up " + Row(s, generator) + " left ctrl");
		Assert.Equal(new[] { add, force }, Selected);
		Assert.Contains(Host.DrawnControls, c => c.Kind == "TextField" && c.Text == "Fluid Force");

		// A click on the status bar under the outliner keeps it; empty space in the outliner clears
		// the selection, and the inspector empties.
		s.Run("click 125 790");
		Assert.Equal(new[] { add, force }, Selected);
		s.Run("click 125 500");
		Assert.Empty(Selected);
		Assert.DoesNotContain("Position", s.Texts);
	}

	[Fact]
	public void ViewportClickPicksIconGizmosFirstAndMarqueeSelects()
	{
		using var s = ThreeObjects(out var generator, out var add, out var force);
		// A quad under the generator: its icon gizmo is picked over the mesh, the mesh elsewhere.
		string obj = Path.Combine(s.Folder, "quad.obj");
		File.WriteAllText(obj, "v -2 0 -2\nv 2 0 -2\nv 2 0 2\nv -2 0 2\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nf 1/1 4/4 3/3 2/2\n");
		MeshLibrary.ImportMeshAndCreateObject(obj);
		SelectableObject quad = GameObject.Find("quad").GetComponent<SelectableObject>();

		s.Run("click " + At(generator));
		Assert.Equal(new[] { generator }, Selected);
		s.Run("click " + At(new Vector3(1, 0, -1.5f)));
		Assert.Equal(new[] { quad }, Selected);
		s.Run("mouse down " + At(add) + " left shift", "mouse up " + At(add) + " left shift");
		Assert.Equal(new[] { quad, add }, Selected);
		s.Run("mouse down " + At(quad.transform.position + new Vector3(1, 0, -1.5f)) + " left ctrl",
			"mouse up " + At(quad.transform.position + new Vector3(1, 0, -1.5f)) + " left ctrl");
		Assert.Equal(new[] { add }, Selected);

		// Shift on empty space keeps the selection; a plain click there clears it.
		s.Run("mouse down 900 700 left shift", "mouse up 900 700 left shift");
		Assert.Equal(new[] { add }, Selected);
		s.Run("click 900 700");
		Assert.Empty(Selected);

		// A marquee around the objects' points takes all four; one with Ctrl around the force field
		// alone takes it away; the marquee box shows while dragging.
		s.Run("mouse move 400 300", "mouse down 400 300 left", "mouse move 600 420 left");
		Assert.Contains(Host.DrawnControls, c => c.Kind == "Box" && c.Rect == new Rect(400, 300, 200, 120));
		s.Run("mouse move 820 500 left", "mouse up 820 500 left");
		Assert.Equal(new[] { generator, add, force, quad }.OrderBy(o => o.name), Selected.OrderBy(o => o.name));
		Drag(s, "450 340", "500 400", "left ctrl");
		Assert.DoesNotContain(force, Selected);
		Assert.Equal(3, Selected.Length);
	}

	[Fact]
	public void ShiftAddsOnlyUnselectedObjectsAndMarqueeSkipsObjectsBehindTheCamera()
	{
		using var s = ThreeObjects(out var generator, out var add, out var force);
		Transform camera = RuntimeSceneCameraController.SceneCamera.transform;
		force.transform.position = camera.position - 5 * camera.forward;
		s.Run("frames 1", "click " + At(add), "mouse down " + At(add) + " left shift", "mouse up " + At(add) + " left shift");
		Assert.Equal(new[] { add }, Selected);
		Drag(s, "400 300", "820 500", "left shift");
		Assert.Equal(new[] { add, generator }, Selected);
	}

	[Fact]
	public void ViewportClicksAndMarqueeSelectNothingWhileSelectingIsOff()
	{
		using var s = ThreeObjects(out var generator, out var add, out var force);
		RuntimeObjectSelection.CanSelect = false;
		s.Run("click " + At(add));
		Drag(s, "400 300", "820 500");
		Assert.Equal(new[] { force }, Selected);
	}

	[Fact]
	public void ToolKeysAndRibbonPickTheWidgetAndMoveDragsAlongAnAxisWithUndo()
	{
		using var s = ThreeObjects(out var generator, out var add, out var force);
		s.Run("click " + Row(s, add));
		string[] keys = { "w", "e", "r", "t", "q" };
		string[] widgets = { "MoveWidget", "RotateWidget", "ScaleWidget", "ScaleBoundsWidget", null };
		for (int i = 0; i < keys.Length; i++) {
			s.Run("key " + keys[i]);
			Assert.Equal((InteractTool)((i + 1) % 5), InteractTools.Active);
			Assert.Equal(widgets[i], Host.AllGameObjects.SingleOrDefault(g => g.activeInHierarchy && g.name.EndsWith("Widget"))?.name);
		}
		s.Run("click Move");
		Assert.Equal(InteractTool.Move, InteractTools.Active);

		// A click, or a press and release, on a handle away from the pointer drags nothing.
		string x = At(Handle("MoveWidget", "X"));
		s.Run("click " + x, "mouse move 600 700", "mouse down " + x, "mouse up " + x);
		Assert.Equal(new Vector3(3, 0, 0), add.transform.position);

		// World: the X handle points along world X, and a drag moves the field along it only.
		Drag(s, At(Handle("MoveWidget", "X")), At(Handle("MoveWidget", "X"), 40, 0));
		Assert.Equal(3.7f, add.transform.position.x, 4);
		Assert.Equal(0f, add.transform.position.z, 3);
		s.Run("key ctrl+z");
		Assert.Equal(new Vector3(3, 0, 0), add.transform.position);

		// Local (X key, then the ribbon back and forth): the handles turn with the object.
		add.transform.rotation = Quaternion.Euler(0, 90, 0);
		s.Run("key x");
		Assert.Equal(Space.Self, InteractTools.Space);
		Assert.True(Handle("MoveWidget", "X").z < -1f);
		s.Run("click World");
		Assert.Equal(Space.World, InteractTools.Space);
		s.Run("click Local");
		Assert.Equal(Space.Self, InteractTools.Space);
		Drag(s, At(Handle("MoveWidget", "Z")), At(Handle("MoveWidget", "Z"), 40, 0));
		Assert.Equal(3.7f, add.transform.position.x, 4);

		// Scale tools have no local/world choice.
		s.Run("key r");
		Assert.False(s.Control("Local").Enabled);
	}

	[Fact]
	public void WidgetDragsHonourLockedAxesAndUndo()
	{
		using var s = ThreeObjects(out var generator, out var add, out var force);

		// Rotate: the generator's rings are locked; the add field's Y ring turns it.
		s.Run("click " + Row(s, generator), "key e");
		float ring = GameObject.Find("RotateWidget").transform.localScale.x;
		Drag(s, At(generator.transform.position + ring * new Vector3(0.55f, 0, -0.65f)), At(generator.transform.position + ring * new Vector3(0.8f, 0, -0.65f)));
		Assert.Equal(Quaternion.identity, generator.transform.rotation);
		s.Run("click " + Row(s, add));
		Drag(s, At(add.transform.position + ring * new Vector3(0.55f, 0, -0.65f)), At(add.transform.position + ring * new Vector3(0.8f, 0, -0.65f)));
		Assert.NotEqual(0f, add.transform.eulerAngles.y, 1);
		Assert.True(Vector3.Dot(add.transform.up, Vector3.up) > 0.999f);
		s.Run("key ctrl+z");
		Assert.Equal(0f, add.transform.eulerAngles.y, 1);

		// Scale: the add field's Y is locked, so its Y end and the all-axes box leave Y alone.
		s.Run("key r");
		Drag(s, At(Handle("Y", "EndY")), At(Handle("Y", "EndY"), 0, 40));
		Drag(s, At(Handle("ScaleWidget", "All")), At(Handle("ScaleWidget", "All"), 20, 10));
		Assert.Equal(1f, add.transform.localScale.y);
		Assert.Equal(1.75f, add.transform.localScale.x, 4);
		Assert.Equal(1.75f, add.transform.localScale.z, 4);
		s.Run("key ctrl+z");
		Assert.Equal(Vector3.one, add.transform.localScale);

		// Scale Bounds: a generator has no Y handles; its X handle widens it, and undo restores
		// both its size and its position.
		s.Run("click " + Row(s, generator), "key t");
		Assert.DoesNotContain(Host.AllGameObjects, g => g.activeInHierarchy && g.name == "NegativeY");
		FlowmapGenerator flowmap = generator.GetComponent<FlowmapGenerator>();
		Drag(s, At(Handle("ScaleBoundsWidget", "X")), At(Handle("ScaleBoundsWidget", "X"), 40, 0));
		Assert.Equal(new Vector2(10.5f, 10), flowmap.Dimensions);
		Assert.Equal(new Vector3(0.25f, 0, 0), generator.transform.position);
		s.Run("key ctrl+z");
		Assert.Equal(new Vector2(10, 10), flowmap.Dimensions);
		Assert.Equal(Vector3.zero, generator.transform.position);
	}

	[Fact]
	public void AltLeftDragOrbitsInTheMainWindowOnly()
	{
		using var s = ThreeObjects(out var generator, out var add, out var force);
		Transform camera = RuntimeSceneCameraController.SceneCamera.transform;
		Quaternion start = camera.rotation;

		Drag(s, "600 400", "650 400", "left alt");
		Assert.NotEqual(start, camera.rotation);

		// While the file browser or a popup is the active window, the same drag leaves it be.
		Quaternion orbited = camera.rotation;
		s.Run("click Mesh");
		Drag(s, "600 400", "650 400", "left alt");
		Assert.Equal(orbited, camera.rotation);
		s.Run("click Cancel", "key ctrl+n");
		Assert.Contains("Don't Save", s.Texts);
		Drag(s, "600 400", "650 400", "left alt");
		Assert.Equal(orbited, camera.rotation);
	}

	[Fact]
	public void PanDollyWheelAndFrameSelection()
	{
		using var s = ThreeObjects(out var generator, out var add, out var force);
		Transform camera = RuntimeSceneCameraController.SceneCamera.transform;
		Quaternion rotation = camera.rotation;
		Vector3 position = camera.position;

		// Pan: moves across the view, the rotation stays.
		Drag(s, "600 400", "650 450", "middle alt");
		Assert.Equal(rotation, camera.rotation);
		Assert.Equal(0f, Vector3.Dot(camera.position - position, camera.forward), 3);
		Assert.True((camera.position - position).magnitude > 0.1f);

		// Dolly and wheel: along the view.
		position = camera.position;
		Drag(s, "600 400", "650 400", "right alt");
		Assert.True(Vector3.Dot(camera.position - position, camera.forward) > 0.1f);
		position = camera.position;
		s.Run("scroll 3");
		Assert.True(Vector3.Dot(camera.position - position, camera.forward) > 0.1f);
		// Over the outliner the wheel doesn't zoom the scene.
		position = camera.position;
		s.Run("mouse move 100 400", "scroll 3");
		Assert.Equal(position, camera.position);

		// F puts the selection in the middle of the view.
		s.Run("click " + Row(s, add), "key f");
		Rect view = FlowApplication.LayoutManager.CameraViewportRect;
		Vector3 p = RuntimeSceneCameraController.SceneCamera.WorldToScreenPoint(add.transform.position);
		Assert.InRange(p.x, view.center.x - 1, view.center.x + 1);
		Assert.InRange(p.y, view.center.y - 1, view.center.y + 1);
	}
}
