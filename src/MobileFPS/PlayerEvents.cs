using System;

namespace MobileFPS
{
	/// <summary>
	/// The player's events: death, respawn and health from EntityEvents, and the weapon events.
	/// </summary>
	public class PlayerEvents : EntityEvents
	{
		public event Action<Weapon> OnWeaponEquipped;
		public event Action<IAmmoHandler> OnWeaponAmmoChanged;
		public event Action<Weapon> OnWeaponAttack;
		public event Action OnWeaponWheelOpened;
		public event Action OnWeaponWheelClosed;

		// A null weapon means empty hands.
		public void TriggerOnWeaponEquip (Weapon weapon)
		{
			if (OnWeaponEquipped != null)
				OnWeaponEquipped (weapon);
		}

		public void TriggerOnWeaponAmmoChanged (IAmmoHandler ammoHandler)
		{
			if (OnWeaponAmmoChanged != null)
				OnWeaponAmmoChanged (ammoHandler);
		}

		public void TriggerOnWeaponAttack (Weapon weapon)
		{
			if (OnWeaponAttack != null)
				OnWeaponAttack (weapon);
		}

		public void TriggerOnWeaponWheelOpened ()
		{
			if (OnWeaponWheelOpened != null)
				OnWeaponWheelOpened ();
		}

		public void TriggerOnWeaponWheelClosed ()
		{
			if (OnWeaponWheelClosed != null)
				OnWeaponWheelClosed ();
		}
	}
}
