namespace MobileFPS
{
    // The foot that touched the ground last.
    public enum Foot
    {
        Left,
        Right
    }
}
