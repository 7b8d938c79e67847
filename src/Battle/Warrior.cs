/*
 * Warrior holds a unit's stats, filled in by Warriors.AddWarrior, and carries out what Battlefield
 * tells it. Init must run right after the component is added and after m_eMili is set. It adds the
 * Animator, the ArrowAnimEvent linked to the arrow pool with fixed speed and gravity, and an
 * "Audio" child with a SoldireAudio. Update walks toward the goal set by CommanderGoto while the
 * battlefield's unit FSM flag is on. Actions play the animator state named after the
 * WarriorGroupAction.
 */
using System;
using System.Collections.Generic;
using Battle;
using UnityEngine;

/// <summary>
/// A unit on the battlefield: it plays the actions it is given, walks on the ground where it is
/// sent and shoots its volleys through its ArrowAnimEvent.
/// </summary>
public class Warrior : MonoBehaviour
{
    const float ARROW_SPEED = 20f;
    const float ARROW_G = 9.8f;

    public int m_iId;
    public ESIDE m_eSide;
    public float m_fHp;
    public float m_fMaxHp;
    public int m_iSoldierNum;
    public EMILITYPE m_eMili;
    public int m_iCommanderId;
    public bool m_bCommander;
    public bool m_bHero;

    public Warrior m_target;
    public bool m_bFocus;
    public bool m_bCasting;
    public float m_fCastTime;
    public int m_iFadeType;
    public object[] m_assaultInfo;
    public object[] m_backInfo;
    public object[] m_zhanfa;
    /// <summary>
    /// Set by Start, which Unity runs before the unit's first Update. Warriors.IsInitialized waits
    /// on this flag.
    /// </summary>
    public bool m_bInitialized;
    public SoldireAudio m_audio;

    Battlefield m_battlefield;
    Animator m_animator;
    ArrowAnimEvent m_arrowEvent;
    Vector3 m_goal;
    float m_fSpeed;

    public void Init(Battlefield battlefield, int arrowId, float height)
    {
        m_battlefield = battlefield;
        m_animator = gameObject.AddComponent<Animator>();
        m_arrowEvent = gameObject.AddComponent<ArrowAnimEvent>();
        m_arrowEvent.Init(this, battlefield.GetArrowPoolScript(), arrowId, height, ARROW_SPEED, ARROW_G);
        GameObject audio = new GameObject("Audio");
        audio.transform.parent = transform;
        audio.AddComponent<AudioSource>();
        m_audio = audio.AddComponent<SoldireAudio>();
        m_audio.Init(m_eMili);
    }

    void Start()
    {
        m_bInitialized = true;
    }

    void Update()
    {
        // A speed of 0 means standing still; arriving at the goal sets it back to 0.
        if (m_fSpeed > 0f && m_battlefield.m_bUnitFSMEnabled)
        {
            Vector3 way = m_goal - transform.position;
            float step = m_fSpeed * Time.deltaTime;
            // Snaps to the goal so the unit does not overshoot. For example, 0.3 away at speed 6
            // gives a step of 0.2 per 1/30 s frame: it moves 0.2, then the remaining 0.1 fits in
            // one step and it snaps.
            if (way.magnitude <= step)
            {
                transform.position = m_goal;
                m_fSpeed = 0f;
            }
            else
            {
                transform.position += way.normalized * step;
            }
        }
    }

    public Vector3 GetPos()
    {
        return transform.position;
    }

    public void SetPositionAndRotation(Vector3 pos, Vector3 euler)
    {
        transform.position = pos;
        transform.rotation = Quaternion.Euler(euler);
    }

    public void PlayAction(WarriorGroupAction action)
    {
        // Layer -1 with normalized time 0 restarts the state from its start, even if it is already
        // playing.
        m_animator.Play(action.ToString(), -1, 0);
    }

    public void CommanderGoto(Vector3 pos, float speed)
    {
        m_goal = pos;
        m_fSpeed = speed;
        transform.LookAt(pos);
    }

    public void Attack(Warrior target, WarriorGroupAction action)
    {
        m_target = target;
        transform.LookAt(target.GetPos());
        PlayAction(action);
    }

    // The volley leaves when the shooting animation fires its event, here at once.
    public void Shoot(Warrior target)
    {
        Attack(target, WarriorGroupAction.GA_SHOOT);
        m_arrowEvent.SetStartTarget(GetPos(), new List<Vector3> { target.GetPos() });
        // Fires the volley at once rather than waiting for an animation event.
        m_arrowEvent.Callback(0);
    }

    // One arrow a target for each soldier still standing.
    public int GetArrowCount()
    {
        // For example, 10 soldiers at 35 of 100 HP gives ceil(3.5) = 4 arrows.
        return (int)Math.Ceiling(m_iSoldierNum * m_fHp / m_fMaxHp);
    }

    public void SetHP(float hp, float maxHp)
    {
        m_fHp = hp;
        m_fMaxHp = maxHp;
        // A dead unit only plays its death action; it stays registered, and HasAlive skips it by
        // its HP.
        if (hp <= 0f)
        {
            PlayAction(WarriorGroupAction.GA_DIE);
        }
    }

    public void SetFocusTarget(bool bFocus)
    {
        m_bFocus = bFocus;
    }
}
