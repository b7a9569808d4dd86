// Stand-in for the DOTween animation library (DG.Tweening, DG.Tweening.Core, DG.Tweening.Plugins.Options).
// Headless, nothing animates: a tween sets its end value at once and completes on the next
// StandInPlayerLoop.Tick, running its OnComplete callback; WaitForCompletion ends then. Kill before that
// skips the callback (Kill(true) completes first), as DOTween does. Only what the view uses.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions
    {
    }

    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly Action<T2> _setter;

        internal TweenerCore(object target, Action<T2> setter, T2 endValue)
        {
            this.target = target;
            _setter = setter;
            _setter(endValue);
        }

        public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false)
        {
            if (newEndValue is T2 value)
            {
                _setter(value);
            }
            return this;
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InCubic,
        OutCubic
    }

    public enum LoopType
    {
        Yoyo
    }

    public enum RotateMode
    {
        Fast
    }

    public abstract class Tween
    {
        internal object target;
        internal TweenCallback onComplete;
        internal bool completed;
        internal bool killed;

        protected Tween()
        {
            DOTween.Register(this);
        }

        internal void Complete()
        {
            if (completed || killed)
            {
                return;
            }
            completed = true;
            DOTween.Active.Remove(this);
            onComplete?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
        public abstract Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false);
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> tweens = new List<Tween>();
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new List<Tween>();
        private static bool _hooked;

        internal static void Register(Tween tween)
        {
            Active.Add(tween);
            if (!_hooked)
            {
                _hooked = true;
                StandInPlayerLoop.FrameHooks.Add(CompleteAll);
            }
        }

        private static void CompleteAll()
        {
            foreach (var tween in Active.ToList())
            {
                tween.Complete();
            }
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static TweenerCore<T, T, TOptions> To<T, TOptions>(object target, Action<T> setter, T endValue) where TOptions : struct
        {
            return new TweenerCore<T, T, TOptions>(target, setter, endValue);
        }

        internal static void KillTarget(object target, bool complete)
        {
            foreach (var tween in Active.Where(t => ReferenceEquals(t.target, target)).ToList())
            {
                tween.Kill(complete);
            }
        }
    }

    /// <summary>A yield that ends when the tween has completed or been killed.</summary>
    public sealed class WaitForCompletion : CustomYieldInstruction
    {
        private readonly Tween _tween;

        internal WaitForCompletion(Tween tween)
        {
            _tween = tween;
        }

        public override bool keepWaiting
        {
            get { return !_tween.completed && !_tween.killed; }
        }
    }

    public static class TweenExtensions
    {
        public static bool IsPlaying(this Tween t)
        {
            return !t.completed && !t.killed;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete)
            {
                t.Complete();
            }
            t.killed = true;
            DOTween.Active.Remove(t);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }

        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitForCompletion(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            // Only collects the tween, so each appended tween and the sequence itself complete
            // together at the next tick. DOTween instead plays appended tweens one after another,
            // which means a sequence's OnComplete here runs in the same tick as theirs.
            s.tweens.Add(t);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            // The delay is ignored, and the end value is already set when the tween is made.
            // DOTween keeps the start value until the delay has passed.
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // The ease is ignored. In DOTween the ease only shapes the values in between, so the
            // end value is the same either way.
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            // Loops and loop type are ignored, so the tween still completes on the next tick. In
            // DOTween a tween with infinite loops (-1) never completes and never calls OnComplete,
            // and a Yoyo with an even count ends back at its start value.
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To<Vector3, VectorOptions>(target, v => target.position = v, endValue);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To<Vector3, VectorOptions>(target, v => target.localPosition = v, endValue);
        }

        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            return DOTween.To<Vector3, VectorOptions>(target, v => target.localPosition = v, target.localPosition + byValue);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.To<Quaternion, QuaternionOptions>(target, q => target.rotation = q, Quaternion.Euler(endValue));
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.To<Quaternion, QuaternionOptions>(target, q => target.localRotation = q, Quaternion.Euler(endValue));
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return DOTween.To<Quaternion, NoOptions>(target, q => target.rotation = q, endValue);
        }

        public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.To<Quaternion, NoOptions>(target, q => target.rotation = q, target.rotation * Quaternion.Euler(byValue));
        }

        public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.To<Quaternion, NoOptions>(target, q => target.localRotation = q, target.localRotation * Quaternion.Euler(byValue));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To<Vector3, VectorOptions>(target, v => target.localScale = v, endValue);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, Vector3.one * endValue, duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            Vector3 s = target.localScale;
            return DOScale(target, new Vector3(endValue, s.y, s.z), duration);
        }

        /// <summary>A punch ends where it started.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return DOTween.To<Vector3, VectorOptions>(target, v => target.localPosition = v, target.localPosition);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            // Sets the scale the target already has, so the tween only waits one tick. DOTween's
            // punch also ends at the start scale, but only after shaking for the duration.
            return DOTween.To<Vector3, VectorOptions>(target, v => target.localScale = v, target.localScale);
        }

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return DOTween.To<float, FloatOptions>(target, f => target.fieldOfView = f, endValue);
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return DOTween.To<Color, ColorOptions>(target, c => target.color = c, endValue);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            Color c0 = target.color;
            c0.a = endValue;
            return DOTween.To<Color, ColorOptions>(target, c => target.color = c, c0);
        }

        public static Tweener DOFade(this Material target, float endValue, string property, float duration)
        {
            Color c0 = target.GetColor(property);
            c0.a = endValue;
            return DOTween.To<Color, ColorOptions>(target, c => target.SetColor(property, c), c0);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            int count = DOTween.Active.Count;
            DOTween.KillTarget(target, complete);
            foreach (var related in new object[] { target.transform, target.gameObject })
            {
                if (!ReferenceEquals(related, target))
                {
                    DOTween.KillTarget(related, complete);
                }
            }
            return count - DOTween.Active.Count;
        }

        public static int DOKill(this Material target, bool complete = false)
        {
            int count = DOTween.Active.Count;
            DOTween.KillTarget(target, complete);
            return count - DOTween.Active.Count;
        }
    }

    public static class ShortcutExtensions43
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return DOTween.To<Color, ColorOptions>(target, c => target.color = c, endValue);
        }
    }

    public static class ShortcutExtensions46
    {
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.To<Vector2, VectorOptions>(target, v => target.anchoredPosition = v, endValue);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.To<Vector2, VectorOptions>(target, v => target.sizeDelta = v, endValue);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.To<Color, ColorOptions>(target, c => target.color = c, endValue);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return DOTween.To<Color, ColorOptions>(target, c => target.color = c, endValue);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            Color c0 = target.color;
            c0.a = endValue;
            return DOTween.To<Color, ColorOptions>(target, c => target.color = c, c0);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return DOFade((Graphic)target, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.To<float, FloatOptions>(target, f => target.alpha = f, endValue);
        }

        public static Tweener DOMinSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.To<Vector2, VectorOptions>(target, v => { target.minWidth = v.x; target.minHeight = v.y; }, endValue);
        }

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.To<Vector2, VectorOptions>(target, v => { target.preferredWidth = v.x; target.preferredHeight = v.y; }, endValue);
        }
    }

    public static class ShortcutExtensionsTMPText
    {
        public static Tweener DOColor(this TMP_Text target, Color endValue, float duration)
        {
            return DOTween.To<Color, ColorOptions>(target, c => target.color = c, endValue);
        }

        public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
        {
            Color c0 = target.color;
            c0.a = endValue;
            return DOTween.To<Color, ColorOptions>(target, c => target.color = c, c0);
        }
    }
}
