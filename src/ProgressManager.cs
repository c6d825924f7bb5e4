/*
 * Stores the highest unlocked level number in PlayerPrefs under one key; completing a level at or
 * above that number unlocks the next one.
 */
using UnityEngine;

public static class ProgressManager
{
    private const string LevelKey = "UnlockedLevel";

    public static int GetUnlockedLevel()
    {
        // With no saved value, level 1 counts as unlocked.
        return PlayerPrefs.GetInt(LevelKey, 1);
    }

    public static void UnlockNextLevel(int levelJustCompleted)
    {
        int unlockedLevel = GetUnlockedLevel();

        // Replaying an earlier level never lowers progress. With 3 saved, completing 2 changes
        // nothing, while completing 3 saves 4.
        if (levelJustCompleted >= unlockedLevel)
        {
            PlayerPrefs.SetInt(LevelKey, levelJustCompleted + 1);
            PlayerPrefs.Save();
        }
    }
    public static void ResetProgress()
    {
        PlayerPrefs.DeleteKey(LevelKey);
    }
}
