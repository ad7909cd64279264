/*
 * Nullable key-value pair with no behaviour of its own.
 */
namespace GalriVio.Client.CommonLibrary.Models;

public class MainApplicationParameter
{
    public string? Key { get; set; }
    public string? Value { get; set; }
}
