/*
 * Saves and restores the settings of a flowmap generator object: its own fields, those of the
 * FlowmapGenerator and ShallowWaterSimulator components on the same object, and the settings of
 * the heightmap component that the chosen style calls for. GetSerializedData writes each value
 * under a string key on top of the base data. Deserialize reads the same keys back in the same
 * groups, so a key renamed in one method must be renamed in the other. The heightmap style decides
 * which further keys exist: texture style stores an asset guid and displacement settings, and
 * render style stores resolution and height range. SetHeightmapStyle adds or destroys heightmap
 * components to match a style, and Deserialize calls it before it looks those components up.
 * OnAssetChanged swaps in a reloaded texture asset that has the same guid as the one in use.
 */
using UnityEngine;

public class FlowmapGeneratorSerializer : SerializableObject
{
  #region Public Variables
  /// <summary>
  /// Index into FlowmapEditorUtility.MaterialPresets; Deserialize resets saved values past the end
  /// of that array to 0 before handing the index to the preview plane.
  /// </summary>
  public int materialPreset;
  public HeightmapStyle heightmapStyle;
  /// <summary>
  /// Written to the file only as its guid, or as an empty string when no asset is set.
  /// </summary>
  public TextureAsset heightmapTextureAsset;
  public bool useHeightmapAsDisplacement;
  public float displacementAmount = 1.0f;
  #endregion

  #region Serializable Object
  public override SerializableObjectData GetSerializedData()
  {
    SerializableObjectData data = base.GetSerializedData();
    // The generator here and the simulator below are fetched with GetComponent and used directly,
    // so both components must sit on this same object. The falloff-texture flag saved first is a
    // static on FlowSimulationField, so loading a scene changes it for every field.
    FlowmapGenerator generator = GetComponent<FlowmapGenerator>();

    // save specific settings
    data.AddData("drawFalloffTextures", FlowSimulationField.DrawFalloffTextures);
    data.AddData("gpuAcceleration", generator.gpuAcceleration);
    data.AddData("maxThreadCount", generator.maxThreadCount);
    // Deserialize reads this key back as a float[] and converts it with GetVector2, so the stored
    // form must round-trip as a float array.
    data.AddData("dimensions", generator.Dimensions);
    data.AddData("outputFileFormat", generator.outputFileFormat);

    // save simulation settings
    ShallowWaterSimulator simulator = GetComponent<ShallowWaterSimulator>();
    data.AddData("maxSimulationSteps", simulator.maxSimulationSteps);
    data.AddData("writeToFileOnMaxSimulationSteps", simulator.writeToFileOnMaxSimulationSteps);
    data.AddData("updateTextureDelayCPU", simulator.updateTextureDelayCPU);
    data.AddData("outputFolderPath", simulator.outputFolderPath);
    data.AddData("outputPrefix", simulator.outputPrefix);
    data.AddData("writeHeightAndFluid", simulator.writeHeightAndFluid);
    data.AddData("simulateFoam", simulator.simulateFoam);
    data.AddData("foamVelocityScale", simulator.foamVelocityScale);
    data.AddData("writeFoamSeparately", simulator.writeFoamSeparately);
    data.AddData("timestep", simulator.timestep);
    data.AddData("gravity", simulator.gravity);
    data.AddData("velocityScale", simulator.velocityScale);
    data.AddData("resolutionX", simulator.resolutionX);
    data.AddData("resolutionY", simulator.resolutionY);
    data.AddData("borderCollision", simulator.borderCollision);
    data.AddData("fluidDepth", simulator.fluidDepth);
    data.AddData("evaporationRate", simulator.evaporationRate);
    data.AddData("initialFluidAmount", simulator.initialFluidAmount);
    data.AddData("fluidAddMultiplier", simulator.fluidAddMultiplier);
    data.AddData("fluidRemoveMultiplier", simulator.fluidRemoveMultiplier);
    data.AddData("fluidForceMultiplier", simulator.fluidForceMultiplier);
    data.AddData("outputAccumulationRate", simulator.outputAccumulationRate);
    data.AddData("outputFilterStrength", simulator.outputFilterStrength);
    
    // Restored with a range check, since the preset list can be shorter than when the file was
    // written.
    data.AddData("materialPreset", materialPreset);

    // save heightmap settings
    data.AddData("heightmapStyle", heightmapStyle);
    // Only the active style's keys are written, and None adds nothing beyond the style itself, so
    // Deserialize must branch on the same style before reading them.
    switch(heightmapStyle)
    {
    case HeightmapStyle.Texture:
      // On load, a lookup that finds no asset leaves the texture component's current texture in
      // place.
      data.AddData("heightmapTexture", heightmapTextureAsset != null ? heightmapTextureAsset.Guid : string.Empty);
      data.AddData("useHeightmapAsDisplacement", useHeightmapAsDisplacement);
      data.AddData("displacementAmount", displacementAmount);
      break;
    case HeightmapStyle.Render:
      // The render style expects a FlowRenderHeightmap on this object; SetHeightmapStyle is what
      // adds it.
      FlowRenderHeightmap heightmap = GetComponent<FlowRenderHeightmap>();
      data.AddData("heightmapResolutionX", heightmap.resolutionX);
      data.AddData("heightmapResolutionY", heightmap.resolutionY);
      data.AddData("heightmapHeightMin", heightmap.heightMin);
      data.AddData("heightmapHeightMax", heightmap.heightMax);
      data.AddData("heightmapFluidDepth", heightmap.fluidDepth);
      break;
    }
    
    return data;
  }

  public override void Deserialize(SerializableObjectData data)
  {
    // The base call restores guid, template, transform and name before any component settings.
    base.Deserialize(data);
    FlowmapGenerator generator = GetComponent<FlowmapGenerator>();

    // restore specific settings
    FlowSimulationField.DrawFalloffTextures = data.GetData<bool>("drawFalloffTextures");
    generator.gpuAcceleration = data.GetData<bool>("gpuAcceleration");
    generator.maxThreadCount = data.GetData<int>("maxThreadCount");
    generator.Dimensions = SerializableObjectData.GetVector2(data.GetData<float[]>("dimensions"));
    generator.outputFileFormat = data.GetData<int>("outputFileFormat");

    // restore simulation settings
    ShallowWaterSimulator simulator = GetComponent<ShallowWaterSimulator>();
    simulator.maxSimulationSteps = data.GetData<int>("maxSimulationSteps");
    simulator.writeToFileOnMaxSimulationSteps = data.GetData<bool>("writeToFileOnMaxSimulationSteps");
    simulator.updateTextureDelayCPU = data.GetData<int>("updateTextureDelayCPU");
    simulator.outputFolderPath = data.GetData<string>("outputFolderPath");
    simulator.outputPrefix = data.GetData<string>("outputPrefix");
    simulator.writeHeightAndFluid = data.GetData<bool>("writeHeightAndFluid");
    simulator.simulateFoam = data.GetData<bool>("simulateFoam");
    simulator.foamVelocityScale = data.GetData<float>("foamVelocityScale");
    simulator.writeFoamSeparately = data.GetData<bool>("writeFoamSeparately");
    simulator.timestep = data.GetData<float>("timestep");
    simulator.gravity = data.GetData<float>("gravity");
    simulator.velocityScale = data.GetData<float>("velocityScale");
    simulator.resolutionX = data.GetData<int>("resolutionX");
    simulator.resolutionY = data.GetData<int>("resolutionY");
    simulator.borderCollision = data.GetData<Flowmap.SimulationBorderCollision>("borderCollision");
    simulator.fluidDepth = data.GetData<Flowmap.FluidDepth>("fluidDepth");
    simulator.evaporationRate = data.GetData<float>("evaporationRate");
    simulator.initialFluidAmount = data.GetData<float>("initialFluidAmount");
    simulator.fluidAddMultiplier = data.GetData<float>("fluidAddMultiplier");
    simulator.fluidRemoveMultiplier = data.GetData<float>("fluidRemoveMultiplier");
    simulator.fluidForceMultiplier = data.GetData<float>("fluidForceMultiplier");
    simulator.outputAccumulationRate = data.GetData<float>("outputAccumulationRate");
    simulator.outputFilterStrength = data.GetData<float>("outputFilterStrength");
    
    // A file can hold an index past the end of the current preset list. For example, with 3
    // presets a saved 5 falls back to preset 0.
    materialPreset = data.GetData<int>("materialPreset");
    // legacy checks
    if(materialPreset > FlowmapEditorUtility.MaterialPresets.Length - 1)
      materialPreset = 0;

    // Needs a FlowmapGeneratorInspector with a PreviewPlane on the same object.
    GetComponent<FlowmapGeneratorInspector>().PreviewPlane.SetActiveMaterial(materialPreset);

    // restore heightmap settings
    SetHeightmapStyle(data.GetData<HeightmapStyle>("heightmapStyle"));
    // SetHeightmapStyle has just set heightmapStyle and added the matching component, and
    // AddComponent takes effect at once, so the GetComponent calls below find it.
    switch(heightmapStyle)
    {
    case HeightmapStyle.Texture:
      FlowTextureHeightmap textureHeightmap = gameObject.GetComponent<FlowTextureHeightmap>();
      // Resolves the saved guid against the texture library that the scene load restored.
      heightmapTextureAsset = SerializableObjectData.GetTextureAsset(data.GetData<string>("heightmapTexture"));
      if(heightmapTextureAsset != null)
      {
        // The cast yields null when the asset's texture is not a Texture2D.
        textureHeightmap.HeightmapTexture = heightmapTextureAsset.Texture as Texture2D;
        textureHeightmap.isRaw = heightmapTextureAsset.IsRaw;
      }
      useHeightmapAsDisplacement = data.GetData<bool>("useHeightmapAsDisplacement");
      displacementAmount = data.GetData<float>("displacementAmount");
      break;
    case HeightmapStyle.Render:
      FlowRenderHeightmap renderHeightmap = gameObject.GetComponent<FlowRenderHeightmap>();
      // Any exception from these reads is logged with this object as context and the load goes on.
      // Fields set before the failing read keep their new values.
      try
      {
        renderHeightmap.resolutionX = data.GetData<int>("heightmapResolutionX");
        renderHeightmap.resolutionY = data.GetData<int>("heightmapResolutionY");
        renderHeightmap.heightMin = data.GetData<float>("heightmapHeightMin");
        renderHeightmap.heightMax = data.GetData<float>("heightmapHeightMax");
        renderHeightmap.fluidDepth = data.GetData<Flowmap.FluidDepth>("heightmapFluidDepth");
      }
      catch(System.Exception e)
      {
        Debug.LogError("Failed deserializing generator heightmap: " + e, this);
      }
      break;
    }
  }

  public override void OnAssetChanged(AssetData asset)
  {
    // A reimported texture keeps its guid, so the heightmap takes the new asset in the old one's place.
    TextureAsset textureAsset = asset as TextureAsset;
    // Matching is by guid only, so a null asset, a mesh asset or no current texture leaves
    // everything unchanged.
    if(textureAsset != null && heightmapTextureAsset != null && textureAsset.Guid == heightmapTextureAsset.Guid)
    {
      heightmapTextureAsset = textureAsset;
      FlowTextureHeightmap textureHeightmap = gameObject.GetComponent<FlowTextureHeightmap>();
      // The texture component exists only in Texture style; in other styles only the stored asset
      // reference is updated.
      if(textureHeightmap)
      {
        textureHeightmap.HeightmapTexture = heightmapTextureAsset.Texture as Texture2D;
        textureHeightmap.isRaw = heightmapTextureAsset.IsRaw;
      }
    }
  }

  /// <summary>
  /// Keeps at most one of the two heightmap components, matching the style. Unity's Destroy takes
  /// effect at the end of the frame, so a destroyed component can still be found by GetComponent
  /// within the same frame.
  /// </summary>
  public void SetHeightmapStyle(HeightmapStyle style)
  {
    heightmapStyle = style;
    FlowRenderHeightmap renderHeightmap = gameObject.GetComponent<FlowRenderHeightmap>();
    FlowTextureHeightmap textureHeightmap = gameObject.GetComponent<FlowTextureHeightmap>();
    // The render gizmo is only added here and stays on the object when the style later changes
    // away from Render.
    HeightmapRenderGizmo heightmapRenderGizmo = gameObject.GetComponent<HeightmapRenderGizmo>();
    switch(heightmapStyle)
    {
    case HeightmapStyle.None:
      if(renderHeightmap)
        Destroy(renderHeightmap);
      if(textureHeightmap)
        Destroy(textureHeightmap);
      break;
    case HeightmapStyle.Texture:
      if(renderHeightmap)
        Destroy(renderHeightmap);
      if(!textureHeightmap)
        gameObject.AddComponent<FlowTextureHeightmap>();
      break;
    case HeightmapStyle.Render:
      if(textureHeightmap)
        Destroy(textureHeightmap);
      if(!renderHeightmap)
      {
        renderHeightmap = gameObject.AddComponent<FlowRenderHeightmap>();
      }
      if(!heightmapRenderGizmo)
      {
        heightmapRenderGizmo = gameObject.AddComponent<HeightmapRenderGizmo>();
        // Init runs once, when the gizmo is first created.
        heightmapRenderGizmo.Init();
      }
      
      break;
    }
  }
  #endregion
}
