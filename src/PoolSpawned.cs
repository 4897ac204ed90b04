/*
 * Flags whether the object is currently out of the pool.
 */
using UnityEngine;

public class PoolSpawned : MonoBehaviour 
{
	public bool spawned = true;
	
	protected virtual void OnSpawned()
	{
		spawned = true;
	}
	
	protected virtual void OnDespawned()
	{
		spawned = false;
	}
}
