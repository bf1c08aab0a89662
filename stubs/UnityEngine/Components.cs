// Stand-in for Unity's built-in components: Renderer, Material, Mesh, TextMesh, GUITexture, ParticleEmitter,
// Animation, AudioSource, Camera, BoxCollider and Physics.Raycast (see README). Nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        public void SetColor(string propertyName, Color value)
        {
            // This stub stores only "_Color" and ignores other property names, unlike Unity, which
            // sets whatever shader property is named.
            if (propertyName == "_Color") color = value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = { new Material() };
        internal bool wasVisible;

        /// <summary>
        /// This getter returns the shared materials[0], unlike Unity, where reading material gives
        /// the renderer its own copy first.
        /// </summary>
        public Material material { get { return materials[0]; } set { materials[0] = value; } }

        internal override void CopyTo(Component copy)
        {
            Renderer r = (Renderer)copy;
            r.enabled = enabled;
            r.materials = materials.Select(m => new Material(m)).ToArray();
        }
    }

    public class Mesh : Object
    {
        public Vector2[] uv = new Vector2[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();

        internal override void CopyTo(Component copy)
        {
            ((MeshFilter)copy).mesh = new Mesh { name = mesh.name, uv = (Vector2[])mesh.uv.Clone() };
        }
    }

    public class TextMesh : Component
    {
        public string text = "";

        internal override void CopyTo(Component copy) { ((TextMesh)copy).text = text; }
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset;

        // The rect on the screen (origin at the bottom left): position as fractions of the screen, plus the
        // pixel inset, plus localScale times the screen size.
        public Rect GetScreenRect()
        {
            Vector3 p = transform.position, s = transform.lossyScale;
            float w = s.x * Screen.width, h = s.y * Screen.height;
            return new Rect(p.x * Screen.width - w / 2 + pixelInset.x, p.y * Screen.height - h / 2 + pixelInset.y,
                w + pixelInset.width, h + pixelInset.height);
        }

        public bool HitTest(Vector3 screenPosition, Camera camera)
        {
            return enabled && gameObject.active && GetScreenRect().Contains(screenPosition);
        }

        internal override void CopyTo(Component copy)
        {
            GUITexture g = (GUITexture)copy;
            g.texture = texture;
            g.color = color;
            g.pixelInset = pixelInset;
        }
    }

    public struct Particle
    {
        public Vector3 position;
    }

    public class ParticleEmitter : Component
    {
        List<Particle> list = new List<Particle>();

        public Particle[] particles { get { return list.ToArray(); } set { list = new List<Particle>(value); } }
        public void Emit() { Emit(1); }
        /// <summary>
        /// Emit() adds exactly one particle at the emitter's position, unlike Unity, which emits a
        /// random count between minEmission and maxEmission.
        /// </summary>
        public void Emit(int count) { for (int i = 0; i < count; i++) list.Add(new Particle { position = transform.position }); }
        public void ClearParticles() { list.Clear(); }

        internal override void CopyTo(Component copy) { ((ParticleEmitter)copy).list = new List<Particle>(list); }
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;

        public AnimationClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float time;
        internal bool playing;
        WrapMode? mode;

        public WrapMode wrapMode { get { return mode ?? clip.wrapMode; } set { mode = value; } }
        public float length { get { return clip.length; } }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
        public bool isPlaying { get { return states.Any(s => s.playing); } }

        // The host adds clips as the editor would; the first one is the default clip.
        public void AddClip(AnimationClip clip, string newName)
        {
            states.Add(new AnimationState { name = newName, clip = clip });
            if (this.clip == null) this.clip = clip;
        }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in states)
                if (s != state) { s.playing = false; s.time = 0; }
            state.playing = true;
            return true;
        }

        public void Stop() { foreach (AnimationState s in states) { s.playing = false; s.time = 0; } }
        public void Rewind() { foreach (AnimationState s in states) s.time = 0; }
        /// <summary>
        /// This is an empty body here, unlike Unity, where Sample applies the current animation
        /// state to the object.
        /// </summary>
        public void Sample() { }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.playing; }
        public IEnumerator GetEnumerator() { return states.GetEnumerator(); }

        internal void Advance(float dt)
        {
            if (!enabled) return;
            foreach (AnimationState s in states.Where(s => s.playing))
            {
                s.time += dt;
                if (s.time < s.length) continue;
                // PingPong wraps like Loop here, unlike Unity, where the clip plays backwards
                // after reaching its end.
                if (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong) s.time = s.length > 0 ? s.time % s.length : 0;
                else if (s.wrapMode == WrapMode.ClampForever) s.time = s.length;
                else { s.playing = false; s.time = 0; }
            }
        }

        internal override void CopyTo(Component copy)
        {
            Animation a = (Animation)copy;
            a.clip = clip;
            a.states = states.Select(s => new AnimationState { name = s.name, clip = s.clip }).ToList();
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public float time;
        public bool isPlaying { get; private set; }

        public void Play() { if (clip != null) isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; time = 0; }
        /// <summary>
        /// This is an empty body here, unlike Unity, which plays the clip once on this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }

        internal void Advance(float dt)
        {
            if (!isPlaying) return;
            time += dt;
            if (time < clip.length) return;
            if (loop) time -= clip.length;
            else { isPlaying = false; time = 0; }
        }

        internal override void CopyTo(Component copy)
        {
            AudioSource a = (AudioSource)copy;
            a.clip = clip;
            a.loop = loop;
            a.volume = volume;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        public static Camera main
        {
            get
            {
                GameObject go = Engine.LiveObjects().FirstOrDefault(g => g.active && g.tag == "MainCamera" && g.GetComponent<Camera>() != null);
                return go != null ? go.GetComponent<Camera>() : null;
            }
        }

        float TanHalf { get { return (float)System.Math.Tan(fieldOfView * System.Math.PI / 360); } }
        float Aspect { get { return (float)Screen.width / Screen.height; } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = v.z * TanHalf;
            return new Vector3((v.x / (h * Aspect) + 1) / 2 * Screen.width, (v.y / h + 1) / 2 * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = position.z * TanHalf;
            Vector3 v = new Vector3((position.x / Screen.width * 2 - 1) * h * Aspect, (position.y / Screen.height * 2 - 1) * h, position.z);
            return transform.position + transform.rotation * v;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(transform.position, (ScreenToWorldPoint(new Vector3(position.x, position.y, 1)) - transform.position).normalized);
        }

        internal override void CopyTo(Component copy) { ((Camera)copy).fieldOfView = fieldOfView; }
    }

    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void CopyTo(Component copy)
        {
            ((BoxCollider)copy).center = center;
            ((BoxCollider)copy).size = size;
        }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        // Hits the nearest BoxCollider on an active object, tested in the collider's own (rotated, scaled) frame.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            foreach (BoxCollider box in Engine.Live<BoxCollider>())
            {
                Transform t = box.transform;
                Vector3 o = t.InverseTransformPoint(origin) - box.center;
                Vector3 d = t.InverseTransformPoint(origin + direction.normalized) - box.center - o;
                float near = float.MinValue, far = float.MaxValue;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float half = (i == 0 ? box.size.x : i == 1 ? box.size.y : box.size.z) / 2;
                    if (Mathf.Abs(di) < 1e-7f) { miss = oi < -half || oi > half; continue; }
                    float t1 = (-half - oi) / di, t2 = (half - oi) / di;
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                    miss = near > far;
                }
                // A ray starting inside a box still hits it here, at the origin (near is clamped
                // to 0), unlike Unity, whose raycasts do not detect colliders that contain the
                // origin.
                if (miss || far < 0) continue;
                Vector3 point = t.TransformPoint(o + d * Mathf.Max(near, 0) + box.center);
                float dist = Vector3.Distance(origin, point);
                if (dist < hitInfo.distance) hitInfo = new RaycastHit { transform = t, point = point, distance = dist };
            }
            return hitInfo.transform != null;
        }
    }
}
