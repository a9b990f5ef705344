/*
 * xUnit tests for the weapons under a player rig. Attack and reload requests go through
 * WeaponsManager's input flags, held for one frame each. Small builders place monsters with health
 * and Target components, and walls with rigidbodies, in front of the camera. Time passes through
 * Host, so each check falls at a known delay after a request. Between them, the tests follow a
 * weapon through adding, selecting, showing and hiding, firing and its delays, reloading, the
 * impact effects and the weapon wheel. Some tests set private fields through Host.SetField to
 * force a clip, a firing mode or an authored pose.
 */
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
        /// <summary>
        /// Shorthand for the player's WeaponsManager.
        /// </summary>
        readonly WeaponsManager w;

        public WeaponTests()
        {
            p = Player(Vector3.zero);
            w = p.weapons;
            Host.Run(0.1f);
        }

        /// <summary>
        /// Raises the single-shot or the held-trigger flag for exactly one step, then clears both.
        /// </summary>
        void Fire(bool once = true)
        {
            if (once) w.tryAttackOnce = true; else w.tryAttackContinuous = true;
            Host.Step();
            w.tryAttackOnce = w.tryAttackContinuous = false;
        }

        /// <summary>
        /// Adds the weapon, selects it by weaponName, then waits 0.7 s so the show delay has passed
        /// and it can fire.
        /// </summary>
        void Equip(string name)
        {
            w.AddWeapon(name);
            w.SelectWeapon(w.GetComponentsInChildren<Weapon>().First(x => x.weaponName == name));
            Host.Run(0.7f);
        }

        // A monster standing still in front of the camera, as a shot would find it.
        MonsterHealth Dummy(float z)
        {
            // Built inactive so that Level.Add can set each component's fields before activation
            // runs their start-up. The 2 × 3 × 1 box stands on the ground 1.5 m up.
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
            // The Rigidbody lets a push from a hit show up as velocity.
            var wall = Level.Make("Wall", null, new Vector3(0f, 0f, z), typeof(Rigidbody));
            Level.Box(wall, new Vector3(0f, 1.5f, 0f), new Vector3(4f, 3f, 0.2f));
            return wall;
        }

        [Fact]
        public void ManagerAddsEquipsSelectsAndForgetsOnRespawn()
        {
            Weapon equipped = null;
            p.events.OnWeaponEquipped += x => equipped = x;
            // The first weapon added is equipped by itself and sets FOV to 65. The shotgun joins
            // unequipped, and "Rocket" is not added at all.
            w.AddWeapon("Pistol");
            w.AddWeapon("Shotgun");
            w.AddWeapon("Rocket");
            Assert.Same(p.pistol, equipped);
            Assert.Equal(65f, p.camera.fieldOfView);
            Host.Run(0.1f);
            Assert.True(p.pistol.transform.Find("Model").GetComponent<Renderer>().enabled);
            Assert.True(w.HasWeapon("Shotgun") && !w.HasWeapon("Knife") && !w.HasWeapon("Rocket"));

            // Selecting the shotgun sets FOV to 60 and hides the pistol's model. Selecting null
            // raises OnWeaponEquipped with null.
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
            // Two 50-round gifts are taken, then a third of 5 is refused. Ammo for a weapon the
            // player lacks is refused too.
            Assert.False(w.AddAmmo("Pistol", 5));
            Assert.False(w.AddAmmo("Knife", 5));
            // Two shotgun clips add 12 to stock, so one clip here is 6 shells.
            Assert.True(w.AddAmmoClips("Shotgun", 2));
            Assert.Equal(12, p.shotgun.currentAmmoInStock);

            // Respawn drops every weapon and unequips.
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

            // While sprinting forward the attack request never reaches the pistol.
            p.movement.movementInput = new Vector3(0f, 0f, 1f);
            p.movement.trySprint = true;
            Host.Run(0.5f);
            Fire();
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            p.movement.trySprint = false;
            p.movement.movementInput = Vector3.zero;
            Host.Run(0.5f);

            // An open wheel blocks the attack as well. After closing, the pistol is reselected and
            // given a rest before the next shot.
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
            // Unity destroys the wall only at the end of the frame. The Step lets it go, so the
            // shot passes through to the dummy.
            var wall = Wall(4f);
            Object.Destroy(wall);
            Host.Step();
            Fire();
            // The hit lands after a delay: health is unchanged just after firing and down by 20
            // within 0.14 s.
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
            // The bullet hole is parented to the wall, and the push sends the wall away from the
            // shooter along +z.
            Assert.Equal("BulletHole(Clone)", wall.transform.GetChild(0).name);
            Assert.True(wall.GetComponent<Rigidbody>().velocity.z > 0f);
        }

        [Fact]
        public void ShotsKeepTheirPaceAndSemiRefusesAHeldTriggerWhileAutoFires()
        {
            Equip("Pistol");
            Fire();
            // A second shot 0.1 s after the first is refused, and another comes 0.3 s after it.
            Host.Run(0.1f);
            Fire();
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            Host.Run(0.2f);
            // The semi pistol ignores a held trigger but takes a fresh single request.
            Fire(once: false);
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            Fire();
            Assert.Equal(10, p.pistol.currentAmmoInClip);

            Host.SetField(p.pistol, "shooting.shootingType", ShootingType.Auto);
            Host.Run(0.3f);
            // On Auto, a trigger held for 1.1 s spends four rounds, from 10 to 6.
            w.tryAttackContinuous = true;
            Host.Run(1.1f);
            w.tryAttackContinuous = false;
            Assert.Equal(6, p.pistol.currentAmmoInClip);
        }

        [Fact]
        public void AnEmptyClipClicksAndReloadsFromTheStockAfterTheDuration()
        {
            Equip("Pistol");
            // Forces an empty clip: firing clicks, and with no stock no reload starts.
            Host.SetField(p.pistol, "_currentAmmoInClip", 0);
            Fire();
            Assert.Equal("empty", p.pistol.GetComponent<AudioSource>().played.Last().clip.name);
            Assert.False(p.reloadingImage.enabled);

            w.AddAmmo("Pistol", 20);
            Host.Run(0.3f);
            // With 20 in stock, firing an empty clip starts the reload. The clip is still 0 at 1.4
            // s and full by 1.6 s, leaving 20 - 12 = 8 in stock.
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

            // Switched away mid-reload: the clip is unchanged, and the pistol comes back usable.
            Fire();
            w.tryReload = true;
            Host.Step();
            w.tryReload = false;
            Host.Run(0.5f);
            Equip("Shotgun");
            // Back on the pistol, the reload has been cancelled: the clip is still 11 and the next
            // shot spends a round.
            w.SelectWeapon(p.pistol);
            Host.Run(0.7f);
            Assert.False(p.reloadingImage.enabled);
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            Fire();
            Assert.Equal(10, p.pistol.currentAmmoInClip);
            // A full reload from 10 takes 2 from stock: 12 / 6.
            w.tryReload = true;
            Host.Step();
            w.tryReload = false;
            Host.Run(1.6f);
            Assert.Equal("12 / 6", p.ammoText.text);

            // Respawn empties both clip and stock.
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
            // Counts steps until the flash renderer turns on, between 5 and 7, then counts 2 steps
            // with both renderer and light on. The light is off afterwards.
            for (; frames < 20 && !flash.GetComponent<MeshRenderer>().enabled; frames++) Host.Step();
            Assert.InRange(frames, 5, 7);
            for (; flash.GetComponent<MeshRenderer>().enabled && flash.GetComponent<Light>().enabled; shown++) Host.Step();
            Assert.Equal(2, shown);
            Assert.False(flash.GetComponent<Light>().enabled);
            var shell = Assert.Single(Named("Shell(Clone)"));
            // One shell is thrown out with about 2 m/s along z.
            Assert.Equal(2f, shell.GetComponent<Rigidbody>().velocity.z, 1);
        }

        [Fact]
        public void ShotgunFiresPelletsForOneRoundPumpsAndReloadsShellByShell()
        {
            Equip("Shotgun");
            var wall = Wall(8f);
            w.AddAmmo("Shotgun", 10);
            // One round fires six pellets, each leaving a hole on the wall at 8 m. The pump sound
            // comes after 0.2 s and before 0.9 s.
            Fire();
            Host.Run(0.2f);
            Assert.Equal(5, p.shotgun.currentAmmoInClip);
            Assert.Equal(6, wall.transform.childCount);
            Assert.DoesNotContain(p.shotgun.GetComponent<AudioSource>().played, s => s.clip.name == "pump");
            Host.Run(0.7f);
            Assert.Contains(p.shotgun.GetComponent<AudioSource>().played, s => s.clip.name == "pump");

            // The reload image is not shown on the request's own frame, only after the reload has
            // run. By then one shell has moved from the 10 in stock to fill the clip.
            w.tryReload = true;
            Host.Step();
            Assert.False(p.reloadingImage.enabled);
            Host.Run(0.8f);
            Host.Step();
            w.tryReload = false;
            Assert.True(p.reloadingImage.enabled);
            Assert.Equal(6, p.shotgun.currentAmmoInClip);
            Assert.Equal(9, p.shotgun.currentAmmoInStock);

            // Emptied, then reloaded shell by shell: no shot until the reload ends.
            Host.SetField(p.shotgun, "_currentAmmoInClip", 0);
            Host.Run(1f);
            // From an empty clip, shells go in one at a time: 2 after about 0.85 s. A fire request
            // during the reload spends nothing.
            w.tryReload = true;
            Host.Step();
            w.tryReload = false;
            Host.Run(0.85f);
            Assert.Equal(2, p.shotgun.currentAmmoInClip);
            Fire();
            Assert.Equal(2, p.shotgun.currentAmmoInClip);
            Host.Run(2.5f);
            Assert.True(p.reloadingImage.enabled);
            Assert.Equal(5, p.shotgun.currentAmmoInClip);
            Host.Run(1f);
            Assert.True(p.reloadingImage.enabled);
            // This request, made while the reload still runs, does not fire. The clip reaches 6,
            // the reload then ends, and stock is 9 - 6 = 3.
            Fire();
            Assert.Equal(6, p.shotgun.currentAmmoInClip);
            Host.Run(1f);
            Assert.False(p.reloadingImage.enabled);
            Assert.Equal(3, p.shotgun.currentAmmoInStock);
            Fire();
            Assert.Equal(5, p.shotgun.currentAmmoInClip);
        }

        [Fact]
        public void KnifeCutsAfterItsDelayAndWaitsForTheNextAttack()
        {
            // The knife sets the arms' Attack trigger at once, but the cut lands between 0.36 and
            // 0.42 s and takes 20 to 40.
            Equip("Knife");
            var dummy = Dummy(1.5f);
            Fire();
            Assert.Contains("Attack", p.armsAnimator.triggers);
            Host.Run(0.36f);
            Assert.Equal(100f, dummy.health, 0);
            Host.Run(0.06f);
            Assert.InRange(dummy.health, 60f, 80f);
            Assert.Equal("knife-hit", AudioSource.playedAtPoint.Last().clip.name);
            // A second request just after the cut leaves health in the same range.
            Fire();
            Host.Run(0.5f);
            Assert.InRange(dummy.health, 60f, 80f);
            Object.Destroy(dummy.gameObject);

            // Only a trigger within reach: no cut.
            var far = Dummy(3f);
            // The extra box 2 m nearer puts the dummy's only in-reach collider at 1 m, and the
            // knife does not cut through it.
            Level.Box(far.gameObject, new Vector3(0f, 1.5f, -2f), Vector3.one, true);
            Host.Run(0.2f);
            Fire();
            Host.Run(1f);
            Assert.Equal(100f, far.health, 0);
            Object.Destroy(far.gameObject);
            // A wall at 1.2 m gets a Cut decal as its child and a push of more than 5 m/s along z.
            var wall = Wall(1.2f);
            Host.Run(0.2f);
            Fire();
            Host.Run(0.5f);
            Assert.Equal("Cut(Clone)", wall.transform.GetChild(0).name);
            Assert.True(wall.GetComponent<Rigidbody>().velocity.z > 5f);

            // A wall facing another way: the cut turns about its normal, lying flat on it.
            var side = Level.Make("Side", null, new Vector3(1.2f, 0f, 0f));
            Level.Box(side, new Vector3(0f, 1.5f, 0f), new Vector3(0.2f, 3f, 4f));
            // Turned to face +x, the knife hits the side wall, and the decal's forward points
            // along -x, within a degree of it.
            p.root.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Host.Run(1f);
            Fire();
            Host.Run(0.5f);
            Assert.True(Vector3.Angle(-Vector3.right, side.transform.GetChild(0).forward) < 1f);
        }
    
        [Fact]
        public void ShowingRestoresRenderersDelaysAttacksAndMovesTheModelOnlyWhileShown()
        {
            var pistolModel = p.pistol.transform.Find("Model");
            var shotgunModel = p.shotgun.transform.Find("Model");
            // The pistol's model has an authored turn, which the sway keeps as its rest.
            var authored = Quaternion.Euler(0f, 10f, 0f);
            // The model gets a 10° authored yaw, and WeaponMovement's rest is set to match, so its
            // sway returns there.
            pistolModel.localRotation = authored;
            Host.SetField(pistolModel.GetComponent<WeaponMovement>(), "initialRotation", authored);
            w.AddWeapon("Pistol");
            w.AddWeapon("Shotgun");
            Host.Step();
            Assert.True(pistolModel.GetComponent<Renderer>().enabled);
            Assert.False(p.pistol.transform.Find("MuzzleFlash").GetComponent<Renderer>().enabled);
            Assert.False(shotgunModel.GetComponent<Renderer>().enabled);
            // Right after adding, the pistol is still being shown and refuses to fire. After 0.6 s
            // it fires, and the model is back at its authored pose.
            Fire();
            Assert.Equal(12, p.pistol.currentAmmoInClip);
            Host.Run(0.6f);
            Fire();
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            Assert.Equal(0f, Quaternion.Angle(authored, pistolModel.localRotation), 1);

            var animator = pistolModel.GetComponent<Animator>();
            // Strafing with a small look drag sets Walk and sways the pistol model. The hidden
            // shotgun model is left at identity.
            p.movement.movementInput = new Vector3(1f, 0f, 0f);
            Host.Drag(p.look.gameObject, new Vector2(600f, 240f), new Vector2(20f, 0f));
            Host.Run(0.5f);
            Assert.True(animator.GetBool("Walk") && !animator.GetBool("Sprint"));
            Assert.True(Quaternion.Angle(authored, pistolModel.localRotation) > 1f);
            Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, shotgunModel.localRotation));
            p.movement.movementInput = new Vector3(0f, 0f, 1f);
            p.movement.trySprint = true;
            Host.Run(0.5f);
            Assert.True(animator.GetBool("Sprint"));
            p.movement.trySprint = false;
            p.movement.movementInput = Vector3.zero;
            // Across the jump, the model animator's triggers are exactly Jump then Land.
            p.movement.tryJump = true;
            Host.Step();
            p.movement.tryJump = false;
            Host.Run(1f);
            Assert.Equal(new[] { "Jump", "Land" }, animator.triggers);

            w.SelectWeapon(null);
            Host.Step();
            Assert.False(pistolModel.GetComponent<Renderer>().enabled);
            // A delayed hide still pending when the weapon is shown again is dropped.
            p.pistol.Hide(0.5f);
            p.pistol.Show(0f);
            Host.Run(1f);
            Assert.True(pistolModel.GetComponent<Renderer>().enabled);
        }

        [Fact]
        public void FiringKicksTheCrosshairUntilShortlyAfterTheLastShot()
        {
            Equip("Pistol");
            Host.Run(0.5f);
            Assert.Equal(40f, p.spreadArea.sizeDelta.x, 0);
            // A shot widens the spread past 70 within 0.12 s, and a second later it is back to 40.
            Fire();
            Host.Run(0.12f);
            Assert.True(p.spreadArea.sizeDelta.x > 70f);
            Host.Run(1f);
            Assert.Equal(40f, p.spreadArea.sizeDelta.x, 0);
        }

        /// <summary>
        /// The sprite of the first Image under the slot's Root.
        /// </summary>
        Sprite Icon(WeaponSlot slot) => slot.transform.Find("Root").GetComponentInChildren<UnityEngine.UI.Image>().sprite;

        [Fact]
        public void WheelAddsIntoTheChosenSlotSlowsTimeAndGivesTheWeapon()
        {
            // Rocket is refused, and the wheel does not open, so time scale stays at 1.
            Assert.False(p.wheel.OpenToAdd("Rocket"));
            Assert.Equal(1f, Time.timeScale);
            // Opening to add slows time to 0.1, hides the crosshairs, disables look, shows the add
            // button and previews the pistol in slot 0.
            Assert.True(p.wheel.OpenToAdd("Pistol"));
            Assert.Equal(0.1f, Time.timeScale);
            Assert.Equal(0f, p.crosshairs.alpha);
            Assert.False(p.look.enabled);
            Assert.True(p.addButton.activeSelf && !p.selectButton.activeSelf);
            Assert.Same(p.pistol, p.slots[0].currentWeapon.targetWeapon);
            Assert.Same(p.pistolIcon, Icon(p.slots[0]));
            Assert.Equal(new Color(0.85f, 0f, 0f, 0.7f), p.slots[0].transform.Find("Root").GetComponentInChildren<UnityEngine.UI.Image>().color);

            // Choosing slot 2 moves the preview out of slot 0 into slot 2.
            p.slots[2].Select();
            Assert.Null(p.slots[0].currentWeapon);
            Assert.Same(p.pistolIcon, Icon(p.slots[2]));
            // AddAndClose gives and equips the pistol, restores time, crosshairs and look, and
            // puts its icon on the open button.
            p.wheel.AddAndClose();
            Assert.True(w.HasWeapon("Pistol") && w.hasWeaponEquipped);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(1f, p.crosshairs.alpha);
            Assert.True(p.look.enabled);
            Assert.Same(p.pistolIcon, p.openButtonIcon.sprite);
            Host.Run(0.7f);
            Fire();
            Assert.Equal(11, p.pistol.currentAmmoInClip);
        }

        [Fact]
        public void WheelSelectsFromItsSlotsFillsUpAndEmptiesOnDeath()
        {
            // Three weapons fill slots 0 to 2 in order, leaving the wheel not full.
            foreach (var name in new[] { "Knife", "Pistol", "Shotgun" })
            {
                p.wheel.OpenToAdd(name);
                p.wheel.AddAndClose();
            }
            Assert.False(p.wheel.IsFull());
            p.wheel.OpenToSelect();
            p.slots[1].Select();
            p.wheel.SelectAndClose();
            Host.Run(0.7f);
            Fire();
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            Assert.Same(p.pistolIcon, p.openButtonIcon.sprite);

            p.wheel.OpenToSelect();
            // Choosing the empty fourth slot unequips and shows the empty icon.
            p.slots[3].Select();
            p.wheel.SelectAndClose();
            Assert.False(w.hasWeaponEquipped);
            Assert.Same(p.emptyIcon, p.openButtonIcon.sprite);

            // A second knife fills the fourth slot, and the wheel reports full.
            p.wheel.OpenToAdd("Knife");
            p.wheel.AddAndClose();
            Assert.True(p.wheel.IsFull());
            p.wheel.OpenToSelect();
            // Dying with the wheel open empties every slot, restores time and hides the wheel.
            p.health.ReceiveDamage(100f);
            Assert.All(p.slots, slot => Assert.Null(slot.currentWeapon));
            Assert.Equal(1f, Time.timeScale);
            Assert.False(p.slots[0].transform.parent.gameObject.activeSelf);
        }
    }
}
