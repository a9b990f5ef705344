/*
 * Drives PlayerMovement on a player standing on ground by setting the same input fields and flags
 * the touch UI sets, stepping frames, and reading back velocity, controller height, flags and the
 * clips recorded on each foot's audio source. Press turns a flag on for exactly one frame, which
 * is how the crouch toggle and the jump are fired. The sprint tests read its private sprint
 * reserve by name. The footstep tests count and order the recorded clips to check the step
 * spacing, volume and choice of clip.
 */
using System.Linq;
using MobileFPS.Example;
using UnityEngine;
using Xunit;

namespace MobileFPS.Tests
{
    // PlayerMovement on a CharacterController standing on the ground; input set as the UI would.
    public class MovementTests : LevelTest
    {
        readonly PlayerRig p;
        readonly PlayerMovement m;

        public MovementTests()
        {
            p = Player(Vector3.zero);
            m = p.movement;
            // 0.2 s lets the controller settle on the ground before each test.
            Host.Run(0.2f);
        }

        /// <summary>
        /// Only the horizontal speed, so gravity's vertical part does not count.
        /// </summary>
        float Speed => new Vector3(m.currentVelocity.x, 0f, m.currentVelocity.z).magnitude;

        /// <summary>
        /// A single frame of true, then false, so the input is read as one press rather than held.
        /// </summary>
        void Press(System.Action<bool> input)
        {
            input(true);
            Host.Step();
            input(false);
        }

        [Fact]
        public void WalksAlongItsFacingAtEachDirectionsSpeedAndStops()
        {
            // Facing +x, so forward input must move the player along x while z stays near 0.
            p.root.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            m.movementInput = new Vector3(0f, 0f, 1f);
            Host.Run(0.2f);
            // Speed builds up over time: between 0.5 and 3 after 0.2 s, and 3.5 forward once at
            // full speed.
            Assert.InRange(Speed, 0.5f, 3f);
            Host.Run(1.5f);
            Assert.Equal(3.5f, Speed, 1);
            Assert.True(p.root.transform.position.x > 3f && Mathf.Abs(p.root.transform.position.z) < 0.1f);
            Assert.True(m.isWalking && m.isGrounded);

            m.movementInput = new Vector3(1f, 0f, 0f);
            Host.Run(1.5f);
            // Sideways and backward both run at 3, slower than forward.
            Assert.Equal(3f, Speed, 1);
            m.movementInput = new Vector3(0f, 0f, -1f);
            Host.Run(2f);
            Assert.Equal(3f, Speed, 1);

            m.movementInput = Vector3.zero;
            Host.Run(1f);
            Assert.Equal(0f, Speed, 2);
            Assert.False(m.isWalking);
        }

        [Fact]
        public void SprintIsFasterDrainsAndRecoversAfterTheDelay()
        {
            // A one-second sprint reserve, so it runs out within the test.
            Host.SetField(m, "sprinting.duration", 1f);
            m.movementInput = new Vector3(0f, 0f, 1f);
            m.trySprint = true;
            Host.Run(0.8f);
            Assert.True(m.isSprinting);
            // Still speeding up at 0.8 s, just under 6.
            Assert.InRange(Speed, 5.8f, 5.95f);
            Host.Run(0.4f);
            Assert.False(m.isSprinting);
            // Empty by 1.2 s, which ends the sprint.
            Assert.Equal(0f, Host.GetField<float>(m, "remainedSprint"));

            Host.Run(1.5f);
            // Nothing comes back during the following 1.5 s, so recovery waits for a delay. The
            // loop then waits for the first regained amount.
            Assert.Equal(0f, Host.GetField<float>(m, "remainedSprint"));
            while (Host.GetField<float>(m, "remainedSprint") == 0f) Host.Step();

            // Recovery per second: walkRecoverSpeed (2) walking, the faster standRecoverSpeed (4) standing.
            float before = Host.GetField<float>(m, "remainedSprint");
            Host.Run(0.1f);
            // 0.1 s × 2 per second = 0.2 while walking, and 0.1 × 4 = 0.4 while standing.
            Assert.Equal(0.2f, Host.GetField<float>(m, "remainedSprint") - before, 3);
            m.movementInput = Vector3.zero;
            before = Host.GetField<float>(m, "remainedSprint");
            Host.Run(0.1f);
            Assert.Equal(0.4f, Host.GetField<float>(m, "remainedSprint") - before, 3);
            m.movementInput = new Vector3(0f, 0f, 1f);
            m.trySprint = true;
            Host.Step();
            // Even the small reserve regained so far is enough to sprint again.
            Assert.True(m.isSprinting);
        }

        [Fact]
        public void CrouchTogglesAndCannotStandUnderSomething()
        {
            Press(v => m.tryCrouch = v);
            Host.Run(0.5f);
            Assert.True(m.isCrouched);
            Assert.Equal(1f, p.controller.height);
            Press(v => m.tryCrouch = v);
            Host.Run(0.5f);
            Assert.False(m.isCrouched);
            Assert.Equal(2f, p.controller.height);

            Press(v => m.tryCrouch = v);
            Host.Run(0.5f);
            // A shelf 1.6 m up over the crouched player, so the second press cannot stand it up.
            Level.Box(new GameObject("Shelf"), new Vector3(0f, 1.6f, 0f), new Vector3(2f, 0.2f, 2f));
            Press(v => m.tryCrouch = v);
            Host.Run(0.5f);
            Assert.True(m.isCrouched);
            Assert.Equal(1f, p.controller.height);
        }

        [Fact]
        public void JumpRaisesOnJumpLiftsAndLandsAndStandsUpFromACrouch()
        {
            int jumps = 0, lands = 0;
            float top = 0f;
            m.onJump += () => jumps++;
            m.onLand += () => lands++;
            Press(v => m.tryCrouch = v);
            Host.Run(0.3f);
            // From a crouch, the jump fires onJump in the same frame and stands the player up.
            Press(v => m.tryJump = v);
            Assert.Equal(1, jumps);
            Assert.False(m.isCrouched);
            // At most 100 frames, until the first landing. The player must stay ungrounded the
            // whole time, and the peak is tracked.
            for (int i = 0; i < 100 && lands == 0; i++)
            {
                Host.Step();
                top = Mathf.Max(top, p.root.transform.position.y);
                if (lands == 0) Assert.False(m.isGrounded);
            }
            Assert.Equal(1, lands);
            // The peak lands between 0.8 and 1.2 m.
            Assert.InRange(top, 0.8f, 1.2f);
            Assert.True(m.isGrounded && !m.isJumping);
        }

        [Fact]
        public void WalkingIntoABoxPushesIt()
        {
            var box = Level.Make("Box", null, new Vector3(0f, 0f, 2f), typeof(Rigidbody));
            Level.Box(box, new Vector3(0f, 0.5f, 0f), Vector3.one);
            m.movementInput = new Vector3(0f, 0f, 1f);
            Host.Run(1f);
            // Walking 1 s into the box, which sits 2 m ahead, gives it a z velocity above 1.
            Assert.True(box.GetComponent<Rigidbody>().velocity.z > 1f);
        }

        [Fact]
        public void FootstepsFollowTheDistanceOnAlternatingFeetWithEachGaitsVolume()
        {
            Host.SetField(p.footsteps, "playMethod", FootstepsPlayMethod.Sequential);
            m.movementInput = new Vector3(0f, 0f, 1f);
            Host.Run(3f);
            float walked = p.root.transform.position.z;
            var left = p.leftFoot.played;
            var right = p.rightFoot.played;
            // One step per 1.8 m walked: the count is the distance over 1.8, or one fewer.
            Assert.InRange(left.Count + right.Count, (int)(walked / 1.8f) - 1, (int)(walked / 1.8f));
            // The right foot steps first, so it has the same number of steps as the left or one
            // more.
            Assert.InRange(right.Count - left.Count, 0, 1);
            Assert.All(left.Concat(right), s => Assert.Equal(0.35f, s.volume));
            // Sequential: the next clip each step, the first step on the right foot.
            Assert.Equal("step2", right[0].clip.name);
            Assert.Equal("step3", left[0].clip.name);
            Assert.Equal("step1", right[1].clip.name);

            left.Clear(); right.Clear();
            Press(v => m.tryCrouch = v);
            Host.Run(2f);
            Assert.All(left.Concat(right), s => Assert.Equal(0.2f, s.volume));
            // Crouched, the volume drops to 0.2 and the steps are at most (int)(2 × 3.5 × 0.6 / 1)
            // = (int)4.2 = 4.
            Assert.InRange(left.Count + right.Count, 1, (int)(2f * 3.5f * 0.6f / 1f));
            Press(v => m.tryCrouch = v);
            m.trySprint = true;
            // Half a second to reach sprint speed before counting; the 2 s of sprint then gives 5
            // to 8 steps at 0.7 volume.
            Host.Run(0.5f);
            left.Clear(); right.Clear();
            Host.Run(2f);
            Assert.All(left.Concat(right), s => Assert.Equal(0.7f, s.volume));
            Assert.InRange(left.Count + right.Count, 5, 8);
        }

        [Fact]
        public void RandomPlayMethodsPickAsTheyShould()
        {
            var footsteps = p.footsteps;
            Host.SetField(footsteps, "playMethod", FootstepsPlayMethod.RandomExcludeLast);
            m.movementInput = new Vector3(0f, 0f, 1f);
            Host.Run(20f);
            // Rebuilds the order of the steps by taking right and left in turn, starting with the
            // right, because each foot records its steps separately.
            var order = Enumerable.Range(0, p.leftFoot.played.Count + p.rightFoot.played.Count).Select(i => i % 2 == 0 ? p.rightFoot.played[i / 2] : p.leftFoot.played[i / 2]).Select(s => s.clip.name).ToList();
            Assert.True(order.Count > 20);
            // RandomExcludeLast never plays the same clip twice in a row, yet over more than 20
            // steps it uses all three.
            for (int i = 1; i < order.Count; i++) Assert.NotEqual(order[i - 1], order[i]);
            Assert.Equal(3, order.Distinct().Count());

            p.leftFoot.played.Clear(); p.rightFoot.played.Clear();
            Host.SetField(footsteps, "playMethod", FootstepsPlayMethod.Random);
            Host.Run(20f);
            var random = p.leftFoot.played.Concat(p.rightFoot.played).Select(s => s.clip.name).ToList();
            Assert.Equal(3, random.Distinct().Count());
        }

        [Fact]
        public void JumpAndHardLandingClipsButNoStepsInTheAir()
        {
            Host.Run(1f);
            Press(v => m.tryJump = v);
            // The jump clip plays on the left foot's source.
            Assert.Equal("jump", p.leftFoot.played.Last().clip.name);
            m.movementInput = new Vector3(0f, 0f, 1f);
            Host.Run(0.3f);
            Assert.False(m.isGrounded);
            // Walking in the air for 0.3 s adds no step clips to either foot.
            Assert.Single(p.leftFoot.played);
            Assert.Empty(p.rightFoot.played);
            Host.Run(0.5f);
            Assert.Equal(new[] { "jump", "land" }, p.leftFoot.played.Select(s => s.clip.name));

            // A second landing within minTimeBetweenLandings plays nothing.
            Press(v => m.tryJump = v);
            Host.Run(0.8f);
            Assert.Equal(1, p.leftFoot.played.Count(s => s.clip.name == "land"));
            Host.Run(1f);
            Press(v => m.tryJump = v);
            Host.Run(0.8f);
            Assert.Equal(2, p.leftFoot.played.Count(s => s.clip.name == "land"));
        }
    }
}
