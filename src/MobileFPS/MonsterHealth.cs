/*
 * Keeps a monster's health between 0 and 100. Damage, restores and per-frame regeneration all go
 * through AdjustHealth, which clamps the value, reports the real change through monsterEvents, and
 * asks for death when health reaches zero. HandleDeath is subscribed in Start and runs on each
 * OnDeath that fires. It plays a random death clip, fires the Die trigger and adds one to the
 * diamond count on the object tagged Player.
 */
using UnityEngine;

namespace MobileFPS
{
    public class MonsterHealth : MonsterEventsReceiver, IDamageable
    {
        [Header("Death")]
        [Tooltip("When this entity dies, a random audio clip from this list will be played.")]
        [SerializeField]
        private AudioClip[] deathClips;

        [Tooltip("When this entity gets hit, a random audio clip from this list will be played.")]
        [SerializeField]
        private AudioClip[] getHitClips;

        [Header("External References")]
        [Tooltip("The Animator component attached to this entity.")]
        [SerializeField]
        private Animator monsterAnimator;

        [Tooltip("The AudioSource component used for all this entity's sounds, like dying and attacking.")]
        [SerializeField]
        private AudioSource monsterAudio;

        [Tooltip("How much health does this entity have? (At the start).")]
        [SerializeField]
        private float _health = 100f;
        /// <summary>
        /// Read-only from outside; the value only changes inside AdjustHealth.
        /// </summary>
        public float health
        {
            get { return _health; }
        }

        [Tooltip("What is the surface type of this entity? Human skin, metal, wood?.")]
        [SerializeField]
        private SurfaceType _surfaceType = SurfaceType.SpiderSkin;
        public SurfaceType surfaceType
        {
            get { return _surfaceType; }
        }

        [Tooltip("Should the health of this entity regenerate?.")]
        [Header("Health Regeneration")]
        [SerializeField]
        private bool regenerateHealth = true;

        [Tooltip("How much in one second the health will regenerate.")]
        [SerializeField]
        private float healthRegenRate = 1f;

        private void Start()
        {
            monsterEvents.OnDeath += HandleDeath;
        }

        private void Update()
        {
            if (regenerateHealth)
            {
                // Scaled by frame time so health rises by healthRegenRate per second: at a rate of
                // 1 and 60 frames per second, each call adds about 0.0167.
                AdjustHealth(healthRegenRate * Time.deltaTime, HealthChangeType.Regeneration);
            }
        }

        public void ReceiveDamage(float damage)
        {
            // Abs makes the sign of the argument irrelevant, so ReceiveDamage(20) and
            // ReceiveDamage(-20) both subtract 20.
            AdjustHealth(-Mathf.Abs(damage), HealthChangeType.DirectDamage);
        }

        public void RestoreHealth(float amount)
        {
            AdjustHealth(amount, HealthChangeType.DirectRestore);
        }

        private void AdjustHealth(float amount, HealthChangeType changeType)
        {
            float oldHealth = _health;

            // The delta reported below is taken after clamping, so it is the real change: at 90
            // health a restore of 30 reports +10, and at 10 health a hit of 40 reports -10.
            _health = Mathf.Clamp(_health + amount, 0f, 100f);
            monsterEvents.TriggerHealthChange(_health - oldHealth, _health, changeType);

            // Regeneration goes on after death, so later changes can bring health to 0 again;
            // EntityEvents fires OnDeath only once until a respawn.
            if (_health == 0f)
            {
                monsterEvents.TriggerOnDeath();
            }
            else
            {
                // Only a single change below -15 plays the hit reaction; with the default 5 damage
                // per jet particle, poison never triggers it. A sound plays only if there are
                // hit clips.
                if (amount < -15f)
                {
                    // Fires only on large single hits and only when health is still above zero, so
                    // a killing blow plays no hit reaction.
                    monsterAnimator.SetTrigger("GetHit");
                    if (getHitClips.Length > 0)
                        monsterAudio.PlayOneShot(getHitClips[Random.Range(0, getHitClips.Length)]);
                }
            }
        }

        private void HandleDeath()
        {
            if (deathClips.Length > 0)
            {
                monsterAudio.PlayOneShot(deathClips[Random.Range(0, deathClips.Length)]);
            }

            monsterAnimator.SetTrigger("Die");
            // The Player lookup runs on every death, increments currentDia, then copies the new
            // count into diamondText so the display matches.
            DiamondPick diamondPick = GameObject.FindWithTag("Player").GetComponent<DiamondPick>();
            diamondPick.currentDia++;
            diamondPick.diamondText.text = diamondPick.currentDia.ToString();
        }
    }
}
