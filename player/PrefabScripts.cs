using UnityEngine;

/// <summary>
/// The server list window: one button a server of GetRealServerList; a pick selects it and closes.
/// </summary>
public class UISelectServer : MonoBehaviour
{
    public Transform m_kGrid;
    public GameObject m_kItem;

    void OnEnable()
    {
        for (int i = m_kGrid.childCount - 1; i >= 0; i--)
        {
            Destroy(m_kGrid.GetChild(i).gameObject);
        }
        foreach (OneServerInfo info in Singleton<SYSServerSystem>.Instance().GetRealServerList())
        {
            GameObject item = (GameObject)Instantiate(m_kItem);
            item.name = "Server" + info.id;
            item.transform.parent = m_kGrid;
            item.SetActive(true);
            item.GetComponentInChildren<UILabel>().text = info.name + (info.state == 2 ? " (maintenance)" : "");
            int id = info.id;
            UIEventListener.Get(item).onClick = go => Pick(id);
        }
    }

    void Pick(int id)
    {
        Singleton<SYSServerSystem>.Instance().SelectServerID = id;
        MessageHelper.Broadcast(MessageName.MN_SELECT_SERVER);
        gameObject.SetActive(false);
    }
}

/// <summary>
/// A close button: a click hides its window.
/// </summary>
public class UIClose : MonoBehaviour
{
    public GameObject m_kWindow;

    void OnClick()
    {
        m_kWindow.SetActive(false);
    }
}
