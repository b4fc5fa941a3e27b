// Stand-in for DOTween (DG.Tweening): the chained settings of a tween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        /// <summary>
        /// There is no LoopType overload here, so every loop restarts from the start, as DOTween's
        /// default Restart does.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = TweenParams.NormalizeLoops(loops);
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetAs<T>(this T t, TweenParams tweenParams) where T : Tween
        {
            t.loops = tweenParams.loops;
            t.ease = tweenParams.ease;
            t.delay = tweenParams.delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            t.SetFrom();
            return t;
        }
    }
}
