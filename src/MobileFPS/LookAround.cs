using UnityEngine;
using UnityEngine.EventSystems;

namespace MobileFPS
{
	/// <summary>
	/// The look area of the touch screen: a drag turns the player's body about y and the camera
	/// about x. WeaponWheel disables it while the wheel is open.
	/// </summary>
	public class LookAround : MonoBehaviour, IDragHandler, IPointerUpHandler
	{
		[SerializeField, Tooltip ("The player's body, turned about y.")]
		Transform body;
		[SerializeField, Tooltip ("The first person camera, turned about x.")]
		Transform cameraTransform;
		[SerializeField, Tooltip ("Degrees turned for each pixel dragged.")]
		float sensitivity = 0.2f;
		[SerializeField, Tooltip ("How far the camera can look up or down (in degrees).")]
		float maxPitch = 80f;
		Vector2 dragged;
		float pitch;

		/// <summary>
		/// This frame's look input (x across, y up); zero in a frame with no drag.
		/// </summary>
		public Vector2 input { get; private set; }

		public void OnDrag (PointerEventData data)
		{
			this.dragged += data.delta * this.sensitivity;
		}

		public void OnPointerUp (PointerEventData data)
		{
			this.dragged = Vector2.zero;
		}

		void Update ()
		{
			this.input = this.dragged;
			this.dragged = Vector2.zero;
			this.body.Rotate (new Vector3 (0f, this.input.x, 0f));
			// Dragging up looks up, which is a negative angle about x.
			this.pitch = Mathf.Clamp (this.pitch - this.input.y, -this.maxPitch, this.maxPitch);
			this.cameraTransform.localRotation = Quaternion.Euler (this.pitch, 0f, 0f);
		}
	}
}
