/*
 * Publishes the material presets assigned in the inspector to static callers through a scene
 * singleton. The instance is set in Awake or looked up by object name on first use. Every frame
 * the object also sets the static falloff-drawing flag on simulation fields.
 */
using UnityEngine;

public class FlowmapEditorUtility : MonoBehaviour
{
	private static FlowmapEditorUtility _instance;
	private static FlowmapEditorUtility Instance {
		get {
			if (_instance == null) {
				_instance = GameObject.Find("FlowmapEditorUtility").GetComponent<FlowmapEditorUtility>();
			}
			return _instance;
		}
	}
	
	[SerializeField] private MaterialPreset[] materialPresets;
	
	public static MaterialPreset[] MaterialPresets {
		get {
			return Instance.materialPresets;
		}
	}
	
	public static string[] MaterialPresetsNames {
		get {
			// A new array is built on every access, so callers get one name per preset in the same
			// order as MaterialPresets.
			string[] names = new string[Instance.materialPresets.Length];
			for (int i = 0; i < Instance.materialPresets.Length; i++) {
				names[i] = Instance.materialPresets[i].name;
			}
			return names;
		}
	}
	
	private void Awake()
	{
		_instance = this;
	}
	
	private void Update()
	{
		FlowSimulationField.DrawFalloffUnselected = true;
	}
}
