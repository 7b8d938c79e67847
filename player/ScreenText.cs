/*
 * Builds a text dump of the screen. It goes through the MonoBehaviours Unity finds, which are
 * those on active objects, and keeps only the ones the private Describe recognises. Each kept one
 * becomes a line of its transform path, two spaces, and its kind with its state.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// What the screen shows: each active widget by its object path, with the label's text, the
/// texture's name, the slider's value and the toggle's state.
/// </summary>
public static class ScreenText
{
    public static string Describe()
    {
        var text = new StringBuilder();
        foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
        {
            string what = Describe(mb);
            if (what != null)
            {
                text.Append(Path(mb.transform)).Append("  ").Append(what).Append('\n');
            }
        }
        return text.ToString();
    }

    static string Describe(MonoBehaviour mb)
    {
        UIWidget widget = mb as UIWidget;
        // Only widgets get a state suffix. For example, a greyed label with a disabled collider
        // prints as `label "OK" greyed locked`.
        string state = widget == null ? "" : (widget.Greyed ? " greyed" : "") + (mb.GetComponent<Collider>() != null && !mb.GetComponent<Collider>().enabled ? " locked" : "");
        if (mb is UILabel label)
        {
            // Newlines are escaped so each component stays on one output line.
            return "label \"" + label.text.Replace("\n", "\\n") + "\"" + state;
        }
        if (mb is UITexture texture)
        {
            return "texture " + (texture.mainTexture != null ? texture.mainTexture.name : "-") + state;
        }
        // Labels and textures are tested first, so any other widget is reported as a sprite.
        if (widget != null)
        {
            return "sprite" + state;
        }
        if (mb is UISlider slider)
        {
            return "slider " + slider.value.ToString("0.00");
        }
        if (mb is UIToggle toggle)
        {
            return "toggle " + (toggle.value ? "on" : "off");
        }
        return null;
    }

    static string Path(Transform t)
    {
        // For example, Grid under UI_Select_Server gives "UI_Select_Server/Grid".
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
