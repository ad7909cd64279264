/*
 * Local row for the signed-in user's record: the user id and a credit balance held as a float,
 * plus storage bookkeeping fields.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;


namespace GalriVio.Client.UserDataLibrary.Models.Entities;

public class UserDataEntity : IDbEntityObject
{
    public int LocalId { get; set; }
    public string UserId { get; set; }
    public float CreditsCount { get; set; }
    public DateTime GeneratedTime { get; set; }
    public DateTime UpdatedTime { get; set; }
    public bool Deleted { get; set; }
}
