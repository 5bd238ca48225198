using System.Collections.Generic;
using UnityEngine;

// The polygons of one material in a tile of the track builder (WorldConstructor); Finalize makes them an object.
public class MaterialBufferx
{
    public int MaterialIndex;
    public int MakeCollider;
    public int WrappingMode;
    public string MaterialPath;
    public float Kp;
    public List<Vector3> vectorlist = new List<Vector3>();
    public List<Vector2> uvlist = new List<Vector2>();

    public MaterialBufferx(int materialIndex, int makeCollider, int wrappingMode, string materialPath)
    {
        MaterialIndex = materialIndex;
        MakeCollider = makeCollider;
        WrappingMode = wrappingMode;
        MaterialPath = materialPath;
    }

    // Makes a static object "WorldElementMat<index>" under the tile at basevector with the mesh, then empties the lists.
    public void Finalize(GameObject parent, Vector3 basevector)
    {
        GameObject go = new GameObject("WorldElementMat" + MaterialIndex);
        go.transform.parent = parent.transform;
        go.transform.position = basevector;
        go.isStatic = true;

        List<int> triangles = new List<int>();
        for (int i = 0; i < vectorlist.Count; i++)
            triangles.Add(i);
        Mesh mesh = new Mesh();
        mesh.SetVertices(vectorlist);
        mesh.SetTriangles(triangles, 0);
        mesh.SetUVs(0, uvlist);

        go.AddComponent<MeshFilter>().mesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load(MaterialPath, typeof(Material)) as Material;
        if (MakeCollider == 1)
            go.AddComponent<MeshCollider>().sharedMesh = mesh;

        vectorlist.Clear();
        uvlist.Clear();
    }
}
