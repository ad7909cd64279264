/*
 * Describes one promotional item: its text, image, rating and review count, the login page it
 * targets, and optional translations keyed by a string.
 */
using System.Collections.Generic;

namespace GalriVio.AppInformationLibrary.Core.Models;

public class ApplicationPromotionalContentDto
{
    /// <summary>
    /// Holds several identifiers, so one item can be tied to more than one app.
    /// </summary>
    public List<string> AppIdentifiers { get; set; }
    public string ImageUrl { get; set; }
    public string Title { get; set; }
    public string Content { get; set; }
    public float Rate { get; set; }
    public int ReviewCount { get; set; }
    public LoginPagePromotionalContentPageType PageType { get; set; }
    public List<string>? ProfilePictures { get; set; }
    /// <summary>
    /// Null when no translations are given; nothing here checks the key format.
    /// </summary>
    public Dictionary<string, PromotionalContentTranslation>? Translations { get; set; }
}

public class PromotionalContentTranslation
{
    public string Title { get; set; }
    public string Content { get; set; }
}
