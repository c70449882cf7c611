/*
 * Steps registered animations from WPF's per-frame CompositionTarget.Rendering event, on a
 * schedule kept on one shared stopwatch. AddAnimation queues an enumerator, and the first
 * registration starts the clock and attaches the frame handler. Each frame, _Rendering advances
 * every due enumerator once per interval, so late work catches up, and calls each render callback
 * at most once. An enumerator that ends is disposed and removed. When none remain, the clock
 * pauses and the handler detaches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media;

namespace BubbleShot.Net
{
    public static class CompositionTargetAnimationManager
    {
        #region Public methods

        public static void AddAnimation(IEnumerator<bool> animation, TimeSpan interval)
        {
            AddAnimation(animation, interval, null);
        }

        public static void AddAnimation(IEnumerator<bool> animation, TimeSpan interval, Action render)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            // A non-positive interval would never move the due time past the current time, so the
            // catch-up loop in _Rendering could not end.
            if (interval <= TimeSpan.Zero)
            {
                throw new ArgumentException("interval must be greater than zero.");
            }

            // The first step is due one interval after the current stopwatch time, not at once.
            var animationInfo = new AnimationInfo
            {
                _animation = animation,
                _interval = interval,
                _nextExecution = _stopwatch.Elapsed + interval,
                _render = render,
            };

            _animations.Add(animationInfo);

            // Stopwatch.Start resumes rather than resets, so due times stay on one continuous
            // scale across idle periods.
            if (_animations.Count == 1)
            {
                _stopwatch.Start();
                CompositionTarget.Rendering += _renderingHandler;
            }
        }

        #endregion

        #region Private fields

        private static readonly TimeSpan _oneSecond = TimeSpan.FromSeconds(1);

        private static readonly List<AnimationInfo> _animations = new List<AnimationInfo>();
        private static readonly Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Scratch list of the entries still to handle in the current frame, refilled from
        /// _animations at the start of each frame.
        /// </summary>
        private static readonly List<AnimationInfo> _animationsToExecute = new List<AnimationInfo>();
        /// <summary>
        /// Held in one field so the same delegate instance is subscribed and later unsubscribed.
        /// </summary>
        private static readonly EventHandler _renderingHandler = _Rendering;

        #endregion

        #region Private methods

        private static void _Rendering(object sender, EventArgs e)
        {
            var now = _stopwatch.Elapsed;

            // Entries due before this are too far behind to catch up step by step.
            var oneSecondAgo = now - _oneSecond;

            _animationsToExecute.Clear();
            _animationsToExecute.AddRange(_animations);

            // Each outer pass re-sorts and steps every due entry once. Example: with an interval
            // of 100 ms, a due time of 1.0 s and now at 1.25 s, the entry steps at 1.0, 1.1 and
            // 1.2 s, becomes due at 1.3 s and renders once.
            while (_animationsToExecute.Count > 0)
            {
                if (_animationsToExecute.Count > 1)
                {
                    _animationsToExecute.Sort();
                }

                // Lateness of the earliest entry in this pass, used to push lagging entries
                // forward.
                TimeSpan delay = now - _animationsToExecute[0]._nextExecution;
                int index = 0;

                while (index < _animationsToExecute.Count)
                {
                    var animationInfo = _animationsToExecute[index];

                    var animation = animationInfo._animation;
                    var nextExecution = animationInfo._nextExecution;
                    // The list is sorted, so this and every later entry is not yet due; each
                    // renders if it was stepped earlier this frame, then leaves the batch.
                    if (nextExecution > now)
                    {
                        for (int i = _animationsToExecute.Count, j = index; j < i; j++)
                        {
                            _animationsToExecute[j]._RenderIfUpdated();
                        }
                        _animationsToExecute.RemoveRange(index, _animationsToExecute.Count - index);
                        break;
                    }

                    // Only a false result matters here; the yielded bool is never read.
                    if (!animation.MoveNext())
                    {
                        animation.Dispose();

                        _animationsToExecute.RemoveAt(index);
                        _animations.Remove(animationInfo);
                        animationInfo._RenderIfUpdated();

                        if (_animations.Count == 0)
                        {
                            _stopwatch.Stop();
                            CompositionTarget.Rendering -= _renderingHandler;
                            return;
                        }

                        continue;
                    }

                    animationInfo._updated = true;

                    // Over a second behind, the entry steps only once this frame and its due time
                    // jumps by the lateness. Example: due at 0.5 s, now 2.0 s, delay 1.5 s and
                    // interval 0.1 s give 2.1 s.
                    if (nextExecution < oneSecondAgo)
                    {
                        _animationsToExecute.RemoveAt(index);
                        animationInfo._RenderIfUpdated();
                        animationInfo._nextExecution = nextExecution + animationInfo._interval + delay;
                        continue;
                    }

                    animationInfo._nextExecution = nextExecution + animationInfo._interval;
                    ++index;
                }
            }
        }

        #endregion

        #region Private nested classes

        /// <summary>
        /// Schedule record for one animation, ordered by due time so Sort puts the next due entry
        /// first.
        /// </summary>
        private sealed class AnimationInfo : IComparable<AnimationInfo>
        {
            #region Private fields

            // ReSharper disable InconsistentNaming

            internal IEnumerator<bool> _animation;

            internal TimeSpan _interval;

            internal TimeSpan _nextExecution;

            internal Action _render;

            /// <summary>
            /// Set after each step and cleared when rendered; because rendering also removes the
            /// entry from the batch, its callback runs at most once per frame.
            /// </summary>
            internal bool _updated;

            // ReSharper restore InconsistentNaming

            #endregion

            #region Public methods

            public int CompareTo(AnimationInfo other)
            {
                return _nextExecution.CompareTo(other._nextExecution);
            }

            internal void _RenderIfUpdated()
            {
                if (!_updated)
                {
                    return;
                }

                _updated = false;

                if (_render != null)
                {
                    _render();
                }
            }

            #endregion
        }

        #endregion
    }
}
