/*
 * Keeps one HUD instance tied to this object: Awake instantiates hudUIPrefab after destroying any
 * earlier HUD, and OnDestroy destroys the current one.
 */
using UnityEngine;

public class MatchScript : MonoBehaviour {
    public GameObject[] levelPrefabs;
    public GameObject[] teamLevelPrefabs;
    public string[] levelNames;
    public GameObject hudUIPrefab;

    private GameObject currentHudUI;

    void Awake() {
        LoadRandomLevel();
    }

    void LoadRandomLevel() {
        // destroy old hud
        if (currentHudUI) {
            Destroy(currentHudUI);
        }
        currentHudUI = Instantiate<GameObject>(hudUIPrefab);
    }

    void OnDestroy() {
        Destroy(currentHudUI);
    }
}
