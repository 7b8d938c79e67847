/*
 * Slides an NGUI sprite's or texture's fillAmount toward a target value. Init must run first: it
 * sets the value, the minimum difference and disables the component. SetTarget either starts a
 * timed slide, which enables the component, or snaps straight to the value. Update waits out any
 * delay, then moves fillAmount at a fixed speed until the slide time ends and finally snaps to the
 * target.
 */
using UnityEngine;

//渐变滑条
class CP_SliderCtrl: MonoBehaviour{
	public float init = 1;//图片起始大小比例
	public float target = 1;//图片目标大小比例
	private float cur = 1;//图片当前大小比例

	private UIBasicSprite comp;//支援NGUI
	private bool is_init = false;//是否已初始化

	private float delay = 0; //参数值更新的延迟时间
    private float slideLeftTime = 0;//滚动剩余时间
	private float speed = 0; //图片滚动速度

	public enum SLIDER_TYPE
	{
		Sprite = 0,
		Texture = 1,
	}
	public SLIDER_TYPE sliderType = SLIDER_TYPE.Sprite;

	void Awake()
	{
		if(sliderType == SLIDER_TYPE.Sprite)
			comp = this.gameObject.GetComponent<UISprite>();
		else if(sliderType == SLIDER_TYPE.Texture)
			comp = this.gameObject.GetComponent<UITexture>();
	}

	// Update is called once per frame
	void Update () 
	{
		// Update does nothing until Init has run; Init disables the component, and only a
		// large-change SetTarget enables it again.
		if(comp == null || !is_init || !comp.enabled)
			return;

		//计算剩余延迟时间
		if(delay > 0f)
		{
			delay -= Time.deltaTime;
			if(delay < 0f) 
				delay = 0f;
			return;
		}

		//未到目标
		if(cur != target)
		{
			if(slideLeftTime > 0f)
			{
				slideLeftTime -= Time.deltaTime;

				// Steps from the live fillAmount rather than from cur, so any outside change to
				// the fill carries into the slide.
				cur = comp.fillAmount + speed * Time.deltaTime;
				comp.fillAmount = cur;
			}
			else
			{
				// When the slide time is used up, the value snaps to target, so any leftover from
				// the fixed steps disappears.
				cur = target;
				comp.fillAmount = target;
			}
		}
	}

	//设定目标精度
	public void SetTarget(float targetPercent, float totalTime, float delayTime)
	{

		//差距大才滑动
		if(Mathf.Abs(targetPercent - cur) / threshold > 1.0f)
		{
			this.target = targetPercent;

			// A delay that is already counting down is kept, not restarted.
			if(delay <= 0)
				this.delay = delayTime;

			// The delay is taken out of the slide time. For example, with totalTime 1 and delay
			// 0.3 the slide lasts 0.7 seconds, and going from 0.2 to 0.9 gives a speed of 1.0 per
			// second.
			slideLeftTime = totalTime - delay;
			speed = (target - cur) / (slideLeftTime);

            comp.enabled = true;
        }
		//差距小直接设定
		else
		{
			if(delay > 0 || slideLeftTime > 0)
			{
				this.target = targetPercent;
				speed = (target - cur) / (slideLeftTime);
			}
			else
			{
				this.cur = targetPercent;
				this.target = targetPercent;

				comp.fillAmount = targetPercent;
			}
		}
	}

	/// <summary>
	/// Until Init replaces it, this negative value keeps the ratio in SetTarget from ever exceeding
	/// 1, so every call goes to the small-change branch.
	/// </summary>
	private float threshold = -0.1f;

	//初始化
	public void Init(float initPercent, float minDiff)
	{
		this.cur = initPercent;
		this.target = initPercent;
		this.delay = 0;
		this.slideLeftTime = 0;

		threshold = minDiff;

		comp.fillAmount = initPercent;

		is_init = true;
		comp.enabled = false;	//默认设置静态
	}
}
