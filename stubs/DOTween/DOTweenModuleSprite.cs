// Stand-in for DOTween (DG.Tweening): the SpriteRenderer module (fade of the sprite's colour).
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            var t = DOTween.Add(new ValueTweener<float>(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, (a, b, f) => a + (b - a) * f));
            t.target = target;
            return t;
        }
    }
}
