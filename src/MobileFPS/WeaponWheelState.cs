namespace MobileFPS
{
    // What the weapon wheel was opened for.
    public enum WeaponWheelState
    {
        None,
        Add,
        Select
    }
}
