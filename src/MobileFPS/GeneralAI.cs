using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// Base of the monsters' AI: keeps the targets and allies in its detection trigger, notices the
    /// target it sees, finds waypoints and turns toward its target. Spider and Zombie run their
    /// states on top of it.
    /// </summary>
    public class GeneralAI : MonsterEventsReceiver
    {
        [SerializeField, Tooltip("The 'Target' script attached to this monster.")]
        protected Target thisTarget;

        [SerializeField, Tooltip("The AudioSource used for this monster's sounds.")]
        protected AudioSource monsterAudio;

        [SerializeField, Header("AI"), Tooltip("How many times in one second the AI is updated.")]
        protected float updateRate = 5f;

        [SerializeField, Tooltip("How long the monster stays idle before patrolling, in seconds (x to y).")]
        protected Vector2 patrolPauseLength = new Vector2(2f, 5f);

        [SerializeField, Tooltip("How long a target can stay out of sight before the monster loses it.")]
        protected float loseTargetTime = 5f;

        [SerializeField, Header("Detection"), Tooltip("Where the monster sees from.")]
        private Transform eyes;

        [SerializeField, Tooltip("The layers that block the monster's sight, the targets' layers included.")]
        private LayerMask sightMask;

        [SerializeField, Tooltip("How long a target must stay in sight before it is noticed.")]
        private float timeToNotice = 1f;

        [SerializeField, Tooltip("How far the monster looks for waypoints.")]
        private float waypointSearchRadius = 30f;

        [SerializeField, Tooltip("How fast the monster turns toward its target.")]
        private float turnSpeed = 5f;

        protected NavMeshAgent thisAgent;
        protected Transform thisTransform;
        protected WaitForSeconds yield_timeBetweenUpdates;
        protected EnemyState currentState;

        public Target currentTarget { get; protected set; }
        protected Target possibleTarget;
        protected List<Target> targetsInTrigger = new List<Target>();
        protected List<GeneralAI> alliesInTrigger = new List<GeneralAI>();

        protected float detectionMeter;
        protected float lostTargetMeter;
        protected bool targetInSight;
        protected bool rotateTowardsTarget;
        protected float nextPatrolTime;
        protected Transform[] waypoints;
        protected Vector3 nextWaypoint;

        protected virtual void Start()
        {
            thisTransform = transform;
            thisAgent = GetComponent<NavMeshAgent>();
            yield_timeBetweenUpdates = new WaitForSeconds(1f / updateRate);
        }

        // Runs after the subclasses' own Update, turning toward the target while asked to.
        private void LateUpdate()
        {
            if (!rotateTowardsTarget || !currentTarget)
                return;

            Vector3 direction = currentTarget.attackPoint - thisTransform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude > 0f)
                thisTransform.rotation = Quaternion.Lerp(thisTransform.rotation, Quaternion.LookRotation(direction), Time.deltaTime * turnSpeed);
        }

        // The detection trigger: live targets of other groups, and allies of this one.
        private void OnTriggerEnter(Collider other)
        {
            Target target = other.GetComponent<Target>();
            if (target && target != thisTarget && target.group != thisTarget.group && target.isAlive && !targetsInTrigger.Contains(target))
                targetsInTrigger.Add(target);

            GeneralAI ally = other.GetComponent<GeneralAI>();
            if (ally && ally != this && ally.thisTarget.group == thisTarget.group && !alliesInTrigger.Contains(ally))
                alliesInTrigger.Add(ally);
        }

        private void OnTriggerExit(Collider other)
        {
            targetsInTrigger.Remove(other.GetComponent<Target>());
            alliesInTrigger.Remove(other.GetComponent<GeneralAI>());
        }

        /// <summary>
        /// Called each AI tick. A target is in sight when a ray from the eyes to one of its
        /// detection points first hits one of its own colliders. With no current target, the
        /// detection meter fills while one is seen and drains while none is; once full, the target
        /// seen (or else the first live one in the trigger) becomes the current target.
        /// </summary>
        protected virtual void DetectTargets()
        {
            possibleTarget = null;
            foreach (Target target in targetsInTrigger)
            {
                if (!target || !target.isAlive)
                    continue;

                foreach (Transform point in target.detectionPoints)
                {
                    Vector3 toPoint = point.position - eyes.position;
                    RaycastHit hit;
                    if (Physics.Raycast(new Ray(eyes.position, toPoint), out hit, toPoint.magnitude, sightMask, QueryTriggerInteraction.Ignore)
                        && target.ContainsCollider(hit.collider))
                    {
                        possibleTarget = target;
                        break;
                    }
                }

                if (possibleTarget)
                    break;
            }

            targetInSight = possibleTarget != null;
            if (targetInSight)
                lostTargetMeter = 0f;

            if (!currentTarget)
            {
                if (detectionMeter < 1f)
                    detectionMeter = Mathf.Clamp01(detectionMeter + (targetInSight ? 1f : -1f) / updateRate / timeToNotice);

                if (detectionMeter >= 1f)
                    currentTarget = possibleTarget ? possibleTarget : targetsInTrigger.FirstOrDefault(t => t && t.isAlive);
            }
        }

        // The waypoints are the objects tagged "Waypoint" within the search radius.
        protected void FindCloseWaypoints()
        {
            waypoints = GameObject.FindGameObjectsWithTag("Waypoint")
                .Select(waypoint => waypoint.transform)
                .Where(waypoint => Vector3.Distance(waypoint.position, thisTransform.position) <= waypointSearchRadius)
                .ToArray();
        }
    }
}
