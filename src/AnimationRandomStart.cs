/*
 * Starts every clip of this object's Animation at a random normalized time, so copies don't play
 * in sync.
 */
using UnityEngine;

public class AnimationRandomStart : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	Animation anim = GetComponent<Animation>();
		if (anim != null)
		{
		    foreach (AnimationState state  in anim )
		    {
                    // 把新get到的state快进到一个随机的位置，以便获得随机动画效果
					state.normalizedTime =Random.Range(0.0f, 1.0f);
		    }
        }
	}
}
