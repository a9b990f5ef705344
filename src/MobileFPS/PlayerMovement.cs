using UnityEngine;
using System.Collections;

namespace MobileFPS
{
//=========================== Define a serializable classes to group variables in the inspector ===========================
    [System.Serializable]
    public class MovementSettings
    {
        /// <summary>
        /// Speeds are in metres per second. Strafe or back speed replaces forward speed when that
        /// input axis is active.
        /// </summary>
        public float	forwardSpeed   = 3.5f;   // Maximum forward speed
        public float	strafeSpeed    = 3f;     // Maximum speed across the direction faced
        public float	backSpeed	   = 3f;     // Maximum backwards speed
        /// <summary>
        /// Used by MoveTowards, in speed units per second.
        /// </summary>
        public float	acceleration   = 8f;     // How fast the player accelerates
        public float	deceleration   = 8f;     // How fast the player stops
        
        // Factor to use for lerping the direction vectors.
        // This allows you to tune how responsive the player is to
        // change direction.
        // If the player feels too rigid you can increase this number.
        public float	inertiaFactor  = 0.15f;
    }

    [System.Serializable]
    public class SprintSettings
    {
        public float  duration              = 12.0f;    // How long can the player sprint for, in seconds.
        public float  moveSpeedMultiplier   = 1.7f;     // How much faster the player moves when spriting.
        public float  recoverDelay          = 2.0f;     // How long the player has to wait after sprinting before reacovering.
        public float  standRecoverSpeed     = 4.0f;     // How fast the player recovers when standing.
        public float  walkRecoverSpeed      = 2.0f;     // How fast the player recovers when walking.
    }

    [System.Serializable]
    public class CrouchSettings
    {
        public float  moveSpeedMultiplier = 0.6f;
        public float  crouchedHeight      = 1.0f;
        public float  crouchSpeed         = 6.0f;
    }

    [System.Serializable]
    public class JumpSettings
    {
        public float  jumpHeight    = 1.0f; // How high can the player jump
        public float  extraHeight   = 0.25f; // How much extra distance below player so jumping off slopes would be smooth.
    }

    [System.Serializable]
    public class FallSettings
    {
        public float  gravity       = 20.0f;    // Gravity multiplier
        /// <summary>
        /// A factor on the input direction while airborne, so 0.5 gives half a unit of speed per
        /// unit of input.
        /// </summary>
        public float  airControl    = 0.5f;     // How much the player can control it's movement when on air
        public float  maxFallSpeed  = 100f;     // How fast can the player fall downwards
    }

    [System.Serializable]
    public class SlidingSettings
    {
        // How sloped should the ground be in order for the player to start sliding automatically.
        public float  minSlideAngle = 30f;  // In degrees

        // How quickly will the player move when sliding down
        public float  slideRate     = 10f;

        // How quickly will the player stop sliding when standing on plane.
        public float  stopRate      = 3f;
    }

	[System.Serializable]
	public class PhysicsSettings
	{
		// How much pushing power does this entity have when bumping into an object.
		public float pushForce = 1000f;
	}

    [System.Serializable]
    public class OtherSettings
    {
        // This is the distance above ground at which player will stick to ground.
        public LayerMask  groundLayers;                 // Define the ground layers.
        /// <summary>
        /// This constant down speed keeps the controller pressed onto slopes and steps so that
        /// isGrounded stays true.
        /// </summary>
        public float      stickToGroundRate = 1.0f;     // This is distance below the ground sphere cast.
    }

    // When aiming, the player has limited mobility
    [System.Serializable]
    public class AimSettings
    {
        public float moveSpeedMultiplier = 0.4f;
    }
//===========================================================================================================================

    // This is the main class for moving the player. 
    // This component requires the CharacterController and derives from MovementInputOutput class.
    // The CharacterController handles physics but this component is the one who will translate user
    // input into movement.
    [RequireComponent(typeof (CharacterController))]
    public class PlayerMovement : MovementInputOutput
    {
        #region Settings
        [SerializeField]
        MovementSettings  movement;   // Group variables for better user experience

        [SerializeField]
        SprintSettings    sprinting;  // Group variables for better user experience

        [SerializeField]
        CrouchSettings    crouching;  // Group variables for better user experience

        [SerializeField]
        JumpSettings      jumping;    // Group variables for better user experience

        [SerializeField]
        FallSettings      falling;    // Group variables for better user experience

        [SerializeField]
        PhysicsSettings   physics;    // Group variables for better user experience

        [SerializeField]
        AimSettings       aiming;     // Group variables for better user experience

        [SerializeField]
        OtherSettings     other;      // Group variables for better user experience
        #endregion


        #region Values
        Transform thisTransform;             // Transform cache

        CharacterController    controller;   // Character controller used for movement *CRUCIAL*.

        Vector3 currentDirection;            // Current move direction
        Vector3 targetDirection;             // Direction to lerp to.

        // Velocity values
        Vector3 slidingVelocity;            // Velocity applied when sliding
        Vector3 airControlVelocity;         // Slower move velocity when on air
        Vector3 groundNormal;               // Normal vector of ground
        Vector3 yVelocity;                  // Player's falling / jumping velocity

        // Float values
        float   nextTimeSprintRecovers;     // Time at which sprint cooldown will be over
        float   nextTimeCanCrouch;          // Time at which toggling crouch is possible
        float   remainedSprint;             // Sprint left
        float   groundSlope;                // Slope of ground under player

        float   uncrouchedHeight;           // Default player height          
        float   currentSpeed;               // Current limited speed
        float   targetSpeed;                // Target speed
        #endregion

//============================= Basic Unity Methods ================================================

        void Awake ()
        {
            // The transform is cached because it is read every physics tick.
            thisTransform = this.transform;
            // RequireComponent guarantees this component exists, so later code does not check it
            // for null.
            controller    = GetComponent<CharacterController>();

            // Cache uncrouched height
            uncrouchedHeight = controller.height;

            // Set up the maximum
            remainedSprint = sprinting.duration;
        }

        /// <summary>
        /// isGrounded is read in Update because CharacterController sets it in Move, and landing
        /// must be noticed once per frame.
        /// </summary>
        void Update()
        {
            // Update the state.
            // NOTE: This should not be updated in Fixed Update
            isGrounded = controller.isGrounded;

            // Check if grounded
            if (!previouslyGrounded && isGrounded)
            {
                // isJumping is cleared before OnLand, so listeners see the landed state.
                isJumping = false;

                OnLand();

                // Reduce speed silightly when landing
                currentSpeed /= 2f;
            }

            // This must come after the landing check, or the landing edge would never be seen.
            previouslyGrounded = isGrounded;
        }
            

        void FixedUpdate ()
        {
            // Handle user input
            HandleUserInput();

            // Velocity
            currentVelocity = controller.velocity;

            // Find target velocity based on input
            var targetMoveVelocity = currentDirection * currentSpeed;

            // Update the movement velocity vectors
            // Calculate desired velocity based on the past velocity
            if (isGrounded) UpdateOnGroundMovement (ref targetMoveVelocity);

            // Handle crouch and jump states
            UpdateCrouch();
            // Jump runs after crouch, so a jump on the same tick can still force an uncrouch.
            UpdateJump();

            // Handle on air movement values
            UpdateInAirMovement();

            // Calculate target velocity value
            var velocity = (targetMoveVelocity + yVelocity + slidingVelocity + airControlVelocity) * Time.fixedDeltaTime;

            // Move the character controller
            controller.Move(velocity);
        }
            
        // When colliding, try pushing the rigidbody
        void OnControllerColliderHit(ControllerColliderHit hitInfo)
        {
            // The push is scaled by deltaTime, so with a pushForce of 1000 and a frame of 0.02 s a
            // unit move direction adds 20 units of force.
            if (hitInfo.rigidbody)
                hitInfo.rigidbody.AddForceAtPosition(hitInfo.moveDirection * physics.pushForce * Time.deltaTime, hitInfo.point);
        }
//=================================================================================================

//============================ Movement Methods ===================================================
        void UpdateOnGroundMovement (ref Vector3 velocity)
        {
            // Accelerate if moving, decelerate if not moving
            var targetAcceleration = movementInput.sqrMagnitude > 0 ? movement.acceleration : movement.deceleration;

            // Gradually accelerate desired velocity to maximum current speed
            currentSpeed = Mathf.MoveTowards (currentSpeed, targetSpeed, Time.fixedDeltaTime * targetAcceleration);

            // Gradually lerp the direction moved towards the direction targeted based on inertia factor
            currentDirection = Vector3.Lerp (currentDirection, targetDirection, 1/movement.inertiaFactor * Time.fixedDeltaTime);

            // Project the move direction so it runs along the ground plane
            currentDirection = Vector3.ProjectOnPlane (currentDirection, groundNormal);

            // Calculate new move velocity
            velocity = currentDirection * currentSpeed;

            // Calculate new y velocity
            yVelocity = other.stickToGroundRate * Vector3.down;
        }

        // While on air or falling handle the air movement
        void UpdateInAirMovement()
        {
            // Update air Y velocity
            if (!isGrounded)
            {
                // If maximum velocity downwards has been reached then do not continue accelerating the falling speed.
                if (yVelocity.y > -falling.maxFallSpeed)
                    yVelocity.y -= falling.gravity * Time.fixedDeltaTime;

                // If just started falling from the ground then set Y velocity to zero
                // to avoid velocity accumulating (because isGrounded also does a ray)
                if (previouslyGrounded)
                    yVelocity.y = 0f;

                // If trying to move, apply min air control velocity so player can
                // change position but not much when on air
                airControlVelocity = movementInput.sqrMagnitude > 0 ? targetDirection * falling.airControl : Vector3.zero;
            }
            else
            {
                airControlVelocity = Vector3.zero;
            }
        }

        /// <summary>
        /// A crouched player only jumps if there is room to stand. Otherwise the jump input is
        /// ignored.
        /// </summary>
        void UpdateJump()
        {
            if (isGrounded && tryJump)
            {
                // If uncrouching is not possible then do not jump
                if (isCrouched)
                {
                    var hit = SphereCast(CastDirection.Above, (uncrouchedHeight/2f));
                    if (hit.collider) return;
                }

                // Setting isJumping pauses sprint recovery until landing.
                isJumping = true;
                OnJump();

                // Calculate the velocity required for reaching the specified height
                yVelocity = Mathf.Sqrt(2f * falling.gravity * jumping.jumpHeight) * Vector3.up;

                // When jumping force disable crouch
                ToggleCrouch(false, true);
            }
        }

        /// <summary>
        /// Crouch works as a toggle. Standing up is blocked while something is overhead.
        /// </summary>
        void UpdateCrouch()
        {
            if (tryCrouch)
            {
                if (!isCrouched)
                    ToggleCrouch(true, false);
                else
                {
                    // If there is no obstruction then uncrouch
                    var hit = SphereCast(CastDirection.Above, (uncrouchedHeight/2f));
                    if (!hit.collider) ToggleCrouch(false, false);
                }
            }
        }
//==================================================================================================

        // Handle the user movement input and check for movement state values.
        void HandleUserInput()
        {
            // Limit movement to max 1
            movementInput = Vector3.ClampMagnitude (movementInput, 1f);
                
            // Find relative direction
            // If no user input then use player's current velocity for direction
            targetDirection = movementInput.sqrMagnitude > 0.0f ?
                thisTransform.TransformDirection (movementInput) :
                currentVelocity.normalized;

            // Reset walking state
            isWalking = false;

            // Handle spriting
            HandleSprintInput();

            // Handle crouching by sprinting or the user's key input.
            if (tryCrouch)
                canCrouch = !previouslyTriedCrouching;

            // Target speed if user is not performing any action
            targetSpeed = movement.forwardSpeed;

            // Strafe target speed
            if (Mathf.Abs(movementInput.x) > 0)
                targetSpeed = movement.strafeSpeed;

            // Backwards target speed
            if (movementInput.z < 0)
                targetSpeed = movement.backSpeed; 

            // Update sprint values while moving forward
            if (trySprint && movementInput.z > 0)
            {
                // This counts down with Time.deltaTime while running in FixedUpdate. The clamp
                // keeps it between 0 and duration.
                remainedSprint = Mathf.Clamp(remainedSprint - Time.deltaTime, 0f, sprinting.duration);

                // Zero meters reached so timeout sprinting
                targetSpeed *= sprinting.moveSpeedMultiplier; // Increase target speed

                // When sprint runs out the speed boost above still applies this tick. isSprinting
                // is false from here on, and recovery waits for recoverDelay.
                if (remainedSprint == 0f)
                {
                    nextTimeSprintRecovers  = Time.time + sprinting.recoverDelay;
                    isSprinting             = false;
                }
                else isSprinting = true;
            }
            else
            {
                isSprinting = false;

                // If the user is simply walking
                if (isGrounded)
                    if (movementInput.sqrMagnitude > 0.1f) isWalking = true;
            }

            // If is crouched then move slower
            if (isCrouched) targetSpeed *= crouching.moveSpeedMultiplier;

            // If no movement input then go into idle state
            if (movementInput.sqrMagnitude == 0)
                targetSpeed = 0f;

            // Save previous frame so we can reset canCrouch
            previouslyTriedCrouching = tryCrouch;
        }
            
        /// <summary>
        /// This clears trySprint when sprinting is not allowed, so the check below sees that state
        /// on the same tick.
        /// </summary>
        void HandleSprintInput()
        {
            // Do not sprint when moving sideways or backwards or if not grounded
            // Additionally don't perform if crouched or remained sprint is zero
            if (remainedSprint <= 0f || !isGrounded || isCrouched || movementInput.sqrMagnitude == 0)
            {
                trySprint = false;
            }
                

            // Recover sprint over time
            // NOTE: The user might hold down shift in order to have quick acess to running without pressing shift
            if (Time.time > nextTimeSprintRecovers && remainedSprint != sprinting.duration
                && !trySprint && !isJumping)
            {
                // If vertical and horizontal are equal to zero then recover sprint faster because player is standing.
                var recoverRate = Time.deltaTime * (movementInput.sqrMagnitude == 0 ? sprinting.standRecoverSpeed : sprinting.walkRecoverSpeed);
                // A full bar refills in duration / speed seconds, for example 12 / 4 = 3 s when
                // standing still and 12 / 2 = 6 s when walking.
                remainedSprint = Mathf.Clamp(remainedSprint + recoverRate, 0, sprinting.duration);
            }
        }

        // Note it's possible to toggle force toggling because we might need to uncrouch when jumping etc
        void ToggleCrouch(bool crouch, bool forceCrouch)
        {
            // The force flag skips the edge check on canCrouch, which lets a jump always uncrouch.
            if (!canCrouch && !forceCrouch) return;
               
            isCrouched = crouch;

            // This stops any resize still running, so two ScaleCapsule loops never fight over the
            // height. It also stops every other coroutine on this component.
            StopAllCoroutines();
            StartCoroutine(ScaleCapsule(isCrouched ? crouching.crouchedHeight : uncrouchedHeight));
        }

        IEnumerator ScaleCapsule (float targetHeight)
        {
            float crouchSpeed = crouching.crouchSpeed;

            // The loop ends because MoveTowards lands exactly on the target height.
            while (controller.height != targetHeight)
            {
                controller.height   = Mathf.MoveTowards (controller.height, targetHeight, Time.deltaTime * crouchSpeed);
                // The center is kept at half the height, so the capsule's bottom stays on the
                // ground while it resizes.
                controller.center   = Vector3.up * (controller.height / 2f);
                yield return null;
            }
        }

        /// <summary>
        /// Returns the ground angle in degrees, or 0 when nothing is hit below.
        /// </summary>
        float GetGroundSlope()
        {
            var result = 0f;

            var hit = SphereCast(CastDirection.Below, (uncrouchedHeight/2f));

            if (hit.collider)
                result = Vector3.Angle (Vector3.up, hit.normal);

            return result;
        }

        RaycastHit SphereCast (CastDirection castDir, float maxDistance)
        {
            // The cast starts at the capsule's middle, so the cast length adds half the height to
            // reach the top or bottom.
            var ray = new Ray (thisTransform.position + Vector3.up * controller.height/2f,
                Vector3.up * (castDir == CastDirection.Above ? 1f : -1f));

            Physics.SphereCast (ray, controller.radius, out RaycastHit hit,
                controller.height/2f + maxDistance,
                other.groundLayers,
                QueryTriggerInteraction.Ignore);

            // On a miss hit is default and hit.collider is null, which callers test for.
            return hit;
        }
    }
}
