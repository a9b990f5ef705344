using UnityEngine;

namespace MobileFPS
{
	/// <summary>
	/// Hands the touch controls (the joystick and the buttons) on to the movement and combat
	/// input each frame.
	/// </summary>
	public class TouchInput : MonoBehaviour
	{
		[SerializeField, Tooltip ("The stick that moves the player.")]
		Joystick joystick;
		[SerializeField, Tooltip ("Makes the player jump while held.")]
		ButtonHandler jumpButton;
		[SerializeField, Tooltip ("Toggles crouching on each press.")]
		ButtonHandler crouchButton;
		[SerializeField, Tooltip ("Makes the player sprint while held.")]
		ButtonHandler sprintButton;
		[SerializeField, Tooltip ("Fires the equipped weapon.")]
		ButtonHandler fireButton;
		[SerializeField, Tooltip ("Reloads the equipped weapon.")]
		ButtonHandler reloadButton;
		[SerializeField, Tooltip ("Normally the PlayerMovement script attached to the player.")]
		MovementInputOutput movementIO;
		[SerializeField, Tooltip ("Normally the WeaponsManager script attached to the player.")]
		CombatInputOutput combatIO;
		bool firePressed;

		void Start ()
		{
			this.fireButton.OnButtonDown += () => this.firePressed = true;
		}

		void Update ()
		{
			this.movementIO.movementInput = new Vector3 (this.joystick.GetHorizontalInput (), 0f, this.joystick.GetVerticalInput ());
			this.movementIO.tryJump = this.jumpButton.state == ButtonState.Down;
			this.movementIO.tryCrouch = this.crouchButton.state == ButtonState.Down;
			this.movementIO.trySprint = this.sprintButton.state == ButtonState.Down;
			this.combatIO.tryReload = this.reloadButton.state == ButtonState.Down;
			this.combatIO.tryAttackContinuous = this.fireButton.state == ButtonState.Down;
			// True for one frame after each press.
			this.combatIO.tryAttackOnce = this.firePressed;
			this.firePressed = false;
		}
	}
}
