/*
 * Extends the hitscan weapon into a multi-pellet gun with an optional pump sound and
 * shell-by-shell reloading. TryAttack reuses the base checks and effect coroutines but casts
 * projectileCount rays per shot and pushes the earliest reload time past the pump. Reload inserts
 * one shell per step, announcing each, until the clip is full or the stock runs out.
 */
using UnityEngine;
using System.Collections;

namespace MobileFPS
{
    public class ShotgunWeapon : HitscanWeapon
    {
        [Tooltip ("This shotgun is a pump-action one?."), SerializeField, Header("Pump")]
        bool hasPump;
        [Tooltip ("How many pellets this shotgun fires."), SerializeField, Header("Shotgun Specific")]
        int projectileCount = 6;
        [Tooltip ("This is used to determine when to play the shellInsertClip"), SerializeField]
        float timeBetweenShellInserts = 0.8f;
        [Tooltip ("AudioClip that will be played when handgrip is pumped back."), SerializeField]
        AudioClip pumpClip;
        [Tooltip ("AudioClip that will be played when a shell is inserted."), SerializeField]
        AudioClip shellInsertClip;
        [Tooltip ("Time between shooting and pump."), SerializeField]
        float pumpDelay = 0.8f;

        public override bool TryAttack(bool shootContinuous)
        {
            if (!CanShoot(shootContinuous))
                return false;

            weaponAnimator.SetTrigger("Attack");
            StartCoroutine(SendBullet(projectileCount));
            StartCoroutine(PlayClipWithDelay(shootClip, 0.1f));
            StartCoroutine(DoMuzzleFlash());
            StartCoroutine(EjectShell());

            if (hasPump)
                StartCoroutine(PlayPumpClip());

            _currentAmmoInClip--;
            nextTimeCanAttack = Time.time + shooting.timeBetweenShots;
            // The defaults 0.8 + 0.1 + 0.75 block reloading for 1.65 seconds after a shot, so a
            // reload can't start during the pump.
            nextTimeCanReload = Time.time + pumpDelay + shooting.shootDelay + 0.75f;
            return true;
        }

        public override void TryReload()
        {
            if (_isReloading || Time.time < nextTimeCanReload)
                return;

            bool hasEnoughStockAmmo = _currentAmmoInStock > 0 && _currentAmmoInClip != _clipSize;

            if (hasEnoughStockAmmo)
            {
                // Set here, before the coroutine starts, because this Reload never sets it itself.
                _isReloading = true;
                reloadingImage.enabled = true;
                // This is only a cooldown; the length of the insert loop decides when the reload
                // really ends.
                nextTimeCanReload = Time.time + reloadDuration;
                StartCoroutine(Reload());
            }
        }

        protected override IEnumerator Reload()
        {
            while (true) {
                // Example: three missing shells with 0.8 s spacing take three inserts with 2.4 s
                // of waits, plus the final 0.5 s, 2.9 s in all. An empty stock ends the loop
                // early, and each shell counts as soon as it is inserted.
                if ( _currentAmmoInClip == _clipSize || _currentAmmoInStock == 0)
                    break;

                weaponAnimator.SetTrigger("Reload");
                weaponAudio.PlayOneShot(shellInsertClip);
                _currentAmmoInStock--;
                _currentAmmoInClip++;
                playerEvents.TriggerOnWeaponAmmoChanged(ammoHandler);
                yield return new WaitForSeconds(timeBetweenShellInserts);
            }

            yield return new WaitForSeconds(0.5f);
            reloadingImage.enabled = false;
            _isReloading = false;

            if (logInfo)
                Debug.Log(weaponName.ToUpper() + " reloaded!");
        }

        IEnumerator PlayPumpClip()
        {
            yield return new WaitForSeconds(pumpDelay);
            weaponAudio.PlayOneShot(pumpClip);
        }
    }
}
