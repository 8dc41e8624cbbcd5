// Stand-in for the iTween plug-in. Not iTween's code: each tween is a component on its target
// that moves, turns or fades it over "time" (linearly, whatever the ease type) on the engine's
// frame loop, then sends "oncomplete" to "oncompletetarget" (default: the target) with
// "oncompleteparams". A new tween of the same kind on a target replaces the running one. A tween
// started with a name (the camera's jolt, the spotlights' show and hide) is printed as it starts.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutBack, easeOutElastic }

    string _kind, _tweenName;
    float _time, _elapsed;
    Hashtable _args;
    Action _begin;
    Action<float> _apply;
    bool _begun;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (var i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        var t = target.transform;
        var from = Vector3.zero;
        var amount = (Vector3)args["amount"];
        Print(target, args, "moves by " + amount);
        Launch(target, "move", args, () => from = t.position, k => t.position = from + amount * k);
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        var t = target.transform;
        var from = Vector3.zero;
        var to = (Vector3)args["position"];
        Print(target, args, "moves to " + to);
        Launch(target, "move", args, () => from = t.position, k => t.position = Vector3.Lerp(from, to, k));
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        var t = target.transform;
        float from = 0, turn = 0;
        Print(target, args, "turns to " + Number(args, "z", 0));
        Launch(target, "rotate", args, () =>
        {
            from = t.localEulerAngles.z;
            turn = ((Number(args, "z", 0) - from) % 360 + 540) % 360 - 180;
        }, k => t.localEulerAngles = new Vector3(0, 0, from + turn * k));
    }

    /// <summary>The amount is in whole turns.</summary>
    public static void RotateBy(GameObject target, Hashtable args)
    {
        var t = target.transform;
        float from = 0, turn = Number(args, "z", 0) * 360;
        Launch(target, "rotate", args, () => from = t.localEulerAngles.z, k => t.localEulerAngles = new Vector3(0, 0, from + turn * k));
    }

    /// <summary>Fades the alpha of the sprites on the target and its children.</summary>
    public static void FadeTo(GameObject target, Hashtable args)
    {
        var renderers = target.GetComponentsInChildren<SpriteRenderer>();
        var from = new float[renderers.Length];
        var to = Number(args, "alpha", 0);
        Print(target, args, "fades to " + to);
        Launch(target, "fade", args, () => { for (var i = 0; i < renderers.Length; i++) from[i] = renderers[i].color.a; },
            k =>
            {
                for (var i = 0; i < renderers.Length; i++)
                {
                    var c = renderers[i].color;
                    renderers[i].color = new Color(c.r, c.g, c.b, from[i] + (to - from[i]) * k);
                }
            });
    }

    public static void StopByName(GameObject target, string name)
    {
        foreach (var tween in target.GetComponents<iTween>().Where(t => t._tweenName == name))
            tween.gameObject.RemoveComponentNow(tween);
    }

    static void Print(GameObject target, Hashtable args, string what)
    {
        if (args["name"] != null) Console.WriteLine($"[tween] {target.name} {what}");
    }

    static float Number(Hashtable args, string key, float fallback) => args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;

    static void Launch(GameObject target, string kind, Hashtable args, Action begin, Action<float> apply)
    {
        foreach (var running in target.GetComponents<iTween>().Where(t => t._kind == kind)) target.RemoveComponentNow(running);
        var tween = target.AddComponent<iTween>();
        tween._kind = kind;
        tween._tweenName = args["name"] as string;
        tween._time = Number(args, "time", 1);
        tween._args = args;
        tween._begin = begin;
        tween._apply = apply;
    }

    void Update()
    {
        if (!_begun) { _begun = true; _begin(); }
        _elapsed += Time.deltaTime;
        var k = _time <= 0 ? 1 : Mathf.Min(1, _elapsed / _time);
        _apply(k);
        if (k < 1) return;
        gameObject.RemoveComponentNow(this);
        if (_args["oncomplete"] is string method)
            ((_args["oncompletetarget"] as GameObject) ?? gameObject).SendMessage(method, _args["oncompleteparams"]);
    }
}
