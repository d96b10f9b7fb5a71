/*
 * Keeps a scene-wide list of SaveableObject components on one manager, found by the object name
 * "SaveableObjectManager". The static methods reach it through Instance, and most of them first
 * call CleanSaveableObjects, which rebuilds the list without destroyed entries. Indexes taken
 * before one call may therefore shift after it. Instance is cached by Awake or on first lookup and
 * returns null when no such object exists, in which case the static methods throw a
 * NullReferenceException.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class SaveableObjectManager : MonoBehaviour
{
  public static SaveableObjectManager Instance
  {
    get
    {
      if(_instance == null)
      {
        GameObject saveableObjectManagerGO = GameObject.Find("SaveableObjectManager");
        if(!saveableObjectManagerGO)
          return null;
        _instance = saveableObjectManagerGO.GetComponent<SaveableObjectManager>();
      }
      return _instance;
    }
  }
  #region Public Functions
  public static SaveableObject[] GetSaveableObjects()
  {
    CleanSaveableObjects();
    return Instance.saveableObjects.ToArray();
  }

  /// <summary>
  /// Stores the caller's own list rather than a copy, so later changes by either side show in both.
  /// </summary>
  public static void SetSaveableObjects(List<SaveableObject> objs)
  {
    Instance.saveableObjects = objs;
  }

  public static void AddSaveableObject(SaveableObject obj)
  {
    CleanSaveableObjects();
    // Skips objects already in the list, so registering twice leaves one entry.
    if(!Instance.saveableObjects.Contains(obj))
      Instance.saveableObjects.Add(obj);
  }

  public static void RemoveSaveableObject(SaveableObject obj)
  {
    CleanSaveableObjects();
    Instance.saveableObjects.Remove(obj);
  }

  public static SaveableObject GetSaveableObject(string guid)
  {
    CleanSaveableObjects();
    foreach(SaveableObject saveable in Instance.saveableObjects)
    {
      if(saveable.Guid == guid)
        return saveable;
    }
    return null;
  }

  /// <summary>
  /// The index counts only entries left after cleaning; an index out of range throws
  /// ArgumentOutOfRangeException.
  /// </summary>
  public static SaveableObject GetSaveableObject(int index)
  {
    CleanSaveableObjects();
    return Instance.saveableObjects[index];
  }

  public static void CleanSaveableObjects()
  {
    List<SaveableObject> newSaveableObj = new List<SaveableObject>();
    for(var i = 0; i < Instance.saveableObjects.Count; i++)
    {
      // Unity's bool test on an object is false once it has been destroyed, which drops such
      // entries here.
      if(!Instance.saveableObjects[i])
        continue;
      if(!Instance.saveableObjects[i].gameObject)
        continue;

      newSaveableObj.Add(Instance.saveableObjects[i]);
    }

    Instance.saveableObjects = newSaveableObj;
  }

  /// <summary>
  /// Returns false if any other entry shares obj's guid; obj's own entry is not counted.
  /// </summary>
  public static bool SaveableObjectHasUniqueGUID(SaveableObject obj)
  {
    CleanSaveableObjects();
    int duplicatesFound = 0;
    foreach(SaveableObject saveable in Instance.saveableObjects)
    {
      if(!saveable)
        continue;
      if(saveable.Guid == obj.Guid && saveable != obj)
        duplicatesFound++;
    }
    if(duplicatesFound > 0)
      return false;
    return true;
  }

  public static string GetGUID()
  {
    // A new random GUID in the default hyphenated form of 32 hex digits.
    return System.Guid.NewGuid().ToString();
  }
  #endregion
  
  #region Fields
  private static SaveableObjectManager _instance;
  [SerializeField]
  public List<SaveableObject> saveableObjects = new List<SaveableObject>();
  #endregion
  
  #region Monobehaviour
  void Awake()
  {
    // With ExecuteInEditMode this also runs in the editor, so the cache is set there too.
    _instance = this;
  }
  #endregion
}
