using UnityEngine;

namespace MobileFPS
{
    // This component sets up a crate which when destroyed spawns
    // a random loot object and has optional destroyed parts.
    // This is what's seen in treasure chests in games like Fornite.
    public class LootCrate : MonoBehaviour,  IDamageable
    {
        [SerializeField, Tooltip("A list with all the objects that could be spawned when the crate breaks.")]
        GameObject[]  lootList;

        [SerializeField, Tooltip("The root of all the crate's destroyed parts.")]
        GameObject    destroyedCrate;
        Transform     thisTransform;
        Rigidbody[]   destroyedParts;

        float         _health                   = 100f;

        bool          dead;

        [SerializeField]
        SurfaceType   _surfaceType              = SurfaceType.Wood;

        [SerializeField, Tooltip("The offset, calculated from this transform's pivot, at which the loot will be spawned.")]
        Vector3       spawnOffset               = new Vector3 (0, -0.48f, 0);

        [SerializeField, Tooltip("How much the destroyed parts are pushed away when this crate breaks.")]
        float         breakImpulse              = 3;

        public float  health                    => _health;
        public SurfaceType surfaceType          => _surfaceType;

        void Start()
        {
            thisTransform   = transform;
            // Includes inactive children, because the broken crate stays hidden until it breaks.
            destroyedParts  = destroyedCrate.GetComponentsInChildren<Rigidbody>(true);
        }

        public void ReceiveDamage(float damage)
        {
            if (dead) return;

            // A negative damage value raises health up to the 100 cap.
            _health = Mathf.Clamp (
                _health - damage,
                0f, 100f);

            // Destroy crate
            if (health == 0)
            {
                // lootList must not be empty, or Random.Range returns 0 and the index fails.
                Instantiate (
                    lootList[Random.Range(0, lootList.Length)],
                    transform.position + spawnOffset,
                    Quaternion.identity);

                // Activate destroyed parts and un-parent them
                destroyedCrate.transform.SetParent (null);
                // The parts are unparented first, so they survive the Destroy below.
                destroyedCrate.SetActive (true);

                // Each part is pushed sideways, away from the crate, depending on
                // which side of the crate's up axis it lies.
                foreach (var part in destroyedParts)
                {
                    var normal         = thisTransform.up;
                    var partOffset     = part.position - thisTransform.position;
                    // The sign of the cross product along the crate's forward picks which side the
                    // part is pushed to. A part exactly on the axis gives 0, and Mathf.Sign turns
                    // that into 1.
                    var side           = Mathf.Sign(Vector3.Dot(Vector3.Cross(normal, partOffset), thisTransform.forward));
                    var sideVector     = -thisTransform.right * side;
                    var impulseVector  = sideVector * breakImpulse;

                    part.AddForce (impulseVector, ForceMode.Impulse);
                }

                // Destroy the main crate collider
                Destroy (gameObject);

                // Destroy takes effect at the end of the frame, so this flag still blocks later
                // hits in the same frame.
                dead = true;
            }
        }
    }
}
