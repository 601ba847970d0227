namespace Calleno.MMICommon
{
    /// <summary>
    /// 3x3 matrix, value type like Vector3D. Mij is row i, column j.
    /// </summary>
    public struct Matrix3D
    {
        #region Properties
        public double M11, M12, M13;
        public double M21, M22, M23;
        public double M31, M32, M33;

        /// <summary>
        /// Elements given row by row.
        /// </summary>
        public Matrix3D(double m11, double m12, double m13, double m21, double m22, double m23, double m31, double m32, double m33)
        {
            M11 = m11; M12 = m12; M13 = m13;
            M21 = m21; M22 = m22; M23 = m23;
            M31 = m31; M32 = m32; M33 = m33;
        }

        /// <summary>
        /// The three vectors become the columns, so the matrix maps the unit axes onto them.
        /// </summary>
        public Matrix3D(Vector3D ColX, Vector3D ColY, Vector3D ColZ)
            : this(ColX.X, ColY.X, ColZ.X, ColX.Y, ColY.Y, ColZ.Y, ColX.Z, ColY.Z, ColZ.Z)
        {
        }

        public Matrix3D Transpose()
        {
            return new Matrix3D(M11, M21, M31, M12, M22, M32, M13, M23, M33);
        }
        #endregion

        #region Operator Override
        public static Matrix3D operator *(Matrix3D A, Matrix3D B)
        {
            return new Matrix3D(
                A.M11 * B.M11 + A.M12 * B.M21 + A.M13 * B.M31, A.M11 * B.M12 + A.M12 * B.M22 + A.M13 * B.M32, A.M11 * B.M13 + A.M12 * B.M23 + A.M13 * B.M33,
                A.M21 * B.M11 + A.M22 * B.M21 + A.M23 * B.M31, A.M21 * B.M12 + A.M22 * B.M22 + A.M23 * B.M32, A.M21 * B.M13 + A.M22 * B.M23 + A.M23 * B.M33,
                A.M31 * B.M11 + A.M32 * B.M21 + A.M33 * B.M31, A.M31 * B.M12 + A.M32 * B.M22 + A.M33 * B.M32, A.M31 * B.M13 + A.M32 * B.M23 + A.M33 * B.M33);
        }
        #endregion
    }
}
