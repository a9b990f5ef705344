/*
 * Tracks whether an on-screen button is up or down, starting up, and raises OnButtonDown each time
 * the down state is set.
 */
using UnityEngine;
using System;

namespace MobileFPS
{
	public class ButtonHandler : MonoBehaviour
	{

		public ButtonState state { get; private set; }
		public event Action OnButtonDown;

		void Start ()
		{
			state = ButtonState.Up;
		}

		public void SetUpState ()
		{
			state = ButtonState.Up;
		}

		public void SetDownState ()
		{
			state = ButtonState.Down;
			if (OnButtonDown != null)
				OnButtonDown ();
		}
	}

}
