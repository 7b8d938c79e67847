/*
 * Adds a clip to the Animation on the main camera's grandparent under the fixed name Camera_skill,
 * and plays it timeDelay seconds after each enable. Because the name is fixed, any instance that
 * adds or removes its clip replaces or removes the clip of the others.
 */
using UnityEngine;

//添加动画后，除了播放立即播放其他动画无法立即播放，所以做这个脚本，用来做特效播放。
//obj上加载animation，然后把clip拖到这个脚本，然后指定延迟几秒播放。
public class AnimationTimeDelay : MonoBehaviour 
{
    //延迟播放时间
    public float timeDelay;
    //动画片段
    public AnimationClip clip;
	// Use this for initialization
	void Start () 
	{
	    Animation anim = Camera.main.transform.parent.parent.GetComponent<Animation>();
        //设置动画，动画id永远是Camera_skill
        anim.AddClip(clip, "Camera_skill");
	}
    //把动画片段从动画clip列表里面删除
    void OnDestroy()
    {
        Animation anim = Camera.main.transform.parent.parent.GetComponent<Animation>();
        anim.RemoveClip("Camera_skill");
    }
    void OnEnable()
    {
        // OnEnable runs before Start, so the clip has usually been added by the time the delayed
        // call fires.
        Invoke("OnEffectEventFire", timeDelay);
    }
    
    void OnEffectEventFire()
    {
        Animation anim = Camera.main.transform.parent.parent.GetComponent<Animation>();
        //动画片段无效则返回
        if (anim.GetClip("Camera_skill") == null)
        {
            return;
        }

        anim.Play("Camera_skill");
    }
}
