namespace MobileFPS
{
    // Semi refuses a held trigger; Auto fires while it is held.
    public enum ShootingType
    {
        Semi,
        Auto
    }
}
