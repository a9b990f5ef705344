/*
 * Fires raycast shots from an ammo supply split into a clip and a stock, and plays the effects
 * around each shot. TryAttack checks CanShoot, takes one round from the clip at once and starts
 * coroutines. After shooting.shootDelay these coroutines cast the rays, apply damage, impulse and
 * impact effects, and flash the muzzle, and later they eject a shell. TryReload starts the Reload
 * coroutine, which moves rounds from stock into the clip once reloadDuration has passed, while
 * AddAmmo fills the stock. The fields nextTimeCanAttack, nextTimeCanReload and _isReloading are
 * gates shared by these paths, and player events report each ammo change through ammoHandler.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace MobileFPS
{
    /// <summary>
    /// Exposes its ammo through IAmmoHandler. ShotgunWeapon derives from it and reuses CanShoot,
    /// SendBullet and the effect coroutines.
    /// </summary>
    public class HitscanWeapon : Weapon, IAmmoHandler
    {
        [Header("Impact"), Tooltip ("Generic impact particles."), SerializeField]
        protected GameObject genericImpactFX;
        [Tooltip ("Generic bullet hole"), SerializeField]
        protected GameObject genericBulletHole;
        [Tooltip ("Blood impact particles."), SerializeField]
        protected GameObject humanImpactFX;
        [Tooltip ("Hole decal for a bullet that penetrates human flesh."), SerializeField]
        protected GameObject humanBulletHole;
        [Tooltip ("Spider blood impact particles"), SerializeField]
        protected GameObject spiderImpactFX;
        [Tooltip ("Hole decal for a bullet that penetrates spider flesh."), SerializeField]
        protected GameObject spiderBulletHole;

        [Header("Muzzle Flash"), Tooltip ("Muzzle flash object, should be attached on the weapon, it will be activated and deactivated when shooting."), SerializeField]
        protected MeshRenderer muzzleFlash;
        [Tooltip ("The same as muzzle flash, this Light object will be enabled and disabled when shooting."), SerializeField]
        protected Light muzzleFlashLight;
        /// <summary>
        /// Counted in rendered frames, not seconds, so the flash lasts longer in time at low frame
        /// rates.
        /// </summary>
        [Tooltip ("How many frames should the muzzle flash stay enabled when we shoot."), SerializeField]
        protected int flashFrameCount = 2;
        [Tooltip ("Has this weapon a tracer effect?."), SerializeField, Header("Bullet Trace")]
        protected bool hasTracer;
        [Tooltip ("The tracer object that will be created when shooting."), SerializeField]
        protected Transform tracerPrefab;
        [Tooltip ("The position at which the tracer will be spawned."), SerializeField]
        protected Transform tracerSpawnPoint;
        /// <summary>
        /// TrySpawnTracer turns this into a chance of one in tracerSpawnOdds + 1 for values of zero
        /// or more, so the default of 1 gives a tracer on about half the shots.
        /// </summary>
        [Tooltip ("If this is 1, the chance to spawn a tracer will be 100%."), SerializeField]
        protected int tracerSpawnOdds = 1;

        [Tooltip ("The shell object that will be ejected by the gun."), SerializeField, Header("Shell")]
        protected Rigidbody shellPrefab;
        [Tooltip ("The speed at which the shell is ejected."), SerializeField]
        protected float shellSpeed = 2.0f;
        [Tooltip ("The time between shooting and ejecting the shell."), SerializeField]
        protected float shellSpawnDelay = 0.1f;
        [Tooltip ("Where the shell object should be created, and in what orientation."), SerializeField]
        protected Transform shellSpawnPoint;

        [Tooltip ("In here are informations about the projectile speed, gun type (auto, semi, burst, etc), and so on."), SerializeField, Header("Shooting")]
        protected ShootingSettings shooting;

        [Tooltip ("The AudioClip played when shooting."), SerializeField]
        protected AudioClip shootClip;
        [Tooltip ("This clip will be played when player tries to shoot this gun while it has no ammo."), SerializeField]
        protected AudioClip emptyClip;

        [Tooltip ("How many rounds('bullets') are in a clip."), SerializeField]
        protected int _clipSize = 12;
        /// <summary>
        /// Upper bound that AddAmmo clamps the stock to.
        /// </summary>
        [Tooltip ("How many rounds can be held for this gun, excepting the current clip ammo."), SerializeField]
        protected int _stockSize = 60;

        [Tooltip ("The reload clips and when to play them."), SerializeField]
        protected ReloadSound[] reloadSounds;
        [Tooltip ("This is used to determine the next time we can shoot, or do other actions."), SerializeField, Header("Reload")]
        protected float reloadDuration = 3.0f;
        [Tooltip ("How fast the reload animation will be played."), SerializeField]
        protected float reloadAnimSpeed = 1.0f;
        [Tooltip ("If this is enabled, the gun will be reloaded automatically if player tries to shoot while it has no ammo."), SerializeField]
        protected bool reloadAutomatically = true;

        /// <summary>
        /// Time.time before which TryReload refuses to start. It is set to the end of the current
        /// reload here, and ShotgunWeapon.TryAttack pushes it past the pump.
        /// </summary>
        protected float nextTimeCanReload;
        /// <summary>
        /// Found with GetComponent in Start and passed with every ammo-changed event. It is
        /// whichever IAmmoHandler GetComponent returns first on this object, which need not be this
        /// weapon.
        /// </summary>
        protected IAmmoHandler ammoHandler;
        protected int _currentAmmoInClip;
        protected int _currentAmmoInStock;
        /// <summary>
        /// True from the start of a reload until the reload finishes or Hide clears it. CanShoot
        /// and TryReload both refuse while it is set.
        /// </summary>
        protected bool _isReloading;

        /// <summary>
        /// Shown while reloading. TryReload, Reload and Hide switch it with no null check.
        /// </summary>
        public Image reloadingImage;
        /// <summary>
        /// Waits built once in Start, so every shot reuses them instead of allocating new ones.
        /// Their durations are fixed at that moment.
        /// </summary>
        WaitForSeconds yield_shootDelay;
        WaitForSeconds yield_projectileHitDelay;
        WaitForSeconds yield_shellSpawnDelay;

        public Weapon targetWeapon { get { return this; } }
        public int currentAmmoInClip { get { return _currentAmmoInClip; } }
        public int currentAmmoInStock { get { return _currentAmmoInStock; } }
        public int clipSize { get { return _clipSize; } }
        public int stockSize { get { return _stockSize; } }

        protected override void Start()
        {
            base.Start();
            // The reload animation speed is pushed to the animator here and again in
            // HandleRespawn.
            weaponAnimator.SetFloat("ReloadSpeed", reloadAnimSpeed);
            ammoHandler = GetComponent<IAmmoHandler>();
            // Only the clip starts full; the stock keeps its default of zero until AddAmmo runs.
            _currentAmmoInClip = _clipSize;
            playerEvents.OnRespawn += HandleRespawn;

            // Delays are read only here, so changing shooting.shootDelay or shellSpawnDelay after
            // Start does not change these waits.
            yield_shootDelay = new WaitForSeconds(shooting.shootDelay);
            yield_projectileHitDelay = new WaitForSeconds(0.1f);
            yield_shellSpawnDelay = new WaitForSeconds(shellSpawnDelay);
        }

        /// <summary>
        /// Clamps the new stock to 0..stockSize and reports the real change through addedAmmo.
        /// Example: stock 55, size 60 and amount 10 give stock 60 and addedAmmo 5. A negative
        /// amount can lower the stock, but not below zero.
        /// </summary>
        public void AddAmmo(int amount, ref int addedAmmo)
        {
            int prev = _currentAmmoInStock;
            _currentAmmoInStock = Mathf.Clamp(_currentAmmoInStock + amount, 0, _stockSize);
            // The event fires even when the clamp leaves the stock unchanged.
            playerEvents.TriggerOnWeaponAmmoChanged(ammoHandler);
            addedAmmo = _currentAmmoInStock - prev;
        }

        public override bool TryAttack(bool shootContinuous)
        {
            if (!CanShoot(shootContinuous))
                return false;

            weaponAnimator.SetTrigger("Attack");
            // Casts one ray; ShotgunWeapon passes its pellet count here instead.
            StartCoroutine(SendBullet(1));
            StartCoroutine(PlayClipWithDelay(shootClip, 0.1f));
            StartCoroutine(DoMuzzleFlash());
            StartCoroutine(EjectShell());
            // The round leaves the clip now, but the ammo-changed event fires only inside
            // SendBullet, after the shot delay.
            _currentAmmoInClip--;
            // With the default of 0.3 seconds this allows about three shots per second; CanShoot
            // rejects any earlier call.
            nextTimeCanAttack = Time.time + shooting.timeBetweenShots;
            return true;
        }

        public override void TryReload()
        {
            if (_isReloading)
                return;

            // Requires rounds in stock, a clip that isn't full and the reload cooldown elapsed;
            // otherwise nothing happens.
            bool hasEnoughStockAmmo = _currentAmmoInStock > 0 && _currentAmmoInClip != _clipSize && Time.time > nextTimeCanReload;

            if (hasEnoughStockAmmo)
            {
                reloadingImage.enabled = true;
                weaponAnimator.SetTrigger("Reload");
                // Blocks a new reload until this one would end, even if Hide cuts it short first.
                nextTimeCanReload = Time.time + reloadDuration;
                StartCoroutine(Reload());
            }
        }

        /// <summary>
        /// Hiding stops the reload and flash coroutines, so what they would have cleared is
        /// cleared here; a reload cut short keeps the ammo it has moved so far.
        /// </summary>
        public override void Hide(float delay)
        {
            base.Hide(delay);
            _isReloading = false;
            reloadingImage.enabled = false;
            if (muzzleFlash)
            {
                muzzleFlash.enabled = false;
                if (muzzleFlashLight)
                    muzzleFlashLight.enabled = false;
            }
        }

        protected virtual IEnumerator Reload()
        {
            // Set before the wait, so CanShoot holds fire through the whole reload.
            _isReloading = true;
            StartCoroutine (PlayReloadSounds ());
            // Ammo moves only after the full wait, so a reload stopped earlier moves no rounds.
            yield return new WaitForSeconds(reloadDuration);

            // Example with clipSize 12 and 3 rounds in the clip: neededAmmo is 9. A stock of 20
            // leaves 11 in stock and a full clip, while a stock of 5 gives a clip of 8 and an
            // empty stock.
            int neededAmmo = _clipSize - _currentAmmoInClip;
            if (_currentAmmoInStock >= neededAmmo)
            {
                _currentAmmoInStock -= neededAmmo;
                _currentAmmoInClip = _clipSize;
            }
            else
            {
                _currentAmmoInClip += _currentAmmoInStock;
                _currentAmmoInStock = 0;
            }

            playerEvents.TriggerOnWeaponAmmoChanged(ammoHandler);
            _isReloading = false;
            reloadingImage.enabled = false;

            if (logInfo)
                Debug.Log(weaponName.ToUpper() + " reloaded!");
        }

        protected IEnumerator PlayReloadSounds ()
        {
            foreach (ReloadSound reloadSound in reloadSounds) {
                // Each delay counts from the previous clip, not from the start of the reload, so
                // delays of 0.5 and 1.0 play at 0.5 and 1.5 seconds.
                yield return new WaitForSeconds (reloadSound.delay);
                weaponAudio.PlayOneShot (reloadSound.clip);
            }
        }

        protected bool CanShoot(bool shootContinuous)
        {
            if (Time.time < nextTimeCanAttack)
                return false;

            // Semi weapons fire only on a fresh press, so a held trigger is refused; other
            // shooting types accept it.
            if (shooting.shootingType == ShootingType.Semi && shootContinuous)
                return false;

            // This branch runs before the reload check below, so with an empty clip the empty
            // click can still play during a reload. The reload check only holds fire when the clip
            // still has rounds.
            if (_currentAmmoInClip == 0)
            {
                // TryReload itself refuses while a reload runs or is on cooldown, so calling it on
                // each empty trigger pull starts at most one reload.
                if (reloadAutomatically)
                    TryReload();

                // this is so that we don't spam empty sound and automatic reload trials...
                if (Time.time > nextTimeCanAttack) {
                    weaponAudio.PlayOneShot(emptyClip);
                    // Moving nextTimeCanAttack forward makes the first check refuse calls for
                    // timeBetweenShots, which limits both the click and this reload attempt to
                    // once per interval.
                    nextTimeCanAttack = Time.time + shooting.timeBetweenShots;
                }

                return false;
            }

            // wait until we are finished with reloading.
            if (_isReloading)
                return false;

            return true;
        }

        protected void TrySpawnTracer(Vector3 position, Vector3 direction)
        {
            if (!tracerPrefab)
            {
                Debug.LogError("Tracer prefab was not assigned on this weapon! Bullet tracing effect is disabled!, WEAPON NAME: " + weaponName);
                return;
            }

            if (!tracerSpawnPoint)
            {
                Debug.LogError("Tracer spawn point was not assigned on this weapon! Bullet tracing effect is disabled!, WEAPON NAME: " + weaponName);
                return;
            }

            // Random.Range with ints excludes its upper bound, so it picks one of tracerSpawnOdds
            // + 1 values, and exactly one of them matches. Odds of 1 give 0 or 1 against 0, so
            // half the shots get a tracer. Odds of 4 give 0..4 against 2, so one shot in five
            // does.
            if (Random.Range(0, tracerSpawnOdds + 1) == tracerSpawnOdds / 2)
                Instantiate(tracerPrefab, position, Quaternion.LookRotation(direction));
        }

        protected IEnumerator PlayClipWithDelay(AudioClip clip, float delay)
        {
            yield return new WaitForSeconds(delay);
            weaponAudio.PlayOneShot(clip);
        }

        protected IEnumerator SendBullet(int bulletCount)
        {
            // Uses the same shootDelay wait as DoMuzzleFlash, so the hit and the flash start
            // together.
            yield return yield_shootDelay;
            TriggerOnAttack();
            playerEvents.TriggerOnWeaponAttack(this);
            // This is where the round taken in TryAttack is announced.
            playerEvents.TriggerOnWeaponAmmoChanged(ammoHandler);

            // Each bullet gets its own ray, so the pellets of one shot can hit different objects
            // and each deals damage separately.
            for (int i = 0; i < bulletCount; i++)
            {
                Ray ray;

                if (targetCrosshair)
                {
                    // Spread comes from the crosshair's random ray.
                    ray = targetCrosshair.GetRandomRay();
                }
                else
                {
                    Debug.LogWarning("Please assign a crosshair to the " + weaponName + " weapon!");
                    // Without a crosshair the ray passes through a point near the screen centre.
                    // Integer Random.Range(-10, 10) gives offsets from -10 to 9 pixels, and the
                    // warning repeats for every bullet.
                    Vector2 randomScreenPoint = new Vector2 (Screen.width * 0.5f + Random.Range (-10, 10), Screen.height * 0.5f + Random.Range (-10, 10));
                    ray = Camera.main.ScreenPointToRay (randomScreenPoint);
                }

                // The tracer starts at the spawn point when one is assigned, else at the ray
                // origin. TrySpawnTracer still logs an error and returns when the spawn point is
                // missing.
                if (hasTracer)
                    TrySpawnTracer(tracerSpawnPoint ? tracerSpawnPoint.position : ray.origin, ray.direction);

                RaycastHit hitInfo;
                // Trigger colliders are skipped, and only layers in mask within
                // shooting.maxDistance are hit.
                if (Physics.Raycast(ray, out hitInfo, shooting.maxDistance, mask, QueryTriggerInteraction.Ignore))
                {
                    IDamageable damageableObj = hitInfo.collider.GetComponent<IDamageable>();

                    // impact effects are grabbed here.
                    GameObject impactFXPrefab = null;
                    GameObject bulletHolePrefab = null;

                    // if we hit a valid target:
                    if (damageableObj != null)
                    {
                        // Damage is applied per ray, so a shotgun shot whose pellets all land
                        // deals projectileCount times projectileDamage.
                        damageableObj.ReceiveDamage(shooting.projectileDamage);

                        // A surfaceType outside these three leaves both prefabs null, so no effect
                        // spawns for that hit.
                        if (damageableObj.surfaceType == SurfaceType.Generic)
                        {
                            impactFXPrefab = genericImpactFX;
                            bulletHolePrefab = genericBulletHole;
                        }
                        else if (damageableObj.surfaceType == SurfaceType.HumanSkin)
                        {
                            // Human and spider skin get particles but no bullet hole.
                            impactFXPrefab = humanImpactFX;
                            bulletHolePrefab = null;
                        }
                        else if (damageableObj.surfaceType == SurfaceType.SpiderSkin)
                        {
                            impactFXPrefab = spiderImpactFX;
                            bulletHolePrefab = null;
                        }
                    }
                    // If we didn't hit a target, we spawn generic impact FX
                    else
                    {
                        impactFXPrefab = genericImpactFX;
                        bulletHolePrefab = genericBulletHole;
                    }

                    // spawn the FX if possible.
                    if (impactFXPrefab) {
                        Instantiate (impactFXPrefab, hitInfo.point, Quaternion.LookRotation (hitInfo.normal));
                    }

                    // spawn bullet hole FX and set its parent to the object our raycast has hit. (will move alongside it)
                    if (bulletHolePrefab) {
                        // The 0.001 offset along the normal lifts the decal just off the surface
                        // so it isn't drawn inside it.
                        GameObject bulletHole = Instantiate (bulletHolePrefab, hitInfo.point + hitInfo.normal * 0.001f, Quaternion.LookRotation (hitInfo.normal));
                        // RaycastHit.transform is the hit rigidbody's transform when there is one,
                        // otherwise the collider's, so the hole follows that object.
                        bulletHole.transform.SetParent (hitInfo.transform);
                    }

                    // push rigidbodies
                    if (hitInfo.rigidbody) {
                        // The impulse is speed times weight along the ray; the defaults 270 ×
                        // 0.008 give 2.16.
                        hitInfo.rigidbody.AddForceAtPosition (ray.direction * (shooting.projectileSpeed * shooting.projectileWeight), hitInfo.point, ForceMode.Impulse);
                    }

                    // if we hit a target, trigger its event.
                    Target target = hitInfo.collider.GetComponent<Target> ();
                    if (target) {
                        // GetComponent looks only on the collider's own object, so a Target on a
                        // parent of the collider is not notified.
                        target.TriggerOnWasAttacked (thisTarget);
                    }
                }
            }
        }

        // very simple function that activates and deactivates both muzzle flash screen effect and light.
        // you can enhance this if you require more control.
        protected IEnumerator DoMuzzleFlash()
        {
            yield return yield_shootDelay;

            if (!muzzleFlash)
            {
                Debug.LogError("Please assign a muzzle flash object to the " + weaponName + " weapon!");
                yield break;
            }

            muzzleFlash.enabled = true;
            // The light is optional.
            if (muzzleFlashLight)
                muzzleFlashLight.enabled = true;
            // Each yield return null waits one frame, so the flash stays on for flashFrameCount
            // frames.
            for (int i = 0; i < flashFrameCount; i++)
                yield return null;
            muzzleFlash.enabled = false;
            if (muzzleFlashLight)
                muzzleFlashLight.enabled = false;
        }

        protected IEnumerator EjectShell()
        {
            yield return yield_shellSpawnDelay;

            // The random rotation varies how each shell looks. shellPrefab and shellSpawnPoint are
            // used with no null check.
            Rigidbody shell = Instantiate(shellPrefab, shellSpawnPoint.position, Random.rotation);
            // Only the starting velocity is set; physics moves the shell after that.
            shell.velocity = shellSpawnPoint.forward * shellSpeed;
        }

        protected void HandleRespawn()
        {
            weaponAnimator.SetFloat("ShowSpeed", showAnimSpeed);
            weaponAnimator.SetFloat("AttackSpeed", attackAnimSpeed);
            weaponAnimator.SetFloat("ReloadSpeed", reloadAnimSpeed);
            // Respawn empties both clip and stock. CanShoot refuses an empty clip and a reload
            // needs stock, so the weapon can't fire again until AddAmmo adds rounds and a reload
            // runs.
            _currentAmmoInClip = 0;
            _currentAmmoInStock = 0;
        }
    }
}
