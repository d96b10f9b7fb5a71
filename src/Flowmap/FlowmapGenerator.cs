/*
 * A generator: a rectangle of Dimensions on X and Z centred on its object, over which its
 * FlowSimulator runs with the fields linked to it and the FlowHeightmap on the same object. The
 * simulation path is GPU only where GPU acceleration is on and render textures are supported;
 * otherwise the CPU path runs on up to ThreadCount threads.
 */
using System.Collections.Generic;
using UnityEngine;
using Flowmap;

public class FlowmapGenerator : MonoBehaviour
{
	public static SimulationPath SimulationPath = SimulationPath.CPU;

	public bool gpuAcceleration;
	public int maxThreadCount = 1;
	public int outputFileFormat;

	[SerializeField]
	private Vector2 m_dimensions = new Vector2(10, 10);
	[SerializeField]
	private List<FlowSimulationField> m_fields = new List<FlowSimulationField>();
	private int m_threadCount = 1;

	public Vector2 Dimensions
	{
		get { return m_dimensions; }
		set { m_dimensions = new Vector2(Mathf.Max(0.001f, value.x), Mathf.Max(0.001f, value.y)); }
	}

	public int ThreadCount
	{
		get { return m_threadCount; }
	}

	public List<FlowSimulationField> Fields
	{
		get { return m_fields; }
	}

	public FlowSimulator FlowSimulator
	{
		get { return GetComponent<FlowSimulator>(); }
	}

	public FlowHeightmap Heightmap
	{
		get { return GetComponent<FlowHeightmap>(); }
	}

	private void Awake()
	{
		UpdateSimulationPath();
		UpdateThreadCount();
	}

	public void UpdateSimulationPath()
	{
		SimulationPath = gpuAcceleration && SystemInfo.supportsRenderTextures ? SimulationPath.GPU : SimulationPath.CPU;
	}

	public void UpdateThreadCount()
	{
		m_threadCount = Mathf.Clamp(maxThreadCount, 1, Mathf.Max(1, SystemInfo.processorCount));
	}

	public void AddSimulationField(FlowSimulationField field)
	{
		if (field != null && !m_fields.Contains(field))
		{
			m_fields.Add(field);
		}
	}

	public void CleanNullFields()
	{
		m_fields.RemoveAll(f => f == null);
	}

	/// <summary>
	/// World position of the centre of cell (x, y) of a grid of width x height cells; x runs along X,
	/// y along Z, cell (0, 0) at the -X/-Z corner.
	/// </summary>
	public Vector3 GetCellPosition(int x, int y, int width, int height)
	{
		return transform.TransformPoint(new Vector3(((x + 0.5f) / width - 0.5f) * m_dimensions.x, 0, ((y + 0.5f) / height - 0.5f) * m_dimensions.y));
	}
}
