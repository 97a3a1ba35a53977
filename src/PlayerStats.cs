/*
 * Accumulates one player's play record: counts of sessions, wins, losses and several kinds of
 * crash, plus level time and play time. Every value is private and changes only through its Add
 * method. Each counter method adds exactly one, and each time method adds the given difference.
 * The ten-argument constructor sets all values at once, in parameter order.
 */
using UnityEngine;

public class PlayerStats
{
	#region Fields
	private int sessionCount = 0;
    private float levelTime = 0;
    private float playTime = 0;

    // boolean for checking if the playtime is added for the current game
    public bool PlayTimeAdded = false;
	
    private int wins = 0;
    private int loses = 0;
    private int wallVictims = 0;
    private int kamikazeCrashs = 0;
    private int suicide = 0;
    private int shotSelf = 0;
    private int noRespectCrashs = 0;
    #endregion

    #region Constructors
    public PlayerStats()
    {
    }

    /// <summary>
    /// PlayTimeAdded is not among the parameters, so it starts false here as well.
    /// </summary>
    public PlayerStats(int sessionCount, float levelTime, float playTime, int wins, int loses, int wallVictims,
                       int kamikazeCrashs, int suicide, int shotSelf, int noRespectCrashs)
    {
        this.sessionCount = sessionCount;
        this.levelTime = levelTime;
        this.playTime = playTime;
        this.wins = wins;
        this.loses = loses;
        this.wallVictims = wallVictims;
        this.kamikazeCrashs = kamikazeCrashs;
        this.suicide = suicide;
        this.shotSelf = shotSelf;
        this.noRespectCrashs = noRespectCrashs;
    }
    #endregion

    #region Properties
    public int SessionCount
    {
        get
        {
            return sessionCount;
        }
    }

    public void AddSession()
    {
        sessionCount++;
    }

    public float LevelTime
    {
        get
        {
            return levelTime;
        }
    }

    public void AddLevelTime(float diff)
    {
        // Each call adds its difference with no once-per-game guard, unlike AddPlayTime.
        levelTime += diff;
    }

    public float PlayTime
    {
        get
        {
            return playTime;
        }
    }

    public void AddPlayTime(float diff)
    {
        // Only the first call while PlayTimeAdded is false adds time: AddPlayTime(60) then
        // AddPlayTime(30) leaves playTime 60 higher, not 90. The flag stays set until some caller
        // clears it, so it must be reset before further play time can count.
        if (!PlayTimeAdded)
            playTime += diff;
        PlayTimeAdded = true;
    }

    public int Wins
    {
        get
        {
            return wins;
        }
    }

    public void AddWin()
    {
        wins++;
    }

    public int Loses
    {
        get
        {
            return loses;
        }
    }

    public void AddLose()
    {
        loses++;
    }

    public int WallVictims
    {
        get
        {
            return wallVictims;
        }
    }

    public void AddWallVictim()
    {
        wallVictims++;
    }

    public int KamikazeCrashs
    {
        get
        {
            return kamikazeCrashs;
        }
    }

    public void AddKamikazeCrash()
    {
        kamikazeCrashs++;
    }

    public int SuicideCount
    {
        get
        {
            return suicide;
        }
    }

    public void AddSuicide()
    {
        suicide++;
    }

    public int ShotSelf
    {
        get
        {
            return shotSelf;
        }
    }

    public void AddShotSelf()
    {
        shotSelf++;
    }

    public int NoRespectCrashs
    {
        get
        {
            return noRespectCrashs;
        }
    }

    public void AddNoRespectCrash()
    {
        noRespectCrashs++;
    }
    #endregion
}
