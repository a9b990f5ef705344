using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MobileFPS
{
    // This is a custom UI element that inherits from a Selectable.
    // This is used when adding new weapon to the wheel, every time
    // the player selects a new UI element, it calls a specific function
    // declared in the WeaponWheel.
    public class WeaponSlot : Selectable
    {
        // Define a custom event to know when the player selects this UI element.
        public event Action<WeaponSlot> OnSlotSelect;

        // Current weapon UI that is using this slot.
        public WeaponUI currentWeapon
        {
            get;
            private set;
        }

        /// <summary>
        /// The spawned icon object, kept so it can be tinted or destroyed; it is null until
        /// AssignWeapon runs.
        /// </summary>
        private GameObject currentWeaponUI;

        #region PointerSelect
        /// <summary>
        /// This also fires when Select() is called from code, which is how WeaponWheel preselects a
        /// slot.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            // DO NOT remove this or the UI element will not show as selected.
            base.OnSelect(eventData);
            // Invoke event to let the WeaponWheel know.
            if (OnSlotSelect != null)
                OnSlotSelect(this);
        }
        #endregion

        #region Public_Methods

        // This will instantiate a prefab of the UI weapon and place it over this slot.
        // This prefab only represents the icon of the weapon.
        public void AssignWeapon(GameObject weaponUIPrefab, WeaponUI weaponUI)
        {
            currentWeapon = weaponUI;
            // Find where weapons are create, if you need to remove this script
            // or extend this functionaly, you will need to change this line.
            RectTransform currentRT = transform.Find("Root") as RectTransform;
            // Create instance of the UI weapon icon.
            RectTransform currentWeaponRT = Instantiate(weaponUIPrefab).GetComponent<RectTransform>();
            // The icon prefab needs an Image on its root. "Root" must be a direct child of the
            // slot, because Find does not search deeper.
            Image UIImage = currentWeaponRT.GetComponent<Image>();
            currentWeaponRT.SetParent(currentRT);
            // Position and scale are reset after parenting, so the icon sits centred at unit
            // scale.
            currentWeaponRT.anchoredPosition = Vector2.zero;
            currentWeaponRT.localScale = Vector3.one;
            // Change weapon's image.
            UIImage.sprite = weaponUI.weaponIcon;
            currentWeaponUI = UIImage.gameObject;
            // Make this slot not interactable anymore, since its filled with a weapon.
            interactable = false;
        }

        // Clear the images from this slot.
        public void ClearCurrentWeapon()
        {
            // Clearing makes the slot selectable again; the icon object is destroyed at the end of
            // the frame.
            currentWeapon = null;
            interactable = true;
            if (currentWeaponUI)
                Destroy(currentWeaponUI);
        }

        // Change color of the icon.
        public void SetWeaponColor(Color color)
        {
            // Only the colour of the icon's root Graphic is changed.
            if (currentWeaponUI)
                currentWeaponUI.GetComponent<Graphic>().color = color;
        }
        #endregion
    }
}
