/*
 * Database entity holding one set of user-preference setting entries with an id, timestamps and a
 * deleted flag; Settings starts null.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Event;

namespace GalriVio.Client.SettingsLibrary.Models.Entities
{
    public class UserPreferencesLocalEntity : IDbEntityObject
    {
        public List<SettingEntry> Settings { get; set; }
        public int LocalId { get; set; }
        public DateTime UpdatedTime { get; set; }
        public bool Deleted { get; set; }
        public DateTime GeneratedTime { get; set; }
    }
}
