/// <summary>
/// The graphics quality system, made once the script system is up (GameInit.initSystem); the engine
/// stand-in has no quality settings and nothing in this client reads from it.
/// </summary>
public class QualityManager : Singleton<QualityManager>
{
}
