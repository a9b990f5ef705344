/*
 * Animates a weapon model from the player's movement and look input: it sets walk, sprint, jump
 * and land animator parameters and rotates the model with roll and look sway. Awake checks the
 * three inspector references and disables the component if any is missing. Otherwise it subscribes
 * to the parent Weapon's shown and hidden events, which switch Update on and off.
 */
using UnityEngine;

namespace MobileFPS
{
	[RequireComponent (typeof(Animator))]
	public class WeaponMovement : MonoBehaviour
	{
		[Header ("External References")]
		[Tooltip ("This component contains the movement input (Normally is attached on the Player object).")]
		[SerializeField] MovementInputOutput movementIO;
		[Tooltip ("This component contains rotation input (look around), normally is attached on the Player object.")]
		[SerializeField] LookAround lookAround;
		[Tooltip ("The weapon model that we will apply the sway and animations to.")]
		[SerializeField] Transform weaponModel;
		Animator thisAnimator;
		Weapon targetWeapon;

		[Header ("Strafe Sway")]
		[SerializeField, Tooltip ("How much the weapon will \"roll\" when strafing.")]
		float strafeSway = -5f;
		[Tooltip ("How fast is the rolling movement.")]
		[SerializeField] float strafeSwaySpeed = 6f;
		[SerializeField, Tooltip ("How much the weapon will rotate when looking around."), Header ("Look around Sway")]
		Vector2 lookAroundSway = new Vector2 (1f, -0.5f);
		[SerializeField, Tooltip ("How fast the weapon will rotate when looking around.")]
		float lookAroundSwaySpeed = 6f;
		Quaternion initialRotation;
		Vector3 initialPosition;
		int walkHash;
		int sprintHash;
		/// <summary>
		/// Stays false until the weapon raises OnWasShown, so Update does nothing while the weapon
		/// is hidden.
		/// </summary>
		bool shouldUpdate = false;

		void Awake ()
		{
			this.thisAnimator = this.GetComponent<Animator> ();
			this.targetWeapon = this.GetComponentInParent<Weapon> ();
			if (Application.isMobilePlatform)
				this.lookAroundSwaySpeed *= 0.25f;
			
			walkHash = Animator.StringToHash ("Walk");
			sprintHash = Animator.StringToHash ("Sprint");
			// Checked before any reference is used, so a missing one is logged, not thrown.
			if (!this.movementIO) {
				Debug.LogError ("WeaponMovement error: Please assign a MovementIO script in the inspector!");
				this.enabled = false;
				return;
			} else if (!this.lookAround) {
				Debug.LogError ("WeaponMovement error: Please assign a LookAround script in the inspector!");
				this.enabled = false;
				return;
			} else if (!this.weaponModel) {
				Debug.LogError ("WeaponMovement error: Please assign the weapon model's transform in the inspector!");
				this.enabled = false;
				return;
			}
			initialRotation = this.weaponModel.localRotation;
			initialPosition = this.weaponModel.localPosition;

			this.targetWeapon.OnWasHidden += delegate {
				shouldUpdate = false;
			};

			this.targetWeapon.OnWasShown += delegate {
				shouldUpdate = true;
			};

			this.movementIO.onLand += delegate {
				// Land is triggered only above a speed of 2, so a slow landing plays no animation.
				if (movementIO.currentVelocity.magnitude > 2)
					this.thisAnimator.SetTrigger ("Land");
			};

			this.movementIO.onJump += delegate {
				this.thisAnimator.SetTrigger ("Jump");
			};
		}

		void Update ()
		{
			if (!this.shouldUpdate)
				return;

			// These thresholds compare squared speed: 0.3 corresponds to a speed of about 0.55,
			// and 3 to about 1.73.
			this.thisAnimator.SetBool (walkHash, movementIO.isWalking && movementIO.currentVelocity.sqrMagnitude > .3f);
			this.thisAnimator.SetBool (sprintHash, movementIO.isSprinting && movementIO.currentVelocity.sqrMagnitude > 3f);

			Vector3 input = movementIO.movementInput;
			Vector2 look = lookAround.input;

			// Full strafe input of 1 with the default -5 rolls the model -5 degrees about z; look
			// input scales pitch by 1 and yaw by -0.5.
			Quaternion rollRotation = Quaternion.Euler (0, 0, strafeSway * input.x);
			Quaternion lookAroundRotation = Quaternion.Euler (lookAroundSway.x * look.y, lookAroundSway.y * look.x, 0f);
			// Takes the model's current rotation relative to initialRotation and moves it part way
			// toward the target sway. At 60 fps and a speed of 6, t is 0.1, so each frame covers
			// 10% of the remaining gap.
			Quaternion overallRotation = Quaternion.Lerp (Quaternion.Inverse (initialRotation) * this.weaponModel.localRotation, rollRotation * lookAroundRotation, Time.deltaTime * strafeSwaySpeed);

			this.weaponModel.localRotation = initialRotation * overallRotation;
		}
	}
}
