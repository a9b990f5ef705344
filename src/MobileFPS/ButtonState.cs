namespace MobileFPS
{
	// State of a touch button.
	public enum ButtonState
	{
		Up,
		Down
	}
}
