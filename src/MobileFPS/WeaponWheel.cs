using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
    // This script handles the logic of the weapon wheel.

    // The weapon wheel allows to the player to:
    // - Add a new weapon after pressing the "Add' button.
    // - Selecting a new weapon to spawn after pressing the "Select" button.

    // You can see what are all available weapons to add and select in the "Weapon List" array.

    public class WeaponWheel : PlayerEventsReceiver
    {
        // Invoked with the name of the weapon after it was added to the wheel.
        public System.Action<string> OnWeaponAdded;

        #region Header_Settings
        /// <summary>
        /// When several entries share a weapon name, OpenToAdd uses the first.
        /// </summary>
        [Tooltip("A list with all the weapons that can be added.")]
        [SerializeField]
        private WeaponUI[] weaponList;
        [Tooltip("WeaponManager script that handles adding, removing and selecting weapons.")]
        [SerializeField]
        private WeaponsManager wpnManager;
        [Tooltip("A prefab with a weapon icon, icons are created from this object, and then only the sprite will be changed.")]
        [SerializeField]
        private GameObject weaponIconPrefab;
        [Tooltip("A panel that will blur the environment while the wheel is shown.")]
        [SerializeField]
        private GameObject blurPanel;
        [SerializeField]
        [Tooltip("Root GameObject under all the weapon slots are.")]
        private GameObject slotsRoot;
        [SerializeField]
        [Tooltip("This is the script that handles looking around, it will be disabled when the wheel is active.")]
        private LookAround lookAroundScript;
        [Tooltip("Root GameObject under all the crosshairs are, they will be disabled when the wheel is active.")]
        [SerializeField]
        private CanvasGroup crosshairsRoot;
        [Tooltip("This button opens the wheel and tries to add a weapon.")]
        [SerializeField]
        private GameObject addButton;
        [Tooltip("This button opens the wheel and tries to select a weapon.")]
        [SerializeField]
        private GameObject selectButton;
        [Tooltip("The icon of the 'Open' button.")]
        [SerializeField]
        private Image openButtonIcon;
        [Tooltip("An empty texture.")]
        [SerializeField]
        private Sprite emptyIcon;
        #endregion

        /// <summary>
        /// Read by OnSlotSelection; only Add mode places preview icons on slots.
        /// </summary>
        private WeaponWheelState currentState; // Define if the wheel is open to add or select.

        private WeaponSlot[] weaponSlots; // All the weapon slot UI elements of the wheel.
        private WeaponSlot selectedSlot; // Slot that was selected.
        private WeaponUI currentWeaponToAddUI; // UI that will be added.
        private string currentWeaponToAdd; // Name of the weapon that will be added to the selected slot.

        #region Unity_Functions
        private void Start()
        {
            // Inactive slots are included, since slotsRoot stays hidden while the wheel is closed.
            weaponSlots = GetComponentsInChildren<WeaponSlot>(true);
            foreach (WeaponSlot slot in weaponSlots)
            {
                // Know when the player selects a new slot.
                slot.OnSlotSelect += OnSlotSelection;
            }
            // Clear the weapon wheel when the player dies.
            playerEvents.OnDeath += HandleDeath;
        }
        #endregion

        #region Public_Methods
        /// <summary>
        /// Adds the pending weapon and closes the wheel, then passes the name to OnWeaponAdded
        /// before clearing it, so listeners still get the name. The button icon changes only when
        /// no weapon was equipped yet.
        /// </summary>
        public void AddAndClose()
        {
            // Nothing happens until a slot has been selected since the wheel was opened.
            if (!selectedSlot)
                return;

            // Display new icon in the "Weapon Wheel" button.
            if (!wpnManager.hasWeaponEquipped)
                openButtonIcon.sprite = selectedSlot.currentWeapon.weaponIcon;
            // Spawn and equip added weapon to the player.
            wpnManager.AddWeapon(currentWeaponToAdd);
            // Close weapon wheel after spawning the requested weapon.
            ToggleWheel(false);
            // De-reference slot, so the 'OnSlotSelection' doesn't affect the next weapon added.
            selectedSlot = null;
            // De-reference UI that was added by the weapon wheel.
            currentWeaponToAddUI = null;
            // Let listeners know the weapon was added.
            if (OnWeaponAdded != null)
                OnWeaponAdded(currentWeaponToAdd);
            // De-reference name of the weapon that was added, so it doesn't add the previous weapon.
            currentWeaponToAdd = string.Empty;
        }

        // This function allows the player to select a weapon saved in the wheel,
        // or empty hands if the selected slot has no weapon.
        public void SelectAndClose()
        {
            // Nothing happens until a slot has been selected since the wheel was opened.
            if (!selectedSlot)
                return;

            // An empty slot selects empty hands and shows the empty icon.
            if (selectedSlot.currentWeapon == null)
            {
                // Change button icon to empty.
                openButtonIcon.sprite = emptyIcon;
                // Start with empty hands.
                wpnManager.SelectWeapon(null);
            }
            else
            {
                // Spawn and equip selected weapon
                wpnManager.SelectWeapon(selectedSlot.currentWeapon.targetWeapon);
                // Update icon in "Select Weapon" button
                openButtonIcon.sprite = selectedSlot.currentWeapon.weaponIcon;
            }
            // After selecting the weapon, de-reference the slot so if the player
            // opens and closes the weapon wheel it works normally (doesn't keep old selected slot).
            selectedSlot = null;
            // Close weapon wheel in any case(not necessary to equip another weapon).
            ToggleWheel(false);
            selectedSlot = null;
        }

        // This function allows the player to open for selecting a new
        // weapon to add to the empty slots.
        public bool OpenToAdd(string weaponToAdd)
        {
            // Check if Weapon list contains the weaponToAdd.
            WeaponUI[] currentWeaponList = weaponList.Where(wpnUI => wpnUI.targetWeapon != null && wpnUI.targetWeapon.weaponName == weaponToAdd).ToArray();
            // Exit if list does not include requested weapon.
            if (currentWeaponList.Length == 0)
            {
                Debug.LogError("WeaponWheel ERROR: You tried to add the '" + weaponToAdd + "' weapon to the wheel, and is not recognized, please make sure is in the Weapon wheel's list!");
                // The wheel stays closed and the state stays unchanged when the name is unknown.
                return false;
            }
           
            // Must be set before a slot is selected below, because OnSlotSelection assigns this
            // entry to the slot.
            currentWeaponToAddUI = currentWeaponList[0];
            // As long as the weapon exist, open the weapon wheel.
            ToggleWheel(true);
            // Save the weapon's name, so it can be referenced later.
            currentWeaponToAdd = weaponToAdd;
            // Set state to Add, so the Weapon Slots works in this manner when selecting a slot.
            currentState = WeaponWheelState.Add;
            // Make empty slots interactable, so the player can select an empty slot.
            MakeSlotsInteractable(true);
            // Show Add Button instead of the Select Button.
            selectButton.SetActive(false);
            // The state is set to Add and empty slots are enabled before the preselection below,
            // so selecting the slot immediately shows the preview icon.
            addButton.SetActive(true);

            // Make first empty slot initial slot selected.
            foreach (WeaponSlot slot in weaponSlots)
            {
                // The first empty slot in hierarchy order gets focus. When every slot is full,
                // nothing is selected and AddAndClose does nothing, which IsFull lets callers
                // check first.
                if (slot.interactable)
                {
                    // Select slot without pointer, since there's no mouse when player's device is a phone.
                    slot.Select();
                    break;
                }
            }

            // Indicate the weapon wheel was opened.
            return true;
        }

        // This function allows the player to open for selecting a weapon
        // from the ones already stored on the wheel.
        public void OpenToSelect()
        {
            // Open the weapon wheel.
            ToggleWheel(true);
            // Set status as select, so when selecting a slot, it works in this mode.
            currentState = WeaponWheelState.Select;
            // Make slot interactable, so all slots can be selected with no availability to add weapons.
            MakeSlotsInteractable(false);
            // Show Select Button.
            selectButton.SetActive(true);
            // Hide Add Button
            addButton.SetActive(false);
        }

        // This function detects if all slots are filled (not null).
        public bool IsFull()
        {
            // With no slots at all this returns true.
            foreach (WeaponSlot item in weaponSlots)
            {
                if (item.currentWeapon == null)
                    return false;
            }
            return true;
        }
        #endregion

        #region Private_Methods

        // This will change some settings so the UI weapon wheel is shown instead of the
        // regular game.

        // If you are adding extra effects to the weapon wheel UI, here is the perfect
        // place to add the show/hide functionality when active.

        // While the wheel is open, the game is slowed down.
        private void ToggleWheel(bool active)
        {
            // Shows the wheel and hides the crosshairs while it is open, and undoes both when it
            // closes.
            blurPanel.SetActive(active);
            lookAroundScript.enabled = !active;
            crosshairsRoot.alpha = (active) ? 0f : 1f;
            slotsRoot.SetActive(active);
            // Slows the game to a tenth while the wheel is open.
            Time.timeScale = (active) ? 0.1f : 1f;
            // fixedDeltaTime is in scaled time: 0.002 / 0.1 = 0.02 real seconds, so physics keeps
            // the same real step rate as the normal 0.02.
            Time.fixedDeltaTime = (active) ? 0.002f : 0.02f;
            // Lets WeaponsManager know, so no attack happens while the wheel is open.
            if (active)
                playerEvents.TriggerOnWeaponWheelOpened();
            else
                playerEvents.TriggerOnWeaponWheelClosed();
            if (!active)
            {   // After closing the wheel, reset the state and the color of the selected slot.
                // The slot tint is reset here, but selectedSlot itself is left for the callers to
                // clear.
                currentState = WeaponWheelState.None;
                if (selectedSlot)
                    selectedSlot.SetWeaponColor(Color.white);
            }
            // The AudioSource is optional; the wheel works without it.
            AudioSource currentAudio = GetComponent<AudioSource>();
            if (currentAudio)
            {
                if (active)
                    currentAudio.Play();
                else
                    currentAudio.Stop();
            }
        }

        // This will just filter the slots that are open for adding a nnew weapon.
        void MakeSlotsInteractable(bool filterByWeapon)
        {
            // true enables only empty slots (adding); false enables every slot (selecting).
            foreach (WeaponSlot slot in weaponSlots)
            {
                // If the opened the wheel to add a new weapon, make empty slots interactable.
                slot.interactable = (filterByWeapon) ? (slot.currentWeapon == null) : true;
            }
        }
        #endregion

        #region Event_Functions

        // Display icon of the weapon when the player selects a new slot to add the new weapon.
        private void OnSlotSelection(WeaponSlot selectedSlot)
        {
            // Store slot that was selected before changing it.
            WeaponSlot previousSlot = this.selectedSlot;
            // Store new slot.
            this.selectedSlot = selectedSlot;
            // Make sure that the weapon wheel is for adding new weapon.
            if (currentState == WeaponWheelState.Add)
            {
                // Clears whatever the previously selected slot holds, so the weapon being added
                // appears in only one slot.
                if (previousSlot)
                {
                    // Clear images of previous slot.
                    previousSlot.ClearCurrentWeapon();
                    previousSlot.SetWeaponColor(Color.grey);
                }
                // Uses the entry chosen in OpenToAdd, which must already be set when a slot is
                // selected.
                selectedSlot.AssignWeapon(weaponIconPrefab, currentWeaponToAddUI);
                // Change weapon color to red in the selected slot.
                selectedSlot.SetWeaponColor(new Color(0.85f, 0f, 0f, .7f));
            }
        }

        /// <summary>
        /// On death every slot is emptied and the wheel is closed, which also restores time scale 1
        /// and fixedDeltaTime 0.02.
        /// </summary>
        void HandleDeath()
        {
            foreach (WeaponSlot slot in weaponSlots)
            {
                slot.ClearCurrentWeapon();
            }
            openButtonIcon.sprite = emptyIcon;
            // Make sure to reset time scale to normal.
            Time.timeScale = 1f;
            ToggleWheel(false);
        }
        #endregion
    }
}
