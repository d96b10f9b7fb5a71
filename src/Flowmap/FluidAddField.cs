/*
 * Adds fluid every simulation step: strength times falloff, times the simulator's add multiplier.
 */
using Flowmap;

public class FluidAddField : FlowSimulationField
{
	public override FieldPass Pass
	{
		get { return FieldPass.AddFluid; }
	}
}
