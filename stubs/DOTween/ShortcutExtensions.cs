// Stand-in for DOTween (DG.Tweening): the Transform shortcuts and DOKill.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// DOTween's snapping parameter is missing here, so positions are never rounded to whole
        /// values.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            var t = DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration);
            t.target = target;
            return t;
        }

        // Each euler axis turns the short way round to the target angle.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            // DOTween's RotateMode parameter is missing here, so no other rotate mode can be
            // chosen.
            var t = DOTween.Add(new ValueTweener<Vector3>(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, (a, b, f) =>
                new Vector3(a.x + Shortest(a.x, b.x) * f, a.y + Shortest(a.y, b.y) * f, a.z + Shortest(a.z, b.z) * f)));
            t.target = target;
            return t;
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var t = DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration);
            t.target = target;
            return t;
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.KillTarget(target, complete);
        }

        static float Shortest(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }
    }
}
