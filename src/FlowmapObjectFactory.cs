/*
 * Builds every kind of editable scene object from components and inspector-assigned assets through
 * a scene singleton. Each builder attaches a selectable, the simulation or mesh component, an
 * inspector, an icon gizmo, a serializer tagged with a template name, and bounds. It then pushes
 * an undo entry that destroys the new object. CreateSerializedObject maps those same template
 * names back to a builder when a scene is read, then lets the matching serializer overwrite the
 * defaults. Fields and generators link to each other whichever is created first.
 */
using UnityEngine;

public class FlowmapObjectFactory : MonoBehaviour
{
	private static FlowmapObjectFactory _instance;
	private static FlowmapObjectFactory Instance {
		get {
			if (_instance == null) {
				_instance = GameObject.Find("FlowmapObjectFactory").GetComponent<FlowmapObjectFactory>();
			}
			return _instance;
		}
	}
	
	[SerializeField] private Texture2D attractVectorPreview;
	[SerializeField] private Texture2D repulseVectorPreview;
	[SerializeField] private Texture2D vortexClockwiseVectorPreview;
	[SerializeField] private Texture2D vortexCounterClockwiseVectorPreview;
	[SerializeField] private Texture2D directionalVectorPreview;
	
	[SerializeField] private Texture2D defaultFalloff;
	
	[SerializeField] private Material iconGizmoMaterial;
	[SerializeField] private Texture2D flowmapGeneratorGizmoIcon;
	[SerializeField] private Texture2D flowmapGeneratorOutlinerIcon;
	[SerializeField] private Texture2D fluidAddGizmoIcon;
	[SerializeField] private Texture2D fluidRemoveGizmoIcon;
	[SerializeField] private Texture2D fluidForceGizmoIcon;
	[SerializeField] private Texture2D fluidCollisionGizmoIcon;
	
	[SerializeField] private Texture2D meshIcon;
	[SerializeField] private Material defaultMeshMaterial;
	[SerializeField] private Material defaultMeshMaterialSelected;
	[SerializeField] private Material defaultTerrainMaterial;
	[SerializeField] private Material defaultTerrainMaterialSelected;
	
	[SerializeField] private Mesh previewPlaneMesh;
	
	/// <summary>
	/// The template string picks the builder, and Deserialize then replaces that builder's defaults
	/// with the saved values. For example, "ForceField" builds a force field and applies the data
	/// through its ForceFieldSerializer.
	/// </summary>
	public static SerializableObject CreateSerializedObject(SerializableObjectData data)
	{
		GameObject go = null;
		
		switch (data.ObjectTemplate)
		{
		case "AddField":
			go = GetFluidAddField();
			go.GetComponent<SimulationFieldSerializer>().Deserialize(data);
			break;
		case "RemoveField":
			go = GetFluidRemoveField();
			go.GetComponent<SimulationFieldSerializer>().Deserialize(data);
			break;
		case "ForceField":
			go = GetFluidForceField();
			go.GetComponent<ForceFieldSerializer>().Deserialize(data);
			break;
		case "CollisionField":
			go = GetFluidCollisionField();
			go.GetComponent<SimulationFieldSerializer>().Deserialize(data);
			break;
		case "Generator":
			go = GetFlowmapGenerator();
			go.GetComponent<FlowmapGeneratorSerializer>().Deserialize(data);
			break;
		case "MeshObject":
			// Built with no mesh asset, so it starts as an empty "Mesh" object; the saved data
			// supplies the mesh through MeshObjectSerializer.
			go = GetMeshObject(null);
			go.GetComponent<MeshObjectSerializer>().Deserialize(data);
			break;
		}
		
		return go.GetComponent<SerializableObject>();
	}
	
	public static GameObject GetFluidAddField()
	{
		GameObject go = new GameObject("Fluid Add");
		
		SelectableObject selectable = go.AddComponent<SelectableObject>();
		// Locking scale on Y keeps the field's height fixed while its width and depth can still be
		// scaled.
		selectable.lockScaleY = true;
		selectable.icon = Instance.fluidAddGizmoIcon;
		
		FluidAddField field = go.AddComponent<FluidAddField>();
		
		//assign this field to all active generators
		AddFieldToAllGenerators(field);
		
		go.AddComponent<SimulationFieldInspector>();
		
		// GetGizmo reads the SelectableObject from go, so it has to run after the selectable is
		// attached.
		selectable.gizmo = GetGizmo(Instance.fluidAddGizmoIcon, go);
		
		SimulationFieldSerializer serializer = go.AddComponent<SimulationFieldSerializer>();
		// This template name must match the "AddField" case in CreateSerializedObject, or saved
		// fields of this kind could not be rebuilt.
		serializer.SetTemplate("AddField");
		serializer.falloffTextureAsset = TextureLibrary.GetTextureAsset(Instance.defaultFalloff);
		
		WireBoundsGizmo bounds = go.AddComponent<WireBoundsGizmo>();
		bounds.hasHeight = false;
		// The bounds gizmo is initialised only once the object's other components are attached;
		// the other builders defer Init to the same point.
		bounds.Init();
		
		// The undo command captures go, so undoing the creation destroys this particular object.
		UndoManager.PushUndo(new UndoCommand(() => Object.Destroy(go), "Create Add Field"));
		
		return go;
	}
	
	public static GameObject GetFluidRemoveField()
	{
		GameObject go = new GameObject("Fluid Remove");
		
		SelectableObject selectable = go.AddComponent<SelectableObject>();
		selectable.lockScaleY = true;
		selectable.icon = Instance.fluidRemoveGizmoIcon;
		
		FluidRemoveField field = go.AddComponent<FluidRemoveField>();
		
		//assign this field to all active generators
		AddFieldToAllGenerators(field);
		
		WireBoundsGizmo bounds = go.AddComponent<WireBoundsGizmo>();
		bounds.hasHeight = false;
		
		go.AddComponent<SimulationFieldInspector>();
		
		selectable.gizmo = GetGizmo(Instance.fluidRemoveGizmoIcon, go);
		
		SimulationFieldSerializer serializer = go.AddComponent<SimulationFieldSerializer>();
		serializer.SetTemplate("RemoveField");
		serializer.falloffTextureAsset = TextureLibrary.GetTextureAsset(Instance.defaultFalloff);
		
		bounds.Init();
		
		UndoManager.PushUndo(new UndoCommand(() => Object.Destroy(go), "Create Remove Field"));
		
		return go;
	}
	
	public static GameObject GetFluidForceField()
	{
		GameObject go = new GameObject("Fluid Force");
		
		SelectableObject selectable = go.AddComponent<SelectableObject>();
		selectable.lockScaleY = true;
		selectable.icon = Instance.fluidForceGizmoIcon;
		
		FlowForceField field = go.AddComponent<FlowForceField>();
		
		//assign this field to all active generators
		AddFieldToAllGenerators(field);
		
		field.attractVectorPreview = Instance.attractVectorPreview;
		field.repulseVectorPreview = Instance.repulseVectorPreview;
		field.vortexClockwiseVectorPreview = Instance.vortexClockwiseVectorPreview;
		field.vortexCounterClockwiseVectorPreview = Instance.vortexCounterClockwiseVectorPreview;
		field.directionalVectorPreview = Instance.directionalVectorPreview;
		
		WireBoundsGizmo bounds = go.AddComponent<WireBoundsGizmo>();
		bounds.hasHeight = false;
		
		go.AddComponent<ForceFieldInspector>();
		
		selectable.gizmo = GetGizmo(Instance.fluidForceGizmoIcon, go);
		
		ForceFieldSerializer serializer = go.AddComponent<ForceFieldSerializer>();
		serializer.SetTemplate("ForceField");
		serializer.falloffTextureAsset = TextureLibrary.GetTextureAsset(Instance.defaultFalloff);
		
		bounds.Init();
		
		UndoManager.PushUndo(new UndoCommand(() => Object.Destroy(go), "Create Force Field"));
		
		return go;
	}
	
	public static GameObject GetFluidCollisionField()
	{
		GameObject go = new GameObject("Fluid Collision");
		
		SelectableObject selectable = go.AddComponent<SelectableObject>();
		selectable.lockScaleY = true;
		selectable.icon = Instance.fluidCollisionGizmoIcon;
		
		HeightmapField field = go.AddComponent<HeightmapField>();
		
		//assign this field to all active generators
		AddFieldToAllGenerators(field);
		
		WireBoundsGizmo bounds = go.AddComponent<WireBoundsGizmo>();
		bounds.hasHeight = false;
		
		go.AddComponent<SimulationFieldInspector>();
		
		selectable.gizmo = GetGizmo(Instance.fluidCollisionGizmoIcon, go);
		
		SimulationFieldSerializer serializer = go.AddComponent<SimulationFieldSerializer>();
		serializer.SetTemplate("CollisionField");
		// Unlike the other fields, the collision field gets the texture asset for a null texture
		// instead of the default falloff.
		serializer.falloffTextureAsset = TextureLibrary.GetTextureAsset(null);
		
		bounds.Init();
		
		UndoManager.PushUndo(new UndoCommand(() => Object.Destroy(go), "Create Collision Field"));

		return go;
	}
	
	public static GameObject GetFlowmapGenerator()
	{
		GameObject go = new GameObject("Flowmap Generator");
		
		SelectableFlowmapGenerator selectable = go.AddComponent<SelectableFlowmapGenerator>();
		// All rotation and scale axes are locked, so a generator can only be moved; its size comes
		// from Dimensions.
		selectable.lockRotateX = true;
		selectable.lockRotateY = true;
		selectable.lockRotateZ = true;
		selectable.lockScaleX = true;
		selectable.lockScaleY = true;
		selectable.lockScaleZ = true;
		selectable.icon = Instance.flowmapGeneratorOutlinerIcon;
		
		go.AddComponent<FlowmapGenerator>();
		FlowmapGeneratorInspector inspector = go.AddComponent<FlowmapGeneratorInspector>();
		ShallowWaterSimulator simulator = go.AddComponent<ShallowWaterSimulator>();
		FlowmapGeneratorGizmos generatorGizmos = go.AddComponent<FlowmapGeneratorGizmos>();
		
		FlowmapGenerator generator = go.GetComponent<FlowmapGenerator>();
		generator.Dimensions = new Vector2(10f, 10f);
		generator.gpuAcceleration = true;
		// One worker thread is allowed for each logical processor that SystemInfo reports.
		generator.maxThreadCount = SystemInfo.processorCount;
		
		FlowmapPreviewPlane previewPlane = FlowmapPreviewPlane.Create(Instance.previewPlaneMesh);
		previewPlane.transform.parent = generator.transform;
		
		inspector.PreviewPlane = previewPlane;
		// Every preset material on the preview plane is listed, not just the active one, so the
		// simulator writes its outputs to whichever preset is shown.
		simulator.assignFlowmapToMaterials = new Material[previewPlane.Materials.Length];
		for (int i = 0; i < simulator.assignFlowmapToMaterials.Length; ++i) {
			simulator.assignFlowmapToMaterials[i] = previewPlane.Materials[i];
		}
		simulator.assignFlowmap = true;
		simulator.assignHeightAndFluid = true;
		simulator.assignUVScaleTransform = true;
		
		selectable.gizmo = GetGizmo(Instance.flowmapGeneratorGizmoIcon, go);
		
		FlowmapGeneratorSerializer serializer = go.AddComponent<FlowmapGeneratorSerializer>();
		serializer.SetTemplate("Generator");
		serializer.SetHeightmapStyle(HeightmapStyle.Render);
		
		// Fields that already exist are linked here, and fields created later link themselves
		// through AddFieldToAllGenerators, so creation order does not matter.
		foreach (FlowSimulationField field in GameObject.FindObjectsOfType(typeof(FlowSimulationField))) {
			generator.AddSimulationField(field);
		}
		
		generatorGizmos.Init();
		
		UndoManager.PushUndo(new UndoCommand(() => Object.Destroy(go), "Create Generator"));
		
		return go;
	}
	
	private static void AddFieldToAllGenerators(FlowSimulationField field)
	{
		foreach (FlowmapGenerator generator in GameObject.FindObjectsOfType(typeof(FlowmapGenerator))) {
			generator.AddSimulationField(field);
		}
	}
	
	/// <summary>
	/// The icon lives on its own object that references the parent's transform and selectable, and
	/// gets a shared plane mesh and a box collider.
	/// </summary>
	public static IconGizmo GetGizmo(Texture2D icon, GameObject parentGO)
	{
		GameObject gizmoGO = new GameObject("IconGizmo");
		
		IconGizmo gizmo = gizmoGO.AddComponent<IconGizmo>();
		gizmo.ParentTransform = parentGO.transform;
		
		MeshFilter filter = gizmoGO.AddComponent<MeshFilter>();
		filter.sharedMesh = Flowmap.Primitives.PlaneMesh;
		MeshRenderer renderer = gizmoGO.AddComponent<MeshRenderer>();
		// Reading renderer.material makes a per-renderer copy of the gizmo material, so the icon
		// texture set next changes only this gizmo.
		renderer.material = Instance.iconGizmoMaterial;
		renderer.material.SetTexture("_MainTex", icon);
		
		gizmoGO.AddComponent<BoxCollider>();
		
		gizmo.SelectableObject = parentGO.GetComponent<SelectableObject>();
		
		return gizmo;
	}
	
	/// <summary>
	/// A null asset is allowed: the object keeps the name "Mesh" and gets an empty filter, collider
	/// mesh and serializer asset until something fills them in.
	/// </summary>
	public static GameObject GetMeshObject(MeshAsset meshAsset)
	{
		GameObject go = new GameObject("Mesh");
		if (meshAsset != null) go.name = meshAsset.Name;
		
		MeshFilter filter = go.AddComponent<MeshFilter>();
		if (meshAsset != null) filter.sharedMesh = meshAsset.Mesh;
		
		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		renderer.material = Instance.defaultMeshMaterial;
		
		SelectableMesh selectable = go.AddComponent<SelectableMesh>();
		selectable.icon = Instance.meshIcon;
		
		go.AddComponent<MeshObjectInspector>();
		
		SelectableMaterialSwap materialSwap = go.AddComponent<SelectableMaterialSwap>();
		// The swap component toggles between the plain and the highlighted mesh material as
		// selection changes.
		materialSwap.UnselectedMat = Instance.defaultMeshMaterial;
		materialSwap.SelectedMat = Instance.defaultMeshMaterialSelected;
		materialSwap.Renderer = renderer;
		
		MeshCollider mc = go.AddComponent<MeshCollider>();
		if (meshAsset != null) mc.sharedMesh = meshAsset.Mesh;
		
		MeshBoundsGizmo bounds = go.AddComponent<MeshBoundsGizmo>();
		bounds.Init();
		
		MeshObjectSerializer serializer = go.AddComponent<MeshObjectSerializer>();
		serializer.SetTemplate("MeshObject");
		if (meshAsset != null) serializer.meshAsset = meshAsset;
		
		UndoManager.PushUndo(new UndoCommand(() => Object.Destroy(go), "Create Mesh"));
		
		return go;
	}
	
	public static GameObject GetTerrain()
	{
		GameObject go = new GameObject("Terrain");
		
		MeshFilter filter = go.AddComponent<MeshFilter>();
		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		renderer.material = Instance.defaultTerrainMaterial;
		
		SelectableObject selectable = go.AddComponent<SelectableObject>();
		selectable.icon = Instance.meshIcon;
		
		go.AddComponent<MeshObjectInspector>();
		
		SelectableMaterialSwap materialSwap = go.AddComponent<SelectableMaterialSwap>();
		materialSwap.UnselectedMat = Instance.defaultTerrainMaterial;
		materialSwap.SelectedMat = Instance.defaultTerrainMaterialSelected;
		materialSwap.Renderer = renderer;
		
		MeshCollider mc = go.AddComponent<MeshCollider>();
		
		MeshObjectSerializer serializer = go.AddComponent<MeshObjectSerializer>();
		serializer.SetTemplate("MeshObject");
		
		UndoManager.PushUndo(new UndoCommand(() => Object.Destroy(go), "Create Terrain"));
		
		return go;
	}
	
	private void Awake()
	{
		// The default falloff is added to the texture library at startup, before any field builder
		// asks TextureLibrary for its asset.
		_instance = this;
		
		TextureLibrary.AddTexture("Soft Circle", defaultFalloff, string.Empty);
	}
}
