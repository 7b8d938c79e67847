// Stand-in for NGUI's widgets: nothing is drawn; each keeps its state (colour, greyed, text, fill).
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    [field: SerializeField] public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

    // The client's own addition to NGUI: the widget is drawn greyed out.
    public bool Greyed;
}

public class UILabel : UIWidget
{
    [field: SerializeField] public string text { get; set; } = "";
}

public class UIBasicSprite : UIWidget
{
    [SerializeField] float mFillAmount = 1f;

    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
}

public class UITexture : UIBasicSprite
{
    [field: SerializeField] public Texture mainTexture { get; set; }

    [field: SerializeField] public Shader shader { get; set; }
}
