/*
 * Gender choices: Female is 0 and the default, Male is 1.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models;

public enum GenderType
{
  Female,
  Male
}
