// Stand-in for the DOTween plug-in (DG.Tweening). Not DOTween's code: the few tweens the game
// calls, moving their value over time on the engine's frame loop, with delay, kill and completion.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal Component target;
        internal float delay, duration, elapsed;
        internal Action begin;
        internal Action<float> apply;
        internal TweenCallback onComplete;
        internal bool begun;
    }

    public class Tweener : Tween { }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The complete argument is ignored in this stub: the target's tweens are dropped where
        /// they stand, without reaching their end value or running OnComplete, unlike DOTween,
        /// where DOKill(true) completes them before killing them.
        /// </summary>
        public static int DOKill(this Component target, bool complete = false) => TweenRunner.Tweens.RemoveAll(t => t.target == target);

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            var from = target.color;
            return TweenRunner.Add(target, duration, () => from = target.color, t => target.color = Color.Lerp(from, endValue, t));
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            var from = target.anchoredPosition.y;
            return TweenRunner.Add(target, duration, () => from = target.anchoredPosition.y,
                t => target.anchoredPosition = new Vector2(target.anchoredPosition.x, from + (endValue - from) * t));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T tween, float delay) where T : Tween { tween.delay = delay; return tween; }
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween { tween.onComplete = action; return tween; }
    }

    /// <summary>Runs the tweens every frame, from an object kept across scenes.</summary>
    class TweenRunner : MonoBehaviour
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();
        static TweenRunner _instance;

        internal static Tweener Add(Component target, float duration, Action begin, Action<float> apply)
        {
            if (_instance == null)
            {
                Tweens.Clear();
                _instance = new GameObject("[DOTween]").AddComponent<TweenRunner>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            var tween = new Tweener { target = target, duration = duration, begin = begin, apply = apply };
            Tweens.Add(tween);
            return tween;
        }

        void Update()
        {
            foreach (var tween in Tweens.ToList())
            {
                if (!Tweens.Contains(tween)) continue;
                if (tween.target == null) { Tweens.Remove(tween); continue; }
                tween.elapsed += Time.deltaTime;
                if (tween.elapsed < tween.delay) continue;
                if (!tween.begun) { tween.begun = true; tween.begin(); }
                // Progress runs linearly with time in this stub, while DOTween eases a tween with
                // OutQuad unless another ease is set.
                var t = tween.duration <= 0 ? 1 : Mathf.Min(1, (tween.elapsed - tween.delay) / tween.duration);
                tween.apply(t);
                if (t < 1) continue;
                Tweens.Remove(tween);
                tween.onComplete?.Invoke();
            }
        }
    }
}
