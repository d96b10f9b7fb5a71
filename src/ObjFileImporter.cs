/*
 * Reads a Wavefront OBJ text file line by line and sorts its position (v), texture coordinate
 * (vt), normal (vn) and face (f) records into lists, then creates a Mesh. Face records keep the
 * index numbers exactly as written in the file. Each face point puts its position, normal and uv
 * at its vertex's index, and polygons are fanned into triangles. The position, normal and uv
 * arrays given to the mesh are sized by the position count, and the mesh's bounds are
 * recalculated before it is returned.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

public class ObjFileImporter
{
	/// <summary>
	/// Parses a file at the specified path.
	/// Returns a mesh built from the parsed vertices, normals, uvs and faces.
	/// </summary>
	public static Mesh ReadFile (string path)
	{
		// Throws if the file does not exist; nothing is caught here, so read and parse errors
		// reach the caller, and the file is closed on the way out.
		using FileStream stream = File.Open (path, FileMode.Open);
		StreamReader sr = new StreamReader (stream);

		var vertices = new List<Vector3> ();
		var uv = new List<Vector2> ();
		var normals = new List<Vector3> ();
		var faces = new List<Face> ();
		string line;
		var chars = new char[]{ ' ' };
		
		while ((line = sr.ReadLine()) != null) {					
			// Trim left and right sides and turn each run of spaces or tabs into one space
			line = line.Trim ();
			line = Regex.Replace (line, @"\s+", " ");
			
			// The first token picks the record type; a blank line or an unknown keyword matches no
			// case and is skipped.
			string[] tokens = line.Split(chars);
			switch (tokens [0]) {
			case "v": // Vertex line				
				// Invariant culture makes "1.5" parse the same under any system locale; a line
				// with fewer than three values throws.
				var x = float.Parse (tokens [1], CultureInfo.InvariantCulture);
				var y = float.Parse (tokens [2], CultureInfo.InvariantCulture);
				var z = float.Parse (tokens [3], CultureInfo.InvariantCulture);
				vertices.Add (new Vector3 (x, y, z));
				break;
			case "vt": // UV line
				x = float.Parse (tokens [1], CultureInfo.InvariantCulture);
				y = float.Parse (tokens [2], CultureInfo.InvariantCulture);				
				uv.Add (new Vector2 (x, y));
				break;
			case "vn": // Normal line
				x = float.Parse (tokens [1], CultureInfo.InvariantCulture);
				y = float.Parse (tokens [2], CultureInfo.InvariantCulture);
				z = float.Parse (tokens [3], CultureInfo.InvariantCulture);
				normals.Add (new Vector3 (x, y, z));
				break;
			case "f": // Poly line
				Face f = new Face ();
				f.points = new FacePoint[tokens.Length - 1];
				
				for (int i = 1; i < tokens.Length; ++i) {
					// Parse each point on the face
					string[] subTokens = tokens [i].Split (new char[]{ '/' });
					
					// For "3/7/2" the point gets vertex 3, uv 7 and normal 2; a bare "3" sets only
					// the vertex, and "3//2" skips the uv; a part not given stays at 0.
					f.points [i - 1].vertex = int.Parse (subTokens [0]);
					if (subTokens.Length > 1 && subTokens [1] != "")
						f.points [i - 1].uv = int.Parse (subTokens [1]);

					if (subTokens.Length > 2 && subTokens [2] != "")
						f.points [i - 1].normal = int.Parse (subTokens [2]);
				}
				faces.Add (f);
				break;
			}
		}
		
		stream.Close ();
		// Map poly to vertex object
		int max = vertices.Count;
		var vertexArray = new Vector3[max];
		var normalsArray = new Vector3[max];
		var uvArray = new Vector2[max];
		var triArray = new List<int> ();
		
		foreach (var f in faces) {
			
			for (int i = 0; i < f.points.Length; ++i) {
				int v = f.points [i].vertex - 1;
				vertexArray [v] = vertices [v];
				if (f.points [i].normal > 0)
					normalsArray [v] = normals [f.points [i].normal - 1];
				if (f.points [i].uv > 0)
					uvArray [v] = uv [f.points [i].uv - 1];
				// Polygons are fanned from their first point: a quad 1 2 3 4 gives 1 2 3 and 1 3 4.
				if (i >= 2)
					triArray.AddRange (new int[] { f.points [0].vertex - 1, f.points [i - 1].vertex - 1, v });
			}
		}
		
		Mesh m = new Mesh ();
		m.vertices = vertexArray;
		m.normals = normalsArray;
		m.uv = uvArray;
		m.triangles = triArray.ToArray ();
		
		m.Optimize ();
		m.RecalculateBounds ();
		return m;
	}
	
	struct Face
	{
		public FacePoint[] points;
	}
	
	struct FacePoint
	{
		public int vertex;
		public int uv;
		public int normal;
	}
}
