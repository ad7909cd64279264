/*
 * Minimal model holding only an integer Id, which defaults to zero.
 */
namespace GalriVio.Client.LocalDatabaseLibrary.Models;

public class BaseEntitySample
{
    public int Id { get; set; }
}
