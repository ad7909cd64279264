using System;
using System.Collections.Generic;
using GalriVio.Client.ImageProcessorLibrary.Enums;
using GalriVio.Client.ImageProcessorLibrary.Models;

namespace GalriVio.Client.ImageProcessorLibrary.Helpers;

/// <summary>
/// Maps user-facing filter names (the strings a UI dropdown binds to) to concrete
/// <see cref="ColorFilterStep"/> lists.
/// Keeping the matrices here centralises the "what does sepia look like" decision in one file.
/// Callers that want their own filter set should construct <see cref="ColorFilterStep"/>s directly.
/// </summary>
public static class ColorFilterCatalog
{
    /// <summary>
    /// Returns the step pipeline for a named filter, or null when no transformation is needed
    /// (filter == null, "", or "none"). Recognised names: grayscale, sepia, vintage, warm,
    /// cool, highcontrast, fade, invert. Unknown names return null (no-op).
    /// </summary>
    public static IReadOnlyList<ColorFilterStep>? GetSteps(string? filter)
    {
        // Matching is case-sensitive, so "Sepia" or "NONE" fall through and return null.
        if (string.IsNullOrEmpty(filter) || filter == "none")
        {
            return null;
        }

        // Array order is the step order in the pipeline. Reordering vintage or fade changes the
        // result, because the contrast bias does not commute with scaling.
        return filter switch
        {
            "grayscale" => new[] { Mat(GrayscaleMatrix()) },
            "sepia" => new[] { Mat(SepiaMatrix(1f)) },
            "vintage" => new[] { Mat(SepiaMatrix(0.4f)), Contrast(0.9f), Mat(BrightnessMatrix(0.95f)) },
            "warm" => new[] { Mat(SepiaMatrix(0.2f)), Mat(SaturateMatrix(1.4f)), Mat(BrightnessMatrix(1.05f)) },
            "cool" => new[] { Mat(SaturateMatrix(0.8f)), Mat(BrightnessMatrix(1.05f)), Mat(HueRotateMatrix(15f)) },
            "highcontrast" => new[] { Contrast(1.5f), Mat(SaturateMatrix(1.2f)) },
            "fade" => new[] { Mat(BrightnessMatrix(1.1f)), Mat(SaturateMatrix(0.6f)), Contrast(0.85f) },
            "invert" => new[] { new ColorFilterStep(ColorFilterStepKind.Invert) },
            _ => null,
        };
    }

    // ── private builders ───────────────────────────────────────────────────────

    private static ColorFilterStep Mat(float[]? m) => new(ColorFilterStepKind.Matrix, m);

    /// <summary>
    /// Contrast is its own step kind carrying only the amount, and ContrastMatrix is not involved
    /// here.
    /// </summary>
    private static ColorFilterStep Contrast(float c) => new(ColorFilterStepKind.Contrast, Amount: c);

    /// <summary>5x4 luma-weighted greyscale (BT.709 weights).</summary>
    public static float[] GrayscaleMatrix() => new float[]
    {
        0.2126f, 0.7152f, 0.0722f, 0f, 0f,
        0.2126f, 0.7152f, 0.0722f, 0f, 0f,
        0.2126f, 0.7152f, 0.0722f, 0f, 0f,
        0f,      0f,      0f,      1f, 0f,
    };

    /// <summary>Sepia with a thumb on the sepia amount (1.0 = full sepia, 0.5 = mellow).</summary>
    public static float[] SepiaMatrix(float amount)
    {
        // Layout is 5x4 with rows R, G, B, A and a fifth offset column. Amount 0 gives identity
        // and 1 gives full sepia. At 0.4, the red row is 0.757, 0.308, 0.076.
        var t = amount; var f = 1f - t;
        return new float[]
        {
            f + t*0.393f, t*0.769f,     t*0.189f,     0f, 0f,
            t*0.349f,     f + t*0.686f, t*0.168f,     0f, 0f,
            t*0.272f,     t*0.534f,     f + t*0.131f, 0f, 0f,
            0f,           0f,           0f,           1f, 0f,
        };
    }

    /// <summary>Saturation: 0 = grayscale, 1 = no change, 2 = double saturation.</summary>
    public static float[] SaturateMatrix(float s)
    {
        // Each colour row sums to 1, so greys stay grey. s = 0 reproduces GrayscaleMatrix's BT.709
        // weights.
        var ir = (1f - s) * 0.2126f; var ig = (1f - s) * 0.7152f; var ib = (1f - s) * 0.0722f;
        return new float[]
        {
            ir + s, ig,     ib,     0f, 0f,
            ir,     ig + s, ib,     0f, 0f,
            ir,     ig,     ib + s, 0f, 0f,
            0f,     0f,     0f,     1f, 0f,
        };
    }

    /// <summary>Brightness scale: 1 = unchanged, 1.1 = +10%, 0.9 = -10%.</summary>
    public static float[] BrightnessMatrix(float b) => new float[]
    {
        b, 0f, 0f, 0f, 0f,
        0f, b, 0f, 0f, 0f,
        0f, 0f, b, 0f, 0f,
        0f, 0f, 0f, 1f, 0f,
    };

    /// <summary>
    /// Contrast around mid-grey using the classic (1 - c) / 2 bias. c = 1 is identity,
    /// c &gt; 1 increases contrast.
    /// </summary>
    public static float[] ContrastMatrix(float c)
    {
        // The bias assumes channels in 0..1. With c = 1.5, bias is -0.25, so 0.5 stays 0.5 and 1.0
        // becomes 1.25.
        var bias = (1f - c) / 2f;
        return new float[]
        {
            c, 0f, 0f, 0f, bias,
            0f, c, 0f, 0f, bias,
            0f, 0f, c, 0f, bias,
            0f, 0f, 0f, 1f, 0f,
        };
    }

    /// <summary>Rotate hue by <paramref name="degrees"/> around the grey axis.</summary>
    public static float[] HueRotateMatrix(float degrees)
    {
        // At 0 degrees, cos is 1 and sin is 0, so each diagonal term sums to 1 and the matrix is
        // identity.
        var rad = degrees * (float)System.Math.PI / 180f; var c = MathF.Cos(rad); var s = MathF.Sin(rad);
        return new float[]
        {
            0.213f + c*0.787f - s*0.213f, 0.715f - c*0.715f - s*0.715f, 0.072f - c*0.072f + s*0.928f, 0f, 0f,
            0.213f - c*0.213f + s*0.143f, 0.715f + c*0.285f + s*0.140f, 0.072f - c*0.072f - s*0.283f, 0f, 0f,
            0.213f - c*0.213f - s*0.787f, 0.715f - c*0.715f + s*0.715f, 0.072f + c*0.928f + s*0.072f, 0f, 0f,
            0f,                           0f,                           0f,                           1f, 0f,
        };
    }

    public static float[] InvertMatrix() => new float[]
    {
        -1f,  0f,  0f,  0f, 1f,
         0f, -1f,  0f,  0f, 1f,
         0f,  0f, -1f,  0f, 1f,
         0f,  0f,  0f,  1f, 0f,
    };
}
