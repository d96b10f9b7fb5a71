using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

[System.Serializable]
public class SceneData
{
  public SerializableObjectData[] serializableObjects;
  public object[] textureLibrary;
  public object[] meshLibrary;
}

/// <summary>
/// Lets a scene file name only the types that a saved scene holds: the scene data, the objects'
/// data and the program's own enums among their values. Any other type stops the load.
/// </summary>
public sealed class SceneFileBinder : SerializationBinder
{
  public override System.Type BindToType(string assemblyName, string typeName)
  {
    System.Type type = typeof(SceneData).Assembly.GetType(typeName);
    if(type == typeof(SceneData) || type == typeof(SerializableObjectData) || (type != null && type.IsEnum))
      return type;
    throw new SerializationException("A scene file can't hold the type " + typeName);
  }
}

public class SceneSerializer : MonoBehaviour
{
  #region Public API
  private static SceneSerializer Instance
  {
    get
    {
      if(_instance == null)
        _instance = GameObject.Find("SceneSerializer").GetComponent<SceneSerializer>();
      return _instance;
    }
  }

  public static void AddObject(SerializableObject obj)
  {
    if(!Instance.m_serializableObjects.Contains(obj))
      Instance.m_serializableObjects.Add(obj);
  }
  
  public static void SaveSceneAs(string path, FinishedCallback callback)
  {
    Instance.SerializeScene(path, callback);
  }

  public static void LoadScene(string path, FinishedCallback callback)
  {
    Instance.DeserializeScene(path, callback);
  }

  public static void NewScene()
  {
    Instance.m_serializableObjects.Clear();
  }

  public static bool IsSceneSaved
  {
    get { return false; }
  }
  #endregion

  #region Serialize / Deserialize
  /// <summary>
  /// Writes all SerializableObject data to the file, and all registered files.
  /// </summary>
  /// <param name="path">File to write to</param>
  /// <param name="callback">Callback to trigger once done</param>
  void SerializeScene(string path, FinishedCallback callback)
  {
    StatusBar.PushMessage("Saving scene: " + path, 0.0f, 0.0f);
    StatusBar.SetProgress(0.01f);

    BinaryFormatter bf = new BinaryFormatter();

    // remove any empty SerializableObject references
    m_serializableObjects.RemoveAll(delegate (SerializableObject i) { return i == null; });
    
    // get serializable data from all SerializableObjects
    List<SerializableObjectData> objData = new List<SerializableObjectData>();
    for(int i = 0; i < m_serializableObjects.Count; i++)
    {
      if(m_serializableObjects[i].ShouldSerialize)
        objData.Add(m_serializableObjects[i].GetSerializedData());
    }

    // Set up the scene data class
    SceneData sceneData = new SceneData();
    sceneData.serializableObjects = objData.ToArray();

    // Serialize files
    string saveDir = Path.GetDirectoryName(path);
    sceneData.textureLibrary = TextureLibrary.GetSerializedData(saveDir);
    sceneData.meshLibrary = MeshLibrary.GetSerializedData(saveDir);

    // The file is opened only now, so a failure while gathering leaves the old one whole; the
    // stream is closed on any way out.
    using FileStream stream = new FileStream (path, FileMode.Create, FileAccess.Write, FileShare.Write);
    bf.Serialize(stream, sceneData);
    stream.Close ();

    // progress save callback
    if(callback != null)
      callback();

    StatusBar.SetProgress(1.0f);
    StatusBar.PushMessage("Saved scene: " + path, 0.0f, 5.0f);
  }

  void DeserializeScene(string path, FinishedCallback callback)
  {
    StartCoroutine(DoDeserializeScene(path, callback));
  }

  IEnumerator DoDeserializeScene(string path, FinishedCallback callback)
  {
    StatusBar.PushMessage("Loading scene: " + path);
    yield return null; yield return null;
    StatusBar.SetProgress(0.01f);
    yield return null;

    // Closed on any way out, a file that fails to load too.
    using FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
    BinaryFormatter formatter = new BinaryFormatter();
    formatter.Binder = new SceneFileBinder();

    m_serializableObjects.Clear();

    // serializable objects
    SceneData sceneData = (SceneData)formatter.Deserialize(stream);
    stream.Close();

    // Deserialize files
    string targetDir = Path.GetDirectoryName(path);
    TextureLibrary.Deserialize(sceneData.textureLibrary, targetDir);
    StatusBar.SetProgress(0.1f);
    yield return null;

    MeshLibrary.Deserialize(sceneData.meshLibrary, targetDir);
    StatusBar.SetProgress(0.2f);
    yield return null;

    // create serialized objects
    for(int i = 0; i < sceneData.serializableObjects.Length; i++)
    {
      FlowmapObjectFactory.CreateSerializedObject(sceneData.serializableObjects[i]);
      StatusBar.SetProgress(0.2f + (float)i / sceneData.serializableObjects.Length *  0.8f);
      yield return null;
    }
    
    if(callback != null)
      callback();

    StatusBar.SetProgress(1.0f);
    StatusBar.PushMessage("Loaded scene: " + path, 0.0f, 5.0f);
  }
  #endregion

  #region Fields
  private static SceneSerializer _instance;
  [SerializeField]
  private string m_fileToSave;
  private float m_progress;
  [SerializeField]
  private FinishedCallback m_finishedCallback;
  [SerializeField]
  private List<SerializableObject> m_serializableObjects = new List<SerializableObject>();
  #endregion

  // delegates
  public delegate void FinishedCallback();
}
