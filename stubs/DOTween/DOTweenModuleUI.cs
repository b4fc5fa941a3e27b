// Stand-in for DOTween (DG.Tweening): the UI module (colour of an Image).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            var t = DOTween.Add(new ValueTweener<Color>(() => target.color, c => target.color = c, endValue, duration, DOTween.LerpColor));
            t.target = target;
            return t;
        }
    }
}
