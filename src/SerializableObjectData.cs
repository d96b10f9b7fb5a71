/*
 * Packs an object's settings into a named bag that the .NET binary formatter can write: a guid, a
 * template string, and two parallel lists of ids and values. AddData turns Unity value types into
 * float arrays, and textures and meshes into library guids, before storing them. GetData returns
 * that stored form, so readers pass it back through GetVector3, GetTextureAsset and the like.
 * GetObjectData and the serialization constructor write and read the same four keys, and
 * DeserializeMesh reverses the flat arrays built by GetSerializedMesh.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using UnityEngine;
using UnityEngine.Sprites;
using System.Linq;

[Serializable()]
public class SerializableObjectData : ISerializable {

    string m_guid;
    string m_objectTemplate;

	/// <summary>
	/// Ids and values are parallel: the value for m_dataItemsId[i] is m_dataItemsObject[i], and
	/// AddData only ever appends to both together.
	/// </summary>
	List<string> m_dataItemsId = new List<string> ();
	List<object> m_dataItemsObject = new List<object>();

	public SerializableObjectData(string guid, string objectTemplate) {
		m_guid = guid;
		m_objectTemplate = objectTemplate;
	}

	/// <summary>
	/// The formatter calls this on load, so its key names must match those written in
	/// GetObjectData. The arrays are copied into new lists so that AddData can still append after
	/// loading.
	/// </summary>
	public SerializableObjectData(SerializationInfo info, StreamingContext context) {
		m_guid = (string)info.GetValue ("guid", typeof(string));
		m_objectTemplate = (string)info.GetValue("template", typeof(string));
		m_dataItemsId = new List<string>((string[])info.GetValue ("dataItemsId", typeof(string[])));
		m_dataItemsObject = new List<object>((object[])info.GetValue ("dataItemsObject", typeof(object[])));
	}

	/// <summary>
	/// Returns a new array of the stored values in insertion order, so changing the array does not
	/// change the bag.
	/// </summary>
	public object[] AllData {
		get {
			return m_dataItemsObject.ToArray();
		}
	}

	public string Guid {
		get { return m_guid; }
	}

    public string ObjectTemplate {
        get { return m_objectTemplate; }
    }

    public static float[] GetSerializedVector2(Vector2 vector) {
        return new float[]{vector.x, vector.y};
    }

    public static Vector2 GetVector2(float[] data) {
        return new Vector2(data[0], data[1]);
    }

	public static float[] GetSerializedVector3(Vector3 vector) {
		return new float[]{vector.x, vector.y, vector.z};
	}

	public static Vector3 GetVector3(float[] data) {
		return new Vector3(data[0], data[1], data[2]);
	}

	public static float[] GetSerializedVector4(Vector4 vector) {
		return new float[]{vector.x, vector.y, vector.z, vector.w};
	}

	public static Vector4 GetVector4(float[] data) {
		return new Vector4(data[0], data[1], data[2], data[3]);
	}

	public static float[] GetSerializedColor(Color color) {
		return new float[]{color.r, color.g, color.b, color.a};
	}

	public static Vector4 GetColor(float[] data) {
		return new Color(data[0], data[1], data[2], data[3]);
	}

	public static float[] GetSerializedQuaternion(Quaternion quat) {
		return new float[]{quat.x, quat.y, quat.z, quat.w};
	}

	public static Quaternion GetQuaternion(float[] data) {
		return new Quaternion(data[0], data[1], data[2], data[3]);
	}

    public static string GetSerializedTexture(Texture texture) {
        return TextureLibrary.GetTextureAsset(texture).Guid;
    }

    /// <summary>
    /// A null or empty guid yields the library's entry for a null texture, and any other guid is
    /// looked up directly.
    /// </summary>
    public static TextureAsset GetTextureAsset(string data) {
        if (data == null || data == string.Empty) {
            return TextureLibrary.GetTextureAsset(null);
        }
        return TextureLibrary.GetTextureAssetWithGuid(data);
    }

    /// <summary>
    /// Flattens the mesh into four arrays inside an object array: vertices as x,y,z triples,
    /// normals as triples, the first uv set as u,v pairs, and the triangle index list. For two
    /// vertices (1,2,3) and (4,5,6), the vertex array is [1,2,3,4,5,6].
    /// </summary>
    public static object GetSerializedMesh(Mesh mesh) {
        object[] result = new object[4];

        float[] vertexData = new float[mesh.vertexCount * 3];
        Vector3[] vertices = mesh.vertices;
        int counter = 0;
        for (int i = 0; i < vertices.Length; i++) {
            float[] data = GetSerializedVector3(vertices[i]);
            vertexData[counter] = data[0];
            vertexData[counter + 1] = data[1];
            vertexData[counter + 2] = data[2];
            counter += 3;
        }

        float[] normalData = new float[mesh.normals.Length * 3];
        Vector3[] normals = mesh.normals;
        counter = 0;
        for (int i = 0; i < normals.Length; i++) {
            float[] data = GetSerializedVector3(normals[i]);
            normalData[counter] = data[0];
            normalData[counter + 1] = data[1];
            normalData[counter + 2] = data[2];
            counter += 3;
        }

        //uva
        float[] uvaData = new float[mesh.uv.Length * 2];
        Vector2[] uvaVectors = mesh.uv;
        counter = 0;
        for (int i = 0; i < uvaVectors.Length; i++) {
            float[] data = GetSerializedVector2(uvaVectors[i]);
            uvaData[counter] = data[0];
            uvaData[counter + 1] = data[1];
            counter += 2;
        }

        result[0] = vertexData;
        result[1] = normalData;
        result[2] = uvaData;
        result[3] = mesh.triangles;

        return result;
    }

    /// <summary>
    /// Rebuilds vectors by reading each flat array in steps of three or two. The count comes from
    /// integer division, so a trailing partial group is ignored.
    /// </summary>
    public static Mesh DeserializeMesh(object data) {
        if (data == null) {Debug.LogError ("Couldn't deserialize mesh."); return null;}

        object[] d = (object[])data;
        float[] vertexData = (float[])d[0];
        Vector3[] vertexVector = new Vector3[vertexData.Length / 3];
        int counter = 0;
        for (int i = 0; i < vertexVector.Length; i++) {
            vertexVector[i] = GetVector3(new float[]{vertexData[counter], vertexData[counter + 1], vertexData[counter + 2]});
            counter += 3;
        }
        float[] normalData = (float[])d[1];
        Vector3[] normalVector = new Vector3[normalData.Length / 3];
        counter = 0;
        for (int i = 0; i < normalVector.Length; i++) {
            normalVector[i] = GetVector3(new float[]{normalData[counter], normalData[counter + 1], normalData[counter + 2]});
            counter += 3;
        }
        float[] uvaData = (float[])d[2];
        Vector2[] uvaVector = new Vector2[uvaData.Length / 2];
        counter = 0;
        for (int i = 0; i < uvaVector.Length; i++) {
            uvaVector[i] = GetVector2(new float[]{uvaData[counter], uvaData[counter + 1]});
            counter += 2;
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertexVector;
        mesh.normals = normalVector;
        mesh.uv = uvaVector;
        // Triangles are assigned after the vertices so that their indices refer to the new vertex
        // array.
        mesh.triangles = (int[])d[3];
        mesh.RecalculateNormals ();
        mesh.RecalculateBounds ();
        return mesh;
    }

    public static string GetSerializedLibraryMesh(Mesh mesh) {
        return MeshLibrary.GetMeshAsset(mesh).Guid;
    }

    public static MeshAsset GetMeshAsset(string data) {
        // Only null selects the library's null-mesh entry, and an empty string goes to the guid
        // lookup.
        if (data == null) {return MeshLibrary.GetMeshAsset(null);}

        return MeshLibrary.GetMeshAssetWithGuid(data);
    }

	/// <summary>
	/// An id already present is ignored, so the first value added under an id wins. Types are
	/// matched by exact full name, so a subclass of a listed type is stored unchanged, as is any
	/// unlisted type, and null is stored as null.
	/// </summary>
	public void AddData(string id, object data) {
		if (!m_dataItemsId.Contains(id)) {
			m_dataItemsId.Add(id);

			if (data != null) {
				switch (data.GetType ().ToString ()) {
				case "UnityEngine.Vector2":
					data = GetSerializedVector2 ((Vector2)data);
					break;
				case "UnityEngine.Vector3":
					data = GetSerializedVector3 ((Vector3)data);
					break;
				case "UnityEngine.Vector4":
					data = GetSerializedVector4 ((Vector4)data);
					break;
				case "UnityEngine.Color":
					data = GetSerializedColor ((Color)data);
					break;
				case "UnityEngine.Quaternion":
					data = GetSerializedQuaternion ((Quaternion)data);
					break;
				case "UnityEngine.Texture":
                case "UnityEngine.Texture2D":
					data = GetSerializedTexture((Texture)data);
					break;
                case "UnityEngine.Mesh":
                    data = GetSerializedLibraryMesh((Mesh)data);
                    break;
				}
			}

			m_dataItemsObject.Add(data);
		}
	}

	/// <summary>
	/// Searches linearly by id and returns null when the id is missing, which looks the same as a
	/// stored null.
	/// </summary>
	public object GetData(string id) {
		for (int i = 0; i < m_dataItemsId.Count; i++)
		{
			if (m_dataItemsId[i] == id)
			{
				return m_dataItemsObject[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Casts the stored form, so a Vector3 added earlier must be read back as float[]. A missing id
	/// gives default(T), for example 0 for float.
	/// </summary>
	public T GetData<T>(string id) {
		for (int i = 0; i < m_dataItemsId.Count; i++)
		{
			if (m_dataItemsId[i] == id)
			{
                return (T)m_dataItemsObject[i];
			}
		}
		return default(T);
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue ("guid", m_guid);
		info.AddValue ("template", m_objectTemplate);

		// Null lists are written as empty arrays so that the serialization constructor's casts and
		// list copies still succeed.
		if (m_dataItemsId != null) {
			info.AddValue ("dataItemsId", m_dataItemsId.ToArray ());
		} else {
			info.AddValue ("dataItemsId", new string[0]);
		}

		if (m_dataItemsObject != null) {
			info.AddValue ("dataItemsObject", m_dataItemsObject.ToArray());
		} else {
			info.AddValue ("dataItemsObject", new object[0]);			
		}
	}

    /// <summary>
    /// Replaces only the guid with a new random one, and the template and data items stay as they
    /// are.
    /// </summary>
    public void AssignNewGuid() {
        m_guid = System.Guid.NewGuid().ToString();
    }

}
