/*
 * Moves an on-screen joystick knob with the pointer and turns its offset into input values. Start
 * records the rest position and base range. Each drag scales the range by the canvas scale factor,
 * clamps the offset to it and moves the knob there. Releasing snaps the knob back and zeroes the
 * offset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MobileFPS
{
	public class Joystick : MonoBehaviour, IDragHandler, IPointerUpHandler, IPointerDownHandler
	{
		Canvas parentCanvas;
		[SerializeField, Tooltip ("How far this can be moved(in pixels).")]
		float movementRange = 48;    
		Vector3 startPosition;
		Vector3 currentPosition;
		float initialMovementRange;

		void Start ()
		{
			this.parentCanvas = GetComponentInParent<Canvas> ();
			this.startPosition = this.transform.position;
			this.initialMovementRange = this.movementRange;
		}

		public void OnDrag (PointerEventData data)
		{
			this.movementRange = this.initialMovementRange * this.parentCanvas.scaleFactor;

			// Offsets are truncated to whole pixels, and z is never set, so it stays zero and the
			// clamp acts on the 2D offset.
			this.currentPosition.x = (int)(data.position.x - this.startPosition.x);
			this.currentPosition.y = (int)(data.position.y - this.startPosition.y);
			this.currentPosition = Vector3.ClampMagnitude (currentPosition, this.movementRange);

			this.transform.position = this.startPosition + this.currentPosition;
		}

		public void OnPointerUp (PointerEventData data)
		{
			this.transform.position = this.startPosition;
			this.currentPosition = Vector3.zero;
		}

		public void OnPointerDown (PointerEventData data)
		{
			
		}

		/// <summary>
		///Horizontal input of the joystick, normalized between 0 and 1
		/// </summary>
		public float GetHorizontalInput ()
		{
			// Each axis lies between -1 and 1 because the offset length is clamped to
			// movementRange; with a range of 48, an x offset of 24 gives 0.5.
			return this.currentPosition.x / this.movementRange;
		}

		/// <summary>
		///Vertical input of the joystick, normalized between 0 and 1
		/// </summary> 
		public float GetVerticalInput ()
		{
			return this.currentPosition.y / this.movementRange;
		}

		/// <summary>
		///2D magnitude of the joystick, normalized between 0 and 1
		/// </summary>
		public float GetNormalizedMagnitude ()
		{
			return this.currentPosition.magnitude / this.movementRange;
		}

	}
}
