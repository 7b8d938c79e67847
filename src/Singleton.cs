/// <summary>
/// One shared instance per type, made on first use. Systems derive from it so that both
/// Singleton&lt;X&gt;.Instance() and X.Instance() reach the same object.
/// </summary>
public class Singleton<T> where T : class, new()
{
    private static T m_instance;

    public static T Instance()
    {
        if (m_instance == null)
        {
            m_instance = new T();
        }
        return m_instance;
    }
}
