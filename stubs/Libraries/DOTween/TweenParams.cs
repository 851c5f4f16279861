// Stands in for the DOTween library: DG.Tweening.TweenParams, settings kept aside and given to tweens with SetAs.
namespace DG.Tweening
{
	public class TweenParams
	{
		internal bool loopsSet;
		internal int loops = 1;
		internal LoopType loopType;
		internal bool easeSet;
		internal Ease ease;

		public TweenParams SetLoops(int loops, LoopType? loopType = null)
		{
			loopsSet = true;
			this.loops = loops == 0 ? 1 : loops;
			if (loopType.HasValue)
			{
				this.loopType = loopType.Value;
			}
			return this;
		}

		public TweenParams SetEase(Ease ease)
		{
			easeSet = true;
			this.ease = ease;
			return this;
		}
	}
}
