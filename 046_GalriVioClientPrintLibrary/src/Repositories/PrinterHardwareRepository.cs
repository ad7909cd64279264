using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Models.Entities;

namespace GalriVio.Client.PrintLibrary.Repositories
{
    /// <summary>
    /// Per-printer calibration and test paper stored on this device. Lookups that miss create a
    /// record, so callers always get one back.
    /// </summary>
    public class PrinterHardwareRepository : BaseRepositorySQLite<PrinterHardwareLocalEntity>
    {
        // Use no-auth for local hardware settings

        public PrinterHardwareRepository() : base(collectionName: "PrinterHardware", auth: null!, multiTenantDisabled: true)
        {}

        /// <summary>
        /// Generic lookup logic. Prioritizes ID, falls back to Name.
        /// </summary>
        private PrinterHardwareLocalEntity? FindPrinter(string? id, string? name)
        {
            // When an ID is given the name is not consulted, so a record stored under the same
            // name without an ID is not matched.
            if (!string.IsNullOrEmpty(id))
            {
                return _collection.FindOne(x => x.PrinterUniqueId == id);
            }

            // If ID is null/empty, search by Name
            return _collection.FindOne(x => x.Name == name);
        }

        /// <summary>
        /// Creates a new hardware entry with optional ID.
        /// </summary>
        private PrinterHardwareLocalEntity CreatePrinter(string? id, string name)
        {
            // Zero pan and unit scale leave the print unchanged until calibration is saved.
            var newPrinter = new PrinterHardwareLocalEntity
            {
                Name = name,
                PrinterUniqueId = id,
                HorizontalPan = 0.0d,
                VerticalPan = 0.0d,
                HorizontalScale = 1.0d,
                VerticalScale = 1.0d
            };

            return _collection.Insert(newPrinter);
        }

        /// <summary>
        /// Retrieves a printer. Accepts optional ID.
        /// </summary>
        public PrinterHardwareLocalEntity GetPrinter(string? id, string name)
        {
            // Never returns null: a miss inserts a default record, so this read can write.
            return FindPrinter(id, name) ?? CreatePrinter(id, name);
        }

        /// <summary>
        /// Updates a printer. Accepts optional ID.
        /// </summary>
        public PrinterHardwareLocalEntity UpdatePrinter(
            string? id,
            string name,
            double vScale,
            double hScale,
            double vPan,
            double hPan)
        {
            // A miss inserts the default record first, then the new values overwrite it.
            var printer = FindPrinter(id, name) ?? CreatePrinter(id, name);

            // Apply updates
            printer.HorizontalPan = hPan;
            printer.VerticalPan = vPan;
            printer.VerticalScale = vScale;
            printer.HorizontalScale = hScale;

            Update(printer);
            return printer;
        }

        public PrinterHardwareLocalEntity UpdateTestPrintPaper(string? id, string name, string paperName)
        {
            // Only the paper name changes; calibration values are kept.
            var printer = FindPrinter(id, name) ?? CreatePrinter(id, name);
            printer.TestPrintPaperName = paperName;
            Update(printer);
            return printer;
        }

    }
}
