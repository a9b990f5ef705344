/*
 * Base behaviour for an equippable weapon: it shows and hides the weapon model and announces those
 * changes, while attacking and reloading are virtual methods that do nothing here. Start caches
 * every child renderer with its enabled state, pushes the animation speeds to the animator, then
 * hides the weapon. Show and Hide switch the animator at once but toggle the renderers through a
 * coroutine after a delay. Each raises its event immediately, and again when its coroutine
 * finishes.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;

namespace MobileFPS
{
	public class Weapon : PlayerEventsReceiver
	{
		[Header ("General Settings")]
		[SerializeField, Tooltip ("Name of the weapon, used for UI and other stuff.")]
		protected string _weaponName = "Name";
		[SerializeField, Tooltip ("ID of the weapon, used for identifying the weapon, playing a specific movement animation, and so on.")]
		protected int _weaponID = 0;
		[Tooltip ("FirstPersonCamera will have this field of view when this weapon is equipped.")]
		[SerializeField] protected float _fieldOfView = 70;
		[SerializeField, Tooltip ("How much time to wait before player will be able to use this weapon(When equipping).")]
		protected float attackDelayWhenShowing = 0.6f;
		[Tooltip ("How much time to pass before we hide the weapon, when we try to hide it (useful when waiting for an animation to finish).")]
		[SerializeField] protected float hideRenderersDelay = 0.3f;
		[Tooltip ("'Target' component attached to the player.")]
		[SerializeField] protected Target thisTarget;
		[Tooltip ("This mask will determine which layers are affected by this weapon's attack(bullet, projectile, etc).")]
		[SerializeField] protected LayerMask mask;
		[Tooltip ("Scale factor of the crosshair, when this weapon is equipped.")]
		[SerializeField] protected float _crosshairSize = 1f;
		[SerializeField, Tooltip ("This is the AudioSource that will be used for all the gun sounds, like shooting and reloading.")]
		protected AudioSource weaponAudio;
		[SerializeField, Tooltip ("If this is enabled, messages for reloading, shooting, and so on, will be printed in the console.")]
		protected bool logInfo = false;
		[Header ("Crosshair")]
		[Tooltip ("This crosshair is used for determining where to shoot.")]
		[SerializeField] protected DynamicCrosshair targetCrosshair;
		[SerializeField, Header ("Animation"), Tooltip ("How fast the show animation will be played.")]
		protected float showAnimSpeed = 1f;
		[Tooltip ("How fast the attack animation will be played")]
		[SerializeField] protected float attackAnimSpeed = 1f;
		[SerializeField, Tooltip ("This is the animator of the weapon model, that preferably should contain standing, shoot and reload animations.")]
		protected Animator weaponAnimator;

		public event WeaponDelegate OnAttack;
		public event Action OnWasHidden;
		public event Action OnWasShown;
		public float weaponID { get { return this._weaponID; } }
		public string weaponName { get { return this._weaponName; } }
		public float fieldOfView { get { return this._fieldOfView; } }
		public float crosshairSize { get { return this._crosshairSize; } }
		/// <summary>
		/// Set by Show to Time.time plus attackDelayWhenShowing; a weapon shown at 10 s with the
		/// default 0.6 holds 10.6.
		/// </summary>
		protected float nextTimeCanAttack;

		protected Renderer[] childRenderers;
		/// <summary>
		/// Indexed in step with childRenderers; showing restores these values, so renderers that
		/// start disabled stay off.
		/// </summary>
		protected bool[] childRenderersInitialStates;

		protected virtual void Start ()
		{
			this.childRenderers = this.GetComponentsInChildren<Renderer> ();
			this.childRenderersInitialStates = childRenderers.Select (childRend => childRend.enabled).ToArray ();
			this.weaponAnimator.SetFloat ("ShowSpeed", this.showAnimSpeed);
			this.weaponAnimator.SetFloat ("AttackSpeed", this.attackAnimSpeed);
			this.Hide (0f);
		}

		public virtual void Hide (float delay)
		{
			this.weaponAnimator.enabled = false;
			// This stops every coroutine on this component, not only a pending ToggleRenderers, so
			// a delayed Show cannot re-enable renderers after this Hide.
			this.StopAllCoroutines ();
			this.StartCoroutine (this.ToggleRenderers (false, delay));
			this.TriggerOnHide ();
		}

		public virtual void Show (float delay)
		{
			this.weaponAnimator.enabled = true;
			// Cancels a pending hide coroutine so a delayed Hide cannot turn renderers off after
			// this Show.
			this.StopAllCoroutines ();
			this.StartCoroutine (this.ToggleRenderers (true, delay));
			this.weaponAnimator.SetTrigger ("Show");
			this.TriggerOnShow ();
			this.nextTimeCanAttack = Time.time + this.attackDelayWhenShowing;
		}

		protected virtual IEnumerator ToggleRenderers (bool active, float delay)
		{
			// Even a delay of 0 yields once, so the renderers change after the calling method
			// returns, not during it.
			yield return new WaitForSeconds (delay);
			for (int i = 0; i < this.childRenderers.Length; i++)
				if (active)
					this.childRenderers [i].enabled = this.childRenderersInitialStates [i];
				else
					this.childRenderers [i].enabled = active;
			
			if (active)
				TriggerOnShow ();
			else
				TriggerOnHide ();
		}

		/// <summary>
		/// Returns whether an attack happened; WeaponsManager stores the result in isAttacking, so
		/// this default never reports one.
		/// </summary>
		public virtual bool TryAttack (bool shootContinuous)
		{
			return false;
		}

		public virtual void TryReload ()
		{
		}

		protected void TriggerOnAttack ()
		{
			if (OnAttack != null)
				OnAttack (this);
		}

		protected void TriggerOnHide ()
		{
			if (OnWasHidden != null)
				OnWasHidden ();
		}

		protected void TriggerOnShow ()
		{
			if (OnWasShown != null)
				OnWasShown ();
		}

		/// <summary>
		/// Handler type for OnAttack, which TriggerOnAttack calls with this weapon as the argument.
		/// </summary>
		public delegate void WeaponDelegate (Weapon weapon);
	}
}
