/*
 * Static helpers for angle conversion, rounding, frame timing, segment intersection, rectangle
 * tests, point rotation and time formatting; each works on its arguments alone.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValmeLor.Utility
{
	public static class Maths
	{
		/**
		 * @param degree to convert
		 *                
		 * @return the number of radians for a certain degree
		 */

		public static float DegreeToRadian(float degree)
		{
			return (float) Math.PI*degree/180;
		}

		public static float RadToDeg(float rad)
		{
			// 120 divided by two thirds of pi equals 180 over pi, so pi gives 180.
			return rad*120/((float) Math.PI*2/3);
		}

		//rounds up intelligently
		public static Int32 FloatToIntRounded(float x)
		{
			// Uses the first three fractional digits: 2.5 gives 500 and rounds up to 3, while
			// 2.4999 gives 499 and stays 2. For negatives the remainder is negative, so -2.7 gives
			// -700 and returns -2.
			int test = (int) (x*1000)%1000;
			if (test >= 500)
			{
				return (int) x + 1;
			}
			else
			{
				return (int) x;
			}
		}

		public static TimeSpan GetTicksForFPS(int framesPerSecond)
		{
			// Milliseconds per frame are truncated before being scaled to 100 ns ticks: 60 fps
			// gives 16.67, then 16 ms, then 160000 ticks.
			return TimeSpan.FromTicks((long) (1000f/framesPerSecond)*10000L);
		}

		/**
		 * @return returns if 2 line segments intercept and the point of intersection
		 */

		public static Boolean DoLinesIntersect(Vector2 L1a, Vector2 L1b, Vector2 L2a, Vector2 L2b,
													  ref Point ptIntersection)
		{
			double denominator = (L2b.Y - L2a.Y)*(L1b.X - L1a.X) - (L2b.X - L2a.X)*(L1b.Y - L1a.Y);

			double NumA = (L2b.X - L2a.X)*(L1a.Y - L2a.Y) - (L2b.Y - L2a.Y)*(L1a.X - L2a.X);
			double NumB = (L1b.X - L1a.X)*(L1a.Y - L2a.Y) - (L1b.Y - L1a.Y)*(L1a.X - L2a.X);

			// A zero denominator means the lines are parallel or collinear, and both cases are
			// reported as no intersection.
			if (denominator == 0d)
			{
				return false;
			}
			// ua and ub give where the two lines meet as fractions along each segment; both must
			// lie in 0 to 1 for the segments themselves to cross.
			double ua = NumA/denominator;
			double ub = NumB/denominator;

			// Example: (0,0)-(2,2) and (0,2)-(2,0) give denominator -8 and ua = ub = 0.5, so the
			// point is (1,1). ptIntersection is written, truncated to integers, only on a hit.
			if (ua >= 0d && ua <= 1d && ub >= 0d && ub <= 1d)
			{
				//Point of intersection
				ptIntersection.X = (int) (L1a.X + ua*(L1b.X - L1a.X));
				ptIntersection.Y = (int) (L1a.Y + ua*(L1b.Y - L1a.Y));
				return true;
			}
			return false;
		}

		public static Boolean DoesPointIntersectRect(Vector2 vec, Rectangle rect)
		{
			// The point becomes a 1x1 rectangle at its truncated coordinates. Intersects uses
			// strict comparisons, so x equal to rect.X hits but x equal to rect.Right misses.
			return rect.Intersects(new Rectangle((int) vec.X, (int) vec.Y, 1, 1));
		}

		/// <summary>
		/// Extension method working on a copy of the rectangle: size 5 turns (10,10,20,20) into
		/// (5,5,30,30), and a negative size shrinks it.
		/// </summary>
		public static Rectangle ExpandRectangle(this Rectangle rect, int size)
		{
			rect.X -= size;
			rect.Y -= size;
			rect.Width += size*2;
			rect.Height += size*2;
			return rect;
		}

		public static Vector2 RotatePoint(Vector2 point, float rads)
		{
			return RotatePoint(point, new Vector2(0, 0), rads);
		}

		public static Vector2 RotatePoint(Vector2 point, Vector2 origin, float rads)
		{
			// point is a by-value copy. It is shifted so origin sits at zero, rotated by rads,
			// then shifted back.
			Vector2 pointRot = new Vector2();
			point.X += -origin.X;
			point.Y += -origin.Y;

			pointRot.X = (float) (point.X*Math.Cos(rads) - point.Y*Math.Sin(rads));
			pointRot.Y = (float) (Math.Sin(rads)*point.X + Math.Cos(rads)*point.Y);

			pointRot.X += origin.X;
			pointRot.Y += origin.Y;

			return pointRot;
		}

		/// <summary>
		/// Converts milliseconds time into a seconds:fraction format
		/// </summary>
		public static string TimeStringFromMilliseconds(int time)
		{
			// Hundredths are taken from the millisecond part: 1234 gives 1:23, and 1050 takes the
			// padding branch to give 1:05. Seconds are not padded.
			int milli = time%1000;
			int seconds = time/1000;
			string timeString = "00";

			if (milli < 100)
			{
				timeString = "0" + (milli/10).ToString();
			}
			else
			{
				timeString = milli.ToString().Substring(0, 2);
			}
			return seconds + ":" + timeString;
		}

		public static Boolean IsSignificant(Vector3 v)
		{
			// float.Epsilon is the smallest positive float, so any component with a magnitude
			// larger than it, in practice almost any nonzero value, makes the vector significant.
			if (v.X > float.Epsilon || v.X < -float.Epsilon ||
				v.Y > float.Epsilon || v.Y < -float.Epsilon ||
				v.Z > float.Epsilon || v.Z < -float.Epsilon)
			{
				return true;
			}

			return false;
		}
	}
}
