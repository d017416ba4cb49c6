// Stands in for Unity's UnityEngine.Matrix4x4 (column-major, fields mRowCol).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Matrix4x4, this stub has no determinant, isIdentity, decomposeProjection,
    /// ValidTRS, SetTRS, Frustum or TransformPlane, so code that uses them will not compile against
    /// it.
    /// </summary>
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m01 = column1.x; m02 = column2.x; m03 = column3.x;
            m10 = column0.y; m11 = column1.y; m12 = column2.y; m13 = column3.y;
            m20 = column0.z; m21 = column1.z; m22 = column2.z; m23 = column3.z;
            m30 = column0.w; m31 = column1.w; m32 = column2.w; m33 = column3.w;
        }

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero => new Matrix4x4(Vector4.zero, Vector4.zero, Vector4.zero, Vector4.zero);
        public static Matrix4x4 identity => new Matrix4x4(new Vector4(1, 0, 0, 0), new Vector4(0, 1, 0, 0), new Vector4(0, 0, 1, 0), new Vector4(0, 0, 0, 1));

        public Vector4 GetColumn(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m00, m10, m20, m30);
                case 1: return new Vector4(m01, m11, m21, m31);
                case 2: return new Vector4(m02, m12, m22, m32);
                case 3: return new Vector4(m03, m13, m23, m33);
                default: throw new IndexOutOfRangeException("Invalid column index!");
            }
        }
        public Vector4 GetRow(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m00, m01, m02, m03);
                case 1: return new Vector4(m10, m11, m12, m13);
                case 2: return new Vector4(m20, m21, m22, m23);
                case 3: return new Vector4(m30, m31, m32, m33);
                default: throw new IndexOutOfRangeException("Invalid row index!");
            }
        }
        public void SetColumn(int index, Vector4 column)
        {
            this[0, index] = column.x; this[1, index] = column.y; this[2, index] = column.z; this[3, index] = column.w;
        }
        public void SetRow(int index, Vector4 row)
        {
            this[index, 0] = row.x; this[index, 1] = row.y; this[index, 2] = row.z; this[index, 3] = row.w;
        }
        public Vector3 GetPosition() => new Vector3(m03, m13, m23);

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 res = default;
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    res[r, c] = lhs[r, 0] * rhs[0, c] + lhs[r, 1] * rhs[1, c] + lhs[r, 2] * rhs[2, c] + lhs[r, 3] * rhs[3, c];
            return res;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
        {
            Vector4 res;
            res.x = lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w;
            res.y = lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w;
            res.z = lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w;
            res.w = lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w;
            return res;
        }

        public Vector3 MultiplyPoint(Vector3 point)
        {
            Vector3 res;
            res.x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            res.y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            res.z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            float w = m30 * point.x + m31 * point.y + m32 * point.z + m33;
            w = 1F / w;
            res.x *= w; res.y *= w; res.z *= w;
            return res;
        }
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            Vector3 res;
            res.x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            res.y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            res.z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            return res;
        }
        public Vector3 MultiplyVector(Vector3 vector)
        {
            Vector3 res;
            res.x = m00 * vector.x + m01 * vector.y + m02 * vector.z;
            res.y = m10 * vector.x + m11 * vector.y + m12 * vector.z;
            res.z = m20 * vector.x + m21 * vector.y + m22 * vector.z;
            return res;
        }

        public static Matrix4x4 Scale(Vector3 vector)
        {
            Matrix4x4 m = identity;
            m.m00 = vector.x; m.m11 = vector.y; m.m22 = vector.z;
            return m;
        }
        public static Matrix4x4 Translate(Vector3 vector)
        {
            Matrix4x4 m = identity;
            m.m03 = vector.x; m.m13 = vector.y; m.m23 = vector.z;
            return m;
        }
        public static Matrix4x4 Rotate(Quaternion q) => TRS(Vector3.zero, q, Vector3.one);

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x * 2F, y = q.y * 2F, z = q.z * 2F;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z;
            float xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            Matrix4x4 m;
            m.m00 = (1F - (yy + zz)) * s.x; m.m01 = (xy - wz) * s.y; m.m02 = (xz + wy) * s.z; m.m03 = pos.x;
            m.m10 = (xy + wz) * s.x; m.m11 = (1F - (xx + zz)) * s.y; m.m12 = (yz - wx) * s.z; m.m13 = pos.y;
            m.m20 = (xz - wy) * s.x; m.m21 = (yz + wx) * s.y; m.m22 = (1F - (xx + yy)) * s.z; m.m23 = pos.z;
            m.m30 = 0F; m.m31 = 0F; m.m32 = 0F; m.m33 = 1F;
            return m;
        }

        // Object-to-world matrix at "from" whose +Z looks at "to".
        public static Matrix4x4 LookAt(Vector3 from, Vector3 to, Vector3 up)
        {
            Vector3 z = (to - from).normalized;
            if (z == Vector3.zero) z = Vector3.forward;
            Vector3 x = Vector3.Cross(up, z).normalized;
            if (x == Vector3.zero)
            {
                x = Vector3.Cross(Mathf.Abs(z.y) < 0.9F ? Vector3.up : Vector3.right, z).normalized;
            }
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix4x4(new Vector4(x.x, x.y, x.z, 0F), new Vector4(y.x, y.y, y.z, 0F), new Vector4(z.x, z.y, z.z, 0F), new Vector4(from.x, from.y, from.z, 1F));
        }

        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            Matrix4x4 m = identity;
            m.m00 = 2F / (right - left);
            m.m11 = 2F / (top - bottom);
            m.m22 = -2F / (zFar - zNear);
            m.m03 = -(right + left) / (right - left);
            m.m13 = -(top + bottom) / (top - bottom);
            m.m23 = -(zFar + zNear) / (zFar - zNear);
            return m;
        }

        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float f = 1F / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5F);
            Matrix4x4 m = zero;
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = -(zFar + zNear) / (zFar - zNear);
            m.m23 = -2F * zFar * zNear / (zFar - zNear);
            m.m32 = -1F;
            return m;
        }

        public Matrix4x4 inverse => Inverse(this);
        // A singular matrix gives Matrix4x4.zero, as in Unity.
        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            double s0 = (double)m.m00 * m.m11 - (double)m.m10 * m.m01;
            double s1 = (double)m.m00 * m.m12 - (double)m.m10 * m.m02;
            double s2 = (double)m.m00 * m.m13 - (double)m.m10 * m.m03;
            double s3 = (double)m.m01 * m.m12 - (double)m.m11 * m.m02;
            double s4 = (double)m.m01 * m.m13 - (double)m.m11 * m.m03;
            double s5 = (double)m.m02 * m.m13 - (double)m.m12 * m.m03;
            double c5 = (double)m.m22 * m.m33 - (double)m.m32 * m.m23;
            double c4 = (double)m.m21 * m.m33 - (double)m.m31 * m.m23;
            double c3 = (double)m.m21 * m.m32 - (double)m.m31 * m.m22;
            double c2 = (double)m.m20 * m.m33 - (double)m.m30 * m.m23;
            double c1 = (double)m.m20 * m.m32 - (double)m.m30 * m.m22;
            double c0 = (double)m.m20 * m.m31 - (double)m.m30 * m.m21;
            double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            if (det == 0.0 || double.IsNaN(det) || double.IsInfinity(det)) return zero;
            double inv = 1.0 / det;
            Matrix4x4 r;
            r.m00 = (float)((m.m11 * c5 - m.m12 * c4 + m.m13 * c3) * inv);
            r.m01 = (float)((-m.m01 * c5 + m.m02 * c4 - m.m03 * c3) * inv);
            r.m02 = (float)((m.m31 * s5 - m.m32 * s4 + m.m33 * s3) * inv);
            r.m03 = (float)((-m.m21 * s5 + m.m22 * s4 - m.m23 * s3) * inv);
            r.m10 = (float)((-m.m10 * c5 + m.m12 * c2 - m.m13 * c1) * inv);
            r.m11 = (float)((m.m00 * c5 - m.m02 * c2 + m.m03 * c1) * inv);
            r.m12 = (float)((-m.m30 * s5 + m.m32 * s2 - m.m33 * s1) * inv);
            r.m13 = (float)((m.m20 * s5 - m.m22 * s2 + m.m23 * s1) * inv);
            r.m20 = (float)((m.m10 * c4 - m.m11 * c2 + m.m13 * c0) * inv);
            r.m21 = (float)((-m.m00 * c4 + m.m01 * c2 - m.m03 * c0) * inv);
            r.m22 = (float)((m.m30 * s4 - m.m31 * s2 + m.m33 * s0) * inv);
            r.m23 = (float)((-m.m20 * s4 + m.m21 * s2 - m.m23 * s0) * inv);
            r.m30 = (float)((-m.m10 * c3 + m.m11 * c1 - m.m12 * c0) * inv);
            r.m31 = (float)((m.m00 * c3 - m.m01 * c1 + m.m02 * c0) * inv);
            r.m32 = (float)((-m.m30 * s3 + m.m31 * s1 - m.m32 * s0) * inv);
            r.m33 = (float)((m.m20 * s3 - m.m21 * s1 + m.m22 * s0) * inv);
            return r;
        }

        public Matrix4x4 transpose => Transpose(this);
        public static Matrix4x4 Transpose(Matrix4x4 m)
            => new Matrix4x4(m.GetRow(0), m.GetRow(1), m.GetRow(2), m.GetRow(3));

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = new Vector3(((Vector3)GetColumn(0)).magnitude, ((Vector3)GetColumn(1)).magnitude, ((Vector3)GetColumn(2)).magnitude);
                Vector3 c0 = GetColumn(0), c1 = GetColumn(1), c2 = GetColumn(2);
                if (Vector3.Dot(Vector3.Cross(c0, c1), c2) < 0F) s.x = -s.x;
                return s;
            }
        }

        public Quaternion rotation
        {
            get
            {
                Vector3 c0 = GetColumn(0), c1 = GetColumn(1), c2 = GetColumn(2);
                if (Vector3.Dot(Vector3.Cross(c0, c1), c2) < 0F) c0 = -c0;
                c0 = c0.normalized;
                c1 = Vector3.ProjectOnPlane(c1, c0).normalized;
                c2 = Vector3.Cross(c0, c1);
                if (c0 == Vector3.zero || c1 == Vector3.zero) return Quaternion.identity;
                return Quaternion.FromBasis(c0, c1, c2);
            }
        }

        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
            => lhs.GetColumn(0) == rhs.GetColumn(0) && lhs.GetColumn(1) == rhs.GetColumn(1) && lhs.GetColumn(2) == rhs.GetColumn(2) && lhs.GetColumn(3) == rhs.GetColumn(3);
        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);
        public bool Equals(Matrix4x4 other)
            => GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1)) && GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));
        public override int GetHashCode()
            => GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            var sb = new System.Text.StringBuilder();
            for (int r = 0; r < 4; r++)
                sb.AppendFormat("{0}\t{1}\t{2}\t{3}\n", this[r, 0].ToString(format, formatProvider), this[r, 1].ToString(format, formatProvider), this[r, 2].ToString(format, formatProvider), this[r, 3].ToString(format, formatProvider));
            return sb.ToString();
        }
    }
}
