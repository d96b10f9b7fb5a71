/*
 * Pushes fluid: towards or away from its centre, round it either way, along its forward axis, or
 * calms it by damping its flow. Its preview shows the vector texture of the current force over
 * the falloff.
 */
using UnityEngine;
using Flowmap;

public class FlowForceField : FlowSimulationField
{
	public FluidForce force = FluidForce.Directional;

	public Texture2D attractVectorPreview;
	public Texture2D repulseVectorPreview;
	public Texture2D vortexClockwiseVectorPreview;
	public Texture2D vortexCounterClockwiseVectorPreview;
	public Texture2D directionalVectorPreview;

	public override FieldPass Pass
	{
		get { return FieldPass.Force; }
	}

	protected override void Update()
	{
		base.Update();
		UpdateVectorTexture();
	}

	public void UpdateVectorTexture()
	{
		Texture2D texture = null;
		switch (force)
		{
		case FluidForce.Attract:
			texture = attractVectorPreview;
			break;
		case FluidForce.Repulse:
			texture = repulseVectorPreview;
			break;
		case FluidForce.VortexClockwise:
			texture = vortexClockwiseVectorPreview;
			break;
		case FluidForce.VortexCounterClockwise:
			texture = vortexCounterClockwiseVectorPreview;
			break;
		case FluidForce.Directional:
			texture = directionalVectorPreview;
			break;
		}
		PreviewMaterial.SetTexture("_VectorTex", texture);
	}

	/// <summary>
	/// Unit force at a world position on the X/Z plane (x and z), before strength and falloff; a calm
	/// field gives no push but y = 1, the share of flow to damp. Vortices turn as seen from above.
	/// </summary>
	public Vector3 GetForce(Vector3 worldPosition)
	{
		Vector3 r = worldPosition - transform.position;
		r.y = 0;
		switch (force)
		{
		case FluidForce.Attract:
			return Flatten(-r);
		case FluidForce.Repulse:
			return Flatten(r);
		case FluidForce.VortexCounterClockwise:
			return Flatten(new Vector3(-r.z, 0, r.x));
		case FluidForce.VortexClockwise:
			return Flatten(new Vector3(r.z, 0, -r.x));
		case FluidForce.Directional:
			return Flatten(transform.TransformPoint(Vector3.forward) - transform.position);
		default:
			return new Vector3(0, 1, 0);
		}
	}

	private static Vector3 Flatten(Vector3 v)
	{
		v.y = 0;
		float length = Mathf.Sqrt(v.x * v.x + v.z * v.z);
		return length > 1e-6f ? v / length : Vector3.zero;
	}
}
