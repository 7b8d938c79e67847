using UnityEngine;

/// <summary>
/// The announcement window: the text the announcement server sent, else the default content.
/// </summary>
public class UIAnnouncement : MonoBehaviour
{
    public UILabel m_kLblTitle;
    public UILabel m_kLblContent;

    string m_sDefaultContent = string.Empty;

    public void SetDefaultContent(string title, string content)
    {
        m_kLblTitle.text = title;
        m_sDefaultContent = content;
        Refresh();
    }

    // The announcement may arrive after the window was made, so each opening shows the latest.
    void OnEnable()
    {
        Refresh();
    }

    void Refresh()
    {
        string content = Singleton<SYSServerSystem>.Instance().AnnouncementContent;
        m_kLblContent.text = string.IsNullOrEmpty(content) ? m_sDefaultContent : content;
    }
}
