// Replacement for the iTween library, written from its callers in this game: a tween waits its
// "delay", then carries the named axes ("x", "y", "z"; local where "islocal" is true) from their
// present values to the targets over "time" seconds in a straight line, and ends on the targets.
// When a tween begins it replaces the one of the same kind that runs on the same object.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour {
    public enum EaseType { easeOutElastic }

    class Tween {
        public string kind;
        public Hashtable args;
        public float elapsed;
        public bool running;
        public Vector3 from;
    }

    readonly List<Tween> tweens = new List<Tween>();

    public static Hashtable Hash(params object[] args) {
        var hash = new Hashtable();
        for (int i = 0; i < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Add(target, "move", args); }
    public static void RotateTo(GameObject target, Hashtable args) { Add(target, "rotate", args); }

    public static void ScaleTo(GameObject target, Vector3 scale, float time) {
        Add(target, "scale", Hash("x", scale.x, "y", scale.y, "z", scale.z, "time", time));
    }

    // The engine stand-in draws nothing and has no colours, so there is nothing to fade.
    public static void ColorTo(GameObject target, Hashtable args) { }

    public static void Stop(GameObject target) {
        iTween tween = target.GetComponent<iTween>();
        if (tween != null) tween.tweens.Clear();
    }

    static void Add(GameObject target, string kind, Hashtable args) {
        iTween tween = target.GetComponent<iTween>() ?? target.AddComponent<iTween>();
        tween.tweens.Add(new Tween { kind = kind, args = args });
    }

    static float Arg(Tween tween, string key) {
        return tween.args.ContainsKey(key) ? Convert.ToSingle(tween.args[key]) : 0f;
    }

    Vector3 Value(Tween tween) {
        if (tween.kind == "rotate") return transform.eulerAngles;
        if (tween.kind == "scale") return transform.localScale;
        return true.Equals(tween.args["islocal"]) ? transform.localPosition : transform.position;
    }

    void Update() {
        foreach (Tween tween in tweens.ToArray()) {
            tween.elapsed += Time.deltaTime;
            float delay = Arg(tween, "delay"), time = Arg(tween, "time");
            if (tween.elapsed < delay) continue;
            if (!tween.running) {
                tweens.RemoveAll(other => other.running && other.kind == tween.kind);
                tween.running = true;
                tween.from = Value(tween);
            }
            float part = time > 0f ? Math.Min(1f, (tween.elapsed - delay) / time) : 1f;
            Vector3 value = Value(tween);
            string[] axes = { "x", "y", "z" };
            for (int i = 0; i < 3; i++)
                if (tween.args.ContainsKey(axes[i])) value[i] = tween.from[i] + (Arg(tween, axes[i]) - tween.from[i]) * part;
            if (tween.kind == "rotate") transform.eulerAngles = value;
            else if (tween.kind == "scale") transform.localScale = value;
            else if (true.Equals(tween.args["islocal"])) transform.localPosition = value;
            else transform.position = value;
            if (part >= 1f) tweens.Remove(tween);
        }
    }
}
