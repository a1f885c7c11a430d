/*
 * Maps an experience total to a level using ascending thresholds and tells how much more XP the
 * next level needs.
 */
namespace RalreRel.Helpers
{
    public static class XpHelper
    {
        private static readonly int[] XpNeededForLevel = new[] { 60, 150, 270, 420, 600, 810, 1050, 1320, 1680, 2100, 3000 };
        private const int MaxUserLevel = 11;

        public static int GetLevelForXp(int parXp)
        {
            int index = 0;
            
            // Counts the thresholds at or below the XP and stops at the first one above it: 59
            // gives level 0, 60 gives 1, 1000 gives 6, and 3000 or more gives 11.
            foreach(int xpForLevel in XpNeededForLevel)
            {
                if(parXp<xpForLevel)
                {
                    break;
                }
                index++;
            }

            return index;
        }

        public static int GetNbXpNeededToReachNextLevel(int parXp)
        {
            int currentLevel=GetLevelForXp(parXp);
            
            if(currentLevel == MaxUserLevel)
            {
                return -1;
            }

            // The entry at index currentLevel is the next threshold, for example 1000 XP needs
            // 1050 - 1000 = 50; the level-11 check above returns -1 before the index could pass
            // the end of the array.
            return XpNeededForLevel[currentLevel] - parXp;
        }
    }
}
