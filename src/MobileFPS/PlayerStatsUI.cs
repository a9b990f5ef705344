using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
    // This script listens for events of the player and updates
    // the player's stats UI.

    // The "PlayerEventsReceiver" class gives access to the events of the player.
    public class PlayerStatsUI : PlayerEventsReceiver
    {
        #region Header_Settings
        [SerializeField]
        private Text healthText;
        #endregion
        #region Unity_Functions
        private void Start()
        {
            playerEvents.OnHealthChanged += HandleHealthChange;
        }

        private void OnDestroy()
        {
            playerEvents.OnHealthChanged -= HandleHealthChange;
        }
        #endregion

        #region Private_Methods
        /// <summary>
        /// Only the current health is shown; the delta and the change type are ignored. RoundToInt
        /// rounds halves to even, so 48.5 shows 48.
        /// </summary>
        public void HandleHealthChange(float healthDelta, float currentHealth, HealthChangeType changeType)
        {
            healthText.text = Mathf.RoundToInt(currentHealth).ToString();
        }
        #endregion
    }
}
