/*
 * Handles a monster's death. On OnDeath it disables the listed components and colliders,
 * optionally switches to a ragdoll posed like the animated skeleton, deactivates the listed
 * objects, and destroys the monster after destroyAfter seconds. The handler is subscribed in
 * Start. That subscription is also what lets the inherited TriggerOnDeath mark the entity dead,
 * since it does so only while OnDeath has a listener.
 */
using UnityEngine;

namespace MobileFPS
{
	public class MonsterEvents : EntityEvents
	{
		[Header ("Death")]
		[Tooltip ("These colliders will be disabled on death.")]
		[SerializeField]
		Collider[] collidersToDisable;
		[Tooltip ("These components will be disabled on death.")]
		[SerializeField]
		Behaviour[] componentsToDisable;
		[Tooltip ("These game objects will be disabled on death.")]
		[SerializeField]
		GameObject[] objectsToDisable;


		[SerializeField, Header ("Ragdoll"), Tooltip ("Should this monster use a ragdoll when dies?")]
		bool hasRagdoll;
		[SerializeField, Tooltip ("The root of the ragdoll, this will be activated when the monster dies.")]
		GameObject ragdollRoot;
		[SerializeField, Tooltip ("The pelvis/hips bone of the ragdoll armature.")]
		Transform ragdollPelvis;
		[SerializeField, Tooltip ("The parent of all the ragdoll's bones.")]
		Transform ragdollArmature;
		[SerializeField, Tooltip ("The pelvis/hips bone of the animated armature.")]
		Transform animatedPelvis;
		[SerializeField, Tooltip("The parent of all the animated bones.")]
		Transform animatedArmature;


		Transform thisTransform;
		[SerializeField, Tooltip ("After how much time this monster should be destroyed")]
		float destroyAfter = 5f;

		void Start ()
		{
			this.thisTransform = this.transform;
			this.OnDeath += HandleDeath;
		}

		void HandleDeath ()
		{
			DisableObjects ();
			Destroy (gameObject, destroyAfter);
		}

		void DisableObjects ()
		{
			foreach (var behaviour in componentsToDisable)
				behaviour.enabled = false;
		
			foreach (var c in collidersToDisable)
				c.enabled = false;

			if (hasRagdoll)
				this.ActivateRagdoll ();
			
			foreach (var obj in objectsToDisable)
				obj.SetActive (false);
		}

		void ActivateRagdoll ()
		{
			ragdollRoot.SetActive (true);
			this.MatchRagdollWithAnimatedArmature ();
		}

		/// <summary>
		/// Copies the world rotation of each transform under ragdollPelvis, the pelvis included,
		/// from the same-named transform found under animatedArmature. Only the pelvis also takes
		/// its position, so the ragdoll starts in the animated pose at the same spot.
		/// </summary>
		void MatchRagdollWithAnimatedArmature ()
		{
			var ragdollPelvisTransforms = ragdollPelvis.GetComponentsInChildren<Transform> ();
			foreach (var trans in ragdollPelvisTransforms) {
				trans.transform.rotation = this.animatedArmature.FindDeepChild (trans.name).rotation;
				if (trans.name == ragdollPelvis.name)
					trans.transform.position = this.animatedArmature.FindDeepChild (trans.name).position;
			}
		}
	}
}
