using UnityEngine;

namespace MobileFPS
{
    // This script will reset the particle effect every time it's created.
    public class ImpactFX : PoolObject
    {
        #region Header_Settings
        [SerializeField]
        private ParticleSystem[] particles;
        #endregion

        #region Public_Methods
        public override void OnObjectReset()
        {
            // When an impact is created, the Particle system will clear
            // the old particles and start a new one.
            for (int i = 0; i < particles.Length; i++)
            {
                // Clear runs before Play so particles left from the previous use vanish when the
                // instance is reused.
                particles[i].Clear();
                particles[i].Play();
            }
        }
        #endregion
    }
}
