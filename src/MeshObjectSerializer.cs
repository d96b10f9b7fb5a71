/*
 * Saves a mesh object as the guid of its mesh asset plus a heightmap-exclusion flag. On load it
 * looks the asset up, puts its mesh on both the MeshFilter and the MeshCollider, and moves the
 * object to the layer that the flag picks. OnAssetChanged swaps in a reloaded mesh asset that
 * matches the current one by guid or file path.
 */
using UnityEngine;

public class MeshObjectSerializer : SerializableObject
{
  #region Public Functions
  /// <summary>
  /// The setter keeps filter and collider on the same mesh, and it is private, so only this class
  /// changes both together.
  /// </summary>
  public Mesh MeshUsed {
    get { return GetComponent<MeshFilter>().sharedMesh; }
    private set {
      GetComponent<MeshFilter>().sharedMesh = value;
      GetComponent<MeshCollider>().sharedMesh = value;
    }
  }
  #endregion

  #region Public Variables
  public MeshAsset meshAsset;
  public bool excludeFromHeightmap = false;
  #endregion
  
  #region Overrides
  public override SerializableObjectData GetSerializedData()
  {
    SerializableObjectData data = base.GetSerializedData();
    // meshAsset must be set before saving, since its guid is read without a check.
    data.AddData("mesh", meshAsset.Guid);
    data.AddData("excludeFromHeightmap", excludeFromHeightmap);
    return data;
  }

  public override void Deserialize(SerializableObjectData data)
  {
    base.Deserialize(data);
    excludeFromHeightmap = data.GetData<bool>("excludeFromHeightmap");

    meshAsset = SerializableObjectData.GetMeshAsset(data.GetData<string>("mesh"));
    MeshFilter filter = GetComponent<MeshFilter>();
    filter.sharedMesh = meshAsset.Mesh;
    MeshCollider collider = GetComponent<MeshCollider>();
    collider.sharedMesh = meshAsset.Mesh;

    // Layers are looked up by name, so "ExcludedGeometry" must be defined in the project's layer
    // settings.
    if(excludeFromHeightmap)
      gameObject.layer = LayerMask.NameToLayer("ExcludedGeometry");
    else
      gameObject.layer = LayerMask.NameToLayer("Default");
  }

  public override void OnAssetChanged (AssetData asset)
  {
    MeshAsset changedAsset = asset as MeshAsset;
    if(changedAsset == null)
      return;

    // another mesh asset with the same guid was loaded
    if(changedAsset.Guid == this.meshAsset.Guid
    ||  (changedAsset.FilePath != string.Empty
      && changedAsset.FilePath == this.meshAsset.FilePath))
    {
      // A file-path match counts only when the path is non-empty, so two assets without paths
      // aren't taken as the same asset.
      this.meshAsset = changedAsset;
      this.MeshUsed = this.meshAsset.Mesh;
    }
  }
  #endregion
}
