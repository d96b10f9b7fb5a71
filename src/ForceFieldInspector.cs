using UnityEngine;

public class ForceFieldInspector : SimulationFieldInspector
{
	protected override void ExtraGUI()
	{
		FlowForceField emitter = GetComponent<FlowForceField>();

		Flowmap.FluidForce eol = emitter.force;
		emitter.force = (Flowmap.FluidForce)Inspector.EditorEnumDropdown(emitter.force, "Force", "Force");
		if (eol != emitter.force)
		{
			emitter.UpdateVectorTexture();
		}
	}
}
