using UnityEngine;

/// <summary>
/// A flat strip on the ground from start to end, drawn as its own object: fWidth wide, raised
/// fHeight above the two points, on layer iLayer.
/// </summary>
public class LineGeometry
{
    GameObject m_line;

    public LineGeometry(Vector3 start, Vector3 end, int iLayer, float fWidth, float fHeight)
    {
        m_line = new GameObject("PathLine");
        m_line.layer = iLayer;
        Vector3 side = Vector3.Cross(Vector3.up, end - start).normalized * (fWidth / 2);
        Vector3 lift = Vector3.up * fHeight;
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { start - side + lift, start + side + lift, end - side + lift, end + side + lift };
        m_line.AddComponent<MeshFilter>().sharedMesh = mesh;
        m_line.AddComponent<MeshRenderer>();
    }

    public void DestroyLine()
    {
        Object.Destroy(m_line);
    }
}
