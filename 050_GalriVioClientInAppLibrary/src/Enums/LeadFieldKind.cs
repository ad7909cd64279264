namespace GalriVio.Client.InAppLibrary.Enums;

/// <summary>The question shape a <see cref="Models.LeadField"/> renders as.</summary>
public enum LeadFieldKind
{
    /// <summary>Participant's name.</summary>
    Name,
    /// <summary>One line of free text.</summary>
    Text,
    /// <summary>An email address.</summary>
    Email,
    /// <summary>A phone number.</summary>
    Phone,
    /// <summary>Pick exactly one of <see cref="Models.LeadField.Choices"/>.</summary>
    SingleSelect,
    /// <summary>Pick any number of <see cref="Models.LeadField.Choices"/>.</summary>
    MultiSelect
}
