/// <summary>
/// The debug output system, made once the script system is up (GameInit.initSystem). Whether log
/// lines are written is switched by Game.StartLog / Game.EndLog.
/// </summary>
public class DebugOutput : Singleton<DebugOutput>
{
}
