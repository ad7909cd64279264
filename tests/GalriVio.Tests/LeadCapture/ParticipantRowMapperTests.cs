/*
 * Checks that ParticipantRowMapper turns a scanned Participant into lead rows, trimming values and
 * dropping blank ones.
 */
using GalriVio.Client.LeadCaptureBadgeLibrary.Services;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models;

namespace GalriVio.Tests.LeadCapture;

public class ParticipantRowMapperTests
{
    [Fact]
    public void Scanned_badge_becomes_lead_rows_without_blank_fields()
    {
        var participant = new Participant
        {
            FirstName = " Ann ",
            LastName = "  ",
            Phone = "555-0100",
            ScanCode = "B-42",
            WorkAddress = new ParticipantAddress { City = "Ghent" },
            Demographics = [new Demographic { Key = "", Description = "Age", Value = "30-39" }],
        };

        var rows = ParticipantRowMapper.Map(participant).Rows;

        // The blank LastName is dropped. The demographic with an empty Key is named from its
        // Description as Demographic.Age, and ScanCode comes last as BadgeId.
        Assert.Equal(new[] { "FirstName", "Phone", "WorkAddress.City", "Demographic.Age", "BadgeId" },
            rows.Select(r => r.ElementId));
        Assert.Equal("Ann", rows[0].Value);
        Assert.Equal("Phone", rows[1].FieldType);
        // With the last name blank, the display name is just the trimmed first name.
        Assert.Equal("Ann", ParticipantRowMapper.DisplayName(participant));
    }
}
