/*
 * A mutable three-component double vector with length, normalization, dot and cross products, and
 * a product with a 3x3 matrix.
 */
using System;

namespace Calleno.MMICommon
{
    public struct Vector3D
    {
        #region Properties
        public double X;
        public double Y;
        public double Z;

        public Vector3D(double Xcomp, double Ycomp, double Zcomp)
        {
            X = Xcomp;
            Y = Ycomp;
            Z = Zcomp;
        }

        public Vector3D Normalize()
        {
            Vector3D orientation;
            // Length is recomputed for each component. A zero vector gives 0/0, so every component
            // becomes NaN.
            orientation.X = X / Length;
            orientation.Y = Y / Length;
            orientation.Z = Z / Length;

            return orientation;
        }

        public double Length
        {
            get
            {
                return (Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2) + Math.Pow(Z, 2)));           
            }
        }

        public double dot(Vector3D vec1)
        {
            double dot = this.X * vec1.X + this.Y * vec1.Y + this.Z * vec1.Z;

            return dot;
        }

        #endregion

        #region Operator Override
        /// <summary>
        /// The * operator between two vectors is the cross product, not a componentwise product:
        /// (1,0,0)*(0,1,0) gives (0,0,1).
        /// </summary>
        public static Vector3D operator *(Vector3D A, Vector3D B)
        {
            Vector3D vec;
            vec.X = A.Y * B.Z - A.Z * B.Y;
            vec.Y = A.Z * B.X - A.X * B.Z;
            vec.Z = A.X * B.Y - A.Y * B.X;

            return vec;
        }

        /// <summary>
        /// Treats Vec as a column vector, so row i of M dotted with Vec gives component i.
        /// </summary>
        public static Vector3D operator *(Matrix3D M, Vector3D Vec)
        {
            Vector3D vec;
            vec.X = M.M11 * Vec.X + M.M12 * Vec.Y + M.M13 * Vec.Z;
            vec.Y = M.M21 * Vec.X + M.M22 * Vec.Y + M.M23 * Vec.Z;
            vec.Z = M.M31 * Vec.X + M.M32 * Vec.Y + M.M33 * Vec.Z;

            return vec;
        }
        #endregion
    }
}
