// Stand-in for DOTween (DG.Tweening): tweens and sequences advanced by the frame loop (StandIn.Engine.AfterUpdate, Time.deltaTime).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { InQuad, OutQuad }

    public enum LoopType { Restart, Yoyo }

    public static class DOTween
    {
        static readonly List<Tween> Active = new List<Tween>();

        static DOTween()
        {
            StandIn.Engine.AfterUpdate += Tick;
            StandIn.Engine.Resetting += Active.Clear;
        }

        public static Sequence Sequence() => new Sequence();

        internal static void Add(Tween t) => Active.Add(t);

        static void Tick()
        {
            float dt = Time.deltaTime;
            foreach (var t in Active.ToArray())
                if (!t.Killed && !t.Nested) t.Update(dt);
            Active.RemoveAll(t => t.Killed || t.Nested);
        }
    }

    public abstract class Tween
    {
        internal float Duration;
        internal int Loops = 1;
        internal LoopType LoopType;
        internal Ease Ease = Ease.OutQuad;
        internal TweenCallback Completed;
        internal bool Nested, Killed;
        internal float LastLocal = -1f;
        float _time;

        internal Tween() => DOTween.Add(this);

        // Plays in a loop; a nested tween's infinite loops count as one, as DOTween does.
        internal int LoopCount => Loops < 0 && Nested ? 1 : Loops;
        internal float NestedDuration => Duration * LoopCount;

        public void Kill() => Killed = true;

        internal void Update(float dt)
        {
            if (TargetGone())
            {
                Killed = true;
                return;
            }
            _time += dt;
            Goto(_time);
            if (LoopCount > 0 && _time >= Duration * LoopCount)
            {
                Killed = true;
                // Only a top-level tween gets here: a tween appended to a Sequence is only moved
                // by Goto, so its OnComplete never runs in this stub, while DOTween calls a nested
                // tween's callbacks as the sequence plays past it.
                Completed?.Invoke();
            }
        }

        // elapsed: time since the tween started.
        internal void Goto(float elapsed)
        {
            LastLocal = elapsed;
            if (Duration <= 0f)
            {
                Render(1f, LoopCount - 1, false);
                return;
            }
            int loop = (int)(elapsed / Duration);
            float u = elapsed / Duration - loop;
            if (LoopCount > 0 && loop >= LoopCount)
            {
                loop = LoopCount - 1;
                u = 1f;
            }
            bool back = LoopType == LoopType.Yoyo && loop % 2 == 1;
            Render(back ? 1f - u : u, loop, back);
        }

        internal abstract void Render(float position, int loop, bool backwards);
        internal virtual bool TargetGone() => false;

        internal float Eased(float p) => Ease == Ease.InQuad ? p * p : p * (2f - p);
    }

    // A float property of a target tweened from its value when the tween starts to an end value.
    public class Tweener : Tween
    {
        readonly Func<float> _get;
        readonly Action<float> _set;
        readonly float _end;
        readonly UnityEngine.Object _target;
        float _start;
        bool _started;

        internal Tweener(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration)
        {
            _target = target;
            _get = get;
            _set = set;
            _end = end;
            Duration = duration;
        }

        internal override bool TargetGone() => _target == null;

        internal override void Render(float position, int loop, bool backwards)
        {
            if (!_started)
            {
                _start = _get();
                _started = true;
            }
            _set(_start + (_end - _start) * Eased(position));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> _tweens = new List<(float, Tween)>();
        int _lastLoop = -1;

        internal Sequence() { }

        public Sequence Append(Tween t)
        {
            // Nothing is refused here, so a tween can still be appended after the sequence has
            // started playing, whereas DOTween locks a sequence once it starts and ignores later
            // appends with a warning.
            t.Nested = true;
            _tweens.Add((Duration, t));
            Duration += t.NestedDuration;
            return this;
        }

        internal override bool TargetGone()
        {
            foreach (var (_, t) in _tweens)
                if (t.TargetGone()) return true;
            return false;
        }

        internal override void Render(float position, int loop, bool backwards)
        {
            float time = position * Duration;
            if (loop != _lastLoop)
            {
                // A new loop going forwards starts from the rewound state, last child first.
                if (!backwards && _lastLoop >= 0)
                    for (int k = _tweens.Count - 1; k >= 0; k--)
                        if (_tweens[k].tween.LastLocal > 0f) _tweens[k].tween.Goto(0f);
                _lastLoop = loop;
            }
            // Children reached so far move to their local time; going backwards, the later ones first.
            for (int k = 0; k < _tweens.Count; k++)
            {
                var (at, t) = _tweens[backwards ? _tweens.Count - 1 - k : k];
                float local = time - at;
                if (local < 0f && t.LastLocal < 0f) continue;
                local = Mathf.Clamp(local, 0f, t.NestedDuration);
                if (local != t.LastLocal) t.Goto(local);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.Ease = ease;
            return t;
        }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.Loops = loops;
            t.LoopType = loopType;
            return t;
        }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.Completed = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new Tweener(target, () => target.alpha, v => target.alpha = v, endValue, duration);
    }
}
