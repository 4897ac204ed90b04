/*
 * Holds a team's inspector settings and exposes them as read-only properties and, after Awake, as
 * PlayMaker Fsm variables. It also keeps the team's pizza slice counts. Kills, Lives and
 * BombPoints are not stored here but read from BattleSlothsMain.Instance on each access. Nuke
 * moves half of the current slices into a separate nuked count.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class TeamInfo : MonoBehaviour {
	[SerializeField]
	private BSTeam _team;
	[SerializeField]
	private string _teamName;
	[SerializeField]
	private Color _color;
	[SerializeField]
	private Color _highlightColor;

	[SerializeField]
	private Sprite _pizzaGoal;
	[SerializeField]
	private TrailRenderer _teamHoverboardTrail;
	[SerializeField]
	private GameObject _teamSliceDropPrefab;
	[SerializeField]
	private Texture2D _wallPaper;
	[SerializeField]
	private Sprite _cornerIcon;

	/// <summary>
	/// These Fsm copies are built in Awake; they are not serialized and are unset before Awake
	/// runs.
	/// </summary>
	[System.NonSerialized]
	[ObjectType(typeof(BSTeam))]
	public FsmEnum FTeamEnum;
	[System.NonSerialized]
	public FsmString FTeamName;
	[System.NonSerialized]
	public FsmColor FColorPlaymakerTeam;
	[System.NonSerialized]
	public FsmColor FColorPlaymakerTeamHighlight;
	[System.NonSerialized]
	public FsmTexture FPizzaGoalTexture;
	[System.NonSerialized]
	public FsmGameObject FTeamHoverboardTrail;
	[System.NonSerialized]
	public FsmGameObject FTeamSliceDropPrefab;
	[System.NonSerialized]
	public FsmTexture FwallPaper;

	private int _currentSlices = 0;
	private int _nukedSlices = 0;

	private void Awake()
	{
		// _pizzaGoal, _teamHoverboardTrail and _teamSliceDropPrefab must be assigned, since Awake
		// reads members of each; the pizza goal is passed on as its sprite's texture.
		FTeamEnum = _team;
		FTeamName = new FsmString(_teamName);
		FColorPlaymakerTeam = new FsmColor(_color);
		FColorPlaymakerTeamHighlight = new FsmColor(_highlightColor);
		FPizzaGoalTexture = new FsmTexture(_pizzaGoal.texture);
		FTeamHoverboardTrail = _teamHoverboardTrail.gameObject;
		FTeamSliceDropPrefab = _teamSliceDropPrefab.gameObject;
		FwallPaper = new FsmTexture(_wallPaper);
	}

	//Accessors
	public BSTeam Team { get { return _team; } }
	public string TeamName { get { return _teamName; } }
	public Texture Wallpaper { get { return _wallPaper; } }
	public Color TeamColor { get { return _color; } }
	public Color HighlightColor { get { return _highlightColor; } }
	public Sprite PizzaGoalSprite { get { return _pizzaGoal; } }
	public TrailRenderer HoverboardTrail { get { return _teamHoverboardTrail; } }
	public GameObject TeamSliceDropPrefab { get { return _teamSliceDropPrefab; } }
	public Sprite CornerIcon { get { return _cornerIcon; } }

	public float Hue { get { return new HSBColor(TeamColor).h; } }

	public int Kills { get { return BattleSlothsMain.Instance.GetTeamKills(_team); } }
	public int Lives { get { return BattleSlothsMain.Instance.GetTeamLives(_team); } }

	public int Slices { get { return _currentSlices; } }
	public int SlicesNuked { get { return _nukedSlices; } }
	/// <summary>
	/// Nuke only moves slices between the two counts, so this total stays the same.
	/// </summary>
	public int SlicesCollected { get { return _currentSlices + _nukedSlices; } }


	public void AddSlices(int numSlices)
	{
		// The count is added as given with no bound, so a negative value lowers the total.
		_currentSlices += numSlices;
	}

	public void Reset()
	{
		_currentSlices = 0;
		_nukedSlices = 0;
	}

	public int BombPoints {
		get {
			return BattleSlothsMain.Instance.GetTeamBombPoints(_team);
		}
	}

	public void Nuke()
	{
		if (_currentSlices == 0)
			return; 
	
		// Half, rounded down, is nuked: 5 slices give 2 nuked and 3 kept, and a single slice is
		// kept because 1/2 floors to 0.
		int newNukedSlices = Mathf.FloorToInt(_currentSlices/2.0f);
		_nukedSlices += newNukedSlices;
		_currentSlices -= newNukedSlices;
	}
}
