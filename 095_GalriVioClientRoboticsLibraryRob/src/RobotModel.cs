/*
 * Loads robot descriptions from embedded URDF and mesh resources, and computes forward kinematics
 * over them. Each static model is built lazily on first access: `Load` reads the URDF text and
 * walks its revolute and continuous joints from the root link to the tip. It turns each joint into
 * a fixed 4x4 origin transform in millimetres plus a unit rotation axis, and calls `ReadLink` for
 * each link it reaches. `ForwardChain` later multiplies the base, every joint origin and joint
 * rotation in order, and finally the tool transform. `OpenMesh` and `ReadMeshBytes` reuse the same
 * embedded-resource lookup as the URDF loader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.RobotModelLibrary.Models;

/// <summary>
/// Kurulu robot modeli: üreticinin URDF ve STL dosyaları gömülü kaynaktan olduğu gibi okunur.
/// Tek sabit: URDF uzunluk ölçeği (1 uzunluk = 1 m, model 1 uzunluk = 1000 mm) — birim çevrimi, geometri değil.
/// </summary>
public sealed class RobotModel
{
    /// <summary>
    /// URDF uzunluk birimi (metre) başına mm.
    /// </summary>
    public const double MeshUnitToMm = 1000.0;

    /// <summary>
    /// `OpenResource` builds each resource name from this prefix plus the relative path, with
    /// backslashes turned into forward slashes.
    /// </summary>
    private const string ResourcePrefix = "RobotModels/";

    /// <summary>
    /// Joints in chain order from root to tip, so index i here pairs with `jointsDeg[i]` in
    /// `ForwardChain`.
    /// </summary>
    private readonly JointFrame[] _joints;
    /// <summary>
    /// Set to identity in the constructor, so the first pose of every chain sits at the origin.
    /// </summary>
    private readonly double[,] _base;
    /// <summary>
    /// Homogeneous flange-to-TCP transform, with its translation in millimetres.
    /// </summary>
    private readonly double[,] _tool;

    /// <summary>
    /// Reading any of these runs `Load` the first time, so a missing resource or malformed URDF
    /// surfaces as an exception on this access.
    /// </summary>
    public static RobotModel Fr5 => _fr5.Value;
    public static RobotModel Nova5 => _nova5.Value;
    public static RobotModel Iiwa14 => _iiwa14.Value;

    /// <summary>
    /// Builds a new array on each call, which forces all three models to load.
    /// </summary>
    public static IReadOnlyList<RobotModel> All => new RobotModel[] { Fr5, Nova5, Iiwa14 };

    /// <summary>
    /// Matches `Key` ignoring case; a null or unknown key finds nothing and returns null.
    /// </summary>
    public static RobotModel? Find(string? key)
        => All.FirstOrDefault(m => string.Equals(m.Key, key, StringComparison.OrdinalIgnoreCase));

    private RobotModel(
        string key,
        string displayName,
        string urdfText,
        IReadOnlyList<RobotModelLink> links,
        JointFrame[] joints,
        double[,] tool,
        string source,
        string license)
    {
        Key = key;
        DisplayName = displayName;
        UrdfText = urdfText;
        Links = links;
        _joints = joints;
        _tool = tool;
        _base = Identity();
        Source = source;
        License = license;
    }

    public string Key { get; }
    public string DisplayName { get; }
    public int JointCount => _joints.Length;

    /// <summary>Sıra: taban linkinden flanşa; VisualOrigin her linkin kendi çerçevesindeki görsel dönüşüm.</summary>
    public IReadOnlyList<RobotModelLink> Links { get; }

    /// <summary>Gömülü URDF'in tam metni.</summary>
    public string UrdfText { get; }

    public string Source { get; }
    public string License { get; }

    /// <summary>Flanş çerçevesinden TCP'ye sabit dönüşüm.</summary>
    public CartesianPose ToolOffset => ToPose(_tool);

    /// <summary>
    /// Ortak ileri kinematik zinciri: taban → eklemler (sırayla) → flanş → TCP.
    /// Sırayla [taban, her eklemden sonraki çerçeve, TCP] döndürür.
    /// </summary>
    public IReadOnlyList<CartesianPose> ForwardChain(double[] jointsDeg)
    {
        // Extra angles beyond `JointCount` are ignored; too few throws.
        if (jointsDeg is null || jointsDeg.Length < JointCount)
            throw new ArgumentException($"{DisplayName} için {JointCount} eklem gerekir.", nameof(jointsDeg));

        // `Links` holds the root link plus one link per joint, so this capacity equals the result
        // size: base, one pose per joint, then TCP.
        var poses = new List<CartesianPose>(Links.Count + 1);
        var current = _base;
        poses.Add(ToPose(current));
        for (var i = 0; i < _joints.Length; i++)
        {
            var joint = _joints[i];
            // The fixed origin is applied before the joint rotation, matching URDF's
            // parent·origin·rotation order; swapping the two would rotate about the wrong frame.
            current = Multiply(current, joint.Origin);
            // Degrees become radians here; for example 90° becomes π/2, and about axis (0,0,1)
            // that turns x into y.
            current = Multiply(current, AxisAngle(joint.Axis, jointsDeg[i] * Math.PI / 180.0));
            poses.Add(ToPose(current));
        }
        // The tool transform is applied only to the returned TCP pose and is not folded into
        // `current`.
        poses.Add(ToPose(Multiply(current, _tool)));
        return poses;
    }

    /// <summary>Linkin gömülü mesh dosyasını açar.</summary>
    public Stream OpenMesh(RobotModelLink link)
    {
        // A null link or a link without a visual mesh throws instead of trying to open a resource.
        if (link?.MeshPath is null)
            throw new ArgumentException("Bu linkin mesh'i yok.", nameof(link));
        return OpenResource(link.MeshPath);
    }

    /// <summary>Mesh'i tam byte dizisi olarak döndürür.</summary>
    public byte[] ReadMeshBytes(RobotModelLink link)
    {
        using var stream = OpenMesh(link);
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }

    /// <summary>
    /// URDF'i olduğu gibi ayrıştırır; revolute/continuous eklemleri kökten uca sıralı zincire dizer.
    /// </summary>
    private static RobotModel Load(string key, string displayName, string urdfFile,
        double[,] tool, string source, string license)
    {
        string text;
        // The full text is read once; it is both parsed and stored as `UrdfText`.
        using (var reader = new StreamReader(OpenResource(urdfFile)))
        {
            text = reader.ReadToEnd();
        }

        var root = XDocument.Parse(text).Root
                   ?? throw new InvalidDataException($"{urdfFile}: URDF kökü yok.");

        // `ToDictionary` throws if two links share a name.
        var linksByName = root.Elements("link").ToDictionary(l => (string)l.Attribute("name")!, l => l);
        // Only revolute and continuous joints become chain edges, so links reached only through
        // other joint types are never added to `Links`.
        var edges = root.Elements("joint")
            .Where(j => (string?)j.Attribute("type") is "revolute" or "continuous")
            .ToList();

        var children = new HashSet<string>(edges.Select(j => (string)j.Element("child")!.Attribute("link")!));
        // The root is the first parent that is no edge's child; `First` throws if the URDF has no
        // such joints.
        var rootName = edges.Select(j => (string)j.Element("parent")!.Attribute("link")!)
                            .First(p => !children.Contains(p));

        var links = new List<RobotModelLink> { ReadLink(linksByName[rootName]) };
        var joints = new List<JointFrame>();
        var parent = rootName;
        while (true)
        {
            // Follows the first edge leaving the current link; any other branch is skipped, and
            // the walk ends at a link with no outgoing edge.
            var edge = edges.FirstOrDefault(x => (string)x.Element("parent")!.Attribute("link")! == parent);
            if (edge is null)
                break;

            var o = edge.Element("origin");
            // A missing origin leaves `Vec` returning zeros, which gives an identity transform.
            var xyz = Vec(o?.Attribute("xyz")?.Value);
            var rpy = Vec(o?.Attribute("rpy")?.Value);
            // With no axis element the joint rotates about x.
            var axis = Vec(edge.Element("axis")?.Attribute("xyz")?.Value ?? "1 0 0");
            // Metres become millimetres before the rotation is appended; for example an xyz of "0
            // 0 0.152" becomes a 152 mm offset along z.
            joints.Add(new JointFrame(
                (string)edge.Attribute("name")!,
                Multiply(Translate(xyz[0] * MeshUnitToMm, xyz[1] * MeshUnitToMm, xyz[2] * MeshUnitToMm),
                    Rpy(rpy[0], rpy[1], rpy[2])),
                Normalize(axis)));

            parent = (string)edge.Element("child")!.Attribute("link")!;
            links.Add(ReadLink(linksByName[parent]));
        }

        return new RobotModel(key, displayName, text, links, [.. joints], tool, source, license);
    }

    private static RobotModelLink ReadLink(XElement link)
    {
        var visual = link.Element("visual");
        var meshFile = visual?.Element("geometry")?.Element("mesh")?.Attribute("filename")?.Value;
        string? meshPath = null;
        if (meshFile is not null)
        {
            // URDF'ler "package://dobot_description/meshes/nova5/base_link.stl" veya "meshes/fr5/link_1.STL" gösteriyor
            meshPath = meshFile.StartsWith("package://", StringComparison.Ordinal)
                ? meshFile[(meshFile.IndexOf('/', "package://".Length) + 1)..]
                : meshFile;
        }

        // Stays null only when the link has no visual element; a visual without an origin yields
        // an identity pose.
        CartesianPose? visualOrigin = null;
        if (visual is not null)
        {
            var o = visual.Element("origin");
            var xyz = Vec(o?.Attribute("xyz")?.Value);
            var rpy = Vec(o?.Attribute("rpy")?.Value);
            visualOrigin = ToPose(Multiply(
                Translate(xyz[0] * MeshUnitToMm, xyz[1] * MeshUnitToMm, xyz[2] * MeshUnitToMm),
                Rpy(rpy[0], rpy[1], rpy[2])));
        }

        double[]? color = null;
        var rgba = visual?.Element("material")?.Element("color")?.Attribute("rgba")?.Value;
        // Parsed as four numbers; missing components stay 0.
        if (rgba is not null)
            color = Vec(rgba, 4);

        return new RobotModelLink((string)link.Attribute("name")!, meshPath, visualOrigin, color);
    }

    // ---------------------------------------------------------------------
    // Gömülü kaynak + matris matematiği
    // ---------------------------------------------------------------------

    private static Stream OpenResource(string relativePath)
    {
        // For example "meshes\a\b.stl" becomes "RobotModels/meshes/a/b.stl".
        var name = ResourcePrefix + relativePath.Replace('\\', '/');
        // A null result from the manifest lookup becomes a `FileNotFoundException` carrying the
        // resource name.
        return typeof(RobotModel).Assembly.GetManifestResourceStream(name)
               ?? throw new FileNotFoundException("Gömülü model dosyası yok: " + name, name);
    }

    /// <summary>
    /// Parses up to n whitespace-separated numbers with the invariant culture. Null or blank input
    /// gives all zeros, fewer parts leave trailing zeros, extra parts are ignored, and a
    /// non-numeric part throws.
    /// </summary>
    private static double[] Vec(string? s, int n = 3)
    {
        var v = new double[n];
        if (string.IsNullOrWhiteSpace(s)) return v;
        var parts = s.Split([' ', '\t', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < n && i < parts.Length; i++)
            v[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
        return v;
    }

    private static double[,] Identity() => new double[,]
    {
        { 1, 0, 0, 0 },
        { 0, 1, 0, 0 },
        { 0, 0, 1, 0 },
        { 0, 0, 0, 1 }
    };

    private static double[,] Translate(double x, double y, double z) => new double[,]
    {
        { 1, 0, 0, x },
        { 0, 1, 0, y },
        { 0, 0, 1, z },
        { 0, 0, 0, 1 }
    };

    /// <summary>
    /// Rotation about z only; here it is used to turn one tool offset by π.
    /// </summary>
    private static double[,] RotZ(double a)
    {
        var t = Identity();
        t[0, 0] = Math.Cos(a); t[0, 1] = -Math.Sin(a);
        t[1, 0] = Math.Sin(a); t[1, 1] = Math.Cos(a);
        return t;
    }

    /// <summary>URDF rpy — R = Rz(y)·Ry(p)·Rx(r).</summary>
    private static double[,] Rpy(double r, double p, double y)
    {
        var cr = Math.Cos(r); var sr = Math.Sin(r);
        var cp = Math.Cos(p); var sp = Math.Sin(p);
        var cy = Math.Cos(y); var sy = Math.Sin(y);
        return new double[,]
        {
            { cy * cp, cy * sp * sr - sy * cr, cy * sp * cr + sy * sr, 0 },
            { sy * cp, sy * sp * sr + cy * cr, sy * sp * cr - cy * sr, 0 },
            { -sp, cp * sr, cp * cr, 0 },
            { 0, 0, 0, 1 }
        };
    }

    /// <summary>Rodrigues, eksen birim olmalı.</summary>
    private static double[,] AxisAngle(double[] k, double a)
    {
        var c = Math.Cos(a); var s = Math.Sin(a); var v = 1 - c;
        var kx = k[0]; var ky = k[1]; var kz = k[2];
        return new double[,]
        {
            { c + kx * kx * v, kx * ky * v - kz * s, kx * kz * v + ky * s, 0 },
            { ky * kx * v + kz * s, c + ky * ky * v, ky * kz * v - kx * s, 0 },
            { kz * kx * v - ky * s, kz * ky * v + kx * s, c + kz * kz * v, 0 },
            { 0, 0, 0, 1 }
        };
    }

    private static double[] Normalize(double[] v)
    {
        // A near-zero axis falls back to x instead of dividing by zero.
        var n = Math.Sqrt((v[0] * v[0]) + (v[1] * v[1]) + (v[2] * v[2]));
        return n < 1e-12 ? [1, 0, 0] : [v[0] / n, v[1] / n, v[2] / n];
    }

    /// <summary>
    /// Plain 4x4 product into a new array; the inputs are left unchanged, and a·b expresses b
    /// inside a's frame.
    /// </summary>
    private static double[,] Multiply(double[,] a, double[,] b)
    {
        var r = new double[4, 4];
        for (var i = 0; i < 4; i++)
            for (var j = 0; j < 4; j++)
            {
                var sum = 0.0;
                for (var k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                r[i, j] = sum;
            }
        return r;
    }

    /// <summary>
    /// Position comes from the last column and rotation from the upper-left 3x3; the bottom row is
    /// dropped.
    /// </summary>
    private static CartesianPose ToPose(double[,] t)
    {
        var r = new double[3, 3];
        for (var i = 0; i < 3; i++)
            for (var j = 0; j < 3; j++)
                r[i, j] = t[i, j];
        return new CartesianPose([t[0, 3], t[1, 3], t[2, 3]], r);
    }

    // ---------------------------------------------------------------------
    // Modeller — URDF'ler gömülü kaynaktan değiştirilmeden yüklenir.
    // ---------------------------------------------------------------------

    private static readonly Lazy<RobotModel> _fr5 = new(() => Load(
        key: "fr5",
        displayName: "Fairino FR5",
        urdfFile: "fairino5_v6.urdf",
        tool: Translate(0, 0, 100),
        source: "FAIRINO resmî frcobot_ros2 deposu, fairino_description/urdf/fairino5_v6.urdf + meshes/fairino5_v6 (commit eea6fb85abd4f3d6beb5913eaab37bf2161a220b), değiştirilmeden.",
        license: "Beyan edilmemiş: depo lisans dosyası yok, package.xml 'TODO: License declaration' (2026-12-01 kontrol edildi). Üreticinin herkese açık yayınladığı model; ticari dağıtım kararı Kerem'de."));

    /// <summary>
    /// Translation first, then a π turn about z, so the TCP frame sits 251.7 mm out with its x and
    /// y flipped.
    /// </summary>
    private static readonly Lazy<RobotModel> _nova5 = new(() => Load(
        key: "nova5",
        displayName: "Dobot Nova 5",
        urdfFile: "nova5_robot.urdf",
        tool: Multiply(Translate(0, 0, 251.7), RotZ(Math.PI)),
        source: "Dobot resmî TCP-IP-ROS-6AXis deposu, dobot_description/urdf/nova5_robot.urdf + meshes/nova5 (sha 0924e785), değiştirilmeden.",
        license: "MIT (Dobot-Arm/TCP-IP-ROS-6AXis; dobot_description/package.xml <license>MIT</license>, 2026-12-01 kontrol edildi)."));

    private static readonly Lazy<RobotModel> _iiwa14 = new(() => Load(
        key: "iiwa14",
        displayName: "KUKA LBR iiwa 14 R820",
        urdfFile: "iiwa14_model.urdf",
        tool: Translate(0, 0, 45),
        source: "bulletphysics/bullet3 data/kuka_iiwa/model.urdf + meshes (commit d3afe761), değiştirilmeden; model Robert Krug & Todor Stoyanov (AASS).",
        license: "BSD 3-madde (URDF başlığındaki LICENSE bloğu, Copyright (c) 2015 Krug & Stoyanov, AASS Research Center)."));

    /// <summary>
    /// Holds a joint's fixed origin transform in millimetres and its unit rotation axis, both built
    /// in `Load`.
    /// </summary>
    private sealed class JointFrame
    {
        public JointFrame(string name, double[,] origin, double[] axis)
        {
            Name = name;
            Origin = origin;
            Axis = axis;
        }

        public string Name { get; }
        public double[,] Origin { get; }
        public double[] Axis { get; }
    }
}

/// <summary>Bir robot linkinin görsel kaynağı: mesh yolu (varsa) + URDF visual/origin değeri.</summary>
public sealed class RobotModelLink
{
    /// <summary>
    /// When present, `colorRgba` has exactly four entries, since `ReadLink` parses it with
    /// `Vec(rgba, 4)`.
    /// </summary>
    public RobotModelLink(string name, string? meshPath, CartesianPose? visualOrigin, double[]? colorRgba)
    {
        Name = name;
        MeshPath = meshPath;
        VisualOrigin = visualOrigin;
        ColorRgba = colorRgba;
    }

    public string Name { get; }
    /// <summary>URDF'teki filename'den package:// öneki ayıklanmış, örn. "meshes/fr5/base_link.STL". null ise mesh yok.</summary>
    public string? MeshPath { get; }
    /// <summary>
    /// Null when the URDF link has no visual element.
    /// </summary>
    public CartesianPose? VisualOrigin { get; }
    public double[]? ColorRgba { get; }
}
