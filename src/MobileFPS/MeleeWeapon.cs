/*
 * Performs a short-range knife attack that uses no ammo and is gated only by a cooldown. TryAttack
 * plays a random swing clip, triggers the weapon and arms animators, sets the next allowed attack
 * time and starts WaitAndRaycast. After raycastDelay, WaitAndRaycast casts a ray from the weapon's
 * own transform. On a hit it applies random damage, impact particles, a cut decal, an impulse, the
 * Target attack event and an impact sound. HandleRespawn, subscribed in Start, only restores
 * animator speeds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace MobileFPS
{
    public class MeleeWeapon : Weapon
    {
        /// <summary>
        /// Gets the same Attack trigger as the weapon's own animator on every swing.
        /// </summary>
        public Animator ArmsAnimator;

        [Tooltip ("Used for determining when player can attack again."), SerializeField, Header("Melee Specific")]
        float attackDuration = 1.0f;
        [Tooltip ("Max distance at which the knife will hit objects."), SerializeField]
        float maxAttackDistance = 0.5f;
        /// <summary>
        /// Damage is a float Random.Range between x and y, both ends included.
        /// </summary>
        [Tooltip ("x = minimum damage, y = maximum damage."), SerializeField]
        Vector2 damageRange;
        [Tooltip ("How much rigidbodies will be pushed at impact."), SerializeField]
        float hitImpulse = 10.0f;
        [Tooltip ("Time between pushing the attack button, and the actual raycast."), SerializeField]
        float raycastDelay = 0.4f;
        [Tooltip ("When attacking, a random clip will be selected from here."), SerializeField]
        AudioClip[] attackClips;

        [Tooltip ("AudioClip that will be played when knife hits something."), SerializeField, Header("Impact")]
        AudioClip impactClip;
        [Tooltip ("Generic impact particles."), SerializeField]
        protected GameObject genericImpactFX;
        [Tooltip ("Generic cut."), SerializeField]
        protected GameObject genericCut;
        [Tooltip ("Blood impact particles."), SerializeField]
        protected GameObject humanImpactFX;
        [Tooltip ("Cut decal for the knife penetrating human flesh."), SerializeField]
        protected GameObject humanCut;
        [Tooltip ("Spider blood impact particles"), SerializeField]
        protected GameObject spiderImpactFX;
        [Tooltip ("Cut decal for the knife penetrating spider flesh."), SerializeField]
        protected GameObject spiderCut;

        WaitForSeconds yield_raycastDelay;

        protected override void Start()
        {
            base.Start();
            yield_raycastDelay = new WaitForSeconds(raycastDelay);
            playerEvents.OnRespawn += HandleRespawn;
        }

        public override bool TryAttack(bool shootContinuous)
        {
            // Only this cooldown gates the attack; there is no ammo or reload state.
            if (Time.time < nextTimeCanAttack)
                return false;

            // Integer Random.Range excludes its upper bound, so any index of attackClips can be
            // chosen.
            if (weaponAudio)
                weaponAudio.PlayOneShot(attackClips[Random.Range(0, attackClips.Length)]);

            weaponAnimator.SetTrigger("Attack");
            ArmsAnimator.SetTrigger("Attack");

            // delay the actual hit perhaps mid knife flick...
            StartCoroutine(WaitAndRaycast());

            // The cooldown starts at the press, not at the hit. With the defaults, a swing every 1
            // second lands its raycast 0.4 seconds in.
            nextTimeCanAttack = Time.time + attackDuration;
            return true;
        }

        IEnumerator WaitAndRaycast()
        {
            yield return yield_raycastDelay;

            // The ray starts at the weapon's transform, not the camera, so maxAttackDistance of
            // 0.5 is measured from the weapon model.
            Ray ray = new Ray (transform.position, transform.forward);

            // Debug line that stays visible for one second.
            Debug.DrawRay(transform.position, transform.forward * maxAttackDistance, Color.red, 1.0f);

            RaycastHit hitInfo;

            // Like the gun raycast, triggers are ignored.
            if (Physics.Raycast (ray, out hitInfo, maxAttackDistance, mask, QueryTriggerInteraction.Ignore)) {
                IDamageable damageableObj = hitInfo.collider.GetComponent<IDamageable>();

                // impact effects are grabbed here.
                GameObject impactFXPrefab = null;
                GameObject cutDecalPrefab = null;

                // if we hit a valid target:
                if (damageableObj != null)
                {
                    // Each swing draws a new random damage value.
                    damageableObj.ReceiveDamage(Random.Range (damageRange.x, damageRange.y));

                    // A surfaceType outside these three leaves both prefabs null, so no effect
                    // spawns for that hit.
                    if (damageableObj.surfaceType == SurfaceType.Generic)
                    {
                        impactFXPrefab = genericImpactFX;
                        cutDecalPrefab = genericCut;
                    }
                    else if (damageableObj.surfaceType == SurfaceType.HumanSkin)
                    {
                        impactFXPrefab = humanImpactFX;
                        cutDecalPrefab = null;
                    }
                    else if (damageableObj.surfaceType == SurfaceType.SpiderSkin)
                    {
                        impactFXPrefab = spiderImpactFX;
                        cutDecalPrefab = null;
                    }
                }
                // If we didn't hit a target, we spawn generic impact FX
                else
                {
                    impactFXPrefab = genericImpactFX;
                    cutDecalPrefab = genericCut;
                }

                // spawn the FX if possible.
                if (impactFXPrefab) {
                    Instantiate (impactFXPrefab, hitInfo.point, Quaternion.LookRotation (hitInfo.normal));
                }

                // spawn cut decal FX and set its parent to the object our raycast has hit. (will move alongside it)
                if (cutDecalPrefab) {
                    // The cut decal is turned by a random ±60 degrees about the surface normal (its
                    // local forward) so that repeated cuts look different.
                    Quaternion decalRotation = Quaternion.LookRotation (hitInfo.normal) * Quaternion.AngleAxis (Random.Range (-60.0f, 60.0f), Vector3.forward);
                    // The 0.01 offset, ten times the bullet hole's, lifts the cut off the surface.
                    GameObject cutDecal = Instantiate (cutDecalPrefab, hitInfo.point + hitInfo.normal * 0.01f, decalRotation);
                    cutDecal.transform.SetParent (hitInfo.transform);
                }

                // push rigidbodies
                if (hitInfo.rigidbody) {
                    // A fixed impulse along the ray, unlike the gun's speed times weight.
                    hitInfo.rigidbody.AddForceAtPosition (ray.direction * hitImpulse, hitInfo.point, ForceMode.Impulse);
                }

                // if we hit a target, trigger its event.
                Target target = hitInfo.collider.GetComponent<Target> ();
                if (target) {
                    target.TriggerOnWasAttacked (thisTarget);
                }

                // play the hit sound at impact point.
                AudioSource.PlayClipAtPoint (impactClip, hitInfo.point);
            }
        }

        /// <summary>
        /// Melee has no ammo, so respawn only reapplies the animator speeds.
        /// </summary>
        protected void HandleRespawn()
        {
            weaponAnimator.SetFloat("ShowSpeed", showAnimSpeed);
            weaponAnimator.SetFloat("AttackSpeed", attackAnimSpeed);
        }
    }
}
