/*
 * Despawns its object to the EZ_Pooling pool timer seconds after awake or spawn when timer is
 * positive, or when asked.
 */
using UnityEngine;

public class DestroyMe : MonoBehaviour 
{
	//EXPORTS
	public float timer;
	
	void Awake()
	{
		if (timer > 0.0f)
			Invoke("DoDestroy", timer);
	}
	
	private void OnSpawned()
	{
		Awake();
	}
	
	public void DoDestroy()
	{
		EZ_Pooling.EZ_PoolManager.Despawn(transform);
	}
	
	public void StartDespawnTimer(float time)
	{
		Invoke("DoDestroy", time);
	}
}
