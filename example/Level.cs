/*
 * Builds the example scene's pieces from plain GameObjects: Make creates and parents objects, Add
 * fills serialized fields by name through Host.SetField, and Box adds colliders. Ground, Prefabs,
 * Waypoint and Barrel each return one finished piece. Zombie and Spider go through the nested
 * Monster builder: its constructor lays down the parts both monsters share on an inactive root,
 * the caller sets ai, and Finish wires the AI, adds MonsterEvents and activates the root.
 */
using System;
using MobileFPS;
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS.Example
{
    // Builds a level in code, as a saved scene would hold it: each object is built inactive, its
    // fields set as the inspector would, then it is activated so that Awake finds everything.
    public static class Level
    {
        public const int PlayerLayer = 8, MonsterLayer = 9;
        /// <summary>
        /// A layer mask with every bit set except bit 8, the player's layer: ~(1 &lt;&lt; 8) is
        /// ~256, that is -257. Ground layers, weapon masks and the crosshair's target mask use it
        /// so that layer 8 is left out.
        /// </summary>
        public const int AllButPlayer = ~(1 << PlayerLayer);

        /// <summary>
        /// With a null parent the object stays at the scene root; otherwise SetParent with false
        /// keeps its local transform values rather than its world ones.
        /// </summary>
        public static GameObject Make(string name, Transform parent, params Type[] types)
        {
            var go = new GameObject(name, types);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static GameObject Make(string name, Transform parent, Vector3 localPosition, params Type[] types)
        {
            var go = Make(name, parent, types);
            go.transform.localPosition = localPosition;
            return go;
        }

        // Adds a component and sets its serialized fields by name.
        public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        {
            // An existing component of type T is reused, so a second Add on the same object sets
            // more fields on that component instead of adding a copy.
            var component = go.GetComponent<T>() ?? go.AddComponent<T>();
            foreach (var (field, value) in fields) Host.SetField(component, field, value);
            return component;
        }

        public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        public static GameObject Ground()
        {
            var ground = Make("Ground", null);
            // The slab is 1 unit tall and centred at y -0.5, so its top face lies at y 0, where
            // the player and monsters stand.
            Box(ground, new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));
            return ground;
        }

        // Prefabs sit under an inactive parent, so that they don't run themselves.
        public static Transform Prefabs()
        {
            var root = Make("Prefabs", null);
            root.SetActive(false);
            return root.transform;
        }

        public static GameObject Waypoint(Vector3 position)
        {
            var waypoint = Make("Waypoint", null, position);
            // GeneralAI.FindCloseWaypoints finds waypoints by this tag, keeping those within its
            // search radius.
            waypoint.tag = "Waypoint";
            return waypoint;
        }

        public static ExplosiveBarrel Barrel(Vector3 position, Transform prefabs)
        {
            var barrel = Make("Barrel", null, position);
            barrel.SetActive(false);
            Box(barrel, new Vector3(0f, 0.6f, 0f), new Vector3(0.8f, 1.2f, 0.8f));
            // The explosion and the broken parts are built under the prefabs root, so they stay
            // inactive while the barrel holds references to them.
            var explosion = Make("Explosion", prefabs);
            Add<DestroyByTime>(explosion, ("destroyAfter", 2f));
            var parts = Make("BarrelParts", prefabs);
            Make("Part", parts.transform, typeof(Rigidbody));
            // ~0 sets every bit of the mask, so all layers count.
            var script = Add<ExplosiveBarrel>(barrel, ("mask", ~0), ("explosion", explosion), ("destroyedParts", parts));
            barrel.SetActive(true);
            return script;
        }

        static AudioClip[] Clips(string name, int count)
        {
            var clips = new AudioClip[count];
            // Clip names count from 1: Clips("moan", 2) gives moan1 and moan2.
            for (int i = 0; i < count; i++) clips[i] = new AudioClip(name + (i + 1));
            return clips;
        }

        public static Monster Zombie(Vector3 position, Transform prefabs)
        {
            var m = new Monster(position, "Zombie", SurfaceType.HumanSkin);
            // The hand sits 1.2 up and 1 ahead of the root; its box is a trigger, so Damager's
            // OnTriggerEnter runs when it overlaps a non-trigger collider.
            var hand = Make("RightHand", m.root.transform, new Vector3(0f, 1.2f, 1f));
            m.hand = Add<Damager>(hand);
            Box(hand, Vector3.zero, new Vector3(0.6f, 0.6f, 1.4f), true);
            m.ai = Add<Zombie>(m.root, ("handsDamagers", new[] { m.hand }), ("attackClips", Clips("zombie-attack", 2)),
                ("screamClip", new AudioClip("scream")), ("moanClips", Clips("moan", 2)));
            return m.Finish();
        }

        public static Monster Spider(Vector3 position, Transform prefabs)
        {
            var m = new Monster(position, "Spider", SurfaceType.SpiderSkin);
            m.agent.speed = 1.5f;
            var jet = Make("PoisonJet", m.root.transform, new Vector3(0f, 0.8f, 0.5f));
            var particles = jet.AddComponent<ParticleSystem>();
            m.jet = Add<PoisonJet>(jet, ("jetParticles", particles), ("thisTarget", m.target), ("jetAudio", jet.AddComponent<AudioSource>()));
            m.ai = Add<Spider>(m.root, ("poisonJet", m.jet), ("attackClips", Clips("spider-attack", 2)));
            return m.Finish();
        }

        /// <summary>
        /// Use order: constructor, then set ai (and hand or jet), then Finish, which writes into
        /// ai.
        /// </summary>
        public class Monster
        {
            public GameObject root;
            public GeneralAI ai;
            public Animator animator;
            public AudioSource audio;
            public NavMeshAgent agent;
            public MonsterEvents events;
            public MonsterHealth health;
            public Target target;
            public Damager hand;
            public PoisonJet jet;
            public BoxCollider body;

            public Monster(Vector3 position, string name, SurfaceType surface)
            {
                root = Make(name, null, position);
                root.SetActive(false);
                root.layer = MonsterLayer;
                agent = root.AddComponent<NavMeshAgent>();
                animator = root.AddComponent<Animator>();
                audio = root.AddComponent<AudioSource>();
                body = Box(root, new Vector3(0f, 1f, 0f), new Vector3(0.8f, 2f, 0.8f));
                // A second collider, a trigger sphere, is the detection trigger that GeneralAI's
                // OnTriggerEnter and OnTriggerExit react to; its radius is set to 12 through the
                // serialized field m_Radius.
                root.AddComponent<SphereCollider>().isTrigger = true;
                Host.SetField(root.GetComponent<SphereCollider>(), "m_Radius", 12f);
                // Chest is both the single detection point and the attack point; Eyes is found by
                // name in Finish, so renaming it leaves the AI's eyes unset.
                var chest = Make("Chest", root.transform, new Vector3(0f, 1f, 0f));
                Make("Eyes", root.transform, new Vector3(0f, 1.7f, 0.2f));
                // Clip names are lower-cased from the monster's name, e.g. zombie-death1,
                // zombie-hit1 and zombie-hit2.
                health = Add<MonsterHealth>(root, ("monsterAnimator", animator), ("monsterAudio", audio), ("_surfaceType", surface),
                    ("deathClips", Clips(name.ToLower() + "-death", 1)), ("getHitClips", Clips(name.ToLower() + "-hit", 2)));
                target = Add<Target>(root, ("_group", TargetGroup.Monsters), ("_detectionPoints", new[] { chest.transform }),
                    ("_attackPoint", chest.transform));
            }

            internal Monster Finish()
            {
                Host.SetField(ai, "thisTarget", target);
                Host.SetField(ai, "monsterAudio", audio);
                Host.SetField(ai, "eyes", root.transform.Find("Eyes"));
                // Sight rays may hit any layer; DetectTargets ignores triggers, so detection
                // spheres don't block them but another body box can.
                Host.SetField(ai, "sightMask", ~0);
                Host.SetField(ai, "patrolPauseLength", new Vector2(1f, 2f));
                events = Add<MonsterEvents>(root, ("collidersToDisable", new Collider[] { body }),
                    ("componentsToDisable", new Behaviour[] { ai, agent }));
                root.SetActive(true);
                return this;
            }
        }
    }
}
