using UnityEngine;

public class SerializableObject : MonoBehaviour
{
  #region Public API
  /// <summary>
  /// Globally unique identifier.
  /// The identifier should be unique over the whole scene.
  /// GUIDs are saved together with a scene file.
  /// </summary>
  public string Guid
  {
    get
    {
      if(string.IsNullOrEmpty(m_guid))
        m_guid = System.Guid.NewGuid().ToString();
      return m_guid;
    }
  }

  /// <summary>
  /// The template this SerializableObject is initialized with.
  /// The template is used to recreate this object, when a scene is loaded.
  /// </summary>
  public string Template
  {
    get { return m_template; }
  }

  public bool ShouldSerialize
  {
    get { return !GetComponent<SelectableObject>().deleted; }
  }

  public void SetTemplate(string template)
  {
    m_template = template;
  }
  #endregion
  
  #region Monobehaviour
  void Awake()
  {
    SceneSerializer.AddObject(this);
  }
  #endregion

  #region Serializable Object
  public void AssignNewGuid()
  {
    m_guid = System.Guid.NewGuid().ToString();
  }
  
  public virtual SerializableObjectData GetSerializedData()
  {
    SerializableObjectData data = new SerializableObjectData(Guid, Template);
    data.AddData("localPosition", transform.localPosition);
    data.AddData("localRotation", transform.localRotation);
    data.AddData("localScale", transform.localScale);
    data.AddData("name", gameObject.name);
    return data;
  }

  public virtual void Deserialize(SerializableObjectData data)
  {
    m_guid = data.Guid;
    m_template = data.ObjectTemplate;
    transform.localPosition = SerializableObjectData.GetVector3((float[])data.GetData("localPosition"));
    transform.localRotation = SerializableObjectData.GetQuaternion((float[])data.GetData("localRotation"));
    transform.localScale = SerializableObjectData.GetVector3((float[])data.GetData("localScale"));
    gameObject.name = (string)data.GetData("name");
  }

  public virtual SerializableObject GetDuplicate()
  {
    SerializableObjectData newData = GetSerializedData();
    newData.AssignNewGuid();
    return FlowmapObjectFactory.CreateSerializedObject(newData);
  }

  public virtual void OnAssetChanged(AssetData asset)
  { }
  #endregion
  
  #region Fields
  [SerializeField]
  private string m_guid;
  [SerializeField]
  private string m_template;
  #endregion
}
