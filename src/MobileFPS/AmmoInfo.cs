/*
 * Shows the equipped weapon's ammo as clip / stock text, driven by player events hooked in Start:
 * equipping stores the weapon and shows its handler, ammo changes refresh the text only when they
 * come from that weapon, and death blanks it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
    // Sets up the equipped weapon ammo HUD.
    public class AmmoInfo : PlayerEventsReceiver
    {
        [SerializeField, Tooltip("This Text component is used for displaying the ammo.")]
        Text ammoText;
        Weapon equippedWeapon;

        void Start()
        {
            playerEvents.OnWeaponEquipped += HandleWeaponEquip;
            playerEvents.OnWeaponAmmoChanged += HandleWeaponAmmoChange;
            playerEvents.OnDeath += () => ShowWeaponAmmo (null);
        }

        void HandleWeaponEquip(Weapon weapon)
        {
            equippedWeapon = weapon;

            // A null weapon gives a null handler, which empties the text.
            var ammoHandler = weapon ? weapon.GetComponent<IAmmoHandler>() : null;
            ShowWeaponAmmo (ammoHandler);
        }

        void HandleWeaponAmmoChange(IAmmoHandler ammoHandler)
        {
            if (ammoHandler.targetWeapon == equippedWeapon)
                ShowWeaponAmmo (ammoHandler);
        }

        void ShowWeaponAmmo(IAmmoHandler ammoHandler)
        {
            // For example, 12 in the clip and 60 in stock shows "12 / 60".
            if (ammoHandler != null)
                ammoText.text = ammoHandler.currentAmmoInClip + " / " + ammoHandler.currentAmmoInStock;
            else ammoText.text = string.Empty;
        }
    }
}
