using UnityEngine;

public class Shotgun : WeaponPickup 
{
	//EXPORTS
	public int numPellets = 5;
	public float angleRange = 30.0f;
	
	//METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS METHODS 
	void Update()
	{
		base.Update();
	}
	
	//FUNCTIONS 
	
	protected override void CreateProjectile(GameObject instigator, Vector3 origin, Vector3 destination)
	{
		if (CamShake)
		{
			CamShake.Shake();
		}
		
		if (bulletPrefab)
		{
			Vector2 direction = destination;
			Vector2 point = origin;
			point += (direction.normalized * muzzleOffset);
			
			// Each pellet takes the middle of its own equal share of the cone. With angleRange 30 and
			// 5 pellets the step is 12, giving pellets at -24, -12, 0, 12 and 24 degrees.
			float pellet_direction_start = -angleRange + angleRange / numPellets;
			float pellet_direction_delta = (angleRange *2) / numPellets;
			
			
			Vector3 rotation = Vector3.zero;
			// All pellets spawn with this one rotation; only their direction differs.
			rotation.z = Mathf.Atan2(destination.y, destination.x) * Mathf.Rad2Deg;
			Quaternion angle = new Quaternion()
			{
				eulerAngles = rotation
			};
			
			// Zero or fewer pellets spawns nothing.
			for(int i = 0; i < numPellets; i++)
			{
				float current_direction = pellet_direction_start + pellet_direction_delta * i;
			
				GameObject projectileGo = EZ_Pooling.EZ_PoolManager.Spawn(bulletPrefab.transform, point, angle).gameObject;
				if (projectileGo)
				{
					Vector3 newVelocity = Quaternion.Euler(0, 0, current_direction) * destination;
						
						Bullet bullet = projectileGo.GetComponent<Bullet>();
						if (bullet)
						{
							bullet.instigator = instigator;
							bullet.direction = newVelocity;
							
						}
				}
			}
		}
		else
		{
			Debug.LogError("CreateProjectile bulletPrefab == null");
		}
	}
}
