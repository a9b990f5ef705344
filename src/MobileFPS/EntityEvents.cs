using System;
using UnityEngine;

namespace MobileFPS
{
	/// <summary>
	/// Entity events stores events related to an object's health, death and revival.
	/// </summary>
	public class EntityEvents : MonoBehaviour
	{
		bool alive = true;
		// Triggered when this entity dies
		public event Action OnDeath;
		// Triggered when this entity is revived/respawned.
		public event Action OnRespawn;
		public event Action<float, float, HealthChangeType> OnHealthChanged;

		/// <summary>
		/// Fires at most once until respawn, and only when there is a subscriber; with no
		/// subscribers alive stays true.
		/// </summary>
		public void TriggerOnDeath ()
		{
			if (!alive)
				return;
			if (OnDeath != null) {
				alive = false;
				OnDeath ();
			}
		}

		public void TriggerOnRespawn ()
		{
			// alive resets after the handlers run, and only when OnRespawn has a subscriber.
			if (OnRespawn != null) {
				OnRespawn ();
				alive = true;
			}
		}

		public void TriggerHealthChange (float healthDelta, float currentHealth, HealthChangeType changeType)
		{
			if (OnHealthChanged != null) {
				OnHealthChanged (healthDelta, currentHealth, changeType);
			}
		}
	}
}
