// Stand-in for the Unity engine's frame (not the engine itself): the order of a frame's messages,
// coroutines, end-of-frame destroys, time, input set by the host, logging, GUI labels and
// Resources, written from the calls in src/, stubs/ and the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float resumeAt)> coroutines = new List<(MonoBehaviour, IEnumerator, float)>();

        internal static IEnumerable<GameObject> Live() => GameObject.all.Where(g => g.InScene && g.activeInHierarchy).ToList();

        /// <summary>
        /// One frame: Start for new scripts, FixedUpdate, a physics step and its messages, Update, the
        /// coroutines, OnGUI, then the destroys.
        /// </summary>
        public static void RunFrame()
        {
            foreach (var root in Live().Where(g => g.transform.parent == null)) root.Wake();
            foreach (var behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            Broadcast("FixedUpdate");
            Physics.Step();
            Broadcast("Update");
            foreach (var c in coroutines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy)
                    coroutines.Remove(c);
                else if (Time.time >= c.resumeAt)
                {
                    coroutines.Remove(c);
                    Resume(c.owner, c.routine);
                }
            }
            GUILayout.labels.Clear();
            Broadcast("OnGUI");
            foreach (var g in destroyQueue.Where(g => !g.destroyed).ToList())
            {
                var hierarchy = g.Hierarchy(true).ToList();
                foreach (var behaviour in hierarchy.SelectMany(h => h.components.OfType<MonoBehaviour>()).Where(b => b.awoken))
                    behaviour.Call("OnDestroy");
                hierarchy.ForEach(h => h.destroyed = true);
                GameObject.all.RemoveAll(h => h.destroyed);
                g.transform.parent?.children.Remove(g.transform);
            }
            destroyQueue.Clear();
            Time.time += Time.deltaTime;
        }

        static List<MonoBehaviour> Behaviours() => Live().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        /// <summary>Sends a message to every started, enabled script of the active scene.</summary>
        internal static void Broadcast(string message)
        {
            foreach (var behaviour in Behaviours().Where(b => b.started)) behaviour.Call(message);
        }

        /// <summary>Runs a coroutine to its next yield; it starts this way too.</summary>
        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            try
            {
                if (!routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return;
            }
            var wait = routine.Current as WaitForSeconds;
            // Without a wait the routine goes on in the next frame.
            coroutines.Add((owner, routine, Time.time + (wait == null ? Time.deltaTime / 2 : wait.seconds)));
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        LeftArrow, RightArrow, UpArrow, Escape
    }

    /// <summary>The keys and buttons held in this frame, set by the host; those pressed in it are down.</summary>
    public static class Input
    {
        static ICollection<string> held = new string[0];
        static bool firstFrame;

        public static void SetFrame(ICollection<string> keysHeld, bool pressedInThisFrame)
        {
            held = keysHeld;
            firstFrame = pressedInThisFrame;
        }

        public static bool GetKeyDown(KeyCode key) => GetButtonDown(key.ToString());
        public static bool GetButton(string buttonName) => held.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => firstFrame && held.Contains(buttonName);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static bool quitting { get; private set; }
        public static void Quit() => quitting = true;
    }

    /// <summary>Labels are collected each frame for the host to print.</summary>
    public static class GUILayout
    {
        public static readonly List<string> labels = new List<string>();
        public static void Label(string text) => labels.Add(text);
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>Takes the object out of the scene as a prefab; under a name, Load finds it.</summary>
        public static void AddPrefab(string path, GameObject prefab)
        {
            prefab.prefab = true;
            if (path != null) prefabs[path] = prefab;
        }

        public static Object Load(string path) => prefabs[path];
    }
}
