/*
 * Marks an object that weapons can attack, and exposes its group, detection points and attack
 * point. isAlive reads health from the IDamageable on the same object. Awake caches the colliders
 * of the object and its children for ContainsCollider. Weapons call TriggerOnWasAttacked with the
 * attacker, and it forwards the call to OnWasAttacked.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MobileFPS
{
    [RequireComponent(typeof(IDamageable))]
    public class Target : MonoBehaviour
    {
        public System.Action<Target> OnWasAttacked;

        [SerializeField]
        private TargetGroup _group;

        public TargetGroup group { get { return _group; } }

        [SerializeField]
        private Transform[] _detectionPoints;

        public Transform[] detectionPoints { get { return _detectionPoints; } }

        [SerializeField]
        private Transform _attackPoint;

        public Vector3 attackPoint { get { return _attackPoint.position; } }

        private Target _lastAttacker;
        private IDamageable iDamageable;
        private HashSet<Collider> allColliders;

        public bool isAlive { get { return iDamageable.health > 0.0f; } }

        void Awake()
        {
            iDamageable = GetComponent<IDamageable>();
            // Colliders added after Awake are not in the set.
            allColliders = new HashSet<Collider>(GetComponentsInChildren<Collider>());
        }

        public bool ContainsCollider(Collider col)
        {
            return allColliders.Contains(col);
        }

        public void TriggerOnWasAttacked(Target attacker)
        {
            if (OnWasAttacked != null)
                OnWasAttacked(attacker);
        }
    }
}
