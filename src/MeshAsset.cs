/*
 * Pairs AssetData's identity with a loaded Unity Mesh and destroys that mesh when the asset is
 * destroyed.
 */
using UnityEngine;

[System.Serializable]
public class MeshAsset : AssetData
{
    //Constructors
    public MeshAsset(string name, string path, Mesh mesh) : base(name, path)
    {
        this.Mesh = mesh;
    }

    public MeshAsset(string guid, string name, string path, Mesh mesh) : base(guid, name, path)
    {
        this.Mesh = mesh;
    }


    //Properties
    public Mesh Mesh { get; private set; }


    //Methods
    public override void Destroy()
    {
        base.Destroy();

        // Only the Mesh object is destroyed here; scene objects still referencing it lose their
        // geometry.
        Object.Destroy(this.Mesh);
        this.Mesh = null;
    }
}
