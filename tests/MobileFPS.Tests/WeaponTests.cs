using System.Linq;
using MobileFPS.Example;
using UnityEngine;
using Xunit;

namespace MobileFPS.Tests
{
    // The weapons as children of the player, driven through WeaponsManager's input.
    public class WeaponTests : LevelTest
    {
        readonly PlayerRig p;
        readonly WeaponsManager w;

        public WeaponTests()
        {
            p = new PlayerRig(Vector3.zero, prefabs);
            p.touch.enabled = false;
            w = p.weapons;
            Host.Run(0.1f);
        }

        void Fire(bool once = true)
        {
            if (once) w.tryAttackOnce = true; else w.tryAttackContinuous = true;
            Host.Step();
            w.tryAttackOnce = w.tryAttackContinuous = false;
        }

        void Equip(string name)
        {
            w.AddWeapon(name);
            w.SelectWeapon(w.GetComponentsInChildren<Weapon>().First(x => x.weaponName == name));
            Host.Run(0.7f);
        }

        // A monster standing still in front of the camera, as a shot would find it.
        MonsterHealth Dummy(float z)
        {
            var dummy = Level.Make("Dummy", null, new Vector3(0f, 0f, z), typeof(Animator), typeof(AudioSource));
            dummy.SetActive(false);
            Level.Box(dummy, new Vector3(0f, 1.5f, 0f), new Vector3(2f, 3f, 1f));
            dummy.AddComponent<MonsterEvents>();
            var health = Level.Add<MonsterHealth>(dummy, ("monsterAnimator", dummy.GetComponent<Animator>()),
                ("monsterAudio", dummy.GetComponent<AudioSource>()), ("getHitClips", new[] { new AudioClip("hit") }), ("_surfaceType", SurfaceType.HumanSkin));
            Level.Add<Target>(dummy, ("_group", TargetGroup.Monsters));
            dummy.SetActive(true);
            return health;
        }

        GameObject Wall(float z)
        {
            var wall = Level.Make("Wall", null, new Vector3(0f, 0f, z), typeof(Rigidbody));
            Level.Box(wall, new Vector3(0f, 1.5f, 0f), new Vector3(4f, 3f, 0.2f));
            return wall;
        }

        [Fact]
        public void ManagerAddsEquipsSelectsAndForgetsOnRespawn()
        {
            Weapon equipped = null;
            p.events.OnWeaponEquipped += x => equipped = x;
            w.AddWeapon("Pistol");
            w.AddWeapon("Shotgun");
            w.AddWeapon("Rocket");
            Assert.Same(p.pistol, equipped);
            Assert.Equal(65f, p.camera.fieldOfView);
            Host.Run(0.1f);
            Assert.True(p.pistol.transform.Find("Model").GetComponent<Renderer>().enabled);
            Assert.True(w.HasWeapon("Shotgun") && !w.HasWeapon("Knife") && !w.HasWeapon("Rocket"));

            w.SelectWeapon(p.shotgun);
            Host.Run(0.7f);
            Assert.Same(p.shotgun, equipped);
            Assert.Equal(60f, p.camera.fieldOfView);
            Assert.False(p.pistol.transform.Find("Model").GetComponent<Renderer>().enabled);
            w.SelectWeapon(null);
            Assert.Null(equipped);
            Assert.False(w.hasWeaponEquipped);

            Assert.True(w.AddAmmo("Pistol", 50));
            Assert.True(w.AddAmmo("Pistol", 50));
            Assert.False(w.AddAmmo("Pistol", 5));
            Assert.False(w.AddAmmo("Knife", 5));
            Assert.True(w.AddAmmoClips("Shotgun", 2));
            Assert.Equal(12, p.shotgun.currentAmmoInStock);

            p.events.TriggerOnRespawn();
            Assert.False(w.hasWeaponEquipped || w.HasWeapon("Pistol") || w.HasWeapon("Shotgun"));
        }

        [Fact]
        public void InputReachesTheWeaponButNotWhileSprintingOrWithTheWheelOpen()
        {
            Equip("Pistol");
            Fire();
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            Host.Run(0.5f);

            p.movement.movementInput = new Vector3(0f, 0f, 1f);
            p.movement.trySprint = true;
            Host.Run(0.5f);
            Fire();
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            p.movement.trySprint = false;
            p.movement.movementInput = Vector3.zero;
            Host.Run(0.5f);

            p.wheel.OpenToSelect();
            Fire();
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            p.slots[0].Select();
            p.wheel.SelectAndClose();
            w.SelectWeapon(p.pistol);
            w.AddAmmo("Pistol", 10);
            Host.Run(0.7f);
            Fire();
            Assert.Equal(10, p.pistol.currentAmmoInClip);
            w.tryReload = true;
            Host.Step();
            Assert.True(p.reloadingImage.enabled);
        }

        [Fact]
        public void PistolShotHitsThroughTheCrosshairAndSpendsARound()
        {
            Equip("Pistol");
            var dummy = Dummy(6f);
            Target attacker = null;
            dummy.GetComponent<Target>().OnWasAttacked += t => attacker = t;
            var wall = Wall(4f);
            Object.Destroy(wall);
            Host.Step();
            Fire();
            Assert.Equal(100f, dummy.health, 0);
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            Host.Run(0.14f);
            Assert.Equal(80f, dummy.health, 0);
            Assert.Same(p.target, attacker);
            Assert.Equal("11 / 0", p.ammoText.text);
            Assert.Contains("GetHit", dummy.GetComponent<Animator>().triggers);
            Assert.Single(Named("ImpactFX(Clone)"));

            // A wall with no health gets the generic impact, a bullet hole on it, and a push.
            wall = Wall(4f);
            Host.Run(0.3f);
            Fire();
            Host.Run(0.12f);
            Assert.Equal(80f, dummy.health, 0);
            Assert.Equal("BulletHole(Clone)", wall.transform.GetChild(0).name);
            Assert.True(wall.GetComponent<Rigidbody>().velocity.z > 0f);
        }

        [Fact]
        public void ShotsKeepTheirPaceAndSemiRefusesAHeldTriggerWhileAutoFires()
        {
            Equip("Pistol");
            Fire();
            Host.Run(0.1f);
            Fire();
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            Host.Run(0.2f);
            Fire(once: false);
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            Fire();
            Assert.Equal(10, p.pistol.currentAmmoInClip);

            Host.SetField(p.pistol, "shooting.shootingType", ShootingType.Auto);
            Host.Run(0.3f);
            w.tryAttackContinuous = true;
            Host.Run(1.1f);
            w.tryAttackContinuous = false;
            Assert.Equal(6, p.pistol.currentAmmoInClip);
        }

        [Fact]
        public void AnEmptyClipClicksAndReloadsFromTheStockAfterTheDuration()
        {
            Equip("Pistol");
            Host.SetField(p.pistol, "_currentAmmoInClip", 0);
            Fire();
            Assert.Equal("empty", p.pistol.GetComponent<AudioSource>().played.Last().clip.name);
            Assert.False(p.reloadingImage.enabled);

            w.AddAmmo("Pistol", 20);
            Host.Run(0.3f);
            Fire();
            Assert.True(p.reloadingImage.enabled);
            Host.Run(1.4f);
            Assert.Equal(0, p.pistol.currentAmmoInClip);
            Host.Run(0.2f);
            Assert.False(p.reloadingImage.enabled);
            Assert.Equal(12, p.pistol.currentAmmoInClip);
            Assert.Equal(8, p.pistol.currentAmmoInStock);
            Assert.Equal("12 / 8", p.ammoText.text);
            Assert.Contains(p.pistol.GetComponent<AudioSource>().played, s => s.clip.name == "clip-out");

            p.events.TriggerOnRespawn();
            Assert.Equal(0, p.pistol.currentAmmoInClip + p.pistol.currentAmmoInStock);
        }

        [Fact]
        public void MuzzleFlashShowsForItsFramesAndAShellIsThrownOut()
        {
            Equip("Pistol");
            var flash = p.pistol.transform.Find("MuzzleFlash");
            Fire();
            int frames = 1, shown = 0;
            for (; frames < 20 && !flash.GetComponent<MeshRenderer>().enabled; frames++) Host.Step();
            Assert.InRange(frames, 5, 7);
            for (; flash.GetComponent<MeshRenderer>().enabled && flash.GetComponent<Light>().enabled; shown++) Host.Step();
            Assert.Equal(2, shown);
            Assert.False(flash.GetComponent<Light>().enabled);
            var shell = Assert.Single(Named("Shell(Clone)"));
            Assert.Equal(2f, shell.GetComponent<Rigidbody>().velocity.z, 1);
        }

        [Fact]
        public void ShotgunFiresPelletsForOneRoundPumpsAndReloadsShellByShell()
        {
            Equip("Shotgun");
            var wall = Wall(8f);
            w.AddAmmo("Shotgun", 10);
            Fire();
            Host.Run(0.2f);
            Assert.Equal(5, p.shotgun.currentAmmoInClip);
            Assert.Equal(6, wall.transform.childCount);
            Assert.DoesNotContain(p.shotgun.GetComponent<AudioSource>().played, s => s.clip.name == "pump");
            Host.Run(0.7f);
            Assert.Contains(p.shotgun.GetComponent<AudioSource>().played, s => s.clip.name == "pump");

            w.tryReload = true;
            Host.Step();
            Assert.False(p.reloadingImage.enabled);
            Host.Run(0.8f);
            Host.Step();
            w.tryReload = false;
            Assert.True(p.reloadingImage.enabled);
            Assert.Equal(6, p.shotgun.currentAmmoInClip);
            Assert.Equal(9, p.shotgun.currentAmmoInStock);

            // Emptied, then a reload cut short by a shot after two shells.
            Host.SetField(p.shotgun, "_currentAmmoInClip", 0);
            Host.Run(1f);
            w.tryReload = true;
            Host.Step();
            w.tryReload = false;
            Host.Run(0.85f);
            Assert.Equal(2, p.shotgun.currentAmmoInClip);
            Fire();
            Assert.False(p.reloadingImage.enabled);
            Assert.Equal(1, p.shotgun.currentAmmoInClip);
            Host.Run(1f);
            Assert.Equal(1, p.shotgun.currentAmmoInClip);
        }

        [Fact]
        public void KnifeCutsAfterItsDelayAndWaitsForTheNextAttack()
        {
            Equip("Knife");
            var dummy = Dummy(1.5f);
            Fire();
            Assert.Contains("Attack", p.armsAnimator.triggers);
            Host.Run(0.36f);
            Assert.Equal(100f, dummy.health, 0);
            Host.Run(0.06f);
            Assert.InRange(dummy.health, 60f, 80f);
            Assert.Equal("knife-hit", AudioSource.playedAtPoint.Last().clip.name);
            Fire();
            Host.Run(0.5f);
            Assert.InRange(dummy.health, 60f, 80f);

            Object.Destroy(dummy.gameObject);
            var wall = Wall(1.2f);
            Host.Run(0.2f);
            Fire();
            Host.Run(0.5f);
            Assert.Equal("Cut(Clone)", wall.transform.GetChild(0).name);
            Assert.True(wall.GetComponent<Rigidbody>().velocity.z > 5f);
        }
    }
}
