// Replacement for the OBJ importer: reads "v" and "usemtl" lines of the OBJ and "newmtl" and "map_Kd"
// of the MTL, and makes one object with a MeshFilter (bounds from the vertices) and a MeshRenderer
// holding the materials' textures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class ObjImporter
{
    // One table a material: "name", and "mainTexName" where the MTL names a map_Kd texture.
    public static Hashtable[] ImportMaterialSpecs(string mtlString)
    {
        var specs = new List<Hashtable>();
        foreach (string[] words in Lines(mtlString))
        {
            if (words[0] == "newmtl") specs.Add(new Hashtable { ["name"] = words[1] });
            if (words[0] == "map_Kd" && specs.Count > 0) specs[specs.Count - 1]["mainTexName"] = words[1];
        }
        return specs.ToArray();
    }

    public static IEnumerator ImportInBackground(string objString, string mtlString, Hashtable textures,
        Action<GameObject> result, bool option1, bool option2, bool option3)
    {
        yield return null;
        var vertices = new List<Vector3>();
        var obj = new GameObject("model");
        Renderer renderer = obj.AddComponent<MeshRenderer>();
        Hashtable[] materials = ImportMaterialSpecs(mtlString ?? string.Empty);
        foreach (string[] words in Lines(objString))
        {
            if (words[0] == "v")
            {
                float[] xyz = words.Skip(1).Take(3).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                vertices.Add(new Vector3(xyz[0], xyz[1], xyz[2]));
            }
            Hashtable material = words[0] == "usemtl" ? materials.FirstOrDefault(m => (string)m["name"] == words[1]) : null;
            if (material != null && textures != null && material["mainTexName"] is string texture && textures[texture] is Texture found)
            {
                renderer.material.SetTexture("_MainTex", found);
            }
        }
        Func<Func<Vector3, float>, float> extent = axis => vertices.Count == 0 ? 0 : vertices.Max(axis) - vertices.Min(axis);
        obj.AddComponent<MeshFilter>().mesh = new Mesh
        {
            bounds = new Bounds { size = new Vector3(extent(v => v.x), extent(v => v.y), extent(v => v.z)) }
        };
        result(obj);
    }

    static IEnumerable<string[]> Lines(string text) =>
        text.Split('\n').Select(l => l.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 1);
}
