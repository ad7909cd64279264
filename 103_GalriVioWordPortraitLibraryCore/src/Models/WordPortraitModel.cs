/*
 * Holds a word-portrait model's kind as a single WordPortraitModelType value.
 */
namespace GalriVio.WordPortraitLibrary.Core.Models;

public class WordPortraitModel
{
    public WordPortraitModelType Type { get; set; }
}
