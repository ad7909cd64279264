namespace GalriVio.Client.PrintLibrary.Models;

/// <summary>
/// One test print page offered in the print settings: the paper it is for and the image stored
/// for it. <see cref="AllTestPrintFiles"/> lists the pages the service tries to load, from the
/// embedded "GalriVio.Client.PrintLibrary.TestPrint.{Filename}" resource first, then from the
/// app package.
/// </summary>
public class TestPrintFileViewModel
{
    /// <summary>A test page file and the paper it is drawn for.</summary>
    public sealed record TestPrintFile(string Filename, string PrintPaperName);

    public static IReadOnlyList<TestPrintFile> AllTestPrintFiles { get; } =
    [
        new("TestPrint_4x6.jpg", "4x6"),
        new("TestPrint_2x6.jpg", "2x6"),
        new("TestPrint_5x7.jpg", "5x7"),
        new("TestPrint_6x8.jpg", "6x8"),
    ];

    /// <summary>The paper name, shown in the picker and stored per printer.</summary>
    public string? Name { get; set; }

    public int ImageLocalId { get; set; }
}
