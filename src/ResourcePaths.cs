namespace Values
{
    public static class ResourcePaths
    {
        public static class AudioPath
        {
            // Move sounds of spear, bow and cavalry soldiers, by EMILITYPE.
            public static readonly string[] SOLDIER_MOVE_AUDIO = { "Audio/Soldier/Move_Qiang", "Audio/Soldier/Move_Gong", "Audio/Soldier/Move_Qi" };
        }
    }
}
