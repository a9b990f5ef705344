/*
 * xUnit tests that build a player rig at the origin on the seeded level and let it run for a tenth
 * of a second. Each test then drives the rig's health, events, movement flags, weapons and message
 * stack directly, and checks the HUD's texts and images and the clips played at a point. Time
 * passes only through Host.Run and Host.Step, so every assertion reads the state after a known
 * span. The two list properties turn the recorded point sounds and the stack's Text children into
 * plain string lists for comparison.
 */
using System.Collections.Generic;
using System.Linq;
using MobileFPS.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MobileFPS.Tests
{
    // The player with PlayerEvents on its root and the HUD under it.
    public class PlayerTests : LevelTest
    {
        /// <summary>
        /// The rig for this test. xUnit builds the class anew for each fact, so every test starts
        /// with a fresh player.
        /// </summary>
        readonly PlayerRig p;

        public PlayerTests()
        {
            p = Player(Vector3.zero);
            // Lets the rig's components run their start-up frames before a test touches them.
            Host.Run(0.1f);
        }

        /// <summary>
        /// Clip names from AudioSource.playedAtPoint in play order, rebuilt on every read.
        /// </summary>
        List<string> PlayedAtPoint => AudioSource.playedAtPoint.Select(s => s.clip.name).ToList();
        /// <summary>
        /// Texts of the stack's Text children in hierarchy order, which the tests read as newest
        /// first.
        /// </summary>
        List<string> Messages => p.messages.GetComponentsInChildren<Text>().Select(t => t.text).ToList();

        [Fact]
        public void DamageShowsInTheTextHurtsRegeneratesAndRestores()
        {
            // 100 - 30 leaves 70. The text shows a whole number, and one pain clip is recorded.
            p.health.ReceiveDamage(30f);
            Assert.Equal("70", p.healthText.text);
            Assert.Equal(new[] { "pain" }, PlayedAtPoint);
            // A negative amount still hurts: 70 - 20.4 = 49.6, shown rounded as "50". The next hit
            // of 5 leaves 44.6.
            p.health.ReceiveDamage(-20.4f);
            Assert.Equal("50", p.healthText.text);
            p.health.ReceiveDamage(5f);
            Assert.Equal(44.6f, p.health.health, 1);
            // Three hits leave only two clips recorded, so not every hit plays one.
            Assert.Equal(2, PlayedAtPoint.Count);

            // Five seconds of regeneration bring 44.6 to about 49.6, close to one point a second.
            Host.Run(5f);
            Assert.Equal(49.6f, p.health.health, 0);
            p.health.RestoreHealth(20f);
            Assert.Equal(69.6f, p.health.health, 0);
            // Uncapped, 69.6 plus 40 s would exceed 100. Health stops at 100, and the text
            // follows.
            Host.Run(40f);
            Assert.Equal(100f, p.health.health);
            Assert.Equal("100", p.healthText.text);
        }

        [Fact]
        public void DeathIsRaisedOnceWithClipAndMessageAndRespawnRestores()
        {
            int deaths = 0;
            p.events.OnDeath += () => deaths++;
            // The first hit kills. The second lands on a dead player and must not raise OnDeath
            // again.
            p.health.ReceiveDamage(150f);
            p.health.ReceiveDamage(10f);
            Host.Step();
            Assert.Equal(1, deaths);
            Assert.Contains("death", PlayedAtPoint);
            Assert.Equal(new[] { "Rest in peace!" }, Messages);

            // Respawn restores full health at once, without a frame passing.
            p.events.TriggerOnRespawn();
            Assert.Equal(100f, p.health.health);
            // A 100 m drop kills on landing within 4 s, and its message goes on top of the death
            // message.
            p.root.transform.position = new Vector3(0f, 100f, 0f);
            Host.Run(4f);
            Assert.Equal(2, deaths);
            Assert.Equal("I believe I can fly... I ... ouch..", Messages.First());
        }

        [Fact]
        public void HardLandingTakesDamageInProportion()
        {
            var changes = new List<(float delta, HealthChangeType type)>();
            // Regeneration ticks are skipped so that only the fall's change is caught.
            p.events.OnHealthChanged += (delta, health, type) => { if (type != HealthChangeType.Regeneration) changes.Add((delta, type)); };
            // Holds the jump flag for a single frame. An ordinary jump's landing must cost
            // nothing.
            p.movement.tryJump = true;
            Host.Step();
            p.movement.tryJump = false;
            Host.Run(1.5f);
            Assert.Empty(changes);

            // Dropped from 20 m: exactly one FallDamage change is expected.
            p.root.transform.position = new Vector3(0f, 20f, 0f);
            Host.Run(2f);
            var fall = Assert.Single(changes);
            Assert.Equal(HealthChangeType.FallDamage, fall.type);
            // Landing at about sqrt(2 * 20 * 20) = 28 m/s of 60 does about 47 of 100.
            Assert.InRange(-fall.delta, 42f, 50f);
            Assert.Equal("hard-land", PlayedAtPoint.Last());
        }

        [Fact]
        public void MessagesStackNewestFirstFadeAndGoAndASecondStackGoes()
        {
            p.messages.DisplayMessage("one");
            p.messages.DisplayMessage("two");
            // The later message sits first.
            Assert.Equal(new[] { "two", "one" }, Messages);
            Host.Run(1.4f);
            // At 1.4 s the top message is still fully opaque. At 2.4 s it is partway faded, and by
            // 5.4 s all messages are gone.
            Assert.Equal(1f, p.messages.GetComponentInChildren<Text>().color.a);
            Host.Run(1f);
            Assert.InRange(p.messages.GetComponentInChildren<Text>().color.a, 0.02f, 0.9f);
            Host.Run(3f);
            Assert.Empty(Messages);

            var second = Level.Make("SecondStack", null, typeof(RectTransform));
            second.AddComponent<MessageStack>();
            // A second MessageStack removes itself within a frame. Unity's bool conversion of a
            // destroyed object is false, and the singleton stays the first stack.
            Host.Step();
            Assert.False(second);
            Assert.Same(p.messages, MessageStack.instance);
        }

        [Fact]
        public void BloodShowsForBigHitsFadesStaysOnDeathAndGoesOnRespawn()
        {
            // A 5-point hit is too small to show blood.
            p.health.ReceiveDamage(5f);
            Host.Step();
            Assert.False(p.bloodImage.gameObject.activeSelf);
            // A 20-point hit shows the overlay at alpha 0.3, and it is hidden again within 2 s.
            p.health.ReceiveDamage(20f);
            Assert.True(p.bloodImage.gameObject.activeSelf);
            Assert.Equal(0.3f, p.bloodImage.color.a, 2);
            Host.Run(2f);
            Assert.False(p.bloodImage.gameObject.activeSelf);

            p.health.ReceiveDamage(20f);
            // Dying keeps the overlay shown at 0.7 alpha beyond the usual fade time. Only respawn
            // hides it.
            p.health.ReceiveDamage(100f);
            Host.Run(2f);
            Assert.True(p.bloodImage.gameObject.activeSelf);
            Assert.Equal(0.7f, p.bloodImage.color.a, 2);
            p.events.TriggerOnRespawn();
            Assert.False(p.bloodImage.gameObject.activeSelf);
        }

        [Fact]
        public void AmmoTextFollowsTheEquippedWeaponOnly()
        {
            p.weapons.AddWeapon("Pistol");
            // Read as clip / stock: a new pistol has 12 in the clip and nothing in stock.
            Assert.Equal("12 / 0", p.ammoText.text);
            // Adding a second weapon leaves the pistol equipped, so the shotgun's ammo never
            // reaches the text.
            p.weapons.AddWeapon("Shotgun");
            Assert.True(p.weapons.AddAmmo("Pistol", 30));
            Assert.Equal("12 / 30", p.ammoText.text);
            Assert.True(p.weapons.AddAmmo("Shotgun", 10));
            Assert.Equal("12 / 30", p.ammoText.text);

            // With no weapon selected the text is empty, and death empties it too.
            p.weapons.SelectWeapon(null);
            Assert.Equal("", p.ammoText.text);
            p.weapons.SelectWeapon(p.pistol);
            Assert.Equal("12 / 30", p.ammoText.text);
            p.health.ReceiveDamage(100f);
            Assert.Equal("", p.ammoText.text);
        }

        /// <summary>
        /// Runs the given time, then reads the crosshair's spread size in pixels.
        /// </summary>
        Vector2 Spread(float seconds)
        {
            Host.Run(seconds);
            return p.spreadArea.sizeDelta;
        }

        [Fact]
        public void CrosshairSpreadFollowsMovementAndTheWeapon()
        {
            // Idle 40, walking 48, sprinting 60, crouch-walking 32. Just after a jump the spread
            // is above 60.
            Assert.Equal(40f, Spread(1f).x, 0);
            p.movement.movementInput = new Vector3(0f, 0f, 1f);
            Assert.Equal(48f, Spread(1f).x, 0);
            p.movement.trySprint = true;
            Assert.Equal(60f, Spread(1f).x, 0);
            p.movement.trySprint = false;
            p.movement.tryCrouch = true;
            Assert.Equal(32f, Spread(1f).x, 0);
            p.movement.tryCrouch = false;
            p.movement.movementInput = Vector3.zero;
            p.movement.tryJump = true;
            Host.Step();
            p.movement.tryJump = false;
            Assert.True(Spread(0.25f).x > 60f);

            Host.Run(1f);
            p.weapons.AddWeapon("Pistol");
            // Sets the pistol's crosshair factor to 1.5, then reselects it so the equip runs
            // again. Idle then gives 40 × 1.5 = 60.
            Host.SetField(p.pistol, "_crosshairSize", 1.5f);
            p.weapons.SelectWeapon(null);
            p.weapons.SelectWeapon(p.pistol);
            Assert.Equal(60f, Spread(1f).x, 0);
        }

        /// <summary>
        /// The object is built inactive so that Target's _group is set before its Awake and
        /// OnEnable run on activation.
        /// </summary>
        GameObject Thing(TargetGroup group, float z)
        {
            var thing = Level.Make("Thing", null, new Vector3(0f, 0f, z));
            thing.SetActive(false);
            Level.Box(thing, new Vector3(0f, 1.5f, 0f), Vector3.one);
            thing.AddComponent<ExplosiveBarrel>();
            Host.SetField(thing.AddComponent<Target>(), "_group", group);
            thing.SetActive(true);
            return thing;
        }

        [Fact]
        public void CrosshairColourTellsEnemyFromFriendAndRaysPassThroughTheSpread()
        {
            var parts = p.crosshair.GetComponentsInChildren<Image>();
            Host.Step();
            Assert.All(parts, i => Assert.Equal(Color.white, i.color));
            // A Monsters target 5 m ahead turns every crosshair part red, and a Player-group
            // target turns them green.
            var enemy = Thing(TargetGroup.Monsters, 5f);
            Host.Step();
            Assert.All(parts, i => Assert.Equal(Color.red, i.color));
            // Unity destroys the enemy at the end of the frame, so the friend is placed while the
            // enemy still exists.
            Object.Destroy(enemy);
            Thing(TargetGroup.Player, 5f);
            Host.Run(0.04f);
            Assert.All(parts, i => Assert.Equal(Color.green, i.color));

            // 40 pixels of 480 through a 60 degree camera is about 5 degrees across.
            for (int i = 0; i < 50; i++)
            {
                var ray = p.crosshair.GetRandomRay();
                Assert.InRange(Vector3.Angle(ray.direction, Vector3.forward), 0f, 4f);
                Assert.InRange(ray.direction.x, -0.05f, 0.05f);
            }
            // Two rays in a row differ, so each call draws a new random point.
            Assert.NotEqual(p.crosshair.GetRandomRay().direction, p.crosshair.GetRandomRay().direction);
        }
    }
}
