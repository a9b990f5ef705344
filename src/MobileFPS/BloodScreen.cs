using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace MobileFPS
{
    // Sets up the blood effect which is triggered when hard landing or when ded.
    public class BloodScreen : PlayerEventsReceiver
    {
        [SerializeField, Tooltip("This is the image that will be shown as blood.")]
        Image bloodImage;

        bool dead;

        [SerializeField, Tooltip("The alpha value of the blood image when the player dies."), Range(0, 1)]
        float deathBloodAlpha = 0.7f;

        [SerializeField, Tooltip("How long will take for the blood to go away when player lands hard.")]
        float hardLandFadeTime = .5f;

        [SerializeField, Tooltip("The alpha value for the blood image when player lands hard.")]
        float hardLandAlpha = .3f;

        void Start()
        {
            playerEvents.OnDeath += HandleDeath;
            playerEvents.OnRespawn += HandleRespawn;
            playerEvents.OnHealthChanged += HandleHealthChange;
        }

        // Fades the blood image over a specified amount of time
        IEnumerator FadeBloodScreen(float startAlpha, float endAlpha, float smoothTime)
        {
            bloodImage.color = new Color(1f, 1f, 1f, startAlpha);
            bloodImage.gameObject.SetActive(true);

            var currentVelocity = 0f;

            // The fade stops early if the player dies, so the death overlay takes over.
            while (Mathf.Abs(bloodImage.color.a - endAlpha) > .01f && dead == false)
            {
                var targetColor = new Color(1f, 1f, 1f,
                    Mathf.SmoothDamp(bloodImage.color.a, endAlpha, ref currentVelocity, smoothTime));

                bloodImage.color = targetColor;

                yield return null;
            }

            // Check if it's not dead, because there's a use case when the player dies so the default death blood screen
            // could be displayed immediately, so we don't want to disable this component and display the death blood screen.
            if (dead == false)
                bloodImage.gameObject.SetActive(false);
        }

        void HandleDeath()
        {
            bloodImage.gameObject.SetActive(true);

            var targetColor = Color.white;
            targetColor.a = deathBloodAlpha;
            bloodImage.color = targetColor;

            // Setting dead ends any fade that is running, and that fade then leaves the image
            // showing.
            dead = true;
        }

        void HandleRespawn()
        {
            var color = Color.white;
            color.a = 0f;

            bloodImage.color = color;
            bloodImage.gameObject.SetActive(false);

            dead = false;
        }

        /// <summary>
        /// This matches the pain sound limit, so only drops of more than 10 health flash the
        /// screen.
        /// </summary>
        void HandleHealthChange(float healthDelta, float currentHealth, HealthChangeType type)
        {
            // Produce blood screen for bigger hits
            if (healthDelta < -10f)
                StartCoroutine (FadeBloodScreen(hardLandAlpha, 0, hardLandFadeTime));
        }
    }
}
