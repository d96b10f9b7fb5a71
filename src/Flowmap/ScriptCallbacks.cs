/*
 * Declares the Flowmap namespace's enumerations for simulation path, fluid depth, force kinds,
 * field passes and border handling, plus a serializable struct of simulation values and a
 * parameterless event delegate.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;

namespace Flowmap
{
	public enum SimulationPath
	{
		GPU,
		CPU
	}

	public enum FluidDepth
	{
		DeepWater,
		Surface
	}

	public enum FluidForce
	{
		Attract,
		Repulse,
		VortexCounterClockwise,
		VortexClockwise,
		Directional,
		Calm
	}

	public enum FieldPass
	{
		AddFluid,
		RemoveFluid,
		Force,
		Heightmap
	}

	public enum SimulationBorderCollision
	{
		Collide,
		PassThrough
	}

	/// <summary>
	/// Marked Serializable so Unity can store it; outflow packs four values into one Vector4.
	/// </summary>
	[Serializable]
	struct SimulationData
	{
		public float height;
		public float fluid;
		public float addFluid;
		public float removeFluid;
		public Vector3 force;
		public Vector4 outflow;
		public Vector2 velocity;
		public Vector3 velocityAccumulated;
	}

	public delegate void VoidEvent();
}
