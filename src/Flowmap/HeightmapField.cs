/*
 * The collision field: adds strength times falloff to the height of the cells it covers, raising
 * ground (Surface) or standing as a wall (Deep Water).
 */
using Flowmap;

public class HeightmapField : FlowSimulationField
{
	public override FieldPass Pass
	{
		get { return FieldPass.Heightmap; }
	}
}
