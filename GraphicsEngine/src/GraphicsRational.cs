/*
 * An integer fraction used as a frame rate. ToFPS gives frames per second, and ToInterval gives
 * one frame's duration in 100-ns ticks, which is the unit the renderer schedules with.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;

namespace GraphicsEngine
{
	public struct GraphicsRational
	{
		public int Numerator;
		public int Denominator;
		public override string ToString()
		{
			return Conversions.ToString(Numerator) + "/" + Conversions.ToString(Denominator);
		}
		public void FromString(string value)
		{
			// Text such as "30000/1001"; a part that fails to parse becomes 0.
			string[] parts = value.Split(new char[] {
				'/'
			});
			if (parts.Length == 2)	{
				int.TryParse(parts[0], out Numerator);
				int.TryParse(parts[1], out Denominator);
			}
		}
		public GraphicsRational(int num, int den)
		{
			this = new GraphicsRational();
			Numerator = num;
			Denominator = den;
		}
		public int ToInterval()
		{
			// Example: 30000/1001 gives 1001/30000 s × 10,000,000 = 333,666.67, rounded to 333,667
			// ticks. A zero numerator gives infinity, and the checked cast throws
			// OverflowException.
			return checked((int)System.Math.Round((double)((float)((double)Denominator / (double)Numerator) * 10000000f)));
		}
		public float ToFPS()
		{
			// checked has no effect on floating-point division, so a zero denominator yields
			// infinity or NaN instead of throwing.
			return (float)checked((double)Numerator / (double)Denominator);
		}

		public static bool operator == (GraphicsRational x, GraphicsRational y)
		{
            if (x.Numerator == y.Numerator && x.Denominator == y.Denominator)
                return true;
            return false;
		}
		public static bool operator != (GraphicsRational x, GraphicsRational y)
		{
            if (x == y)
                return false;
            return true;
		}
	}
}
