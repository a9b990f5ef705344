/*
 * Runs a zombie's AI as two swappable delegate layers that a coroutine advances every
 * yield_timeBetweenUpdates. The combat layer (waiting, scream, chase, attack) runs first; when it
 * returns true, the movement layer (idle, patrol) is skipped for that tick. Each state method does
 * its setup once, when currentState differs from its own state, and on later ticks decides whether
 * to hand over by reassigning a delegate. Update and OnAnimatorIK feed the animator. The hand
 * Damagers deal the damage, and events stop the AI on death or send the patrol toward an attacker.
 */
using UnityEngine;
using System.Collections;

namespace MobileFPS
{
    [RequireComponent(typeof(Animator))]
    public class Zombie : GeneralAI
    {
        /// <summary>
        /// In Start, each damager receives damageRange, and its trigger is set to ignore every
        /// collider on the zombie, so the hands never hit their own body.
        /// </summary>
        [Tooltip("These are the components attached to the hands, that will do damage.")]
        [SerializeField]
        private Damager[] handsDamagers;

        [Tooltip("When attacking, a random AudioClip will be played from this list.")]
        [SerializeField]
        [Header("Audio")]
        private AudioClip[] attackClips;

        [Tooltip("When detecting a target for the first time, the zombie might scream, this is the AudioClip used.")]
        [SerializeField]
        private AudioClip screamClip;

        [Tooltip("Zombie will moan randomly while patrolling.")]
        [SerializeField]
        private AudioClip[] moanClips;

        private Animator thisAnimator;

        //represents the current state of the movement layer, by default will be Update(ing)Idle, but when certain conditions are met it will be changed into something else
        private System.Action movementLayer;

        //same for combat layer, but it will also return a value that will be used to see if the code should continue to the movementLayer action after running this one
        private BoolDelegate combatLayer;

        /// <summary>
        /// When this time passes, the attack either repeats or hands over to the chase.
        /// </summary>
        private float nextAttackFinishTime;
        /// <summary>
        /// When this time passes, UpdateScream hands over to UpdateChasing.
        /// </summary>
        private float screamEndTime;
        /// <summary>
        /// Redrawn from timeBetweenMoans when a patrol starts and after each moan.
        /// </summary>
        private float nextMoanTime;

        /// <summary>
        /// Smoothed look-at weights kept between IK passes, so each one moves gradually toward its
        /// goal instead of snapping.
        /// </summary>
        private float lookWeight;
        private float bodyLookWeight;
        private float headLookWeight;

        [Tooltip("Movement speed when walking/patrolling.")]
        [SerializeField]
        [Header("Movement Speed")]
        private float walkSpeed = 0.4f;

        [Tooltip("Movement speed when running/chasing.")]
        [SerializeField]
        private float runSpeed = 2.6f;

        /// <summary>
        /// Length of each attack period; while in range the attack trigger fires again every
        /// period.
        /// </summary>
        [Tooltip("How long the Zombie will stay in the Attack state.")]
        [SerializeField]
        [Header("Close Range Combat")]
        private float attackDuration = 1.2f;

        /// <summary>
        /// Below this distance to the target's attackPoint, chasing turns into attacking. Above it,
        /// a finished attack period turns back into chasing.
        /// </summary>
        [Tooltip("The minimum distance at which the Zombie attacks.")]
        [SerializeField]
        private float attackDistance = 2.3f;

        /// <summary>
        /// Handed to every hand Damager once in Start. Vector2 is a struct, so later edits to this
        /// field do not reach the damagers.
        /// </summary>
        [Tooltip("When attacking, a random damage will be selected from this range.")]
        [SerializeField]
        private Vector2 damageRange = new Vector2(15f, 35f);

        /// <summary>
        /// In seconds; Random.Range(x, y) over floats picks anywhere from x to y, so with the
        /// defaults moans are 3 to 25 seconds apart.
        /// </summary>
        [Tooltip("When moaning, a random time for the next moan will be selected base on this range.")]
        [SerializeField]
        private Vector2 timeBetweenMoans = new Vector2(3f, 25f);

        [Tooltip("The attack parameter that will be triggered when attacking.")]
        [SerializeField]
        [Header("Animator Parameters")]
        private string attackParam = "Attack";

        [Tooltip("The move speed parameter that will be set when moving, to determine what animation to play(walking/running, etc).")]
        [SerializeField]
        private string moveSpeedParam = "MoveSpeed";

        [Tooltip("The parameter that will determine how fast the movement animations will be played.")]
        [SerializeField]
        private string moveAnimSpeedParam = "MoveAnimSpeed";

        [Tooltip("The parameter that will determine how fast the attack animation will be played.")]
        [SerializeField]
        private string attackAnimSpeedParam = "AttackAnimSpeed";

        /// <summary>
        /// Written once to attackAnimSpeedParam in Start.
        /// </summary>
        [Tooltip("Walking and Running animation speed will be multiplied by this value.")]
        [SerializeField]
        [Header("Animator Clips")]
        private float attackAnimSpeed = 1f;

        /// <summary>
        /// Written once to moveAnimSpeedParam in Start.
        /// </summary>
        [Tooltip("Attack animation speed will be multiplied by this value.")]
        [SerializeField]
        private float moveAnimSpeed = 1.2f;

        [Tooltip("Should this zombie scream when founds a target?.")]
        [SerializeField]
        [Header("Scream")]
        private bool screamWhenFoundTarget = true;

        [Tooltip("How much the zombie will stay in the scream state.")]
        [SerializeField]
        private float screamDuration = 2f;

        /// <summary>
        /// WaitForTargets screams when the integer Random.Range(0, screamOdds), which excludes the
        /// top value, equals screamOdds / 2. That is a 1 in screamOdds chance. With 2, the draw is
        /// 0 or 1 and the zombie screams on 1. With 1, the draw is always 0, and 1 / 2 is also 0,
        /// so it always screams.
        /// </summary>
        [Tooltip("If this is 1, the zombie will always scream when finds a target.")]
        [SerializeField]
        [Range(1, 10)]
        private int screamOdds = 2; 

        private delegate bool BoolDelegate();

        //different than Awake(), this can be overridden
        protected override void Start()
        {
            base.Start();

            // Starts idle with no target. Combat only leaves WaitForTargets once currentTarget is
            // set.
            movementLayer = UpdateIdle;
            combatLayer = WaitForTargets;

            thisAnimator = GetComponent<Animator>();
            // The animation speed multipliers are set only here, so changing the fields later has
            // no effect on the animator.
            thisAnimator.SetFloat(moveAnimSpeedParam, moveAnimSpeed);
            thisAnimator.SetFloat(attackAnimSpeedParam, attackAnimSpeed);

            monsterEvents.OnDeath += HandleDeath;
            monsterEvents.OnHealthChanged += HandleHealthChange;

            // Being hit by an attacker while no target is held can send the patrol toward that
            // attacker; see HandleAttackFromTarget.
            thisTarget.OnWasAttacked += HandleAttackFromTarget;

            //for performance reasons we could just iterate through Colliders in MonsterEventsReceiver array that we already have instead
            Collider[] monsterColliders = GetComponentsInChildren<Collider>();

            // Every pairing of a body collider with a hand trigger is ignored; with 5 colliders
            // and 2 hands that is 10 IgnoreCollision calls. SetDamageRange repeats the same value
            // once per collider.
            foreach (Collider col in monsterColliders)
            {
                foreach (Damager damager in handsDamagers)
                {
                    Physics.IgnoreCollision(col, damager.GetDamageTrigger());
                    damager.SetDamageRange(damageRange);
                }
            }

            StartCoroutine(UpdateAI());
        }

        private IEnumerator UpdateAI()
        {
            while (true) //a loop within a couroutine, will not block the thread since it has yield instructions
            {
                yield return yield_timeBetweenUpdates; //yield statements cache common values to avoid generating garbage


                // A target that has died is dropped, removed from targetsInTrigger and has the
                // detection meter reset before DetectTargets runs; combat goes back to waiting.
                if (currentTarget !=null && !currentTarget.isAlive)
                {
                    combatLayer = WaitForTargets;

                    targetsInTrigger.Remove(currentTarget);
                    currentTarget = null;
                    detectionMeter = 0f;
                }

                DetectTargets();

                // Called without a null check; every assignment in this class gives it a method,
                // so it is set from Start onward.
                if (combatLayer())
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

        private void Update()
        {
            // The agent's actual speed drives the animator blend each frame, so walking, running
            // and standing follow real motion, not the current state.
            float velocity = thisAgent.velocity.magnitude;

            thisAnimator.SetFloat(moveSpeedParam, velocity);
        }

        private void OnAnimatorIK() //will work only if Animator.iKPass is check on the Zombie's animator layer
        {
            if (!currentTarget)
            {
                // All weights drop to zero at once when there is no target, while the smoothed
                // fields keep their last values for the next target.
                thisAnimator.SetLookAtWeight(0f, 0f, 0f);
                return;
            }

            float lookAtWeight = 0f;
            float bodyWeight = 0f;
            float headWeight = 0f;

            // With the target seen, the head always turns toward it and the body joins only during
            // an attack. Unseen, all goals stay 0 and the weights fade out.
            if (targetInSight)
            {
                lookAtWeight = 1f;

                if (currentState == EnemyState.Attack)
                {
                    bodyWeight = 1f;
                    headWeight = 1f;

                }
                else
                {
                    bodyWeight = 0f;
                    headWeight = 1f;
                }
            }

            // A Lerp with t = deltaTime * 7 closes a fixed share of the gap each frame: at 60
            // frames per second about 11.7%, so a weight heading from 0 to 1 reaches about 0.12
            // after one frame.
            lookWeight = Mathf.Lerp(lookWeight, lookAtWeight, Time.deltaTime * 7f);
            bodyLookWeight = Mathf.Lerp(bodyLookWeight, bodyWeight, Time.deltaTime * 7f);
            headLookWeight = Mathf.Lerp(headLookWeight, headWeight, Time.deltaTime * 7f);

            thisAnimator.SetLookAtWeight(lookWeight, bodyLookWeight, headLookWeight);
            thisAnimator.SetLookAtPosition(currentTarget.attackPoint);
        }

        private void UpdateIdle()
        {
            if(currentState != EnemyState.Idle)
            {
                //parameter's values between x and y will be chosen randomly

                nextPatrolTime = Time.time + Random.Range(patrolPauseLength.x, patrolPauseLength.y);
                // Setup runs only on entry, so the pause is drawn once per idle spell rather than
                // every tick.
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
                // State None means HandleAttackFromTarget has already set nextWaypoint.
                bool redirected = currentState == EnemyState.None;
                currentState = EnemyState.Patrol;

                // Random.Range(0, Length) with ints never returns Length, so the pick always lands
                // on a valid waypoint index.
                FindCloseWaypoints();

                if (!redirected)
                    nextWaypoint = waypoints[Random.Range(0, waypoints.Length)].position;

                // A scream or an attack stopped the agent; the patrol walks again.
                thisAgent.Resume();
                // Patrol always walks at walkSpeed and drives right onto the waypoint, since
                // stoppingDistance is 0.
                thisAgent.speed = walkSpeed;
                thisAgent.stoppingDistance = 0f;

                thisAgent.SetDestination(nextWaypoint);

                // The first moan of each patrol waits a freshly drawn delay.
                nextMoanTime = Time.time + Random.Range(timeBetweenMoans.x, timeBetweenMoans.y);

            }
            else
            {
                // Getting within 0.1 of the waypoint ends the patrol; idle then draws a new pause
                // before the next one.
                if(thisAgent.remainingDistance < 0.1f)
                {
                    movementLayer = UpdateIdle;
                }
                else
                {
                    if(Time.time > nextMoanTime)
                    {
                        monsterAudio.PlayOneShot(moanClips[Random.Range(0, moanClips.Length)]);
                        nextMoanTime = Time.time + Random.Range(timeBetweenMoans.x, timeBetweenMoans.y);
                    }
                }
            }
        }

        private bool UpdateScream()
        {
            if(currentState != EnemyState.Scream)
            {
                // Scream setup runs once. It plays the clip, stops the agent and zeroes its
                // velocity so it does not slide, and turns toward the target for screamDuration
                // seconds.
                monsterAudio.PlayOneShot(screamClip);

                currentState = EnemyState.Scream;
                thisAgent.Stop();
                thisAgent.velocity = Vector3.zero;

                thisAnimator.SetTrigger("Scream");

                screamEndTime = Time.time + screamDuration;

                rotateTowardsTarget = true;

            }

            // Returns false on the tick the scream ends, so that tick also runs the movement
            // layer; the chase starts on the next tick.
            if(Time.time > screamEndTime)
            {
                combatLayer = UpdateChasing;
                rotateTowardsTarget = false;
                return false;
            }

            return true;
        }

        private bool UpdateChasing()
        {
            if (!currentTarget)
            {
                combatLayer = WaitForTargets;
                return false;
            }

            // Chase setup runs once, on entry; later ticks only refresh the destination below.
            if(currentState != EnemyState.Chasing)
            {
                currentState = EnemyState.Chasing;

                thisAgent.Resume();
                thisAgent.stoppingDistance = 1f;
                // runSpeed replaces walkSpeed here. Patrol setup restores walkSpeed when the
                // zombie patrols again.
                thisAgent.speed = runSpeed;

                thisAgent.SetDestination(currentTarget.attackPoint);
            }

            // With no targets left in the detection trigger, the chase is dropped and detection
            // starts over from zero.
            if(targetsInTrigger.Count == 0)
            {
                combatLayer = WaitForTargets;
                currentTarget = null;
                detectionMeter = 0f;
                return false;
            }

            // Distance is measured to attackPoint, the same point the agent is sent to. Once under
            // attackDistance (2.3 by default), the attack starts on the next tick, and this tick
            // still skips movement.
            if(Vector3.Distance(thisTransform.position, currentTarget.attackPoint) < attackDistance)
            {
                combatLayer = UpdateAttack;
                return true;
            }

            if (currentTarget) //so that Zombie does not run after a target that it lost
            {
                thisAgent.SetDestination(currentTarget.attackPoint);

                if (!targetInSight) //no need to update lostTargetMeter when targetInSight is faluse
                {
                    // Each tick out of sight adds 1/updateRate, clamped at loseTargetTime; with an
                    // updateRate of 5, the meter grows by 0.2 per tick.
                    lostTargetMeter = Mathf.Clamp(lostTargetMeter + 1f / updateRate, 0f, loseTargetTime);
                }

                // The meter counts as full within 0.1 of loseTargetTime. The target is cleared but
                // combatLayer stays UpdateChasing, whose null check sends it back to
                // WaitForTargets on the next tick.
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
            if(currentState != EnemyState.Attack)
            {
                // Attack setup stops the agent, fires the trigger and starts the timer; the damage
                // itself comes from the hand Damagers, not from this method.
                thisAgent.Stop();
                currentState = EnemyState.Attack;

                thisAnimator.SetTrigger(attackParam);

                nextAttackFinishTime = Time.time + attackDuration;

                rotateTowardsTarget = true;
            }

            // At the end of each period, a target that has moved beyond attackDistance restarts
            // the chase. Otherwise the trigger fires again and a new period starts.
            if (Time.time > nextAttackFinishTime)
            {
                if (Vector3.Distance(thisTransform.position, currentTarget.attackPoint) > attackDistance)
                {
                    combatLayer = UpdateChasing;
                    rotateTowardsTarget = false;
                }
                else
                {
                    
                    thisAnimator.SetTrigger(attackParam);
                    nextAttackFinishTime = Time.time + attackDuration;

                }
            }

            // Always true, so the movement layer never runs while attacking.
            return true;
        }

        private bool WaitForTargets()
        {
            if(currentTarget)
            {
                // Decided once for each new target, on the tick that WaitForTargets first sees it.
                bool screamThisTime = screamWhenFoundTarget && Random.Range(0, screamOdds) == screamOdds / 2;

                if (screamThisTime)
                {
                    combatLayer = UpdateScream;
                }
                else
                {
                    combatLayer = UpdateChasing;
                }

                return true;
            }

            return false;
        }

        //called from Zombie Scream and Attack Animators
        public void PlayAttackAudio()
        {
            AudioClip clipToPlay = null;
            int clipIndex = 0;

            // Only indices 1 to Length - 1 are drawn, and the played clip is then swapped into
            // slot 0, so the same clip never plays twice in a row. With clips A, B, C: if B plays,
            // the array becomes B, A, C and the next pick is A or C. A single clip always plays;
            // an empty array plays nothing.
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
                // Plays at the zombie's current position through a separate one-shot source, not
                // monsterAudio.
                AudioSource.PlayClipAtPoint(clipToPlay, transform.position);

                AudioClip previousClip = attackClips[0];
                attackClips[0] = clipToPlay;
                attackClips[clipIndex] = previousClip;
            }
        }

        protected override void DetectTargets()
        {
            // After the base detection, a zombie with no target that has an ally in its trigger
            // holding one switches to chasing and sets detectionMeter to 1. The break stops at the
            // first such ally.
            base.DetectTargets();

            if (!currentTarget)
            {
                for (int i = 0; i < alliesInTrigger.Count; i++)
                {
                    if (alliesInTrigger[i].currentTarget)
                    {
                        combatLayer = UpdateChasing;
                        detectionMeter = 1f;
                        break;
                    }
                }
            }

        }

        private void HandleTargetOutOfSight()
        {
            targetInSight = false;
        }

        private void HandleHealthChange(float healthDelta, float currentHealth, HealthChangeType changeType)
        {
            if(changeType == HealthChangeType.DirectDamage)
            {
                if (healthDelta < 15f)
                {
                    
                }
            }
        }

        private void HandleDeath()
        {
            // Ending UpdateAI stops every state change after death, while Update and OnAnimatorIK
            // keep feeding the animator.
            StopAllCoroutines();
        }

        private void HandleAttackFromTarget(Target target)
        {
            // An attacker that is not yet targeted turns the zombie toward the attacker's
            // position; resetting the state to None makes UpdatePatrol go through its setup again
            // and head there instead of to a random waypoint.
            if(!currentTarget && nextWaypoint != target.attackPoint && target == possibleTarget)
            {
                // None differs from every state checked in UpdatePatrol, so its setup runs again
                // on the next movement tick; there it keeps the attacker's position, set just
                // below, as the destination.
                currentState = EnemyState.None;
                movementLayer = UpdatePatrol;
                nextWaypoint = target.attackPoint;
            }
        }
    }
}
