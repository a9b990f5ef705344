namespace MobileFPS
{
    // The side a Target belongs to.
    public enum TargetGroup
    {
        Player,
        Monsters
    }
}
