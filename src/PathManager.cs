using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace CrossServerBattle
{
    /// <summary>
    /// A road between two cities: the nodes to walk through, first to last.
    /// </summary>
    public class Path
    {
        // Past the last node. y is 0 because callers flatten the height before comparing with it.
        public static readonly Vector3 InvalidPos = new Vector3(float.MaxValue, 0f, float.MaxValue);

        public List<Vector3> Nodes = new List<Vector3>();

        public Vector3 GetNode(int iIndex)
        {
            return iIndex < Nodes.Count ? Nodes[iIndex] : InvalidPos;
        }

        public float GetLength()
        {
            float fLength = 0;
            for (int i = 1; i < Nodes.Count; i++)
            {
                fLength += Vector3.Distance(Nodes[i - 1], Nodes[i]);
            }
            return fLength;
        }
    }

    /// <summary>
    /// The roads of the cross-server map, read from the resource CrossServerBattle/Paths: one road a
    /// line, "fromCityId toCityId x,y,z x,y,z ...". Each road is walked both ways.
    /// </summary>
    public class PathManager : Singleton<PathManager>
    {
        Dictionary<string, Path> m_paths = new Dictionary<string, Path>();

        public PathManager()
        {
            foreach (string line in ResourceMgr.LoadText("CrossServerBattle/Paths").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split(' ');
                Path path = new Path(), back = new Path();
                for (int i = 2; i < parts.Length; i++)
                {
                    string[] xyz = parts[i].Split(',');
                    path.Nodes.Add(new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture)));
                }
                back.Nodes.AddRange(path.Nodes);
                back.Nodes.Reverse();
                m_paths[parts[0] + "-" + parts[1]] = path;
                m_paths[parts[1] + "-" + parts[0]] = back;
            }
        }

        // Null when no road joins the two cities.
        public Path GetPath(int iFromCityId, int iToCityId)
        {
            Path path;
            m_paths.TryGetValue(iFromCityId + "-" + iToCityId, out path);
            return path;
        }
    }
}
