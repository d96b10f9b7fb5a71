// Files through the player: mesh import (job 7), the file browser, the texture
// browser (job 13) and scene files (job 14). Every file is made at run time in the session's folder.
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own Session and writes its input files into the session's Folder before
/// driving the UI with typed commands.
/// </summary>
public class FilesTests
{
	/// <summary>
	/// Two OBJ faces over nine vertices: a quad on vertices 1–4, which has texture coordinates, and
	/// a pentagon on vertices 5–9, which has none.
	/// </summary>
	private const string QuadAndPentagon = "v 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\nv 3 0 0\nv 4 0 1\nv 4 2 2\nv 3 3 1\nv 2 2 0.5\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nf 1/1 2/2 3/3 4/4\nf 5 6 7 8 9\n";

	/// <summary>Types a folder into the open file browser's path field.</summary>
	private static string[] Browse(string folder) { return new[] { "click Up +1", "type " + folder }; }

	/// <summary>
	/// Clicks the centre of the control's rect; the int cast truncates, so a rect at x 100 and
	/// width 51 is clicked at x 125.
	/// </summary>
	private static void ClickMiddle(Session s, DrawnControl c)
	{
		s.Run("click " + (int)(c.Rect.x + c.Rect.width / 2) + " " + (int)(c.Rect.y + c.Rect.height / 2));
	}

	private static void ClickThumbnail(Session s, string name, bool twice = false)
	{
		// The 24-pixel height separates the thumbnail from other labels that show the same name;
		// First throws if no such label is drawn.
		DrawnControl thumb = Host.DrawnControls.First(c => c.Kind == "Label" && c.Text == name && c.Rect.height == 24);
		ClickMiddle(s, thumb);
		// A second click on the same spot is what the browser tests use as a double-click.
		if (twice) ClickMiddle(s, thumb);
	}

	/// <summary>
	/// The window title is the label drawn at the top edge (y 0) to the right of x 300; First
	/// throws when no such label is drawn.
	/// </summary>
	private static string Title { get { return Host.DrawnControls.First(c => c.Kind == "Label" && c.Rect.y == 0 && c.Rect.x > 300).Text; } }

	private static Texture2D Solid(int w, int h, Color color)
	{
		Texture2D t = new Texture2D(w, h);
		t.SetPixels(Enumerable.Repeat(color, w * h).ToArray());
		// Apply commits the SetPixels change to the texture before it is encoded or read.
		t.Apply();
		return t;
	}

	[Fact]
	public void MeshImport_RibbonBrowser_BuildsMeshObject_BrokenFileLeavesNone()
	{
		using Session s = Session.WithTrial();
		File.WriteAllText(Path.Combine(s.Folder, "shapes.obj"), QuadAndPentagon);
		// The second vertex has "zz" where a number belongs; the last block of this test expects
		// this file to add no object and no library entry.
		File.WriteAllText(Path.Combine(s.Folder, "broken.obj"), "v 0 0 0\nv 1 zz 0\nv 1 1 0\nf 1 2 3\n");
		// A flat-shaded tent: five points, six normals, faces in the v//vn form.
		File.WriteAllText(Path.Combine(s.Folder, "tent.obj"), "v 10 0 10\nv 12 0 10\nv 12 0 12\nv 10 0 12\nv 11 1 11\n"
			+ "vn 0 1 -1\nvn 1 1 0\nvn 0 1 1\nvn -1 1 0\nvn 0 -1 0\nvn 0 -1 0\n"
			+ "f 1//1 2//1 5//1\nf 2//2 3//2 5//2\nf 3//3 4//3 5//3\nf 4//4 1//4 5//4\nf 1//5 3//5 2//5\nf 1//6 4//6 3//6\n");

		s.Run("click Mesh").Run(Browse(s.Folder)).Run("click shapes.obj", "click Select");
		GameObject go = GameObject.Find("shapes");
		Assert.NotNull(go);
		Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
		// Nine file vertices give nine mesh vertices, and the quad's texture coordinates split
		// none of them.
		Assert.Equal(9, mesh.vertexCount);
		// The 1-based faces are fanned from their first vertex: quad 1 2 3 4 gives
		// (0,1,2),(0,2,3), and pentagon 5–9 gives (4,5,6),(4,6,7),(4,7,8).
		Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7, 4, 7, 8 }, mesh.triangles);
		// The vertices span x 0..4, y 0..3 and z 0..2, which gives centre (2, 1.5, 1) and size (4,
		// 3, 2).
		Assert.Equal(new Vector3(2, 1.5f, 1), mesh.bounds.center);
		Assert.Equal(new Vector3(4, 3, 2), mesh.bounds.size);
		// The collider must hold the very mesh instance of the filter, not a copy.
		Assert.Same(mesh, go.GetComponent<MeshCollider>().sharedMesh);
		// The new object becomes the active selection, and its name shows in the drawn texts with
		// a leading space.
		Assert.Same(go, RuntimeObjectSelection.ActiveObject.gameObject);
		Assert.Contains(" shapes", s.Texts);

		// No Browse is needed here because the browser is expected to reopen in the folder of the
		// previous pick.
		s.Run("click Mesh", "click tent.obj", "click Select");
		Mesh tent = GameObject.Find("tent").GetComponent<MeshFilter>().sharedMesh;
		// The result has five vertices for five points, even though six different normals are
		// named.
		Assert.Equal(5, tent.vertexCount);
		// Vertex 1 appears last in the two bottom faces, and their normal (0,-1,0) is the one
		// expected on mesh vertex 0.
		Assert.Equal(new Vector3(0, -1, 0), tent.normals[0]);
		// The points span x 10..12, y 0..1 and z 10..12, which gives centre (11, 0.5, 11) and size
		// (2, 1, 2).
		Assert.Equal(new Vector3(11, 0.5f, 11), tent.bounds.center);
		Assert.Equal(new Vector3(2, 1, 2), tent.bounds.size);

		s.Run("click Mesh", "click broken.obj", "click Select");
		// The failed import leaves the two earlier meshes as the only library entries and the only
		// mesh objects.
		Assert.Null(GameObject.Find("broken"));
		Assert.Equal(2, MeshLibrary.Meshes.Length);
		Assert.Equal(2, Object.FindObjectsOfType(typeof(MeshObjectSerializer)).Length);
	}

	/// <summary>Reimport All and Reimport reread each loaded mesh once, those sharing a file too.</summary>
	[Fact]
	public void MeshLibrary_ReimportRereadsEveryMeshOnce()
	{
		using Session s = Session.WithTrial();
		string a = Path.Combine(s.Folder, "a.obj"), b = Path.Combine(s.Folder, "b.obj");
		File.WriteAllText(a, "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
		File.WriteAllText(b, "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
		MeshLibrary.ImportMeshAtPath(a);
		MeshLibrary.ImportMeshAtPath(b);
		// Both files are overwritten after import, so only a reread can raise their vertex counts
		// from 3 to 9.
		File.WriteAllText(a, QuadAndPentagon);
		File.WriteAllText(b, QuadAndPentagon);
		MeshLibrary.ReimportAll();
		Assert.Equal(new[] { 9, 9 }, MeshLibrary.Meshes.Select(m => m.Mesh.vertexCount));

		// A second import of a reads the nine-vertex file and adds a third entry, so two entries
		// now share path a.
		MeshLibrary.ImportMeshAtPath(a);
		File.WriteAllText(a, "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
		// Only the first entry is passed in, yet both a entries are expected to show the
		// triangle's 3 vertices and to follow b in the list.
		MeshLibrary.Reimport(MeshLibrary.Meshes[0]);
		Assert.Equal(new[] { (b, 9), (a, 3), (a, 3) }, MeshLibrary.Meshes.Select(m => (m.FilePath, m.Mesh.vertexCount)));
	}

	[Fact]
	public void FileBrowserUi_TypedFolderPickedFileAndCancelReachCaller()
	{
		using Session s = Session.WithTrial();
		// FullName gives the absolute path, which is the answer the browser is expected to return.
		string sub = Directory.CreateDirectory(Path.Combine(s.Folder, "maps")).FullName;
		File.WriteAllText(Path.Combine(sub, "a.png"), "x");
		File.WriteAllText(Path.Combine(sub, "b.txt"), "x");
		string answer = null;

		// The callback stores whatever path the browser answers, and frames 1 lets the window draw
		// before anything is clicked.
		FileBrowserUi.Display("Pick", p => answer = p, FileBrowserType.Directory, string.Empty);
		s.Run("frames 1").Run(Browse(s.Folder)).Run("click maps", "click Select");
		Assert.Equal(sub, answer);

		// A typed folder that doesn't exist is not answered by the last one that did.
		FileBrowserUi.Display("Pick", p => answer = p, FileBrowserType.Directory, string.Empty);
		s.Run("frames 1").Run(Browse(Path.Combine(sub, "missing")));
		Assert.False(s.Control("Select").Enabled);
		s.Run("click Cancel");

		// In file mode with the ".png" filter, b.txt is not listed and Select waits for a pick.
		// The browser is not steered here, so the asserts rely on it reopening in maps.
		FileBrowserUi.Display("Pick", p => answer = p, FileBrowserType.File, ".png");
		s.Run("frames 1");
		Assert.False(s.Control("Select").Enabled);
		Assert.DoesNotContain("b.txt", s.Texts);
		s.Run("click a.png", "click Select");
		Assert.Equal(Path.Combine(sub, "a.png"), answer);

		FileBrowserUi.Display("Pick", p => answer = p, FileBrowserType.File, ".png");
		s.Run("frames 1", "click Cancel");
		// Cancel answers with an empty string instead of leaving the previous answer in place, and
		// it closes the window titled Pick.
		Assert.Equal(string.Empty, answer);
		Assert.DoesNotContain("Pick", s.Texts);
	}

	/// <summary>Window > Texture Browser: PNG, TGA and RAW imports, a RAW size that doesn't match.</summary>
	[Fact]
	public void TextureBrowser_ImportsPngTgaRaw_WrongRawSizeIsAnError()
	{
		using Session s = Session.WithTrial();
		// The files are a 4×4 red PNG, a 2×3 yellow TGA and a 64-byte RAW, which at two bytes a
		// pixel holds 4×8 = 32 pixels.
		File.WriteAllBytes(Path.Combine(s.Folder, "red.png"), Solid(4, 4, Color.red).EncodeToPNG());
		File.WriteAllBytes(Path.Combine(s.Folder, "sun.tga"), Flowmap.TextureUtilities.EncodeToTGA(Solid(2, 3, Color.yellow)));
		File.WriteAllBytes(Path.Combine(s.Folder, "h.raw"), new byte[4 * 8 * 2]);

		s.Run("click Window", "click Texture Browser", "click Import").Run(Browse(s.Folder)).Run("click red.png", "click Select");
		// The second Import is expected to reopen in the session folder, so it is not browsed
		// again.
		s.Run("click Import", "click sun.tga", "click Select");
		TextureAsset red = TextureLibrary.Textures.Single(t => t.Name == "red");
		TextureAsset sun = TextureLibrary.Textures.Single(t => t.Name == "sun");
		Assert.Equal(Color.red, ((Texture2D)red.Texture).GetPixel(1, 1));
		Assert.Equal(3, sun.Texture.height);
		// The entry's path is shown with a forward slash before the file name.
		Assert.Contains("/sun.tga", s.Texts.First(t => t != null && t.EndsWith(".tga")));

		// The final Import confirms the RAW dialog with its default width and height, which don't
		// fit 64 bytes, so no RAW entry is made.
		s.Run("click Import 16bit RAW", "click h.raw", "click Select", "click Import");
		Assert.DoesNotContain(TextureLibrary.Textures, t => t.IsRaw);
		Assert.Contains("Width and/or height don't match the file.", s.Texts);

		// With these values, 4 × 8 × 2 bytes = 64, which is the file's length, so this import
		// succeeds.
		s.Run("click Width +1", "type 4", "click Height +1", "type 8", "click Import");
		TextureAsset raw = TextureLibrary.Textures.Single(t => t.IsRaw);
		Assert.Equal((4, 8), (raw.Texture.width, raw.Texture.height));
		Assert.NotNull(raw.PreviewTexture);
		ClickThumbnail(s, "h");
		// Selecting the RAW thumbnail shows its details, and a text of just "16" is among them.
		Assert.Contains("16", s.Texts);
	}

	/// <summary>Reimport All (raw ones kept; the generator's heightmap takes the new texture), a RAW reimport keeps its texture selected, Replace Missing and Remove.</summary>
	[Fact]
	public void TextureBrowser_ReimportAllReimportRawReplaceMissingRemove()
	{
		using Session s = Session.WithTrial();
		string red = Path.Combine(s.Folder, "red.png"), gone = Path.Combine(s.Folder, "gone.png"), blue = Path.Combine(s.Folder, "blue.png");
		File.WriteAllBytes(red, Solid(4, 4, Color.red).EncodeToPNG());
		File.WriteAllBytes(gone, Solid(4, 4, Color.red).EncodeToPNG());
		File.WriteAllBytes(blue, Solid(4, 4, Color.blue).EncodeToPNG());
		// These 8 bytes make a 2×2 RAW at two bytes a pixel.
		File.WriteAllBytes(Path.Combine(s.Folder, "h.raw"), new byte[2 * 2 * 2]);
		// Adds a generator and scrolls its panel to the render section. It then opens the texture
		// browser from the heightmap texture field, which shows None, and imports red.png.
		s.Run("click Generator", "mouse move 1100 450", "scroll -40", "click Render", "click Texture", "click None", "click Import").Run(Browse(s.Folder)).Run("click red.png", "click Select");
		s.Run("click Import 16bit RAW", "click h.raw", "click Select", "click Width +1", "type 2", "click Height +1", "type 2", "click Import");
		s.Run("click Import", "click gone.png", "click Select");
		// Picking red and pressing Select makes it the generator's heightmap, and Reimport All
		// must keep that link.
		ClickThumbnail(s, "red");
		s.Run("click Select");
		FlowmapGeneratorSerializer generator = GameObject.Find("Flowmap Generator").GetComponent<FlowmapGeneratorSerializer>();

		// The file now holds green, so a reread shows up in the pixels.
		File.WriteAllBytes(red, Solid(4, 4, Color.green).EncodeToPNG());
		s.Run("click red", "click Reimport All");
		// The generator must point at the entry now listed as "red", and its heightmap component
		// must hold the green texture.
		Assert.Same(TextureLibrary.Textures.Single(t => t.Name == "red"), generator.heightmapTextureAsset);
		Assert.Equal(Color.green, ((Texture2D)generator.GetComponent<FlowTextureHeightmap>().HeightmapTexture).GetPixel(0, 0));
		Assert.True(TextureLibrary.Textures.Single(t => t.Name == "h").IsRaw);

		ClickThumbnail(s, "h");
		// Reimport Selected on the RAW entry opens the RAW dialog, which its Reimport button
		// confirms; after Select the generator holds h as a RAW heightmap.
		s.Run("click Reimport Selected", "click Reimport", "click Select");
		Assert.Equal("h", generator.heightmapTextureAsset.Name);
		Assert.True(generator.GetComponent<FlowTextureHeightmap>().isRaw);

		// Deleting gone.png leaves its entry without a file so that Replace Missing applies.
		// "click h" reopens the browser from the field that now shows h.
		File.Delete(gone);
		s.Run("click h");
		ClickThumbnail(s, "gone");
		s.Run("click Replace Missing", "click blue.png", "click Select");
		// Replacing keeps the entry's name but points it at blue.png and loads that file's pixels.
		TextureAsset replaced = TextureLibrary.Textures.Single(t => t.Name == "gone");
		Assert.Equal(blue, replaced.FilePath);
		Assert.Equal(Color.blue, ((Texture2D)replaced.Texture).GetPixel(0, 0));

		ClickThumbnail(s, "red");
		s.Run("click Remove");
		Assert.DoesNotContain(TextureLibrary.Textures, t => t.Name == "red");
	}

	/// <summary>A cancelled Import keeps the selection; a cancelled Replace Missing leaves the next RAW import an import.</summary>
	[Fact]
	public void TextureBrowser_CancelledImportOrReplaceChangesNothing()
	{
		using Session s = Session.WithTrial();
		// gone.raw is imported through the library and then deleted, which leaves a RAW entry with
		// no file; its 8 bytes fit 2×2 at two bytes a pixel.
		string gone = Path.Combine(s.Folder, "gone.raw");
		File.WriteAllBytes(Path.Combine(s.Folder, "red.png"), Solid(2, 2, Color.red).EncodeToPNG());
		File.WriteAllBytes(Path.Combine(s.Folder, "h.raw"), new byte[8]);
		File.WriteAllBytes(gone, new byte[8]);
		TextureLibrary.ImportRawTextureAtPath(gone, 2, 2, ByteOrder.PC);
		File.Delete(gone);
		// Importing red.png through the browser leaves the texture browser open for the clicks
		// that follow.
		s.Run("click Window", "click Texture Browser", "click Import").Run(Browse(s.Folder)).Run("click red.png", "click Select");
		ClickThumbnail(s, "Soft Circle");
		s.Run("click Import", "click Cancel");
		// The selected name is the text drawn right after "Selected: ", and a cancelled Import
		// must leave it at Soft Circle.
		Assert.Equal("Soft Circle", s.Texts[System.Array.IndexOf(s.Texts, "Selected: ") + 1]);

		ClickThumbnail(s, "gone");
		// After Replace Missing is cancelled, the next RAW import must open as a plain import; the
		// absence of any "Replace" text confirms this.
		s.Run("click Replace Missing", "click Cancel", "click Import 16bit RAW", "click h.raw", "click Select");
		Assert.DoesNotContain("Replace", s.Texts);
	}

	/// <summary>Reimport keeps a RAW entry raw at its size; ReimportRaw takes the width, then the height.</summary>
	[Fact]
	public void TextureLibrary_RawReimportKeepsRawAndSize()
	{
		using Session s = Session.WithTrial();
		// The file is 2 × 4 × 2 = 16 bytes.
		File.WriteAllBytes(Path.Combine(s.Folder, "h.raw"), new byte[2 * 4 * 2]);
		TextureLibrary.ImportRawTextureAtPath(Path.Combine(s.Folder, "h.raw"), 2, 4, ByteOrder.PC);
		// Reimport gets no size, so the asserts expect the entry to stay RAW at 2×4.
		TextureLibrary.Reimport(TextureLibrary.Textures.Last());
		// The entry is fetched again from the end of the list, which is where the asserts expect
		// the reimported one.
		TextureAsset h = TextureLibrary.Textures.Last();
		Assert.Equal((true, 2, 4), (h.IsRaw, h.Texture.width, h.Texture.height));

		// 4 × 2 × 2 is also 16 bytes, so the same file fits the swapped size.
		TextureLibrary.ReimportRaw(h, width: 4, height: 2, byteOrder: ByteOrder.PC);
		h = TextureLibrary.Textures.Last();
		Assert.Equal((4, 2), (h.Texture.width, h.Texture.height));
	}

	/// <summary>A field's Falloff opens the browser: Cancel keeps, double-click and Select pick, x picks the selected one.</summary>
	[Fact]
	public void FalloffField_TextureBrowser_CancelDoubleClickSelectAndClose()
	{
		using Session s = Session.WithTrial();
		File.WriteAllBytes(Path.Combine(s.Folder, "red.png"), Solid(4, 4, Color.red).EncodeToPNG());
		// Adds a Fluid Add field, whose falloff button shows "Soft Circle" at first.
		s.Run("click Fluid Add");
		SimulationFieldSerializer field = GameObject.Find("Fluid Add").GetComponent<SimulationFieldSerializer>();

		// The first Select closes the file browser after importing red.png, and Cancel then closes
		// the texture browser without picking anything.
		s.Run("click Soft Circle", "click Import").Run(Browse(s.Folder)).Run("click red.png", "click Select", "click Cancel");
		Assert.Equal("Soft Circle", field.falloffTextureAsset.Name);

		s.Run("click Soft Circle");
		ClickThumbnail(s, "red", twice: true);
		Assert.Equal("red", field.falloffTextureAsset.Name);
		// The field's component must get the very texture instance that the asset holds.
		Assert.Same(field.falloffTextureAsset.Texture, field.GetComponent<FluidAddField>().falloffTexture);

		// The field's button now reads red, and clicking it reopens the browser.
		s.Run("click red");
		ClickThumbnail(s, "Soft Circle");
		s.Run("click Select");
		Assert.Equal("Soft Circle", field.falloffTextureAsset.Name);

		s.Run("click Soft Circle");
		ClickThumbnail(s, "None");
		// The close button is told apart from other "x" texts by its place near the top. Closing
		// picks the selected None entry, so no falloff texture remains.
		ClickMiddle(s, Host.DrawnControls.First(c => c.Text == "x" && c.Rect.y < 100 && c.Rect.x > 1000 && c.Rect.x < 1250));
		Assert.Null(field.GetComponent<FluidAddField>().falloffTexture);
		Assert.DoesNotContain("Texture Browser", s.Texts);
	}

	/// <summary>Ctrl+S asks for a name (".flow" added), Save As asks before overwriting, Ctrl+N asks about unsaved changes.</summary>
	[Fact]
	public void SceneFiles_SaveSaveAsOverwriteNew_TitleTracksChanges()
	{
		using Session s = Session.WithTrial();
		string path = Path.Combine(s.Folder, "river.flow");
		s.Run("click Generator");
		// A new object marks the untitled scene as changed, which shows as the trailing asterisk.
		Assert.Equal("untitled*", Title);

		// With no file yet, Ctrl+S opens the save browser, and typing "river" saves river.flow.
		s.Run("key ctrl+s").Run(Browse(s.Folder)).Run("click File name +1", "type river", "click Save");
		Assert.True(File.Exists(path));
		Assert.Equal(path, Title);

		s.Run("click Fluid Add");
		Assert.Equal(path + "*", Title);
		// The size is taken while the file holds only the generator; once Fluid Add is saved, the
		// size must differ.
		long size = new FileInfo(path).Length;
		s.Run("key ctrl+shift+s", "click river.flow", "click Save");
		Assert.Contains("Overwrite existing file", s.Texts);
		// Cancelling the overwrite question keeps the scene unsaved.
		s.Run("click Cancel");
		Assert.Equal(path + "*", Title);
		s.Run("click File", "click Save As", "click river.flow", "click Save", "click Ok");
		Assert.Equal(path, Title);
		Assert.NotEqual(size, new FileInfo(path).Length);

		// Force makes a change so that Ctrl+N asks first. Don't Save discards the change, and two
		// frames let the new scene take effect.
		s.Run("click Force", "key ctrl+n");
		Assert.Contains("Save scene?", s.Texts);
		s.Run("click Don't Save", "frames 2");
		Assert.Equal("untitled", Title);
		Assert.Null(GameObject.Find("Flowmap Generator"));
	}

	/// <summary>A Cancel in the save prompt of New, Open or Quit, or in the Save As browser or overwrite question that its Save opens, leaves a later save alone; Save carries on.</summary>
	[Fact]
	public void SceneFiles_CancelledPromptOrSaveLeavesNoFollowUpForALaterSave()
	{
		using Session s = Session.WithTrial();
		string path = Path.Combine(s.Folder, "river.flow");
		// Save in the Quit prompt opens the Save As browser, which is cancelled here; the quit
		// must not come back when the later Ctrl+S saves.
		s.Run("click Generator", "key ctrl+q", "click Save", "click Cancel");
		s.Run("key ctrl+s").Run(Browse(s.Folder)).Run("click File name +1", "type river", "click Save");
		Assert.Equal(path, Title);
		Assert.False(Host.QuitRequested);
		foreach (string ask in new[] { "key ctrl+n", "key ctrl+o", "key ctrl+q" }) {
			// Each prompt is cancelled, and then Ctrl+S saves straight to the known path; no Load
			// Scene browser or quit may follow.
			s.Run("click Fluid Add", ask, "click Cancel", "key ctrl+s", "frames 2");
			Assert.Equal(path, Title);
			Assert.DoesNotContain("Load Scene", s.Texts);
			Assert.False(Host.QuitRequested);
		}

		// Save in the Open prompt saves first and then carries on to the Load Scene browser.
		s.Run("click Fluid Add", "key ctrl+o", "click Save");
		Assert.Contains("Load Scene", s.Texts);
		// Save in the New prompt saves first and then clears to an untitled scene.
		s.Run("click Cancel", "click Force", "key ctrl+n", "click Save", "frames 2");
		Assert.Equal("untitled", Title);
		Assert.Null(GameObject.Find("Flowmap Generator"));

		// On the new untitled scene, Save in the Quit prompt leads to the overwrite question,
		// which is cancelled; the Save As that follows must still not quit.
		s.Run("click Generator", "key ctrl+q", "click Save", "click river.flow", "click Save", "click Cancel");
		s.Run("key ctrl+shift+s", "click river.flow", "click Save", "click Ok");
		Assert.Equal(path, Title);
		Assert.False(Host.QuitRequested);
	}

	/// <summary>Open brings back objects, textures and meshes; a moved folder is found by the relative paths.</summary>
	[Fact]
	public void SceneFiles_OpenFromMovedFolder_RestoresObjectsTexturesMeshes()
	{
		string folder;
		string proj;
		// The first session saves the scene into proj. After it is disposed, proj is moved, so the
		// absolute paths stored in the scene no longer exist.
		using (Session s = Session.WithTrial()) {
			folder = s.Folder;
			proj = Directory.CreateDirectory(Path.Combine(folder, "proj")).FullName;
			File.WriteAllBytes(Path.Combine(proj, "red.png"), Solid(4, 4, Color.red).EncodeToPNG());
			File.WriteAllText(Path.Combine(proj, "shapes.obj"), QuadAndPentagon);
			// The second Select confirms the texture browser and sets red as the field's falloff.
			s.Run("click Fluid Add", "click Soft Circle", "click Import").Run(Browse(proj)).Run("click red.png", "click Select", "click Select");
			// File > Save opens the save browser in proj, where the last pick was made.
			s.Run("click Mesh", "click shapes.obj", "click Select", "click File", "click Save", "click File name +1", "type scene", "click Save");
			Assert.True(File.Exists(Path.Combine(proj, "scene.flow")));
		}
		string moved = Path.Combine(folder, "moved");
		Directory.Move(proj, moved);

		using Session t = new Session(folder: folder);
		// Fluid Remove changes the scene so that Open asks first. Don't Save discards it, and ten
		// frames let the load finish.
		t.Run("click Continue", "click Fluid Remove", "key ctrl+o", "click Don't Save").Run(Browse(moved)).Run("click scene.flow", "click Select", "frames 10");
		Assert.Equal(Path.Combine(moved, "scene.flow"), Title);
		Assert.Null(GameObject.Find("Fluid Remove"));
		TextureAsset falloff = GameObject.Find("Fluid Add").GetComponent<SimulationFieldSerializer>().falloffTextureAsset;
		Assert.Equal(Path.Combine(moved, "red.png"), falloff.FilePath);
		Assert.Equal(Color.red, ((Texture2D)falloff.Texture).GetPixel(0, 0));
		// The 15 triangle indices are the 5 triangles of the quad and the pentagon.
		Assert.Equal(15, GameObject.Find("shapes").GetComponent<MeshFilter>().sharedMesh.triangles.Length);
		Assert.Equal(Path.Combine(moved, "shapes.obj"), MeshLibrary.Meshes.Single().FilePath);
	}

	/// <summary>A scene file that holds a type the program's scenes don't hold is not loaded.</summary>
	[Fact]
	public void SceneFiles_OpenRefusesAFileHoldingOtherTypes()
	{
		using Session s = Session.WithTrial();
		s.Run("click Generator");
		// Takes the generator's real data and adds an entry holding a System.Version, a type that
		// no scene holds.
		SerializableObjectData data = GameObject.Find("Flowmap Generator").GetComponent<SerializableObject>().GetSerializedData();
		data.AddData("note", new System.Version(1, 2));
		using (FileStream file = File.Create(Path.Combine(s.Folder, "other.flow"))) {
			// The file is written with BinaryFormatter, like scene files, with empty texture and
			// mesh libraries.
			new BinaryFormatter().Serialize(file, new SceneData { serializableObjects = new[] { data }, textureLibrary = new object[0], meshLibrary = new object[0] });
		}
		// Ctrl+N clears the generator first, so finding none after Open shows that the file loaded
		// nothing.
		s.Run("key ctrl+n", "click Don't Save", "frames 2", "key ctrl+o").Run(Browse(s.Folder)).Run("click other.flow", "click Select", "frames 10");
		Assert.Null(GameObject.Find("Flowmap Generator"));
	}
}
