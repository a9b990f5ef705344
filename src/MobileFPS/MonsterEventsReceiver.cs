/*
 * Finds the MonsterEvents on this object or a parent, else in its children, for subclasses to use.
 */
using UnityEngine;

namespace MobileFPS
{
	public class MonsterEventsReceiver : MonoBehaviour
	{
		protected MonsterEvents monsterEvents;

		protected virtual void Awake ()
		{
			this.monsterEvents = this.GetComponentInParent<MonsterEvents> ();
			if (!this.monsterEvents)
				this.monsterEvents = this.GetComponentInChildren<MonsterEvents> ();
		}
	}
}
