using System.Collections.Generic;
using GalriVio.Client.CaptureLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels
{
    public partial class EventSettingsCameraViewModel
    {
        /// <summary>
        /// Adds one of the standard DSLR settings to the list when the body reports it: a setting
        /// the camera does not have (null) or that has neither values to pick nor a current value
        /// is left off.
        /// </summary>
        private static void FillEnumDescriptorFromDslrIfNeeded(DslrSettingDescriptor? descriptor, List<DslrSettingDescriptor> list)
        {
            if (descriptor is null)
                return;
            if ((descriptor.AvailableValues is null || descriptor.AvailableValues.Count == 0)
                && string.IsNullOrEmpty(descriptor.CurrentValue))
                return;
            list.Add(descriptor);
        }
    }
}
