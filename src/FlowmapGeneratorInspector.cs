/*
 * Builds the inspector panel for a flowmap generator object and keeps its preview plane in step
 * with the settings every frame. Start caches the generator, simulator, selection and serializer
 * components from the same object and subscribes to the simulator's max-steps event. Update,
 * DrawInspectorGUI and the two callbacks then work through those cached references. Update scales
 * the preview plane, feeds heightmap texture and displacement values from the serializer into the
 * preview material, and refreshes a render heightmap if one is attached. DrawInspectorGUI draws
 * three section boxes: generator settings, simulation controls and settings, and heightmap
 * settings. Each edited value is written straight back, usually clamped to a range, and buttons
 * are disabled unless the main window is active.
 */
using UnityEngine;
using System;

public class FlowmapGeneratorInspector : InspectableObject
{
	//cache for component references
	[SerializeField]
	private FlowmapGenerator m_generator;
	[SerializeField]
	private ShallowWaterSimulator m_simulator;
	[SerializeField]
	private SelectableObject m_selectableObject;
	[SerializeField]
	private FlowmapGeneratorSerializer m_generatorSerializer;
	[SerializeField]
	private FlowmapPreviewPlane m_previewPlane;

	public FlowmapPreviewPlane PreviewPlane
	{
		get { return m_previewPlane; }
		set { m_previewPlane = value; }
	}

	public override bool HasPreviewGUI
	{
		get { return false; }
	}

	void Start()
	{
		//find component references
		m_generator = GetComponent<FlowmapGenerator>();
		m_generatorSerializer = GetComponent<FlowmapGeneratorSerializer>();
		m_simulator = GetComponent<ShallowWaterSimulator>();
		m_selectableObject = GetComponent<SelectableObject>();
		// Subscribing here lets OnMaxStepsReached post a status message when the simulator reports
		// that its step limit was reached.
		m_simulator.OnMaxStepsReached += OnMaxStepsReached;
	}

	void Update()
	{
		if (m_previewPlane)
		{
			// The plane's x and z scale follow the generator bounds, and y stays at 1. For
			// example, Dimensions (20, 10) gives a local scale of (20, 1, 10).
			m_previewPlane.transform.localScale = new Vector3(m_generator.Dimensions.x, 1, m_generator.Dimensions.y);

			FlowTextureHeightmap heightmap = m_generator.GetComponent<FlowTextureHeightmap>();

			//display heightmap in preview plane
			if (heightmap)
			{
				m_previewPlane.ActiveMaterial.SetTexture("_DisplacementTex", heightmap.HeightmapTexture);
				// Displacement is the serializer's amount only while the displacement toggle is
				// on, and 0 otherwise. For example, an amount of 0.3 with the toggle off gives 0.
				m_previewPlane.renderer.sharedMaterial.SetFloat("_Displacement", m_generatorSerializer.displacementAmount * (m_generatorSerializer.useHeightmapAsDisplacement ? 1 : 0));
				if (heightmap.HeightmapTexture)
				{
					// This is the size of one texel in UV space. A 512 by 256 heightmap gives
					// (1/512, 1/256), about (0.00195, 0.0039). The inner check stops width and
					// height from being read when no texture is set.
					m_previewPlane.ActiveMaterial.SetVector("_NormalSampleDelta", new Vector2(1.0f / heightmap.HeightmapTexture.width, 1.0f / heightmap.HeightmapTexture.height));
					// The shader gets the raw flag as 1 or 0, copied from the value that
					// DrawInspectorGUI sets from the texture asset.
					m_previewPlane.ActiveMaterial.SetFloat("_RawDisplacement", heightmap.isRaw ? 1 : 0);
				}
			}
			else
			{
				// With no texture heightmap component, the displacement texture is cleared and
				// displacement is set to 0, so the plane renders flat.
				m_previewPlane.ActiveMaterial.SetTexture("_DisplacementTex", null);
				m_previewPlane.ActiveMaterial.SetFloat("_Displacement", 0.0f);
			}
		}

		//update rendered heightmap
		FlowRenderHeightmap renderHeightmap = GetComponent<FlowRenderHeightmap>();
		if (renderHeightmap)
		{
			renderHeightmap.UpdateHeightmap();
		}

	}

	public override void DrawInspectorGUI()
	{
		base.DrawInspectorGUI();
		bool enableButtons = true;
		// Outside the main window, enableButtons is false, and GUI.enabled is set from it before
		// most controls below, so those controls are drawn disabled.
		if (FlowApplication.LayoutManager.ActiveWindow != LayoutManager.ActiveWindowTypes.Main)
		{
			enableButtons = false;
		}

		GUILayout.BeginVertical(string.Empty
			, "InspectorSectionBox"
			, GUILayout.ExpandWidth(false));

		//Generator simulation path settings
		m_selectableObject.overrideFrameDistance = Mathf.Max(m_generator.Dimensions.x, m_generator.Dimensions.y);

		m_generator.CleanNullFields();

		m_generator.UpdateSimulationPath();

		//disable if simulation button is going to be displayed
		GUI.enabled = enableButtons;

		// The old value is kept so the flow simulator is re-initialised only on the pass where the
		// toggle actually changes, not on every GUI pass.
		bool oldGpu = m_generator.gpuAcceleration;
		//gpu acceleration toggle
		m_generator.gpuAcceleration = Inspector.EditorToggleField("GPU acceleration"
			, "Enable GPU acceleration if supported."
			, m_generator.gpuAcceleration);

		//reinit the simulation path if the user changed gpu acceleration settings
		if (oldGpu != m_generator.gpuAcceleration)
		{
			m_generator.FlowSimulator.Init();
		}

		//make sure atleast one thread gets allocated
		m_generator.maxThreadCount = Mathf.Max(1, SystemInfo.processorCount - 1);
		//set cpu sim threads based on processor count
		m_generator.UpdateThreadCount();

		//disable if simulation button is going to be displayed
		GUI.enabled = enableButtons;

		//bounds controls
		m_generator.Dimensions = Inspector.EditorVector2Field("Dimensions"
			, "Sets the bounds of the flowmap m_generator and render to heightmap if there is one attached."
			, m_generator.Dimensions);

		// The dropdown value is an index into the list of supported formats, and it is stored as
		// the generator's output format.
		m_generator.outputFileFormat = Inspector.EditorIntDropdown(m_generator.outputFileFormat
			, "Output format"
			, "File format for all output textures."
			, Flowmap.TextureUtilities.GetSupportedFormatsWithExtension());

		//material preview settings
		int oldPreviewMaterialPreset = m_generatorSerializer.materialPreset;
		// The previous preset is compared below, so SetActiveMaterial is called only when the
		// selection changes.
		m_generatorSerializer.materialPreset = Inspector.EditorIntDropdown(m_generatorSerializer.materialPreset,
			"Preview Material",
			"Material applied to the flowmap preview mesh.",
			FlowmapEditorUtility.MaterialPresetsNames);

		//update preview plane when preset changes
		if (oldPreviewMaterialPreset != m_generatorSerializer.materialPreset)
		{
			m_previewPlane.SetActiveMaterial(m_generatorSerializer.materialPreset);
		}

		//button to open output texture viewer window
		if (GUILayout.Button("View Output Textures"))
		{
			FlowApplication.OutputTextureViewer.Display();
		}

		// This closes the generator settings box and opens the box for simulator controls and
		// settings.
		GUILayout.EndVertical();
		GUILayout.BeginVertical(string.Empty, "InspectorSectionBox", GUILayout.ExpandWidth(false));


		////simulator settings/controls
		GUILayout.BeginHorizontal();
		// This gives the Reset button a control name that GUI focus calls can refer to.
		GUI.SetNextControlName("Reset");
		if (GUILayout.Button("Reset", GUILayout.ExpandWidth(false)))
		{
			// Reset is followed by StopSimulating, so a running simulation is halted after being
			// returned to its start.
			m_simulator.Reset();
			m_simulator.StopSimulating();
		}

		//display bake button when simulating start button when not
		GUI.enabled = !m_simulator.Simulating && enableButtons;
		// Bake works only with an output folder and a positive step limit. Otherwise a disabled
		// Bake button is drawn, and its tooltip lists every missing requirement.
		if (!string.IsNullOrEmpty(m_simulator.outputFolderPath) && m_simulator.maxSimulationSteps > 0)
		{
			if (GUILayout.Button(new GUIContent("Bake"
				, "Simulate the max number of steps then write output textures to file."), GUILayout.ExpandWidth(false)))
			{
				// Resetting first makes the bake run from the first step. The write-on-max flag
				// stays true afterwards, so the toggle below shows it as set.
				m_simulator.Reset();
				m_simulator.writeToFileOnMaxSimulationSteps = true;
				m_simulator.StartSimulating();
			}
		}
		else
		{
			GUI.enabled = false;
			// The tooltip joins both hints when both requirements are missing: an empty path
			// together with Max Simulation Steps of 0 shows both sentences.
			GUILayout.Button(new GUIContent("Bake"
				, (string.IsNullOrEmpty(m_simulator.outputFolderPath) ? "Set an output path to bake to file. " : string.Empty)
				+ (m_simulator.maxSimulationSteps <= 0 ? "Set Max Simulation Steps to a value larger than 0 to bake to file." : string.Empty)), GUILayout.ExpandWidth(false));

		}

		GUI.enabled = !m_simulator.Simulating && enableButtons;
		if (GUILayout.Button(new GUIContent("Simulate"
			, "Start simulating from current time and optionally write output textures to file when max steps is reached."), GUILayout.ExpandWidth(false)))
		{
			// Unlike Bake, this does not reset, so the simulation continues from the current step
			// count.
			m_simulator.StartSimulating();
		}

		//display the pause button when simulating
		GUI.enabled = m_simulator.Simulating && enableButtons;
		if (GUILayout.Button("Pause", GUILayout.ExpandWidth(false)))
		{
			m_simulator.StopSimulating();
		}

		// Write All needs an output folder, but it stays enabled while simulating.
		GUI.enabled = enableButtons && !string.IsNullOrEmpty(m_simulator.outputFolderPath);
		if (GUILayout.Button(new GUIContent("Write All"
			, "Write all selected output textures to the output folder."), GUILayout.ExpandWidth(false)))
		{
			m_simulator.WriteAllTextures();
		}

		GUI.enabled = enableButtons;
		GUILayout.EndHorizontal();
		// This shows the step as a fraction only when a limit is set. 120 steps with a limit of
		// 500 reads "120/500", and with a limit of 0 it reads "120".
		GUILayout.Label("Current Simulation Step: " + m_simulator.SimulationStepsCount + (m_simulator.maxSimulationSteps > 0 ? "/" + m_simulator.maxSimulationSteps : string.Empty), GUILayout.ExpandWidth(false));
		GUILayout.BeginHorizontal();
		// Negative input is raised to 0. A value of 0 drops the limit from the step label and
		// disables Bake.
		m_simulator.maxSimulationSteps = Mathf.Max(0, Inspector.EditorIntField("Max Simulation Steps"
			, "After simulating for this amount of steps the simulation will pause and optionally write the output textures to file."
			, m_simulator.maxSimulationSteps));
		GUILayout.EndHorizontal();
		m_simulator.continuousSimulation = Inspector.EditorToggleField("Continuous Simulation"
			, "Simulation will not stop when max steps is reached."
			, m_simulator.continuousSimulation);
		m_simulator.writeToFileOnMaxSimulationSteps = Inspector.EditorToggleField("Write to file on max steps"
			, "When the max simulation steps is reached, write output textures to file."
			, m_simulator.writeToFileOnMaxSimulationSteps);

		GUILayout.BeginHorizontal();

		//update texture delay in simulation steps for CPU sim
		GUI.enabled = FlowmapGenerator.SimulationPath == Flowmap.SimulationPath.CPU && enableButtons;
		m_simulator.updateTextureDelayCPU = Mathf.Max(
			1,
			Inspector.EditorIntField("Update Texture Delay"
			, "Delay in simulation steps between updating textures when using the CPU simulation path."
			, m_simulator.updateTextureDelayCPU)
			);

		GUI.enabled = enableButtons;
		GUILayout.EndHorizontal();

		// A null folder path is replaced by an empty string before it reaches the text field.
		if (string.IsNullOrEmpty(m_simulator.outputFolderPath))
		{
			m_simulator.outputFolderPath = string.Empty;
		}

		GUILayout.Label(new GUIContent("Output Folder"
			, "Output textures will be saved to this folder."));
		GUILayout.BeginHorizontal();
		m_simulator.outputFolderPath = Inspector.EditorTextField(m_simulator.outputFolderPath, 250);
		if (GUILayout.Button("Browse", GUILayout.ExpandWidth(false)))
		{
			// The browser is in directory mode and hands the chosen folder to SetOutputPath, which
			// records an undo state before assigning it.
			FileBrowserUi.Display("Output Folder", SetOutputPath, FileBrowserType.Directory, string.Empty);
		}
		GUI.enabled = enableButtons;
		GUILayout.EndHorizontal();

		//null check for string serialization
		if (m_simulator.outputPrefix == null)
		{
			m_simulator.outputPrefix = string.Empty;
		}

		m_simulator.outputPrefix = Inspector.EditorTextField("Output Prefix"
			, "Adds a prefix to output texture filenames."
			, m_simulator.outputPrefix);

		m_simulator.writeHeightAndFluid = Inspector.EditorToggleField("Output Height/Fluid"
			, "Write a texture that contains the heightmap in the red channel and fluid depth in the green channel."
			, m_simulator.writeHeightAndFluid);

		m_simulator.simulateFoam = Inspector.EditorToggleField("Simulate Foam"
			, "Calculate where foam should appear. More foam accumulates in slow moving areas."
			, m_simulator.simulateFoam);

		// Foam velocity scale is only bounded below, at 0.
		m_simulator.foamVelocityScale = Mathf.Max(
			0.0f,
			Inspector.EditorFloatField("Foam Velocity Scale"
			, "Scales the velocity from the flowmap before calculating foam. Higher values reduce the amount of foam."
			, m_simulator.foamVelocityScale)
			);

		m_simulator.writeFoamSeparately = Inspector.EditorToggleField("Output Foam Separately"
			, "Write foam to a separate texture, otherwise the foam will be saved to the blue channel of the flowmap."
			, m_simulator.writeFoamSeparately);

		// Timestep is clamped between 0.0001 and 40% of gravity. Gravity 0.5 caps it at 0.2. The
		// cap reads gravity before the Gravity field below is drawn, so a gravity edit changes the
		// cap on the next GUI pass.
		m_simulator.timestep = Mathf.Clamp(
			Inspector.EditorFloatField("Timestep"
			, "Controls how large the delta time is for a simulation step. Clamped to 40% of gravity, the simulation will most likely be incorrect otherwise."
			, m_simulator.timestep)
			, 0.0001f
			, m_simulator.gravity * 0.4f
			);

		// Gravity is kept between 0 and 1, which in turn keeps the timestep cap at or below 0.4.
		m_simulator.gravity = Mathf.Clamp01(
			Inspector.EditorFloatField("Gravity"
			, "Controls how fast the fluid flows. Lower gravity settings increase the effect force fields have."
			, m_simulator.gravity)
			);

		m_simulator.velocityScale = Mathf.Max(
			0.0f,
			Inspector.EditorFloatField("Velocity Scale"
			, "The velocity from the simulation can be larger than 1, this scales the velocity before writing to the flowmap."
			, m_simulator.velocityScale)
			);

		// Both output and render heightmap resolutions are capped at this value, which is 256 in
		// trial mode and 4096 otherwise.
		float maxResolution = FlowApplication.IsTrial ? 256 : 4096;

		// The int is clamped as a float and cast back. An entry of 5000 becomes 4096, or 256 in
		// trial mode, and an entry of 8 becomes 16.
		m_simulator.resolutionX = (int)Mathf.Clamp(
			Inspector.EditorIntField("Width"
			, "Output texture width." + (FlowApplication.IsTrial ? " Clamped to 256 in trial mode." : string.Empty)
			, m_simulator.resolutionX)
			, 16
			, maxResolution
			);

		m_simulator.resolutionY = (int)Mathf.Clamp(
			Inspector.EditorIntField("Height"
			, "Output texture height." + (FlowApplication.IsTrial ? " Clamped to 256 in trial mode." : string.Empty)
			, m_simulator.resolutionY)
			, 16
			, maxResolution
			);

		// The enum dropdowns return a general value, which is cast back to the field's enum type.
		m_simulator.borderCollision = (Flowmap.SimulationBorderCollision)Inspector.EditorEnumDropdown(m_simulator.borderCollision
			, "Border Collision"
			, "Should the fluid collide with the simulation borders or pass through.");

		m_simulator.fluidDepth = (Flowmap.FluidDepth)Inspector.EditorEnumDropdown(m_simulator.fluidDepth
			, "Fluid Depth"
			, "Set the fluid depth style, several other settings are affected.");

		// Evaporation and the add, remove and force multipliers are each kept between 0 and 1.
		m_simulator.evaporationRate = Mathf.Clamp01(
			Inspector.EditorFloatField("Evaporation Rate"
			, "Removes a bit of fluid every simulation step."
			, m_simulator.evaporationRate)
			);

		m_simulator.initialFluidAmount = Mathf.Clamp01(
			Inspector.EditorFloatField("Initial Fluid Amount"
			, "Starts the simulation with fluid already existing."
			, m_simulator.initialFluidAmount)
			);

		m_simulator.fluidAddMultiplier = Mathf.Clamp01(
			Inspector.EditorFloatField("Fluid Add Multiplier"
			, "A global multiplier for all fluid add fields."
			, m_simulator.fluidAddMultiplier)
			);

		m_simulator.fluidRemoveMultiplier = Mathf.Clamp01(
			Inspector.EditorFloatField("Fluid Remove Multiplier"
			, "A global multiplier for all fluid remove fields."
			, m_simulator.fluidRemoveMultiplier)
			);

		m_simulator.fluidForceMultiplier = Mathf.Clamp01(
			Inspector.EditorFloatField("Force Multiplier"
			, "A global multiplier for all force fields."
			, m_simulator.fluidForceMultiplier)
			);

		// The accumulation rate has a floor of 0.001 rather than 0, with a ceiling of 1.
		m_simulator.outputAccumulationRate = Mathf.Clamp(
			Inspector.EditorFloatField("Accumulation Rate"
			, "Controls how quickly the flowmap accumulates velocity. A lower rate will make sure that short lived velocity changes are ignored."
			, m_simulator.outputAccumulationRate)
			, 0.001f, 1.0f);

		m_simulator.outputFilterStrength = Mathf.Clamp01(
			Inspector.EditorFloatField("Blur Filter Strength"
			, "Sets the strength of the blur filter."
			, m_simulator.outputFilterStrength)
			);

		// This closes the simulator box and opens the heightmap box.
		GUILayout.EndVertical();
		GUILayout.BeginVertical(string.Empty, "InspectorSectionBox", GUILayout.ExpandWidth(false));

		HeightmapStyle oldHeightmapStyle = m_generatorSerializer.heightmapStyle;
		HeightmapStyle heightmapStyleNew = (HeightmapStyle)Inspector.EditorEnumDropdown(m_generatorSerializer.heightmapStyle, "Heightmap", "Heightmap");
		// The heightmap style is applied only on the pass where the dropdown changes. Switching to
		// Render also selects the HeightmapRenderGizmo on this object.
		if (oldHeightmapStyle != heightmapStyleNew)
		{
			m_generatorSerializer.SetHeightmapStyle(heightmapStyleNew);
			if (m_generatorSerializer.heightmapStyle == HeightmapStyle.Render)
			{
				var heightmapRenderGizmo = gameObject.GetComponent<HeightmapRenderGizmo>();
				heightmapRenderGizmo.Select();
			}
		}


		// The type of the heightmap component decides which controls follow. If it is neither the
		// texture type nor the render type, or if none exists, no heightmap controls are drawn.
		FlowHeightmap heightmap = gameObject.GetComponent<FlowHeightmap>();

		if (heightmap is FlowTextureHeightmap)
		{
			FlowTextureHeightmap textureHeightmap = heightmap as FlowTextureHeightmap;

			//texture selector
			m_generatorSerializer.heightmapTextureAsset = Inspector.EditorTextureField("Heightmap"
				, "Texture to use as heightmap."
				, m_generatorSerializer.heightmapTextureAsset
				, (TextureAsset a) =>
					{
						if (a != null)
						{
							m_generatorSerializer.heightmapTextureAsset = a;
						}
						else
						{
							m_generatorSerializer.heightmapTextureAsset = null;
						}
					}
				);

			//set to null texture
			if (m_generatorSerializer.heightmapTextureAsset == null || m_generatorSerializer.heightmapTextureAsset.Guid == null)
			{
				m_generatorSerializer.heightmapTextureAsset = TextureLibrary.GetTextureAsset(null);
			}

			//update generator heightmap texture
			textureHeightmap.HeightmapTexture = m_generatorSerializer.heightmapTextureAsset.Texture as Texture2D;
			// Update reads this raw flag and passes it to the preview material as
			// _RawDisplacement.
			textureHeightmap.isRaw = m_generatorSerializer.heightmapTextureAsset.IsRaw;

			//preview heightmap toggle
			textureHeightmap.previewHeightmap = Inspector.EditorToggleField("Preview Heightmap"
				, "Draws the heightmap in the scene view."
				, textureHeightmap.previewHeightmap);

			// This is called on every pass with the current toggle, so the scene preview follows
			// the checkbox.
			textureHeightmap.DisplayPreviewHeightmap(textureHeightmap.previewHeightmap);

			//displacement
			m_generatorSerializer.useHeightmapAsDisplacement = Inspector.EditorToggleField("Displace Preview"
				, "Use the heightmap as a displacment map for the preview plane."
				, m_generatorSerializer.useHeightmapAsDisplacement);
			m_generatorSerializer.displacementAmount = Inspector.EditorFloatField("Displacement"
				, "Controls the amount of displacement on the preview plane."
				, m_generatorSerializer.displacementAmount);
		}
		else if (heightmap is FlowRenderHeightmap)
		{
			FlowRenderHeightmap renderHeightmap = heightmap as FlowRenderHeightmap;

			//bounds controls
			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical();

			// The render heightmap resolution is limited by the same 16-to-maxResolution clamp as
			// the output textures.
			renderHeightmap.resolutionX = (int)Mathf.Clamp(
				Inspector.EditorIntField("Width"
				, "Heightmap texture width." + (FlowApplication.IsTrial ? " Clamped to 256 in trial mode." : string.Empty)
				, renderHeightmap.resolutionX)
				, 16
				, maxResolution
				);

			renderHeightmap.resolutionY = (int)Mathf.Clamp(
				Inspector.EditorIntField("Height"
				, "Heightmap texture height." + (FlowApplication.IsTrial ? " Clamped to 256 in trial mode." : string.Empty)
				, renderHeightmap.resolutionY)
				, 16
				, maxResolution
				);

			//heightmap fluid
			renderHeightmap.fluidDepth = (Flowmap.FluidDepth)Inspector.EditorEnumDropdown(renderHeightmap.fluidDepth
				, "Fluid Depth"
				, "If set to Deep Water, the resulting heightmap will be a cross section of geometry that intersects with the generator plane. If set to Surface, the resulting heightmap will look more like a traditional heightmap.");

			//range
			renderHeightmap.heightMin = Inspector.EditorFloatField("Height Min"
				, "The minimum height, the result depends on the fluid depth chosen."
				, renderHeightmap.heightMin);
			renderHeightmap.heightMax = Inspector.EditorFloatField("Height Max"
				, "The maximum height, the result depends on the fluid depth chosen."
				, renderHeightmap.heightMax);

			//whether or not updating should be done every frame
			renderHeightmap.previewHeightmap = Inspector.EditorToggleField("Preview Heightmap"
				, "Draws the heightmap in the scene view."
				, renderHeightmap.previewHeightmap);

			// Dynamic updating is forced on during every GUI pass, whatever its earlier value was.
			renderHeightmap.dynamicUpdating = true;

			renderHeightmap.DisplayPreviewHeightmap(renderHeightmap.previewHeightmap);
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
		}

		// This closes the heightmap box, matching the BeginVertical after the simulator settings.
		GUILayout.EndVertical();
	}

	public override void DrawPreviewGUI(Rect position)
	{
		ShallowWaterSimulator sim = GetComponent<ShallowWaterSimulator>();

		// The accumulated velocity texture from the simulator on this object is drawn as a GUI
		// label.
		GUILayout.Label(sim.VelocityAccumulatedTexture);
	}

	private void SetOutputPath(string path)
	{
		// The undo entry is pushed before the path changes. Its label includes the object name, as
		// in "Set River output path".
		Inspector.PushUndoState("Set " + name + " output path");
		m_simulator.outputFolderPath = path;
	}

	private void OnMaxStepsReached()
	{
		// The generator's name is included in the message, so the user can tell which generator
		// finished when several exist.
		StatusBar.PushMessage("Finished baking generator: " + m_generator.name);
	}

}
