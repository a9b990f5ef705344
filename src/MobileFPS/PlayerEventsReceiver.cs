/*
 * Finds PlayerEvents anywhere under this object's root for subclasses to subscribe to.
 */
using UnityEngine;

namespace MobileFPS
{
	public class PlayerEventsReceiver : MonoBehaviour
	{
		protected PlayerEvents playerEvents;

		protected virtual void Awake ()
		{
			this.playerEvents = this.transform.root.GetComponentInChildren<PlayerEvents> ();
		}
	}
}
