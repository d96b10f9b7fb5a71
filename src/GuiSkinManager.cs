/*
 * Publishes the GUI skin assigned in the inspector to every panel through a scene singleton, found
 * by its object's name on first use like FlowmapEditorUtility.
 */
using UnityEngine;

public class GuiSkinManager : MonoBehaviour
{
	private static GuiSkinManager _instance;
	private static GuiSkinManager Instance {
		get {
			if (_instance == null) {
				_instance = GameObject.Find("GuiSkinManager").GetComponent<GuiSkinManager>();
			}
			return _instance;
		}
	}
	
	[SerializeField] private GUISkin skin;
	
	public static GUISkin Main {
		get {
			return Instance.skin;
		}
	}
}
