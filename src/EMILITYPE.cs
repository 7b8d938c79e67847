// Soldier type, as the battle's Lua passes it.
public enum EMILITYPE
{
    MT_QIANG,
    MT_GONG,
    MT_QI
}
