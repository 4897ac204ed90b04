using UnityEngine;

/// <summary>
/// A sloth shown in the menus, standing for the spawner it belongs to.
/// </summary>
public class SlothUI : MonoBehaviour {
    public PlayerSpawner mySpawner;
}
