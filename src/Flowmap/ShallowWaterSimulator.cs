/*
 * The CPU shallow-water simulation over a generator's rectangle: a grid of resolutionX x
 * resolutionY cells, cell (0, 0) at the -X/-Z corner, x along X and y along Z. A step a frame while
 * simulating:
 * 1. each cell gets its height (heightmap plus collision fields) and what the add, remove and force
 *    fields give it;
 * 2. each cell's outflow to its four neighbours (outflow x: +X, y: -X, z: +Z, w: -Z) grows by
 *    timestep * (gravity * level difference + force along that side) and is scaled down to what the
 *    cell holds; the level is height + fluid on Surface, fluid alone in Deep Water, where height
 *    stands as walls that pass (1 - height) of the flow; at the border Collide gives no outflow and
 *    PassThrough lets the fluid leave to an empty outside; a calm force damps the outflow;
 * 3. fluid moves by the outflows, add and remove fields and evaporation act, the velocity is the net
 *    flow through the cell over its depth, and it is accumulated at outputAccumulationRate, with
 *    foam where the accumulated velocity is low.
 * Every updateTextureDelayCPU steps the flowmap (R: velocity X, G: velocity Z, times
 * velocityScale, shortened to length 1 at most, -1..1 mapped to 0..1; B: foam unless written
 * separately), height and fluid (R height, G fluid) and foam textures are refreshed. Phases 2 and
 * 3 share rows among the generator's threads; a cell writes only its own data from data that the
 * phase doesn't change, so the result doesn't depend on the thread count.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Flowmap;

public class ShallowWaterSimulator : FlowSimulator
{
	public enum OutputTexture
	{
		Flowmap,
		HeightAndFluid,
		Foam
	}

	public event VoidEvent OnMaxStepsReached;

	public int maxSimulationSteps = 500;
	public bool writeToFileOnMaxSimulationSteps;
	public bool continuousSimulation;
	public int updateTextureDelayCPU = 10;
	public string outputFolderPath = string.Empty;
	public string outputPrefix = string.Empty;
	public bool writeHeightAndFluid;
	public bool simulateFoam;
	public float foamVelocityScale = 1;
	public bool writeFoamSeparately;
	public float timestep = 0.2f;
	public float gravity = 1;
	public float velocityScale = 1;
	public int resolutionX = 256;
	public int resolutionY = 256;
	public SimulationBorderCollision borderCollision = SimulationBorderCollision.Collide;
	public FluidDepth fluidDepth = FluidDepth.DeepWater;
	public float evaporationRate = 0.001f;
	public float initialFluidAmount = 0.5f;
	public float fluidAddMultiplier = 0.1f;
	public float fluidRemoveMultiplier = 0.1f;
	public float fluidForceMultiplier = 0.1f;
	public float outputAccumulationRate = 0.02f;
	public float outputFilterStrength;

	public Material[] assignFlowmapToMaterials;
	public bool assignFlowmap;
	public bool assignHeightAndFluid;
	public bool assignUVScaleTransform;

	private SimulationData[] m_cells;
	private int m_width;
	private int m_height;
	private bool m_texturesDirty;
	private Texture2D m_foamTexture;

	public bool Simulating { get; private set; }
	public int SimulationStepsCount { get; private set; }
	public Texture2D VelocityAccumulatedTexture { get; private set; }
	public Texture2D HeightFluidTexture { get; private set; }

	private void Start()
	{
		Init();
	}

	private void Update()
	{
		if (m_cells == null || m_width != resolutionX || m_height != resolutionY)
		{
			Reset();
		}
		if (assignUVScaleTransform)
		{
			AssignToMaterials();
		}
		if (!Simulating)
		{
			return;
		}

		Step();
		bool maxReached = maxSimulationSteps > 0 && SimulationStepsCount >= maxSimulationSteps
			&& (SimulationStepsCount == maxSimulationSteps || !continuousSimulation);
		if (maxReached || SimulationStepsCount % Mathf.Max(1, updateTextureDelayCPU) == 0)
		{
			UpdateTextures();
		}
		if (maxReached)
		{
			if (writeToFileOnMaxSimulationSteps)
			{
				WriteAllTextures();
			}
			if (OnMaxStepsReached != null)
			{
				OnMaxStepsReached();
			}
			if (!continuousSimulation)
			{
				StopSimulating();
			}
		}
	}

	private void OnDestroy()
	{
		foreach (Texture2D texture in new Texture2D[] { VelocityAccumulatedTexture, HeightFluidTexture, m_foamTexture })
		{
			if (texture != null)
			{
				Destroy(texture);
			}
		}
	}

	public override void Init()
	{
		Generator.UpdateSimulationPath();
		//the CPU grid survives a re-init unless its resolution changed
		if (m_cells == null || m_width != resolutionX || m_height != resolutionY)
		{
			Reset();
		}
		else
		{
			UpdateTextures();
		}
	}

	public void StartSimulating()
	{
		if (m_cells == null)
		{
			Reset();
		}
		Simulating = true;
	}

	public void StopSimulating()
	{
		Simulating = false;
	}

	/// <summary>
	/// Starts a new grid at the current resolution holding the initial fluid.
	/// </summary>
	public void Reset()
	{
		m_width = Mathf.Max(1, resolutionX);
		m_height = Mathf.Max(1, resolutionY);
		m_cells = new SimulationData[m_width * m_height];
		for (int i = 0; i < m_cells.Length; i++)
		{
			m_cells[i].fluid = initialFluidAmount;
		}
		SimulationStepsCount = 0;
		PrepareCells();
		UpdateTextures();
	}

	public void WriteAllTextures()
	{
		if (string.IsNullOrEmpty(outputFolderPath))
		{
			Debug.LogError("No output folder set for " + name);
			return;
		}
		Directory.CreateDirectory(outputFolderPath);
		string path = outputFolderPath + "/" + outputPrefix;
		WriteTextureToDisk(OutputTexture.Flowmap, path + "Flowmap");
		if (writeHeightAndFluid)
		{
			WriteTextureToDisk(OutputTexture.HeightAndFluid, path + "HeightAndFluid");
		}
		if (simulateFoam && writeFoamSeparately)
		{
			WriteTextureToDisk(OutputTexture.Foam, path + "Foam");
		}
	}

	/// <summary>
	/// Writes one output texture to path plus the extension of the generator's output format.
	/// </summary>
	public void WriteTextureToDisk(OutputTexture texture, string path)
	{
		if (m_cells == null)
		{
			Reset();
		}
		if (m_texturesDirty)
		{
			UpdateTextures();
		}
		ImageFileFormat[] formats = TextureUtilities.SupportedFormats;
		ImageFileFormat format = formats[Mathf.Clamp(Generator.outputFileFormat, 0, formats.Length - 1)];
		Texture2D source = texture == OutputTexture.Flowmap ? VelocityAccumulatedTexture
			: texture == OutputTexture.HeightAndFluid ? HeightFluidTexture : m_foamTexture;
		TextureUtilities.WriteTextureToFile(source, path, format);
	}

	private void Step()
	{
		Generator.UpdateThreadCount();
		PrepareCells();

		float dt = timestep;
		float g = gravity;
		float forceScale = fluidForceMultiplier;
		bool deep = fluidDepth == FluidDepth.DeepWater;
		bool collide = borderCollision == SimulationBorderCollision.Collide;
		RunRows((y0, y1) => ComputeOutflow(y0, y1, dt, g, forceScale, deep, collide));

		float add = fluidAddMultiplier;
		float remove = fluidRemoveMultiplier;
		float evaporation = evaporationRate;
		float rate = outputAccumulationRate;
		bool foam = simulateFoam;
		float foamScale = foamVelocityScale;
		RunRows((y0, y1) => MoveFluid(y0, y1, dt, add, remove, evaporation, rate, foam, foamScale));

		SimulationStepsCount++;
		m_texturesDirty = true;
	}

	/// <summary>
	/// Heights from the heightmap, then each active field's part over the cells in its square.
	/// </summary>
	private void PrepareCells()
	{
		FlowmapGenerator generator = Generator;
		FlowHeightmap heightmap = generator.Heightmap;
		FlowRenderHeightmap renderHeightmap = heightmap as FlowRenderHeightmap;
		if (renderHeightmap)
		{
			renderHeightmap.UpdateHeightmap();
		}
		for (int y = 0; y < m_height; y++)
		{
			for (int x = 0; x < m_width; x++)
			{
				int i = y * m_width + x;
				m_cells[i].height = heightmap ? heightmap.GetHeight((x + 0.5f) / m_width, (y + 0.5f) / m_height) : 0;
				m_cells[i].addFluid = 0;
				m_cells[i].removeFluid = 0;
				m_cells[i].force = Vector3.zero;
			}
		}

		generator.CleanNullFields();
		Vector3 p0 = generator.GetCellPosition(0, 0, m_width, m_height);
		Vector3 stepX = generator.GetCellPosition(1, 0, m_width, m_height) - p0;
		Vector3 stepZ = generator.GetCellPosition(0, 1, m_width, m_height) - p0;
		foreach (FlowSimulationField field in generator.Fields)
		{
			if (!field.enabled || !field.gameObject.activeInHierarchy)
			{
				continue;
			}
			//cell positions are affine in x and y, so three points give every cell's local position
			Vector3 l0 = field.transform.InverseTransformPoint(p0);
			Vector3 lx = field.transform.InverseTransformPoint(p0 + stepX) - l0;
			Vector3 lz = field.transform.InverseTransformPoint(p0 + stepZ) - l0;
			FlowForceField forceField = field as FlowForceField;
			FieldPass pass = field.Pass;
			for (int y = 0; y < m_height; y++)
			{
				for (int x = 0; x < m_width; x++)
				{
					float s = field.GetFalloff(l0 + lx * x + lz * y);
					if (s <= 0)
					{
						continue;
					}
					s *= field.strength;
					int i = y * m_width + x;
					switch (pass)
					{
					case FieldPass.AddFluid:
						m_cells[i].addFluid += s;
						break;
					case FieldPass.RemoveFluid:
						m_cells[i].removeFluid += s;
						break;
					case FieldPass.Heightmap:
						m_cells[i].height += s;
						break;
					case FieldPass.Force:
						m_cells[i].force += forceField.GetForce(p0 + stepX * x + stepZ * y) * s;
						break;
					}
				}
			}
		}
	}

	private void ComputeOutflow(int y0, int y1, float dt, float g, float forceScale, bool deep, bool collide)
	{
		for (int y = y0; y < y1; y++)
		{
			for (int x = 0; x < m_width; x++)
			{
				int i = y * m_width + x;
				SimulationData c = m_cells[i];
				Vector4 o = c.outflow * (1 - Mathf.Clamp01(c.force.y * forceScale));
				Vector3 f = c.force * forceScale;
				o.x = Pipe(o.x, c, x + 1, y, f.x, dt, g, deep, collide);
				o.y = Pipe(o.y, c, x - 1, y, -f.x, dt, g, deep, collide);
				o.z = Pipe(o.z, c, x, y + 1, f.z, dt, g, deep, collide);
				o.w = Pipe(o.w, c, x, y - 1, -f.z, dt, g, deep, collide);
				float total = (o.x + o.y + o.z + o.w) * dt;
				if (total > c.fluid)
				{
					o *= total > 0 ? c.fluid / total : 0;
				}
				m_cells[i].outflow = o;
			}
		}
	}

	private float Pipe(float flow, SimulationData c, int nx, int ny, float force, float dt, float g, bool deep, bool collide)
	{
		float level = deep ? c.fluid : c.height + c.fluid;
		float blocked = c.height;
		float difference;
		if (nx >= 0 && ny >= 0 && nx < m_width && ny < m_height)
		{
			SimulationData n = m_cells[ny * m_width + nx];
			difference = level - (deep ? n.fluid : n.height + n.fluid);
			blocked = Mathf.Max(blocked, n.height);
		}
		else if (collide)
		{
			return 0;
		}
		else
		{
			//the outside is empty ground level with this cell
			difference = c.fluid;
		}
		flow = Mathf.Max(0, flow + dt * (g * difference + force));
		return deep ? flow * (1 - Mathf.Clamp01(blocked)) : flow;
	}

	private void MoveFluid(int y0, int y1, float dt, float add, float remove, float evaporation, float rate, bool foam, float foamScale)
	{
		for (int y = y0; y < y1; y++)
		{
			for (int x = 0; x < m_width; x++)
			{
				int i = y * m_width + x;
				SimulationData c = m_cells[i];
				//neighbours read this cell's outflow now, so only fluid and velocities are written
				float fromLeft = x > 0 ? m_cells[i - 1].outflow.x : 0;
				float fromRight = x < m_width - 1 ? m_cells[i + 1].outflow.y : 0;
				float fromBelow = y > 0 ? m_cells[i - m_width].outflow.z : 0;
				float fromAbove = y < m_height - 1 ? m_cells[i + m_width].outflow.w : 0;
				Vector4 o = c.outflow;

				float before = c.fluid;
				float after = before + dt * (fromLeft + fromRight + fromBelow + fromAbove - o.x - o.y - o.z - o.w);
				float depth = Mathf.Max(0.01f, (before + after) * 0.5f);
				c.velocity = new Vector2((fromLeft - o.y + o.x - fromRight) * 0.5f / depth, (fromBelow - o.w + o.z - fromAbove) * 0.5f / depth);
				c.fluid = Mathf.Max(0, after + dt * (c.addFluid * add - c.removeFluid * remove - evaporation));

				Vector3 acc = c.velocityAccumulated;
				acc.x = Mathf.Lerp(acc.x, c.velocity.x, rate);
				acc.y = Mathf.Lerp(acc.y, c.velocity.y, rate);
				if (foam)
				{
					float speed = Mathf.Sqrt(acc.x * acc.x + acc.y * acc.y);
					acc.z = Mathf.Lerp(acc.z, c.fluid > 0.0001f ? 1 - Mathf.Clamp01(speed * foamScale) : 0, rate);
				}
				m_cells[i].fluid = c.fluid;
				m_cells[i].velocity = c.velocity;
				m_cells[i].velocityAccumulated = acc;
			}
		}
	}

	/// <summary>
	/// Runs work(firstRow, endRow) over the rows, shared among the generator's threads.
	/// </summary>
	private void RunRows(Action<int, int> work)
	{
		int threads = Mathf.Clamp(Generator.ThreadCount, 1, m_height);
		if (threads == 1)
		{
			work(0, m_height);
			return;
		}
		Thread[] running = new Thread[threads];
		for (int t = 0; t < threads; t++)
		{
			int y0 = m_height * t / threads;
			int y1 = m_height * (t + 1) / threads;
			running[t] = new Thread(() => work(y0, y1));
			running[t].Start();
		}
		foreach (Thread thread in running)
		{
			thread.Join();
		}
	}

	private void UpdateTextures()
	{
		if (m_cells == null)
		{
			return;
		}
		VelocityAccumulatedTexture = GetTexture(VelocityAccumulatedTexture, "Flowmap");
		HeightFluidTexture = GetTexture(HeightFluidTexture, "HeightAndFluid");
		m_foamTexture = GetTexture(m_foamTexture, "Foam");

		int count = m_cells.Length;
		Color[] flowmap = new Color[count];
		Color[] heightFluid = new Color[count];
		Color[] foam = new Color[count];
		float blur = Mathf.Clamp01(outputFilterStrength);
		bool foamInFlowmap = simulateFoam && !writeFoamSeparately;
		for (int y = 0; y < m_height; y++)
		{
			for (int x = 0; x < m_width; x++)
			{
				int i = y * m_width + x;
				SimulationData c = m_cells[i];
				Vector2 velocity = new Vector2(c.velocityAccumulated.x, c.velocityAccumulated.y);
				if (blur > 0)
				{
					velocity = Vector2.Lerp(velocity, BoxAverage(x, y), blur);
				}
				//scaled, and shortened to length 1 at most so that the direction holds
				velocity *= velocityScale;
				float length = Mathf.Sqrt(velocity.x * velocity.x + velocity.y * velocity.y);
				if (length > 1)
				{
					velocity /= length;
				}
				float foamAmount = simulateFoam ? Mathf.Clamp01(c.velocityAccumulated.z) : 0;
				flowmap[i] = new Color(velocity.x * 0.5f + 0.5f, velocity.y * 0.5f + 0.5f, foamInFlowmap ? foamAmount : 0, 1);
				heightFluid[i] = new Color(Mathf.Clamp01(c.height), Mathf.Clamp01(c.fluid), 0, 1);
				foam[i] = new Color(foamAmount, foamAmount, foamAmount, 1);
			}
		}
		VelocityAccumulatedTexture.SetPixels(flowmap);
		VelocityAccumulatedTexture.Apply();
		HeightFluidTexture.SetPixels(heightFluid);
		HeightFluidTexture.Apply();
		m_foamTexture.SetPixels(foam);
		m_foamTexture.Apply();
		m_texturesDirty = false;
		AssignToMaterials();
	}

	private Vector2 BoxAverage(int cx, int cy)
	{
		Vector2 sum = Vector2.zero;
		for (int y = cy - 1; y <= cy + 1; y++)
		{
			for (int x = cx - 1; x <= cx + 1; x++)
			{
				Vector3 v = m_cells[Mathf.Clamp(y, 0, m_height - 1) * m_width + Mathf.Clamp(x, 0, m_width - 1)].velocityAccumulated;
				sum += new Vector2(v.x, v.y);
			}
		}
		return sum / 9f;
	}

	private Texture2D GetTexture(Texture2D texture, string textureName)
	{
		if (texture != null && texture.width == m_width && texture.height == m_height)
		{
			return texture;
		}
		if (texture != null)
		{
			Destroy(texture);
		}
		texture = new Texture2D(m_width, m_height, TextureFormat.ARGB32, false, true);
		texture.name = name + " " + textureName;
		texture.wrapMode = TextureWrapMode.Clamp;
		return texture;
	}

	/// <summary>
	/// Sets the outputs and the world X/Z to UV transform of the generator (u = x * scale.x +
	/// offset.x, as x, y, z, w = scale X, scale Z, offset X, offset Z) on the assigned materials.
	/// </summary>
	private void AssignToMaterials()
	{
		if (assignFlowmapToMaterials == null)
		{
			return;
		}
		FlowmapGenerator generator = Generator;
		Vector2 size = generator.Dimensions;
		Vector3 position = generator.transform.position;
		Vector4 uvTransform = new Vector4(1 / size.x, 1 / size.y, 0.5f - position.x / size.x, 0.5f - position.z / size.y);
		foreach (Material material in assignFlowmapToMaterials)
		{
			if (material == null)
			{
				continue;
			}
			if (assignFlowmap)
			{
				material.SetTexture("_FlowmapTex", VelocityAccumulatedTexture);
			}
			if (assignHeightAndFluid)
			{
				material.SetTexture("_HeightFluidTex", HeightFluidTexture);
			}
			if (assignUVScaleTransform)
			{
				material.SetVector("_FlowmapUV", uvTransform);
			}
		}
	}
}
