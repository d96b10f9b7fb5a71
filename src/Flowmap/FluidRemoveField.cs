/*
 * Removes fluid every simulation step: strength times falloff, times the simulator's remove
 * multiplier.
 */
using Flowmap;

public class FluidRemoveField : FlowSimulationField
{
	public override FieldPass Pass
	{
		get { return FieldPass.RemoveFluid; }
	}
}
