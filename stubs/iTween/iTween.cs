// Small replacement for iTween (not iTween itself), written from the calls in src/: Hash, ScaleTo and
// RotateTo tween a target's local scale or local rotation over "time" (one second when not given) or
// at "speed", easing linear or easeInOutExpo, once or back and forth without end (pingPong), and send
// "oncomplete" to "oncompletetarget", else to the target, when a tween ends. A new tween of the same
// kind replaces the running one, unless it is the same.
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear, easeInOutExpo
    }

    public enum LoopType
    {
        none, pingPong
    }

    bool rotates, pingPong;
    Vector3 from, to;
    float duration, elapsed;
    string easeType, onComplete;
    Hashtable args;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, args, false);

    public static void RotateTo(GameObject target, Hashtable args) => Launch(target, args, true);

    static void Launch(GameObject target, Hashtable args, bool rotates)
    {
        var tween = target.GetComponents<iTween>().FirstOrDefault(t => t.rotates == rotates) ?? target.AddComponent<iTween>();
        // The same tween asked for again while it runs, as from an Update, goes on as it is.
        if (tween.enabled && tween.args != null && tween.args.Count == args.Count && args.Keys.Cast<object>().All(k => Equals(args[k], tween.args[k])))
            return;
        tween.args = args;
        var local = target.transform;
        tween.rotates = rotates;
        tween.from = rotates ? local.localEulerAngles : local.localScale;
        tween.to = new Vector3(Axis(args, "x", tween.from.x, rotates), Axis(args, "y", tween.from.y, rotates), Axis(args, "z", tween.from.z, rotates));
        tween.duration = args.ContainsKey("speed") ? Vector3.Distance(tween.from, tween.to) / (float)args["speed"] : args.ContainsKey("time") ? (float)args["time"] : 1;
        tween.elapsed = 0;
        tween.easeType = args["easeType"]?.ToString();
        tween.pingPong = args["looptype"]?.ToString() == "pingPong";
        tween.onComplete = args["oncomplete"] as string;
        tween.enabled = true;
    }

    /// <summary>An angle goes the shorter way round.</summary>
    static float Axis(Hashtable args, string axis, float current, bool angle)
    {
        if (!args.ContainsKey(axis)) return current;
        var target = (float)args[axis];
        return angle ? current + Mathf.DeltaAngle(current, target) : target;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float p = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
        float eased = easeType != "easeInOutExpo" || p == 1 ? p
            : p < 0.5f ? Mathf.Pow(2, 20 * p - 10) / 2 : 1 - Mathf.Pow(2, 10 - 20 * p) / 2;
        var value = Vector3.Lerp(from, to, eased);
        if (rotates) transform.localEulerAngles = value;
        else transform.localScale = value;
        if (p < 1) return;
        if (pingPong)
        {
            (from, to) = (to, from);
            elapsed = 0;
            return;
        }
        enabled = false;
        if (onComplete != null) (args["oncompletetarget"] as GameObject ?? gameObject).SendMessage(onComplete);
    }
}
