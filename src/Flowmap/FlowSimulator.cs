/*
 * Base of the simulators that run on a FlowmapGenerator's object.
 */
using UnityEngine;

public abstract class FlowSimulator : MonoBehaviour
{
	protected FlowmapGenerator Generator
	{
		get { return GetComponent<FlowmapGenerator>(); }
	}

	/// <summary>
	/// Prepares the simulation for the generator's current simulation path and resolution.
	/// </summary>
	public abstract void Init();
}
