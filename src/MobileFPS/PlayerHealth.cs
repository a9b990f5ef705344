using UnityEngine;

namespace MobileFPS
{
    // Sets up the player's health system which is able to manage multiple health change types.
    // This component also triggers the PlayerEvents onDeath, which could be listened for
    // to manage cleanup, checkpoints and so on.
    public class PlayerHealth : PlayerEventsReceiver,  IDamageable
    {
        [SerializeField, Tooltip("How much health does this entity have? (At the start).")]
        float               _health                 = 100f;

        [SerializeField, Tooltip("What is the surface type of this entity? Human skin, metal, wood?.")]
        SurfaceType         _surfaceType            = SurfaceType.HumanSkin;

        [SerializeField, Tooltip("If this is enabled, the message below will be displayed on the screen.")]
        bool                displayMessages         = true;

        [SerializeField, Tooltip("This message is displayed on the screen when killed by someone.")]
        string              regularDeathMessage     = "Rest in peace!";

        [SerializeField, Tooltip("This message is displayed on the screen when killed by fall damage.")]
        string              fallToDeathMessage      = "I believe I can fly... I ... ouch..";

        [SerializeField, Header("Health Regeneration"), Tooltip("Should the health of this entity regenerate?.")]
        bool                regenerateHealth        = true;

        [SerializeField, Tooltip("How much in one second the health will regenerate.")]
        float               healthRegenRate         = 1f;

        [SerializeField, Header("Fall Damage"), Tooltip("If the speed when landing is less than " +
                                                        "this value, there will be no damage.")]
        float               minDamageSpeed          = 10f;

        [SerializeField, Tooltip("If the speed when landing is greater than this value, there " +
                                 "will be no greater damage than 'maxFallDamage'.")]
        float               maxDamageSpeed          = 60f;

        [SerializeField, Tooltip("Maximum damage from a fall.")]
        float               maxFallDamage           = 100f;

        [SerializeField, Tooltip("When landing does damage, this is the AudioClip that will be played.")]
        AudioClip           hardLandClip;

        [SerializeField, Tooltip("When this entity gets hit, a random AudioClip from this list will be played.")]
        AudioClip[]         painClips;

        [SerializeField, Header("Death"), Tooltip("This is the AudioClip played when this entity dies.")]
        AudioClip           deathClip;

        [SerializeField, Header("External References"), Tooltip("You should probably drag 'PlayerMovement' script in here.")]
        MovementInputOutput movementIO;

        // Current health of this entity
        public float        health          => _health;

        // Surface type that will determine the sound produced when hit
        public SurfaceType  surfaceType     => _surfaceType;

        void Start()
        {
			movementIO.onLand       += HandleOnLand;

            // Play sound on death
            playerEvents.OnDeath +=  () => AudioSource.PlayClipAtPoint(deathClip, transform.position);

            // Reset health on respawn.
            playerEvents.OnRespawn +=  () => AdjustHealth(100f, HealthChangeType.DirectRestore);
        }

        void Update()
        {
            if (regenerateHealth)
                AdjustHealth(healthRegenRate * Time.deltaTime, HealthChangeType.Regeneration);
        }

        /// <summary>
        /// Abs makes damage always lower health, even if a negative value is passed.
        /// </summary>
        public void ReceiveDamage(float damage)
        {
            AdjustHealth( - Mathf.Abs(damage), HealthChangeType.DirectDamage);
        }

        public void RestoreHealth (float amount)
        {
            AdjustHealth(amount, HealthChangeType.DirectRestore);
        }

        // RestoreHealth() or ReceiveDamage() will eventually call this function,
        // which will adjust health, trigger events and msg. events (death.)
        void AdjustHealth (float amount, HealthChangeType changeType)
        {
            var prevHealth = _health;
            // Health is kept between 0 and 100 no matter what the _health setting says.
            _health = Mathf.Clamp(_health + amount, 0f, 100f);

            // The event gets the real change after clamping, so regeneration at full health
            // reports 0.
            playerEvents.TriggerHealthChange(_health - prevHealth, _health, changeType);

            // Death
            if (_health == 0)
            {
                // EntityEvents fires OnDeath only once until a respawn; the message checks the
                // previous health.
                playerEvents.TriggerOnDeath();

                if (displayMessages && prevHealth != 0)
                {
                    if (changeType == HealthChangeType.FallDamage)
                        MessageStack.instance.DisplayMessage(fallToDeathMessage);
                    else if (changeType == HealthChangeType.DirectDamage)
                        MessageStack.instance.DisplayMessage(regularDeathMessage);
                }
            }

            // Produce pain sound for bigger hits
            if (amount < - 10f)
            {
                // Only a drop of more than 10 health plays a sound, and painClips must not be
                // empty.
                if (changeType == HealthChangeType.FallDamage) AudioSource.PlayClipAtPoint(hardLandClip, transform.position);
                else AudioSource.PlayClipAtPoint(painClips[Random.Range(0, painClips.Length)], transform.position);
            }
        }

        /// <summary>
        /// Above the threshold the damage grows linearly with the speed, for example landing at 30
        /// gives 30/60*100 = 50, and from 60 on it stays at 100.
        /// </summary>
        void HandleOnLand()
        {
            // The impact force is based on player's velocity magnitude in Y axis.
            // Normally the player's move velocity in Y axis would only be gravity & stick to ground rate,
            // so we can use this velocity to calculate the impact.
            var velocityMag = Mathf.Abs(movementIO.currentVelocity.y);

            // Damage
            if (velocityMag > minDamageSpeed)
            {
                var velocityAlpha = Mathf.Clamp01(velocityMag / maxDamageSpeed);
                var damageAmount = velocityAlpha * maxFallDamage;

                AdjustHealth( - damageAmount, HealthChangeType.FallDamage);
            }
        }
    }
}
