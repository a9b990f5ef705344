using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MobileFPS
{
    // This script creates a specific number of instances per prefab and
    // reuses them in a round-robin order.
    public class PoolManager : MonoBehaviour
    {
        /// <summary>
        /// Pools are keyed by the prefab's instance ID, so they are only valid for the same prefab
        /// asset reference.
        /// </summary>
        private Dictionary<int, Queue<PoolObjectInstance>> objectPools = new Dictionary<int, Queue<PoolObjectInstance>>();
        #region Singleton

        public static PoolManager instance
        {
            get; private set;
        }
        #endregion

        #region Unity_Functions
        void Awake()
        {

            if (!instance)
                instance = this;
            else if (instance != this) // If another instance already exist destroy this GameObject.
                Destroy(gameObject);
        }
        #endregion

        #region Public_Methods
        // Create a number of instances (Usually ImpactFX) of the given prefab.
        public void CreatePoolForObject(GameObject prefab, int poolSize)
        {
            int id = prefab.GetInstanceID();
            // Exit if object already exist, so pools are not created more than once.
            if (objectPools.ContainsKey(id))
                return;

            // Initialize new GameObject, only to group all the instances in one place of the hierarchy.
            GameObject poolParent = new GameObject(prefab.name + " pool");
            // Instances are grouped under this manager, so they live and die with it.
            poolParent.transform.parent = transform; // Parent the group to the PoolManager object.

            // Initialize and fill queue with new instances.
            Queue<PoolObjectInstance> objectPool = new Queue<PoolObjectInstance>();
            for (int i = 0; i < poolSize; i++)
            {
                objectPool.Enqueue(new PoolObjectInstance(prefab, poolParent.transform));
            }
            // Add new queue of object to the dictionary so it can be reference later.
            objectPools.Add(id, objectPool);
        }


        // Get the next instance of the given prefab, placed at the given position and rotation.
        public GameObject GetInstanceFromPool(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            // The prefab's instance ID is the key of its pool.
            int id = prefab.GetInstanceID();

            if (objectPools.ContainsKey(id))
            {
                // Get the first available instance from the queue to use in the game.
                PoolObjectInstance gameObjectToReuse = objectPools[id].Dequeue();
                // Enqueue at the end of the list so this instance can be sent again.
                objectPools[id].Enqueue(gameObjectToReuse);
                // The oldest instance is reused even if it is still showing. A pool of size 0
                // throws here, because Dequeue finds an empty queue.
                return gameObjectToReuse.UseObject(position, rotation);
            }
            // Returns null for a prefab with no pool.
            return null;
        }
        #endregion
    }
}
