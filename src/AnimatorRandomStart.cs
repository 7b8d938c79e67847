using UnityEngine;

public class AnimatorRandomStart : MonoBehaviour 
{
	//要播放的动画名
	public string animationName = string.Empty;
	
	// Use this for initialization
	void Start () 
	{
		Animator anim = GetComponent<Animator>();
		// Layer -1 with a random normalized time starts the state at a random point.
		if (anim != null)
		{
			//获取一个随机normalized time快进播放
			anim.Play(animationName,-1,Random.Range(0.0f, 1.0f));
		}
	}
}
