/*
 * Saves and restores chosen fields and properties of a GameObject's components by reflection. Each
 * SaveableObject keeps a list of (member name, component type name) pairs; Serialize reads those
 * members into a SaveableObjectData keyed by "component.name", and Deserialize writes them back
 * from one. References to other GameObjects or Components are stored as the GUID of a
 * SaveableObject on the target and resolved through SaveableObjectManager on load. Unity value
 * types become float arrays and LayerMask becomes int, so the stored objects are plain .NET arrays
 * and primitives. Each object gets a GUID and registers with the manager in Start, and unregisters
 * in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using System.Runtime.Serialization;


/// <summary>
/// One saved member: the member name plus the type name of the component that declares it.
/// </summary>
[Serializable]
public class SaveableObjectVariables
{
	public string name;
	/// <summary>
	/// Type name, used both to resolve the Type by reflection and, with any "UnityEngine." prefix
	/// removed, to find the component by name on the GameObject.
	/// </summary>
	public string component;
	public SaveableObjectVariables(string name, string component)
	{
		this.name = name;
		this.component = component;
	}
}

/// <summary>
/// Holds one object's saved state for a formatter that honours ISerializable: its GUID, its prefab
/// path and a set of values keyed by id strings.
/// </summary>
[Serializable]
public class SaveableObjectData : ISerializable
{
	public string guid;
	public string prefabPath;

	/// <summary>
	/// Parallel lists: dataItemsId[i] is the key of dataItemsObject[i], so both must only grow
	/// together as AddData does.
	/// </summary>
	private List<string> dataItemsId;
	private List<object> dataItemsObject;


	/// <summary>
	/// Leaves both lists null; AddData creates them on first use.
	/// </summary>
	public SaveableObjectData()
	{
	}

	/// <summary>
	/// Deserialization constructor that ISerializable needs; it reads the same names GetObjectData
	/// writes, and copies the stored arrays into fresh lists.
	/// </summary>
	public SaveableObjectData(SerializationInfo info, StreamingContext context)
	{
		guid = (string)info.GetValue("guid", typeof(string));
		prefabPath = (string)info.GetValue("prefabPath", typeof(string));

		dataItemsId = new List<string>((string[])info.GetValue("dataItemsId", typeof(string[])));
		dataItemsObject = new List<object>((object[])info.GetValue("dataItemsObject", typeof(object[])));
	}

	/// <summary>
	/// Adds a keyed value; if the id is already present the call is ignored, so the first value
	/// stored under an id wins.
	/// </summary>
	public void AddData(string id, object data)
	{
		// Both lists are created together, so checking one is enough.
		if (dataItemsId == null)
		{
			dataItemsId = new List<string>();
			dataItemsObject = new List<object>();
		}

		if (dataItemsId.Contains(id) == false)
		{
			dataItemsId.Add(id);
			dataItemsObject.Add(data);
		}
	}

	/// <summary>
	/// Linear search by key; returns null when the id was never added, which callers also see for a
	/// value that was saved as null. Needs the lists to exist, from AddData or the deserializing
	/// constructor.
	/// </summary>
	public object GetData(string id)
	{
		for (int i = 0; i < dataItemsId.Count; i++)
		{
			if (dataItemsId[i] == id)
				return dataItemsObject[i];
		}
		return null;
	}

	/// <summary>
	/// Writes the two lists as arrays; null lists are written as empty arrays so the deserializing
	/// constructor always finds both entries and never casts a missing value.
	/// </summary>
	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("guid", guid);
		info.AddValue("prefabPath", prefabPath);

		if (dataItemsId != null)
		{
			info.AddValue("dataItemsId", dataItemsId.ToArray());
		}
		else
		{
			info.AddValue("dataItemsId", new string[0]);
		}
		if (dataItemsObject != null)
		{
			info.AddValue("dataItemsObject", dataItemsObject.ToArray());
		}
		else
		{
			info.AddValue("dataItemsObject", new object[0]);
		}
	}
}

/// <summary>
/// Per-object save description; ExecuteInEditMode makes Start and OnDestroy also run in the editor,
/// so objects register with the manager while a level is being edited.
/// </summary>
[ExecuteInEditMode]
public class SaveableObject : MonoBehaviour
{
	public bool showInheritedMembers;
	public bool showOnlySaved;

	/// <summary>
	/// Identity other saved objects use to reference this one; serialized by Unity so it survives
	/// in scenes and prefabs.
	/// </summary>
	[SerializeField]
	private string m_guid = string.Empty;
	/// <summary>
	/// Copied into SaveableObjectData and used in log messages.
	/// </summary>
	public string prefabPath = string.Empty;

	/// <summary>
	/// The members Serialize and Deserialize walk, in this order.
	/// </summary>
	public List<SaveableObjectVariables> savedVariables = new List<SaveableObjectVariables>();

	/// Internal, the saved variable selected in the level editor
	public int selectedComponent = -1;


	/// <summary>
	/// Returns a new random GUID in its default hyphenated string form.
	/// </summary>
	public static string GetGUID()
	{
		return System.Guid.NewGuid().ToString();
	}

	/// <summary>
	/// The setter does no uniqueness check; CheckGUID is what replaces a clashing or empty value.
	/// </summary>
	public string Guid
	{
		get { return m_guid; }
		set { m_guid = value; }
	}

	/// <summary>
	/// Replaces the GUID with a new one when the manager reports a clash with another registered
	/// object or when none has been set yet, as with a freshly added or duplicated object.
	/// </summary>
	public void CheckGUID()
	{
		if (!SaveableObjectManager.SaveableObjectHasUniqueGUID(this) || m_guid == string.Empty)
		{
			m_guid = GetGUID();
		}
	}

	/// <summary>
	/// Adds a pair only if no entry has the same name and component, so the list holds no
	/// duplicates through this method.
	/// </summary>
	public void AddSavedVariable(string varName, string component)
	{
		for (int i = 0; i < savedVariables.Count; i++)
		{
			if (savedVariables[i].name == varName && savedVariables[i].component == component)
				return;
		}
		savedVariables.Add(new SaveableObjectVariables(varName, component));
	}

	/// <summary>
	/// Removes entries matching both the name and the component type name.
	/// </summary>
	public void RemoveSavedVariable(string varName, string component)
	{
		for (int i = 0; i < savedVariables.Count; i++)
		{
			if (savedVariables[i].name == varName && savedVariables[i].component == component)
				savedVariables.RemoveAt(i);
		}
	}

	/// <summary>
	/// True when a pair with exactly this name and component is in the list.
	/// </summary>
	public bool ContainsSavedVariable(string varName, string component)
	{
		for (int i = 0; i < savedVariables.Count; i++)
		{
			if (savedVariables[i].name == varName && savedVariables[i].component == component)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Counts saved entries whose component type name matches exactly.
	/// </summary>
	public int SavedVariablesOnComponentCount(string component)
	{
		int count = 0;
		for (int i = 0; i < savedVariables.Count; i++)
		{
			if (savedVariables[i].component == component)
				count++;
		}
		return count;
	}
	
	/// Removes any saved variables that no longer exist on components
	public void SavedVariableCleanup()
	{
		// Entries are copied into a new list and swapped in only at the end, so an early return
		// leaves savedVariables unchanged.
		List<SaveableObjectVariables> cleanSavedVariables = new List<SaveableObjectVariables>();

		foreach (SaveableObjectVariables data in savedVariables)
		{
			// A type name that cannot be resolved, or a component absent from this GameObject,
			// stops the whole cleanup rather than dropping the entry.
			Type memberComponent = GetType(data.component);
			if (memberComponent == null)
			{
				Debug.LogError("Variable not found: " + data.component + " Prefab: " + prefabPath, this);

				// If we couldn't find 1 variable, return 
				return;
			}

			// "UnityEngine.Rigidbody" becomes "Rigidbody", the name form GetComponent(string)
			// expects; custom script types carry no such prefix.
			Component c = gameObject.GetComponent(data.component.Replace("UnityEngine.", string.Empty));
			if (c == null)
			{
				Debug.LogError("Component not found: " + data.component + " Prefab: " + prefabPath);

				// If we couldn't find 1 variable, return 
				return;
			}

			// A member that no longer exists, or a property without a setter, is dropped, since
			// Deserialize could not write it back.
			MemberInfo[] memberInfos = memberComponent.GetMember(data.name);
			if (memberInfos.Length < 1)
				continue;

			if (memberInfos[0] is PropertyInfo && ((PropertyInfo) memberInfos[0]).CanWrite == false)
				continue;

			cleanSavedVariables.Add(data);
		}
		savedVariables = cleanSavedVariables;
	}

	void Awake()
	{
	}

	/// <summary>
	/// Registration happens in Start, so the object is only findable by GUID once its Start has
	/// run.
	/// </summary>
	void Start()
	{
		PushToLevelProperties();
	}

	void Update()
	{
	}

	/// <summary>
	/// Skips unregistering when the manager instance is already gone, as can happen while a scene
	/// is torn down.
	/// </summary>
	void OnDestroy()
	{
		if (SaveableObjectManager.Instance != null)
		{
			SaveableObjectManager.RemoveSaveableObject(this);
		}
	}

	/// <summary>
	/// Fixes the GUID before registering, so the manager stores this object under its final id.
	/// </summary>
	public void PushToLevelProperties()
	{
		CheckGUID();

		SaveableObjectManager.AddSaveableObject(this);
	}

	/// <summary>
	/// Resolves a type name. For "UnityEngine.Rigidbody" that Type.GetType cannot find, the text
	/// before the first dot, "UnityEngine", is tried as the assembly name and the full name is
	/// looked up in it.
	/// </summary>
	private static Type GetType( string TypeName )
	{
		// Try Type.GetType() first. This will work with types defined
		// by the Mono runtime, in the same assembly as the caller, etc.
		var type = Type.GetType( TypeName );

		// If it worked, then we're done here
		if( type != null )
			return type;

		// Get the name of the assembly (Assumption is that we are using
		// fully-qualified type names); a name without a dot names none
		if( TypeName.IndexOf( '.' ) < 0 )
			return null;
		var assemblyName = TypeName.Substring( 0, TypeName.IndexOf( '.' ) );

		// Attempt to load the indicated Assembly; one that can't be found holds no type
		Assembly assembly;
		try { assembly = Assembly.Load( assemblyName ); }
		catch( System.IO.IOException ) { return null; }
		if( assembly == null )
			return null;

		// Ask that assembly to return the proper Type
		return assembly.GetType( TypeName );
	}

	/// <summary>
	/// Matches only a closed List&lt;T&gt; itself; types derived from List&lt;T&gt; and other
	/// collections are not treated as lists.
	/// </summary>
	private static bool IsList(Type type)
	{
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
	}

	/// <summary>
	/// Reads a field or property of obj; other member kinds give null. A List&lt;T&gt; field is
	/// copied to a new T[]: a List&lt;int&gt; holding 1, 2, 3 comes back as int[3] { 1, 2, 3 }.
	/// </summary>
	private static object GetMemberValue(System.Reflection.MemberInfo memberInfo, object obj)
	{
		object value = null;
		switch (memberInfo.MemberType)
		{
			case System.Reflection.MemberTypes.Field:
				value = (memberInfo as FieldInfo).GetValue(obj);
				// A List<> field is handed on as an array of its elements, so it is saved like one.
				if (value is System.Collections.ICollection && IsList((memberInfo as FieldInfo).FieldType))
				{
					Array array = Array.CreateInstance((memberInfo as FieldInfo).FieldType.GetGenericArguments()[0], ((System.Collections.ICollection)value).Count);
					((System.Collections.ICollection)value).CopyTo(array, 0);
					value = array;
				}
				break;
			case System.Reflection.MemberTypes.Property:
				value = (memberInfo as PropertyInfo).GetValue(obj, null);
				break;
		}
		return value;
	}

	/// <summary>
	/// Writes a field or property of obj; other member kinds are left alone.
	/// </summary>
	private static void SetMemberValue(MemberInfo memberInfo, object obj, object val)
	{
		switch (memberInfo.MemberType)
		{
			case System.Reflection.MemberTypes.Field:
				// A List<> field takes back the array of elements that it was saved as.
				if (val is Array && IsList((memberInfo as FieldInfo).FieldType))
				{
					// Calls List<T>'s constructor that takes a collection, so the saved T[]
					// becomes a new list holding the same elements.
					val = Activator.CreateInstance((memberInfo as FieldInfo).FieldType, new object[] { val });
				}
				(memberInfo as FieldInfo).SetValue(obj, val);
				break;
			case System.Reflection.MemberTypes.Property:
				(memberInfo as PropertyInfo).SetValue(obj, val, null);
				break;
		}
	}

	/// <summary>
	/// Builds a SaveableObjectData from the current values of every saved variable, keyed
	/// "component.name", e.g. component "Door" and name "isOpen" give "Door.isOpen". Returns null
	/// as soon as a member, a component or a referenced SaveableObject cannot be found.
	/// </summary>
	public SaveableObjectData Serialize()
	{
		SaveableObjectData saveableData = new SaveableObjectData();
		saveableData.guid = m_guid;
		saveableData.prefabPath = prefabPath;

		foreach (SaveableObjectVariables data in savedVariables)
		{
			// Only the first member with this name is used, and only public ones are visible to
			// GetMember(string).
			MemberInfo[] memberInfos = GetType(data.component).GetMember(data.name);
			if (memberInfos.Length == 0)
			{
				Debug.LogError("Invalid member on " + saveableData.prefabPath);
				return null;
			}
			MemberInfo memberInfo = memberInfos[0];
			// HasElementType is true for array types, so T[] members are handled through their
			// element type.
			bool isArray = false;
			switch (memberInfo.MemberType)
			{
				case System.Reflection.MemberTypes.Field:
					isArray = (memberInfo as FieldInfo).FieldType.HasElementType;
					break;
				case System.Reflection.MemberTypes.Property:
					isArray = (memberInfo as PropertyInfo).PropertyType.HasElementType;
					break;
			}
			Type memberType = null;
			switch (memberInfo.MemberType)
			{
				case System.Reflection.MemberTypes.Field:
					if (isArray)
					{
						memberType = (memberInfo as FieldInfo).FieldType.GetElementType();
					}
					else
					{
						// A List<> field is saved like an array of its element type.
						if (IsList((memberInfo as FieldInfo).FieldType))
						{
							// List<T> fields take the array path with T as the element type,
							// matching the T[] that GetMemberValue returns for them.
							memberType = (memberInfo as FieldInfo).FieldType.GetGenericArguments()[0];
							isArray = true;
							break;
						}
						memberType = (memberInfo as FieldInfo).FieldType;
					}
					break;
				case System.Reflection.MemberTypes.Property:
					if (isArray)
					{
						memberType = (memberInfo as PropertyInfo).PropertyType.GetElementType();
					}
					else
					{
						memberType = (memberInfo as PropertyInfo).PropertyType;
					}
					break;
			}

			// Values are read from the component instance on this GameObject, found by its name
			// without the "UnityEngine." prefix.
			Component c = gameObject.GetComponent(data.component.Replace("UnityEngine.", string.Empty));
			if (c == null)
			{
				Debug.LogError("Component not found: " + data.component + " Prefab: " + saveableData.prefabPath);
				return null;
			}

			// The branches test the element type; Component covers MonoBehaviour too, as
			// MonoBehaviour derives from it.
			if (isArray)
			{
				if (memberType == typeof(GameObject))
				{
					// Handle Arrays of GameObjects
					GameObject[] go = GetMemberValue(memberInfo, c) as GameObject[];
					if (go == null || go.Length == 0)
					{
						// A null or empty GameObject array is saved as an empty string array,
						// which Deserialize turns into an empty array.
						saveableData.AddData(data.component + "." + data.name, new string[] { });
					}
					else
					{
						// Each element becomes the GUID of the SaveableObject on that GameObject;
						// null slots become empty strings so positions are kept.
						string[] guidList = new string[go.Length];
						for (int i = 0; i < go.Length; i++)
						{
							if (go[i] == null)
							{
								guidList[i] = string.Empty;
								continue;
							}
							SaveableObject o = go[i].GetComponent<SaveableObject>();
							if (o == null)
							{
								Debug.LogWarning("No SaveableObject found on: " + c.name);
								return null;
							}
							guidList[i] = o.Guid;
						}
						saveableData.AddData(data.component + "." + data.name, guidList);
					}
				}
				else if (memberType.IsSubclassOf(typeof(Component)) || memberType.IsSubclassOf(typeof(MonoBehaviour)))
				{
					// Handle Array of Components
					Component[] comp = GetMemberValue(memberInfo, c) as Component[];

					if (comp == null || comp.Length == 0)
					{
						saveableData.AddData(data.component + "." + data.name, new string[,] { });
					}
					else
					{
						// Row i holds the target's GUID in column 0 and the declared element type
						// name in column 1, used on load to pick the component on the target.
						string[,] guidList = new string[comp.Length, 2];

						for (int i = 0; i < comp.Length; i++)
						{
							if (comp[i] == null)
							{
								guidList[i, 0] = string.Empty;
								guidList[i, 0] = string.Empty;
								saveableData.AddData(data.component + "." + data.name, guidList);
								continue;
							}

							GameObject g = comp[i].gameObject;
							if (g == null)
							{
								Debug.Log("Missing gameObject reference: " + comp[i].name);
								return null;
							}

							SaveableObject o = g.GetComponent<SaveableObject>();
							if (o == null)
							{
								Debug.LogWarning("No SaveableObject found on: " + comp[i].name);
								return null;
							}
							guidList[i, 0] = o.Guid;
							// This is the declared element type, not the runtime type of the
							// referenced component.
							guidList[i, 1] = memberType.ToString();
						}
						saveableData.AddData(data.component + "." + data.name, guidList);
					}
				}
				else if (memberType.ToString() == "UnityEngine.Color")
				{
					// Handle Colors
					Color[] cols = (Color[])GetMemberValue(memberInfo, c);
					// Jagged array of four floats per element in r, g, b, a order, which
					// Deserialize reads back by index.
					var colData = new float[cols.Length][];
					for (int i = 0; i < cols.Length; i++)
					{
						colData[i] = new float[] {cols[i].r, cols[i].g, cols[i].b, cols[i].a};
					}
					saveableData.AddData(data.component + "." + data.name, colData);
				}
				else if (memberType.ToString() == "UnityEngine.Rect")
				{
					// Handle Rects
					Rect[] rectData = (Rect[])GetMemberValue(memberInfo, c);
					var rectDataFloat = new float[rectData.Length][];
					for (int i = 0; i < rectData.Length; i++)
					{
						rectDataFloat[i] = new float[] {rectData[i].x, rectData[i].y, rectData[i].width, rectData[i].height};
					}
					saveableData.AddData(data.component + "." + data.name, rectDataFloat);
				}
				else if (memberType.ToString() == "UnityEngine.Vector2")
				{
					// Handle Vector2s
					Vector2[] vecData = (Vector2[])GetMemberValue(memberInfo, c);
					var vecDataFloat = new float[vecData.Length][];
					for (int i = 0; i < vecData.Length; i++)
					{
						vecDataFloat[i] = new float[] {vecData[i].x, vecData[i].y};
					}
					saveableData.AddData(data.component + "." + data.name, vecDataFloat);
				}
				else if (memberType.ToString() == "UnityEngine.Vector3")
				{
					// Handle Vector3s
					Vector3[] vecData = (Vector3[])GetMemberValue(memberInfo, c);
					var vecDataFloat = new float[vecData.Length][];
					for (int i = 0; i < vecData.Length; i++)
					{
						vecDataFloat[i] = new float[] {vecData[i].x, vecData[i].y, vecData[i].z};
					}
					saveableData.AddData(data.component + "." + data.name, vecDataFloat);
				}
				else if (memberType.ToString() == "UnityEngine.Vector4")
				{
					// Handle Vector4s
					Vector4[] vecData = (Vector4[])GetMemberValue(memberInfo, c);
					var vecDataFloat = new float[vecData.Length][];
					for (int i = 0; i < vecData.Length; i++)
					{
						vecDataFloat[i] = new float[] {vecData[i].x, vecData[i].y, vecData[i].z, vecData[i].w};
					}
					saveableData.AddData(data.component + "." + data.name, vecDataFloat);
				}
				else if (memberType.ToString() == "UnityEngine.Quaternion")
				{
					// Handle Quaternions
					Quaternion[] vecData = (Quaternion[])GetMemberValue(memberInfo, c);
					var vecDataFloat = new float[vecData.Length][];
					for (int i = 0; i < vecData.Length; i++)
					{
						vecDataFloat[i] = new float[] {vecData[i].x, vecData[i].y, vecData[i].z, vecData[i].w};
					}
					saveableData.AddData(data.component + "." + data.name, vecDataFloat);
				}
				else if (memberType.ToString() == "UnityEngine.LayerMask")
				{
					LayerMask[] lm = (LayerMask[])GetMemberValue(memberInfo, c);
					// Each LayerMask is stored through its implicit conversion to int, its bit
					// mask.
					var lmDataInt = new int[lm.Length];
					for (int i = 0; i < lm.Length; i++)
					{
						lmDataInt[i] = lm[i];
					}
					saveableData.AddData(data.component + "." + data.name, lmDataInt);
				}
				else
				{
					// Any other element type is stored as the value read, so it must be something
					// the formatter can serialize.
					saveableData.AddData(data.component + "." + data.name, GetMemberValue(memberInfo, c));
				}
			}
			else
			{
				// Non array
				if (memberType == typeof(GameObject))
				{
					GameObject go = (GetMemberValue(memberInfo, c) as GameObject);
					if (go == null)
					{
						// A null GameObject reference is stored as an empty string, which
						// Deserialize turns back into null.
						saveableData.AddData(data.component + "." + data.name, string.Empty);
					}
					else
					{
						SaveableObject o = go.GetComponent<SaveableObject>();
						if (o == null)
						{
							Debug.LogWarning("No SaveableObject found on: " + c.name);
							return null;
						}
						saveableData.AddData(data.component + "." + data.name, o.Guid);
					}
				}
				else if (memberType.IsSubclassOf(typeof(Component)) || memberType.IsSubclassOf(typeof(MonoBehaviour)))
				{
					Component comp = GetMemberValue(memberInfo, c) as Component;
					if (comp == null)
					{
						// A null component reference is stored as two empty strings, keeping the
						// same two-item shape as a set one.
						saveableData.AddData(data.component + "." + data.name, new string[] { string.Empty, string.Empty });
					}
					else
					{
						GameObject g = comp.gameObject;
						if (g == null)
						{
							Debug.Log("Missing gameObject reference: " + comp.name);
							return null;
						}
						SaveableObject o = g.GetComponent<SaveableObject>();
						if (o == null)
						{
							Debug.LogWarning("No SaveableObject found on: " + comp.name);
							return null;
						}
						// Saved as { target GUID, declared type name }.
						saveableData.AddData(data.component + "." + data.name, new string[] { o.Guid, memberType.ToString() });
					}
				}
				else if (memberType.ToString() == "UnityEngine.Color")
				{
					Color col = (Color)GetMemberValue(memberInfo, c);
					float[] colData = new float[] { col.r, col.g, col.b, col.a };
					saveableData.AddData(data.component + "." + data.name, colData);
				}
				else if (memberType.ToString() == "UnityEngine.Rect")
				{
					Rect rect = (Rect)GetMemberValue(memberInfo, c);
					float[] rectData = new float[] { rect.x, rect.y, rect.width, rect.height };
					saveableData.AddData(data.component + "." + data.name, rectData);
				}
				else if (memberType.ToString() == "UnityEngine.Vector2")
				{
					Vector2 vect = (Vector2)GetMemberValue(memberInfo, c);
					float[] vectData = new float[] { vect.x, vect.y };
					saveableData.AddData(data.component + "." + data.name, vectData);
				}
				else if (memberType.ToString() == "UnityEngine.Vector3")
				{
					Vector3 vect = (Vector3)GetMemberValue(memberInfo, c);
					float[] vectData = new float[] { vect.x, vect.y, vect.z };
					saveableData.AddData(data.component + "." + data.name, vectData);
				}
				else if (memberType.ToString() == "UnityEngine.Vector4")
				{
					Vector4 vect = (Vector4)GetMemberValue(memberInfo, c);
					float[] vectData = new float[] { vect.x, vect.y, vect.z, vect.w };
					saveableData.AddData(data.component + "." + data.name, vectData);
				}
				else if (memberType.ToString() == "UnityEngine.Quaternion")
				{
					Quaternion vect = (Quaternion)GetMemberValue(memberInfo, c);
					float[] vectData = new float[] { vect.x, vect.y, vect.z, vect.w };
					saveableData.AddData(data.component + "." + data.name, vectData);
				}
				else if (memberType.ToString() == "UnityEngine.LayerMask")
				{
					LayerMask lm = (LayerMask)GetMemberValue(memberInfo, c);
					// Stored as its int mask.
					saveableData.AddData(data.component + "." + data.name, (int)lm);
				}
				else
				{
					// Other member types are stored as read, e.g. an int, bool or string.
					saveableData.AddData(data.component + "." + data.name, GetMemberValue(memberInfo, c));
				}
			}
		}

		return saveableData;
	}

	/// <summary>
	/// Writes saved values back into this object's components, walking savedVariables in order and
	/// reading each by its "component.name" key. Returns false at the first unresolved member,
	/// component or reference; members already written stay written. Referenced objects must
	/// already be registered with SaveableObjectManager under the saved GUIDs.
	/// </summary>
	public bool Deserialize(SaveableObjectData data)
	{
		foreach (SaveableObjectVariables saveableObjectVariable in this.savedVariables)
		{
			// Member and element type are worked out exactly as in Serialize, so both sides agree
			// on which branch, and which stored shape, a variable uses.
			MemberInfo[] memberInfos = GetType(saveableObjectVariable.component).GetMember(saveableObjectVariable.name);
			if (memberInfos.Length == 0)
			{
				Debug.LogError("Invalid member on " + data.prefabPath);
				return false;
			}
			MemberInfo memberInfo = memberInfos[0];
			bool isArray = false;
			switch (memberInfo.MemberType)
			{
				case System.Reflection.MemberTypes.Field:
					isArray = (memberInfo as FieldInfo).FieldType.HasElementType;
					if ((memberInfo as FieldInfo).IsPrivate)
						Debug.LogError("tried accessing a private member");
					break;
				case System.Reflection.MemberTypes.Property:
					isArray = (memberInfo as PropertyInfo).PropertyType.HasElementType;
					break;
			}
			Type memberType = null;
			switch (memberInfo.MemberType)
			{
				case System.Reflection.MemberTypes.Field:
					if (isArray)
					{
						memberType = (memberInfo as FieldInfo).FieldType.GetElementType();
					}
					else
					{
						// A List<> field was saved like an array of its element type.
						if (IsList((memberInfo as FieldInfo).FieldType))
						{
							memberType = (memberInfo as FieldInfo).FieldType.GetGenericArguments()[0];
							isArray = true;
							break;
						}
						memberType = (memberInfo as FieldInfo).FieldType;
					}
					break;
				case System.Reflection.MemberTypes.Property:
					if (isArray)
					{
						memberType = (memberInfo as PropertyInfo).PropertyType.GetElementType();
					}
					else
					{
						memberType = (memberInfo as PropertyInfo).PropertyType;
					}
					break;
			}

			// Values are written to the component instance on this GameObject, found by name
			// without the "UnityEngine." prefix.
			Component c = gameObject.GetComponent(saveableObjectVariable.component.Replace("UnityEngine.", string.Empty));

			if (c == null)
			{
				Debug.LogError("Component not found: " + saveableObjectVariable.component + " Prefab: " + data.prefabPath);
				return false;
			}

			if (isArray)
			{
				if (memberType == typeof(GameObject))
				{
					// A null result means no value under this key, and the member is left
					// untouched.
					string[] multiData = (string[])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);

					if(multiData == null)
					{
						Debug.Log("null member data");
						continue;
					}

					// The current array is reused when its length matches the saved one; otherwise
					// a new array of the saved length is filled.
					GameObject[] go = GetMemberValue(memberInfo, c) as GameObject[];
					if (go != null)
					{
						if (go.Length != multiData.Length)
						{
							go = new GameObject[multiData.Length];
						}
					}
					else
					{
						go = new GameObject[multiData.Length];
					}

					for (int i = 0; i < go.Length; i++)
					{
						// An empty id is a slot that was empty when saved.
						if (multiData[i] == string.Empty)
						{
							go[i] = null;
							continue;
						}
						// Each GUID is looked up in the manager; one with no registered object
						// fails the whole restore.
						SaveableObject o = SaveableObjectManager.GetSaveableObject(multiData[i]);
						if (o == null)
						{
							Debug.LogError("Missing saveableObject.");
							return false;
						}
						GameObject g = o.gameObject;
						if (g == null)
						{
							Debug.LogError("Missing gameObject.");
							return false;
						}
						go[i] = o.gameObject;
					}
					SetMemberValue(memberInfo, c, go);
				}
				else if (memberType.IsSubclassOf(typeof(Component)) || memberType.IsSubclassOf(typeof(MonoBehaviour)))
				{
					// Rows are { GUID, type name } as written by Serialize.
					string[,] multiData = (string[,])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					if (multiData == null)
					{
						Debug.Log("null member data");
						continue;
					}

					Array comp = GetMemberValue(memberInfo, c) as Array;
					if (comp.Length != multiData.GetLength(0))
					{
						// Created with the member's element type so the result can be assigned
						// back to the field or property.
						comp = Array.CreateInstance(memberType, multiData.GetLength(0));
					}
					for (int i = 0; i < multiData.GetLength(0); i++)
					{
						if (multiData[i, 0] == string.Empty)
						{
							comp.SetValue(null, i);
							continue;
						}
						SaveableObject o = SaveableObjectManager.GetSaveableObject(multiData[i, 0]);
						if (o == null)
						{
							Debug.LogError("Missing saveableObject.");
							return false;
						}
						// The component is fetched from the target by the saved type name with the
						// "UnityEngine." prefix removed; a missing component leaves that slot
						// null.
						Component co = o.GetComponent(multiData[i, 1].Replace("UnityEngine.", string.Empty));
						comp.SetValue(co, i);
					}
					SetMemberValue(memberInfo, c, comp);
				}
				else if (memberType.ToString() == "UnityEngine.Color")
				{
					// Each inner array holds r, g, b, a in the order Serialize wrote them.
					float[][] colData = (float[][])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					if (colData == null)
					{
						/// Hackity hack: This is if there are no elements in the array
						SetMemberValue(memberInfo, c, null);
					}
					else
					{
						Color[] cols = new Color[colData.GetLength(0)];
						for (int i = 0; i < cols.Length; i++)
						{
							cols[i] = new Color(colData[i][0], colData[i][1], colData[i][2], colData[i][3]);
						}
						SetMemberValue(memberInfo, c, cols);
					}
				}
				else if (memberType.ToString() == "UnityEngine.Rect")
				{
					float[][] rectData = (float[][])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					if (rectData == null)
					{
						/// Hackity hack: This is if there are no elements in the array
						SetMemberValue(memberInfo, c, null);
					}
					else
					{
						Rect[] rects = new Rect[rectData.GetLength(0)];
						for (int i = 0; i < rects.Length; i++)
						{
							rects[i] = new Rect(rectData[i][0], rectData[i][1], rectData[i][2], rectData[i][3]);
						}
						SetMemberValue(memberInfo, c, rects);
					}
				}
				else if (memberType.ToString() == "UnityEngine.Vector2")
				{
					float[][] vecData = (float[][])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					if (vecData == null)
					{
						/// Hackity hack: This is if there are no elements in the array
						SetMemberValue(memberInfo, c, null);
					}
					else
					{
						Vector2[] vecs = new Vector2[vecData.GetLength(0)];
						for (int i = 0; i < vecs.Length; i++)
						{
							vecs[i] = new Vector2(vecData[i][0], vecData[i][1]);
						}
						SetMemberValue(memberInfo, c, vecs);
					}
				}
				else if (memberType.ToString() == "UnityEngine.Vector3")
				{
					float[][] vecData = (float[][])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					if (vecData == null)
					{
						/// Hackity hack: This is if there are no elements in the array
						SetMemberValue(memberInfo, c, null);
					}
					else
					{
						Vector3[] vecs = new Vector3[vecData.GetLength(0)];
						for (int i = 0; i < vecs.Length; i++)
						{
							vecs[i] = new Vector3(vecData[i][0], vecData[i][1], vecData[i][2]);
						}
						SetMemberValue(memberInfo, c, vecs);
					}
				}
				else if (memberType.ToString() == "UnityEngine.Vector4")
				{
					float[][] vecData = (float[][])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					if (vecData == null)
					{
						/// Hackity hack: This is if there are no elements in the array
						SetMemberValue(memberInfo, c, null);
					}
					else
					{
						Vector4[] vecs = new Vector4[vecData.GetLength(0)];
						for (int i = 0; i < vecs.Length; i++)
						{
							vecs[i] = new Vector4(vecData[i][0], vecData[i][1], vecData[i][2], vecData[i][3]);
						}
						SetMemberValue(memberInfo, c, vecs);
					}
				}
				else if (memberType.ToString() == "UnityEngine.Quaternion")
				{
					float[][] vecData = (float[][])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					if (vecData == null)
					{
						/// Hackity hack: This is if there are no elements in the array
						SetMemberValue(memberInfo, c, null);
					}
					else
					{
						Quaternion[] vecs = new Quaternion[vecData.GetLength(0)];
						for (int i = 0; i < vecs.Length; i++)
						{
							vecs[i] = new Quaternion(vecData[i][0], vecData[i][1], vecData[i][2], vecData[i][3]);
						}
						SetMemberValue(memberInfo, c, vecs);
					}
				}
				else if (memberType.ToString() == "UnityEngine.LayerMask")
				{
					int[] memberData = (int[])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					if (memberData == null)
					{
						/// Hackity hack: This is if there are no elements in the array
						SetMemberValue(memberInfo, c, null);
					}
					else
					{
						LayerMask[] memberValue = new LayerMask[memberData.GetLength(0)];
						for (int i = 0; i < memberValue.Length; i++)
						{
							// Each int converts back through LayerMask's implicit conversion from
							// int.
							memberValue[i] = memberData[i];
						}
						SetMemberValue(memberInfo, c, memberValue);
					}
				}
				else
				{
					// Other element types are assigned as stored; for a List<T> field
					// SetMemberValue wraps the array in a new list.
					SetMemberValue(memberInfo, c, data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name));
				}
			}
			else
			{
				// Non array
				if (memberType == typeof(GameObject))
				{
					// A missing key leaves the member as it is, while an empty string clears it.
					string id = (string)data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);

					if (id == null)
						continue;
					// An empty id is a reference that was empty when saved.
					if (id == string.Empty)
					{
						SetMemberValue(memberInfo, c, null);
						continue;
					}

					SaveableObject o = SaveableObjectManager.GetSaveableObject(id);
					if (o == null)
					{
						Debug.LogError("Missing saveableObject.");
						return false;
					}
					GameObject g = o.gameObject;
					if (g == null)
					{
						Debug.LogError("Missing gameObject.");
						return false;
					}
					SetMemberValue(memberInfo, c, g);
				}
				else if (memberType.IsSubclassOf(typeof(Component)) || memberType.IsSubclassOf(typeof(MonoBehaviour)))
				{
					// A missing key leaves the member as it is; an empty GUID in slot 0 clears it.
					string[] multiData = (string[])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);

					if (multiData == null)
						continue;
					if (multiData[0] == string.Empty)
					{
						SetMemberValue(memberInfo, c, null);
						continue;
					}

					SaveableObject o = SaveableObjectManager.GetSaveableObject(multiData[0]);
					if (o == null)
					{
						Debug.LogError("Missing saveableObject.");
						return false;
					}
					// Unlike the array case, a missing component on the target fails the restore.
					Component comp = o.GetComponent(multiData[1].Replace("UnityEngine.", string.Empty));
					if (comp == null)
					{
						Debug.LogError("Missing component: " + memberType);
						return false;
					}

					SetMemberValue(memberInfo, c, comp);
				}
				else if (memberType.ToString() == "UnityEngine.Color")
				{
					// Reads the four channels in the order Serialize stored them.
					float[] colData = (float[])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					Color col = new Color(colData[0], colData[1], colData[2], colData[3]);
					SetMemberValue(memberInfo, c, col);
				}
				else if (memberType.ToString() == "UnityEngine.Rect")
				{
					float[] rectData = (float[])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					Rect rect = new Rect(rectData[0], rectData[1], rectData[2], rectData[3]);
					SetMemberValue(memberInfo, c, rect);
				}
				else if (memberType.ToString() == "UnityEngine.Vector2")
				{
					float[] vecData = (float[])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					Vector2 vec = new Vector2(vecData[0], vecData[1]);
					SetMemberValue(memberInfo, c, vec);
				}
				else if (memberType.ToString() == "UnityEngine.Vector3")
				{
					float[] vecData = (float[])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					Vector3 vec = new Vector3(vecData[0], vecData[1], vecData[2]);
					SetMemberValue(memberInfo, c, vec);
				}
				else if (memberType.ToString() == "UnityEngine.Vector4")
				{
					float[] vecData = (float[])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					Vector4 vec = new Vector4(vecData[0], vecData[1], vecData[2], vecData[3]);
					SetMemberValue(memberInfo, c, vec);
				}
				else if (memberType.ToString() == "UnityEngine.Quaternion")
				{
					float[] vecData = (float[])data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					Quaternion vec = new Quaternion(vecData[0], vecData[1], vecData[2], vecData[3]);
					SetMemberValue(memberInfo, c, vec);
				}
				else if (memberType.ToString() == "UnityEngine.LayerMask")
				{
					// Unboxes the stored int mask and converts it to a LayerMask.
					int memberData = (int)data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name);
					SetMemberValue(memberInfo, c, (LayerMask)memberData);
				}
				else
				{
					// Other types are assigned as stored, e.g. an int, bool or string.
					SetMemberValue(memberInfo, c, data.GetData(saveableObjectVariable.component + "." + saveableObjectVariable.name));
				}
			}
		}

		// Only reached when every variable was restored; calls OnSaveObjectDeserialized on every
		// script on this GameObject that defines it, and DontRequireReceiver keeps it from logging
		// an error when none does.
		gameObject.SendMessage("OnSaveObjectDeserialized", SendMessageOptions.DontRequireReceiver);
		return true;
	}
}
