// Public calls tested directly: SaveableObject / SaveableObjectManager (job 22), Geometry and
// Popup.List (job 23).
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Fields of many kinds for the save tests. Fixed is a read-only property, and the cleanup test
	/// expects it to be dropped.
	/// </summary>
	public class Keeper : MonoBehaviour
	{
		public float speed;
		public string label;
		public Vector3 spot;
		public Color tint;
		public Quaternion turn;
		public LayerMask mask;
		public GameObject target;
		public Transform anchor;
		public Vector3[] path;
		public GameObject[] crowd;
		public List<Vector3> trail;
		public List<GameObject> group;
		public int Fixed { get { return 3; } }
	}

	public class PopupUser : MonoBehaviour
	{
		/// <summary>
		/// showList and entry go to Popup.List by ref. callbacks and seen record the callback's
		/// calls and the entry it saw, and -1 shows the callback never ran.
		/// </summary>
		public bool showList;
		public int entry;
		public int callbacks;
		public int done;
		public int seen = -1;

		private void OnGUI()
		{
			// Runs on each GUI event. The lambda reads entry when it is called, and done counts
			// the calls for which List returned true.
			if (Popup.List(new Rect(100, 100, 120, 20), ref showList, ref entry, new GUIContent("Pick"), new object[] { "a", "b", "c" }, "label", () => { callbacks++; seen = entry; })) {
				done++;
			}
		}
	}
}

public class PublicApiTests
{
	/// <summary>
	/// Nine Keeper fields are saved by name; together with the Transform's position they make ten
	/// saved variables.
	/// </summary>
	private static readonly string[] Saved = { "speed", "label", "spot", "tint", "turn", "mask", "target", "anchor", "path" };

	private static SaveableObject MakeSaveable(string name)
	{
		GameObject go = new GameObject(name, typeof(SaveableObject), typeof(Tests.Keeper));
		SaveableObject saveable = go.GetComponent<SaveableObject>();
		foreach (string variable in Saved) saveable.AddSavedVariable(variable, "Tests.Keeper");
		saveable.AddSavedVariable("position", "UnityEngine.Transform");
		return saveable;
	}

	[Fact]
	public void SaveableObject_SavesChosenVariablesByName_AndRestoresThemOnAnotherObject()
	{
		using Session s = Session.WithTrial();
		SaveableObject source = MakeSaveable("source");
		// other has no Keeper; it exists so that target and anchor can point at another saveable
		// object.
		SaveableObject other = new GameObject("other", typeof(SaveableObject)).GetComponent<SaveableObject>();
		// One frame lets the manager register the new objects by guid.
		s.Run("frames 1");
		Assert.Same(other, SaveableObjectManager.GetSaveableObject(other.Guid));
		// Adding speed a second time leaves the count at ten, nine of them on Keeper.
		source.AddSavedVariable("speed", "Tests.Keeper");
		Assert.Equal(10, source.savedVariables.Count);
		Assert.Equal(9, source.SavedVariablesOnComponentCount("Tests.Keeper"));

		Tests.Keeper k = source.GetComponent<Tests.Keeper>();
		k.speed = 2.5f; k.label = "river"; k.spot = new Vector3(1, 2, 3); k.tint = new Color(0.1f, 0.2f, 0.3f, 0.4f);
		// 1 << 8 = 256, which is the mask value expected back.
		k.turn = Quaternion.Euler(0, 90, 0); k.mask = 1 << 8; k.target = other.gameObject; k.anchor = other.transform;
		k.path = new[] { Vector3.one, Vector3.up };
		source.transform.position = new Vector3(4, 5, 6);

		MemoryStream stream = new MemoryStream();
		// Round-tripping through BinaryFormatter requires the data to be serializable, and the
		// guid must survive it.
		new BinaryFormatter().Serialize(stream, source.Serialize());
		stream.Position = 0;
		SaveableObjectData data = (SaveableObjectData)new BinaryFormatter().Deserialize(stream);
		Assert.Equal(source.Guid, data.guid);

		SaveableObject copy = MakeSaveable("copy");
		// copy has the same saved variables, so each value is written back by name, and the
		// references resolve to the same objects under other.
		Assert.True(copy.Deserialize(data));
		Tests.Keeper c = copy.GetComponent<Tests.Keeper>();
		Assert.Equal((2.5f, "river", new Vector3(1, 2, 3)), (c.speed, c.label, c.spot));
		Assert.Equal((new Color(0.1f, 0.2f, 0.3f, 0.4f), k.turn, 256), (c.tint, c.turn, (int)c.mask));
		Assert.Same(other.gameObject, c.target);
		Assert.Same(other.transform, c.anchor);
		Assert.Equal(k.path, c.path);
		Assert.Equal(new Vector3(4, 5, 6), copy.transform.position);

		// Cleanup drops names no member answers and read-only properties; a taken guid is renewed.
		copy.AddSavedVariable("gone", "Tests.Keeper");
		copy.AddSavedVariable("Fixed", "Tests.Keeper");
		copy.SavedVariableCleanup();
		Assert.Equal(10, copy.savedVariables.Count);
		copy.RemoveSavedVariable("label", "Tests.Keeper");
		Assert.False(copy.ContainsSavedVariable("label", "Tests.Keeper"));
		s.Run("frames 1");
		// Given source's guid, copy takes a new one on CheckGUID, while the manager still maps
		// that guid to source.
		copy.Guid = source.Guid;
		copy.CheckGUID();
		Assert.NotEqual(source.Guid, copy.Guid);
		Assert.Same(source, SaveableObjectManager.GetSaveableObject(source.Guid));

		// After the destroy and one frame, other's guid no longer resolves, which leaves source
		// and copy registered.
		Object.Destroy(other.gameObject);
		s.Run("frames 1");
		Assert.Null(SaveableObjectManager.GetSaveableObject(other.Guid));
		Assert.Equal(2, SaveableObjectManager.GetSaveableObjects().Length);
	}

	/// <summary>An empty slot of a GameObject array and lists of vectors and GameObjects come back as saved.</summary>
	[Fact]
	public void SaveableObject_RestoresEmptyArraySlotsAndLists()
	{
		using Session s = Session.WithTrial();
		SaveableObject source = new GameObject("source", typeof(SaveableObject), typeof(Tests.Keeper)).GetComponent<SaveableObject>();
		SaveableObject copy = new GameObject("copy", typeof(SaveableObject), typeof(Tests.Keeper)).GetComponent<SaveableObject>();
		foreach (SaveableObject o in new[] { source, copy }) {
			foreach (string variable in new[] { "crowd", "trail", "group" }) o.AddSavedVariable(variable, "Tests.Keeper");
		}
		s.Run("frames 1");
		Tests.Keeper k = source.GetComponent<Tests.Keeper>();
		// The null slot must come back as null rather than being dropped.
		k.crowd = new[] { copy.gameObject, null };
		k.trail = new List<Vector3> { Vector3.up, Vector3.one };
		k.group = new List<GameObject> { copy.gameObject };

		// The data is passed straight across here, with no formatter in between.
		Assert.True(copy.Deserialize(source.Serialize()));
		Tests.Keeper c = copy.GetComponent<Tests.Keeper>();
		Assert.Equal(k.crowd, c.crowd);
		Assert.Equal(k.trail, c.trail);
		Assert.Equal(k.group, c.group);
	}

	[Fact]
	public void Geometry_ClosestPointPlaneRayAndSphereTests()
	{
		Vector3 a = Vector3.zero, b = new Vector3(2, 0, 0);
		// The result is clamped to the segment: (1,5,0) drops to (1,0,0), (5,1,0) past b gives b,
		// and (-3,0,0) before a gives a.
		Assert.Equal(new Vector3(1, 0, 0), Geometry.ClosestPointOnLine(new Vector3(1, 5, 0), a, b));
		Assert.Equal(b, Geometry.ClosestPointOnLine(new Vector3(5, 1, 0), a, b));
		Assert.Equal(a, Geometry.ClosestPointOnLine(new Vector3(-3, 0, 0), a, b));

		Vector3 point;
		// With normal up and distance -2, the plane is y − 2 = 0, so the upward ray from the
		// origin meets it at (0,2,0).
		Assert.True(Geometry.PlaneRayIntersect(new Ray(Vector3.zero, Vector3.up), Vector3.up, -2f, out point));
		Assert.True(Vector3.Distance(new Vector3(0, 2, 0), point) < 1e-4f);
		Ray ray = new Ray(new Vector3(1, 5, 2), new Vector3(1, -2, 2));
		// The plane through (7,1,-3) with an up normal is y = 1. The ray drops 2 in y per step and
		// reaches it after 2 steps, at (1+2, 5−4, 2+4) = (3,1,6).
		Assert.True(Geometry.PlaneRayIntersect(ray, Vector3.up, new Vector3(7, 1, -3), out point));
		Assert.True(Vector3.Distance(new Vector3(3, 1, 6), point) < 1e-4f);
		// A ray along x runs parallel to a horizontal plane, so there is no hit and point is set
		// to zero.
		Assert.False(Geometry.PlaneRayIntersect(new Ray(new Vector3(5, 1, 0), Vector3.right), Vector3.up, 0f, out point));
		Assert.Equal(Vector3.zero, point);
		Assert.False(Geometry.PlaneRayIntersect(new Ray(new Vector3(5, 1, 0), Vector3.right), Vector3.up, Vector3.zero, out point));

		// Centre (1,1,0) lies 1 from the segment, so radius 1 touches and counts while 0.9 misses;
		// (3.5,0,0) is 1.5 past b, and the segment's end keeps it out.
		Assert.True(Geometry.SphereLineIntersectCheck(new Vector3(1, 1, 0), 1f, a, b));
		Assert.False(Geometry.SphereLineIntersectCheck(new Vector3(1, 1, 0), 0.9f, a, b));
		Assert.False(Geometry.SphereLineIntersectCheck(new Vector3(3.5f, 0, 0), 1f, a, b));
		// The centre lies 1.5 above the segment: radii 1 + 0.5 reach it, while 1 + 0.4 = 1.4 do
		// not.
		Assert.True(Geometry.SphereCapsuleIntersectCheck(new Vector3(1, 1.5f, 0), 1f, a, b, 0.5f));
		Assert.False(Geometry.SphereCapsuleIntersectCheck(new Vector3(1, 1.5f, 0), 1f, a, b, 0.4f));
	}

	/// <summary>Pressing the button opens the list; releasing over an entry picks it, calls back once with it picked and closes.</summary>
	[Fact]
	public void PopupList_PressOpensReleasePicksAndCloses()
	{
		// Resetting both before and in finally keeps the popup object and queued input out of
		// other tests.
		Host.Reset();
		try {
			Tests.PopupUser user = new GameObject("popup", typeof(Tests.PopupUser)).GetComponent<Tests.PopupUser>();
			Host.RunFrame();
			Assert.DoesNotContain(Host.DrawnControls, c => c.Kind == "SelectionGrid");
			// (150,110) lies inside the button at x 100..220 and y 100..120, and two frames pass
			// before the list is expected to be open.
			Host.QueueInput(HostInput.MouseDown(150, 110));
			Host.RunFrame();
			Host.RunFrame();
			Assert.True(user.showList);
			Assert.Equal(new[] { "a", "b", "c" }, Host.DrawnControls.FindAll(c => c.Kind == "SelectionGrid").ConvertAll(c => c.Text));
			Host.QueueInput(HostInput.MouseUp(150, 150));
			Host.RunFrame();
			Host.RunFrame();
			// Expected: the list closed, the third entry (index 2) picked, one callback that saw
			// index 2, and one true return.
			Assert.Equal((false, 2, 1, 1, 2), (user.showList, user.entry, user.callbacks, user.done, user.seen));
			Assert.DoesNotContain(Host.DrawnControls, c => c.Kind == "SelectionGrid");
		} finally {
			Host.Reset();
		}
	}
}
