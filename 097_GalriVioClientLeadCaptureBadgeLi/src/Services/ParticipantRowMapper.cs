/*
 * Flattens a participant into an ordered list of labelled rows for lead capture and picks a
 * display name for it. Map adds the scalar fields first, then the work and home address parts,
 * then each demographic, and finally the identifiers. Every write goes through Add, which skips
 * blank values and trims the rest. Element ids are property names or dotted prefixes such as
 * WorkAddress.City, while labels are human-readable text.
 */
using GalriVio.LeadCaptureBadgeLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.Services;

public static class ParticipantRowMapper
{
    /// <summary>
    /// A null participant yields an entry with an empty row list, never null.
    /// </summary>
    public static LeadCaptureDataEntry Map(Participant participant)
    {
        LeadCaptureDataEntry entry = new()
        {
            Rows = []
        };

        if (participant is null)
        {
            return entry;
        }

        Participant p = participant;

        Add(entry, nameof(Participant.FirstName), "First Name", p.FirstName);
        Add(entry, nameof(Participant.MiddleInitial), "Middle Initial", p.MiddleInitial);
        Add(entry, nameof(Participant.LastName), "Last Name", p.LastName);
        Add(entry, nameof(Participant.Prefix), "Prefix", p.Prefix);
        Add(entry, nameof(Participant.Suffix), "Suffix", p.Suffix);
        Add(entry, nameof(Participant.Nickname), "Nickname", p.Nickname);
        Add(entry, nameof(Participant.Credentials), "Credentials", p.Credentials);
        Add(entry, nameof(Participant.Email), "Email", p.Email);
        // Only this row gets the Phone field type; every other row uses the Normal default.
        Add(entry, nameof(Participant.Phone), "Phone", p.Phone, "Phone");
        Add(entry, nameof(Participant.PhoneExtension), "Phone Extension", p.PhoneExtension);
        Add(entry, nameof(Participant.Fax), "Fax", p.Fax);
        Add(entry, nameof(Participant.Pager), "Pager", p.Pager);
        Add(entry, nameof(Participant.Company), "Company", p.Company);
        Add(entry, nameof(Participant.Company2), "Company 2", p.Company2);
        Add(entry, nameof(Participant.Department), "Department", p.Department);
        Add(entry, nameof(Participant.Title), "Title", p.Title);
        Add(entry, nameof(Participant.Profession), "Profession", p.Profession);
        Add(entry, nameof(Participant.Designation), "Designation", p.Designation);
        Add(entry, nameof(Participant.Url), "Website", p.Url);
        Add(entry, nameof(Participant.Association), "Association", p.Association);
        Add(entry, nameof(Participant.Qualification), "Qualification", p.Qualification);
        Add(entry, nameof(Participant.Demographic), "Demographic", p.Demographic);
        Add(entry, nameof(Participant.SelectYourPrimaryProfessionalRole), "Primary Professional Role", p.SelectYourPrimaryProfessionalRole);
        Add(entry, nameof(Participant.WhatIsAreYourPrimaryAreaOfSpecialtySelectUpToThree), "Primary Area of Specialty", p.WhatIsAreYourPrimaryAreaOfSpecialtySelectUpToThree);
        Add(entry, nameof(Participant.Contact), "Contact", p.Contact);
        Add(entry, nameof(Participant.Event), "Event", p.Event);
        Add(entry, nameof(Participant.UserDefined1), "User Defined 1", p.UserDefined1);
        Add(entry, nameof(Participant.UserDefined2), "User Defined 2", p.UserDefined2);
        Add(entry, nameof(Participant.UserDefined3), "User Defined 3", p.UserDefined3);
        Add(entry, nameof(Participant.UserDefined4), "User Defined 4", p.UserDefined4);
        Add(entry, nameof(Participant.UserDefined5), "User Defined 5", p.UserDefined5);
        Add(entry, nameof(Participant.Notes), "Notes", p.Notes);

        // Ids use fixed prefixes, giving for example WorkAddress.Zip with the label Work Zip.
        AddAddress(entry, "WorkAddress", "Work", p.WorkAddress);
        AddAddress(entry, "HomeAddress", "Home", p.HomeAddress);

        if (p.Demographics is not null)
        {
            foreach (Demographic demographic in p.Demographics)
            {
                if (demographic is null)
                {
                    continue;
                }

                // Key and description stand in for each other when one is blank: a blank key with
                // description "Region" gives id Demographic.Region and label Region. When both are
                // null, the id is "Demographic." and the label is Demographic.
                string id    = string.IsNullOrWhiteSpace(demographic.Key) ? demographic.Description : demographic.Key;
                string label = string.IsNullOrWhiteSpace(demographic.Description) ? demographic.Key : demographic.Description;

                Add(entry, "Demographic." + id, label ?? "Demographic", demographic.Value);
            }
        }

        // The scan code is stored under the id BadgeId rather than its property name.
        Add(entry, "BadgeId", "Badge ID", p.ScanCode);
        Add(entry, nameof(Participant.RegistrationId), "Registration ID", p.RegistrationId);
        Add(entry, nameof(Participant.LeadId), "Lead ID", p.LeadId);
        Add(entry, nameof(Participant.ConnectKey), "Connect Key", p.ConnectKey);

        return entry;
    }

    /// <summary>
    /// Joins first and last name with a space, skipping blank parts; failing that it returns the
    /// company, then the email, else null. For example, FirstName "Ana" with a blank LastName gives
    /// "Ana".
    /// </summary>
    public static string? DisplayName(Participant? p)
    {
        if (p is null)
        {
            return null;
        }

        string person = string.Join(' ', new[]
        {
            p.FirstName,
            p.LastName
        }.Where(s => !string.IsNullOrWhiteSpace(s))).Trim();

        if (person.Length > 0)
        {
            return person;
        }

        if (!string.IsNullOrWhiteSpace(p.Company))
        {
            return p.Company;
        }

        return string.IsNullOrWhiteSpace(p.Email) ? null : p.Email;
    }

    /// <summary>
    /// A null address adds nothing; otherwise each of the eight parts goes through Add and is
    /// skipped when blank.
    /// </summary>
    static void AddAddress(LeadCaptureDataEntry entry, string idPrefix, string labelPrefix, ParticipantAddress? a)
    {
        if (a is null)
        {
            return;
        }

        Add(entry, idPrefix + ".Address1", labelPrefix + " Address 1", a.Address1);
        Add(entry, idPrefix + ".Address2", labelPrefix + " Address 2", a.Address2);
        Add(entry, idPrefix + ".Address3", labelPrefix + " Address 3", a.Address3);
        Add(entry, idPrefix + ".City", labelPrefix + " City", a.City);
        Add(entry, idPrefix + ".State", labelPrefix + " State", a.State);
        Add(entry, idPrefix + ".Zip", labelPrefix + " Zip", a.Zip);
        Add(entry, idPrefix + ".Country", labelPrefix + " Country", a.Country);
        Add(entry, idPrefix + ".CountryCode", labelPrefix + " Country Code", a.CountryCode);
    }

    /// <summary>
    /// Value and Answer both get the trimmed text, so "  Acme " is stored as "Acme", and
    /// AvailableOptions starts empty. Rows keep insertion order, which follows the call order in
    /// Map.
    /// </summary>
    static void Add(LeadCaptureDataEntry entry, string id, string label, string? value, string fieldType = "Normal")
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        string trimmed = value.Trim();

        entry.Rows.Add(new LeadCaptureDataRow
        {
            ElementId        = id,
            Label            = label,
            FieldType        = fieldType,
            Value            = trimmed,
            Answer           = trimmed,
            AvailableOptions = []
        });
    }
}
