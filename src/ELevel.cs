/// <summary>
/// The scenes Game.LoadScene loads.
/// </summary>
public enum ELevel
{
    LVL_Start,
    LVL_Battle,
}
