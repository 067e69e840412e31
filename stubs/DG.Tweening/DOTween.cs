// Replaces the DOTween library (not the library itself): a small tween engine written from the
// game's calls. Each tween moves its value from where it starts to the end value over its
// duration, shaped by its ease, on the engine stand-in's frames, then runs its callback once.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InSine, InOutSine, OutQuad, InOutQuad, InCubic, InOutCubic, OutQuart, OutBack, OutBounce }

    public enum LoopType { Restart, Yoyo }

    public class Tween
    {
        public TweenCallback onComplete;
        internal Object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool killed, backwards;
        // Takes the eased share of the way, 0 at the start value and 1 at the end value.
        internal Action<float> apply;

        /// <summary>Moves the tween on by deltaTime; true once it is over.</summary>
        internal bool Advance(float deltaTime)
        {
            // A tween whose target has been destroyed stops without an error.
            if (killed || (!ReferenceEquals(target, null) && target == null)) return true;
            elapsed += deltaTime;
            float share = duration <= 0 ? 1 : Math.Min(elapsed / duration, 1);
            Goto(share);
            if (share < 1) return false;
            if (loops < 0 || --loops > 0)
            {
                elapsed = 0;
                backwards = loopType == LoopType.Yoyo && !backwards;
                return false;
            }
            onComplete?.Invoke();
            return true;
        }

        internal void Goto(float share) => apply(Eased(backwards ? 1 - share : share));

        float Eased(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.InOutSine: return (1 - (float)Math.Cos(Math.PI * t)) / 2;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(2 - 2 * t, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(2 - 2 * t, 3) / 2;
                case Ease.OutQuart: return 1 - (float)Math.Pow(1 - t, 4);
                case Ease.OutBack: return 1 + 2.70158f * (float)Math.Pow(t - 1, 3) + 1.70158f * (float)Math.Pow(t - 1, 2);
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
                    if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
                    return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public class Tweener : Tween { }

    /// <summary>Plays its appended tweens one after another, with intervals between them.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> parts = new List<(float, Tween)>();

        internal Sequence()
        {
            ease = Ease.Linear;
            apply = share =>
            {
                foreach (var (at, tween) in parts)
                    if (share * duration >= at)
                        tween.Goto(tween.duration <= 0 ? 1 : Math.Min(1, (share * duration - at) / tween.duration));
            };
        }

        public Sequence Append(Tween tween)
        {
            DOTween.tweens.Remove(tween);
            parts.Add((duration, tween));
            duration += tween.duration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween { tween.ease = ease; return tween; }
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween { tween.onComplete = action; return tween; }
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween { tween.loops = loops; tween.loopType = loopType; return tween; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween tween) => tween.killed = true;
    }

    public static class DOTween
    {
        internal static List<Tween> tweens = new List<Tween>();
        static TweenRunner runner;

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills the tweens whose target is that object; returns how many.</summary>
        public static int Kill(object target)
        {
            int killed = 0;
            foreach (var tween in tweens)
                if (!tween.killed && ReferenceEquals(tween.target, target)) { tween.killed = true; killed++; }
            return killed;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                tweens.Clear();
                runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Update(float deltaTime)
        {
            foreach (var tween in tweens.ToArray())
                if (tween.Advance(deltaTime)) tweens.Remove(tween);
        }
    }

    public sealed class TweenRunner : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }

    public static class ShortcutExtensions
    {
        static Tweener To(Object target, float duration, Action<float> apply) =>
            DOTween.Add(new Tweener { target = target, duration = duration, apply = apply });

        static float Between(float from, float to, float share) => from + (to - from) * share;

        // A swing that dies away, so a punch or a shake ends where it started.
        static Vector3 Swing(Vector3 amplitude, float share, int vibrato) =>
            amplitude * ((float)Math.Sin(share * Math.PI * vibrato) * (1 - share));

        public static Tweener DOMove(this Transform t, Vector3 end, float duration)
        {
            var from = t.position;
            return To(t, duration, s => t.position = Vector3.LerpUnclamped(from, end, s));
        }

        public static Tweener DOMoveY(this Transform t, float end, float duration)
        {
            float from = t.position.y;
            return To(t, duration, s => { var p = t.position; p.y = Between(from, end, s); t.position = p; });
        }

        public static Tweener DOLocalMoveY(this Transform t, float end, float duration)
        {
            float from = t.localPosition.y;
            return To(t, duration, s => t.localPosition.y = Between(from, end, s));
        }

        public static Tweener DORotateQuaternion(this Transform t, Quaternion end, float duration)
        {
            var from = t.rotation;
            return To(t, duration, s => t.rotation = Quaternion.LerpUnclamped(from, end, s));
        }

        /// <summary>
        /// The elasticity argument is ignored, and the punch is a fixed sine swing that dies away.
        /// DOTween uses elasticity to set how far the punch swings back.
        /// </summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var from = t.localScale;
            return To(t, duration, s => t.localScale = from + Swing(punch, s, vibrato));
        }

        /// <summary>
        /// The shake is a fixed sine swing with 10 swings, unlike DOTween, whose scale shake moves
        /// in random directions.
        /// </summary>
        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1f)
        {
            var from = t.localScale;
            return To(t, duration, s => t.localScale = from + Swing(Vector3.one * strength, s, 10));
        }

        /// <summary>
        /// The randomness, snapping and fadeOut arguments are ignored, and the shake is the same
        /// swing on x and y each time. DOTween shakes in random directions and honours these
        /// arguments.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var from = t.position;
            return To(t, duration, s => t.position = from + Swing(new Vector3(strength, strength, 0), s, vibrato));
        }

        public static int DOKill(this Component target) => DOTween.Kill(target);

        public static Tweener DOFillAmount(this Image image, float end, float duration)
        {
            float from = image.fillAmount;
            return To(image, duration, s => image.fillAmount = Between(from, end, s));
        }

        public static Tweener DOFade(this Image image, float end, float duration)
        {
            float from = image.color.a;
            return To(image, duration, s => image.color.a = Between(from, end, s));
        }

        public static Tweener DOFade(this CanvasGroup group, float end, float duration)
        {
            float from = group.alpha;
            return To(group, duration, s => group.alpha = Between(from, end, s));
        }
    }
}
