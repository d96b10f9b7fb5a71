/*
 * Keeps one scene-wide list of TextureAsset entries reached through the static Instance, and every
 * public static method forwards to a private instance method that reads or changes that list.
 * Ordinary images and raw height data go through ImportTexture and ImportRawTexture. When an entry
 * already has the given guid, they put a new TextureAsset in its slot, tell every
 * SerializableObject in the scene and destroy the old one; otherwise they append a new entry.
 * Saving turns each entry into a fixed-order object array, and loading reads those arrays back
 * through the same import methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureLibrary : MonoBehaviour
{
    private static TextureLibrary _instance;

    [SerializeField]
    private List<TextureAsset> m_loadedTextures = new List<TextureAsset>();

    /// <summary>
    /// Found once by the GameObject name "TextureLibrary" and then cached; if no such object
    /// exists, GetComponent is called on null and throws.
    /// </summary>
    public static TextureLibrary Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = GameObject.Find("TextureLibrary").GetComponent<TextureLibrary>();
            }

            return _instance;
        }
    }

    public static void AddTexture(string name, Texture texture, string path)
    {
        TextureAsset asset = new TextureAsset(name, path, texture);
        Instance.m_loadedTextures.Add(asset);
    }

    public static TextureAsset[] Textures
    {
        get
        {
            return Instance.m_loadedTextures.ToArray();
        }
    }

    /// <summary>
    /// Linear search by reference that returns the first match; passing null returns the first
    /// entry with no texture, such as the "None" entry.
    /// </summary>
    public static TextureAsset GetTextureAsset(Texture texture)
    {
        for(int i=0;i<Instance.m_loadedTextures.Count;i++)
        {
            if(Instance.m_loadedTextures[i].Texture == texture)
            {
                return Instance.m_loadedTextures[i];
            }
        }   

        return null;
    }


    public static TextureAsset GetTextureAssetWithGuid(string guid)
    {
        for (int i=0;i<Instance.m_loadedTextures.Count;i++)
        {
            if(Instance.m_loadedTextures[i].Guid == guid)
            {
                return Instance.m_loadedTextures[i];
            }
        }

        return null;
    }

    /// <summary>
    /// An empty guid makes ImportTexture append a new entry rather than look for one to replace.
    /// </summary>
    public static void ImportTextureAtPath(string path)
    {
        Instance.ImportTexture(string.Empty, string.Empty, path);
    }

    public static void ImportTextureAtPath(string guid, string name, string path)
    {
        Instance.ImportTexture(guid, name, path);
    }

    /// <summary>
    /// Throws when the import fails, as ReplaceRawTexture and ReimportRaw do: the RAW import dialog
    /// then stays open with its error.
    /// </summary>
    public static void ImportRawTextureAtPath(string path, int width, int height, ByteOrder byteOrder)
    {
        if (!Instance.ImportRawTexture(string.Empty, string.Empty, path, width, height, byteOrder)) throw new System.IO.InvalidDataException(path);
    }

    public static void ImportRawTextureAtPath(string guid, string name, string path, int width, int height, ByteOrder byteOrder)
    {
        Instance.ImportRawTexture(guid, name, path, width, height, byteOrder);
    }

    public static object[] GetSerializedData(string targetDir)
    {
        return Instance._GetSerializedData(targetDir);
    }

    public static void Deserialize(object[] data, string targetDir)
    {
        Instance._Deserialize(data, targetDir);
    }

    public static void ReimportAll()
    {
        Instance.DoReimportAll();
    }

    public static void Reimport(TextureAsset asset)
    {
        Instance.DoReimport(asset);
    }

    public static void ReimportRaw(TextureAsset asset, int width, int height, ByteOrder byteOrder)
    {
        Instance.DoReimportRaw(asset, width, height, byteOrder);
    }

    public static void Remove(TextureAsset asset)
    {
        Instance.DestroyAsset(asset);
    }

    /// <summary>
    /// Unity restores the serialized list before Awake, so "None" is appended after whatever
    /// entries the list already holds.
    /// </summary>
    private void Awake()
    {
        // Add "None" texture
        m_loadedTextures.Add(new TextureAsset("None", string.Empty, null));
    }

    /// <summary>
    /// Returns false after a status message when the file is missing or loading fails, and leaves
    /// the list unchanged in that case.
    /// </summary>
    private bool ImportTexture(string guid, string name, string path)
    {
        if(!System.IO.File.Exists(path))
        {
            StatusBar.PushMessage("Couldn't load texture at path: " + path);
            return false;
        }

        string extension = System.IO.Path.GetExtension(path).ToLower();

        Texture2D texture = null;
       
        // Any other extension leaves texture null and falls through, so the entry below is still
        // added or replaced.
        switch (extension)
        {
            case ".png":
            case ".jpg":
                // Using WWW in editor is a blocking operation
                string url = "file://" + path;
                var www = new WWW(url);

                while (!www.isDone)
                {
                    // Wait for it to load
                }

                // A non-empty error means the file could not be loaded; it is logged and the
                // import stops.
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log(www.error);
                    StatusBar.PushMessage("Failed loading texture.");
                    return false;
                }

                texture = www.texture;
                break;
            case ".tga":
                try
                {
                    texture = Flowmap.TextureUtilities.ImportTGA(path);

                    if(texture == null)
                    {
                        StatusBar.PushMessage("Failed loading texture.");
                        return false;
                    }
                }
                catch
                {
                    StatusBar.PushMessage("Failed loading texture.");
                    return false;
                }
                break;
        }

        // Falls back to the file name, so "/maps/rock.png" gives "rock".
        name = string.IsNullOrEmpty(name) ? System.IO.Path.GetFileNameWithoutExtension(path) : name;
        // Only an exactly empty guid counts as new; any other guid is searched for so its entry
        // can be replaced in place.
        if(guid == string.Empty)
        {
            // We're adding a new asset
            m_loadedTextures.Add(new TextureAsset(name, path, texture));
        }
        else
        {
            // We're reimporting
            bool replaced = false;
            for(int i=0;i<m_loadedTextures.Count;i++)
            {
                if(m_loadedTextures[i].Guid == guid)
                {
                    TextureAsset oldAsset = m_loadedTextures[i];
                    // Keeps the list slot, the guid and the old entry's Name, so the name argument
                    // is not used here; OnReimported then notifies listeners and destroys the old
                    // entry.
                    m_loadedTextures[i] = new TextureAsset(guid, m_loadedTextures[i].Name, path, texture);
                    OnReimported(m_loadedTextures[i], oldAsset);
                    replaced = true;
                    break;
                }   
            }

            // When no entry matched, as when restoring a project, the entry is appended with the
            // given guid kept.
            if(!replaced)
            {
                m_loadedTextures.Add(new TextureAsset(guid, name, path, texture));
            }
        }

        return true;
    }

    private bool ImportRawTexture(string guid, string name, string path, int width, int height, ByteOrder byteOrder)
    {
        if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
        {
            StatusBar.PushMessage("Couldn't load texture at path: " + path, 5f, 5f);
            return false;
        }

        try
        {
            // The last argument is true only for ByteOrder.PC; any exception from reading the data
            // is caught below and turned into a false return.
            Texture2D texture = Flowmap.TextureUtilities.ReadRawImageToTexture(path, width, height, byteOrder == ByteOrder.PC);
            name = string.IsNullOrEmpty(name) ? System.IO.Path.GetFileNameWithoutExtension(path) : name;
            texture.name = name;
            texture.wrapMode = TextureWrapMode.Repeat;

            bool replaced = false;
            // Unlike ImportTexture, a replacement here takes the passed name, and a null guid is
            // treated like an empty one.
            if(!string.IsNullOrEmpty(guid))
            {
                for(int i=0;i<m_loadedTextures.Count;i++)
                {
                    if(m_loadedTextures[i].Guid == guid)
                    {
                        TextureAsset oldAsset = m_loadedTextures[i];
                        m_loadedTextures[i] = new TextureAsset(guid, name, path, texture, width, height, byteOrder);
                        OnReimported(m_loadedTextures[i], oldAsset);
                        replaced = true;
                        break;
                    }
                }
            }

            if(!replaced)
            {
                if(string.IsNullOrEmpty(guid))
                {
                    m_loadedTextures.Add(new TextureAsset(name, path, texture, width, height, byteOrder));
                }
                else
                {                    
                    m_loadedTextures.Add(new TextureAsset(guid, name, path, texture, width, height, byteOrder));
                }
            }

        }
        catch(System.Exception)
        {
            StatusBar.PushMessage("Failed loading texture at: " + path);
            return false;
        }

        return true;
    }

    private void OnReimported(TextureAsset asset, TextureAsset oldAsset)
    {
        // Every SerializableObject in the scene is told about the new asset before the old one is
        // destroyed, so they can swap references while both still exist.
        SerializableObject[] objects = (SerializableObject[])FindObjectsOfType(typeof(SerializableObject));

        foreach(SerializableObject o in objects)
        {
            o.OnAssetChanged(asset);
        }

        DestroyAsset(oldAsset);
    }

    private object[] _GetSerializedData(string targetDir)
    {
        object[] serialized = new object[m_loadedTextures.Count];

        for (int i = 0; i < m_loadedTextures.Count;i++)
        {
            // Computed against targetDir first, so the stored relative path matches the folder
            // being saved to.
            m_loadedTextures[i].UpdateRelativePath(targetDir);
            // This index order is the format _Deserialize reads: 0 guid, 1 name, 2 file path, 3
            // relative path, 4 raw flag, 5 width, 6 height, 7 byte order.
            object[] assetData = new object[] {
                m_loadedTextures[i].Guid,
                m_loadedTextures[i].Name,
                m_loadedTextures[i].FilePath,
                m_loadedTextures[i].RelativePath, // Make relative for serialization
                m_loadedTextures[i].IsRaw,
                m_loadedTextures[i].RawWidth,
                m_loadedTextures[i].RawHeight,
                m_loadedTextures[i].RawByteOrder
            };

            serialized[i] = assetData;
        }

        return serialized;
    }

    private void _Deserialize(object[] data, string targetDir)
    {
        for (int i = 0; i < data.Length; i++)
        {
            object[] assetData = (object[])data[i];

            // Entries with an empty file path, such as "None", are not restored, because Awake
            // adds that one itself.
            if (!string.IsNullOrEmpty((string)assetData[2])) // FilePath
            {
                string path = (string)assetData[2];

                string relativePath = (string)assetData[3];

                // When the absolute path no longer exists, the path is rebuilt by plain
                // concatenation: targetDir "/proj/" and relative "tex/a.png" give
                // "/proj/tex/a.png".
                if(!System.IO.File.Exists(path))
                {
                    path = targetDir + relativePath;
                }

                // Index 4 chooses the importer; raw entries also need width, height and byte order
                // from indices 5 to 7.
                if (!(bool)assetData[4])
                {
                    if (!ImportTexture((string)assetData[0], (string)assetData[1], path))
                    {
                        // If we can't import and no texture found, add a null texture
                        m_loadedTextures.Add(new TextureAsset((string)assetData[0], (string)assetData[1], path, null));
                    }
                }
                else
                {
                    // When loading fails, the entry is still added with a null texture, which
                    // keeps its guid, name, path and raw settings for objects that refer to it and
                    // for a later reimport.
                    if (!ImportRawTexture((string)assetData[0], (string)assetData[1], path, (int)assetData[5], (int)assetData[6], (ByteOrder)((int)assetData[7])))
                    {
                        // If we can't import and no texture found, add a null texture
                        m_loadedTextures.Add(new TextureAsset((string)assetData[0], (string)assetData[1], path, null, (int)assetData[5], (int)assetData[6], (ByteOrder)((int)assetData[7])));
                    }
                }
            }
        }
    }

    private void DoReimportAll()
    {  
        // A reimport replaces the entry in the same slot, so the count does not change during the
        // loop; entries with an empty path are skipped by DoReimport, raw entries (which the browser
        // reimports one by one) here.
        for(int i=0;i<m_loadedTextures.Count;i++)
        {
            if (!m_loadedTextures[i].IsRaw) Reimport(m_loadedTextures[i]);
        }
    }

    private void DoReimport(TextureAsset asset)
    {
        // Reload the texture based on file path (in case we changed it on disk); a raw entry is
        // read again with its own size and byte order.
        if(asset.FilePath != string.Empty)
        {
            if (asset.IsRaw) ImportRawTexture(asset.Guid, asset.Name, asset.FilePath, asset.RawWidth, asset.RawHeight, asset.RawByteOrder);
            else ImportTexture(asset.Guid, asset.Name, asset.FilePath);
        }
    }

    private void DoReimportRaw(TextureAsset asset, int width, int height, ByteOrder byteOrder)
    {
        // Reload the texture based on file path (in case we changed it on disk)
        if (asset.FilePath != string.Empty)
        {
            if (!ImportRawTexture(asset.Guid, asset.Name, asset.FilePath, width, height, byteOrder)) throw new System.IO.InvalidDataException(asset.FilePath);
        }
    }

    public static void ReplaceTexture(TextureAsset asset, string newPath)
    {
        // Reuses the asset's guid and name, so the entry is swapped in place and listeners receive
        // the asset for the new file.
        Instance.ImportTexture(asset.Guid, asset.Name, newPath);
    }

    public static void ReplaceRawTexture(TextureAsset asset, string newPath, int newWidth, int newHeight, ByteOrder newByteOrder)
    {
        if (!Instance.ImportRawTexture(asset.Guid, asset.Name, newPath, newWidth, newHeight, newByteOrder)) throw new System.IO.InvalidDataException(newPath);
    }

    void OnDestroy()
    {
        // Only destroy assets that were loaded in play mode as they are still "live"
        for (int i = 0; i < m_loadedTextures.Count; i++)
        {
            // Entries without a file path, such as "None", have nothing to destroy.
            if(string.IsNullOrEmpty(m_loadedTextures[i].FilePath))
            {
                continue;
            }

            if(m_loadedTextures[i].Texture)
            {
                Destroy(m_loadedTextures[i].Texture);
            }

            if(m_loadedTextures[i].PreviewTexture)
            {
                Destroy(m_loadedTextures[i].PreviewTexture);
            }

            // Texture, preview and the asset itself are destroyed and the slot is set to null, so
            // the list must not be read after this.
            m_loadedTextures[i].Destroy();
            m_loadedTextures[i] = null;
        }
    }

    private void DestroyAsset(TextureAsset asset)
    {
        // Destroy runs even when the asset was not in the list, because the result of Remove is
        // not checked.
        m_loadedTextures.Remove(asset);
        asset.Destroy();
    }
}
