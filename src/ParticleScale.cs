/*
 * Scales every ParticleSystem under this object by a factor built from Scale and the local x
 * scale. On the first change the tree is walked and each system's original start size, start speed
 * and renderer length scale are saved. Later changes multiply those saved values again rather than
 * the current ones, so repeated rescaling does not compound.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleScale : MonoBehaviour 
{
	/// <summary>
	/// When set, the parent's local x scale is multiplied in as well, which needs a parent.
	/// </summary>
	public bool ScalingWithParentLocalScale;
	
	private bool _inited;
	public  float Scale = 1f;
	private float _scale = 1f;
	/// <summary>
	/// Holds the factor last applied; work happens only when the computed factor differs from it.
	/// </summary>
	private float _lastScale = 1f;
	
	
	/// <summary>
	/// Original values in walk order, filled once by the first recursive pass.
	/// </summary>
	private List<ParticleSystemInfo>_particleSystemsOriginalInfo = new List<ParticleSystemInfo>();
	
	private class ParticleSystemInfo
	{
		public ParticleSystem particleSystem;
		public float startSize;
		public float startSpeed;
		public ParticleSystemRenderer renderer;
		public float lengthScale;
		
	}
	
	void Start () 
	{
		_AutoAdjustScale();
	}
	
	void Update () 
	{
		_AutoAdjustScale();
	}
	
	void _AutoAdjustScale()
	{
		 // With Scale 2 and local x scale 1.5 the factor is 3, so a saved start size of 0.5
		 // becomes 1.5.
		 _scale = Scale* gameObject.transform.localScale.x;
		if (ScalingWithParentLocalScale) _scale *= gameObject.transform.parent.localScale.x;
		
		if (_lastScale != _scale)
		{	
			if(!_inited)
			{
				_SetParticleEmittersScaleRecursively(gameObject.transform);
				_inited = true;
			}
			else
			{
				// Each entry is set from its saved value, so going from 3 back to 1 restores the
				// originals exactly.
				foreach(ParticleSystemInfo particleSystemInfo in _particleSystemsOriginalInfo)
				{
					particleSystemInfo.particleSystem.startSize = particleSystemInfo.startSize * _scale;
					particleSystemInfo.particleSystem.startSpeed = particleSystemInfo.startSpeed * _scale;
					particleSystemInfo.renderer.lengthScale =particleSystemInfo.lengthScale *_scale;
				}
			}
			_lastScale = _scale;
		}
		
		
	}
	//遍历特效节点向下找出有粒子特效的节点
	private void _SetParticleEmittersScaleRecursively(Transform gameObjectTransform)
	{
		// The check is depth-first: this node first, then each child in index order.
		ParticleSystem particleSystem = gameObjectTransform.gameObject.GetComponent<ParticleSystem>();
		if (particleSystem != null)
		{
			ParticleSystemInfo particleSystemInfo = new ParticleSystemInfo();
			particleSystemInfo.particleSystem = particleSystem;
			particleSystemInfo.startSize = particleSystem.startSize;
			particleSystemInfo.startSpeed = particleSystem.startSpeed;
			
			// The system is scaled right after its originals are recorded, so the first pass both
			// saves and applies.
			particleSystem.startSize *= _scale;
			particleSystem.startSpeed *= _scale;
			
			// The length scale is saved only when the renderer is a ParticleSystemRenderer.
			ParticleSystemRenderer renderer = particleSystem.GetComponent<Renderer>()as ParticleSystemRenderer;
			if (renderer)
			{
				particleSystemInfo.renderer = renderer;
				particleSystemInfo.lengthScale = renderer.lengthScale;
				renderer.lengthScale *= _scale;
			}
			_particleSystemsOriginalInfo.Add(particleSystemInfo);
		}
		
		for (int i = 0, icnt=gameObjectTransform.childCount; i < icnt; ++i)
		{
			Transform childTransform = gameObjectTransform.GetChild(i);
			_SetParticleEmittersScaleRecursively(childTransform);
		}
	}

	
}
