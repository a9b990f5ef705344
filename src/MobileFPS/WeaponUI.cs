using UnityEngine;

namespace MobileFPS
{
    // This class mainly acts as a definition, as it defines a link between a weapon
    // game object and its UI representation.

    // This class is used in the weapon list of the WeaponWheel script.
    [System.Serializable]
    public class WeaponUI
    {
        /// <summary>
        /// WeaponWheel matches entries by this weapon's name and skips entries where it is null.
        /// </summary>
        public Weapon targetWeapon; // The weapon that this UI represents.
        public Sprite weaponIcon;
    }
}
