/*
 * A stored row for one app version and whether it was acknowledged, with a local id, generation
 * and update times, and a deleted flag.
 */
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;

namespace GalriVio.Client.AppInformationLibrary.Models.Entities;

#pragma warning disable S6605

public class AppVersionLogEntity : IDbEntityObject
{
  public string AppVersion { get; set; }
  public bool Acknowledged { get; set; }

  public int LocalId { get; set; }
  public DateTime GeneratedTime { get; set; }
  public DateTime UpdatedTime { get; set; }
  public bool Deleted { get; set; }
}
