/*
 * Keeps one persistent game object that owns the player spawners, team info and menu prefabs, and
 * answers match questions by scanning myPlayerSpawners. Game modes call its team queries to decide
 * winners, then flag winners through SetWinningTeam and end the match through SetMatchover. The
 * _matchOver flag is cleared again by StartMatch, LoadScene and LoadMainMenu. LoadLevel stores the
 * chosen level so that Rematch can reset the spawners and reload the same scene. Every frame it
 * pushes the saved volume options into the audio mixer.
 */
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using EZ_Pooling;
using DarkTonic.MasterAudio;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

public class BattleSlothsMain : MonoBehaviour {
    public enum BSGameState {
        MAIN = 0,
        MATCH = 1,
        AAR = 2,
        PLAYERS = 3
    }

    public enum BSGameMenu {
        SplashScreen = 0,
        CharacterSelect = 1,
        LevelSelect = 2,
        Options = 3,
        Credits = 4
    }

    // Properties
    public static BattleSlothsMain Instance;
    /// <summary>
    /// Only SetState writes this here.
    /// </summary>
    public BattleSlothsMain.BSGameState gameState;

    public PlayerSpawner[] myPlayerSpawners;
    public GameObject[] myHatsArray;
    public string[] ffaLevelNames;

    public float startMatchTime;

    public GameObject loadingScreen;

    // For Menu
    private BSGameMenu _CurrentMenu;
    // Store the GameObjects that we will preload and spawn as the menu changes
    [SerializeField]
    private GameObject[] _MenuGameObjects;
    // Currently spawned Menu object
    private GameObject _CurrentMenuObject;
    private string levelLoad;

   
    [SerializeField]
    private TeamInfo[] _teamInfos;

    [SerializeField]
    private AudioMixer _masterMixer;

    private bool _matchOver;
    private string _levelStr;

    private void Awake() {
        // Loading runs before the duplicate check, so a second copy also loads saved data before
        // it is destroyed.
        SaveLoad.Load();

        // we should delete this object if there is already an instance of this running, to guarantee it's a singleton.
        if (Instance != null) {
            // DestroyImmediate removes the copy in the same frame, and the early return keeps
            // Instance pointing at the first object.
            DestroyImmediate(this.gameObject);
            return;
        }
        // I guess make this the only instance.
        Instance = this;
        // Don't destroy it
        DontDestroyOnLoad(this);
        
    }
    
    void Update()
    {
        // Volumes are pushed every frame, so a change to SaveLoad.Options takes effect without any
        // other call.
        UpdateMixers();
    }

    public void SetState(BSGameState state) {
        this.gameState = state;
    }

    public void SetupMain() {
        foreach(PlayerSpawner rPlayerSpawner in myPlayerSpawners) {
            rPlayerSpawner.Reset();
        }
    }

    /// <summary>
    /// Returns a spawner only when exactly one playing spawner still has lives. For example, if A
    /// has 2 lives, B has 0 and C has 1, A is picked, then C clears it and the result is null. No
    /// survivors also gives null.
    /// </summary>
    public PlayerSpawner GetLastSlothStanding() {
        PlayerSpawner lastSloth = null;
        foreach (PlayerSpawner p in myPlayerSpawners) {
            if (p.IsPlaying() && p.myLivesRemaining > 0) {
                if (lastSloth == null) {
                    lastSloth = p;
                } else {
                    lastSloth = null;
                    break;
                }                
            }
        }
        return lastSloth;
    }

    public BSTeam GetLastTeamStanding () {
        BSTeam lastTeam = BSTeam.NoTeam;
        // Walks the numeric enum values from TeamRed up to TeamYellow. It returns NoTeam when no
        // team has lives or when two or more do.
        for (int e = BSTeam.TeamRed.GetHashCode(); e <= BSTeam.TeamYellow.GetHashCode(); e++) {
            BSTeam team = (BSTeam)e;

            if (GetTeamLives(team) > 0) {

                if (lastTeam == BSTeam.NoTeam) {
                    lastTeam = team;
                }
                else {
                    lastTeam = BSTeam.NoTeam;
                    break;
                }
            }
        }
        return lastTeam;
    }

    public void StartMatch() {
        _matchOver = false;
        foreach(PlayerSpawner p in myPlayerSpawners) {
            p.SetupForMatch();
        }

    }

    /// <summary>
    /// Returns the Slices of the first playing member's TeamInfo without adding across members,
    /// unlike kills and bomb points. A team with no playing member gives 0.
    /// </summary>
    public int GetTeamSlices(BSTeam team) {
        foreach (PlayerSpawner p in myPlayerSpawners) {
            if (p.IsPlaying() && p.myTeam == team) {
                return p.myTeamInfo.Slices;
            }
        }
        return 0;
    }

    public int GetTeamKills(BSTeam team) {
        int kills = 0;
        foreach (PlayerSpawner p in myPlayerSpawners) {
            // This tests isActiveAndEnabled rather than IsPlaying, so any active spawner on the
            // team adds its kills.
            if (p.isActiveAndEnabled && p.myTeam == team) {
                kills += p.myKills;
            }
        }
        return kills;
    }

    public int GetTeamBombPoints(BSTeam team) {
        int bombPoints = 0;
        foreach (PlayerSpawner p in myPlayerSpawners) {
            if (p.IsPlaying() && p.myTeam == team) {
                bombPoints += p.myBombPoints;
            }
        }
        return bombPoints;
    }

    public int GetTeamLives(BSTeam team) {
        int lives = 0;
        foreach (PlayerSpawner p in myPlayerSpawners) {
            if (p.IsPlaying() && p.myTeam == team) {
                lives += p.myLivesRemaining;
            }
        }
        return lives;
    }

    /// <summary>
    /// Flags every playing member of the team and leaves other spawners' winner flags as they are.
    /// </summary>
    public void SetWinningTeam(BSTeam team) {
        foreach (PlayerSpawner p in myPlayerSpawners) {
            if (p.IsPlaying() && p.myTeam == team) {
                p.SetWinner(true);
            }
        }
    }

    public PlayerSpawner GetPlayerSpawner(BSPlayer player) {
        foreach (PlayerSpawner p in myPlayerSpawners) {
            if (p.myPlayer == player) {
                return p;
            }
        }
        return null;
    }

    public List<BSTeam> GetActiveTeams() {
        List<BSTeam> activeTeams = new List<BSTeam>();
        foreach(PlayerSpawner p in myPlayerSpawners) {
            // Each team is added once, in the order of its first playing spawner.
            if(p.IsPlaying() && !activeTeams.Contains(p.myTeam)) {
                activeTeams.Add(p.myTeam);
            }
        }
        return activeTeams;
    }

    public void ResetAllScores() {
        foreach (PlayerSpawner p in myPlayerSpawners) {
            p.ResetScore();
        }
    }

    public void LoadScene(string level) {
        _matchOver = false;
        // levelLoad must be set before the coroutine starts, because the coroutine reads it.
        levelLoad = level;
        StartCoroutine(LoadSceneSync());
    }

    public string GetWinningTeamString() {
        foreach (PlayerSpawner p in myPlayerSpawners) {
            // The first spawner flagged as winner supplies the team name.
            if (p.GetWinner()) {
                return GetTeamInfo(p.myTeam).TeamName; 
            }
        }
        return "No One";
      
    }
    /// <summary>
    /// Shows the loading screen, yields until the asynchronous load finishes, then hides the screen
    /// again.
    /// </summary>
    IEnumerator LoadSceneSync() {
        _matchOver = false;
        loadingScreen.active = true;

        AsyncOperation async = SceneManager.LoadSceneAsync(levelLoad);
        yield return async;

        loadingScreen.active = false;
    }

    public int GetTeamFollowingSlices (BSTeam team) {
        int slices = 0;
        foreach (PlayerSpawner p in myPlayerSpawners) {
            if (p.IsAlive() && p.myTeam == team) {
                // Adds the slices trailing each living team member's collector, read through the
                // SlothController on its spawned entity.
                slices+= p.MySpawnedEntity.GetComponent<SlothController>().MyPizzaCollector.GetNumFollowingSlices();
            }
        }
        return slices;
    }

    public BSTeam ColaBombCheck (BSTeam team) {
        // Only the first ColaBombComponent found in the scene is checked.
        ColaBombComponent cBomb = FindObjectOfType<ColaBombComponent>();

        // Returns the carrier's team only when the bomb is spawned, primed and held by a member of
        // a team other than the one passed in. Otherwise it returns NoTeam.
        if(cBomb && cBomb.spawned && cBomb.IsPrimed() && cBomb.currentOwner != null) {
            PlayerSpawner p = cBomb.currentOwner.GetComponent<SlothController>().mySpawner;
            if (p.myTeam != team) {
                return p.myTeam;
            }
        }
        return BSTeam.NoTeam;
    }

    public string GetLevelLoad() {
        return levelLoad;
    }

    public BSTeam GetWinningTeam() {
        foreach (PlayerSpawner p in myPlayerSpawners) {
            if (p.GetWinner()) {
                return p.myTeam;
            }
        }
        return BSTeam.NoTeam;
    }

    /* ======================================
     * Bunch of helper functions for Menus
     * 
     * */
    public void SetMenu(BSGameMenu gameMenu) {
        _CurrentMenu = gameMenu;
    }

    public void LoadMainMenu()
    {
        _matchOver = false;
        LoadMenu(_CurrentMenu);

    }

    public void LoadMenu(BSGameMenu menu)
    {
        if (_CurrentMenuObject != null)
            Destroy(_CurrentMenuObject);

        // The menu's enum value indexes _MenuGameObjects, so the array order must follow
        // BSGameMenu. Destroying the old object first keeps only one menu alive.
        _CurrentMenuObject = Instantiate(_MenuGameObjects[menu.GetHashCode()]);
    }

    public TeamInfo GetTeamInfo(BSPlayer player) {
        // The player's enum value indexes myPlayerSpawners, so the spawner order must follow
        // BSPlayer.
        return GetTeamInfo(myPlayerSpawners [player.GetHashCode()].myTeam);
    }

    public TeamInfo GetTeamInfo(BSTeam team) {
        // The team's enum value indexes _teamInfos, so that array must follow BSTeam order.
        return _teamInfos[team.GetHashCode()];
    }

    public void NukeScores() {
        foreach (PlayerSpawner p in myPlayerSpawners) {
            p.NukeScore();
        }
    }
    public void UpdateMixers()
    {
        if (_masterMixer != null)
        {
            // Sets the mixer's exposed "musicVol" and "sfxVol" parameters from the saved options.
            _masterMixer.SetFloat("musicVol", SaveLoad.Options.MusicVolume);
            _masterMixer.SetFloat("sfxVol", SaveLoad.Options.SFXVolume);
        }
    }

    public bool IsMatchOver()
    {
        return _matchOver;
    }

    public void SetMatchover(bool b)
    {
        _matchOver = b;
    }

    public void LoadLevel(string mySelectedLevel)
    {

        // Remembered so that Rematch can reload the same level.
        _levelStr = mySelectedLevel;
        LoadScene(_levelStr);
    }

    public void Rematch() {
        // Spawners are set up for a new match before the same scene is loaded again.
        StartMatch();
        LoadScene(_levelStr);
    }
}
