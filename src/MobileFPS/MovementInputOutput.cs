using System;
using UnityEngine;

namespace MobileFPS
{
	/// <summary>
	/// Input flags are set by the UI; the state is kept by PlayerMovement and read by the others.
	/// </summary>
	public class MovementInputOutput : MonoBehaviour
	{
		public event Action onJump;
		public event Action onLand;

		// x strafe, z forward.
		public Vector3 movementInput { get; set; }
		public bool tryJump { get; set; }
		public bool tryCrouch { get; set; }
		public bool trySprint { get; set; }

		public Vector3 currentVelocity { get; protected set; }
		public bool isGrounded { get; protected set; }
		public bool previouslyGrounded { get; protected set; }
		public bool isWalking { get; protected set; }
		public bool isSprinting { get; protected set; }
		public bool isCrouched { get; protected set; }
		public bool isJumping { get; protected set; }
		public bool canCrouch { get; protected set; }
		public bool previouslyTriedCrouching { get; protected set; }

		protected void OnJump ()
		{
			if (onJump != null)
				onJump ();
		}

		protected void OnLand ()
		{
			if (onLand != null)
				onLand ();
		}
	}
}
