namespace MobileFPS
{
    // Which way PlayerMovement's sphere cast looks from the middle of the capsule.
    public enum CastDirection
    {
        Above,
        Below
    }
}
