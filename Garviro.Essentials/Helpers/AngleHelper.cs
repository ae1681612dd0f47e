/*
 * Measures in degrees how far a device has turned between two acceleration vectors by composing
 * three rotations as quaternions. CalculateAngle drives the chain. The sin, cos and theta helpers
 * turn each vector's heading in the x-y plane and its elevation above it into rotation parameters.
 * The quaternion helpers build unit quaternions held as 4×1 arrays ordered w, x, y, z;
 * CalculateMatrix turns two of them into multiplication matrices, and MultiplyMatrix composes all
 * three. CalculateFinalTheta then reads the angle of the combined rotation.
 */
using System;
using Garviro.Essentials.Models;

namespace Garviro.Essentials.Helpers
{
    class AngleHelper
    {
        /// <summary>
        /// Degrees-to-radians (pi/180); dividing by it converts radians
        /// to degrees.
        /// </summary>
        const double DEG_TO_RAD = 0.017453292519943295;

        /// <summary>
        /// Euclidean length, which the fall and shake detectors use as the total acceleration; (1,
        /// 2, 2) gives 3.
        /// </summary>
        public static double VectorLength(double x, double y, double z)
        {
            return Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2) + Math.Pow(z, 2));
        }

        /// <summary>
        /// A vector with x and y both 0 (the device lying flat) has no heading in the x-y plane; it
        /// takes heading 0, as Math.Atan2(0, 0) gives in CalculateThetaTwo.
        /// </summary>
        public static double CalculateSinAlpha(double xBefore, double yBefore)
        {
            return xBefore == 0 && yBefore == 0 ? 0 : -yBefore / Math.Sqrt(Math.Pow(xBefore, 2) + Math.Pow(yBefore, 2));
        }

        public static double CalculateCosAlpha(double xBefore, double yBefore)
        {
            return xBefore == 0 && yBefore == 0 ? 1 : xBefore / Math.Sqrt(Math.Pow(xBefore, 2) + Math.Pow(yBefore, 2));
        }

        /// <summary>
        /// Elevation of the vector above the x-y plane, between -pi/2 and pi/2; for x = y = 0 and z
        /// &gt; 0 the division gives positive infinity and Atan gives pi/2.
        /// </summary>
        public static double CalculateThetaOne(double xBefore, double yBefore, double zBefore)
        {
            return Math.Atan(zBefore / Math.Sqrt(Math.Pow(xBefore, 2) + Math.Pow(yBefore, 2)));
        }

        /// <summary>
        /// Rotation by theta about the horizontal axis (sinAlpha, cosAlpha, 0), which is
        /// perpendicular to the vector's x-y part. A positive theta tips the vector down into the
        /// plane: (1, 0, 1) has axis (0, 1, 0) and theta pi/4, and lands on (1.414, 0, 0).
        /// </summary>
        public static double[,] CalculateQuaternionOne(double sinAlpha, double cosAlpha, double theta)
        {
            var q0 = Math.Cos(theta * 0.5);
            var q1 = Math.Sin(theta * 0.5) * sinAlpha;
            var q2 = Math.Sin(theta * 0.5) * cosAlpha;

            return new double[,] { { q0 }, { q1 }, { q2 }, { 0 } };
        }

        /// <summary>
        /// Heading change in the x-y plane, in radians between -2pi and 2pi; before (1, 0) and
        /// after (0, 1) give pi/2 - 0 = pi/2.
        /// </summary>
        public static double CalculateThetaTwo(double xBefore, double yBefore, double xAfter, double yAfter)
        {
            return Math.Atan2(yAfter, xAfter) - Math.Atan2(yBefore, xBefore);
        }

        /// <summary>
        /// Rotation by thetaTwo about the z axis, which turns the levelled vector onto the after
        /// heading.
        /// </summary>
        public static double[,] CalculateQuaternionTwo(double thetaTwo)
        {
            var q0 = Math.Cos(thetaTwo / 2);
            var q3 = Math.Sin(thetaTwo / 2);

            return new double[,] { { q0 }, { 0 }, { 0 }, { q3 } };
        }

        public static double CalculateSinBeta(double xAfter, double yAfter)
        {
            return xAfter == 0 && yAfter == 0 ? 0 : -yAfter / Math.Sqrt(Math.Pow(xAfter, 2) + Math.Pow(yAfter, 2));
        }

        public static double CalculateCosBeta(double xAfter, double yAfter)
        {
            return xAfter == 0 && yAfter == 0 ? 1 : xAfter / Math.Sqrt(Math.Pow(xAfter, 2) + Math.Pow(yAfter, 2));
        }

        /// <summary>
        /// Negated so that quaternion three lifts the levelled vector up to the after elevation
        /// rather than tipping it further down.
        /// </summary>
        public static double CalculateThetaThree(double xAfter, double yAfter, double zAfter)
        {
            return -Math.Atan(zAfter / Math.Sqrt(Math.Pow(xAfter, 2) + Math.Pow(yAfter, 2)));
        }

        public static double[,] CalculateQuaternionThree(double sinBeta, double cosBeta, double thetaThree)
        {
            var q0 = Math.Cos(thetaThree / 2);
            var q1 = Math.Sin(thetaThree / 2) * sinBeta;
            var q2 = Math.Sin(thetaThree / 2) * cosBeta;

            return new double[,] { { q0 }, { q1 }, { q2 }, { 0 } };
        }

        /// <summary>
        /// Left-multiplication matrix of q: multiplying it by another 4×1 quaternion p gives the
        /// Hamilton product q·p.
        /// </summary>
        public static double[,] CalculateMatrix(double[,] q)
        {
            return new double[,]
            {
                {q[0, 0], -q[1, 0], -q[2, 0], -q[3, 0]},
                {q[1, 0], q[0, 0], -q[3, 0], q[2, 0]},
                {q[2, 0], q[3, 0], q[0, 0], -q[1, 0]},
                {q[3, 0], -q[2, 0], q[1, 0], q[0, 0]}
            };
        }

        /// <summary>
        /// Gives q3·q2·q1, so q1 acts first, then q2, then q3; the matrices must stay in this order
        /// because quaternion products do not commute.
        /// </summary>
        public static double[,] CalculateFinalQuaternion(double[,] q1, double[,] m2, double[,] m3)
        {
            return MultiplyMatrix(MultiplyMatrix(m3, m2), q1);
        }

        public static double CalculateFinalTheta(double[,] q)
        {
            // Atan with the vector part over w gives half the rotation angle; q and -q are the same
            // rotation, so w is taken as positive and the doubled result is 0 to pi.
            return 2 * Math.Atan(Math.Sqrt(Math.Pow(q[1, 0], 2) + Math.Pow(q[2, 0], 2) + Math.Pow(q[3, 0], 2)) / Math.Abs(q[0, 0]));
        }

        public static double[,] MultiplyMatrix(double[,] a, double[,] b)
        {
            // Returns null when a's column count doesn't match b's row count; the calls in this
            // class pass 4×4 by 4×4 or 4×4 by 4×1, which always match.
            if (a.GetLength(1) != b.GetLength(0))
            {
                return null;

            }
            else
            {


                // Definieren der Ergebnismatrix
                double[,] matrice = new double[a.GetLength(0), b.GetLength(1)];

                // Erstellen der Ergebnismatrix
                for (int i = 0; i < matrice.GetLength(0); i++)
                {
                    for (int j = 0; j < matrice.GetLength(1); j++)
                    {
                        matrice[i, j] = 0;

                        for (int r = 0; r < a.GetLength(1); r++)
                        {
                            matrice[i, j] = matrice[i, j] + a[i, r] * b[r, j];
                        }
                    }
                }
                return matrice;
            }
        }

        /// <summary>
        /// For before (1, 0, 0) and after (0, 1, 0), thetaOne and thetaThree are 0, so quaternions
        /// one and three are (1, 0, 0, 0). ThetaTwo is pi/2, so quaternion two is (0.707, 0, 0,
        /// 0.707). The final theta is 2·atan(1) = pi/2, returned as 90; results lie between 0 and
        /// 180.
        /// </summary>
        public static double CalculateAngle(Coordinate coordinateBefore, Coordinate coordinateAfter)
        {
            var xBefore = coordinateBefore.X;
            var yBefore = coordinateBefore.Y;
            var zBefore = coordinateBefore.Z;

            var xAfter = coordinateAfter.X;
            var yAfter = coordinateAfter.Y;
            var zAfter = coordinateAfter.Z;

            VectorLength(xBefore, yBefore, zBefore);
            VectorLength(xAfter, yAfter, zAfter);

            var sinAlpha = CalculateSinAlpha(xBefore, yBefore);
            var cosAlpha = CalculateCosAlpha(xBefore, yBefore);

            var thetaOne = CalculateThetaOne(xBefore, yBefore, zBefore);
            var quaternionOne = CalculateQuaternionOne(sinAlpha, cosAlpha, thetaOne);
            var quaternionTwo = CalculateQuaternionTwo(CalculateThetaTwo(xBefore, yBefore, xAfter, yAfter));

            var sinBeta = CalculateSinBeta(xAfter, yAfter);
            var cosBeta = CalculateCosBeta(xAfter, yAfter);

            var thetaThree = CalculateThetaThree(xAfter, yAfter, zAfter);
            var quaternionThree = CalculateQuaternionThree(sinBeta, cosBeta, thetaThree);

            var quaternionTwoConst = CalculateMatrix(quaternionTwo);
            var quaternionThreeConst = CalculateMatrix(quaternionThree);

            var finalQuaternion = CalculateFinalQuaternion(quaternionOne, quaternionTwoConst, quaternionThreeConst);
            var finalTheta = CalculateFinalTheta(finalQuaternion);
            return finalTheta / DEG_TO_RAD;
        }
    }
}
