using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
    /// <summary>
    /// Single scene-wide feed of fading text messages; the newest message is placed first among the
    /// children, at the top.
    /// </summary>
    public class MessageStack : MonoBehaviour
    {
        // A message stack allows any script of the game to display a message without the need of a reference.
        // For example: If you want to tell the player that an enemy was killed, you don't need a reference
        // of the MessageStack script, you can just call it through the singleton:

        // MessageStack.instance.DisplayMessage(message);

        // The newest message will be the first element of the hierarchy, meaning it will be at the top.

        [Tooltip("The message prefab that will be created with a specific message, needs to have a 'Text' component attached.")]
        [SerializeField]
        private RectTransform messageUI;
        [Tooltip("In how much time the message UI will fade out?.")]
        [SerializeField]
        private float messageFadeTime = 1f;
        [Tooltip("Time between displaying the message and starting to fade it out.")]
        [SerializeField]
        private float messageFadeDelay = 1.5f;
        [Tooltip("If this is enabled, messages related to this script will be printed in the console.")]
        [SerializeField]
        private bool logInfo = true;

        private RectTransform thisRT; // Store a reference to the current Rect transform.

        // Check declared vars in advance so it doesn't cause GC.
        WaitForSeconds yield_messageFadeDelay;

        #region Singleton
        // Allow other scripts to access this script without any reference.
        public static MessageStack instance
        {
            get; private set;
        }

        #endregion

        #region Unity_Functions
        void Awake()
        {
            // The first instance to wake keeps the singleton; any later one destroys its whole
            // GameObject.
            if (!instance)
                instance = this;
            else if (instance != this) // If another instance already exist destroy this GameObject.
                Destroy(gameObject);

            // Store reference to current RectTransform and WaitForSeconds.
            thisRT = GetComponent<RectTransform>();
            // Built once here, so changing messageFadeDelay after Awake has no effect on the wait.
            yield_messageFadeDelay = new WaitForSeconds(messageFadeDelay);
        }
        #endregion

        #region Public_Functions

        // This function will instantiate a new message prefab parented to this object,
        // which will display the given message, and slowly fade it destroying it at the end.
        public void DisplayMessage(string message)
        {
            // Create instance of the message ui prefab.
            RectTransform newMessageUI = Instantiate(messageUI);
            // Parent it to this object.
            newMessageUI.SetParent(thisRT);
            // Place it at the top of the stack.
            newMessageUI.SetAsFirstSibling();
            // Change text of the message.
            Text messageText = newMessageUI.GetComponent<Text>();
            // The message prefab needs its Text on the root object, or this lookup returns null.
            messageText.text = message;
            // Each message fades on its own coroutine; these stop if this object is disabled,
            // leaving messages on screen.
            StartCoroutine(DestroyMessage(messageText));
        }
        #endregion

        #region Private_Functions

        /// <summary>
        /// Both the delay and SmoothDamp run on scaled time, so a slowed time scale stretches the
        /// fade. SmoothDamp only approaches zero, so the loop ends once alpha reaches 0.01.
        /// </summary>
        IEnumerator DestroyMessage(Text messageText)
        {
            // The colour is kept so only alpha changes while the text keeps its RGB.
            Color messageColor = messageText.color;
            // Store current alpha.
            float currentAlpha = messageText.color.a;
            float currentVelocity = 0f;
            // Wait some time before fading the message.
            yield return yield_messageFadeDelay;
            // Start message's UI alpha lower until it disapears.
            while (messageText.color.a > 0.01f)
            {
                // Stadually decrease alpha.
                currentAlpha = Mathf.SmoothDamp(currentAlpha, 0f, ref currentVelocity, messageFadeTime);
                messageColor.a = currentAlpha;
                messageText.color = messageColor;
                yield return null;
            }
            // Destroy message
            Destroy(messageText.gameObject);
            if (logInfo)
                print("UI Message destroyed!");
        }
        #endregion
    }
}
