/*
 * Pooled blast whose trigger collider kills living players on behalf of Instigator. A nuke kills
 * every living player it touches and despawns objects tagged Deadly, Pickup, PizzaSlice or
 * ColaBomb. An ordinary blast kills a player only when there is a clear line from its centre.
 * DestroyMe is called as an animation event and returns the blast to the pool.
 */
using UnityEngine;

public class Explosion : MonoBehaviour 
{
   public GameObject Instigator;
   CamShake _camShake;
   public bool _isNuke = false;
   public bool IsLethal = true;

	void Awake ()
	{
      _camShake = GetComponent<CamShake>();
	}

   void OnSpawned()
   {
      // This runs on every pool spawn, so each reuse shakes the camera again.
      if (_camShake)
      {
         _camShake.Shake();
      }
   }

   public virtual void OnTriggerEnter2D(Collider2D coll)
   {
      if (IsLethal == false)
         return;

      if (_isNuke)
      {
         if (coll.gameObject.layer == BSLayers.Player)
         {
            SlothController _slothController = coll.gameObject.GetComponent<SlothController>();

            if (_slothController && _slothController.IsAlive())
            {
               _slothController.PlayDeathAnimation(Instigator, "NukeDeath", true);
            }
         }
         if (coll.CompareTag("Deadly") || coll.CompareTag("Pickup") || coll.CompareTag("PizzaSlice") || coll.CompareTag("ColaBomb"))
         {
            EZ_Pooling.EZ_PoolManager.Despawn(coll.gameObject.transform);
         }
      }
      else if (coll.gameObject.layer == BSLayers.Player)
      {
         // The linecast has to reach this player's own collider first, so an obstacle, shield,
         // spawn protector or another player in between blocks the kill.
         int _layerMask = (1 << BSLayers.Obstacle | 1 << BSLayers.Player | 1 << BSLayers.SpawnProtector | 1 << BSLayers.Shield);

         RaycastHit2D hit = Physics2D.Linecast(transform.position, coll.transform.position, _layerMask);

         if (hit && hit.collider == coll)
         {
            SlothController _slothController = coll.gameObject.GetComponent<SlothController>();

            if (_slothController && _slothController.IsAlive())
            {
               _slothController.PlayDeathAnimation(Instigator, "RainbowDeath", true);
            }
         }
      }
   }

   public void NukeScores()
   {
      // Only nukes forward the call to BattleSlothsMain.NukeScores.
      if(_isNuke)
      {
         BattleSlothsMain.Instance.NukeScores();
      }
   }

   //Animation Event to destroy object
   void DestroyMe()
   {
      EZ_Pooling.EZ_PoolManager.Despawn(transform);
   }
}
