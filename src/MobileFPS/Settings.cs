/*
 * Inspector data classes: reload sound timing, and the shot parameters that HitscanWeapon reads.
 */
using UnityEngine;

namespace MobileFPS
{
    [System.Serializable]
    public class ReloadSound
    {
        /// <summary>
        /// Seconds to wait after the previous clip before this one plays.
        /// </summary>
        public float delay;
        public AudioClip clip;
    }

    [System.Serializable]
    public class ShootingSettings
    {
        [Tooltip("Shooting type / Gun type - Semi, Burst, Auto, etc.")]
        public ShootingType shootingType;
        [Tooltip("Interval in time between pressing the button and actual shooting (Useful for simulating trigger pulling).")]
        public float shootDelay = 0.1f;
        /// <summary>
        /// Minimum seconds between shots; it also spaces out the empty click.
        /// </summary>
        [Tooltip("...")]
        public float timeBetweenShots = 0.3f;
        [Tooltip("Max distance the projectile can travel (in meters).")]
        public float maxDistance = 100.0f;
        [Tooltip("Projectile speed (in meters / second).")]
        public float projectileSpeed = 270.0f;
        /// <summary>
        /// Multiplied by projectileSpeed to give the impulse applied to hit rigidbodies.
        /// </summary>
        [Tooltip("Projectile weight (in KGs).")]
        public float projectileWeight = 0.008f;
        [Tooltip("Damage that a projectile impact will do.")]
        public float projectileDamage = 20.0f;
    }
}
