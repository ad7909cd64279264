/*
 * Selects one of nine lead answer slots, or no question at all.
 */
using System.ComponentModel;

namespace GalriVio.TemplateManagementLibrary.Core.Enums;

public enum LeadAnswerType
{
    /// <summary>
    /// Values run from 0, so Answer1 is 0 and Answer9 is 8; NoQuestion, value 9, has no
    /// Description.
    /// </summary>
    [Description("Lead Answer 1")]
    Answer1,
    [Description("Lead Answer 2")]
    Answer2, 
    [Description("Lead Answer 3")]
    Answer3, 
    [Description("Lead Answer 4")]
    Answer4, 
    [Description("Lead Answer 5")]
    Answer5, 
    [Description("Lead Answer 6")]
    Answer6, 
    [Description("Lead Answer 7")]
    Answer7, 
    [Description("Lead Answer 8")]
    Answer8, 
    [Description("Lead Answer 9")]
    Answer9,
    NoQuestion
}
