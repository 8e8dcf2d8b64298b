// Stand-in for the Unity engine (not the engine): the frame loop that Unity's player runs. It sends
// the engine's messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnRenderImage,
// OnDisable, OnDestroy), runs coroutines and Invoke, loads the scenes and resources a host
// registers, and destroys objects at the end of the frame. The host (example/, tests) drives it with Step/Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Component> s_deferred = new List<Component>();
        static int s_deferDepth;
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<Object>> s_resources = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> s_loadedResources = new Dictionary<string, Object>();
        static readonly List<AsyncOperation> s_loads = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static float s_fixedAccumulator;
        static int s_sceneCounter;

        class InvokeEntry { public MonoBehaviour owner; public string method; public float due; public float repeat; }

        /// <summary>Unscaled seconds each Step advances the clock by.</summary>
        public static float FrameTime = 1f / 60f;
        /// <summary>Folder that Resources.Load reads text assets from.</summary>
        public static string ResourcesPath = "Resources";
        public static bool QuitRequested { get; internal set; }
        /// <summary>Exceptions thrown by the game's scripts; logged and carried on from, as Unity does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        internal static bool BuildingAsset;
        internal static int CurrentSceneId;

        // ----- host API -----

        /// <summary>Registers a scene: the builder creates its objects when the game loads it by name.</summary>
        public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }
        /// <summary>Registers a resource (a prefab, for instance) that Resources.Load finds by path.</summary>
        public static void RegisterResource(string path, Func<Object> build) { s_resources[path] = build; s_loadedResources.Remove(path); }

        /// <summary>Creates objects as a scene file would: every Awake/OnEnable waits until all are built.</summary>
        public static void Build(Action build)
        {
            s_deferDepth++;
            try { build(); }
            finally { if (--s_deferDepth == 0) FlushDeferred(); }
        }

        /// <summary>Creates an asset (a prefab): kept out of the scene, it gets no messages until instantiated.</summary>
        public static T Asset<T>(Func<T> build) where T : Object
        {
            bool was = BuildingAsset;
            BuildingAsset = true;
            try { return build(); }
            finally { BuildingAsset = was; }
        }

        public static void Run(int frames) { for (int i = 0; i < frames && !QuitRequested; ++i) Step(); }

        /// <summary>Destroys every object and forgets registrations, time and input: a fresh player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray()) if (!go.m_destroyed && go.transform.parent == null) DestroyNow(go);
            s_objects.Clear(); s_deferred.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear();
            s_scenes.Clear(); s_resources.Clear(); s_loadedResources.Clear(); s_loads.Clear(); Errors.Clear();
            s_fixedAccumulator = 0; s_deferDepth = 0; QuitRequested = false; BuildingAsset = false;
            Time.Reset(); Input.Reset(); Application.Reset(); Physics.Reset();
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Step()
        {
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            UpdateLoads();
            SendStarts();

            s_fixedAccumulator += Time.deltaTime;
            while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                ForEachBehaviour(Running, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.inFixedTimeStep = false;
                RunCoroutines(w => w is WaitForFixedUpdate);
            }

            ForEachBehaviour(Running, "Update");
            RunInvokes();
            RunCoroutines(w => !(w is WaitForFixedUpdate) && !(w is WaitForEndOfFrame));
            ForEachBehaviour(Running, "LateUpdate");
            // The only render message this loop sends is OnRenderImage. Unity also sends render
            // and GUI messages such as OnPreRender, OnPostRender and OnGUI, which no script
            // receives from this loop.
            Render();
            RunCoroutines(w => w is WaitForEndOfFrame);
            // Destroys that are due run after rendering and after the end-of-frame coroutines. An
            // object destroyed during Update therefore still gets OnRenderImage this frame,
            // whereas Unity destroys after the Update loop and always before rendering.
            RunDestroys();
        }

        // ----- object registry and messages -----

        internal static void Register(GameObject go) { if (!go.m_isAsset) s_objects.Add(go); }
        internal static IEnumerable<GameObject> LiveObjects() { return s_objects.Where(g => !g.m_destroyed).ToArray(); }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
            if (found == null && args == 1) found = FindMethod(type, name, 0);
            return s_methods[key] = found;
        }

        /// <summary>Calls a message on one component; an exception is logged and the frame carries on.</summary>
        internal static bool Call(Component c, string name, object arg, bool hasArg)
        {
            MethodInfo m = FindMethod(c.GetType(), name, hasArg ? 1 : 0);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // Any message whose method returns an IEnumerator is started as a coroutine,
                // including Awake and Update. In Unity, Awake and Update cannot be coroutines.
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, name);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            return true;
        }

        internal static void LogException(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (Component c in go.m_components.ToArray())
                if (!c.m_destroyed) any |= Call(c, name, value, true);
            return any;
        }

        /// <summary>Sends a message with no argument to every awake script in the scene.</summary>
        internal static void Broadcast(string name)
        {
            ForEachBehaviour(b => b is MonoBehaviour && b.m_awoken, name);
        }

        /// <summary>A script the frame loop updates: started, enabled and on an active object.</summary>
        static bool Running(Behaviour b) { return b is MonoBehaviour && b.m_started && b.isActiveAndEnabled; }

        /// <summary>Every behaviour alive at the moment it is reached, over a snapshot of the scene.</summary>
        static IEnumerable<Behaviour> LiveBehaviours()
        {
            foreach (GameObject go in LiveObjects())
                foreach (Component c in go.m_components.ToArray())
                    if (c is Behaviour b && !b.m_destroyed && !go.m_destroyed) yield return b;
        }

        static void ForEachBehaviour(Func<Behaviour, bool> filter, string name)
        {
            foreach (Behaviour b in LiveBehaviours())
                if (filter(b)) Call(b, name, null, false);
        }

        /// <summary>Each enabled camera in view hands its frame to the running scripts beside it.</summary>
        static void Render()
        {
            foreach (Camera camera in LiveBehaviours().OfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray())
                foreach (MonoBehaviour effect in camera.GetComponents<MonoBehaviour>())
                {
                    MethodInfo m = FindMethod(effect.GetType(), "OnRenderImage", 2);
                    if (m == null || !Running(effect)) continue;
                    // The source passed in is a newly made screen-sized RenderTexture, not the
                    // image the camera rendered, which is what Unity passes.
                    try { m.Invoke(effect, new object[] { new RenderTexture(Screen.width, Screen.height, 24), camera.targetTexture }); }
                    catch (TargetInvocationException e) { LogException(e.InnerException); }
                }
        }

        static void SendStarts()
        {
            foreach (Behaviour b in LiveBehaviours())
                if (b is MonoBehaviour && b.m_awoken && !b.m_started && b.isActiveAndEnabled)
                {
                    b.m_started = true;
                    Call(b, "Start", null, false);
                }
        }

        static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || c.m_destroyed || !c.gameObject.activeInHierarchy) return;
            if (!b.m_awoken) { b.m_awoken = true; Call(b, "Awake", null, false); }
            if (b.enabled && !b.m_onEnableSent && !b.m_destroyed) { b.m_onEnableSent = true; Call(b, "OnEnable", null, false); }
        }

        static void FlushDeferred()
        {
            while (s_deferred.Count > 0)
            {
                Component[] list = s_deferred.ToArray();
                s_deferred.Clear();
                foreach (Component c in list) Awaken(c);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.m_isAsset) return;
            if (s_deferDepth > 0) s_deferred.Add(c);
            else Awaken(c);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (go.m_isAsset) return;
            if (s_deferDepth > 0) { if (nowActive) s_deferred.AddRange(go.GetComponentsInChildren<Component>(true)); return; }
            Walk(go, true, nowActive);
        }

        static void Walk(GameObject go, bool root, bool nowActive)
        {
            if (!root && !go.m_activeSelf) return;
            foreach (Component c in go.m_components.ToArray())
            {
                if (nowActive) Awaken(c);
                else if (c is Behaviour b && b.m_onEnableSent)
                {
                    b.m_onEnableSent = false;
                    Call(b, "OnDisable", null, false);
                    if (b is MonoBehaviour mb) StopCoroutines(mb, x => true);
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray()) Walk(child.gameObject, false, nowActive);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || b.gameObject.m_isAsset || s_deferDepth > 0 || !b.m_awoken || !b.gameObject.activeInHierarchy) return;
            if (b.enabled && !b.m_onEnableSent) { b.m_onEnableSent = true; Call(b, "OnEnable", null, false); }
            else if (!b.enabled && b.m_onEnableSent) { b.m_onEnableSent = false; Call(b, "OnDisable", null, false); }
        }

        // ----- destruction -----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroys.Add(new KeyValuePair<Object, float>(obj, delay <= 0 ? -1f : Time.time + delay));
        }

        static void RunDestroys()
        {
            var due = s_destroys.Where(d => d.Value <= Time.time).ToArray();
            foreach (var d in due) s_destroys.Remove(d);
            foreach (var d in due) if (d.Key) DestroyNow(d.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.m_destroyed = true;
                go.transform.m_destroyed = true;
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                s_objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b)
                {
                    if (b.m_onEnableSent) { b.m_onEnableSent = false; Call(b, "OnDisable", null, false); }
                    if (b.m_awoken) Call(b, "OnDestroy", null, false);
                    if (b is MonoBehaviour mb) { StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
                }
                c.m_destroyed = true;
                c.gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        // ----- coroutines and Invoke -----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Coroutine co = new Coroutine { m_owner = owner, m_root = routine, m_methodName = name };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == (object)owner && which(c)).ToArray()) Finish(co);
        }

        static void Finish(Coroutine co) { co.m_done = true; s_coroutines.Remove(co); }

        static void Advance(Coroutine co)
        {
            co.m_lastFrame = Time.frameCount;
            while (true)
            {
                if (co.m_stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { LogException(e); Finish(co); return; }
                if (co.m_done) return;
                if (!moved) { co.m_stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { co.m_stack.Push(nested); continue; }
                co.m_waitFor = current;
                if (current is WaitForSeconds w) co.m_resumeAt = Time.time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            object w = co.m_waitFor;
            if (w is WaitForSeconds) return Time.time >= co.m_resumeAt;
            if (w is Coroutine other) return other.m_done;
            if (w is AsyncOperation op) return op.isDone;
            return co.m_lastFrame != Time.frameCount || w is WaitForEndOfFrame || w is WaitForFixedUpdate;
        }

        static void RunCoroutines(Func<object, bool> phase)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done || !phase(co.m_waitFor)) continue;
                if (!co.m_owner || !co.m_owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co)) Advance(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(i) || i.due > Time.time) continue;
                if (!i.owner) { s_invokes.Remove(i); continue; }
                if (i.repeat > 0) i.due += i.repeat; else s_invokes.Remove(i);
                // If the owner has no method of this name, Call returns false and the entry is
                // simply dropped with nothing logged. Unity logs an error that the invoked method
                // could not be called.
                Call(i.owner, i.method, null, false);
            }
        }

        // ----- scenes and resources -----

        internal static AsyncOperation LoadScene(string name, bool additive, bool async)
        {
            AsyncOperation op = new AsyncOperation(name, additive);
            if (async) s_loads.Add(op);
            else Activate(op);
            return op;
        }

        static void UpdateLoads()
        {
            foreach (AsyncOperation op in s_loads.ToArray())
            {
                // Progress rises by a fixed 0.3 each frame and is capped at 0.9, whatever work the
                // load involves, whereas Unity reports the real loading progress.
                op.m_progress = Mathf.Min(0.9f, op.m_progress + 0.3f);
                if (op.m_progress >= 0.9f && op.allowSceneActivation) { s_loads.Remove(op); Activate(op); }
            }
        }

        static void Activate(AsyncOperation op)
        {
            if (!op.m_additive)
                foreach (GameObject go in LiveObjects()) if (go.transform.parent == null && !go.m_persistent) DestroyNow(go);
            Action build;
            if (op.m_sceneName != null)
            {
                // A scene name with no registered builder still clears the old scene, counts as
                // loaded and gives only a warning. Unity instead logs an error and loads nothing.
                if (s_scenes.TryGetValue(op.m_sceneName, out build))
                {
                    int previous = CurrentSceneId;
                    CurrentSceneId = ++s_sceneCounter;
                    try { Build(build); }
                    catch (Exception e) { LogException(e); }
                    finally { CurrentSceneId = previous; }
                }
                else Debug.LogWarning("Scene '" + op.m_sceneName + "' is not registered: loaded as an empty scene");
                Application.loadedLevelName = op.m_sceneName;
            }
            op.m_progress = 1f;
            op.m_isDone = true;
        }

        internal static Object LoadResource(string path, Type type)
        {
            Object loaded;
            if (s_loadedResources.TryGetValue(path, out loaded) && loaded) return type.IsInstanceOfType(loaded) ? loaded : null;
            Func<Object> build;
            if (s_resources.TryGetValue(path, out build)) loaded = Asset(build);
            else
            {
                string dir = System.IO.Path.GetDirectoryName(System.IO.Path.Combine(ResourcesPath, path));
                string file = System.IO.Path.GetFileName(path);
                string found = System.IO.Directory.Exists(dir)
                    ? System.IO.Directory.GetFiles(dir, file + ".*").OrderBy(f => f).FirstOrDefault() : null;
                if (found == null) return null;
                // Whatever its extension, the first matching file becomes a TextAsset holding its
                // text. Unity imports textures, audio and other assets as their own types.
                loaded = new TextAsset(System.IO.File.ReadAllText(found)) { name = file };
            }
            s_loadedResources[path] = loaded;
            return type.IsInstanceOfType(loaded) ? loaded : null;
        }
    }
}
