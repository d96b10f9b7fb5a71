/*
 * Draws the shared panel for simulation fields: a strength value and a falloff texture taken from
 * the serializer. Subclasses add their own controls through ExtraGUI, inside the same section box.
 */
using UnityEngine;
using System;

public class SimulationFieldInspector : InspectableObject
{
	public override void DrawInspectorGUI()
	{
		base.DrawInspectorGUI();
		GUILayout.BeginVertical(string.Empty
			, "InspectorSectionBox"
			, GUILayout.ExpandWidth(false));

		FlowSimulationField field = GetComponent<FlowSimulationField>();
		SimulationFieldSerializer serializer = GetComponent<SimulationFieldSerializer>();

		field.strength = Inspector.EditorFloatField("Strength"
			, field.strength);


		serializer.falloffTextureAsset = Inspector.EditorTextureField("Falloff"
			, "Falloff"
			, serializer.falloffTextureAsset
			, (TextureAsset a) =>
				{
					if (a != null)
					{
						serializer.falloffTextureAsset = a;
					}
					else
					{
						serializer.falloffTextureAsset = null;
					}
				}
			);

		//set to null texture
		if (serializer.falloffTextureAsset == null || serializer.falloffTextureAsset.Guid == null)
		{
			serializer.falloffTextureAsset = null;
		}

		//update texture
		field.falloffTexture = (serializer.falloffTextureAsset != null) ? (serializer.falloffTextureAsset.Texture as Texture2D) : null;

		SelectableObject so = GetComponent<SelectableObject>();

		// Framing distance is the length of the scale vector. A scale of (3, 4, 0) gives 5, and
		// (1, 1, 1) gives about 1.73.
		so.overrideFrameDistance = transform.localScale.magnitude;

		// ExtraGUI runs before EndVertical, so subclass controls appear inside this section box.
		ExtraGUI();

		GUILayout.EndVertical();

	}

	protected virtual void ExtraGUI()
	{
	}

}
