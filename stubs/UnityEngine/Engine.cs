// Stand-in for the Unity player loop: the driver the host uses to register levels, run frames,
// feed touches and keys, and read what the last frame drew (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Engine
    {
        public const float frameTime = 1f / 60f;
        public static Action<string> output = Console.WriteLine;
        public static bool quit;
        public static string levelName;

        internal static List<GameObject> objects = new List<GameObject>();
        static Dictionary<string, Action> levels = new Dictionary<string, Action>();
        static List<Component> pendingAwake;
        static List<Object> toDestroy = new List<Object>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Timer> timers = new List<Timer>();
        static string nextLevel;
        static bool pauseSent;

        class Timer { public MonoBehaviour owner; public string method; public float at, rate; }

        public static void Print(string line) { output(line); }

        public static void RegisterLevel(string name, Action build) { levels[name] = build; }

        // Creates an object that is not in the level: a prefab for Instantiate.
        public static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.isPrefab = true;
            return go;
        }

        public static void Reset()
        {
            foreach (GameObject go in objects) MarkDestroyed(go);
            objects.Clear(); coroutines.Clear(); timers.Clear(); toDestroy.Clear();
            Input.Clear();
            quit = false; nextLevel = null; levelName = null; lastException = null;
            // Time.time goes back to 0 and Random is reseeded with 0 on every level load in this
            // stub, unlike Unity, where Time.time keeps counting across scene loads and loading a
            // scene does not reseed Random.
            Time.time = 0;
            Random.InitState(0);
        }

        public static void LoadLevel(string name)
        {
            Reset();
            if (!levels.ContainsKey(name)) throw new ArgumentException("no level named " + name);
            levelName = name;
            pendingAwake = new List<Component>();
            levels[name]();
            List<Component> added = pendingAwake;
            pendingAwake = null;
            foreach (Component c in added) Awake(c);
        }

        internal static void RequestLevel(string name) { nextLevel = name; }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return objects.Where(g => !g.destroyed && g.IsLive());
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return LiveObjects().Where(g => g.active).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
        }

        internal static IEnumerable<T> Live<T>() where T : Component
        {
            return LiveObjects().Where(g => g.active).SelectMany(g => g.components).OfType<T>().ToList();
        }

        internal static void Added(Component c)
        {
            if (pendingAwake != null) pendingAwake.Add(c);
            else Awake(c);
        }

        /// <summary>
        /// Engine sends no OnEnable here or after Instantiate, while Unity sends OnEnable right
        /// after Awake to each enabled behaviour on an active object.
        /// </summary>
        static void Awake(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null || b.awoken || b.destroyed || !b.gameObject.active || !b.gameObject.IsLive()) return;
            b.awoken = true;
            Call(b, "Awake", null);
        }

        // Runs one frame of the game.
        public static void Step()
        {
            // Once quit is set, frames stop and no OnApplicationQuit is sent, unlike Unity, which
            // sends OnApplicationQuit to behaviours before the player closes.
            if (quit || levelName == null) return;
            Time.time += frameTime;
            Input.BeginFrame();
            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.started && b.enabled && !b.destroyed)
                {
                    b.started = true;
                    Call(b, "Start", null);
                }
            }
            // A frame here sends Start, Update and one OnGUI call per behaviour, unlike Unity,
            // which also sends FixedUpdate and LateUpdate and may call OnGUI several times a
            // frame, once per GUI event.
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.enabled && !b.destroyed) Call(b, "Update", null);
            RunCoroutines();
            RunTimers();
            foreach (Animation a in Live<Animation>()) a.Advance(frameTime);
            foreach (AudioSource a in Live<AudioSource>()) a.Advance(frameTime);
            GUI.BeginFrame();
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started && b.enabled && !b.destroyed)
                {
                    GUI.enabled = true;
                    Call(b, "OnGUI", null);
                }
            }
            CheckVisibility();
            if (pauseSent)
            {
                pauseSent = false;
                foreach (MonoBehaviour b in Behaviours()) Call(b, "OnApplicationPause", false);
            }
            EndFrame();
        }

        static void EndFrame()
        {
            List<Object> list = toDestroy;
            toDestroy = new List<Object>();
            foreach (Object o in list) RemoveNow(o);
            objects.RemoveAll(g => g.destroyed);
            Input.EndFrame();
            if (nextLevel != null && !quit)
            {
                string name = nextLevel;
                LoadLevel(name);
            }
        }

        // The app goes to the background; it comes back on the next frame.
        public static void Pause()
        {
            foreach (MonoBehaviour b in Behaviours()) Call(b, "OnApplicationPause", true);
            pauseSent = true;
        }

        static void CheckVisibility()
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            foreach (Renderer r in Live<Renderer>())
            {
                // Only OnBecameInvisible is sent, and visibility is judged from one point, the
                // transform's position projected by Camera.main onto the screen, unlike Unity,
                // which also sends OnBecameVisible and tests the renderer's bounds against every
                // camera.
                if (!r.gameObject.components.Any(c => c is MonoBehaviour && FindMethod(c.GetType(), "OnBecameInvisible", null) != null)) continue;
                Vector3 s = cam.WorldToScreenPoint(r.transform.position);
                bool visible = s.z > 0 && s.x >= 0 && s.x <= Screen.width && s.y >= 0 && s.y <= Screen.height;
                if (r.wasVisible && !visible) r.gameObject.SendMessage("OnBecameInvisible");
                r.wasVisible = visible;
            }
        }

        // Messages: the method by name on the class or its bases, private ones too, most derived first.
        static Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name, object value)
        {
            var key = (type, name, value != null);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).ToArray();
                if (ms.Length == 0) continue;
                found = ms.FirstOrDefault(m => m.GetParameters().Length == (value != null ? 1 : 0)) ?? ms[0];
                break;
            }
            methods[key] = found;
            return found;
        }

        internal static void Call(Component c, string name, object value)
        {
            MethodInfo m = FindMethod(c.GetType(), name, value);
            if (m == null) return;
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
            try
            {
                m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { routine = routine, owner = owner };
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        static void Resume(Coroutine co)
        {
            try
            {
                if (co.routine.MoveNext()) co.waitFor = co.routine.Current;
                else co.done = true;
            }
            catch (Exception e)
            {
                co.done = true;
                Report(e);
            }
        }

        // As Unity does, a script's exception is printed and the game goes on.
        public static Exception lastException;
        static void Report(Exception e)
        {
            lastException = e;
            Print("[exception] " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || co.owner.gameObject.destroyed) { co.done = true; continue; }
                // A coroutine waits only on an unfinished WWW or Coroutine; any other yielded
                // value, such as a WaitForSeconds, resumes it on the next frame in this stub,
                // unlike Unity, which waits out the given seconds.
                if (co.waitFor is WWW w && !w.isDone) continue;
                if (co.waitFor is Coroutine inner && !inner.done) continue;
                Resume(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Invoke and InvokeRepeating
        internal static void Invoke(MonoBehaviour owner, string method, float delay, float rate)
        {
            timers.Add(new Timer { owner = owner, method = method, at = Time.time + delay, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            timers.RemoveAll(t => t.owner == owner && (method == null || t.method == method));
        }

        static void RunTimers()
        {
            foreach (Timer t in timers.ToList())
            {
                if (!timers.Contains(t) || t.at > Time.time + 1e-4f) continue;
                if (t.rate < 0) timers.Remove(t);
                else t.at += t.rate;
                if (!t.owner.destroyed) Call(t.owner, t.method, null);
            }
            timers.RemoveAll(t => t.owner.destroyed);
        }

        // Destroy takes effect at the end of the frame.
        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) toDestroy.Add(obj);
        }

        static void RemoveNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        // Instantiate copies the whole object tree.
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject srcRoot = original is GameObject g ? g : ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(srcRoot, map);
            root.name = srcRoot.name + "(Clone)";
            root.transform.localPosition = srcRoot.transform.position;
            root.transform.localRotation = srcRoot.transform.rotation;
            root.transform.localScale = srcRoot.transform.lossyScale;
            if (position != null) root.transform.localPosition = position.Value;
            if (rotation != null) root.transform.localRotation = rotation.Value;
            foreach (KeyValuePair<Object, Object> kv in map.ToList())
            {
                if (kv.Key is Component src && !(src is Transform))
                {
                    Component dst = (Component)kv.Value;
                    src.CopyTo(dst);
                    if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
                    if (src is MonoBehaviour) CopyFields(src, dst, map);
                }
            }
            foreach (Object o in map.Values.ToList())
                if (o is MonoBehaviour b) Awake(b);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name) { tag = src.tag, active = src.active };
            map[src] = go;
            map[src.transform] = go.transform;
            src.transform.CopyTo(go.transform);
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                if (child.destroyed) continue;
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.SetParentLocal(go.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            Type t = value.GetType();
            if (value is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
                return n;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in list) n.Add(Remap(e, map));
                return n;
            }
            if (t.IsClass && t != typeof(string) && t.IsSerializable && !(value is Delegate))
            {
                object n = Activator.CreateInstance(t);
                CopyFields(value, n, map);
                return n;
            }
            return value;
        }

        // What the last frame showed.
        public static string ScreenText()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("level " + levelName);
            foreach (string item in GUI.items) sb.AppendLine(item);
            foreach (GUITexture g in Live<GUITexture>())
            {
                if (!g.enabled || g.texture == null) continue;
                Rect r = g.GetScreenRect();
                sb.AppendLine(string.Format("guitexture {0} {1} [{2:0} {3:0} {4:0} {5:0}]", g.name, g.texture.name,
                    r.x, Screen.height - r.y - r.height, r.width, r.height));
            }
            foreach (TextMesh t in Live<TextMesh>())
                sb.AppendLine(string.Format("text {0} \"{1}\"", t.name, t.text));
            Camera cam = Camera.main;
            if (cam != null)
            {
                foreach (BoxCollider c in Live<BoxCollider>())
                {
                    Vector3 s = cam.WorldToScreenPoint(c.transform.TransformPoint(c.center));
                    if (s.z > 0) sb.AppendLine(string.Format("collider {0} at {1:0} {2:0}", c.name, s.x, Screen.height - s.y));
                }
            }
            return sb.ToString();
        }
    }
}
