namespace MobileFPS
{
    /// <summary>
    /// Anything that has health and can be damaged.
    /// </summary>
    public interface IDamageable
    {
        float health { get; }
        SurfaceType surfaceType { get; }
        void ReceiveDamage(float damage);
    }
}
