/*
 * Flat record of one badge holder, as a provider resolved it and as the resolve reply's
 * Participant carries it. It groups name parts, contact details, company and role fields, free
 * user-defined fields, two postal addresses, demographic answers and badge and lead identifiers.
 * The provider's raw record is kept beside them.
 */
namespace GalriVio.LeadCaptureBadgeLibrary.Core.Models;

/// <summary>
/// A badge holder as the provider returned it. Every field is optional.
/// </summary>
public class Participant
{
    public string? FirstName { get; set; }
    public string? MiddleInitial { get; set; }
    public string? LastName { get; set; }
    public string? Prefix { get; set; }
    public string? Suffix { get; set; }
    public string? Nickname { get; set; }
    public string? Credentials { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? PhoneExtension { get; set; }
    public string? Fax { get; set; }
    public string? Pager { get; set; }
    public string? Company { get; set; }
    public string? Company2 { get; set; }
    public string? Department { get; set; }
    public string? Title { get; set; }
    public string? Profession { get; set; }
    public string? Designation { get; set; }
    public string? Url { get; set; }
    public string? Association { get; set; }
    public string? Qualification { get; set; }
    /// <summary>
    /// A single string, apart from the Demographics list of key, description and value entries
    /// below.
    /// </summary>
    public string? Demographic { get; set; }
    public string? SelectYourPrimaryProfessionalRole { get; set; }
    public string? WhatIsAreYourPrimaryAreaOfSpecialtySelectUpToThree { get; set; }
    public string? Contact { get; set; }
    public string? Event { get; set; }
    /// <summary>
    /// UserDefined1 to UserDefined5 are free strings with no fixed meaning in this type.
    /// </summary>
    public string? UserDefined1 { get; set; }
    public string? UserDefined2 { get; set; }
    public string? UserDefined3 { get; set; }
    public string? UserDefined4 { get; set; }
    public string? UserDefined5 { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Work and home addresses share the ParticipantAddress shape, and either may be null.
    /// </summary>
    public ParticipantAddress? WorkAddress { get; set; }
    public ParticipantAddress? HomeAddress { get; set; }
    public List<Demographic>? Demographics { get; set; }

    /// <summary>
    /// The code read from the badge.
    /// </summary>
    public string? ScanCode { get; set; }
    /// <summary>
    /// Further identifiers, each null when the provider gives none.
    /// </summary>
    public string? RegistrationId { get; set; }
    public string? LeadId { get; set; }
    public string? ConnectKey { get; set; }

    /// <summary>
    /// The provider's raw record of this participant.
    /// </summary>
    public string? RawJson { get; set; }
}
