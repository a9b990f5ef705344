namespace MobileFPS
{
    // What a damageable is made of, which picks the impact effects and decals.
    public enum SurfaceType
    {
        Generic,
        Metal,
        Wood,
        HumanSkin,
        SpiderSkin
    }
}
