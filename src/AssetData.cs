/// <summary>
/// Holds the identity of one imported asset: a display name, a Guid string and the path of its
/// source file. It can also report whether that file has gone missing and derive a path relative to
/// a project directory. Subclasses add the loaded Unity object and release it in Destroy.
/// </summary>
[System.Serializable]
public class AssetData
{
    //Constructors
    public AssetData(string name, string path) : this(System.Guid.NewGuid().ToString(), name, path)
    {

    }

    public AssetData(string guid, string name, string path)
    {
        this.Name = name;
        // An empty guid gets a freshly generated one. A null guid is not empty, so it is kept as
        // null.
        this.Guid = guid == string.Empty ? System.Guid.NewGuid().ToString() : guid;
        if(path == string.Empty)
        {
            // An asset with no file path uses its name as its Guid. This overrides both the given
            // guid and a generated one.
            this.Guid = name;
        }

        this.FilePath = path;
    }


    //Properties
    public string Name { get; private set; }
    public string Guid { get; private set; }
    public string FilePath { get; private set; }
    public string RelativePath { get; private set; }
    public bool MissingFile
    {
        get {  return !string.IsNullOrEmpty(FilePath) && !System.IO.File.Exists(FilePath); }
    }


    //Methods
    public virtual void Destroy()
    {
        this.Guid = null;
        this.Name = null;
        this.FilePath = null;
    }

    public void UpdateRelativePath(string parentDirectory)
    {
        if (string.IsNullOrEmpty(parentDirectory))
        {
            return;
        }

        // If FilePath does not contain the directory, RelativePath keeps its earlier value, which
        // is null if it was never set.
        if (this.FilePath.Contains(parentDirectory))
        {
            // Every occurrence of the directory is removed. For example, "C:/proj/" taken from
            // "C:/proj/rock.obj" leaves "rock.obj".
            this.RelativePath = this.FilePath.Replace(parentDirectory, string.Empty);
        }
    }
}
