/*
 * Runs a poison jet. StartJet stores the target and, after startDelay seconds, plays the particles
 * and the looping sound. While a target is set, Update keeps the jet aimed aimHeight above it
 * every frame. Each particle that hits an IDamageable deals damagePerParticle, unless the hit
 * object carries a Target in the same group as thisTarget. StopJet halts the particles and sound
 * and cancels any delayed start still waiting.
 */
using UnityEngine;
using System.Collections;

namespace MobileFPS
{
    public class PoisonJet : MonoBehaviour
    {
        [Tooltip("This is the looping AudioSource that will be used for the jet sound.")]
        [SerializeField]
        private AudioSource jetAudio;

        [Tooltip("'ParticleSystem' component of the jet.")]
        [SerializeField]
        private ParticleSystem jetParticles;

        [Tooltip("The 'Target' script attached to the Spider.")]
        [SerializeField]
        private Target thisTarget;

        private Transform thisTransform;

        private Transform currentTarget;

        private bool active;

        [Tooltip("Time between attack triggering and jet start.")]
        [SerializeField]
        private float startDelay = 0.5f;

        [Tooltip("Vertical offset when aiming the jet.")]
        [SerializeField]
        private float aimHeight = 1f;

        [Tooltip("When a jet particle collides, it will do this damage.")]
        [SerializeField]
        private float damagePerParticle = 5f;

        private void Start()
        {
            // Cached once so Update reuses it every frame.
            thisTransform = transform;
        }

        private void Update()
        {
            if (!currentTarget)
            {
                return;
            }

            // aimHeight lifts the aim point: with the default 1, a target standing at (0, 0, 5) is
            // aimed at (0, 1, 5).
            thisTransform.LookAt(currentTarget.position + Vector3.up * aimHeight);
        }

        private void OnParticleCollision(GameObject other)
        {
            IDamageable target = other.GetComponent<IDamageable>();

            if (target != null)
            {
                Target targetInfo = other.GetComponent<Target>();

                // An object with no Target component is always damaged. One with a Target is
                // damaged only when its group differs from thisTarget's, so the jet never hurts
                // its own group.
                if ((targetInfo && targetInfo.group != thisTarget.group) || !targetInfo)
                {
                    target.ReceiveDamage(damagePerParticle);
                }
            }
        }

        public void StartJet(Transform target)
        {
            // The target is stored at once, so the jet turns toward it during the startDelay wait
            // before any particle is emitted.
            StartCoroutine(StartJetWithDelay());
            currentTarget = target;
        }

        public void StopJet()
        {
            // A delayed start that is still pending is cancelled too.
            StopAllCoroutines();
            jetParticles.Stop();

            if (jetAudio)
            {
                jetAudio.Stop();
            }
        }

        private IEnumerator StartJetWithDelay()
        {
            // Particles and sound begin only after this wait; if StopJet runs first, the coroutine
            // is stopped here and nothing plays.
            yield return new WaitForSeconds(startDelay);

            jetParticles.Play();

            if (jetAudio)
            {
                jetAudio.Play();
            }
        }
    }
}
