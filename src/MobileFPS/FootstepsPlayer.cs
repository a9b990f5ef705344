using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// Turns distance travelled on the ground into alternating left/right footstep clips, and plays
    /// jump and land clips from the movement events.
    /// </summary>
    public class FootstepsPlayer : MonoBehaviour
    {
        #region Settings

        // Useful for avoiding playing multiple times when landing, for example, the land sound would be played multiple
        // times if we were to toggle crouch while landing.
        [SerializeField, Tooltip("Useful for avoiding playing multiple clips at once.")]
        float minTimeBetweenLandings = 1f;

        // Number of meters between two footstep when crouching.
        [SerializeField, Tooltip("The distance between steps when crouching."), Header("Distance Between Steps")]
        float crouchStepDistance = 1f;

        // Number of meters between two footstep when walking.
        [SerializeField, Tooltip("The distance between steps when walking.")]
        float walkStepDistance = 1.8f;

        // Number of meters between two footstep when sprinting.
        [SerializeField, Tooltip("The distance between steps when sprinting.")]
        float sprintStepDistance = 1.7f;

        // Minimum velocity magnitude for landing clip to be played,
        // for example simply falling down from a step should produce
        // no landing clip, but jumping down should.
        [SerializeField, Tooltip("Threeshold for landing speed, useful for playing the landing clip only when landing hard."), Header("Other")]
        float minLandSpeed = 1f;

        [SerializeField, Tooltip("What method to use when selecting the audio clips, for example the clips will be selected randomly if the \"Random\" method is selected.")]
        FootstepsPlayMethod playMethod;

        [SerializeField, Header("Clips"), Tooltip("This is a list will all the footstep audio clips.")]
        AudioClip [] footstepClips;

        [SerializeField, Tooltip("The audio clip played when jumping.")]
        AudioClip jumpClip;

        [SerializeField, Tooltip("The audio clip played when landing.")]
        AudioClip landClip;

        [SerializeField, Header("Volume"), Tooltip("Footstep volume when crouching.")]
        float crouchPlayVolume = 0.2f;

        [SerializeField, Tooltip("Footstep volume when walking.")]
        float walkPlayVolume = 0.35f;

        [SerializeField, Tooltip("Footstep volume when sprinting.")]
        float sprintPlayVolume = 0.7f;

        [SerializeField, Tooltip("Jump clip volume.")]
        float jumpVolume = 0.7f;

        [SerializeField, Tooltip("Land clip volume.")]
        float landVolume = 0.7f;


        [SerializeField, Header("External References"), Tooltip("This component contains the current player velocity, used " +
                                                                 "for calculating when to play the footstep clips.")]
        MovementInputOutput movementIO;

        [SerializeField, Tooltip("An audio source that should be placed where the left foot would be.")]
        AudioSource leftFootAudio;

        [SerializeField, Tooltip("An audio source that should be placed where the right foot would be.")]
        AudioSource rightFootAudio;
        #endregion

        Foot lastGroundedFoot;

        float distanceAccumulated;

        float lastLandingTime;

        int lastPlayedClip;

        void Start()
        {
	        // The handlers are added in Start and never removed, so movementIO must outlive this
	        // component or be destroyed with it.
	        movementIO.onJump += () =>
	        {
        	    // This object should move with the player so we can play the sound from any of the audio sources
	    	    leftFootAudio.PlayOneShot (jumpClip, jumpVolume);
	        };

            // On landing play sound
            movementIO.onLand += () =>
            {
                // Avoid playing multiple times when landing
                if (movementIO.currentVelocity.magnitude > minLandSpeed && Time.time > lastLandingTime
                    + minTimeBetweenLandings)
                {
				    // The land clip only plays if the landing is faster than minLandSpeed and at
				    // least minTimeBetweenLandings has passed since the last one.
				    leftFootAudio.PlayOneShot (landClip, landVolume);
                    // This time is only stored when a clip really plays, so the cooldown starts
                    // from the last heard landing.
                    lastLandingTime = Time.time;

                    // If we have just landed then we just repositioned the feet so we can reset distance walked
                    distanceAccumulated = 0f;
                }
		    };
        }

        /// <summary>
        /// Distance is added per physics step from the speed, so how often steps play follows the
        /// real speed and not the frame rate.
        /// </summary>
        void FixedUpdate()
        {
            // Don't play footstep sound when on air.
            if (!movementIO.isGrounded) return;

            // Update the distance accumulated
            distanceAccumulated += movementIO.currentVelocity.magnitude * Time.fixedDeltaTime;

            // Get fresh step distance
            var currentStepDistance = GetCurrentStepDistance();

            // If the distance accumulated is greater than step distance, then play footstep.
            if (distanceAccumulated > currentStepDistance)
            {
                // Anything over the step distance is dropped when the count is reset, so very fast
                // movement plays at most one step per physics tick.
                PlayFootstep();
                // Reset the distance back to zero
                distanceAccumulated = 0f;
            }
        }

        void PlayFootstep()
        {
            // Select next clip based on the selected play type.
            // If random, just select something random
            if (playMethod == FootstepsPlayMethod.Random)
            {
                // A plain random pick may play the same clip twice in a row.
                lastPlayedClip = Random.Range(0, footstepClips.Length);
            }
            // If random except last, then select random clip and
            // save it in the first slot
            else if (playMethod == FootstepsPlayMethod.RandomExcludeLast)
            {
                // Save the random number into the first slot
                var copy = footstepClips[0];
                // The last clip is swapped into slot 0, and the range below starts at 1, so the
                // same clip never plays twice in a row. This reorders the serialized array at
                // runtime and needs at least two clips.
                footstepClips[0] = footstepClips[lastPlayedClip];
                footstepClips[lastPlayedClip] = copy;

                // Generate the next random number but exclude the first number.
                lastPlayedClip = Random.Range(1, footstepClips.Length);
            }
            // If sequential then just advance the index.
            else if(playMethod == FootstepsPlayMethod.Sequential)
            {
                // Mathf.Repeat wraps the index, for example 3 + 1 with 4 clips gives 0.
                lastPlayedClip = (int)Mathf.Repeat(lastPlayedClip + 1, footstepClips.Length);
            }

            // Select which foot to play on.
            // The foot opposite the last grounded one sounds. The first step uses the default Foot
            // value.
            AudioSource source = lastGroundedFoot == Foot.Left ? rightFootAudio : leftFootAudio;

            // Flip feets for next step
            lastGroundedFoot = lastGroundedFoot == Foot.Left ? Foot.Right : Foot.Left;
            var volume = GetCurrentTargetVolume();

            // Play the selected clip
            source.PlayOneShot(footstepClips[lastPlayedClip], volume);
        }

        // Get the step distance based on what action the user is performing
        float GetCurrentStepDistance()
        {
            // Crouch is checked before sprint, so a crouched player never uses the sprint distance
            // even if isSprinting is set.
            var stepDistance = walkStepDistance;
            if (movementIO.isCrouched) stepDistance = crouchStepDistance;
            else if (movementIO.isSprinting) stepDistance = sprintStepDistance;
            return stepDistance;
        }

        // Get the target volume based on what action the user is performing
        float GetCurrentTargetVolume()
        {
            // Uses the same crouch-first order as the step distance, so volume and step spacing
            // always come from the same state.
            var targetVolume = walkPlayVolume;
            if (movementIO.isCrouched) targetVolume = crouchPlayVolume;
            else if (movementIO.isSprinting) targetVolume = sprintPlayVolume;
            return targetVolume;
        }
    }
}
