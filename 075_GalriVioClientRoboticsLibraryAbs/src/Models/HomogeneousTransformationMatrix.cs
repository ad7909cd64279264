namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// 4x4 homogeneous transform (rotation + translation), row-major: Mrc is row r, column c.
/// The last column holds the translation and the bottom row is (0, 0, 0, 1). Applied to a point
/// as M · (x, y, z, 1); chained transforms multiply from the base outwards (parent · child).
/// </summary>
public readonly struct HomogeneousTransformationMatrix
{
    private readonly double _m11, _m12, _m13, _m14;
    private readonly double _m21, _m22, _m23, _m24;
    private readonly double _m31, _m32, _m33, _m34;
    private readonly double _m41, _m42, _m43, _m44;

    /// <summary>The sixteen entries row by row.</summary>
    public HomogeneousTransformationMatrix(
        double m11, double m12, double m13, double m14,
        double m21, double m22, double m23, double m24,
        double m31, double m32, double m33, double m34,
        double m41, double m42, double m43, double m44)
    {
        _m11 = m11; _m12 = m12; _m13 = m13; _m14 = m14;
        _m21 = m21; _m22 = m22; _m23 = m23; _m24 = m24;
        _m31 = m31; _m32 = m32; _m33 = m33; _m34 = m34;
        _m41 = m41; _m42 = m42; _m43 = m43; _m44 = m44;
    }

    public static HomogeneousTransformationMatrix Identity => new(
        1, 0, 0, 0,
        0, 1, 0, 0,
        0, 0, 1, 0,
        0, 0, 0, 1);

    /// <summary>Pure translation by (x, y, z).</summary>
    public static HomogeneousTransformationMatrix CreateTranslation(double x, double y, double z) => new(
        1, 0, 0, x,
        0, 1, 0, y,
        0, 0, 1, z,
        0, 0, 0, 1);

    /// <summary>Origin of this frame in the parent frame (last column).</summary>
    public TranslationMatrix Translation => new(_m14, _m24, _m34);

    public RotationMatrix Rotation => new(
        _m11, _m12, _m13,
        _m21, _m22, _m23,
        _m31, _m32, _m33);

    /// <summary>This frame's z axis in the parent frame (third column).</summary>
    public TranslationMatrix ZAxis => new(_m13, _m23, _m33);

    /// <summary>
    /// Inverse of a rigid transform: Rᵀ and −Rᵀ·t. The rotation block is taken as orthonormal.
    /// </summary>
    public HomogeneousTransformationMatrix Inverse()
    {
        double tx = -((_m11 * _m14) + (_m21 * _m24) + (_m31 * _m34));
        double ty = -((_m12 * _m14) + (_m22 * _m24) + (_m32 * _m34));
        double tz = -((_m13 * _m14) + (_m23 * _m24) + (_m33 * _m34));
        return new HomogeneousTransformationMatrix(
            _m11, _m21, _m31, tx,
            _m12, _m22, _m32, ty,
            _m13, _m23, _m33, tz,
            0, 0, 0, 1);
    }

    /// <summary>
    /// Euler angles (radians) of the rotation block for R = Rx(X)·Ry(Y)·Rz(Z). At Y = ±90° X and Z
    /// turn about the same axis; Z is then taken as 0.
    /// </summary>
    public TranslationMatrix GetEulerAnglesXYZ()
    {
        double y = Math.Asin(Math.Clamp(_m13, -1, 1));
        if (Math.Abs(_m13) > 1 - 1e-9)
        {
            return new TranslationMatrix(Math.Atan2(_m32, _m22), y, 0);
        }
        return new TranslationMatrix(Math.Atan2(-_m23, _m33), y, Math.Atan2(-_m12, _m11));
    }

    public static HomogeneousTransformationMatrix operator *(HomogeneousTransformationMatrix a, HomogeneousTransformationMatrix b) => new(
        (a._m11 * b._m11) + (a._m12 * b._m21) + (a._m13 * b._m31) + (a._m14 * b._m41),
        (a._m11 * b._m12) + (a._m12 * b._m22) + (a._m13 * b._m32) + (a._m14 * b._m42),
        (a._m11 * b._m13) + (a._m12 * b._m23) + (a._m13 * b._m33) + (a._m14 * b._m43),
        (a._m11 * b._m14) + (a._m12 * b._m24) + (a._m13 * b._m34) + (a._m14 * b._m44),
        (a._m21 * b._m11) + (a._m22 * b._m21) + (a._m23 * b._m31) + (a._m24 * b._m41),
        (a._m21 * b._m12) + (a._m22 * b._m22) + (a._m23 * b._m32) + (a._m24 * b._m42),
        (a._m21 * b._m13) + (a._m22 * b._m23) + (a._m23 * b._m33) + (a._m24 * b._m43),
        (a._m21 * b._m14) + (a._m22 * b._m24) + (a._m23 * b._m34) + (a._m24 * b._m44),
        (a._m31 * b._m11) + (a._m32 * b._m21) + (a._m33 * b._m31) + (a._m34 * b._m41),
        (a._m31 * b._m12) + (a._m32 * b._m22) + (a._m33 * b._m32) + (a._m34 * b._m42),
        (a._m31 * b._m13) + (a._m32 * b._m23) + (a._m33 * b._m33) + (a._m34 * b._m43),
        (a._m31 * b._m14) + (a._m32 * b._m24) + (a._m33 * b._m34) + (a._m34 * b._m44),
        (a._m41 * b._m11) + (a._m42 * b._m21) + (a._m43 * b._m31) + (a._m44 * b._m41),
        (a._m41 * b._m12) + (a._m42 * b._m22) + (a._m43 * b._m32) + (a._m44 * b._m42),
        (a._m41 * b._m13) + (a._m42 * b._m23) + (a._m43 * b._m33) + (a._m44 * b._m43),
        (a._m41 * b._m14) + (a._m42 * b._m24) + (a._m43 * b._m34) + (a._m44 * b._m44));

    /// <summary>Transforms a point: M · (x, y, z, 1).</summary>
    public static TranslationMatrix operator *(HomogeneousTransformationMatrix m, TranslationMatrix p) => new(
        (m._m11 * p.X) + (m._m12 * p.Y) + (m._m13 * p.Z) + m._m14,
        (m._m21 * p.X) + (m._m22 * p.Y) + (m._m23 * p.Z) + m._m24,
        (m._m31 * p.X) + (m._m32 * p.Y) + (m._m33 * p.Z) + m._m34);
}
