// Stand-in for DOTween (DG.Tweening): the shortcut tweens that src calls move their value over the duration on the
// engine's frame loop, then call OnComplete (own code, written from the callers in src/).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal float duration, elapsed;
        internal Action<float> apply;
        internal Func<bool> alive;
        internal TweenCallback onComplete;
        public bool IsPlaying() { return DOTween.tweens.Contains(this); }
    }
    public class Tweener : Tween { }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static Core.DOTweenComponent runner;
        internal static Tweener Add(Func<bool> alive, float duration, Action<float> apply)
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Core.DOTweenComponent>();
                StandIn.PendingWork.Add(() => tweens.Count > 0);
            }
            var t = new Tweener { duration = duration, apply = apply, alive = alive };
            tweens.Add(t);
            return t;
        }
        internal static void Update(float dt)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.alive()) { tweens.Remove(t); continue; }
                t.elapsed += dt;
                float k = t.duration <= 0 ? 1 : Mathf.Clamp01(t.elapsed / t.duration);
                // Every tween eases with 1-(1-k)², the out-quad curve that is also DOTween's
                // default ease. Unlike the library, the stub has no SetEase, so no other curve can
                // be chosen.
                t.apply(1 - (1 - k) * (1 - k));
                if (k < 1) continue;
                tweens.Remove(t);
                if (t.onComplete != null)
                {
                    try { t.onComplete(); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static float Snap(float v, bool snapping) { return snapping ? Mathf.Round(v) : v; }
        static Vector2 Snap(Vector2 v, bool snapping) { return snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v; }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var from = target.anchoredPosition;
            return DOTween.Add(() => target != null, duration, k => target.anchoredPosition = Snap(Vector2.Lerp(from, endValue, k), snapping));
        }
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            var from = target.anchoredPosition.x;
            return DOTween.Add(() => target != null, duration, k => target.anchoredPosition = new Vector2(Snap(Mathf.Lerp(from, endValue, k), snapping), target.anchoredPosition.y));
        }
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            var from = target.anchoredPosition.y;
            return DOTween.Add(() => target != null, duration, k => target.anchoredPosition = new Vector2(target.anchoredPosition.x, Snap(Mathf.Lerp(from, endValue, k), snapping)));
        }
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var from = target.sizeDelta;
            return DOTween.Add(() => target != null, duration, k => target.sizeDelta = Snap(Vector2.Lerp(from, endValue, k), snapping));
        }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var from = target.localPosition.x;
            return DOTween.Add(() => target != null, duration, k => { var p = target.localPosition; p.x = Snap(Mathf.Lerp(from, endValue, k), snapping); target.localPosition = p; });
        }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var from = target.localPosition.y;
            return DOTween.Add(() => target != null, duration, k => { var p = target.localPosition; p.y = Snap(Mathf.Lerp(from, endValue, k), snapping); target.localPosition = p; });
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>Moves the tweens once a frame.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }
    }
}
