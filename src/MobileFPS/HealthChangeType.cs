namespace MobileFPS
{
    // Why health changed.
    public enum HealthChangeType
    {
        Regeneration,
        DirectDamage,
        DirectRestore,
        FallDamage
    }
}
