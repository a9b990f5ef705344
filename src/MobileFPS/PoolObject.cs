using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MobileFPS
{
    // Script that is attached to any object that has an impact, footstep, particle or what to reuse in the pool manager.
    public class PoolObject : MonoBehaviour
    {
        #region Header_Settings
        [SerializeField]
        protected bool hide = true;
        [SerializeField]
        protected float hideAfter = 15f;
        #endregion

        #region Unity_Functions
        /// <summary>
        /// OnEnable runs on each activation, so the timer starts again each time the pool reuses
        /// the object.
        /// </summary>
        protected virtual void OnEnable()
        {
            // Start hide child coroutine only if the option is activated on the inspector.
            // This is useful for particles that have a specific duration time or static objects.
            if (hide)
                StartCoroutine(HideAfter());
        }
        #endregion

        #region Public_Methods
        public virtual void OnObjectReset(){}
        #endregion

        #region Private_Methods
        // This function just deactivates the object after some time to make it inactive
        // so can be reused in the next pool.
        protected IEnumerator HideAfter()
        {
            // The wait runs on scaled time and ends by deactivating the object, which returns it
            // to the pool.
            yield return new WaitForSeconds(hideAfter);
            gameObject.SetActive(false);
        }
        #endregion
    }
}
