using UnityEngine;

/// <summary>
/// Aim marker around a sloth: placed along the aim at a fixed distance and tinted with the team
/// colour.
/// </summary>
public class Reticle : MonoBehaviour {
    public float distance = 1.0f;

    private SpriteRenderer _spriteRenderer;

    void Awake() {
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    public void SetVisible(bool visible) {
        _spriteRenderer.enabled = visible;
    }

    /// <summary>
    /// A zero aim keeps the reticle where it was.
    /// </summary>
    public void SetReticle(Vector2 aim) {
        if (aim.sqrMagnitude > 0.0f) {
            transform.localPosition = aim.normalized * distance;
        }
    }

    public void SetColor(Color color) {
        _spriteRenderer.color = color;
    }
}
