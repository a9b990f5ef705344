using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS
{
    /// <summary>
    /// Scales the four-part crosshair and its spread area each frame from the player's movement and
    /// firing state, and tints it by the group of whatever sits under the screen centre.
    /// </summary>
    public class DynamicCrosshair : PlayerEventsReceiver
    {
        #region Header_Crosshair_Parts
        [Header("Crosshair Parts")]
        [SerializeField]
        private RectTransform leftPart;
        [SerializeField]
        private RectTransform rightPart;
        [SerializeField]
        private RectTransform bottomPart;
        [SerializeField]
        private RectTransform topPart;
        [SerializeField]
        [Tooltip("This rect transform determines the spread area of the weapon.")]
        private RectTransform spreadArea;
        [Tooltip("Determine what are the enemy groups.")]
        [SerializeField] private TargetGroup[] enemyGroups;
        [SerializeField]
        [Tooltip("Determine what are the friendly groups.")]
        private TargetGroup[] friendlyGroups;
        [Tooltip("These are the layers that will be taken into account when searching for enemies and allies to determine the crosshair color.")]
        [SerializeField]
        private LayerMask targetMask;
        #endregion

        #region Header_External_References
        [Header("External References")]
        [SerializeField]
        [Tooltip("Usually this is the PlayerMovement script attached to the player.")]
        private MovementInputOutput movementIO;
        [SerializeField]
        [Tooltip("Usually this is the WeaponManager script attached to the player.")]
        private CombatInputOutput combatIO;
        [Tooltip("Camera that renders the world.")]
        [SerializeField]
        private Camera targetCamera;
        #endregion

        #region Settings
        [Tooltip("Scale factor when walking.")]
        [Header("Settings")]
        [SerializeField]
        private float walkSize = 1.2f;
        [SerializeField]
        [Tooltip("Scale factor when sprinting.")]
        private float sprintSize = 1.5f;
        [SerializeField]
        [Tooltip("Scale factor when in air.")]
        private float inAirSize = 1.8f;
        [SerializeField]
        [Tooltip("Scale factor when crouching.")]
        private float crouchSize = 0.8f;
        [Tooltip("Scale factor when shooting.")]
        [SerializeField]
        private float shootMultiplier = 2.5f;
        [Tooltip("How fast will the crosshair scale change?.")]
        [SerializeField]
        private float scaleLerpFactor = 16f;
        #endregion

        #region Header_Color

        [Header("Color")]
        [SerializeField]
        [Tooltip("This is the color of the crosshair when it's not on an enemy nor ally.")]
        Color normalColor = Color.white;
        [Tooltip("Crosshair color when is on an enemy.")]
        [SerializeField]
        private Color colorWhenOnEnemy = Color.red;
        [Tooltip("Crosshair color when is on a friendly character.(From the same group)")]
        [SerializeField]
        private Color colorWhenOnFriendly = Color.green;
        #endregion
        private Image[] crosshairParts;

        // Color for the crosshair when detecting if is pointing to a target.
        private Color targetColor;

        private Vector2 initialSizeDelta;
        private Vector2 currentSizeDelta;

        private float initialOffset;
        private float nextTimeShootEnds;
        private float sizeModifier = 1f;
        #region Unity_Functions

        private void Start()
        {
            // Store size delta for further reference.
            initialSizeDelta = spreadArea.sizeDelta;
            // Store offset from center for further reference.
            initialOffset = Mathf.Abs(leftPart.anchoredPosition.x);

            playerEvents.OnWeaponEquipped += HandleWeaponEquip;

            // Store all images from the crosshair parts in an array.
            crosshairParts = new Image[4];
            // Each part must carry an Image, because Update recolours all four every frame.
            crosshairParts[0] = leftPart.GetComponent<Image>();
            crosshairParts[1] = rightPart.GetComponent<Image>();
            crosshairParts[2] = bottomPart.GetComponent<Image>();
            crosshairParts[3] = topPart.GetComponent<Image>();
        }

        private void Update()
        {
            // Target size will be based on the state of the player.
            float targetSize = inAirSize; // Start with this value, assuming that the player isn't grounded.

            // Later checks override earlier ones, so crouching beats sprinting and sprinting beats
            // walking; airborne keeps inAirSize.
            if (movementIO.isGrounded)
            {
                // As long as the player is grounded:
                targetSize = 1f;
                // Add size if the player is moving.
                if (movementIO.currentVelocity.sqrMagnitude > 2f)
                    targetSize = walkSize;
                // Add size if the player is sprinting.
                if (movementIO.isSprinting)
                    targetSize = sprintSize;
                // Dyamically change target size if the player is crouching.
                if (movementIO.isCrouched)
                    targetSize = crouchSize;
            }
            // Dyamically change target size if the character is shooting(Weapon Kick).(Doesn't work when running.)
            if (combatIO.isAttacking && !movementIO.isSprinting)
            {
                // The kick is held for 0.15 seconds after the last attacking frame, so short
                // bursts don't snap back to the resting size between shots.
                nextTimeShootEnds = Time.time + 0.15f;
                // Example: walking (1.2) while firing gives 1.2 × 2.5 = 3.0, before the weapon's
                // modifier is applied.
                targetSize *= shootMultiplier;
            }
            else if (Time.time < nextTimeShootEnds)
            {
                targetSize *= shootMultiplier;
            }

            // Modify by weapon's multipler.
            targetSize *= sizeModifier;

            // Dynamically change crosshair size with a dampening effect(Lerp).
            currentSizeDelta = Vector2.Lerp(currentSizeDelta, initialSizeDelta * targetSize, Time.deltaTime * scaleLerpFactor);
            // At 60 fps the lerp factor is 16 / 60 ≈ 0.27, so it closes about 27% of the gap each
            // frame; Lerp clamps the factor at 1, so below 16 fps the size jumps straight to the
            // target.
            spreadArea.sizeDelta = currentSizeDelta;

            // Each part moves out by half the spread area's growth. Example: width 100 growing to
            // 150 with a resting offset of 20 puts the left part at -20 - 25 = -45.
            leftPart.anchoredPosition = new Vector2(-initialOffset - (currentSizeDelta.x - initialSizeDelta.x) / 2f, 0f);
            rightPart.anchoredPosition = new Vector2(initialOffset + (currentSizeDelta.x - initialSizeDelta.x) / 2f, 0f);

            bottomPart.anchoredPosition = new Vector2(0f, -initialOffset - (currentSizeDelta.y - initialSizeDelta.y) / 2f);
            topPart.anchoredPosition = new Vector2(0f, initialOffset + (currentSizeDelta.y - initialSizeDelta.y) / 2f);

            // Dynamically change crosshair color based on the layermask(Useful for multiplayer).

            // Create a ray from the center of the screen.
            Vector3 screenPoint = new Vector3(Screen.width * .5f, Screen.height * .5f);
            // Aims from the exact screen centre, independent of the random spread used by
            // GetRandomRay.
            Ray ray = targetCamera.ScreenPointToRay(screenPoint);

            // By default the color of the crosshair is the normal color, unless is "hitting" the layermask.
            targetColor = normalColor;

            // The color of the crosshair changes depening on the validity of the target.
            RaycastHit hit;
            // Trigger colliders are ignored, so trigger volumes never change the colour; anything
            // past 1000 units shows the normal colour.
            if (Physics.Raycast(ray, out hit, 1000f, targetMask, QueryTriggerInteraction.Ignore))
            {
                // The Target must be on the collider that was hit; one on a parent object is not
                // found.
                Target currentTarget = hit.collider.GetComponent<Target>();
                if (currentTarget)
                {
                    for (int i = 0; i < enemyGroups.Length; i++)
                    {
                        if (enemyGroups[i] == currentTarget.group)
                        {
                            targetColor = colorWhenOnEnemy;
                            break;
                        }
                    }
                    // The friendly check runs after the enemy check, so a group in both lists
                    // shows the friendly colour.
                    for (int i = 0; i < friendlyGroups.Length; i++)
                    {
                        if (friendlyGroups[i] == currentTarget.group)
                        {
                            targetColor = colorWhenOnFriendly;
                            break;
                        }
                    }
                }
            }

            for (int i = 0; i < crosshairParts.Length; i++)
            {
                crosshairParts[i].color = targetColor;
            }
        }

        #endregion



        #region Public_Functions
        /// <summary>
        /// Picks a uniformly random point inside the spread area's rectangle and casts a camera ray
        /// through it, so shot spread follows the crosshair's current size.
        /// </summary>
        public Ray GetRandomRay()
        {
            // Store corners of the spread area.
            Vector3[] corners = new Vector3[4];
            spreadArea.GetWorldCorners(corners);

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so 0 to 3
            // spans the width and 0 to 1 spans the height.
            float x = Mathf.Lerp(corners[0].x, corners[3].x, Random.Range(0f, 1f));
            // Passing a null camera to WorldToScreenPoint reads these world positions as screen
            // pixels, which holds for a Screen Space Overlay canvas.
            float y = Mathf.Lerp(corners[0].y, corners[1].y, Random.Range(0f, 1f));

            // Assign corners to the rectangle's screen points.
            Vector2 randomScreenPoint = RectTransformUtility.WorldToScreenPoint(null, new Vector3(x, y, spreadArea.position.z));

            // Create a ray from a random point within the area.
            return targetCamera.ScreenPointToRay(randomScreenPoint);
        }
        #endregion

        #region Private_Functions

        /// <summary>
        /// A null weapon (empty hands) resets the modifier to 1.
        /// </summary>
        private void HandleWeaponEquip(Weapon weapon)
        {
            // Modify expansion scale by weapon multipler.
            sizeModifier = weapon ? weapon.crosshairSize : 1f;
        }
        private void DrawCorners(Vector3[] corners)
        {
            // This is a debug function that draws rectangle around the spread area.
            Debug.DrawLine(corners[0], corners[1], Color.red, 3f);
            Debug.DrawLine(corners[1], corners[2], Color.red, 3f);
            Debug.DrawLine(corners[2], corners[3], Color.red, 3f);
            Debug.DrawLine(corners[3], corners[0], Color.red, 3f);
        }
        #endregion
    }
}
