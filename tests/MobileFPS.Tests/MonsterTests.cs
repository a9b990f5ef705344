/*
 * Puts a player and zombies or spiders into a built level and steps the simulation frame by frame,
 * checking what each monster's AI does from moment to moment. The state and lists it checks are
 * private fields, read through Host by name. Until waits for a condition with a time limit, and
 * During requires one to hold on every frame. Each test moves the player by setting its transform
 * directly, which shifts it between being noticed, hidden and out of range.
 */
using System.Linq;
using MobileFPS.Example;
using UnityEngine;
using Xunit;

namespace MobileFPS.Tests
{
    // Monsters built as a scene holds them, against the player.
    public class MonsterTests : LevelTest
    {
        /// <summary>
        /// Placed 40 m out on z, so monsters built near the origin start with no target.
        /// </summary>
        readonly PlayerRig p;

        public MonsterTests()
        {
            p = Player(new Vector3(0f, 0f, 40f));
            // With regeneration off, the health drops these tests measure are not offset by
            // healing between frames.
            Host.SetField(p.health, "regenerateHealth", false);
            // The patrol goal, 6 m toward negative z, which the first test's position check relies
            // on.
            Level.Waypoint(new Vector3(0f, 0f, -6f));
        }

        static T Get<T>(GeneralAI ai, string name) => Host.GetField<T>(ai, name);

        // Runs until the condition holds, at most the given seconds; returns the seconds it took.
        static float Until(System.Func<bool> condition, float seconds)
        {
            // The condition is tested before each step, so one that already holds costs no frames.
            // The later assert turns a timeout into a test failure rather than a silent return.
            float start = Time.time;
            while (!condition() && Time.time - start < seconds) Host.Step();
            Assert.True(condition());
            return Time.time - start;
        }

        // Asserts that the condition holds on every frame for the given seconds.
        static void During(float seconds, System.Func<bool> condition)
        {
            // The check runs before each step, so it covers the first frame and stops once
            // Time.time reaches the end.
            for (float end = Time.time + seconds; Time.time < end; Host.Step()) Assert.True(condition());
        }

        [Fact]
        public void ZombiePatrolsNoticesScreamsChasesAttacksAndLetsTheDeadBe()
        {
            var z = Level.Zombie(Vector3.zero, prefabs);
            Host.Run(0.5f);
            // At 0.5 s the zombie still stands idle and starts patrolling within the next 2 s.
            Assert.Equal(EnemyState.Idle, Get<EnemyState>(z.ai, "currentState"));
            Until(() => Get<EnemyState>(z.ai, "currentState") == EnemyState.Patrol, 2f);
            Host.Run(2f);
            // Patrol speed is 0.4 to two decimals, and after 2 s of it the zombie has moved toward
            // the waypoint at z = -6.
            Assert.Equal(0.4f, z.agent.velocity.magnitude, 2);
            Assert.True(z.root.transform.position.z < -0.5f);

            p.root.transform.position = z.root.transform.position + new Vector3(0f, 0f, 7f);
            // Player 7 m ahead: still unnoticed after 0.6 s, noticed within a further 0.8 s.
            Host.Run(0.6f);
            Assert.Null(z.ai.currentTarget);
            Until(() => z.ai.currentTarget == p.target, 0.8f);
            Host.Run(0.3f);
            // The scream may or may not occur, but the state, the Scream trigger and the scream
            // clip must agree.
            bool screamed = Get<EnemyState>(z.ai, "currentState") == EnemyState.Scream;
            Assert.Equal(screamed, z.animator.triggers.Contains("Scream"));
            Assert.Equal(screamed, z.audio.played.Any(s => s.clip.name == "scream"));
            Until(() => Get<EnemyState>(z.ai, "currentState") == EnemyState.Chasing, 2.5f);
            Host.Run(0.4f);
            // Chase speed is 2.6, much faster than the 0.4 patrol.
            Assert.Equal(2.6f, z.agent.velocity.magnitude, 1);
            Until(() => Get<EnemyState>(z.ai, "currentState") == EnemyState.Attack, 3f);
            Assert.Contains("Attack", z.animator.triggers);
            Host.Run(0.2f);
            // From 100, one landed hit of 15 to 35 leaves health between 65 and 85.
            Assert.InRange(p.health.health, 65f, 85f);

            // Killing the player must clear both the current target and the list of targets inside
            // the trigger.
            p.health.ReceiveDamage(100f);
            Host.Run(0.5f);
            Assert.Null(z.ai.currentTarget);
            Assert.Empty(Get<System.Collections.Generic.List<Target>>(z.ai, "targetsInTrigger"));
        }

        [Fact]
        public void AnAllysTargetStartsTheChaseAndAShotFromTheNoticedTargetBreaksTheIdle()
        {
            var seer = Level.Zombie(new Vector3(0f, 0f, 30f), prefabs);
            var other = Level.Zombie(new Vector3(6f, 0f, 30f), prefabs);
            // A 30 s pause keeps this zombie idle, so it only gets the target by being told.
            Host.SetField(other.ai, "patrolPauseLength", new Vector2(30f, 30f));
            // The other zombie looks at the wall between it and the player.
            other.root.transform.Find("Eyes").localPosition = new Vector3(0f, 1.7f, -4f);
            // The eyes sit at z = 26 and the wall at z = 27, so the player at z = 36 is behind the
            // wall for this zombie.
            Level.Box(Level.Make("Wall", null, new Vector3(6f, 0f, 27f)), new Vector3(0f, 1.5f, 0f), new Vector3(2f, 3f, 0.2f));
            p.root.transform.position = new Vector3(3f, 0f, 36f);
            Host.Run(1.5f);
            Assert.Same(p.target, seer.ai.currentTarget);
            Until(() => other.ai.currentTarget == p.target, 1f);
            // It takes the seer's target even though it cannot see the player itself.
            Assert.False(Get<bool>(other.ai, "targetInSight"));

            var third = Level.Zombie(new Vector3(0f, 0f, 0f), prefabs);
            Host.SetField(third.ai, "patrolPauseLength", new Vector2(30f, 30f));
            p.root.transform.position = new Vector3(0f, 0f, 8f);
            Host.Run(0.5f);
            // At 8 m the player becomes a possible target, but the zombie stays idle because it
            // has not noticed yet.
            Assert.Same(p.target, Get<Target>(third.ai, "possibleTarget"));
            Assert.Equal(EnemyState.Idle, Get<EnemyState>(third.ai, "currentState"));
            // Being shot by that target ends the idle and sends the zombie toward the shooter at z
            // = +8, not to the waypoint at z = -6.
            third.target.TriggerOnWasAttacked(p.target);
            Host.Run(0.25f);
            Assert.Equal(EnemyState.Patrol, Get<EnemyState>(third.ai, "currentState"));
            // Toward the shooter, not to the waypoint behind it.
            Assert.True(third.agent.velocity.z > 0.3f);
        }

        [Fact]
        public void ALostTargetMustBeNoticedAgainAndOneThatLeavesTheTriggerIsDropped()
        {
            var z = Level.Zombie(Vector3.zero, prefabs);
            Host.SetField(z.ai, "attackDistance", 0f);
            p.root.transform.position = new Vector3(0f, 0f, 8f);
            Until(() => z.ai.currentTarget == p.target, 2f);

            // Hidden: lost after loseTargetTime, and not taken back while still hidden.
            Host.SetField(z.ai, "sightMask", 0);
            Until(() => z.ai.currentTarget == null, 8f);
            p.root.transform.position = z.root.transform.position + new Vector3(6f, 0f, 0f);
            // Moving the player 6 m to the side must not bring it back while still hidden, and the
            // zombie must not close within 5 m.
            During(2f, () => z.ai.currentTarget == null && Vector3.Distance(z.root.transform.position, p.root.transform.position) > 5f);

            // Seen again, then gone out of the trigger: dropped, back to idle or patrol.
            Host.SetField(z.ai, "sightMask", ~0);
            Until(() => z.ai.currentTarget == p.target, 1.5f);
            // At z = 40 the player is outside the trigger and must be dropped within 2.5 s, and
            // stay dropped.
            p.root.transform.position = new Vector3(0f, 0f, 40f);
            Until(() => z.ai.currentTarget == null, 2.5f);
            During(1f, () => z.ai.currentTarget == null);
            Assert.Contains(Get<EnemyState>(z.ai, "currentState"), new[] { EnemyState.Idle, EnemyState.Patrol });
        }

        [Fact]
        public void SpiderChasesSpraysPoisonSparesItsOwnAndStopsWhenOutOfRangeOrDead()
        {
            var s = Level.Spider(new Vector3(0f, 0f, 0f), prefabs);
            var particles = s.jet.GetComponent<ParticleSystem>();
            p.root.transform.position = new Vector3(0f, 0f, 10f);
            Until(() => Get<EnemyState>(s.ai, "currentState") == EnemyState.Chasing, 2f);
            Host.Run(0.3f);
            // The spider chases at 1.5, slower than the zombie's 2.6.
            Assert.Equal(1.5f, s.agent.velocity.magnitude, 1);
            Until(() => Get<EnemyState>(s.ai, "currentState") == EnemyState.Attack, 5f);
            // The jet is still off as the attack starts and is running with its sound 0.55 s
            // later.
            Assert.False(particles.isPlaying);
            Host.Run(0.55f);
            Assert.True(particles.isPlaying && s.jet.GetComponent<AudioSource>().isPlaying);
            float before = p.health.health;
            Host.Run(1f);
            // One second of spray removes 40 to 55 health.
            Assert.InRange(before - p.health.health, 40f, 55f);
            // The jet points within 1 degree of a spot 1 m above the player's feet.
            Assert.True(Vector3.Angle(s.jet.transform.forward, p.root.transform.position + Vector3.up - s.jet.transform.position) < 1f);

            // A monster-group target, set halfway between the jet and the player, is built
            // inactive and switched on only after its group is set.
            var friend = Level.Make("Friend", null, (s.jet.transform.position + p.root.transform.position) / 2f);
            friend.SetActive(false);
            Level.Box(friend, Vector3.zero, new Vector3(1f, 3f, 0.2f));
            var friendHealth = friend.AddComponent<ExplosiveBarrel>();
            Host.SetField(friend.AddComponent<Target>(), "_group", TargetGroup.Monsters);
            friend.SetActive(true);
            before = p.health.health;
            Host.Run(0.5f);
            // The ally blocks the spray yet takes no damage, which shows that allies are spared.
            Assert.Equal(before, p.health.health);
            Assert.Equal(100f, friendHealth.health);
            Object.Destroy(friend);

            // At 11 m the spider goes back to chasing and the jet stops.
            p.root.transform.position = new Vector3(0f, 0f, 11f);
            Until(() => Get<EnemyState>(s.ai, "currentState") == EnemyState.Chasing, 3f);
            Assert.False(particles.isPlaying);

            // Shot dead while spraying: the jet stops with it.
            p.root.transform.position = s.root.transform.position + new Vector3(0f, 0f, 2f);
            Until(() => particles.isPlaying, 3f);
            s.health.ReceiveDamage(150f);
            // Killed while spraying: the state is frozen from here, and the player takes no more
            // damage over the next 3 s.
            var state = Get<EnemyState>(s.ai, "currentState");
            before = p.health.health;
            Host.Run(3f);
            Assert.Equal(state, Get<EnemyState>(s.ai, "currentState"));
            Assert.Equal(before, p.health.health);
        }

        [Theory]
        [InlineData("Zombie")]
        [InlineData("Spider")]
        public void AMonsterWhoseTargetDiesMidAttackPatrolsAgainAndItsPendingJetNeverStarts(string kind)
        {
            var m = kind == "Zombie" ? Level.Zombie(Vector3.zero, prefabs) : Level.Spider(Vector3.zero, prefabs);
            // At 2 m the monster reaches Attack quickly, then the player dies in the middle of it.
            p.root.transform.position = new Vector3(0f, 0f, 2f);
            Until(() => Get<EnemyState>(m.ai, "currentState") == EnemyState.Attack, 5f);
            p.health.ReceiveDamage(100f);
            Until(() => Get<EnemyState>(m.ai, "currentState") == EnemyState.Patrol, 4f);
            Host.Run(0.5f);
            Assert.True(m.agent.velocity.magnitude > 0.3f);
            // The && short-circuit lets a monster with no jet pass, while a spider's pending jet
            // must not start.
            Assert.False(m.jet && m.jet.GetComponent<ParticleSystem>().isPlaying);
        }

        [Fact]
        public void MonsterHealthHurtsRegeneratesAndCountsTheKill()
        {
            var z = Level.Zombie(new Vector3(0f, 0f, 60f), prefabs);
            // A 10-point hit does not trigger GetHit.
            z.health.ReceiveDamage(10f);
            Assert.DoesNotContain("GetHit", z.animator.triggers);
            // Negative damage is taken as its size: 100 - 10 - 20 = 70, and this larger hit
            // triggers GetHit.
            z.health.ReceiveDamage(-20f);
            Assert.Equal(70f, z.health.health);
            Assert.Contains("GetHit", z.animator.triggers);
            Assert.StartsWith("zombie-hit", z.audio.played.Last().clip.name);
            Host.Run(2f);
            // Two seconds of regeneration bring 70 to about 72, roughly one point a second.
            Assert.Equal(72f, z.health.health, 0);
            // Restoring is capped at 100, so 72 + 50 gives 100.
            z.health.RestoreHealth(50f);
            Assert.Equal(100f, z.health.health);
            // Without hit clips, a hard hit still lands.
            Host.SetField(z.health, "getHitClips", new AudioClip[0]);
            z.health.ReceiveDamage(20f);
            Assert.Equal(80f, z.health.health);

            // A hit larger than what remains kills it: the death animation and clip play, and the
            // player's kill counter and its text go to 1.
            z.health.ReceiveDamage(120f);
            Assert.Contains("Die", z.animator.triggers);
            Assert.Equal("zombie-death1", z.audio.played.Last().clip.name);
            Assert.Equal(1, p.kills.currentDia);
            Assert.Equal("1", p.killsText.text);
            Assert.False(z.target.isAlive);
        }

        [Fact]
        public void DeathDisablesWhatIsListedTurnsOnTheRagdollInPoseAndDestroysLater()
        {
            var z = Level.Zombie(new Vector3(0f, 0f, 60f), prefabs);
            // An animated armature (hips, then a spine tilted 20 degrees) and a ragdoll copy with
            // matching names, so the ragdoll can take on the pose at death.
            var armature = Level.Make("Armature", z.root.transform);
            var hips = Level.Make("Hips", armature.transform, new Vector3(0f, 1.1f, 0.1f));
            var spine = Level.Make("Spine", hips.transform, new Vector3(0f, 0.4f, 0f));
            spine.transform.localRotation = Quaternion.Euler(20f, 0f, 0f);
            var ragdoll = Level.Make("Ragdoll", z.root.transform);
            var ragdollHips = Level.Make("Hips", ragdoll.transform);
            var ragdollSpine = Level.Make("Spine", ragdollHips.transform, new Vector3(0f, 0.4f, 0f));
            ragdoll.SetActive(false);
            Host.SetField(z.events, "hasRagdoll", true);
            Host.SetField(z.events, "ragdollRoot", ragdoll);
            Host.SetField(z.events, "ragdollPelvis", ragdollHips.transform);
            Host.SetField(z.events, "animatedArmature", armature.transform);
            Host.SetField(z.events, "objectsToDisable", new[] { armature });
            // One frame so the fields just set are in place before the death.
            Host.Step();

            z.health.ReceiveDamage(150f);
            Assert.False(z.ai.enabled || z.agent.enabled || z.body.enabled || armature.activeSelf);
            Assert.True(ragdoll.activeSelf);
            // The ragdoll hips move to the animated hips and the spine takes their rotation.
            // Rotations are compared as strings, so tiny float differences do not fail the test.
            Assert.Equal(hips.transform.position, ragdollHips.transform.position);
            Assert.Equal(spine.transform.rotation.ToString(), ragdollSpine.transform.rotation.ToString());
            Host.Run(4.9f);
            // Unity's bool conversion of the object shows it still exists at 4.9 s and is
            // destroyed by 5.1 s.
            Assert.True(z.root);
            Host.Run(0.2f);
            Assert.False(z.root);
        }

        [Fact]
        public void TargetIsAliveWithItsHealthAndKnowsItsColliders()
        {
            var z = Level.Zombie(new Vector3(0f, 0f, 60f), prefabs);
            Assert.True(z.target.ContainsCollider(z.body));
            // The zombie's body and its hand's damage trigger both count as its own colliders, and
            // the player's controller does not.
            Assert.True(z.target.ContainsCollider(z.hand.GetDamageTrigger()));
            Assert.False(z.target.ContainsCollider(p.controller));
            Assert.True(z.target.isAlive);
            z.health.ReceiveDamage(100f);
            Assert.False(z.target.isAlive);
        }
    }
}
