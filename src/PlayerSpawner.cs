/*
 * Manages one player slot across a match. It holds the slot's score counters and stock lives, and
 * runs a per-frame state machine that turns a connected controller or a bot into a pooled sloth
 * character. Update calls UpdateState, which moves from Inactive through CharReady and Spawning to
 * Spawned, then to WaitingToRespawn or GameOver once the character is gone. Spawning takes the
 * character, a random weapon and a random hoverboard from the EZ pool, links the character back to
 * this spawner, and turns on the AI components only for bots. SetupForMatch, also reached through
 * Reset, sets lives and clears the counters, and the character reports deaths and kills back
 * through AddDeath and AddKill.
 */
using System;
using Rewired;
using UnityEngine;
using HutongGames.PlayMaker;
using DarkTonic.MasterAudio;
using Pathfinding;

public class PlayerSpawner : MonoBehaviour {
    /// <summary>
    /// Seconds between the character's removal and its return to CharReady; added to Time.time when
    /// the Spawned state sees the character gone.
    /// </summary>
    public int myTimeBetweenRespawns = 10;

    public BSPlayer myPlayer;
    public BSTeam myTeam;
    /// <summary>
    /// Looked up on every access, so it follows whatever team myTeam currently holds.
    /// </summary>
    public TeamInfo myTeamInfo {
        get {
            return BattleSlothsMain.Instance.GetTeamInfo(myTeam);
        }
    }

    public FsmColor TeamColor {
        get {
            return myTeamInfo.TeamColor;
        }
    }
    public FsmColor TeamHighlightColor {
        get {
            return myTeamInfo.HighlightColor;
        }
    }

    public GameObject myEntityToSpawn;
    public GameObject myPizzaGoal;
    public GameObject[] weaponPrefabsList;
    public GameObject[] mySkatePrefabsList;

    public string myCharacterName;
    /// <summary>
    /// Time.time after which WaitingToRespawn moves back to CharReady; -1 until the first death.
    /// </summary>
    private float myNextRespawnTime = -1;
    /// <summary>
    /// Counts down once per death only while stock lives are on; the Spawned state sends the slot
    /// to GameOver when it is no longer above zero.
    /// </summary>
    public int myLivesRemaining = -1;

    public int myHatIndex = -1;

    public bool Connected { get; set; }

    /// <summary>
    /// Cleared by AddDeath, which is how UpdateState learns the character has died.
    /// </summary>
    public GameObject MySpawnedEntity;
    public int myPizzaCollected;
    public int myDeaths;
    public int myKills;
    public int myBombPoints;
    public bool MatchIsLive = false;
    private bool myWinner;
    public int mySlicesNeededToWin;
    public Player RewiredPlayer;
    public bool isSlowBot = false;

    public bool IsControllerActive;

    public SlowbotDifficulty difficulty = SlowbotDifficulty.Normal;

    public SpawnerState myState;

    public enum SlowbotDifficulty {
        Easy,
        Normal,
        Hard
    }

    public enum SpawnerState {
        Inactive,
        CharReady,
        Spawning,
        Spawned,
        WaitingToRespawn,
        GameOver
    };

    public int GetPizzaCollected() {
        return myPizzaCollected;
    }

    /// <summary>
    /// Credits slices both to this player and to the team's running total.
    /// </summary>
    public void AddPizza(int aNewPizzaCollection) {
        myPizzaCollected += aNewPizzaCollection;
        myTeamInfo.AddSlices(aNewPizzaCollection);
    }

    public void AddKill(int aKill) {
        myKills += aKill;
    }

    /// <summary>
    /// Example with three stock lives: SetupForMatch sets 3, and deaths take it to 2, 1, then 0, so
    /// the third death leads to GameOver instead of WaitingToRespawn. Without stock, lives stay at
    /// 1 and the slot keeps respawning.
    /// </summary>
    public void AddDeath(int aDeath) {
        myDeaths += aDeath;
        // Dropping the reference here lets the Spawned state notice the death on the next Update,
        // even while the death animation is still playing.
        MySpawnedEntity = null;

        var stockMatchOption = MatchSettings.Instance.GetModeMatchOptionHelper( GameModeOptions.MatchOptions.STOCK );
        if (stockMatchOption != null && stockMatchOption.On) {
            myLivesRemaining--;
        }
    }

    public void AddBombPoint() {
        myBombPoints++;
    }

    void Awake() {
        // Lives remaining is set to some really high number that gets set to correct value at the
        // start of a match. 
        myLivesRemaining = 42;
        
        if (!isSlowBot) {
            // The BSPlayer value doubles as the Rewired player id; bots get no Rewired player
            // here.
            RewiredPlayer = ReInput.players.GetPlayer((int)myPlayer );
        }
    }

    /// <summary>
    /// Returns any live character to the pool before the match counters are rebuilt.
    /// </summary>
    public void Reset() {
        if (MySpawnedEntity != null) {
            EZ_Pooling.EZ_PoolManager.Despawn(MySpawnedEntity.transform);
            MySpawnedEntity = null;
        }
        SetupForMatch();
    }

    /// <summary>
    /// Releases the controller and puts the slot back to Inactive, clearing the bot flag so the
    /// slot waits for a controller again.
    /// </summary>
    public void Eject() {
        Connected = false;
        SystemControllerManager.Instance.Eject(RewiredPlayer);
        IsControllerActive = false;
        this.isSlowBot = false;
        this.myState = SpawnerState.Inactive;
    }

    /// <summary>
    /// With stock on, lives come from the option's current value; otherwise a single life is
    /// enough, since AddDeath never lowers it.
    /// </summary>
    public void SetupForMatch() {
        var stockMatchOption = MatchSettings.Instance.GetModeMatchOptionHelper(GameModeOptions.MatchOptions.STOCK);
        if (stockMatchOption != null && stockMatchOption.On) {
            myLivesRemaining = stockMatchOption.CurrentValue;
        } else {
            myLivesRemaining = 1;   // no stock lives!
        }
        myTeamInfo.Reset();
        myKills = 0;
        myDeaths = 0;
        myPizzaCollected = 0;
        myBombPoints = 0;
        myWinner = false;
    }

    /// <summary>
    /// Clears only slices and bomb points; kills, deaths and lives are left as they are.
    /// </summary>
    public void ResetScore() {
        myPizzaCollected = 0;
        myBombPoints = 0;
    }

    /// <summary>
    /// Requests a spawn from outside; a human slot must already be CharReady, while a bot moves to
    /// Spawning from any state.
    /// </summary>
    public void Spawn() {
        if (myState == SpawnerState.CharReady || isSlowBot) {
            myState = SpawnerState.Spawning;
        }
    }

    public void SetWinner(bool _winner) {
        myWinner = _winner;
    }

    public bool GetWinner() {
        return myWinner;
    }

    public bool IsAlive() {
        // Needs both a character object and the Spawned state; Unity's GameObject test is false
        // once the object is destroyed.
        return MySpawnedEntity && myState == SpawnerState.Spawned;
    }

    /// <summary>
    /// Advances at most one step per frame; states waiting on the game, the match or a timer simply
    /// check again on the next frame.
    /// </summary>
    private void UpdateState() {
        SpawnPoint sp = null;
        SlothController sc = null;

        switch (myState) {
            case SpawnerState.Inactive: // Waiting for player start signal
                // Bots need no controller: during player selection they become ready, and if a
                // match is already running they claim a goal and spawn at once.
                if (isSlowBot) {
                    if (BattleSlothsMain.Instance.gameState == BattleSlothsMain.BSGameState.PLAYERS) {
                        myState = SpawnerState.CharReady;
                    }
                    else if (BattleSlothsMain.Instance.gameState == BattleSlothsMain.BSGameState.MATCH) {
                        SetupSpawn();
                        myState = SpawnerState.Spawning;
                    }
                    break;
                }

                // A human slot counts as active once it owns a mouse or at least one joystick;
                // outside a match it stays Inactive with the flag set.
                if (RewiredPlayer != null) {
                    if (RewiredPlayer.controllers.hasMouse || RewiredPlayer.controllers.joystickCount>0 ) {
                        IsControllerActive = true;
                        if (BattleSlothsMain.Instance.gameState == BattleSlothsMain.BSGameState.MATCH) {
                            SetupSpawn();
                            myState = SpawnerState.Spawning;
                        }
                    }
                }
                break;

            case SpawnerState.CharReady:
                if (RewiredPlayer != null || isSlowBot) {
                    if (BattleSlothsMain.Instance.gameState == BattleSlothsMain.BSGameState.MATCH) {
                        myState = SpawnerState.Spawning;
                    }
                }
                break;

            case SpawnerState.Spawning:
                // Nothing spawns until the match itself is active, so the MATCH game state alone
                // is not enough.
                if (MatchSettings.Instance.CurrentMatchState != MatchSettings.MatchState.Active) {
                    return;
                }
                sp = FindSpawnPoint();
                // Both lookups repeat every frame in this state; the team's spawn point and goal
                // must both exist before the character appears.
                FindPizzaGoal();
                if (sp == null || myPizzaGoal == null) {
                    return; // just go through the state loop again until the spawn point is found
                }
                // Taken from the pool at the team's spawn point, so the object may be a reused
                // character that its OnSpawned resets.
                MySpawnedEntity = EZ_Pooling.EZ_PoolManager.Spawn(myEntityToSpawn.transform, sp.transform.position, Quaternion.identity).gameObject;
                if (MySpawnedEntity) {
                    // The behaviour tree and pathfinding parts steer the character only for bots;
                    // for human slots they are switched off so input drives it.
                    MySpawnedEntity.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().enabled = isSlowBot;
                    MySpawnedEntity.GetComponent<AIPathAgent>().enabled = isSlowBot;
                    MySpawnedEntity.GetComponent<Seeker>().enabled = isSlowBot;

                    // Turns on the spawn point's protector each time a character appears there.
                    sp.spawnProtector.gameObject.SetActive(true);
                    sp.spawnProtector.MakeLive();

                    sc = MySpawnedEntity.GetComponent<SlothController>();
                    // Gives the character its way back to this spawner for deaths, kills, team and
                    // winner checks.
                    sc.mySpawner = this;
                } else {
                    Debug.LogError("PlayerSpawner - could not instantiate entity prefab. Controller " + myPlayer);
                    return;
                }
                if (sc) {
                    WeaponUser wUser = MySpawnedEntity.GetComponent<WeaponUser>();
                    GameObject weapon = null;
                    if (wUser) {
                        // With no weapon prefabs the character goes back to the pool and the state
                        // stays Spawning, so the next frame tries the whole spawn again.
                        if (weaponPrefabsList.Length <= 0) {
                            Debug.LogError("PlayerSpawner - weaponPrefabsList is empty");
                            EZ_Pooling.EZ_PoolManager.Despawn(MySpawnedEntity.transform);

                            return;
                        }
                        // Integer Random.Range excludes the upper bound, so any index from 0 to
                        // Length-1 can be picked.
                        weapon = EZ_Pooling.EZ_PoolManager.Spawn(weaponPrefabsList[UnityEngine.Random.Range(0, weaponPrefabsList.Length)].transform, Vector3.zero, Quaternion.identity).gameObject;
                        if (weapon) {
                            weapon.transform.parent = sc.transform;
                            wUser.EquipWeapon(weapon.GetComponent<WeaponPickup>());
                        } else {
                            Debug.LogError("PlayerSpawner - could not instantiate weapon prefabController " + myPlayer);
                            EZ_Pooling.EZ_PoolManager.Despawn(MySpawnedEntity.transform);
                            return;
                        }
                        wUser.AddReticle();
                    }

                    HoverboardUser hUser = MySpawnedEntity.GetComponent<HoverboardUser>();
                    if (hUser) {
                        // The board sits 0.32 units below the character; its local position is set
                        // again after parenting because the spawn position is given in world
                        // space.
                        GameObject sk = EZ_Pooling.EZ_PoolManager.Spawn(mySkatePrefabsList[UnityEngine.Random.Range(0, mySkatePrefabsList.Length)].transform, new Vector3(0f, -0.32f, 0), Quaternion.identity).gameObject;
                        if (sk) {
                            sk.transform.parent = sc.transform;
                            sk.transform.localPosition = new Vector3(0f, -0.32f, 0f);
                            SpriteRenderer skateSpriteRenderer = sk.GetComponent<SpriteRenderer>();
                            if (skateSpriteRenderer) {
                                skateSpriteRenderer.enabled = false;
                            } else {
                                Debug.LogError("skateSpriteRenderer is null.  Controller " + myPlayer);
                            }
                            hUser.EquipHoverboard(sk);
                        } else {
                            Debug.LogError("PlayerSpawner - could not instantiate hoverboard prefabController " + myPlayer);
                            EZ_Pooling.EZ_PoolManager.Despawn(MySpawnedEntity.transform);
                            EZ_Pooling.EZ_PoolManager.Despawn(weapon.transform);

                            return;
                        }
                    } else {
                        // A character without a HoverboardUser is logged but still finishes
                        // spawning.
                        Debug.LogError("PlayerSpawner - hBoardUser is null");
                    }
                    // Only now does the character get its player id and the slot count as Spawned.
                    sc.myPlayer = myPlayer;
                    myState = SpawnerState.Spawned;
                }
                break;

            case SpawnerState.Spawned:
                if (MySpawnedEntity == null) {
                    // Example: with a 10 second gap and a death seen at Time.time 42.5, the slot
                    // returns to CharReady once time passes 52.5.
                    myNextRespawnTime = Time.time + myTimeBetweenRespawns;
                    if (myLivesRemaining > 0) {
                        myState = SpawnerState.WaitingToRespawn;
                    } else {
                        myState = SpawnerState.GameOver;
                    }
                }
                break;

            case SpawnerState.WaitingToRespawn:
                if (Time.time > myNextRespawnTime) {
                    // From CharReady the next frame moves to Spawning while the game is in MATCH.
                    myState = SpawnerState.CharReady;
                }
                break;

            case SpawnerState.GameOver:
                // Do nothing. Restart after game reset.
                if (!MatchSettings.Instance.GetMatchActive()) {
                    myState = SpawnerState.CharReady;
                }
                break;
        }// end of switch
    }

    public bool IsPlaying() {
        // Any state other than Inactive counts as playing, GameOver included.
        return myState != SpawnerState.Inactive;
    }

    void Update() {
        UpdateState();
    }

    /// <summary>
    /// Returns the first tagged SpawnPoint whose goal belongs to this team; with several matches,
    /// which one comes first is up to the scene query.
    /// </summary>
    private SpawnPoint FindSpawnPoint() {
        GameObject[] spawnPoints = GameObject.FindGameObjectsWithTag("SpawnPoint");
        foreach (GameObject go in spawnPoints) {
            SpawnPoint sp = go.GetComponent<SpawnPoint>();
            if (sp != null) {
                if (sp.GetTeam() == myTeam) {
                    return sp;
                }
            }
        }
        Debug.LogError("Player " + myPlayer + " SpawnPoint not found");
        return null;
    }

    /// <summary>
    /// Finds this team's goal, shows its art and caches it; when none matches, myPizzaGoal keeps
    /// its previous value.
    /// </summary>
    private void FindPizzaGoal() {
        GameObject[] pizzaGoals = GameObject.FindGameObjectsWithTag("PizzaGoal");

        foreach (GameObject go in pizzaGoals) {
            var pizGoal = go.GetComponent<PizzaGoal>();

            if (pizGoal != null) {
                if (pizGoal.team == myTeam) {
                    pizGoal.ShowArt(true);
                    myPizzaGoal = go;
                    return;
                }
            }
        }
        Debug.Log("Player " + myPlayer + " PizzaGoal not found");
    }

    /// <summary>
    /// Makes sure the team has a goal before its first spawn: a goal already on this team is just
    /// shown, otherwise the first goal whose active flag is false is handed to this team.
    /// </summary>
    private void SetupSpawn() {
        GameObject[] pizzaGoals = GameObject.FindGameObjectsWithTag("PizzaGoal");

        foreach (GameObject go in pizzaGoals) {
            var pizGoal = go.GetComponent<PizzaGoal>();

            if (pizGoal != null) {
                if (pizGoal.team == myTeam) {
                    pizGoal.ShowArt(true);
                    return;
                }
            }
        }

        // Because SpawnPoint reads its team from its goal, claiming a goal here also hands this
        // team any spawn point linked to that goal.
        foreach (GameObject go in pizzaGoals) {
            var pizGoal = go.GetComponent<PizzaGoal>();

            if (pizGoal != null && !pizGoal.active) {
                pizGoal.team = myTeam;
                pizGoal.ShowArt(true);
                return;
            }
        }
    }

    public void NukeScore() {
        myTeamInfo.Nuke();
        // Halves bomb points rounding up: 5 becomes 3, 1 stays 1, 0 stays 0.
        myBombPoints = Mathf.CeilToInt(myBombPoints / 2.0f);
    }

    /// <summary>
    /// Only bots change difficulty; the order is Easy, Normal, Hard, then back to Easy.
    /// </summary>
    public void CycleCPUDifficulty() {
        if (!isSlowBot) {
            return;
        }

        int next = (int)difficulty + 1;
        if (next > (int)SlowbotDifficulty.Hard) {
            next = (int)SlowbotDifficulty.Easy;
        }

        difficulty = (SlowbotDifficulty)next;
    }
}
