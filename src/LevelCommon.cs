/*
 * Runs a match scene: Start sets the MATCH state, spawns the countdown and HUD and kicks off the
 * match, and Update lets controllers join mid-match except in LastSlothStanding. When GameMode
 * raises OnMatchOver, ShowAAR swaps the HUD for the match-end UI and zooms the camera on the
 * winners. After _matchEndTime seconds, ShowScoreScreen removes the object named "Level" and shows
 * the after-action UI.
 */
using UnityEngine;

public class LevelCommon : MonoBehaviour 
{
	[SerializeField] private GameObject _MatchEndUI;
	public GameObject mAARUI;
	public GameObject mGameHudPrefab;
	public GameObject mMatchCountdownUIPrefab;
	/// <summary>
	/// Gates mid-match joining; it is true from Start until the match-over handler runs.
	/// </summary>
	private bool _isInGame;
	private GameObject mCurrentHud;

	[SerializeField] private float _matchEndTime = 10.0f;
	
	void Awake()
	{
		GameMode.Instance.ResetMatchOver();
		GameMode.OnMatchOver += ShowAAR;
	   _isInGame = false;
	}

	void Update()
	{
		if(_isInGame && MatchSettings.Instance.GetMatchActive() && MatchSettings.Instance.CurrentGameMode != MatchSettings.GameMode.LastSlothStanding)
		{
			SystemControllerManager.Instance.CheckForJoin(BSUI.JoinActiveMatch);
		}
	}

	void Start () 
	{
		BattleSlothsMain.Instance.SetState(BattleSlothsMain.BSGameState.MATCH);
		Instantiate(mMatchCountdownUIPrefab);
		MatchSettings.Instance.StartMatchKickoff();
		mCurrentHud = Instantiate(mGameHudPrefab) as GameObject;
		_isInGame = true;
	}
	
	void ShowAAR()
	{
		if (mCurrentHud != null)
		{
			Destroy(mCurrentHud);
		}
		
		mCurrentHud = Instantiate(_MatchEndUI) as GameObject;
		Camera.main.GetComponent<SlothCameraScript>().ZoomInOnWinners();
		Invoke("ShowScoreScreen", _matchEndTime);
		_isInGame = false;
	}

	void ShowScoreScreen()
	{
		if (mCurrentHud != null)
		{
			Destroy(mCurrentHud);
		}
		GameObject level = GameObject.Find("Level");
		if(level)
		{
			Destroy(level); //get rid of level, fades out so good transition.
		}

		mCurrentHud = Instantiate(mAARUI) as GameObject;
		_isInGame = false;
	}
}
