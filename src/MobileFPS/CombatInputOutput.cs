/*
 * Holds combat request flags set by input, plus attack and reload status flags that subclasses
 * update.
 */
namespace MobileFPS
{
	public class CombatInputOutput : PlayerEventsReceiver
	{
		public bool tryAttackOnce { get; set; }
		public bool tryAttackContinuous { get; set; }
		public bool tryReload { get; set; }
		public bool isAttacking { get; protected set; }
		public bool isReloading { get; protected set; }
	}
}
