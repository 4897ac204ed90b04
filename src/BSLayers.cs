/*
 * Caches Unity layer indices, looked up by name in static initializers; LayerMask.NameToLayer
 * yields -1 for a name it doesn't know.
 */
using UnityEngine;

public class BSLayers
{
    public static int Obstacle = LayerMask.NameToLayer("ObstacleLayer");
    public static int Player = LayerMask.NameToLayer("PlayerLayer");
    public static int SpawnProtector = LayerMask.NameToLayer("SpawnProtectorLayer");
    public static int Shield = LayerMask.NameToLayer("ShieldLayer");
    public static int Weapon = LayerMask.NameToLayer("WeaponLayer");
}
