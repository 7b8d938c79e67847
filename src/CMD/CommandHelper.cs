using UnityEngine;

namespace CMD
{
    /// <summary>
    /// The debug command window that opens on a LAN connection.
    /// </summary>
    public class CommandHelper : MonoBehaviour
    {
        public void DestroyDebugPanel()
        {
            Destroy(gameObject);
        }
    }
}
