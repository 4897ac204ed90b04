/*
 * Checks weapons, bullets, deaths, spawn protectors and the hoverboard in matches started with
 * StartStill, with sloths placed by hand. Each test arms or places sloths with the Play helpers
 * and triggers one action, such as FireWeapon, DropWeapon, PlayDeathAnimation or SetIsSkating. It
 * then advances time by frames or seconds and checks object state, pool reuse, kill and death
 * counters, or the audio that is playing. Many tests go on with the same objects, so later steps
 * rely on what earlier steps left behind, such as a bullet back in its pool, a dropped weapon or a
 * sword already swung.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponTests
{
    [Fact]
    public void APistolsBulletFliesFromThePoolKillsTheEnemyAndGoesBack()
    {
        Play.StartStill();
        var shooter = Play.At(0, -3, 2.5f);
        var target = Play.At(1, 2, 2.5f);
        var pistol = Play.Arm<Pistol>(shooter, Game.Assets.Pistol);
        shooter.GetComponent<WeaponUser>().FireWeapon();
        // One shot costs exactly one round, and Single() shows the shot made exactly one Bullet.
        Assert.Equal(pistol.ammoCount - 1, pistol.currentAmmo);
        Bullet bullet = Object.FindObjectsOfType<Bullet>().Single();
        Play.RunUntil(() => !target.IsAlive(), 2f);
        // The bullet that hit is switched off rather than destroyed. The shot after it must reuse
        // that same object, which is how this test shows it went back to its pool.
        Assert.False(bullet.gameObject.activeSelf);
        Assert.Equal(1, Play.Spawner(0).myKills);
        Assert.Equal(1, Play.Spawner(1).myDeaths);

        // The one-second wait lets the pistol's fire rate allow a second shot.
        Play.Seconds(1f);
        shooter.GetComponent<WeaponUser>().FireWeapon();
        Assert.Same(bullet, Object.FindObjectsOfType<Bullet>().Single());
    }

    [Fact]
    public void FireRateAmmoAndKickbackGateEachShot()
    {
        Play.StartStill();
        var shooter = Play.At(0, -3, 2.5f);
        var pistol = Play.Arm<Pistol>(shooter, Game.Assets.Pistol);
        var user = shooter.GetComponent<WeaponUser>();
        Play.Seconds(0.5f);
        user.FireWeapon();
        // The second call comes at once and is blocked by the fire rate, so only one round is
        // spent.
        user.FireWeapon();
        Assert.Equal(pistol.ammoCount - 1, pistol.currentAmmo);
        Play.Frames(1);
        // After one frame the kickback must have pushed the shooter toward negative x.
        Assert.True(shooter.GetComponent<Rigidbody2D>().velocity.x < 0f);

        // With no ammo, a shot makes no new bullet. The weapon's PlayMakerFSM still gets the
        // FireWeapon event, and the NoAmmo sound group plays.
        pistol.currentAmmo = 0;
        Play.Seconds(0.5f);
        int bullets = Object.FindObjectsOfType<Bullet>().Length;
        user.FireWeapon();
        Assert.Equal(bullets, Object.FindObjectsOfType<Bullet>().Length);
        Assert.Contains(pistol.GetComponent<PlayMakerFSM>().ReceivedEvents, e => e == "FireWeapon");
        Assert.Contains(DarkTonic.MasterAudio.MasterAudio.Playing, s => s.Group == "NoAmmo");
    }

    [Fact]
    public void AShotgunSpreadsItsPelletsAndTheRifleStaysInItsCone()
    {
        Play.StartStill();
        var shooter = Play.At(0, -3, 2.5f);
        var shotgun = Play.Arm<Shotgun>(shooter, Game.Assets.Shotgun);
        Play.Seconds(1f);
        shooter.GetComponent<WeaponUser>().FireWeapon();
        var angles = Object.FindObjectsOfType<Bullet>().Select(b => Mathf.Atan2(b.direction.y, b.direction.x) * Mathf.Rad2Deg).OrderBy(a => a).ToArray();
        Assert.Equal(shotgun.numPellets, angles.Length);
        // The pellets split the cone of width 2 × angleRange into equal slots, one pellet in the
        // middle of each. For example, an angleRange of 15 with 5 pellets gives a step of 6 and
        // angles of -12, -6, 0, 6 and 12. Sorting the angles lines them up with slot i.
        float step = shotgun.angleRange * 2 / shotgun.numPellets;
        for (int i = 0; i < angles.Length; i++) Assert.Equal(-shotgun.angleRange + step / 2 + step * i, angles[i], 2);

        shooter.Aim(new Vector2(-1, 0));
        Play.Seconds(1f);
        shooter.GetComponent<WeaponUser>().FireWeapon();
        // After aiming left, each bullet's travel direction must agree with the right axis of its
        // own rotated transform.
        Assert.All(Object.FindObjectsOfType<Bullet>(), b => Assert.True(Vector2.Dot(b.transform.TransformDirection(Vector3.right), b.direction) > 0f));

        Play.Seconds(1f);
        var rifle = Play.Arm<AssaultRifle>(shooter, Game.Assets.AssaultRifle);
        for (int i = 0; i < 10; i++)
        {
            Play.Seconds(0.2f);
            shooter.GetComponent<WeaponUser>().FireWeapon();
        }
        // Only rifle bullets are checked. Each must lie within angleRange of the x axis, with 0.01
        // degrees of slack.
        foreach (var b in Object.FindObjectsOfType<Bullet>().Where(b => b.gameObject.name.StartsWith("Rifle")))
            Assert.InRange(Mathf.Abs(Mathf.Atan2(b.direction.y, b.direction.x) * Mathf.Rad2Deg), 0f, rifle.angleRange + 0.01f);
    }

    [Fact]
    public void TheLaserBeamKillsInTheOpenAndStopsAtTheFirstWall()
    {
        // The shooter is at (1.5, 0.5). One target is straight above it in the open, and the other
        // is level with it 5 units to the right, beyond the wall that the beam must stop at.
        Play.StartStill(bots: 3);
        var shooter = Play.At(0, 1.5f, 0.5f);
        var open = Play.At(1, 1.5f, 3.5f);
        var hidden = Play.At(2, 6.5f, 0.5f);
        var laser = Play.Arm<LaserRifle>(shooter, Game.Assets.LaserRifle);
        var user = shooter.GetComponent<WeaponUser>();
        for (int i = 0; i < 40; i++) { user.FireWeapon(); Engine.Step(); }
        Assert.True(hidden.IsAlive());
        // Firing for 40 steps must have drained the battery past its initial startDrain.
        Assert.True(laser.battery < 1f - laser.startDrain);
        var beam = Object.FindObjectOfType<Beam>();
        var line = beam.GetComponent<LineRenderer>();
        // Point 1 of the line renderer is the beam's far end, and it must stop near x = 3.5, short
        // of the hidden sloth.
        Assert.InRange(line.GetPosition(1).x, 3.4f, 3.6f);

        shooter.Aim(new Vector2(0, 1));
        // The loop stops early once the target dies and allows at most 20 frames.
        for (int i = 0; i < 20 && open.IsAlive(); i++) { Play.Frames(1); user.FireWeapon(); }
        Assert.False(open.IsAlive());
        user.StopFiring();
        Assert.False(laser.beamIsOn);

        // Even with no hit effect, the beam must still switch on when fired at the wall.
        beam.hitEffect = null;
        shooter.Aim(new Vector2(1, 0));
        for (int i = 0; i < 10; i++) { user.FireWeapon(); Play.Frames(1); }
        Assert.True(laser.beamIsOn);
    }

    [Fact]
    public void AHeldChainsawKillsOnContactOnlyWhileTheTriggerIsDown()
    {
        Play.StartStill();
        var holder = Play.At(0, -2, 2.5f);
        var victim = Play.At(1, -1f, 2.5f);
        var saw = Play.Arm<Chainsaw>(holder, Game.Assets.Chainsaw);
        Play.Frames(2);
        // The victim is moved out of reach before the trigger goes down. That way the kill can
        // only come from contact that starts while the saw is lethal.
        Play.Place(victim, 2, 2.5f);
        Play.Frames(2);
        holder.GetComponent<WeaponUser>().FireWeapon();
        Assert.True(saw.isLethal);
        holder.GetComponent<WeaponUser>().StopFiring();
        // With the trigger released, contact must not kill.
        Play.Place(victim, -1f, 2.5f);
        Play.Frames(2);
        Assert.True(victim.IsAlive());

        Play.Place(victim, 2, 2.5f);
        Play.Frames(2);
        holder.GetComponent<WeaponUser>().FireWeapon();
        Play.Place(victim, -1f, 2.5f);
        Play.Frames(2);
        Assert.False(victim.IsAlive());
    }

    [Fact]
    public void ASwordSwingKillsThenGuardsReflectsBulletsAndChargesAShot()
    {
        Play.StartStill();
        var holder = Play.At(0, -2, 2.5f);
        var victim = Play.At(1, 2, 2.5f);
        var sword = Play.Arm<MeleeWeapon>(holder, Game.Assets.Sword);
        var user = holder.GetComponent<WeaponUser>();
        Play.Seconds(0.5f);
        user.FireWeapon();
        // The victim is moved within 1.2 units after the swing starts. It must die within three
        // frames.
        Play.Place(victim, -1.2f, 2.5f);
        Play.Frames(3);
        Assert.False(victim.IsAlive());

        Play.Seconds(0.5f);
        Assert.False(sword.isSwiping);
        var bullet = Play.Spawn<Bullet>(Game.Assets.Pistol.GetComponent<Pistol>().bulletPrefab, 1f, 2.5f);
        bullet.instigator = victim.gameObject;
        bullet.direction = Vector2.left;
        // A bullet fired by the victim toward the holder must be turned back to +x, and its
        // instigator must become the holder, so the holder gets credit for any kill.
        Play.RunUntil(() => bullet.direction.x > 0f, 1f);
        Assert.Same(holder.gameObject, bullet.instigator);

        // Keeping the trigger held charges a SwordShot. It is not lethal while charging and
        // becomes lethal with a positive speed once the trigger is released.
        Play.Seconds(0.6f);
        var charged = Object.FindObjectsOfType<Bullet>().Where(b => b.name.StartsWith("SwordShot")).Single();
        Assert.False(charged.IsLethal);
        user.StopFiring();
        Assert.True(charged.IsLethal);
        Assert.True(charged.bulletSpeed > 0f);

        Play.Seconds(0.5f);
        user.FireWeapon();
        // A fresh press must make a new non-lethal SwordShot within 2 seconds. Releasing it sends
        // that shot toward +x.
        Play.RunUntil(() => Object.FindObjectsOfType<Bullet>().Any(b => b.name.StartsWith("SwordShot") && !b.IsLethal), 2f);
        var quick = Object.FindObjectsOfType<Bullet>().Single(b => b.name.StartsWith("SwordShot") && !b.IsLethal);
        user.StopFiring();
        Assert.True(quick.direction.x > 0f);
    }

    [Fact]
    public void AGuardBrokenByBlockedHitsComesBackWithItsFullLife()
    {
        Play.StartStill();
        var holder = Play.At(0, -2, 2.5f);
        var model = Game.Assets.Sword.GetComponent<MeleeWeapon>();
        // These values are set on the sword asset before Play.Arm, and the test expects the armed
        // sword to carry them. A guard life of 2 and no charge shot keep the guard pose the only
        // result of holding the trigger.
        model.CanDoChargeShot = false;
        model.maxGuardLife = 2;
        var sword = Play.Arm<MeleeWeapon>(holder, Game.Assets.Sword);
        var user = holder.GetComponent<WeaponUser>();
        // The helper fires a pistol bullet from the sloth in slot 1 at the holder, waits 0.4
        // seconds and reports whether the sword is still within 1 degree of the 90-degree guard
        // angle. With a guard life of 2, the first hit leaves the guard up and the second breaks
        // it.
        System.Func<bool> guardsAfterAHit = () =>
        {
            var bullet = Play.Spawn<Bullet>(Game.Assets.Pistol.GetComponent<Pistol>().bulletPrefab, 1f, 2.5f);
            Play.Place(bullet, 1f, 2.5f);
            bullet.instigator = Play.Sloth(1).gameObject;
            bullet.direction = Vector2.left;
            Play.Seconds(0.4f);
            return Mathf.Abs(sword.transform.eulerAngles.z - 90f) < 1f;
        };
        user.FireWeapon();
        Play.Seconds(0.5f);
        Assert.True(guardsAfterAHit());
        Assert.False(guardsAfterAHit());

        // After the cooldown, a new press must give a guard that survives one hit again, which
        // means its life was restored in full.
        Play.Seconds(sword.guardCooldownTime);
        user.StopFiring();
        user.FireWeapon();
        Play.Seconds(0.5f);
        Assert.True(guardsAfterAHit());
    }

    [Fact]
    public void AWeaponOneSlothPicksUpCannotBeTakenByAnotherStandingOnIt()
    {
        Play.StartStill();
        var first = Play.At(0, -3, 2.5f).GetComponent<WeaponUser>();
        var second = Play.At(1, -3, 2.5f).GetComponent<WeaponUser>();
        var pistol = Play.Spawn<Pistol>(Game.Assets.Pistol, -3, 2.5f);
        // Two frames let both sloths register that they are standing on the weapon before either
        // picks it up.
        Play.Frames(2);
        first.PickupWeapon();
        second.PickupWeapon();
        Assert.Same(pistol, first.myWeapon);
        Assert.NotSame(pistol, second.myWeapon);
    }

    [Fact]
    public void ADroppedWeaponDespawnsAtOnceWhenEmptyElseAfterItsTimer()
    {
        Play.StartStill();
        var holder = Play.At(0, -2, 2.5f);
        var user = holder.GetComponent<WeaponUser>();
        var empty = Play.Arm<Pistol>(holder, Game.Assets.Pistol);
        empty.currentAmmo = 0;
        user.DropWeapon();
        // A weapon dropped empty is switched off at once and taken out of the global pickup list.
        Assert.False(empty.gameObject.activeSelf);
        Assert.DoesNotContain(empty, WeaponPickup.ALL_WEAPONPICKUPS);

        var loaded = Play.Arm<Pistol>(holder, Game.Assets.Pistol);
        user.DropWeapon();
        Assert.True(loaded.spawned && loaded.dropped);
        // A loaded drop stays up to one second before its droppedDestroyTimer runs out and is gone
        // half a second after.
        Play.Seconds(loaded.droppedDestroyTimer - 1f);
        Assert.True(loaded.gameObject.activeSelf);
        Play.Seconds(1.5f);
        Assert.False(loaded.gameObject.activeSelf);

        var kept = Play.Arm<Pistol>(holder, Game.Assets.Pistol);
        user.DropWeapon();
        Play.Seconds(2f);
        // Picking the weapon back up 2 seconds after the drop must cancel the timer, so it is
        // still active a full timer later.
        user.EquipWeapon(kept);
        Play.Seconds(kept.droppedDestroyTimer);
        Assert.True(kept.gameObject.activeSelf);
    }

    [Fact]
    public void AnAmmoPickupFeedsOnlyTheWeaponThatFiresItsBullet()
    {
        Play.StartStill();
        // The leftmost ammo pickup is used. The sloth is armed 2 units above it, so that equipping
        // happens before it touches the pickup.
        var ammo = Object.FindObjectsOfType<AmmoPickup>().OrderBy(a => a.transform.position.x).First();
        Vector3 at = ammo.transform.position;
        var sloth = Play.At(0, at.x, at.y + 2f);
        Play.Arm<Shotgun>(sloth, Game.Assets.Shotgun);
        Play.Place(sloth, at.x, at.y);
        Play.Frames(2);
        // A shotgun does not fire this pickup's bullet, so standing on it leaves it in place.
        Assert.True(ammo.gameObject.activeSelf);

        Play.Place(sloth, at.x, at.y + 2f);
        var pistol = Play.Arm<Pistol>(sloth, Game.Assets.Pistol);
        int rounds = pistol.currentAmmo;
        Play.Place(sloth, at.x, at.y);
        Play.Frames(2);
        Assert.Equal(rounds + 1, pistol.currentAmmo);
        Assert.False(ammo.gameObject.activeSelf);
        // The used pickup is inactive, and spawning PistolAmmo from EZ_PoolManager at that spot
        // returns its transform. This shows the pickup went back to the pool rather than being
        // destroyed.
        Assert.Same(ammo.transform, EZ_Pooling.EZ_PoolManager.Spawn(Game.Assets.PistolAmmo.transform, at, Quaternion.identity));
    }

    [Fact]
    public void AWeaponSpawnerReplacesItsWeaponAfterItIsTaken()
    {
        Play.StartStill();
        var spawner = Object.FindObjectsOfType<WeaponSpawner>().First(w => w.transform.position.x < -5f);
        WeaponPickup lying = WeaponPickup.ALL_WEAPONPICKUPS.First(w => w.dropped && Vector3.Distance(w.transform.position, spawner.transform.position) < 0.01f);
        var sloth = Play.At(0, -6, 0);
        var user = sloth.GetComponent<WeaponUser>();
        // Dropping an empty weapon clears the sloth's hands, since an empty drop is removed at
        // once.
        user.myWeapon.currentAmmo = 0;
        user.DropWeapon();
        // The sloth leaves and comes back so that stepping onto the spawner's weapon registers as
        // WeaponInRange.
        Play.Place(sloth, -2, 2.5f);
        Play.Frames(2);
        Play.Place(sloth, -6, 0);
        Play.Frames(2);
        Assert.Same(lying, user.WeaponInRange);
        user.PickupWeapon();
        Assert.Same(lying, user.myWeapon);
        // The replacement must not appear until spawnDelay has passed. Half a second before it
        // nothing lies there, and half a second after a new weapon lies there and the Animator's
        // HasWeapon is set.
        Play.Seconds(spawner.spawnDelay - 0.5f);
        Assert.DoesNotContain(WeaponPickup.ALL_WEAPONPICKUPS, w => w.dropped && Vector3.Distance(w.transform.position, spawner.transform.position) < 0.01f);
        Play.Seconds(1f);
        Assert.Contains(WeaponPickup.ALL_WEAPONPICKUPS, w => w.dropped && Vector3.Distance(w.transform.position, spawner.transform.position) < 0.01f);
        Assert.True(spawner.GetComponentInChildren<Animator>().GetBool("HasWeapon"));
    }
}

public class BulletTests
{
    [Fact]
    public void ABulletDespawnsPastItsRange()
    {
        Play.StartStill();
        var b = Play.Spawn<Bullet>(Game.Assets.Pistol.GetComponent<Pistol>().bulletPrefab, 0, 6.5f);
        b.instigator = Play.Sloth(0).gameObject;
        b.direction = Vector2.right;
        // With a range of 3, the bullet must still be flying at 0.2 seconds, between x 2 and 2.6.
        // By 0.4 seconds it must be gone.
        b.bulletRange = 3f;
        Play.Seconds(0.2f);
        Assert.True(b.gameObject.activeSelf);
        Assert.InRange(b.transform.position.x, 2f, 2.6f);
        Play.Seconds(0.2f);
        Assert.False(b.gameObject.activeSelf);
    }

    [Fact]
    public void ABulletWithABounceLeftReflectsOffAWallAndMayThenKillItsShooter()
    {
        Play.StartStill();
        // At x = 9 the shooter is near the right wall. Its own bullet bounces back, is marked
        // KillFriendly and kills it, which counts a death but no kill.
        var shooter = Play.At(0, 9, 2.5f);
        Play.Arm<Pistol>(shooter, Game.Assets.Pistol);
        shooter.GetComponent<WeaponUser>().FireWeapon();
        Bullet b = Object.FindObjectsOfType<Bullet>().Single();
        Play.RunUntil(() => b.direction.x < 0f, 1f);
        Assert.True(b.gameObject.activeSelf);
        Assert.True(b.KillFriendly);
        Play.RunUntil(() => !shooter.IsAlive(), 1f);
        Assert.Equal(1, Play.Spawner(0).myDeaths);
        Assert.Equal(0, Play.Spawner(0).myKills);
    }

    [Fact]
    public void ABulletWithoutBouncesDiesOnTheWall()
    {
        Play.StartStill();
        // A rifle bullet started at x = 10 and heading right has no bounce, so it must be inactive
        // within 0.5 seconds.
        var b = Play.Spawn<Bullet>(Game.Assets.AssaultRifle.GetComponent<AssaultRifle>().bulletPrefab, 10, 2.5f);
        b.instigator = Play.Sloth(0).gameObject;
        b.direction = Vector2.right;
        Play.Seconds(0.5f);
        Assert.False(b.gameObject.activeSelf);
    }

    [Fact]
    public void BulletsPassTheirOwnSpawnProtectorAndBounceOffAnEnemysLiveOne()
    {
        Play.StartStill();
        var red = Play.Sloth(0);
        var blue = Play.Sloth(1);
        var redSpawn = Object.FindObjectsOfType<SpawnPoint>().First(s => s.GetTeam() == BSTeam.TeamRed);
        var protector = redSpawn.spawnProtector;
        protector.gameObject.SetActive(true);
        protector.MakeLive();
        Vector3 c = protector.transform.position;
        GameObject bulletPrefab = Game.Assets.AssaultRifle.GetComponent<AssaultRifle>().bulletPrefab;

        // Both bullets start 3 units right of the red protector and fly left. Red's own bullet
        // must pass through to within 1 unit past the centre. Blue's, half a unit lower, must be
        // inactive by then.
        var own = Play.Spawn<Bullet>(bulletPrefab, c.x + 3f, c.y);
        own.instigator = red.gameObject;
        own.direction = Vector2.left;
        var enemy = Play.Spawn<Bullet>(bulletPrefab, c.x + 3f, c.y - 0.5f);
        enemy.instigator = blue.gameObject;
        enemy.direction = Vector2.left;
        Play.Seconds(0.25f);
        Assert.True(own.gameObject.activeSelf);
        Assert.True(own.transform.position.x < c.x + 1f);
        Assert.False(enemy.gameObject.activeSelf);
    }

    [Fact]
    public void AnExplosionKillsASlothInTheOpenButNotOneBehindAWall()
    {
        Play.StartStill(bots: 3);
        var open = Play.At(0, 2.4f, 1.5f);
        // The blast is centred at (3, 0.2) with radius 2.5. The open sloth is about 1.43 away. The
        // covered one is 2 away but behind a wall. Only the open one dies, and the kill goes to
        // the blast's Instigator.
        var covered = Play.At(1, 5f, 0.2f);
        var owner = Play.At(2, -6, 2.5f);
        Explosion blast = Play.Spawn<Explosion>(Game.Assets.Explosion, 3f, 0.2f);
        blast.Instigator = owner.gameObject;
        blast.GetComponent<CircleCollider2D>().radius = 2.5f;
        Play.Frames(2);
        Assert.False(open.IsAlive());
        Assert.True(covered.IsAlive());
        Assert.Equal(1, Play.Spawner(2).myKills);
        Play.Seconds(0.5f);
        Assert.False(blast.gameObject.activeSelf);
    }
}

public class DeathTests
{
    [Fact]
    public void ADeathDropsTheWeaponLeavesABloodStainCreditsTheKillerAndPoolsTheSloth()
    {
        Play.StartStill();
        var killer = Play.At(0, -3, 2.5f);
        var victim = Play.At(1, 2, 2.5f);
        WeaponPickup weapon = victim.GetComponent<WeaponUser>().myWeapon;
        // A single death must drop and unparent the weapon, switch off the collider, credit the
        // killer and play SlothDeath. Then a blood stain appears by 0.3 seconds, and the sloth is
        // no longer spawned and is inactive by 0.9 seconds.
        victim.PlayDeathAnimation(killer.gameObject, "RainbowDeath");
        Assert.False(victim.IsAlive());
        Assert.True(weapon.dropped);
        Assert.Null(weapon.transform.parent);
        Assert.False(victim.myCollider.enabled);
        Assert.Equal(1, Play.Spawner(0).myKills);
        Assert.Contains(DarkTonic.MasterAudio.MasterAudio.Playing, s => s.Group == "SlothDeath");
        Play.Seconds(0.3f);
        Assert.Contains(Object.FindObjectsOfType<DestroyMe>(), d => d.name.StartsWith("BloodStain"));
        Play.Seconds(0.6f);
        Assert.False(victim.spawned);
        Assert.False(victim.gameObject.activeSelf);

        // A second death call on a sloth that is already dead must not give the killer another
        // kill.
        victim.PlayDeathAnimation(killer.gameObject, "RainbowDeath");
        Assert.Equal(1, Play.Spawner(0).myKills);
    }

    [Fact]
    public void TeammatesAndSpawningSlothsAreSparedUnlessFriendlyDamageIsAllowed()
    {
        Play.StartStill();
        // Putting spawner 1 on spawner 0's team makes the two sloths teammates.
        Play.Spawner(1).myTeam = Play.Spawner(0).myTeam;
        var a = Play.Sloth(0);
        var b = Play.Sloth(1);
        Assert.True(b.IsSpawning);
        // While spawning, the sloth is spared even when the friendly flag is true.
        b.PlayDeathAnimation(Play.Sloth(0).gameObject, "RainbowDeath", true);
        Assert.True(b.IsAlive());

        Play.Ready(b);
        b.PlayDeathAnimation(a.gameObject, "RainbowDeath");
        Assert.True(b.IsAlive());
        // Once the sloth is ready, a teammate's hit kills only when the friendly flag is true. The
        // death counts against the victim, but the teammate gets no kill.
        b.PlayDeathAnimation(a.gameObject, "RainbowDeath", true);
        Assert.False(b.IsAlive());
        Assert.Equal(0, Play.Spawner(0).myKills);
        Assert.Equal(1, Play.Spawner(1).myDeaths);
    }

    [Fact]
    public void AnEnemyEnteringALiveSpawnProtectorDiesAndTheOwnerLeavingSwitchesItOff()
    {
        Play.StartStill();
        var red = Play.Sloth(0);
        var blue = Play.At(1, 0, 2.5f);
        var protector = Object.FindObjectsOfType<SpawnProtector>().First(p => p.GetTeam() == BSTeam.TeamRed);
        Assert.True(protector.gameObject.activeSelf);
        Play.Place(blue, protector.transform.position.x, protector.transform.position.y);
        Play.Frames(2);
        // An enemy standing inside red's live protector dies, and the protector's spawner gets no
        // kill.
        Assert.False(blue.IsAlive());
        Assert.Equal(0, Play.Spawner(0).myKills);

        // Red walking out of its protector switches it off. This holds again after the protector
        // is reset with MakeLive and red steps in and out once more.
        Play.Place(red, 0, 2.5f);
        Play.Frames(2);
        Assert.False(protector.gameObject.activeSelf);

        protector.gameObject.SetActive(true);
        protector.MakeLive();
        Play.Seconds(1f);
        Play.Place(red, protector.transform.position.x, protector.transform.position.y);
        Play.Frames(2);
        Play.Place(red, 0, 2.5f);
        Play.Frames(2);
        Assert.False(protector.gameObject.activeSelf);
        protector.gameObject.SetActive(true);
        protector.MakeLive();
        // Left alone after MakeLive, the protector must still be active half a second before its
        // timeAlive ends.
        Play.Seconds(protector.timeAlive - 0.5f);
        Assert.True(protector.gameObject.activeSelf);
    }
}

public class HoverboardTests
{
    [Fact]
    public void TheBatteryDrainsWhileSkatingThenRechargesAfterItsDelay()
    {
        Play.StartStill();
        var sc = Play.At(0, -3, 2.5f);
        var board = sc.GetComponent<HoverboardUser>();
        var rb = sc.GetComponent<Rigidbody2D>();
        board.SetIsSkating(true);
        Play.Seconds(1f);
        // After one second of skating the battery must be at 60 to 70 percent. The drag must
        // switch to the board's own value, and the status bar's percentage and the x scale of its
        // fill must follow the battery.
        Assert.InRange(board.CurrentBatteryPercentage, 0.6f, 0.7f);
        Assert.Equal(board.myLinearDrag, rb.drag);
        Assert.Equal(board.CurrentBatteryPercentage, board.hoverStatusBar.Percentage, 2);
        Assert.Equal(board.CurrentBatteryPercentage, board.hoverStatusBar.fill.localScale.x, 2);

        Play.RunUntil(() => board.CurrentBatteryPercentage <= 0f, 3f);
        // With an empty battery, asking to skate must not start skating.
        board.SetIsSkating(true);
        Play.Frames(2);
        Assert.False(board.GetIsSkating());
        // Nothing recharges until rechargeDelay has passed. One second after it, the battery must
        // be at 10 to 25 percent.
        Play.Seconds(board.rechargeDelay - 0.2f);
        Assert.Equal(0f, board.CurrentBatteryPercentage);
        Play.Seconds(1.2f);
        Assert.InRange(board.CurrentBatteryPercentage, 0.1f, 0.25f);
        Play.Seconds(board.myHoverEndTime + 0.1f);
        Assert.Equal(sc.myDefaultDrag, rb.drag);

        // Without a status bar, skating must still start.
        board.hoverStatusBar = null;
        board.SetIsSkating(true);
        Play.Frames(5);
        Assert.True(board.GetIsSkating());
    }
}
