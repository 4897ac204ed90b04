/*
 * Shows one team's goal: its sprite, team color, a score text and a shader fill meter of progress
 * toward the mode's target. Start maps the player to an active team by index and hides goals
 * without one. While active, Update calls ShowArt every frame, which reloads the score for the
 * current game mode and lets UpdatePoints animate drops over _lerpDuration seconds. Update then
 * shows the go-here arrow when the mode calls for it. The Show methods restart the GotPoints
 * pop-up animation; with _playmakerOverride set, team styling, score updates and pop-ups are
 * skipped.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class PizzaGoal : PoolSpawned {
    [SerializeField]
    GameObject _goHereObject;
    
    CircleCollider2D _circleCollider2D;
    SpriteRenderer _spriteRenderer;

    GameObject _gotPoints;
    [SerializeField]
    Text scoreTxt;
    [SerializeField]
    bool _playmakerOverride;

    float _targetPoints;
    float _targetDisplayPoints;
    [SerializeField]
    float _lerpDuration = 4;
    float _points;
    bool _showSliceMeter;
    bool _showNukeFeedback;
    [System.NonSerialized]
    public BSTeam team = BSTeam.NoTeam;
    public BSPlayer player;

    const string ShaderSlices = "_Slices";

    public bool active = true;

    bool _isLerping;
    float _lerpStartTime;
    float _lerpStartValue; 

    /// <summary>
    /// Looked up from BattleSlothsMain on every access, so it always follows the current team
    /// value.
    /// </summary>
    public TeamInfo myTeamInfo { get { return BattleSlothsMain.Instance.GetTeamInfo(team); } }

    void Awake () 
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _circleCollider2D = GetComponent<CircleCollider2D>();
        // The child objects GoArrow and GotPoints must exist under this transform.
        _goHereObject = transform.FindChild("GoArrow").gameObject;
        _gotPoints = transform.FindChild("GotPoints").gameObject;
        _gotPoints.SetActive(false);

        if (_goHereObject == null)
        {
            Debug.LogError("GoArrow not found");
        }
    }

    void Start () 
    {
        var teams = BattleSlothsMain.Instance.GetActiveTeams();

        // The player's hash code is used as an index into the active teams: with two teams, values
        // 0 and 1 get a team and 2 hides the goal.
        if(player.GetHashCode() < teams.Count)
        {
            team = teams[player.GetHashCode()];
            ShowArt(true);
        }
        else
        {
            ShowArt(false);
        }
    }

    public void ShowArt(bool showArt) 
    {
        active = showArt;

        // do art toggling
        if (active) 
        {
            // do updating of info
            _spriteRenderer.sprite = myTeamInfo.PizzaGoalSprite;

            // Everything in this block, including score and meter updates, is skipped when
            // _playmakerOverride is set; the sprite is still replaced.
            if (!_playmakerOverride)
            {
                // set info stuff....
                _spriteRenderer.material.SetColor("_Color", myTeamInfo.TeamColor);

                // Defaults are no meter and nuke pop-ups on. A mode not listed here keeps the
                // previous _points and _targetPoints.
                _showSliceMeter = false;
                _showNukeFeedback = true;
                MatchOptionHelper option;
                switch (MatchSettings.Instance.CurrentGameMode)
                {
                    case MatchSettings.GameMode.SliceHunt:
                    case MatchSettings.GameMode.TimedSliceHunt:
                    case MatchSettings.GameMode.Goldenslice:
                    case MatchSettings.GameMode.TimedGoldenSlice:
                        var slices = MatchSettings.Instance.GetModeMatchOptionHelper(GameModeOptions.MatchOptions.TARGETSLICES);
                        if (slices != null && slices.On)
                        {
                            _showSliceMeter = true;
                            _targetPoints = slices.CurrentValue;
                        }
                        _points = myTeamInfo.Slices;
                        break;
                    case MatchSettings.GameMode.LastSlothStanding:
                        option = MatchSettings.Instance.GetModeMatchOptionHelper(GameModeOptions.MatchOptions.STOCK);
                        if (option != null && option.On)
                        {
                            // In stock mode a drop in lives still counts down, but without the
                            // NUKED pop-up. With stock off, points and target stay as they were
                            // before.
                            _showNukeFeedback = false;
                            _showSliceMeter = true;
                            _points = myTeamInfo.Lives;
                            _targetPoints = option.CurrentValue;
                        }
                        break;
                    case MatchSettings.GameMode.SlothHunt:
                    case MatchSettings.GameMode.TimedSlothHunt:
                        option = MatchSettings.Instance.GetModeMatchOptionHelper(GameModeOptions.MatchOptions.KILLS);
                        if (option != null && option.On)
                        {
                            _showSliceMeter = true;
                            _targetPoints = option.CurrentValue;
                        }
                        _points = myTeamInfo.Kills;
                        break;
                    default:
                        break;
                }

                UpdateGoal();
            }           
        } 
        else 
        {
             scoreTxt.text = string.Empty;
        }

        if (_spriteRenderer) 
        {
            _spriteRenderer.enabled = showArt;
        }

        if (_circleCollider2D) 
        {
            _circleCollider2D.enabled = showArt;
        }

    }

    void UpdateGoal() {
        UpdatePoints();
        if (_showSliceMeter)
        {
            // Fill is the displayed score over the target; for example, 3 of 10 slices gives 0.3.
            // Without a meter the fill stays full.
            _spriteRenderer.material.SetFloat(ShaderSlices, _targetDisplayPoints / _targetPoints);
        }
        else
        {
            _spriteRenderer.material.SetFloat(ShaderSlices, 1);
        }
    }

    void UpdatePoints()
    {
        if (_isLerping == false)
        {
            // Only a drop is animated and announced: a display of 12 with points of 7 gives a red
            // countdown and "NUKED -5PTS". A rise, or no change, is shown at once.
            if (_points < _targetDisplayPoints)
            {
                _lerpStartTime = Time.time;
                _lerpStartValue = _targetDisplayPoints;
                _isLerping = true;
                scoreTxt.color = Color.red;
                if (_showNukeFeedback)
                {
                    // The lost amount is truncated, so a drop from 12.5 to 7 reports 5.
                    ShowNukeHit((int)(_targetDisplayPoints - _points));
                }
            }
            else
            {
                _targetDisplayPoints = _points;
                scoreTxt.text = ((int)_targetDisplayPoints).ToString();
            }
        }
        else
        {
            float _lerpTimer = Time.time - _lerpStartTime;
            // Each frame moves the display from where it currently is toward _points by elapsed
            // over duration, so it closes in faster than a straight line. Once elapsed passes the
            // duration, the factor clamps to 1 and the display equals _points. It also follows a
            // new _points if the score changes mid-animation.
            _targetDisplayPoints = Mathf.Lerp(_targetDisplayPoints, _points, _lerpTimer / _lerpDuration);
            scoreTxt.text = Mathf.CeilToInt(_targetDisplayPoints).ToString();
            if (_lerpTimer > _lerpDuration)
            {
                // The next call then takes the non-lerp branch and either snaps to _points or
                // starts a new drop.
                _isLerping = false;
                scoreTxt.color = Color.white;
            }
        }
    }

    void Update() {
        if (!active) {
            HideGoHere();
        } else {
            // Re-running ShowArt every frame is what refreshes the score, the meter and the lerp.
            ShowArt(true);

            switch (MatchSettings.Instance.CurrentGameMode) {
                case MatchSettings.GameMode.SliceHunt:
                case MatchSettings.GameMode.TimedSliceHunt:
                case MatchSettings.GameMode.Goldenslice:
                case MatchSettings.GameMode.TimedGoldenSlice:
                    // do team following slices stuff here
                    if (BattleSlothsMain.Instance.GetTeamFollowingSlices(team) > 0) {
                        ShowGoHere(team, "BRING SLICE");
                    } else {
                        HideGoHere();
                    }
                    break;
                case MatchSettings.GameMode.Colabomb:
                    var bombTeam = BattleSlothsMain.Instance.ColaBombCheck(team);
                    if(bombTeam != BSTeam.NoTeam) {
                    ShowGoHere(bombTeam, "BRING BOMB");
                    }else {
                        HideGoHere();
                    }
                    break;
                default:
                    HideGoHere();
                    break;
            }
        }
    }

    void ShowGoHere(BSTeam team, string message) {
        _goHereObject.SetActive(true);

        // for now, set the color to the team color
        _goHereObject.GetComponent<SpriteRenderer>().color = myTeamInfo.TeamColor;

        _goHereObject.GetComponentInChildren<Text>().text = message;
        _goHereObject.GetComponentInChildren<Text>().color = myTeamInfo.TeamColor;
    }

    void HideGoHere() {
        _goHereObject.SetActive(false);
    }

    public void ShowRecievedPoints(int points) {
        if (!_playmakerOverride)
        {
            // Unlike the bomb and nuke pop-ups, this one also refreshes the goal art first.
            ShowArt(true);

            _gotPoints.SetActive(true);
            _gotPoints.GetComponentInChildren<Text>().text = "+" + points.ToString() + " PTS";
            _gotPoints.GetComponentInChildren<Text>().color = Color.yellow;

            // POKE the item, so if it is just sitting on screen the animation will start
            _gotPoints.GetComponent<Animator>().Play("GotPoints", -1, 0);
        }
    }

    public void ShowBombHit()
    {
        if (!_playmakerOverride)
        {

            _gotPoints.SetActive(true);
            _gotPoints.GetComponentInChildren<Text>().text = "BOMBED!";
            _gotPoints.GetComponentInChildren<Text>().color = Color.red;

            // POKE the item, so if it is just sitting on screen the animation will start
            _gotPoints.GetComponent<Animator>().Play("GotPoints", -1, 0);
        }
    }

    /// <summary>
    /// Reached from ShowArt through UpdatePoints when a score drop begins, with the lost amount.
    /// </summary>
    public void ShowNukeHit(int nukedPoints)
    {
        if (!_playmakerOverride)
        {
            _gotPoints.SetActive(true);
            _gotPoints.GetComponentInChildren<Text>().text = "NUKED -" + nukedPoints.ToString() + "PTS";
            _gotPoints.GetComponentInChildren<Text>().color = Color.red;

            // POKE the item, so if it is just sitting on screen the animation will start
            _gotPoints.GetComponent<Animator>().Play("GotPoints", -1, 0);
        }
    }
}
