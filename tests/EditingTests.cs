// Jobs 12 (inspector editing), 15 (undo, duplicate, delete) and 19 (panels, status bar, resize,
// ribbon toggles), through the player's typed commands.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives a trial session through typed commands (clicks by label or point, typing, keys, mouse
/// moves and frames), then checks the scene objects the program changed and the controls it drew.
/// Each test opens its own Session with a using declaration, so its scene ends with the test.
/// Controls are located in Host.DrawnControls, either by their text or, through After, by their
/// place after a label, and ClickOn clicks the centre of a located control. All counts scene
/// objects by type to check duplicates, deletes and undos, and Edit is the click, type and return
/// that commits a field.
/// </summary>
public class EditingTests
{
	/// <summary>The control K places after the first label drawn with this text.</summary>
	private static DrawnControl After(string text, int k)
	{
		// Works in draw order: with the Position label at index 10, After("Position", 2) is
		// control 12. If no label has that text, FindIndex gives -1 and the result is control k -
		// 1, not an error.
		var controls = Host.DrawnControls.ToList();
		return controls[controls.FindIndex(c => c.Kind == "Label" && c.Text == text) + k];
	}

	private static void ClickOn(Session s, DrawnControl c)
	{
		// The invariant culture keeps a decimal point in fractional centre coordinates, whatever
		// culture the thread runs under.
		s.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", c.Rect.x + c.Rect.width / 2, c.Rect.y + c.Rect.height / 2));
	}

	private static void Edit(Session s, string field, string text)
	{
		// Return is what commits the typed value; typing alone leaves the model unchanged, as the
		// number field test shows.
		s.Run("click " + field, "type " + text, "key return");
	}

	private static T[] All<T>() where T : Object
	{
		return Object.FindObjectsOfType(typeof(T)) as T[];
	}

	[Fact]
	public void InspectorEditsNamePositionAndDropdownOfAGeneratorAndUndoesEach()
	{
		using var s = Session.WithTrial();
		s.Run("click Generator");
		GameObject go = GameObject.Find("Flowmap Generator");
		FlowmapGenerator generator = go.GetComponent<FlowmapGenerator>();

		// A generator can only be moved: its rotation and scale fields are disabled.
		Assert.True(After("Position", 2).Enabled);
		Assert.False(After("Rotation", 2).Enabled);
		Assert.False(After("Scale", 6).Enabled);

		// The name field is found by the name it shows, not by an offset from a label.
		ClickOn(s, Host.DrawnControls.First(c => c.Kind == "TextField" && c.Text == "Flowmap Generator"));
		s.Run("type River", "key return");
		Assert.Equal("River", go.name);
		Assert.Contains(" River", s.Texts);

		Edit(s, "Position +2", "12.5");
		Assert.Equal(12.5f, go.transform.position.x);

		// Clicking the current choice opens the format list; picking TGA sets format 1 and closes
		// the list, so PNG is no longer drawn.
		s.Run("click PNG (.png)");
		Assert.Contains("TGA (.tga)", s.Texts);
		s.Run("click TGA (.tga)");
		Assert.Equal(1, generator.outputFileFormat);
		Assert.DoesNotContain("PNG (.png)", s.Texts);

		// Undo runs newest first: the format goes back to 0, then position x goes back to 0, and
		// the name stays River after both.
		s.Run("key ctrl+z");
		Assert.Equal(0, generator.outputFileFormat);
		s.Run("key ctrl+z");
		Assert.Equal(0f, go.transform.position.x);
		Assert.Equal("River", go.name);

		// What is drawn after the transform fields is enabled again.
		new GameObject("after", typeof(AfterTransformFields)).GetComponent<AfterTransformFields>().target = go.transform;
		s.Run("frames 1");
		Assert.True(s.Control("After").Enabled);
	}

	/// <summary>
	/// Draws TransformInspector for target and then a button named After; the button's Enabled flag
	/// shows the GUI state the inspector leaves behind.
	/// </summary>
	private class AfterTransformFields : MonoBehaviour
	{
		public Transform target;

		private void OnGUI()
		{
			TransformInspector.DrawInspector(target);
			GUILayout.Button("After");
		}
	}

	[Fact]
	public void GeneratorSettingsAreClampedAndTrialResolutionStopsAt256()
	{
		using var s = Session.WithTrial();
		s.Run("click Generator");
		ShallowWaterSimulator sim = GameObject.Find("Flowmap Generator").GetComponent<ShallowWaterSimulator>();
		Edit(s, "Width +1", "300");
		Edit(s, "Height +1", "8");
		Edit(s, "Timestep +1", "5");
		Edit(s, "Max Simulation Steps +1", "-5");
		Edit(s, "Update Texture Delay +1", "0");
		Edit(s, "Foam Velocity Scale +1", "-1");
		Edit(s, "Gravity +1", "2");
		// Each typed value lands on its limit: width 300 goes to the trial cap 256, height 8 up to
		// 16, timestep 5 to 0.4, steps -5 to 0, delay 0 to 1, foam scale -1 to 0 and gravity 2 to
		// 1.
		Assert.Equal(256, sim.resolutionX);
		Assert.Equal(16, sim.resolutionY);
		Assert.Equal(0.4f, sim.timestep, 4);
		Assert.Equal(0, sim.maxSimulationSteps);
		Assert.Equal(1, sim.updateTextureDelayCPU);
		Assert.Equal(0f, sim.foamVelocityScale);
		Assert.Equal(1f, sim.gravity);
		// The clamped 256 is what the Width field shows, since it is drawn on the Width label's
		// row.
		Assert.Contains(Host.DrawnControls, c => c.Text == "256" && c.Rect.y == After("Width", 1).Rect.y);

		s.Run("mouse move 1100 500", "scroll -10");
		Edit(s, "Evaporation Rate +1", "3");
		Edit(s, "Accumulation Rate +1", "0");
		// Evaporation 3 comes down to 1, and accumulation 0 rises to 0.001.
		Assert.Equal(1f, sim.evaporationRate);
		Assert.Equal(0.001f, sim.outputAccumulationRate, 5);

		// The render heightmap's resolution has the same trial clamp.
		var controls = Host.DrawnControls.ToList();
		// FindLastIndex takes the last Width label, the render heightmap's, which is drawn after
		// the simulator's; +1 is its field.
		ClickOn(s, controls[controls.FindLastIndex(c => c.Text == "Width") + 1]);
		s.Run("type 5000", "key return");
		Assert.Equal(256, sim.GetComponent<FlowRenderHeightmap>().resolutionX);
	}

	[Fact]
	public void NumberFieldCommitsOnReturnOrLeavingAndDropsEditOnClickOutside()
	{
		using var s = Session.WithTrial();
		s.Run("click Generator");
		Transform t = GameObject.Find("Flowmap Generator").transform;

		// Letters and a second decimal point are dropped; a comma is a decimal point.
		s.Run("click Position +2", "type 1a2,5.7");
		// From "1a2,5.7" the letter and the later '.' are dropped and the comma stays, giving
		// "12,57"; x is still 0 until return.
		Assert.Equal("12,57", After("Position", 2).Text);
		Assert.Equal(0f, t.position.x);
		s.Run("key return");
		// On return the comma reads as a decimal point, so x becomes 12.57.
		Assert.Equal(12.57f, t.position.x, 4);

		// Focus moving to another field commits.
		s.Run("click Position +6", "type 3", "click Position +4");
		Assert.Equal(3f, t.position.z);

		// A click outside the inspector drops the edit.
		s.Run("type 7", "click 1200 60");
		Assert.Equal(0f, t.position.y);
		Assert.Equal("0.000", After("Position", 4).Text);

		// A culture with a decimal comma leaves the drawn values as they are.
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try {
			s.Run("frames 2");
			Assert.Equal(new Vector2(10f, 10f), t.GetComponent<FlowmapGenerator>().Dimensions);
		} finally {
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void TooltipShowsAfterHalfASecondOfHover()
	{
		using var s = Session.WithTrial();
		s.Run("click Generator");
		DrawnControl label = After("Timestep", 0);
		// After 20 frames of hover the tooltip is not drawn yet; after 12 more it is, and moving
		// the pointer away hides it within one frame.
		s.Run(string.Format("mouse move {0} {1}", label.Rect.x + 40, label.Rect.y + 10), "frames 20");
		Assert.DoesNotContain(s.Texts, t => t.StartsWith("Controls how large the delta time"));
		s.Run("frames 12");
		Assert.Contains(s.Texts, t => t.StartsWith("Controls how large the delta time"));
		s.Run("mouse move 600 400", "frames 1");
		Assert.DoesNotContain(s.Texts, t => t.StartsWith("Controls how large the delta time"));
	}

	[Fact]
	public void FieldStrengthFalloffForceTypeAndMeshExcludeAreEditedAndUndone()
	{
		using var s = Session.WithTrial();
		// A one-quad OBJ in the session folder, which is imported later through the Mesh dialog.
		File.WriteAllText(Path.Combine(s.Folder, "rock.obj"), "v -1 0 -1\nv 1 0 -1\nv 1 0 1\nv -1 0 1\nf 1 2 3 4\n");
		s.Run("click Force");
		FlowForceField force = All<FlowForceField>().Single();
		Assert.False(After("Scale", 4).Enabled);
		Assert.True(After("Scale", 6).Enabled);

		// Choosing None in the falloff list and confirming with Select clears the falloff texture,
		// and None is then drawn.
		s.Run("click Soft Circle", "click None", "click Select");
		Assert.Null(force.falloffTexture);
		Assert.Contains("None", s.Texts);
		Edit(s, "Strength +1", "0.25");
		Assert.Equal(0.25f, force.strength);
		s.Run("click Directional", "click Repulse");
		Assert.Equal(Flowmap.FluidForce.Repulse, force.force);

		// The first undo takes back the force type and leaves strength at 0.25; the second takes
		// back the strength, to its starting value of 1.
		s.Run("key ctrl+z");
		Assert.Equal(Flowmap.FluidForce.Directional, force.force);
		Assert.Equal(0.25f, force.strength);
		s.Run("key ctrl+z");
		Assert.Equal(1f, force.strength);

		// The Mesh dialog is pointed at the session folder through the field after Up, and
		// rock.obj is picked; the import makes an object named rock on layer 0.
		s.Run("click Mesh", "click Up +1", "type " + s.Folder, "click rock.obj", "click Select");
		GameObject rock = GameObject.Find("rock");
		Assert.Equal(0, rock.layer);
		// Ticking Exclude From Heightmap moves rock to the ExcludedGeometry layer, and undo puts
		// it back on layer 0.
		s.Run("click Exclude From Heightmap +1");
		Assert.Equal(LayerMask.NameToLayer("ExcludedGeometry"), rock.layer);
		s.Run("key ctrl+z");
		Assert.Equal(0, rock.layer);
	}

	/// <summary>Undo of a field whose falloff texture has left the library gives it None; a cleared falloff passes over asset changes.</summary>
	[Fact]
	public void FieldFalloffGoneFromTheLibraryUndoesToNone()
	{
		using var s = Session.WithTrial();
		// A 2x2 PNG in the session folder, imported as the Fluid Add field's falloff through
		// Import and the file dialog.
		File.WriteAllBytes(Path.Combine(s.Folder, "red.png"), new Texture2D(2, 2).EncodeToPNG());
		s.Run("click Fluid Add", "click Soft Circle", "click Import", "click Up +1", "type " + s.Folder, "click red.png", "click Select", "click Select");
		Edit(s, "Strength +1", "2");
		s.Run("click Window", "click Texture Browser", "click red", "click Remove", "click x", "frames 2");
		ClickOn(s, Host.DrawnControls.Last(c => c.Text == "x"));
		s.Run("key ctrl+z", "key ctrl+z");
		SimulationFieldSerializer field = All<SimulationFieldSerializer>().Single();
		// Two undos bring strength back to 1, and the falloff comes back as the asset named None,
		// not as the texture removed in the Texture Browser.
		Assert.Equal((1f, "None"), (field.GetComponent<FluidAddField>().strength, field.falloffTextureAsset.Name));

		// With no falloff set, an asset change leaves the falloff null.
		field.falloffTextureAsset = null;
		field.OnAssetChanged(TextureLibrary.Textures[0]);
		Assert.Null(field.falloffTextureAsset);
	}

	[Fact]
	public void UndoDuplicateAndDeleteThroughMenuRibbonAndKeys()
	{
		using var s = Session.WithTrial();
		s.Run("click Generator", "click Fluid Add");
		Edit(s, "Strength +1", "0.5");

		// Ctrl+D copies the selected field along with its strength of 0.5; the Edit menu's
		// Duplicate then adds a third, and all three are in the generator's Fields.
		s.Run("key ctrl+d");
		Assert.Equal(2, All<FluidAddField>().Length);
		Assert.All(All<FluidAddField>(), f => Assert.Equal(0.5f, f.strength));
		s.Run("click Edit", "click Duplicate");
		Assert.Equal(3, All<FluidAddField>().Length);
		Assert.Equal(3, GameObject.Find("Flowmap Generator").GetComponent<FlowmapGenerator>().Fields.Count);

		s.Run("click Edit");
		Assert.Contains("Undo Duplicate Selection", s.Texts);
		s.Run("click Undo Duplicate Selection");
		Assert.Equal(2, All<FluidAddField>().Length);

		// Delete removes one field, and the Undo button brings it back, after which "Undo: Delete
		// Selection" is drawn.
		s.Run("key delete");
		Assert.Single(All<FluidAddField>());
		s.Run("click Undo");
		Assert.Equal(2, All<FluidAddField>().Length);
		Assert.Contains("Undo: Delete Selection", s.Texts);

		// Shift-click in the outliner selects the range; one undo brings back all that one delete took.
		s.Run("mouse down 100 114", "mouse up 100 114", "mouse down 100 158 left shift", "mouse up 100 158 left shift", "key backspace");
		Assert.Empty(All<FlowmapGenerator>());
		Assert.Empty(All<FluidAddField>());
		s.Run("key ctrl+z");
		Assert.Single(All<FlowmapGenerator>());
		Assert.Equal(2, All<FluidAddField>().Length);
	}

	[Fact]
	public void UndoOfAGroupWithTwoEditsToOneObjectRestoresItsFirstState()
	{
		using var s = Session.WithTrial();
		s.Run("click Fluid Add");
		// Both edits fall in one undo group, so one undo restores strength 1, the state before the
		// first edit, and not 0.5.
		UndoManager.StartGroupedUndo("Two edits");
		Edit(s, "Strength +1", "0.5");
		Edit(s, "Strength +1", "0.25");
		UndoManager.EndGroupedUndo();
		s.Run("key ctrl+z");
		Assert.Equal(1f, All<FluidAddField>().Single().strength);
	}

	[Fact]
	public void PanelsCloseAndReopenAndRibbonTogglesHidePreviewsAndGizmos()
	{
		using var s = Session.WithTrial();
		s.Run("click Fluid Add");
		try {
			// The last two close buttons drawn close the Inspector and Scene Objects panels; with
			// both closed, the viewport starts at x 12.
			ClickOn(s, Host.DrawnControls.Last(c => c.Text == "x"));
			ClickOn(s, Host.DrawnControls.Last(c => c.Text == "x"));
			Assert.DoesNotContain("Inspector", s.Texts);
			Assert.DoesNotContain("Scene Objects", s.Texts);
			Assert.Equal(12f, FlowApplication.LayoutManager.ViewportRect.x);
			s.Run("click Window", "click Inspector", "click Window", "click Scene Objects");
			Assert.Equal(940f, s.Control("Inspector").Rect.x);
			Assert.Contains("Scene Objects", s.Texts);

			FluidAddField field = All<FluidAddField>().Single();
			Renderer preview = field.transform.Find("FalloffPreview").GetComponent<Renderer>();
			Renderer icon = All<IconGizmo>().Single().renderer;
			Assert.True(preview.enabled && icon.enabled);
			// The two ribbon toggles hide both the falloff preview renderer and the icon gizmo
			// renderer.
			s.Run("click Falloff Textures", "click Gizmos");
			Assert.False(preview.enabled);
			Assert.False(icon.enabled);

			s.Run("resize 1000 700");
			Assert.Contains("Resizing the window resets the simulation when using GPU acceleration.", s.Texts);
			// At 1000 by 700 the inspector's x is 660, 280 less than before, and the GPU reset
			// warning is drawn.
			Assert.Equal(660f, s.Control("Inspector").Rect.x);
		} finally {
			// These toggles are static and outlive the session, so they are set back for later
			// tests even when a check fails.
			FlowSimulationField.DrawFalloffTextures = true;
			IconGizmo.draw = WireBoundsGizmo.draw = true;
		}
	}

	[Fact]
	public void StatusBarShowsProgressWhileASceneLoads()
	{
		using var s = Session.WithTrial();
		// The scene is saved as walk.flow through the save dialog and then opened again through
		// the open dialog.
		s.Run("click Generator", "click Fluid Add", "click Force", "key ctrl+shift+s", "click Up +1", "type " + s.Folder,
			"click File name +1", "type walk", "click Save");
		Assert.Contains("Saved scene: " + Path.Combine(s.Folder, "walk.flow"), s.Texts);
		s.Run("key ctrl+o", "click walk.flow", "click Select");
		bool progress = false;
		// Progress counts as seen if any one of up to 10 frames draws both a text ending in % and
		// one starting with "Loading scene: ".
		for (int i = 0; i < 10; i++) {
			s.Run("frames 1");
			progress |= s.Texts.Any(t => t.EndsWith("%")) && s.Texts.Any(t => t.StartsWith("Loading scene: "));
		}
		Assert.True(progress);
		// Five frames later the load is done: no percentage is left, the loaded message is drawn
		// and the scene holds one force field.
		s.Run("frames 5");
		Assert.DoesNotContain(s.Texts, t => t.EndsWith("%"));
		Assert.Contains("Loaded scene: " + Path.Combine(s.Folder, "walk.flow"), s.Texts);
		Assert.Single(All<FlowForceField>());
	}
}
