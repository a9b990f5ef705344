namespace MobileFPS
{
    /// <summary>
    /// A weapon's clip and stock ammo.
    /// </summary>
    public interface IAmmoHandler
    {
        Weapon targetWeapon { get; }
        int currentAmmoInClip { get; }
        int currentAmmoInStock { get; }
        int clipSize { get; }
        /// <summary>
        /// addedAmmo reports how much was really taken.
        /// </summary>
        void AddAmmo(int amount, ref int addedAmmo);
    }
}
