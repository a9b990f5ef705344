using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// A monster's hand: when its trigger meets a body with an IDamageable, it deals a random
    /// damage within the range, once for that meeting.
    /// </summary>
    public class Damager : MonoBehaviour
    {
        private Vector2 damageRange;

        public Collider GetDamageTrigger()
        {
            return GetComponent<Collider>();
        }

        public void SetDamageRange(Vector2 range)
        {
            damageRange = range;
        }

        private void OnTriggerEnter(Collider other)
        {
            IDamageable damageable = other.GetComponent<IDamageable>();
            if (damageable != null && !other.isTrigger)
                damageable.ReceiveDamage(Random.Range(damageRange.x, damageRange.y));
        }
    }
}
