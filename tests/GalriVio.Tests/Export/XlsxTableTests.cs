/*
 * Writes a two-row sheet with XlsxTableWriter and reads it back with XlsxTableReader.
 */
using GalriVio.Client.ExportLibrary.Helpers;

namespace GalriVio.Tests.Export;

public class XlsxTableTests
{
    [Fact]
    public void Written_sheet_reads_back_with_its_headers_and_cells()
    {
        using var xlsx = XlsxTableWriter.Write("Leads",
            new[] { "Name", "Email", "Age" },
            new List<IReadOnlyList<object?>>
            {
                new object?[] { "Ada", "ada@example.com", 36 },
                new object?[] { "Linus", null, 54 },
            });

        var table = XlsxTableReader.Read(xlsx);

        Assert.Equal("Leads", table.SheetName);
        Assert.Equal(new[] { "Name", "Email", "Age" }, table.Headers);
        Assert.Equal(2, table.Rows.Count);
        Assert.Equal("ada@example.com", table.Rows[0][1]);
        // The numeric cell 54 reads back as the string "54".
        Assert.Equal("54", table.Rows[1][2]);
    }
}
