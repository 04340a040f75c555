using System;
using System.Windows.Media.Animation;

namespace DALTETEC.GARSALIX.Infrastructure.Controls.Animations
{
    /// <summary>
    /// Easing along a cubic Bezier curve from (0,0) to (1,1) with the control points (x1,y1) and (x2,y2),
    /// like CSS's cubic-bezier(x1,y1,x2,y2).
    /// </summary>
    public class CubicBezierEase : IEasingFunction
    {
        private readonly double x1;
        private readonly double y1;
        private readonly double x2;
        private readonly double y2;

        /// <summary>
        /// Initializes a new instance of the <see cref="CubicBezierEase"/> class.
        /// </summary>
        public CubicBezierEase(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        /// <summary>
        /// Gets the progress for the given normalized time.
        /// </summary>
        public double Ease(double normalizedTime)
        {
            if (normalizedTime <= 0.0)
            {
                return 0.0;
            }

            if (normalizedTime >= 1.0)
            {
                return 1.0;
            }

            return Bezier(SolveCurveX(normalizedTime), y1, y2);
        }

        private static double Bezier(double t, double p1, double p2)
        {
            double u = 1.0 - t;
            return (3.0 * u * u * t * p1) + (3.0 * u * t * t * p2) + (t * t * t);
        }

        private static double BezierDerivative(double t, double p1, double p2)
        {
            double u = 1.0 - t;
            return (3.0 * u * u * p1) + (6.0 * u * t * (p2 - p1)) + (3.0 * t * t * (1.0 - p2));
        }

        /// <summary>
        /// Finds the curve parameter whose x is the given time: Newton's method, then bisection.
        /// </summary>
        private double SolveCurveX(double x)
        {
            const double epsilon = 1e-6;

            double t = x;
            for (int i = 0; i < 8; i++)
            {
                double error = Bezier(t, x1, x2) - x;
                if (Math.Abs(error) < epsilon)
                {
                    return t;
                }

                double derivative = BezierDerivative(t, x1, x2);
                if (Math.Abs(derivative) < epsilon)
                {
                    break;
                }

                t -= error / derivative;
            }

            double low = 0.0;
            double high = 1.0;
            t = x;
            while (high - low > epsilon)
            {
                double value = Bezier(t, x1, x2);
                if (Math.Abs(value - x) < epsilon)
                {
                    break;
                }

                if (value < x)
                {
                    low = t;
                }
                else
                {
                    high = t;
                }

                t = (low + high) / 2.0;
            }

            return t;
        }
    }
}
