// Stand-in for DOTween (DG.Tweening): TweenParams, a set of tween settings applied with SetAs.
namespace DG.Tweening
{
    public class TweenParams
    {
        internal int loops = 1;
        internal Ease ease = Ease.Unset;
        internal float delay;

        public TweenParams SetLoops(int loops)
        {
            this.loops = NormalizeLoops(loops);
            return this;
        }

        public TweenParams SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public TweenParams SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        // -1 loops for ever; 0 plays once like 1.
        internal static int NormalizeLoops(int loops) => loops < -1 ? -1 : loops == 0 ? 1 : loops;
    }
}
