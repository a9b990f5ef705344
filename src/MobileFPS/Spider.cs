using UnityEngine;
using System.Collections;

namespace MobileFPS
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(Animator))]
    public class Spider : GeneralAI
    {
        [Tooltip("PoisonJet script that handles the poison jet and damage (usually is attached around the head).")]
        [SerializeField]
        private PoisonJet poisonJet;

        [Tooltip("When the spider attacks, a random AudioClip from this list is played.")]
        [SerializeField]
        private AudioClip[] attackClips;

        private Animator thisAnimator;

        //represents the current state of the movement layer, by default will be Update(ing)Idle, but when certain conditions are met it will be changed into something else
        private System.Action movementLayer;

        //same for combat layer, but it will also return a value that will be used to see if the code should continue to the movementLayer action after running this one
        private BoolDelegate combatLayer;
        private float nextAttackFinishTime;

        [Tooltip("Maximum movement speed of the spider.")]
        [SerializeField]
        [Header("Movement Speed")]
        private float movementSpeed = 1.5f;

        [Tooltip("Speed factor of the walking animation.")]
        [SerializeField]
        [Header("Animator Clips")]
        private float walkAnimSpeed = 1.2f;

        [Tooltip("Speed factor of the attack animation.")]
        [SerializeField]
        private float attackAnimSpeed = 1f;

        [Tooltip("How long the spider will stay in the attack state.")]
        [SerializeField]
        [Header("Ranged Combat")]
        private float attackDuration = 2f;

        [Tooltip("The minimum distance at which the spider attacks.")]
        [SerializeField]
        private float attackDistance = 4f;

        private delegate bool BoolDelegate();

        //different than Awake(), this can be overridden
        protected override void Start()
        {
            base.Start();

            thisAnimator = GetComponent<Animator>();

            movementLayer = UpdateIdle;
            combatLayer = WaitForTargets;

            monsterEvents.OnDeath += HandleDeath;

            StartCoroutine(UpdateAI());
        }

        private IEnumerator UpdateAI()
        {
            while (true) //a loop within a couroutine, will not block the thread since it has yield instructions
            {
                // The AI runs at the base update rate rather than every frame, so every per-tick
                // amount below is scaled by updateRate.
                yield return yield_timeBetweenUpdates; //yield statements cache common values to avoid generating garbage


                // A dead target is dropped from the trigger list too, so DetectTargets cannot pick
                // it again on the same tick.
                if (currentTarget != null && !currentTarget.isAlive)
                {
                    combatLayer = WaitForTargets;

                    targetsInTrigger.Remove(currentTarget);
                    currentTarget = null;
                    detectionMeter = 0f;

                    poisonJet.StopJet();
                }

                DetectTargets();

                // A combat layer returning true uses up the tick, and the movement layer is
                // skipped, so patrol logic never fights chase or attack.
                if (combatLayer != null && combatLayer())
                {
                    continue;
                }
                else
                {
                    if (movementLayer != null)
                    {
                        movementLayer();
                    }
                }
            }
        }

        private void UpdateIdle()
        {
            if (currentState != EnemyState.Idle)
            {
                //parameter's values between x and y will be chosen randomly

                nextPatrolTime = Time.time + Random.Range(patrolPauseLength.x, patrolPauseLength.y);
                currentState = EnemyState.Idle;

                thisAnimator.SetTrigger("Idle");
            }

            if (Time.time > nextPatrolTime)
            {
                movementLayer = UpdatePatrol;
            }
        }

        private void UpdatePatrol() //will not update when in the Idle state
        {
            if (currentState != EnemyState.Patrol)
            {
                thisAnimator.SetTrigger("Walk");

                currentState = EnemyState.Patrol;

                FindCloseWaypoints();

                // The waypoints filled by FindCloseWaypoints must not be empty, or Random.Range(0,
                // 0) indexes out of bounds.
                nextWaypoint = waypoints[Random.Range(0, waypoints.Length)].position;

                // An attack stopped the agent; the patrol walks again.
                thisAgent.Resume();
                thisAgent.speed = movementSpeed;
                thisAgent.stoppingDistance = 0f;

                thisAgent.SetDestination(nextWaypoint);

            }
            else
            {
                if (thisAgent.remainingDistance < 0.1f)
                {
                    movementLayer = UpdateIdle;
                }
            }
        }

        private bool UpdateChasing()
        {
            if (!currentTarget)
            {
                combatLayer = WaitForTargets;
                return false;
            }

            if (currentState != EnemyState.Chasing)
            {
                currentState = EnemyState.Chasing;

                thisAgent.Resume();
                thisAgent.stoppingDistance = 1f;

                thisAgent.SetDestination(currentTarget.attackPoint);

                thisAnimator.SetTrigger("Walk");
            }

            // Once every target has left the detection trigger, the chase and the target are
            // dropped.
            if (targetsInTrigger.Count == 0)
            {
                combatLayer = WaitForTargets;
                currentTarget = null;
                detectionMeter = 0f;
                return false;
            }

            if (Vector3.Distance(thisTransform.position, currentTarget.attackPoint) < attackDistance)
            {
                combatLayer = UpdateAttack;
                return true;
            }

            if (currentTarget) //so that Spider does not run after a target that it lost
            {
                thisAgent.SetDestination(currentTarget.attackPoint);

                if (!targetInSight) //no need to update lostTargetMeter when targetInSight is faluse
                {
                    // Each tick out of sight adds 1/updateRate, which is about one second of real
                    // time per second; the target is dropped once the meter nears loseTargetTime.
                    lostTargetMeter = Mathf.Clamp(lostTargetMeter + 1f / updateRate, 0f, loseTargetTime);
                }

                // The clamp stops the meter at loseTargetTime, so within 0.1 of it means the
                // timeout is reached.
                if (Mathf.Abs(lostTargetMeter - loseTargetTime) < 0.1f)
                {
                    currentTarget = null;
                    detectionMeter = 0f;
                    return false;
                }
                    
            }
            else
            {
                combatLayer = WaitForTargets;
                return false;
            }

            return true;
        }

        private bool UpdateAttack()
        {
            if (currentState != EnemyState.Attack)
            {
                thisAgent.Stop();
                currentState = EnemyState.Attack;

                thisAnimator.SetTrigger("Attack");

                nextAttackFinishTime = Time.time + attackDuration;

                rotateTowardsTarget = true;

                poisonJet.StartJet(currentTarget.transform);

                PlayAttackClip();
            }

            if (!currentTarget)
            {
                combatLayer = WaitForTargets;
                return false;
            }

            // At the end of each attack window it re-checks range: out of range it stops the jet
            // and chases, in range it retriggers the attack.
            if (Time.time > nextAttackFinishTime)
            {
                if (Vector3.Distance(thisTransform.position, currentTarget.attackPoint) > attackDistance)
                {
                    combatLayer = UpdateChasing;
                    rotateTowardsTarget = false;

                    poisonJet.StopJet();
                }
                else
                {

                    thisAnimator.SetTrigger("Attack");
                    nextAttackFinishTime = Time.time + attackDuration;

                }
            }

            return true;
        }

        private bool WaitForTargets()
        {
            if (currentTarget)
            {
                combatLayer = UpdateChasing;
                return true;
            }

            return false;
        }

        private void PlayAttackClip()
        {
            AudioClip clipToPlay = null;
            int clipIndex = 0;

            // Index 0 holds the clip played last; picking only from 1 onward and then swapping it
            // into slot 0 means the same clip never plays twice in a row, as long as there are two
            // or more clips.
            if (attackClips.Length > 1)
            {
                clipIndex = Random.Range(1, attackClips.Length);
                clipToPlay = attackClips[clipIndex];
            }
            else if (attackClips.Length == 1)
            {
                clipToPlay = attackClips[0];
            }

            if (clipToPlay)
            {
                AudioSource.PlayClipAtPoint(clipToPlay, transform.position);

                AudioClip previousClip = attackClips[0];
                attackClips[0] = clipToPlay;
                attackClips[clipIndex] = previousClip;
            }
        }

        private void HandleDeath()
        {
            // This stops the AI loop so a dead spider stops deciding, and stops its jet.
            StopAllCoroutines();
            poisonJet.StopJet();
        }
    }
}
