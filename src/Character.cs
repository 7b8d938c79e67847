/*
 * A pooled map character that walks a chain of city ids. Callers run SetAttributes, BeginTarget,
 * AddTarget for each city and then EndTarget. EndTarget has the nested path agent look up a path
 * for each neighbouring pair, draw its lines and sum the length, and then sets speed to that
 * length divided by the remaining time. Each frame the agent steers Move toward the next path
 * node. After the last node it clears the lines, asks CharacterManager to delete this character
 * and notifies Lua.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//人物逻辑
public class Character : MonoBehaviour {

    #region mono api
    public void Awake()
	{
        _pAniCom = gameObject.GetComponent<Animator>();
        _pMaterialPropBlock = new MaterialPropertyBlock();
        _pPathCom = new CharacterPathAgent(this);
        // Copies the renderer's current block so that the later colour change keeps any other
        // properties already set.
        gameObject.GetComponentInChildren<SkinnedMeshRenderer>().GetPropertyBlock(_pMaterialPropBlock);
    }

    // Put back in the pool or destroyed: the route ends here, with its path lines.
    public void OnDisable()
    {
        _pPathCom.Clear();
    }
    #endregion

    public void SetAttributes(long iGUID, Color cColor, int curTime, int startTime, int endTime, int iAction, Vector3 pos, float fScale)
	{
		_iGUID = iGUID;
		_curTime = curTime;
        _cColor = cColor;
        _ColorChanged(cColor);
        _startTime = startTime;
        _endTime = endTime;
        _actionType = iAction;
        gameObject.transform.position = pos;
		gameObject.transform.localScale = new Vector3(fScale, fScale, fScale);
	}

	public void BeginTarget()
	{
		ClearTarget();
    }

	public void AddTarget(int iCityId)
	{
		_arTarget.Add(iCityId);
    }

	public void EndTarget()
	{
        _PlayAnimation();
        // The agent must build its path before _CalcSpeed, which reads the distance that Start
        // computes.
        _pPathCom.Start();
        _CalcSpeed();
	}

	public void ClearTarget()
	{
        _arTarget.Clear();
        _pPathCom.Clear();
    }

	public void SetVisible(bool bVisible)
	{
        UnityTools.SetLayerRecursively(gameObject, bVisible ? LayerMask.NameToLayer("RemotePlayer") : LayerMask.NameToLayer("Invisible"));
        // Animator enabled state and the cached flag both follow visibility.
        _pAniCom.enabled = _bVisible = bVisible;
    }

    public void Update()
	{
		// Unscaled time keeps walking speed independent of Time.timeScale.
		_pPathCom.Update(Time.unscaledDeltaTime);
	}

	public void Move(Vector3 pos, float fDeltaTime)
	{
		// The target's height is replaced with the character's own, so the character faces and
		// moves only horizontally.
		pos.y = GetPos().y;
		_forward = (pos - GetPos()).normalized;
		transform.LookAt(pos);
		transform.Translate(_forward* _fSpeed*fDeltaTime, Space.World);
	}

	public Vector3 GetPos()
	{
		return gameObject.transform.position;
    }

	public Vector3 GetForward()
	{
		return _forward;
    }

    private void _Arrived()
	{
        // Despawns through the manager, which removes this GUID from its registry.
        CharacterManager.Instance().DeleteCharacter(_iGUID);
        ScriptMgr.Instance().CallLua("CallSystem", "system_misc", "on_character_arrived", _iGUID);
    }

	private void _CalcSpeed()
	{
		// Remaining time is end minus current; a zero or negative value stops the character
		// instead of dividing by it.
		float diff = _endTime - _curTime;
		if (diff <= 0)
		{
			Debug.LogError("Character Arrive Time Error Speed Equal 0");
			_fSpeed = 0;
			return;
        }

		var dist = _pPathCom.GetDistance();
		// For example, a path of length 50 with 25 time units left gives a speed of 2.
		_fSpeed = dist/ diff;
		Debug.Log("Character Speed:" + _fSpeed);
    }

	private void _ColorChanged(Color cColor)
	{
		_pMaterialPropBlock.SetColor("_Color", cColor);
        gameObject.GetComponentInChildren<SkinnedMeshRenderer>().SetPropertyBlock(_pMaterialPropBlock);
	}

	private void _PlayAnimation()
	{
    }

    private Animator _pAniCom;

    private CharacterPathAgent _pPathCom;

    //材质管理
    private MaterialPropertyBlock _pMaterialPropBlock;

    //行进速度
    private float _fSpeed;

	private Color _cColor;

	private long _curTime;

	private long _startTime;

	private long _endTime;

    private List<int> _arTarget = new List<int>();

    private int _actionType;

    private bool _bVisible;

    private long _iGUID;

    private Vector3 _forward;

    /// <summary>
    /// Owns the queue of paths still to walk, the current path and node index, and the line objects
    /// drawn for them.
    /// </summary>
    private class CharacterPathAgent {
        private CrossServerBattle.Path _tarPath;

		private int _tarNodeIndex;

		private Character _pCharacter;

		private Queue<CrossServerBattle.Path> _arPath;

		private List<LineGeometry> _arPathLineGem;

		private float _distance;
		public CharacterPathAgent(Character pCharacter)
		{
			_pCharacter = pCharacter;
            _arPath = _arPath ?? new Queue<CrossServerBattle.Path>();
            _arPathLineGem = _arPathLineGem ?? new List<LineGeometry>();
        }

		public void Start()
		{
            Clear();
            _CalcPath();
            // No path found (fewer than two targets, or every lookup failed) leaves nothing to walk.
            _tarPath = _arPath.Count > 0 ? _arPath.Dequeue() : null;
            _tarNodeIndex = 0;
		}
		public float GetDistance()
		{
            return _distance;
        }
		public void Update(float fDeltaTime)
		{
			if (_tarPath == null)
			{
				return;
            }

			if (_IsArrive())
			{
				_tarNodeIndex++;
                // Stepping past the last node returns InvalidPos, which marks the end of the
                // current path.
                if (_tarPath.GetNode(_tarNodeIndex) == CrossServerBattle.Path.InvalidPos)
				{
					if (_arPath.Count <= 0)
					{
						Clear();
						_pCharacter._Arrived();
						return;
					}
					else
					{
						_tarPath = _arPath.Dequeue();
						_tarNodeIndex = 0;
                    }
                }
			}
			// After a switch, the character heads for node 0 of the next path.
			_pCharacter.Move(_tarPath.GetNode(_tarNodeIndex), fDeltaTime);

		}
		public void Clear()
		{
			foreach (var line in _arPathLineGem)
			{
                line.DestroyLine();
            }

			_arPathLineGem.Clear();
            _arPath.Clear();
            _tarPath = null;
            _tarNodeIndex = 0;

        }
		/// <summary>
		/// For targets [A, B, C] this queues A→B and then B→C. A missing path is logged and
		/// skipped, adds 0 to the distance and draws no line. The pre-increment inside the loop
		/// both reads the next id and advances the loop.
		/// </summary>
		private void _CalcPath()
		{
			int iIndex = 0;
			int iCurId = 0;
			int iNextId = 0;
			_distance = 0;

			CrossServerBattle.Path pPath = null;
			int iTargetCount = _pCharacter._arTarget.Count;
			while (iIndex < (iTargetCount - 1))
			{
				iCurId = _pCharacter._arTarget[iIndex];
				iNextId = _pCharacter._arTarget[++iIndex];
				pPath = CrossServerBattle.PathManager.Instance().GetPath(iCurId, iNextId);
				_distance += pPath != null ? pPath.GetLength() : 0;
                if (pPath == null)
				{
					Debug.LogError("Path Not Found SrcId:" + iCurId + " TarId:" + iNextId);
					continue;
				}
				_arPath.Enqueue(pPath);
				_DrawLine(pPath);
			}
		}
		private void _DrawLine(Vector3 start, Vector3 end)
		{
			LineGeometry pLine = new LineGeometry(start, end, 0, 0.2f, 0.1f);
			_arPathLineGem.Add(pLine);
        }

		private void _DrawLine(CrossServerBattle.Path pPath)
		{
			// A path of n nodes gives n-1 line segments.
			for (int i = 0; i < (pPath.Nodes.Count - 1); i++)
			{
				Vector3 start = pPath.Nodes[i];
				Vector3 end = pPath.Nodes[i + 1];
				_DrawLine(start, end);
            }
        }

		/// <summary>
		/// Positions are flattened to y=0. A node counts as reached within 0.2 units, or once it
		/// lies behind the current facing, which catches overshoot at high speed.
		/// </summary>
		private bool _IsArrive()
		{
			if (_tarPath == null)
			{
				return true;
			}
			Vector3 tar = _tarPath.GetNode(_tarNodeIndex);
			Vector3 pos = _pCharacter.GetPos();
            Vector3 forward = _pCharacter.GetForward();
            pos.y = 0;
            tar.y = 0;
			Vector3 dir = (tar - pos).normalized;

			if (tar == CrossServerBattle.Path.InvalidPos)
            {
                return true;
            }
            if (Vector3.Distance(pos, tar) <= 0.2f || Vector3.Dot(dir, forward) < 0)
            {
                return true;
			}
			return false;
        }
    }
}
