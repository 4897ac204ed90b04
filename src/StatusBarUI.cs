using UnityEngine;

/// <summary>
/// A bar whose fill is scaled along x to the percentage shown, from 0 (empty) to 1 (full).
/// </summary>
public class StatusBarUI : MonoBehaviour {
    public Transform fill;

    private float _percentage = 1.0f;

    public float Percentage {
        get { return _percentage; }
        set {
            _percentage = Mathf.Clamp01(value);
            fill.localScale = new Vector3(_percentage, 1.0f, 1.0f);
        }
    }
}
