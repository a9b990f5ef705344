/*
 * Keeps the player's weapon inventory and routes combat input to the one equipped weapon. Start
 * collects every Weapon under this object as the set that can be owned and starts with none owned.
 * It also follows respawn and weapon-wheel events from the PlayerEvents found by the base class.
 * Each frame the attack and reload flags go to the equipped weapon unless the player is sprinting
 * or the wheel is open. Equipping hides the old weapon, shows the new one, sets the camera's field
 * of view and announces the change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MobileFPS
{
	public class WeaponsManager : CombatInputOutput
	{
		[SerializeField, Tooltip ("If this is enabled, various messages will be printed in the console, related to weapon management.")]
		bool logInfo;
		[Header ("External References")]
		[Tooltip ("Normally this should be the PlayerMovement script attached to the player.")]
		[SerializeField] MovementInputOutput movementIO;
		[Tooltip ("First person camera used for rendering the first person stuff.(like weapons)")]
		[SerializeField] Camera firstPersonCamera;
		List<Weapon> allWeapons;
		List<Weapon> ownedWeapons;
		Weapon equippedWeapon;
		bool wheelIsOpened = false;

		public bool hasWeaponEquipped { get { return equippedWeapon != null; } }

		void Start ()
		{ 
			this.allWeapons = this.GetComponentsInChildren<Weapon> ().ToList ();
			this.ownedWeapons = new List<Weapon> ();
			this.playerEvents.OnRespawn += HandleRespawn;
			this.playerEvents.OnWeaponWheelClosed += delegate{
				wheelIsOpened = false;
			};
			this.playerEvents.OnWeaponWheelOpened += delegate{
				wheelIsOpened = true;
			};
		}

		void Update ()
		{
			// Read by DynamicCrosshair; true only when the equipped weapon attacked this frame.
			this.isAttacking = false;
			// Returns after the reset, so isAttacking stays false while sprinting or while the
			// wheel is open.
			if (this.movementIO.isSprinting || this.wheelIsOpened)
				return;
			
			if (this.equippedWeapon) {
				// A single attack request takes priority over a continuous one in the same frame.
				if (this.tryAttackOnce)
					this.isAttacking = this.equippedWeapon.TryAttack (false);
				else if (this.tryAttackContinuous)
					this.isAttacking = this.equippedWeapon.TryAttack (true);
				
				if (this.tryReload)
					this.equippedWeapon.TryReload ();
			}
		}

		/// <summary>
		/// Trys to add ammo for the given 'weaponName', returns true if 'weaponName' is owned
		/// </summary>
		public bool AddAmmo (string weaponName, int amount)
		{
			foreach (var weapon in this.ownedWeapons) {
				var weaponAmmo = weapon.GetComponent<IAmmoHandler> ();
				if (weaponAmmo != null && weapon.weaponName == weaponName) {
					int addedAmmo = 0;
					weaponAmmo.AddAmmo (amount, ref addedAmmo);
					// Returns true only when the handler reports addedAmmo > 0, so a weapon that is
					// owned but takes no ammo returns false.
					if (addedAmmo > 0)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Trys to add ammo clips for the given 'weaponName', returns true if 'weaponName' is owned
		/// </summary>
		public bool AddAmmoClips (string weaponName, int numberOfClips)
		{
			foreach (var weapon in this.ownedWeapons) {
				var weaponAmmo = weapon.GetComponent<IAmmoHandler> ();
				if (weaponAmmo != null && weapon.weaponName == weaponName) {
					int addedAmmo = 0;
					// Clips are turned into rounds: a clip size of 30 with 2 clips asks for 60.
					weaponAmmo.AddAmmo (weaponAmmo.clipSize * numberOfClips, ref addedAmmo);
					if (addedAmmo > 0)
						return true;
				}
			}
			return false;
		}
    
		public void AddWeapon (string weaponToAdd)
		{
			foreach (var weapon in this.allWeapons) {
				if (weapon.weaponName == weaponToAdd) {
					this.ownedWeapons.Add (weapon);
					if (this.logInfo)
						Debug.Log (weapon.weaponName.ToUpper () + " weapon added.");
					
					// A new weapon is equipped automatically only when nothing is equipped; Count
					// - 1 is the one just added.
					if (!this.hasWeaponEquipped)
						this.EquipWeapon (this.ownedWeapons.Count - 1);
					
					break;
				}
			}
		}

		/// <summary>
		/// Null unequips the current weapon; a weapon not in ownedWeapons is ignored.
		/// </summary>
		public void SelectWeapon (Weapon targetWeapon)
		{
			if (targetWeapon == null) {
				if (this.equippedWeapon)
					this.EquipWeapon (-1);
			} else
				for (int i = 0; i < this.ownedWeapons.Count; i++)
					if (this.ownedWeapons [i] == targetWeapon) {
						this.EquipWeapon (i);
						break;
					}
		}

		public bool HasWeapon (string weaponName)
		{
			foreach (var weapon in ownedWeapons) {
				if (weapon.weaponName == weaponName) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An index of -1 unequips. Selecting the weapon already equipped returns before the equip
		/// event; any other call raises it, with null after unequipping.
		/// </summary>
		void EquipWeapon (int weaponIndex)
		{
			// Has to be a valid weapon;
			if (weaponIndex > -1) {
				// In case we already have this weapon equipped
				if (this.ownedWeapons.Count > weaponIndex && this.equippedWeapon && this.equippedWeapon.GetInstanceID () == this.ownedWeapons [weaponIndex].GetInstanceID ())
					return;
				
				if (this.equippedWeapon)
					this.equippedWeapon.Hide (0f);
				this.equippedWeapon = this.ownedWeapons [weaponIndex];
				this.equippedWeapon.Show (0f);
				this.firstPersonCamera.fieldOfView = this.equippedWeapon.fieldOfView;
			} else if (this.equippedWeapon) { 
				this.equippedWeapon.Hide (0f);
				this.equippedWeapon = null;
			}
			this.playerEvents.TriggerOnWeaponEquip (equippedWeapon);
		}

		void HandleRespawn ()
		{
			// Hides and drops the equipped weapon without raising the equip event, then empties
			// the inventory so weapons must be added again.
			if (this.equippedWeapon) {
				this.equippedWeapon.Hide (0f);
				this.equippedWeapon = null;
			}
			this.ownedWeapons.Clear ();
		}
	}
}
