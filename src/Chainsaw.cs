/*
 * Melee WeaponPickup that creates no projectile. Holding the trigger makes it lethal, and while it
 * is lethal its trigger collider kills any Player-tagged object except the current Instigator.
 */
using UnityEngine;

public class Chainsaw : WeaponPickup
{
   public bool isLethal = false;
   public float chainsawShake = 1;

   void Update () 
   {
      base.Update();
      // Dropping the weapon switches lethality off even if ReleaseTrigger was never called.
      if (dropped)
      {
         isLethal = false;
      }
   }

   public override void Fire(GameObject _instigator, Vector3 origin, Vector3 destination)
   {
      Instigator = _instigator;
      triggerDown = true;
      isLethal = true;
      slowDown = true; 
   }

   public override void ReleaseTrigger()
   {
      base.ReleaseTrigger();
      isLethal = false;
      slowDown = false;
   }

   protected override void CreateProjectile(GameObject instigator, Vector3 origin, Vector3 destination)
   {
   }

   public virtual void OnTriggerEnter2D(Collider2D coll)
   {
      if (isLethal == true && coll.CompareTag("Player") && Instigator != coll.gameObject)
      {
         SlothController _slothController = coll.gameObject.GetComponent<SlothController>();

         if (_slothController)
         {
            _slothController.PlayDeathAnimation(Instigator, "RainbowDeath", false);
         }
      }
   }
}
