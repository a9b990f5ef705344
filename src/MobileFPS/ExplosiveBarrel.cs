/*
 * A damageable barrel that explodes once its health reaches zero. It spawns optional destroyed
 * parts and an explosion object, and pushes the rigidbody of each collider found in range on the
 * masked layers. It deals distance-scaled damage to any damageable in range, then destroys itself.
 * The dead flag stops any further damage, including damage that comes back from chained
 * explosions.
 */
using UnityEngine;

namespace MobileFPS
{
    // Sets up an explosive barrel that when destroyed spawns an explosion and has
    // optional destroyed parts.
    public class ExplosiveBarrel : MonoBehaviour,  IDamageable
    {
        [SerializeField, Tooltip("Layers that are affected by the explosion.")]
        LayerMask       mask;

        [SerializeField, Tooltip("The root of all the destroyed parts.")]
        GameObject      destroyedParts;

        [SerializeField, Tooltip("Explosion object that will be spawned when this object is destroyed.")]
        GameObject      explosion;

        float           _health                     = 100f;

        [SerializeField, Tooltip("What surface type has this object? metal ? wood?.")]
        SurfaceType     _surfaceType                = SurfaceType.Metal;

        [SerializeField, Tooltip("Has this object available destroyed parts? if so, you should use them for the object destruction.")]
        bool            hasDestroyedParts           = true;

        [SerializeField]
        float           explosionForce              = 200f;

        [SerializeField]
        float           explosionRadius             = 10f;

        [SerializeField, Tooltip("This is the maximum damage that the explosion will do, it will " +
                                                        "decrease when an object is farther away.")]
        float           maxDamage                   = 120f;

        bool            dead;
        public float    health                      => _health;
        public SurfaceType surfaceType              => _surfaceType;

        public void ReceiveDamage(float damage)
        {
            if (dead) return;

            // Health is clamped to 0..100, so overkill damage still lands exactly on 0, and
            // negative damage cannot raise health past 100.
            _health = Mathf.Clamp (health - damage, 0, 100f);

            // Death
            if (_health == 0)
            {
                // This is set before the blast because the overlap below can include this barrel's
                // own collider, and its damage must then return early.
                dead = true;

                if (hasDestroyedParts)
                    Instantiate (destroyedParts, transform.position, transform.rotation);

                // Spawn explosion
                Instantiate (explosion, transform.position, transform.rotation);

                // Apply explosion power on all nearby rigidbodies and damage
                var colliders = Physics.OverlapSphere (transform.position, explosionRadius, mask, QueryTriggerInteraction.Ignore);

                foreach (var collider in colliders)
                {
                    var rigid       = collider.attachedRigidbody;
                    var damageable  = collider.GetComponent<IDamageable>();

                    // Each collider is handled separately, so a rigidbody with several colliders
                    // in range is pushed once per collider.
                    if (rigid)
                        rigid.AddExplosionForce (explosionForce, transform.position, explosionRadius);

                    // Scale damage based on the object's distance
                    if (damageable != null)
                    {
                        // Damage falls off linearly with the distance from the collider's
                        // transform. With a radius of 10 and maxDamage of 120, a target 2.5 away
                        // gets (1 - 0.25) * 120 = 90, and one at 10 or farther gets 0.
                        var distDamageScale = Mathf.Clamp01(1f - (Vector3.Distance(collider.transform.position,
                            transform.position) / explosionRadius));
                        var finalDamage = distDamageScale * maxDamage;
                        damageable.ReceiveDamage (finalDamage);
                    }
                }

                // Destroy main object
                Destroy (gameObject);
            }
        }
    }
}
