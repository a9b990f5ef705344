// Stand-in for the Unity engine's animation, sound, effects, rendering and navigation: state is
// recorded for the host to read, nothing is drawn or heard, and agents walk in straight lines.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A named asset the host creates.
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        // What each source, and PlayClipAtPoint, played: for the host to read.
        public readonly List<(AudioClip clip, float volume)> played = new List<(AudioClip, float)>();
        public static readonly List<(AudioClip clip, Vector3 position)> playedAtPoint = new List<(AudioClip, Vector3)>();
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => played.Add((clip, volumeScale));
        public void Play() { isPlaying = true; played.Add((clip, 1f)); }
        public void Stop() => isPlaying = false;
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => playedAtPoint.Add((clip, position));
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        // The triggers set, in order, for the host to read. Animation clips are not run.
        public readonly List<string> triggers = new List<string>();
        public float lookAtWeight { get; private set; }
        public Vector3 lookAtPosition { get; private set; }

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char ch in name) hash = unchecked(hash * 31 + ch);
            names[hash] = name;
            return hash;
        }

        public void SetTrigger(string name) => triggers.Add(name);
        /// <summary>
        /// An id that StringToHash did not make throws KeyNotFoundException in this stub. Unity
        /// only warns about a missing parameter.
        /// </summary>
        public void SetTrigger(int id) => triggers.Add(names[id]);
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(string name) => floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out var v) && v;
        /// <summary>
        /// Only weight is kept, and the body and head weights are ignored. Unity applies them.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f) => lookAtWeight = weight;
        public void SetLookAtPosition(Vector3 position) => lookAtPosition = position;
    }

    // While playing it emits along its forward, and what a particle hits is reported to its own
    // object through OnParticleCollision.
    public class ParticleSystem : Component
    {
        const float Rate = 10f;
        [SerializeField] float range = 10f;
        float toEmit;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() => toEmit = 0f;

        internal void Emit(float dt)
        {
            if (!isPlaying) return;
            for (toEmit += dt * Rate; toEmit >= 1f; toEmit--)
                if (Physics.Raycast(new Ray(transform.position, transform.forward), out RaycastHit hit, range, ~0, QueryTriggerInteraction.Ignore))
                    Host.Send(gameObject, "OnParticleCollision", hit.collider.gameObject);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        [SerializeField] float m_Intensity = 1f;
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
    }

    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }

        // The enabled camera tagged MainCamera.
        public static Camera main => Host.Live<Camera>().Find(c => c.tag == "MainCamera");

        // Through a perspective camera: the screen centre looks along the camera's forward.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float aspect = (float)Screen.width / Screen.height, tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float x = (position.x / Screen.width * 2f - 1f) * tan * aspect, y = (position.y / Screen.height * 2f - 1f) * tan;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    // The old navigation API: it walks straight toward the destination on the ground plane.
    public class NavMeshAgent : Behaviour
    {
        [SerializeField] float m_Speed = 3.5f;
        [SerializeField] float m_StoppingDistance;
        Vector3 destination;
        bool hasDestination, stopped;
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public float stoppingDistance { get { return m_StoppingDistance; } set { m_StoppingDistance = value; } }
        public Vector3 velocity { get; set; }
        public float remainingDistance => hasDestination ? Flat(destination - transform.position).magnitude : 0f;

        /// <summary>
        /// This stub always returns true. Unity returns false when the destination request fails.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasDestination = true;
            return true;
        }
        public void Stop() => stopped = true;
        public void Resume() => stopped = false;

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        internal void Move(float dt)
        {
            Vector3 way = Flat(destination - transform.position);
            if (!hasDestination || stopped || dt <= 0f || way.magnitude <= stoppingDistance || way.magnitude < 1e-4f)
            {
                velocity = Vector3.zero;
                return;
            }
            float step = MathF.Min(speed * dt, way.magnitude);
            transform.position += way.normalized * step;
            transform.rotation = Quaternion.LookRotation(way);
            velocity = way.normalized * (step / dt);
        }
    }
}
