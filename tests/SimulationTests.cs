// Jobs 5, 6, 8, 9, 10 and 11 through the player's typed commands, and the rules of the simulation
// in src/Flowmap (fields, force and slope, collision, borders, max steps, raw and TGA files) on
// objects made by the program's own factory.
using System;
using System.IO;
using System.Linq;
using Flowmap;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The first half of these tests finds drawn controls by their label text and drives them with
/// typed click, type and key commands, then checks the components behind them. The second half
/// builds objects with FlowmapObjectFactory and advances frames directly through Session.Commands.
/// Each test opens its own Session, and disposing it resets Host before the next test.
/// </summary>
public class SimulationTests
{
	/// <summary>The control k places after the nth control drawn with this (trimmed) text.</summary>
	private static DrawnControl After(string text, int k = 1, int nth = 0)
	{
		var controls = Host.DrawnControls.ToList();
		int i = -1;
		// Loops nth + 1 times, and each FindIndex starts just past the previous match, so nth = 1
		// gives the second control with that trimmed text. Labels drawn with leading spaces still
		// match.
		for (int n = 0; n <= nth; n++) i = controls.FindIndex(i + 1, c => c.Text != null && c.Text.Trim() == text);
		// The answer depends only on draw order. After("Width") is the control drawn right after
		// the Width label, and k = 2 skips one more.
		return controls[i + k];
	}

	private static void Click(Session s, DrawnControl c)
	{
		// Clicks the centre of the control's rect. Invariant formatting writes any half pixel with
		// a period whatever the culture, so x 100, width 50, y 20, height 25 gives "click 125
		// 32.5".
		s.Run(FormattableString.Invariant($"click {c.Rect.x + c.Rect.width / 2} {c.Rect.y + c.Rect.height / 2}"));
	}

	private static void Edit(Session s, DrawnControl field, string text)
	{
		// The click focuses the field, the text is typed, and Return commits it. Callers then read
		// the result from the component.
		Click(s, field);
		s.Run("type " + text, "key return");
	}

	/// <summary>In an open file browser: types the folder, picks the file if one is named, Select.</summary>
	private static void Browse(Session s, string folder, string file = null)
	{
		s.Run("click Up +1", "type " + folder, "key return");
		// With no file named, Select takes the typed folder itself. That is how output folders are
		// chosen.
		if (file != null) s.Run("click " + file);
		s.Run("click Select");
	}

	/// <summary>A new generator from the ribbon, its simulation set to 16 x 16 cells and the given max steps.</summary>
	private static ShallowWaterSimulator RibbonGenerator(Session s, int maxSteps)
	{
		s.Run("click Generator");
		Edit(s, After("Width"), "16");
		Edit(s, After("Height"), "16");
		Edit(s, After("Max Simulation Steps"), maxSteps.ToString());
		// GameObject.Find by name returns a single object, so this expects only one generator
		// named so in the scene.
		return GameObject.Find("Flowmap Generator").GetComponent<ShallowWaterSimulator>();
	}

	private static string[] Files(string folder)
	{
		// Only file names are kept, sorted, so the assertions compare against a fixed order rather
		// than the directory's listing order.
		return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
	}

	[Fact]
	public void RibbonGeneratorHasPreviewGizmosSerializerRenderHeightmapAndEarlierFields()
	{
		using var s = Session.WithTrial();
		// The field is created before the generator. The assertion below shows that a generator
		// made later still links to it.
		s.Run("click Fluid Add", "click Generator");
		GameObject go = RuntimeObjectSelection.ActiveObject.gameObject;
		FlowmapGenerator generator = go.GetComponent<FlowmapGenerator>();
		ShallowWaterSimulator sim = go.GetComponent<ShallowWaterSimulator>();
		Assert.Equal("Flowmap Generator", go.name);
		Assert.Contains(GameObject.Find("Fluid Add").GetComponent<FluidAddField>(), generator.Fields);

		// The preview plane is a child of the generator, and its material shows the simulator's
		// accumulated velocity texture.
		FlowmapPreviewPlane plane = go.GetComponent<FlowmapGeneratorInspector>().PreviewPlane;
		Assert.Same(go.transform, plane.transform.parent);
		Assert.Same(sim.VelocityAccumulatedTexture, plane.ActiveMaterial.GetTexture("_FlowmapTex"));
		Assert.NotNull(go.GetComponent<FlowmapGeneratorGizmos>());
		Assert.NotNull(go.GetComponent<HeightmapRenderGizmo>());
		Assert.NotNull(go.GetComponent<SelectableObject>().gizmo);
		Assert.IsType<FlowRenderHeightmap>(generator.Heightmap);

		// Settings typed in the inspector come back through the serializer.
		Edit(s, After("Dimensions", 2), "20");
		// The second control after the Dimensions label holds x, as the copy's Dimensions.x
		// checks.
		Edit(s, After("Width"), "64");
		SerializableObjectData data = go.GetComponent<FlowmapGeneratorSerializer>().GetSerializedData();
		// Rebuilds an object from the serialized data through the factory. The copy must carry the
		// typed values and the Render heightmap style.
		GameObject copy = FlowmapObjectFactory.CreateSerializedObject(data).gameObject;
		Assert.Equal(20f, copy.GetComponent<FlowmapGenerator>().Dimensions.x);
		Assert.Equal(64, copy.GetComponent<ShallowWaterSimulator>().resolutionX);
		Assert.Equal(HeightmapStyle.Render, copy.GetComponent<FlowmapGeneratorSerializer>().heightmapStyle);
	}

	/// <summary>Wire bounds with height outline the whole box: each of its 8 corners ends 3 edges.</summary>
	[Fact]
	public void WireBoundsWithHeightJoinTopAndBottomCorners()
	{
		// No session is needed here, only a bare object on a reset host.
		Host.Reset();
		WireBoundsGizmo box = new GameObject("Box").AddComponent<WireBoundsGizmo>();
		var lines = (Vector3[])typeof(WireBoundsGizmo).GetMethod("GetBounds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(box, null);
		Assert.Equal(8, lines.Distinct().Count());
		// Eight distinct points, each appearing three times, make 24 entries. Read as endpoint
		// pairs, that is the 12 edges of a box.
		Assert.All(lines, corner => Assert.Equal(3, lines.Count(p => p.Equals(corner))));
	}

	[Fact]
	public void RibbonFieldsLinkToEveryGenerator()
	{
		using var s = Session.WithTrial();
		// Two generators come first, then one field of each kind. Each generator must list all
		// four fields in creation order.
		s.Run("click Generator", "click Generator", "click Fluid Add", "click Fluid Remove", "click Force", "click Collision");
		var generators = Object.FindObjectsOfType(typeof(FlowmapGenerator)) as FlowmapGenerator[];
		Assert.Equal(2, generators.Length);
		foreach (FlowmapGenerator generator in generators) {
			Assert.Equal(new[] { typeof(FluidAddField), typeof(FluidRemoveField), typeof(FlowForceField), typeof(HeightmapField) },
				generator.Fields.Select(f => f.GetType()));
		}
		Assert.Equal(new[] { FieldPass.AddFluid, FieldPass.RemoveFluid, FieldPass.Force, FieldPass.Heightmap },
			generators[0].Fields.Select(f => f.Pass));
		// The row text is matched with the leading space it is drawn with.
		Assert.Contains(" Fluid Collision", s.Texts);
		Assert.Contains("Strength", s.Texts);
		// The add field's inspector gave it the default falloff; the collision field has none.
		Assert.Equal("Soft Circle", generators[0].Fields[0].falloffTexture.name);
		Assert.Null(generators[0].Fields[3].falloffTexture);
	}

	[Fact]
	public void SimulatePauseResetMaxStepsAndContinuous()
	{
		using var s = Session.WithTrial();
		ShallowWaterSimulator sim = RibbonGenerator(s, 10);
		// After 2 frames the run is still under way, and the Simulate button is disabled while it
		// is.
		s.Run("click Simulate", "frames 2");
		Assert.True(sim.Simulating);
		Assert.False(s.Control("Simulate").Enabled);
		s.Run("click Pause");
		int paused = sim.SimulationStepsCount;
		s.Run("frames 3");
		// Three frames while paused leave the step count where the pause left it.
		Assert.Equal(paused, sim.SimulationStepsCount);
		Assert.Contains("Current Simulation Step: " + paused + "/10", s.Texts);

		// Fifteen frames are more than enough to reach the maximum of 10. The count stops at
		// exactly 10 and the bake message appears.
		s.Run("click Simulate", "frames 15");
		Assert.False(sim.Simulating);
		Assert.Equal(10, sim.SimulationStepsCount);
		Assert.Contains("Finished baking generator: Flowmap Generator", s.Texts);

		s.Run("click Continuous Simulation +1", "click Simulate", "frames 5");
		Assert.True(sim.Simulating);
		// A count above 12 shows the run went past the maximum of 10 once continuous simulation
		// was ticked.
		Assert.True(sim.SimulationStepsCount > 12);

		s.Run("click Reset");
		Assert.False(sim.Simulating);
		Assert.Contains("Current Simulation Step: 0/10", s.Texts);

		// A negative maximum becomes 0: no maximum, and no bake.
		Edit(s, After("Max Simulation Steps"), "-5");
		Assert.Equal(0, sim.maxSimulationSteps);
		// Contains matches whole texts, so the label must now read without the "/max" part.
		Assert.Contains("Current Simulation Step: 0", s.Texts);
		Assert.False(s.Control("Bake").Enabled);
	}

	[Fact]
	public void BakeAndWriteAllWriteTheChosenTexturesToTheBrowsedFolder()
	{
		using var s = Session.WithTrial();
		string folder = Directory.CreateDirectory(Path.Combine(s.Folder, "out")).FullName;
		ShallowWaterSimulator sim = RibbonGenerator(s, 10);
		// Bake stays disabled before an output folder has been browsed.
		Assert.False(s.Control("Bake").Enabled);
		s.Run("click Browse");
		Browse(s, folder);
		// The stored path may end with a slash, so it is trimmed before comparing.
		Assert.Equal(folder, sim.outputFolderPath.TrimEnd('/'));
		Edit(s, After("Output Prefix"), "a_");

		// Twelve frames cover the 10 steps, after which the bake writes its files.
		s.Run("click Bake", "frames 12");
		Assert.Equal(new[] { "a_Flowmap.png" }, Files(folder));
		Assert.Contains("Finished baking generator: Flowmap Generator", s.Texts);

		s.Run("click PNG (.png)", "click TGA (.tga)", "click Output Height/Fluid +1", "click Simulate Foam +1", "click Output Foam Separately +1");
		s.Run("click Bake", "frames 12");
		// The PNG from the first bake is still in the folder, so four files are listed.
		Assert.Equal(new[] { "a_Flowmap.png", "a_Flowmap.tga", "a_Foam.tga", "a_HeightAndFluid.tga" }, Files(folder));

		foreach (string file in Directory.GetFiles(folder)) File.Delete(file);
		// Write All writes the textures at once, without another bake, in the format now chosen.
		s.Run("click Write All");
		Assert.Equal(new[] { "a_Flowmap.tga", "a_Foam.tga", "a_HeightAndFluid.tga" }, Files(folder));
	}

	[Fact]
	public void OutputTextureViewerShowsSelectsAndSavesTheOutputs()
	{
		using var s = Session.WithTrial();
		s.Run("click Window", "click Output Textures");
		// The viewer is opened before any generator exists, so it shows the empty message.
		Assert.Contains("No Generator Selected", s.Texts);
		ShallowWaterSimulator sim = RibbonGenerator(s, 10);
		s.Run("click Simulate", "frames 10");
		Assert.Contains("Output for Generator: Flowmap Generator", s.Texts);
		Assert.Contains(sim.VelocityAccumulatedTexture.name, s.Texts);
		Assert.Contains(sim.HeightFluidTexture.name, s.Texts);
		Assert.Contains("Heightmap", Host.DrawnControls.Where(c => c.Kind == "Texture").Select(c => c.Text));

		// Closed by its x, opened again from the inspector.
		Rect box = s.Control("Output for Generator: Flowmap Generator").Rect;
		// Several "x" controls can be drawn. The close button taken is the last one whose right
		// edge and top match the viewer's box.
		Click(s, Host.DrawnControls.Last(c => c.Text == "x" && c.Rect.xMax == box.xMax && c.Rect.y == box.y));
		Assert.DoesNotContain("Output for Generator: Flowmap Generator", s.Texts);
		s.Run("click View Output Textures");

		s.Run("click Select All");
		Assert.All(new[] { " Flowmap", " Height and Fluid", " Heightmap" }, t => Assert.Equal("on", s.Control(t).Value));
		s.Run("click Select None", "click Height and Fluid", "click Save Selected");
		string one = Directory.CreateDirectory(Path.Combine(s.Folder, "one")).FullName;
		Browse(s, one);
		// The chosen output is saved without a prefix.
		Assert.Equal(new[] { "HeightAndFluid.png" }, Files(one));

		s.Run("click Select All", "click Save Selected");
		string all = Directory.CreateDirectory(Path.Combine(s.Folder, "all")).FullName;
		Browse(s, all);
		Assert.Equal(new[] { "Flowmap.png", "HeightAndFluid.png", "Heightmap.png" }, Files(all));
	}

	[Fact]
	public void HeightmapStylesRenderTextureRawAndNone()
	{
		using var s = Session.WithTrial();
		// A box 4 wide in x and z and 2 high in y, from eight vertices and six quad faces.
		File.WriteAllText(Path.Combine(s.Folder, "box.obj"),
			"v -2 -1 -2\nv 2 -1 -2\nv 2 -1 2\nv -2 -1 2\nv -2 1 -2\nv 2 1 -2\nv 2 1 2\nv -2 1 2\n" +
			"f 1 2 3 4\nf 8 7 6 5\nf 1 5 6 2\nf 2 6 7 3\nf 3 7 8 4\nf 4 8 5 1\n");
		Texture2D slope = new Texture2D(8, 8);
		// The value is 1 - column / 8, so column 0 is white and column 7 is 0.125. The ground
		// falls along x.
		slope.SetPixels(Enumerable.Range(0, 64).Select(i => Color.white * (1 - i % 8 / 8f)).ToArray());
		File.WriteAllBytes(Path.Combine(s.Folder, "slope.png"), slope.EncodeToPNG());
		// A 16 x 16 raw image of 16-bit values 65535 - column * 4000, in BitConverter's machine
		// byte order. Column 0 is 65535 and column 15 is 5535.
		File.WriteAllBytes(Path.Combine(s.Folder, "slope.raw"), Enumerable.Range(0, 256).SelectMany(i => BitConverter.GetBytes((ushort)(65535 - i % 16 * 4000))).ToArray());

		s.Run("click Mesh");
		Browse(s, s.Folder, "box.obj");
		Assert.NotNull(GameObject.Find("box"));
		s.Run("click Generator", "mouse move 1100 450", "scroll -40");
		GameObject go = GameObject.Find("Flowmap Generator");

		// Render: the box's cross-section in Deep Water, its top between -min and max on Surface.
		Assert.Equal("Render", After("Heightmap").Text);
		Edit(s, After("Heightmap", 3), "16");
		Edit(s, After("Heightmap", 5), "16");
		Edit(s, After("Height Max"), "2");
		Click(s, After("Preview Heightmap"));
		FlowRenderHeightmap render = go.GetComponent<FlowRenderHeightmap>();
		// The width of 16 shows the two edits above sized the render texture.
		Assert.Equal(16, render.HeightmapTexture.width);
		Assert.Equal(1f, render.GetHeight(0.5f, 0.5f));
		// The centre lies inside the box's cross-section and reads 1. The point at u = 0.1 lies
		// outside the box and reads 0.
		Assert.Equal(0f, render.GetHeight(0.1f, 0.5f));
		Assert.NotNull(GameObject.Find("HeightmapPreview"));
		Click(s, After("Heightmap", 7));
		s.Run("click Surface");
		// The expected value is (top + min) / (max + min) with top 1 and max 2. That gives 2/3
		// when the minimum is 1.
		Assert.Equal((1f + 1f) / 3f, render.GetHeight(0.5f, 0.5f), 3);

		// Texture: picked in the texture browser after importing it, shown and displacing the preview.
		Click(s, After("Heightmap"));
		s.Run("click Texture", "click None", "click Import");
		Browse(s, s.Folder, "slope.png");
		s.Run("click Select");
		FlowTextureHeightmap textureHeightmap = go.GetComponent<FlowTextureHeightmap>();
		// Picking the Texture style replaces the render heightmap component.
		Assert.Null(go.GetComponent<FlowRenderHeightmap>());
		Assert.Equal("slope", textureHeightmap.HeightmapTexture.name);
		Assert.False(textureHeightmap.isRaw);
		Click(s, After("Preview Heightmap"));
		Click(s, After("Displace Preview"));
		Assert.Equal(1f, go.GetComponent<FlowmapGeneratorInspector>().PreviewPlane.ActiveMaterial.GetFloat("_Displacement"));

		// A 16-bit raw texture, imported with its size.
		s.Run("click slope", "click Import 16bit RAW");
		Browse(s, s.Folder, "slope.raw");
		string path = Path.Combine(s.Folder, "slope.raw");
		// The second and fourth controls after the path label take the raw image's width and
		// height.
		Edit(s, After(path, 2), "16");
		Edit(s, After(path, 4), "16");
		Click(s, After(path, 8));
		Click(s, s.Control("slope Preview"));
		s.Run("click Select");
		Assert.True(textureHeightmap.isRaw);
		// u = 0.5 / 16 is the centre of column 0, whose value 65535 reads as 1. Column 15's 5535
		// reads as 5535 / 65535.
		Assert.Equal(1f, textureHeightmap.GetHeight(0.5f / 16, 0.5f), 3);
		Assert.Equal(5535f / 65535f, textureHeightmap.GetHeight(15.5f / 16, 0.5f), 3);
		// its preview is grey
		Color shown = ((Texture2D)GameObject.Find("HeightmapPreview").GetComponent<MeshRenderer>().sharedMaterial.mainTexture).GetPixel(15, 0);
		Assert.Equal(shown.r, shown.g);
		// Red equal to green means grey. The 0.004 band is about one 8-bit step of 1/255.
		Assert.InRange(shown.r, 5535f / 65535f - 0.004f, 5535f / 65535f + 0.004f);

		Click(s, After("Heightmap"));
		s.Run("click None");
		// Choosing None removes every FlowHeightmap component from the generator.
		Assert.Null(go.GetComponent<FlowHeightmap>());
	}

	// ---- rules of the simulation, on objects made by the factory ----

	private static ShallowWaterSimulator NewSimulator(Session s)
	{
		ShallowWaterSimulator sim = FlowmapObjectFactory.GetFlowmapGenerator().GetComponent<ShallowWaterSimulator>();
		sim.resolutionX = sim.resolutionY = 16;
		sim.updateTextureDelayCPU = 1;
		// Evaporation is turned off for the fluid totals compared in the tests below.
		sim.evaporationRate = 0;
		// One frame lets the new generator run before the tests change or read it.
		s.Commands.Frames(1);
		return sim;
	}

	private static void Simulate(Session s, ShallowWaterSimulator sim, int steps)
	{
		// Every run starts from a reset state, so runs within a test compare like with like.
		sim.Reset();
		sim.StartSimulating();
		s.Commands.Frames(steps);
		sim.StopSimulating();
	}

	private static GameObject Field(GameObject go, Vector3 position, Vector3 scale, float yRotation = 0)
	{
		go.transform.position = position;
		go.transform.localScale = scale;
		go.transform.rotation = Quaternion.Euler(0, yRotation, 0);
		return go;
	}

	/// <summary>Fluid of the columns from x0 to x1 (exclusive), from the height and fluid texture.</summary>
	private static float Fluid(ShallowWaterSimulator sim, int x0 = 0, int x1 = 16)
	{
		Color[] pixels = sim.HeightFluidTexture.GetPixels();
		// Column is i % 16, which matches the 16 x 16 resolution set in NewSimulator. Green holds
		// the fluid. For example, x0 = 9 and x1 = 16 sum columns 9 to 15.
		return Enumerable.Range(0, pixels.Length).Where(i => i % 16 >= x0 && i % 16 < x1).Sum(i => pixels[i].g);
	}

	[Fact]
	public void AddAndRemoveFieldsChangeTheFluid()
	{
		using var s = Session.WithTrial();
		ShallowWaterSimulator sim = NewSimulator(s);
		Simulate(s, sim, 20);
		float none = Fluid(sim);

		GameObject add = Field(FlowmapObjectFactory.GetFluidAddField(), Vector3.zero, new Vector3(4, 1, 4));
		Simulate(s, sim, 20);
		// A 4 x 4 add field at the centre must raise the total by more than 1 over the run with no
		// fields.
		Assert.True(Fluid(sim) > none + 1, "add field");

		// The add field is removed first, so only the remove field acts in the next run.
		Object.Destroy(add);
		Field(FlowmapObjectFactory.GetFluidRemoveField(), Vector3.zero, new Vector3(4, 1, 4));
		Simulate(s, sim, 20);
		Assert.True(Fluid(sim) < none - 1, "remove field");
	}

	[Theory]
	[InlineData("force +X")]
	[InlineData("slope +X")]
	public void ForceAndSlopeGiveFlowTheirWayInTheWrittenFlowmap(string setup)
	{
		using var s = Session.WithTrial();
		ShallowWaterSimulator sim = NewSimulator(s);
		if (setup.StartsWith("force")) {
			// A 90 degree turn about y points the force field's push along +X.
			Field(FlowmapObjectFactory.GetFluidForceField(), Vector3.zero, new Vector3(10, 1, 10), 90);
		} else {
			// Ground falling from -X to +X.
			sim.GetComponent<FlowmapGeneratorSerializer>().SetHeightmapStyle(HeightmapStyle.Texture);
			// One frame lets the texture heightmap component appear before its texture is set.
			s.Commands.Frames(1);
			Texture2D slope = new Texture2D(16, 16);
			// The value 1 - column / 16 makes column 0 highest, so the slope runs down towards +X.
			slope.SetPixels(Enumerable.Range(0, 256).Select(i => Color.white * (1 - i % 16 / 16f)).ToArray());
			sim.GetComponent<FlowTextureHeightmap>().HeightmapTexture = slope;
			sim.fluidDepth = FluidDepth.Surface;
		}
		Simulate(s, sim, 30);
		// Format 1 writes TGA, which the file read below expects.
		sim.GetComponent<FlowmapGenerator>().outputFileFormat = 1;
		sim.outputFolderPath = s.Folder;
		sim.WriteAllTextures();

		Color[] flowmap = TextureUtilities.ImportTGA(Path.Combine(s.Folder, "Flowmap.tga")).GetPixels();
		float along = flowmap.Average(c => c.r);
		float across = flowmap.Average(c => c.g);
		Assert.True(along > 0.55f, setup + ": " + along);
		// Red above 0.55 is taken as flow along +X. Green within 0.02 of 0.5 is taken as no flow
		// across.
		Assert.InRange(across, 0.48f, 0.52f);
	}

	[Fact]
	public void CollisionFieldBlocksFlow()
	{
		using var s = Session.WithTrial();
		ShallowWaterSimulator sim = NewSimulator(s);
		sim.initialFluidAmount = 0;
		// With no initial fluid, all fluid comes from this field, which spans x from -5 to -2,
		// left of the wall at 0.
		Field(FlowmapObjectFactory.GetFluidAddField(), new Vector3(-3.5f, 0, 0), new Vector3(3, 1, 10));
		GameObject wall = Field(FlowmapObjectFactory.GetFluidCollisionField(), Vector3.zero, new Vector3(1, 1, 12));
		Simulate(s, sim, 40);
		// The two middle columns, around the wall at x = 0, are left out of both sums.
		Assert.True(Fluid(sim, 0, 7) > 1);
		Assert.Equal(0f, Fluid(sim, 9, 16));

		Object.Destroy(wall);
		Simulate(s, sim, 40);
		Assert.True(Fluid(sim, 9, 16) > 0.1f);
	}

	[Fact]
	public void BorderCollideKeepsFluidInAndPassThroughLetsItLeave()
	{
		using var s = Session.WithTrial();
		ShallowWaterSimulator sim = NewSimulator(s);
		Field(FlowmapObjectFactory.GetFluidForceField(), Vector3.zero, new Vector3(10, 1, 10), 90);
		sim.initialFluidAmount = 0.2f;
		// Reset puts the new initial amount into the texture before the total is measured.
		sim.Reset();
		float initial = Fluid(sim);
		Simulate(s, sim, 30);
		// within the 8-bit rounding of the texture's 256 cells
		Assert.InRange(Fluid(sim), initial - 0.5f, initial + 0.5f);

		sim.borderCollision = SimulationBorderCollision.PassThrough;
		Simulate(s, sim, 30);
		// With pass-through borders, the force pushes fluid out, so more than a fifth of it is
		// lost.
		Assert.True(Fluid(sim) < initial * 0.8f);
	}

	[Fact]
	public void MaxStepsStopsWritesAndRaisesTheEventUnlessContinuous()
	{
		using var s = Session.WithTrial();
		ShallowWaterSimulator sim = NewSimulator(s);
		int raised = 0;
		sim.OnMaxStepsReached += () => raised++;
		sim.maxSimulationSteps = 5;
		sim.writeToFileOnMaxSimulationSteps = true;
		// The folder is not created here. The writer must create it, since its files are listed
		// below.
		sim.outputFolderPath = Path.Combine(s.Folder, "max");
		sim.outputPrefix = "m_";
		sim.StartSimulating();
		s.Commands.Frames(10);
		Assert.False(sim.Simulating);
		Assert.Equal(5, sim.SimulationStepsCount);
		// The run stops at 5 of the 10 frames, and the event fires once.
		Assert.Equal(1, raised);
		Assert.Equal(new[] { "m_Flowmap.png" }, Files(sim.outputFolderPath));

		sim.continuousSimulation = true;
		Simulate(s, sim, 10);
		// After a reset, 10 frames give 10 steps here, one per frame. The continuous run passes
		// the maximum without stopping, yet the event still fires a second time.
		Assert.Equal(10, sim.SimulationStepsCount);
		Assert.Equal(2, raised);
	}

	[Fact]
	public void RawFilesReadInBothByteOrdersAndThrowOnTheWrongSize()
	{
		using var s = Session.WithTrial();
		string path = Path.Combine(s.Folder, "h.raw");
		// 2 x 2, top row first: 0x0102 0x0304 / 0x0506 0x0708 in PC (little-endian) order.
		File.WriteAllBytes(path, new byte[] { 2, 1, 4, 3, 6, 5, 8, 7 });
		Texture2D pc = TextureUtilities.ReadRawImageToTexture(path, 2, 2, true);
		// GetPixel row 1 is the top row. In PC order the high byte goes to red and the low byte to
		// green, so 0x0102 gives red 1 and green 2.
		Assert.Equal(new Color(1 / 255f, 2 / 255f, 0, 1), pc.GetPixel(0, 1));
		Assert.Equal(new Color(7 / 255f, 8 / 255f, 0, 1), pc.GetPixel(1, 0));
		// GetRawValue joins red and green back into 0x0708 = 1800 and divides by 65535.
		Assert.Equal(0x0708 / 65535f, TextureUtilities.GetRawValue(pc.GetPixel(1, 0)), 5);
		Texture2D mac = TextureUtilities.ReadRawImageToTexture(path, 2, 2, false);
		// In the other byte order the first byte is read as the high one, so 2, 1 gives red 2 and
		// green 1.
		Assert.Equal(new Color(2 / 255f, 1 / 255f, 0, 1), mac.GetPixel(0, 1));

		Assert.ThrowsAny<Exception>(() => TextureUtilities.ReadRawImageToTexture(path, 3, 2, true));
		// Eight bytes hold exactly 2 x 2 16-bit values. A 3 x 2 image needs 12 bytes and a 1 x 2
		// image needs 4, so both sizes throw.
		Assert.ThrowsAny<Exception>(() => TextureUtilities.ReadRawImageToTexture(path, 1, 2, true));
	}

	[Fact]
	public void TgaWrittenAndReadBackKeepsItsPixelsAndRleReads()
	{
		using var s = Session.WithTrial();
		Texture2D texture = new Texture2D(3, 2);
		Color[] pixels = { new Color(1, 0, 0, 1), new Color(0, 1, 0, 0.5f), new Color(0, 0, 1, 1), Color.white, Color.black, new Color(0.2f, 0.4f, 0.6f, 0.8f) };
		texture.SetPixels(pixels);
		texture.Apply();
		string path = Path.Combine(s.Folder, "t");
		TextureUtilities.WriteTextureToFile(texture, path, ImageFileFormat.TGA);
		Color[] read = TextureUtilities.ImportTGA(path + ".tga").GetPixels();
		for (int i = 0; i < pixels.Length; i++) {
			// A tolerance of 0.01 allows for 8-bit rounding of each channel, alpha included.
			Assert.True(Math.Abs(((Vector4)pixels[i] - (Vector4)read[i]).magnitude) < 0.01f, "pixel " + i);
		}

		// RLE, 24-bit, top row first: a run of two blue pixels, then one raw red pixel.
		byte[] rle = new byte[18];
		// In the TGA header, byte 2 = 10 is run-length truecolour, bytes 12 and 14 give width 3
		// and height 1, byte 16 gives 24 bits per pixel, and 0x20 in byte 17 sets the top-left
		// origin.
		rle[2] = 10; rle[12] = 3; rle[14] = 1; rle[16] = 24; rle[17] = 0x20;
		// 0x81 has its high bit set: it is a run of (0x81 & 0x7F) + 1 = 2 pixels of BGR 255, 0, 0,
		// which is blue. 0x00 is one raw pixel of BGR 0, 0, 255, which is red.
		File.WriteAllBytes(path + "rle.tga", rle.Concat(new byte[] { 0x81, 255, 0, 0, 0x00, 0, 0, 255 }).ToArray());
		Color[] decoded = TextureUtilities.ImportTGA(path + "rle.tga").GetPixels();
		Assert.Equal(new[] { Color.blue, Color.blue, Color.red }, decoded);
	}
}
