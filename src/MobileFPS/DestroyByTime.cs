/*
 * Destroys its own GameObject destroyAfter seconds after Start runs, with a default of one second.
 */
using UnityEngine;

namespace MobileFPS
{
    public class DestroyByTime : MonoBehaviour
    {
        #region Header_Settings
        [SerializeField]
        private float destroyAfter = 1f;
        #endregion

        #region Unity_Functions
        void Start()
        {
            Destroy(gameObject, destroyAfter);
        }
        #endregion
    }
}
