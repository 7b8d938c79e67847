using System.Collections.Generic;
using UnityEngine;

namespace Geometries
{
    /// <summary>
    /// The battle's arrow pool. Each arrow flies on a parabola under gravity g from its start to
    /// its end at a ground speed, and is dropped when it lands; a paused pool holds its arrows
    /// where they are. Arrows of an id take that id's UVs on the arrow texture.
    /// </summary>
    public class ArrowManager : MonoBehaviour
    {
        public class Arrow
        {
            public int m_iId;
            public Vector3 m_start;
            public Vector3 m_end;
            public Vector3 m_pos;
            public float m_fG;
            public float m_fTime;
            public float m_fDuration;
        }

        // UVs by arrow id: left bottom, right bottom, left top, right top.
        public static Dictionary<int, Vector2[]> s_uvs = new Dictionary<int, Vector2[]>();
        // Texture path and arrow count by row name.
        public static Dictionary<string, KeyValuePair<string, int>> s_textures = new Dictionary<string, KeyValuePair<string, int>>();

        public List<Arrow> m_arrows = new List<Arrow>();

        public static void AddUV(int id, Vector2 leftBottom, Vector2 rightBottom, Vector2 leftTop, float rightTopU, float rightTopV)
        {
            s_uvs[id] = new[] { leftBottom, rightBottom, leftTop, new Vector2(rightTopU, rightTopV) };
        }

        public static void SetArrowTex(string rowName, string texturePath, int count)
        {
            s_textures[rowName] = new KeyValuePair<string, int>(texturePath, count);
        }

        public void AddArrowAvatar(int id, Vector3 start, Vector3 end, float speed, float g)
        {
            Vector3 ground = end - start;
            ground.y = 0f;
            m_arrows.Add(new Arrow { m_iId = id, m_start = start, m_end = end, m_pos = start, m_fG = g, m_fDuration = ground.magnitude / speed });
        }

        public void Pause()
        {
            enabled = false;
        }

        public void Resume()
        {
            enabled = true;
        }

        void Update()
        {
            foreach (Arrow a in m_arrows)
            {
                a.m_fTime += Time.deltaTime;
                // The straight line lifted by the arc: g/2 * t * (T - t) is 0 at both ends.
                a.m_pos = a.m_start + (a.m_end - a.m_start) * (a.m_fTime / a.m_fDuration);
                a.m_pos.y += 0.5f * a.m_fG * a.m_fTime * (a.m_fDuration - a.m_fTime);
            }
            m_arrows.RemoveAll(a => a.m_fTime >= a.m_fDuration);
        }
    }
}
