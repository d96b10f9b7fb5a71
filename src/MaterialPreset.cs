/*
 * Attaches a single assignable Material reference to a GameObject.
 */
using UnityEngine;

public class MaterialPreset : MonoBehaviour 
{
    public Material material;
}
