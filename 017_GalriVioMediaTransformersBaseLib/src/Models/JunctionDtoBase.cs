/*
 * Shared fields for a junction record: name, cloud id, sort position, and added and updated times
 * that default to local time at construction.
 */
using System;

namespace GalriVio.MediaTransformersBaseLibrary.Core.Models
{
    public class JunctionDtoBase
    {
        public string Name { get; set; }
        public string CloudId { get; set; }
        public int SortOrder { get; set; }
        public DateTime AddedTime { get; set; } = DateTime.Now;
        public DateTime UpdatedTime { get; set; } = DateTime.Now;
    }
}
