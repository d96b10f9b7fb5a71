/*
 * Keeps the scene's single list of imported OBJ meshes, reached through static methods that
 * forward to the instance found by name. An import reads the file, keeps only the first resulting
 * mesh and wraps it in a MeshAsset. If an asset with the same Guid already exists, the new asset
 * replaces it: scene mesh objects are given the new asset, then the old one is removed and
 * destroyed. Saving writes one entry per scene mesh object, and loading rebuilds assets from the
 * stored mesh data and paths. Reimports reread files, or ask for a replacement file when one is
 * missing.
 */
using Flowmap;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MeshLibrary : MonoBehaviour
{
    //Variables
    private static MeshLibrary _instance;

    /// <summary>
    /// Holds the asset whose file was missing between opening the replacement file browser and its
    /// callback.
    /// </summary>
    [SerializeField] private MeshAsset m_missingMeshToReplace;
    [SerializeField] private List<MeshAsset> m_loadedMeshes = new List<MeshAsset>();


    //Properties
    public static MeshLibrary Instance
    {
        get
        {
            if (_instance == null)
            {
                // The instance is found lazily by the GameObject name "MeshLibrary" and cached.
                _instance = GameObject.Find("MeshLibrary").GetComponent<MeshLibrary>();
            }

            return _instance;
        }
    }

    public static MeshAsset[] Meshes
    {
        // Returns a copy, so callers cannot change the list.
        get { return Instance.m_loadedMeshes.ToArray(); }
    }


    //Methods
    public static MeshAsset GetMeshAsset(Mesh mesh)
    {
        for(int i = 0; i < Instance.m_loadedMeshes.Count; i++)
        {
            if (Instance.m_loadedMeshes[i].Mesh == mesh)
            {
                return Instance.m_loadedMeshes[i];
            }
        }

        return null;
    }

    public static MeshAsset GetMeshAssetWithGuid(string guid)
    {
        for (int i = 0; i < Instance.m_loadedMeshes.Count; i++)
        {
            if (Instance.m_loadedMeshes[i].Guid == guid)
            {
                return Instance.m_loadedMeshes[i];
            }
        }

        return null;
    }

    public static void ImportMeshFromFileAndCreateObject()
    {
        // The browser passes the chosen path to ImportMeshAndCreateObject.
        FileBrowserUi.Display("Import Mesh", ImportMeshAndCreateObject, FileBrowserType.File, ".obj");
    }

    public static void ImportMeshAtPath(string path)
    {
        if(!string.IsNullOrEmpty(path))
        {
            // The empty guid makes AssetData generate one. The name argument is not used by
            // DoImportMesh, which names the asset after the file.
            Instance.ImportMesh(string.Empty, string.Empty, path);
        }
    }

    public static void ImportMeshAtPath(string guid, string name, string path)
    {
        Instance.ImportMesh(guid, name, path);
    }

    public static void ImportMeshAndCreateObject(string path)
    {
        if(!string.IsNullOrEmpty(path))
        {
            ImportMeshAtPath(path);
            // This relies on the import appending the new asset at the end of the list.
            var meshAsset = Instance.m_loadedMeshes[Instance.m_loadedMeshes.Count - 1];
            RuntimeObjectSelection.ActiveObject = FlowmapObjectFactory.GetMeshObject(meshAsset).GetComponent<SelectableObject>();
        }
    }

    public static object[] GetSerializedData(string targetDir)
    {
        return Instance._GetSerializedData(targetDir);
    }

    public static void Deserialize(object[] data, string targetDir)
    {
        Instance._Deserialize(data, targetDir);
    }

    public static void Reimport(MeshAsset asset)
    {
        Instance.ReimportAsset(asset);
    }

    public static void ReimportAll()
    {
        Instance.ReimportAllAssets();
    }

    public static void Remove(MeshAsset asset)
    {
        Instance.DeleteAsset(asset);
    }
    

    


    //Unity Methods
    void Awake()
    {

    }


    private void ImportMesh(string guid, string name, string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            Debug.LogWarning("Couldn't load mesh at path: " + path);
            return;
        }

        DoImportMesh(guid, name, path);
    }


    private void DoImportMesh(string guid, string name, string path)
    {
        StatusBar.PushMessage("Importing Mesh");
        StatusBar.SetProgress(0.1f);
        // The importer reads the file into one mesh, so this loop runs once.
        var mesh = ObjFileImporter.ReadFile(path);
        for (int i = 0; i < 1; i++)
        {
            // For example, "C:/m/rock.obj" gives "rock".
            mesh.name = Path.GetFileNameWithoutExtension(path);

            bool found = false;
            for(int j = 0; j < m_loadedMeshes.Count; j++)
            {
                // A Guid match means a reimport. The new asset is added with the same Guid, and
                // OnChanged then removes the old one.
                if(m_loadedMeshes[j].Guid == guid)
                {
                    var oldAsset = m_loadedMeshes[j];
                    m_loadedMeshes.Add(new MeshAsset(guid, mesh.name, path, mesh));
                    OnChanged(m_loadedMeshes[m_loadedMeshes.Count - 1], oldAsset);

                    found = true;
                    break;
                }
            }

            if(!found)
            {
                // With an empty guid, AssetData assigns a new Guid here.
                m_loadedMeshes.Add(new MeshAsset(guid, mesh.name, path, mesh));
            }
        }

        StatusBar.SetProgress(1.0f);
    }

    private object[] _GetSerializedData(string targetDir)
    {
        List<object> data = new List<object>();
        // FindObjectsOfType returns only active objects, so inactive ones are not saved.
        var meshObjects = GameObject.FindObjectsOfType(typeof(MeshObjectSerializer)) as MeshObjectSerializer[];
        for(int i = 0; i < meshObjects.Length; i++)
        {
            // Objects flagged as deleted are left out of the save.
            if (meshObjects[i].GetComponent<SelectableObject>().deleted) { continue; }

            int index = -1;
            for(int j = 0; j < m_loadedMeshes.Count; j++)
            {
                if(m_loadedMeshes[j].Guid == meshObjects[i].meshAsset.Guid)
                {
                    index = j;
                    break;
                }
            }

            m_loadedMeshes[index].UpdateRelativePath(targetDir);

            // Layout: guid, name, absolute path, relative path, serialized mesh. _Deserialize
            // reads the same indexes. A mesh used by two objects is written twice.
            data.Add(new object[]{
                m_loadedMeshes[index].Guid,
                m_loadedMeshes[index].Name,
                m_loadedMeshes[index].FilePath,
                m_loadedMeshes[index].RelativePath,
                SerializableObjectData.GetSerializedMesh(m_loadedMeshes[index].Mesh)
            });
        }

        return data.ToArray();
    }

    private void _Deserialize(object[] data, string targetDir)
    {
        for (int i = 0; i < data.Length; i++)
        {
            var value = (object[])data[i];
            // Entries without a file path are skipped.
            if (string.IsNullOrEmpty((string)value[2]))
            {
                continue;
            }

            string filePath = (string)value[2];
            string relativePath = (string)value[3];
            if (!File.Exists(filePath))
            {
                // If the absolute path no longer exists, the project directory is joined with the
                // relative path. For example, "D:/proj/" plus "rock.obj" gives "D:/proj/rock.obj".
                // The geometry comes from the saved data, not from the file.
                filePath = targetDir + relativePath;
            }

            m_loadedMeshes.Add(new MeshAsset((string)value[0], (string)value[1], filePath, SerializableObjectData.DeserializeMesh(value[4])));
        }
    }

    private void ReimportAllAssets()
    {
        // A reimport removes the old entry and appends the new one, so the loop walks a copy; an
        // entry already reimported with another of its file is destroyed, has no path and is skipped.
        var meshes = m_loadedMeshes.ToArray();
        for (int i = 0; i < meshes.Length; i++)
        {
            ReimportAsset(meshes[i]);
        }
    }

    private void ReimportAsset(MeshAsset asset)
    {
        if(!string.IsNullOrEmpty(asset.FilePath))
        {
            // The path and the list are kept first: each reimport destroys the old asset, which
            // clears its path, and moves its entry to the end of the list.
            string path = asset.FilePath;
            var meshes = m_loadedMeshes.ToArray();
            for(int i = 0; i < meshes.Length; i++)
            {
                // Every loaded asset sharing this file path is reimported under its own Guid.
                if(meshes[i].FilePath == path)
                {
                    if (!File.Exists(path))
                    {
                        // A missing file stores the asset and opens a browser for a replacement,
                        // which stops this reimport.
                        m_missingMeshToReplace = asset;
                        FileBrowserUi.Display("Replace missing mesh", ReimportMissingMeshCallback, FileBrowserType.File, "*.obj");
                        return;
                    }

                    DoImportMesh(meshes[i].Guid, meshes[i].Name, meshes[i].FilePath);
                }
            }
        }
    }

    private void ReimportMissingMeshCallback(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            // Keeping the missing asset's Guid makes DoImportMesh replace it and repoint scene
            // objects.
            DoImportMesh(m_missingMeshToReplace.Guid, m_missingMeshToReplace.Name, path);
        }
        m_missingMeshToReplace = null;
    }

    private void OnChanged(MeshAsset newAsset, MeshAsset oldAsset)
    {
        var objs = GameObject.FindObjectsOfType(typeof(MeshObjectSerializer)) as MeshObjectSerializer[];
        for(int i = 0; i < objs.Length; i++)
        {
            // Objects get the new asset before the old one is destroyed.
            objs[i].OnAssetChanged(newAsset);
        }

        DeleteAsset(oldAsset);
    }

    private void DeleteAsset(MeshAsset asset)
    {
        m_loadedMeshes.Remove(asset);
        // MeshAsset.Destroy also destroys the Mesh.
        asset.Destroy();
    }


    //Unity Methods
    void OnDestroy()
    {
        // The loop runs backwards because DeleteAsset removes entries from the list.
        for (int i = m_loadedMeshes.Count - 1; i >= 0; i--)
        {
            DeleteAsset(m_loadedMeshes[i]);
        }
        m_loadedMeshes.Clear();
    }
}
