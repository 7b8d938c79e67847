/*
 * Keeps each militype's attack settings per prefab, as an object array in the same order as the
 * parameters that follow prefab. Adding the same prefab again replaces the earlier entry.
 */
using System.Collections.Generic;

namespace Battle
{
    public static class BattleFormationManager
    {
        // The militype configs of the battle's CSV, by prefab.
        public static Dictionary<string, object[]> s_militypes = new Dictionary<string, object[]>();

        public static void AddMilitypeInfo(string prefab, string effectAttack, string daoguang, float daoguangHeight,
            float offsetxFrontQi, float offsetxBack, bool offsetxBackReverse, bool offsetxFrontQiReverse,
            string posEffect, string hitEffect, int splatter, bool attackScale)
        {
            // For example, index 0 holds effectAttack, index 2 daoguangHeight and index 9
            // splatter.
            s_militypes[prefab] = new object[] { effectAttack, daoguang, daoguangHeight, offsetxFrontQi, offsetxBack,
                offsetxBackReverse, offsetxFrontQiReverse, posEffect, hitEffect, splatter, attackScale };
        }
    }
}
