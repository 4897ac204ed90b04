/*
 * Runs a repeating match countdown that detonates when it reaches zero. Update initializes lazily
 * from MatchSettings and counts down only while the match is active and not over. It switches on
 * warning feedback within mWarningTime seconds and calls Detonate at zero. Detonate schedules
 * InternalResetTime after _resetDelay to restart the countdown. ResetTimer lets gameplay restart
 * the countdown early, but not while detonated.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EZ_Pooling;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class Nuke : MonoBehaviour {
    [SerializeField]
    float mWarningTime = 10;
    [SerializeField]
    float _resetDelay = 10;

    private float _nukeTime = 60;

    [SoundGroup]
    public string WarningSound;
    [SoundGroup]
    public string ResetSound;
    [SoundGroup]
    public string ExplosionSound;

    [SerializeField]
    GameObject mExplosion;

    [SerializeField]
    Text mNukeText;
    [SerializeField]
    Color mNuetralColor;
    [SerializeField]
    Color mWarningColor;
    [SerializeField]
    GameObject _disarmFeedback;

    PointOfInterest _pointOfInterest;

    bool _initialized;
    float _timer;
    int _kills;
    bool _detonated;

    public bool IsWarning;

    void Awake()
    {
        _kills = 0;
        _pointOfInterest = GetComponent<PointOfInterest>();
        if (_pointOfInterest)
        {
            _pointOfInterest.IsInteresting = false;
        }
        _disarmFeedback.SetActive(false);
    }

    private void OnDestroy()
    {
        MasterAudio.StopAllOfSound(WarningSound);
    }

    void Init()
    {
        // Retried every frame until MatchSettings exists. When the nuke option is off, the object
        // destroys itself and Update keeps showing dashes until it is gone.
        if (!_initialized && MatchSettings.Instance)
        {
            if (!MatchSettings.Instance.IsNukeOn())
            {
                Destroy(gameObject);
                return;
            }
            _nukeTime = MatchSettings.Instance.GetModeMatchOptionHelper(GameModeOptions.MatchOptions.NUKETIMER).CurrentValue;
            _timer = _nukeTime;
            mNukeText.color = mNuetralColor;
            _initialized = true;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        Init();
        // While the match is paused or over, or during a detonation, the timer is frozen and any
        // warning is cleared.
        if (!_initialized || !MatchSettings.Instance.GetMatchActive() || _detonated || BattleSlothsMain.Instance.IsMatchOver())
        {
            if (IsWarning)
            {
                SetWarning(false);
            }
            mNukeText.text = "---";
            return;
        }

        // Rounded up, so 0.3 seconds left shows 1.
        mNukeText.text = Mathf.CeilToInt(_timer).ToString();

        // Reached only when the timer is already at or below zero without a detonation, for
        // example with a configured timer of 0; nothing counts down then.
        if (_timer <= 0)
        {
            return;
        }
        else
        {
            _timer -= Time.deltaTime;
            if (_timer <= 0)
            {
                Detonate();
            }
            else if (IsDetonationImminent() && !IsWarning)
            {
                SetWarning(true);
            }
        }
    }

    void Detonate()
    {
        _detonated = true;
        if (mExplosion)
        {
            EZ_PoolManager.Spawn(mExplosion.transform, transform.position, transform.rotation);        
        }
        SetWarning(false);
        // Invoked by name, so renaming InternalResetTime breaks the automatic restart without any
        // compile error.
        Invoke("InternalResetTime", _resetDelay);
        MasterAudio.PlaySound3DAtTransformAndForget(ExplosionSound, transform);
    }

    void InternalResetTime()
    {
        _timer = _nukeTime;
        _detonated = false;
        SetWarning(false);
    }

    public float GetTimer()
    {
        return _timer;
    }

    public bool IsDetonationImminent()
    {
        // False during the detonated period, even though the timer is then at or below zero.
        return !_detonated && _timer <= mWarningTime;
    }

    public void ResetTimer()
    {
        // Ignored between a detonation and the automatic reset.
        if (!_detonated)
        {

            string EventName = "nukeReset";
            Dictionary<string, object> eventKeys = new Dictionary<string, object>();
            eventKeys.Add("timestamp", System.DateTime.Now);
            eventKeys.Add("timeLeft", _timer);
            Analytics.CustomEvent(EventName, eventKeys);

            MasterAudio.PlaySound3DAtTransformAndForget(ResetSound, transform);
            InternalResetTime();
            mNukeText.color = mNuetralColor;

            if (_pointOfInterest)
            {
                _pointOfInterest.IsInteresting = false;
            }
        }
    }

    void SetWarning(bool isWarning)
    {
        IsWarning = isWarning;
        if (IsWarning)
        {
            _disarmFeedback.SetActive(true);
            mNukeText.color = mWarningColor;
            MasterAudio.PlaySound3DAtTransformAndForget(WarningSound, transform);
        }
        else
        {
            _disarmFeedback.SetActive(false);
            mNukeText.color = mNuetralColor;
            // Stops only this transform's warning sound, whereas OnDestroy stops the group
            // everywhere.
            MasterAudio.StopSoundGroupOfTransform(transform, WarningSound);
        }
    }
}
