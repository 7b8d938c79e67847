/*
 * Shares one clone of each prototype among all loaders that name it, using static dictionaries.
 * The first loader to wake instantiates the clone, and every loader adds to its reference count
 * and re-places it with its own node settings. On destroy the count drops; the last user destroys
 * the clone and removes both entries.
 */
using UnityEngine;
using System.Collections.Generic;
#pragma warning disable

//独立资源构件
[System.Serializable]
public class DynamicResouceNode 
{
	/// <summary>
	/// Key into the shared clone table; it must be set before Awake, because a null key makes the
	/// dictionary lookups throw.
	/// </summary>
	public GameObject proto;

	public Vector3 localPosition;

	public Transform parent;

	public Vector3 localScale = Vector3.one;
}

//最终目前采用直接生成
//在prefab中添加资源proto，此类动态创建克隆go(不放到池里，不添加对象池预加载)并赋值给DynamicResouceNode
public class CP_UniqueResourceLoader : MonoBehaviour 
{
	//实际克隆物体和克隆次数
	static private Dictionary<GameObject, GameObject> _mProtoGo2CloneGo = new Dictionary<GameObject, GameObject>();
	
	/// <summary>
	/// Counts how many live loaders point at each shared clone.
	/// </summary>
	static private Dictionary<GameObject, int> _mCloneGo2RefCount = new Dictionary<GameObject, int>();

	public DynamicResouceNode mUnique = new DynamicResouceNode();
	
	void Awake()
	{
		//添加go
		if(!_mProtoGo2CloneGo.ContainsKey (mUnique.proto))
		{
			GameObject clone = GameObject.Instantiate (mUnique.proto) as GameObject; 
			// If Instantiate yields nothing, no entry is added, so the block below is skipped and
			// no count is taken.
			if( clone != null )
			{
				_mProtoGo2CloneGo.Add(mUnique.proto,clone);
			}
		}

		if(_mProtoGo2CloneGo.ContainsKey (mUnique.proto))
		{
			GameObject cloneGo = _mProtoGo2CloneGo[mUnique.proto];
			//添加clonego对应的cloneCount
			if(_mCloneGo2RefCount.ContainsKey(cloneGo))
			{
				_mCloneGo2RefCount[cloneGo] ++;
			}
			else
			{
				_mCloneGo2RefCount.Add(cloneGo, 1);
			}

			// Each loader that wakes moves the shared clone to its own parent, position and scale,
			// so the most recent loader wins.
			this.Reset(cloneGo);
		}
	}

	void OnDestroy()
	{
		if(_mProtoGo2CloneGo.ContainsKey (mUnique.proto))
		{
			GameObject cloneGo = _mProtoGo2CloneGo[mUnique.proto];
			if(_mCloneGo2RefCount.ContainsKey(cloneGo))
			{
				// Decrements the stored count in place and reads the new value.
				int refCount = --_mCloneGo2RefCount[cloneGo];
				if(refCount <= 0)
				{
					//从prototype2clone移除
					_mProtoGo2CloneGo.Remove(mUnique.proto);
					//从clone2refCount移除
					_mCloneGo2RefCount.Remove(cloneGo);

					//删除
					this.DestroyGameObject(ref cloneGo);
				}
				else
				{
					// Remaining users still hold the clone, so it is moved back under this
					// loader's node settings rather than destroyed, or out to the root when that
					// node lies inside this loader's own object.
					this.Reset(cloneGo);
					if(cloneGo.transform.IsChildOf(transform))
					{
						cloneGo.transform.parent = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// A null parent in the node puts the clone at the scene root.
	/// </summary>
	public void Reset(GameObject go)
	{
		if(go != null)
		{
			go.transform.parent = mUnique.parent;
			go.transform.localPosition = mUnique.localPosition;
			go.transform.localScale = mUnique.localScale;
		}
	}

	/// <summary>
	/// Taking the object by ref lets the caller's variable be set to null along with the destroy.
	/// </summary>
	public void DestroyGameObject(ref GameObject go)
	{
		if(go != null)
		{
			GameObject.Destroy(go);
			go = null;
		}
	}
}
