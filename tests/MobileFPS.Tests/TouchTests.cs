/*
 * xUnit tests that play the touch controls through Host's pointer calls on the joystick and look
 * area, and through the buttons' SetDownState and SetUpState. Unlike LevelTest.Player, the rig is
 * built with its touch input left on, so these inputs reach movement, weapons and look. Each drag
 * starts with a pointer-down at the stick's resting point.
 */
using MobileFPS.Example;
using UnityEngine;
using Xunit;

namespace MobileFPS.Tests
{
    // The touch screen played as the stand-in's host does: pointer events on the joystick and the
    // look area, and the buttons' pointer events through SetDownState and SetUpState.
    public class TouchTests : LevelTest
    {
        readonly PlayerRig p;
        /// <summary>
        /// The joystick's resting screen point. Every drag starts here, and releasing puts the
        /// stick back here.
        /// </summary>
        readonly Vector2 stick = new Vector2(100f, 100f);

        public TouchTests()
        {
            // Built directly, not through Player, so touch input stays enabled.
            p = new PlayerRig(Vector3.zero, prefabs);
            Host.Run(0.1f);
        }

        /// <summary>
        /// Presses at the rest point, then drags once to the target, with the delta measured from
        /// the rest point.
        /// </summary>
        void Drag(Vector2 to)
        {
            Host.PointerDown(p.joystick.gameObject, stick);
            Host.Drag(p.joystick.gameObject, to, to - stick);
        }

        // Held for two frames: one to reach the input, one for the movement's physics step.
        void Press(ButtonHandler button)
        {
            button.SetDownState();
            Host.Run(0.04f);
            button.SetUpState();
        }

        [Fact]
        public void DraggingTheStickWalksAndReleasingStops()
        {
            // A 60-pixel drag up walks forward at 3.5 m/s and covers more than 4 m in 2 s.
            Drag(stick + new Vector2(0f, 60f));
            Host.Run(2f);
            Assert.True(p.root.transform.position.z > 4f);
            Assert.Equal(3.5f, p.movement.currentVelocity.magnitude, 1);
            // After release and a second to slow down, the player moves less than 0.001 m over the
            // next half second.
            Host.PointerUp(p.joystick.gameObject, stick);
            Host.Run(1f);
            float stopped = p.root.transform.position.z;
            Host.Run(0.5f);
            Assert.Equal(stopped, p.root.transform.position.z, 3);
        }

        [Fact]
        public void ButtonsJumpCrouchSprintFireAndReload()
        {
            int jumps = 0;
            p.movement.onJump += () => jumps++;
            // A jump held for 0.1 s is raised once and marks the player as jumping.
            p.jump.SetDownState();
            Host.Run(0.1f);
            Assert.Equal(1, jumps);
            Assert.True(p.movement.isJumping);
            p.jump.SetUpState();
            Host.Run(1f);

            // Each crouch press toggles: one press crouches, the next stands.
            Press(p.crouch);
            Assert.True(p.movement.isCrouched);
            Host.Run(0.2f);
            Press(p.crouch);
            Assert.False(p.movement.isCrouched);

            p.sprint.SetDownState();
            Drag(stick + new Vector2(0f, 60f));
            Host.Run(0.5f);
            Assert.True(p.movement.isSprinting);
            p.sprint.SetUpState();
            Host.PointerUp(p.joystick.gameObject, stick);
            Host.Run(1f);

            p.weapons.AddWeapon("Pistol");
            p.weapons.AddAmmo("Pistol", 30);
            Host.Run(0.7f);
            // With the semi pistol, holding fire for a second spends one round. Switched to Auto,
            // the same hold spends three or four.
            p.fire.SetDownState();
            Host.Run(1f);
            Assert.Equal(11, p.pistol.currentAmmoInClip);
            p.fire.SetUpState();
            Host.SetField(p.pistol, "shooting.shootingType", ShootingType.Auto);
            p.fire.SetDownState();
            Host.Run(1f);
            p.fire.SetUpState();
            Assert.InRange(p.pistol.currentAmmoInClip, 7, 8);

            // Reload shows the reloading image, and the clip is back to 12 from the 30 in stock
            // within 2 s.
            Press(p.reload);
            Assert.True(p.reloadingImage.enabled);
            Host.Run(2f);
            Assert.Equal(12, p.pistol.currentAmmoInClip);
        }

        [Fact]
        public void TheStickStaysWithinItsScaledRangeAndRecentres()
        {
            // At scale factor 2 a 300-pixel drag stops the stick 96 pixels out, and horizontal
            // input saturates at 1.
            p.canvas.scaleFactor = 2f;
            Drag(stick + new Vector2(300f, 0f));
            Assert.Equal(stick.x + 96f, p.joystick.transform.position.x, 1);
            Assert.Equal(1f, p.joystick.GetHorizontalInput(), 2);
            // A 50-pixel drag at (-30, -40) gives direction (-0.6, -0.8), scaled by 50/96 of full
            // travel.
            Drag(stick + new Vector2(-30f, -40f));
            Assert.Equal(-0.6f * 50f / 96f, p.joystick.GetHorizontalInput(), 2);
            Assert.Equal(-0.8f * 50f / 96f, p.joystick.GetVerticalInput(), 2);
            // Release puts the stick back at rest and zeroes the input.
            Host.PointerUp(p.joystick.gameObject, stick);
            Assert.Equal((Vector3)stick, p.joystick.transform.position);
            Assert.Equal(0f, p.joystick.GetVerticalInput());
        }

        [Fact]
        public void ButtonStateFollowsPressesAndEveryPressIsRaised()
        {
            int downs = 0;
            p.reload.OnButtonDown += () => downs++;
            p.reload.SetDownState();
            Assert.Equal(ButtonState.Down, p.reload.state);
            // A second SetDownState while already down still raises OnButtonDown, so downs reaches
            // 2.
            p.reload.SetDownState();
            p.reload.SetUpState();
            Assert.Equal(ButtonState.Up, p.reload.state);
            Assert.Equal(2, downs);
        }

        [Fact]
        public void LookingTurnsBodyAndCameraWithinThePitchClampButNotWithTheWheelOpen()
        {
            var area = p.look.gameObject;
            // A (150, 100) pixel drag becomes look input (30, 20), a fifth of the pixels. It yaws
            // the body 30° and pitches the camera up 20°.
            Host.Drag(area, new Vector2(600f, 200f), new Vector2(150f, 100f));
            Host.Step();
            Assert.Equal(new Vector2(30f, 20f), p.look.input);
            Assert.Equal(Quaternion.Euler(0f, 30f, 0f).ToString(), p.root.transform.rotation.ToString());
            Assert.Equal(Quaternion.Euler(-20f, 0f, 0f).ToString(), p.camera.transform.localRotation.ToString());
            // The input lasts one frame and is zero on the next.
            Host.Step();
            Assert.Equal(Vector2.zero, p.look.input);

            // A 1000-pixel upward drag stops at the -80° pitch clamp.
            Host.Drag(area, new Vector2(600f, 200f), new Vector2(0f, 1000f));
            Host.Step();
            Assert.Equal(Quaternion.Euler(-80f, 0f, 0f).ToString(), p.camera.transform.localRotation.ToString());

            // With the wheel open, dragging no longer turns the body.
            p.wheel.OpenToSelect();
            var before = p.root.transform.rotation;
            Host.Drag(area, new Vector2(600f, 200f), new Vector2(150f, 0f));
            Host.Run(0.2f);
            Assert.Equal(before.ToString(), p.root.transform.rotation.ToString());
        }
    }
}
