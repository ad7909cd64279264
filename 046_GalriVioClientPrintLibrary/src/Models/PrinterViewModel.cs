using GalriVio.AuthLibrary.Core.Models.Dto;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.PrintLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Linq;

namespace GalriVio.Client.PrintLibrary.Models
{
    /// <summary>
    /// View model for a printer. It passes printer information between the
    /// presentation layer and the printing service and encapsulates the
    /// status and configuration information for a printer.
    /// </summary>
    public class PrinterViewModel : ObservableObject
    {
        /// <summary>
        /// The cached printer service instance to avoid repeated lookups.
        /// </summary>
        private PrinterServiceBase? _printerServiceCache;

        /// <summary>
        /// Gets or sets the printer name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the printer identifier.
        /// </summary>
        public string? Id { get; set; }


        /// <summary>
        /// Gets the human-readable name of the printer. Returns the name of the linked online station in case of online printers.
        /// </summary>
        public string? DisplayName
        {
            // Builds the label in order. Example: "P1" as system default gives "P1 (default)". As
            // a station, the name is rebuilt as "Kiosk/P1 *Station", which drops the default
            // suffix. Offline appends " [Offline]".
            get
            {
                string? name = Name;

                // Mark if this is the system default
                if (_printerService?.DefaultPrinter != null && _printerService.DefaultPrinter.Equals(Name))
                {
                    name += " (default)";
                }

                if (IsOnlineStation)
                {
                    // Prefers DefinedName and falls back to DeviceName. With no DeviceInfo the
                    // prefix is empty, giving "/P1 *Station".
                    name = (string.IsNullOrEmpty(DeviceInfo?.DefinedName) ? DeviceInfo?.DeviceName : DeviceInfo?.DefinedName) + "/" + Name;
                    name += " *Station";
                }

                if (!IsOnline) name += " [Offline]";

                return name;
            }
        }

        public bool IsSelectedPrinter
        {
            get
            {
                // False whenever no current printer is set, even if this printer is in
                // SelectedPrinters.
                if (_printerService?.CurrentPrinter == null)
                    return false;

                // Matched by Id, not Name.
                return _printerService.SelectedPrinters.Any(p => p.Id.Equals(Id));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the printer is currently online.
        /// </summary>
        public bool IsOnline { get; set; }

        /// <summary>
        /// Gets a value indicating whether the default is set.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                if (_printerService?.DefaultPrinter == null)
                    return false;

                // Compared against Name, not Id.
                return _printerService.DefaultPrinter.Equals(Name);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the printer is an online station.
        /// </summary>
        public bool IsOnlineStation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the printer is a CUPS printer.
        /// </summary>
        public bool IsCupsPrinter { get; set; }

        public bool IsWcmPrinter { get; set; }

        public bool IsPixCutPrinter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the printer is currently busy.
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Gets the status text for the printer.
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Gets the resource path to the printer icon.
        /// </summary>
        public string? ResourcePath { get; set; }

        /// <summary>
        /// Gets the raw status flags of the printer.
        /// </summary>
        public uint RawStatusFlags { get; set; }

        /// <summary>
        /// Gets the date and time when the status was last changed.
        /// </summary>
        private DateTime DateTimeStatusChanged { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Gets the raw attribute flags of the printer.
        /// </summary>
        public uint RawAttributeFlags { get; set; }

        /// <summary>
        /// Gets a value indicating whether the printer has a problem/termination.
        /// </summary>
        public bool HasProblem
        {
            get
            {
                // True if any listed bit is set; all other status bits are ignored.
                return (RawStatusFlags &
                        (PRINTER_STATUS_ERROR |
                         PRINTER_STATUS_PAPER_JAM |
                         PRINTER_STATUS_PAPER_OUT |
                         PRINTER_STATUS_OUTPUT_BIN_FULL |
                         PRINTER_STATUS_NO_TONER |
                         PRINTER_STATUS_USER_INTERVENTION |
                         PRINTER_STATUS_DOOR_OPEN)) != 0;
            }
        }

        public DeviceDtoModel? DeviceInfo { get; set; }

        /// <summary>
        /// Gets the printer service instance from the container.
        /// </summary>
        private PrinterServiceBase? _printerService
        {
            // Only a successful lookup is cached. After a failure, each access retries and returns
            // null in the meantime. That makes IsDefault and IsSelectedPrinter false and leaves
            // out the default suffix.
            get
            {
                if (_printerServiceCache != null)
                    return _printerServiceCache;

                try
                {
                    _printerServiceCache = ServiceHelper.GetService<PrinterServiceBase>();
                }
                catch
                {
                    // Service not available
                }

                return _printerServiceCache;
            }
        }

        /// <summary>
        /// Represents the printer is in an error state.
        /// </summary>
        private const uint PRINTER_STATUS_ERROR = 0x00000002;

        /// <summary>
        /// Represents the printer has a paper jam.
        /// </summary>
        private const uint PRINTER_STATUS_PAPER_JAM = 0x00000008;

        /// <summary>
        /// Represents the printer is out of paper.
        /// </summary>
        private const uint PRINTER_STATUS_PAPER_OUT = 0x00000010;

        /// <summary>
        /// Represents the printer output bin is full.
        /// </summary>
        private const uint PRINTER_STATUS_OUTPUT_BIN_FULL = 0x00000800;

        /// <summary>
        /// Represents the printer has no toner.
        /// </summary>
        private const uint PRINTER_STATUS_NO_TONER = 0x00040000;

        /// <summary>
        /// Represents the printer needs user intervention.
        /// </summary>
        private const uint PRINTER_STATUS_USER_INTERVENTION = 0x00100000;

        /// <summary>
        /// Represents the printer door is open.
        /// </summary>
        private const uint PRINTER_STATUS_DOOR_OPEN = 0x00400000;

    


        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterViewModel"/> class.
        /// </summary>
        public PrinterViewModel()
        {
            DateTimeStatusChanged = DateTime.UtcNow;
        }

        /// <summary>
        /// A station built from a device record is assumed online and Ready.
        /// </summary>
        public PrinterViewModel(PrintStationDeviceDtoModel printer) : this()
        {
            Name = printer.PrinterName;
            IsOnline = true;
            StatusText = "Ready";
            IsOnlineStation = true;
            DeviceInfo = printer.DeviceInfo;
            Id = printer.Id;
        }

        /// <summary>
        /// Tolerates a null source and falls back to offline, empty text, zero flags and an empty
        /// DeviceDtoModel.
        /// </summary>
        public PrinterViewModel(PrinterViewModel printerViewModel) : this()
        {
            Name = printerViewModel?.Name;
            IsOnline = printerViewModel?.IsOnline ?? false;
            StatusText = printerViewModel?.StatusText ?? "";
            RawStatusFlags = printerViewModel?.RawStatusFlags ?? 0;
            RawAttributeFlags = printerViewModel?.RawAttributeFlags ?? 0;

            IsOnlineStation = printerViewModel?.IsOnlineStation ?? false;
            IsCupsPrinter = printerViewModel?.IsCupsPrinter ?? false;
            IsWcmPrinter = printerViewModel?.IsWcmPrinter ?? false;
            IsPixCutPrinter = printerViewModel?.IsPixCutPrinter ?? false;


            ResourcePath = printerViewModel?.ResourcePath;
            DeviceInfo = printerViewModel?.DeviceInfo ?? new DeviceDtoModel();
            Id = printerViewModel?.Id;
        }

        public PrinterViewModel(string name, 
            bool isOnline, string text, uint status, uint attrs) : this()
        {
            Name = name;
            IsOnline = isOnline;
            StatusText = text;
            RawStatusFlags = status;
            RawAttributeFlags = attrs;
            // Local printers use the name as Id, which IsSelectedPrinter relies on.
            Id = Name; // set id to printer name if not a special online station case. 
        }

        public void UpdateStatus(PrinterViewModel newStatus)
        {
            // The timestamp moves only when the online state flips, not on text or flag changes.
            if (IsOnline != newStatus.IsOnline)
            {
                DateTimeStatusChanged = DateTime.UtcNow;
            }

            // Name, IsOnlineStation, IsWcmPrinter, IsPixCutPrinter and ResourcePath are not taken
            // from newStatus and keep their values.
            IsOnline = newStatus.IsOnline;
            StatusText = newStatus.StatusText;
            RawAttributeFlags = newStatus.RawAttributeFlags;
            RawStatusFlags = newStatus.RawStatusFlags;

            IsCupsPrinter = newStatus.IsCupsPrinter;
            DeviceInfo = newStatus.DeviceInfo;
            Id = newStatus.Id;
            // The auto-properties raise no change events, so the derived values are announced here
            // after all fields are set.
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(IsSelectedPrinter));
        }

        /// <summary>
        /// Id is left unchanged; only the name, state and device details are refreshed.
        /// </summary>
        public void UpdateStatus(PrintStationDeviceDtoModel newStatus)
        {
            Name = newStatus.PrinterName;
            IsOnline = true;
            StatusText = "Ready";
            IsOnlineStation = true;
            DeviceInfo = newStatus.DeviceInfo;
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(IsSelectedPrinter));
        }
    }
}
