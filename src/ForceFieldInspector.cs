/*
 * Extends the simulation field inspector through its ExtraGUI hook with a force dropdown. The
 * field's vector texture is rebuilt only when the chosen force actually changes.
 */
using UnityEngine;

public class ForceFieldInspector : SimulationFieldInspector
{
	protected override void ExtraGUI()
	{
		FlowForceField forceField = GetComponent<FlowForceField>();

		Flowmap.FluidForce oldForce = forceField.force;
		forceField.force = (Flowmap.FluidForce)Inspector.EditorEnumDropdown(forceField.force, "Force", "Force");
		if (oldForce != forceField.force)
		{
			forceField.UpdateVectorTexture();
		}
	}
}
