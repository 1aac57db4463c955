// Replacement of DOTween (DG.Tweening): Init, logBehaviour and Transform.DOScale(...).OnComplete(...).
// Init puts a component in the scene whose Update runs each tween over its duration, frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly,
    }

    public static class DOTween
    {
        public static LogBehaviour logBehaviour;

        internal static readonly List<Tweener> Tweens = new List<Tweener>();

        public static void Init()
        {
            Tweens.Clear();
            new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
        }
    }

    class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            foreach (Tweener tween in DOTween.Tweens.ToList().Where(t => t.Step(Time.deltaTime)))
            {
                DOTween.Tweens.Remove(tween);
            }
        }
    }

    public class Tweener
    {
        readonly Transform target;

        readonly Vector3 from, to;

        readonly float duration;

        float elapsed;

        Action onComplete;

        internal Tweener(Transform target, Vector3 to, float duration)
        {
            this.target = target;
            from = target.localScale;
            this.to = to;
            this.duration = duration;
            DOTween.Tweens.Add(this);
        }

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>
        /// Moves the scale on by deltaTime; true once the tween has finished and called OnComplete.
        /// </summary>
        internal bool Step(float deltaTime)
        {
            elapsed += deltaTime;
            float t = Math.Min(1, elapsed / duration);
            target.localScale = from + (to - from) * t;
            if (t < 1)
            {
                return false;
            }
            onComplete?.Invoke();
            return true;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) => new Tweener(target, endValue, duration);
    }
}
