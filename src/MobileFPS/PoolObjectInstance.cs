using UnityEngine;

namespace MobileFPS
{
    // This script maintains the references to each instance of a pooled object.
    public class PoolObjectInstance
    {
        private GameObject gameObject;
        private Transform transform;
        private PoolObject poolObject;

        /// <summary>
        /// The instance is created inactive, so pooled objects stay hidden until used.
        /// </summary>
        public PoolObjectInstance(GameObject prefab, Transform parent)
        {
            // Create the object, parent it and store references to its components.
            gameObject = GameObject.Instantiate(prefab);
            transform = gameObject.transform;
            transform.parent = parent;
            poolObject = transform.GetComponent<PoolObject>();
            gameObject.SetActive(false);
        }

        public GameObject UseObject(Vector3 position, Quaternion rotation)
        {
            // Returns null if the instance was destroyed elsewhere.
            if (!gameObject)
                return null;

            // Used to activate the object in a specific position.
            // Usually this is used to activate bullet impacts when shooting.
            gameObject.SetActive(true);
            transform.position = position;
            transform.rotation = rotation;

            // The reset runs after placement, so effects start at the new position.
            if (poolObject)
                poolObject.OnObjectReset();
            return gameObject;
        }
    }
}
