/*
 * An easing curve in three pieces: an exponential ease-out up to 0.2, an exponential ease-in after
 * 0.8, and a straight line joining them in between.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace Renvaren.Controls
{
	internal class MyEase : EasingFunctionBase
	{
		private double t1;
		private double t2;
		private ExponentialEase ProgressBarEaseOut = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 1 };
		private ExponentialEase ProgressBarEaseIn = new ExponentialEase { EasingMode = EasingMode.EaseIn, Exponent = 1 };

		public MyEase()
		{
			// The two join values are worked out once, so the middle line meets both curves
			// without a jump.
			t1 = ProgressBarEaseOut.Ease(0.2);
			t2 = ProgressBarEaseIn.Ease(0.8);
		}

		protected override double EaseInCore(double normalizedTime)
		{
			if (normalizedTime <= 0.2)
				return ProgressBarEaseOut.Ease(normalizedTime);
			if (normalizedTime > 0.8)
				return ProgressBarEaseIn.Ease(normalizedTime);
			// A straight line between the joins: at 0.5 the result lies halfway between t1 and t2.
			return t1 + (t2 - t1) * (normalizedTime - 0.2) / (0.8 - 0.2);
		}

		protected override Freezable CreateInstanceCore()
		{
			return new MyEase();
		}
	}
}
