/*
 * Spawns arrow avatars when an animation event fires. SetStartTarget stores the target positions
 * and opens a two-second shooting window. Callback, while that window is open, asks the arrow
 * manager for arrows from this object toward every target. Init must supply the commander and the
 * manager before a callback can reach them.
 */
using System.Collections.Generic;
using Values;
using UnityEngine;

public class ArrowAnimEvent : MonoBehaviour
{
    Geometries.ArrowManager m_arrow_mgr;
    List<Vector3> m_end_positions = new List<Vector3>();
    int m_arrow_id;
    /// <summary>
    /// Kept as a vertical offset vector so it can be added to the start position and to each end
    /// position.
    /// </summary>
    Vector3 m_height;
    float m_arrow_speed;
    float m_arrow_g;
	Warrior m_commander;

	float m_shot_expire_time;
   
    public void Init(Warrior w, Geometries.ArrowManager mgr, int id, float height, float arrow_speed, float arrow_g)
    {
		m_commander = w;
        m_arrow_mgr = mgr;
        m_arrow_id = id;
        m_height = new Vector3(0f, height, 0f);
        m_arrow_speed = arrow_speed;
        m_arrow_g = arrow_g;
    }

    public void Callback(int nData)
    {
        // Before SetStartTarget is first called the expire time is zero, so callbacks do nothing
        // once game time is past zero.
        if (m_end_positions == null || m_shot_expire_time < Time.time)
        {
            return;
        }

        Vector3 cur_pos = transform.position + m_height;
        // Each target gets GetArrowCount() identical arrows; e.g. three targets and a count of 2
        // add six arrows, all starting at this transform's position plus the height.
        for (int i = 0, cnt = m_end_positions.Count; i < cnt; i++)
        {
            for (int j = 0; j < m_commander.GetArrowCount(); j++)
            {
                m_arrow_mgr.AddArrowAvatar(m_arrow_id, cur_pos, m_end_positions[i] + m_height, m_arrow_speed, m_arrow_g);
            }
        }
    }

    public virtual void SetStartTarget(Vector3 start, List<Vector3> target)
    {
		m_shot_expire_time = Time.time + 2f;
        // The list is kept by reference, so later changes the caller makes to it change the
        // targets of later callbacks.
        m_end_positions = target;
    }
}
