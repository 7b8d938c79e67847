/*
 * Builds one mesh from every renderer that uses a given material, with vertices moved into world
 * space, and puts it on a new object with a SkinnedMeshRenderer. Each renderer's vertices are
 * appended in turn, and its triangle indices are shifted to point at them.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SkinnedMeshCombiner
{
    // A new object drawing, with the material, the meshes of the renderers that use it merged into
    // one mesh in world space.
    public static GameObject Combine(SkinnedMeshRenderer[] renderers, Bounds bounds, Material material)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        foreach (SkinnedMeshRenderer r in renderers)
        {
            if (System.Array.IndexOf(r.sharedMaterials, material) < 0)
            {
                continue;
            }
            foreach (int t in r.sharedMesh.triangles)
            {
                // Each mesh numbers its vertices from 0, so indices are offset by the vertices
                // already collected (after a 100-vertex mesh, index 5 becomes 105). Triangles go
                // in before their vertices, so vertices.Count is still that offset.
                triangles.Add(vertices.Count + t);
            }
            foreach (Vector3 v in r.sharedMesh.vertices)
            {
                vertices.Add(r.transform.TransformPoint(v));
            }
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        // Assigning triangles makes Unity recalculate the bounds, so the caller's bounds must be
        // set after that.
        mesh.bounds = bounds;
        GameObject go = new GameObject("Combined_" + material.name);
        SkinnedMeshRenderer renderer = go.AddComponent<SkinnedMeshRenderer>();
        renderer.sharedMesh = mesh;
        renderer.sharedMaterial = material;
        return go;
    }
}
