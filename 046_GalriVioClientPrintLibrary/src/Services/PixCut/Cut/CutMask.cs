namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Görselden kesim maskesi çıkarır ve maske üzerinde şişirme/aşındırma yapar.
///
/// Maske kaynağı sırayla: saydamlık (pikselin en az %1'i yarı saydamdan az opaksa), kenarlardan
/// okunan düz renkli zemin, yoksa beyaz zemin (her kanalı eşik ve üstü olan piksel).
/// </summary>
public static class CutMask
{
    /// <summary>Bu opaklığın altındaki piksel saydam zemin sayılır.</summary>
    private const int AlphaCutoff = 128;

    /// <summary>Renkli zemini, sınır payıyla ön plandan ayıran renk uzaklığı.</summary>
    private const double BackgroundTolerance = 28d;

    /// <summary>Her kanalı bu değer ve üstünde olan zemin rengi beyaz sayılır, renkli değil.</summary>
    private const int WhiteLevel = 240;

    public static BinaryMask Binarize(CutRaster image, BinarizeOptions? options, out MaskSource source)
    {
        options ??= new BinarizeOptions();
        int width = image.Width, height = image.Height;
        byte[] rgba = image.Data;
        var mask = new BinaryMask(width, height);
        byte[] data = mask.Data;
        int pixels = width * height;

        int transparent = 0;
        for (int i = 0; i < pixels; i++)
            if (rgba[i * 4 + 3] < AlphaCutoff) transparent++;

        // En az %1 saydam piksel: görselin kendi saydamlığı maskedir.
        if (transparent * 100L >= pixels)
        {
            source = MaskSource.Alpha;
            for (int i = 0; i < pixels; i++)
                data[i] = rgba[i * 4 + 3] >= AlphaCutoff ? (byte)255 : (byte)0;
            return mask;
        }

        if (DetectColoredBackground(image, BackgroundTolerance) is { } bg)
        {
            source = MaskSource.BackgroundColor;
            double limit = BackgroundTolerance * BackgroundTolerance;
            for (int i = 0; i < pixels; i++)
                data[i] = ColorDistanceSquared(rgba, i * 4, bg) > limit ? (byte)255 : (byte)0;
            return mask;
        }

        source = MaskSource.WhiteBackground;
        double threshold = options.Threshold;
        for (int i = 0; i < pixels; i++)
        {
            int o = i * 4;
            bool white = rgba[o] >= threshold && rgba[o + 1] >= threshold && rgba[o + 2] >= threshold;
            data[i] = white ? (byte)0 : (byte)255;
        }
        return mask;
    }

    /// <summary>
    /// Görselin kenar pikselleri opak ve tek bir renkteyse (en az %90'ı ortanca renge
    /// <paramref name="tolerance"/> uzaklığında) ve bu renk beyaz değilse o renk; yoksa null.
    /// </summary>
    public static (byte R, byte G, byte B)? DetectColoredBackground(CutRaster image, double tolerance)
    {
        var border = BorderOffsets(image.Width, image.Height);
        if (border.Count == 0)
            return null;

        byte[] rgba = image.Data;
        int opaque = 0;
        var reds = new List<byte>(border.Count);
        var greens = new List<byte>(border.Count);
        var blues = new List<byte>(border.Count);
        foreach (int o in border)
        {
            if (rgba[o + 3] < AlphaCutoff) continue;
            opaque++;
            reds.Add(rgba[o]);
            greens.Add(rgba[o + 1]);
            blues.Add(rgba[o + 2]);
        }
        if (opaque * 10L < border.Count * 9L)
            return null;

        reds.Sort();
        greens.Sort();
        blues.Sort();
        var color = (R: reds[reds.Count / 2], G: greens[greens.Count / 2], B: blues[blues.Count / 2]);
        if (color.R >= WhiteLevel && color.G >= WhiteLevel && color.B >= WhiteLevel)
            return null;

        double limit = tolerance * tolerance;
        int matching = 0;
        foreach (int o in border)
            if (rgba[o + 3] >= AlphaCutoff && ColorDistanceSquared(rgba, o, color) <= limit) matching++;
        return matching * 10L >= border.Count * 9L ? color : null;
    }

    /// <summary>
    /// Kenardan başlayarak zemin rengine <paramref name="tolerance"/> uzaklıktaki bitişik
    /// pikselleri beyaza çeker (opaklık korunur). Değişen piksel sayısını döndürür.
    /// </summary>
    public static int WhitenBackground(CutRaster image, (byte R, byte G, byte B) background, double tolerance)
    {
        int width = image.Width, height = image.Height;
        byte[] rgba = image.Data;
        double limit = tolerance * tolerance;
        var visited = new bool[width * height];
        var stack = new Stack<int>();
        foreach (int o in BorderOffsets(width, height))
        {
            int index = o / 4;
            if (!visited[index] && ColorDistanceSquared(rgba, o, background) <= limit)
            {
                visited[index] = true;
                stack.Push(index);
            }
        }

        int whitened = 0;
        while (stack.Count > 0)
        {
            int index = stack.Pop();
            int o = index * 4;
            rgba[o] = rgba[o + 1] = rgba[o + 2] = 255;
            whitened++;
            int x = index % width, y = index / width;
            Visit(x - 1, y);
            Visit(x + 1, y);
            Visit(x, y - 1);
            Visit(x, y + 1);
        }
        return whitened;

        void Visit(int x, int y)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            int index = y * width + x;
            if (visited[index] || ColorDistanceSquared(rgba, index * 4, background) > limit) return;
            visited[index] = true;
            stack.Push(index);
        }
    }

    /// <summary>Şekli <paramref name="radius"/> piksel şişirir; yarıçap 0 ve altı kopya döndürür.</summary>
    public static BinaryMask Dilate(BinaryMask mask, double radius, KernelShape shape)
    {
        if (radius <= 0)
            return mask.Clone();
        int width = mask.Width, height = mask.Height;
        var sites = new bool[width * height];
        for (int i = 0; i < sites.Length; i++)
            sites[i] = mask.Data[i] == 255;
        double[] distance = DistanceTransform.Squared(sites, width, height);
        double limit = radius * radius;
        var result = new BinaryMask(width, height);
        for (int i = 0; i < sites.Length; i++)
            result.Data[i] = distance[i] <= limit ? (byte)255 : (byte)0;
        return result;
    }

    /// <summary>
    /// Şekli <paramref name="radius"/> piksel aşındırır: en yakın zemin pikseli (görselin dışı da
    /// zemindir) yarıçaptan uzaksa piksel kalır. Yarıçap 0 ve altı kopya döndürür.
    /// </summary>
    public static BinaryMask Erode(BinaryMask mask, double radius, KernelShape shape)
    {
        if (radius <= 0)
            return mask.Clone();
        int width = mask.Width, height = mask.Height;
        var sites = new bool[width * height];
        for (int i = 0; i < sites.Length; i++)
            sites[i] = mask.Data[i] != 255;
        double[] distance = DistanceTransform.Squared(sites, width, height);
        double limit = radius * radius;
        var result = new BinaryMask(width, height);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int i = y * width + x;
                if (mask.Data[i] != 255) continue;
                // The nearest pixel outside the image is just past the closest edge.
                double edge = Math.Min(Math.Min(x + 1, y + 1), Math.Min(width - x, height - y));
                double nearest = Math.Min(distance[i], edge * edge);
                result.Data[i] = nearest > limit ? (byte)255 : (byte)0;
            }
        }
        return result;
    }

    private static double ColorDistanceSquared(byte[] rgba, int offset, (byte R, byte G, byte B) color)
    {
        double dr = rgba[offset] - color.R, dg = rgba[offset + 1] - color.G, db = rgba[offset + 2] - color.B;
        return dr * dr + dg * dg + db * db;
    }

    /// <summary>Kenar piksellerinin RGBA bayt ofsetleri, her piksel bir kez.</summary>
    private static List<int> BorderOffsets(int width, int height)
    {
        var offsets = new List<int>();
        if (width <= 0 || height <= 0)
            return offsets;
        for (int x = 0; x < width; x++)
        {
            offsets.Add(x * 4);
            if (height > 1) offsets.Add(((height - 1) * width + x) * 4);
        }
        for (int y = 1; y < height - 1; y++)
        {
            offsets.Add(y * width * 4);
            if (width > 1) offsets.Add((y * width + width - 1) * 4);
        }
        return offsets;
    }
}
