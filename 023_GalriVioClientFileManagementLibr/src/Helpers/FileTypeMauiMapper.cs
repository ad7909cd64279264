/*
 * Maps file types and extensions to display colours, size strings, picker filters and processor
 * services for a MAUI client. The constructor builds two ordered provider lists, and every lookup
 * walks one of them and returns the first match, so list order decides which provider wins. Picker
 * filters are built per platform: extensions on WinUI, MIME types on Android and type identifiers
 * on iOS and Mac Catalyst, either for one file type or merged across several.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.UserDataLibrary.Core.Constants;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers
{
    public class FileTypeMauiMapper : IFileTypeMapper
    {
        /// <summary>
        /// Image then video providers, which are searched by media type and by media-backed file
        /// type.
        /// </summary>
        private readonly List<IMediaProcessorService> _mediaProviders = [];
        /// <summary>
        /// Ordered audio (when given), image, video, then additional processors; extension
        /// detection and processor lookup return the first hit in this order.
        /// </summary>
        private readonly List<IFileProcessorService> _fileProviders = [];

        private readonly IFileProcessorService? _audioProcessorService;

        private readonly IMediaProcessorService _imageFileTypeProvider;
        private readonly IMediaProcessorService _videoFileTypeProvider;

        public FileTypeMauiMapper(
            IMediaProcessorService imageFileTypeProvider,
            IMediaProcessorService videoFileTypeProvider,
            IFileProcessorService? audioProcessorService = null,
            IEnumerable<AdditionalFileProcessor>? additionalProcessors = null)
        {
            _audioProcessorService = audioProcessorService;
            _imageFileTypeProvider = imageFileTypeProvider;
            _videoFileTypeProvider = videoFileTypeProvider;

            _mediaProviders.Add(_imageFileTypeProvider);
            _mediaProviders.Add(_videoFileTypeProvider);

            if (_audioProcessorService is not null)
            {
                _fileProviders.Add(_audioProcessorService);
            }

            _fileProviders.Add(_imageFileTypeProvider);
            _fileProviders.Add(_videoFileTypeProvider);

            if (additionalProcessors is not null)
            {
                foreach (var ap in additionalProcessors)
                {
                    // Null entries, entries without a processor, and processors already in the
                    // list are skipped, so a processor is searched at most once.
                    if (ap?.Processor is not null && !_fileProviders.Contains(ap.Processor))
                    {
                        _fileProviders.Add(ap.Processor);
                    }
                }
            }
        }

        /// <summary>
        /// Each known file type has a fixed colour; any other value falls back to dark grey.
        /// </summary>
        public Color GetColorByFileType(FileType filetype)
        {
            switch (filetype)
            {
                case FileType.Image:
                    return Color.FromArgb("#E1BEE7");
                case FileType.Video:
                    return Color.FromArgb("#3B82F6");
                case FileType.Document:
                    return Color.FromArgb("#F5F5F5");
                case FileType.Pdf:
                    return Color.FromArgb("#FFCDD2");
                case FileType.Audio:
                    return Color.FromArgb("#FFF9C4");
                case FileType.Archive:
                    return Color.FromArgb("#E0E0E0");
                default:
                    return Color.FromArgb("#333333");
            }
        }

        /// <summary>
        /// Only the image filter's WinUI entry depends on the image provider; the other types use
        /// fixed lists. Any value not handled below falls back to the built-in image filter.
        /// </summary>
        public FilePickerFileType GetFilePickerFileType(FileType filetype)
        {
            var imageExtensions = _imageFileTypeProvider.GetSupportedFormatList();

            switch (filetype)
            {
                case FileType.Image:
                    return new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string?>?>
                    {
                        { DevicePlatform.WinUI, imageExtensions.ToArray() },
                        { DevicePlatform.iOS, ["public.image"] },
                        { DevicePlatform.Android, ["image/*"] },
                        { DevicePlatform.MacCatalyst, ["public.image"] },
                    });

                case FileType.Video:
                    return FilePickerFileType.Videos;

                case FileType.Document:
                case FileType.Pdf:
                case FileType.Archive:
                    // The single file type binds to the params collection, so the picker lists
                    // only formats of that document category.
                    return BuildDocumentPickerType(filetype);

                case FileType.Audio:
                    return new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string?>?>
                    {
                        { DevicePlatform.WinUI, [".mp3", ".wav", ".m4a"] },
                        { DevicePlatform.iOS, ["public.audio"] },
                        { DevicePlatform.Android, ["audio/mpeg", "audio/wav", "audio/mp4"] },
                        { DevicePlatform.MacCatalyst, ["public.audio"] },
                    });

                case FileType.Unknown:
                    return new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string?>?>
                    {
                        { DevicePlatform.WinUI, [".*"] },
                        { DevicePlatform.iOS, ["public.data"] },
                        { DevicePlatform.Android, ["*/*"] },
                        { DevicePlatform.MacCatalyst, ["public.data"] },
                    });

                default:
                    return FilePickerFileType.Images;
            }
        }

        /// <summary>
        /// Joins the entries of the picker filter for the running platform into readable text. With
        /// three entries ".mp3", ".wav", ".m4a": i=0 appends "MP3, ", i=1 appends "WAV or ", i=2
        /// appends "M4A", giving "MP3, WAV or M4A". One entry gets no separator and no entries give
        /// an empty string.
        /// </summary>
        public string GetSupportedFormatsText(FileType filetype)
        {
            var pickerType = GetFilePickerFileType(filetype);
            var supportedFormats = string.Empty;

            var extensions = pickerType.Value!.ToArray();

            for (var i = 0; i < extensions.Length; i++)
            {
                supportedFormats += extensions[i].Replace(".", "").ToUpperInvariant();

                if (i < extensions.Length - 2)
                {
                    supportedFormats += ", ";
                }
                else if (i < extensions.Length - 1)
                {
                    supportedFormats += " or ";
                }
            }

            return supportedFormats;
        }

        /// <summary>
        /// Asks each file provider in order; a null or Unknown answer passes the extension on to
        /// the next, and Unknown is returned when none recognises it or the extension is null or
        /// empty.
        /// </summary>
        public FileType GetFileTypeByExtention(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return FileType.Unknown;
            }

            foreach (var needle in _fileProviders)
            {
                var detection = needle.GetFileTypeByExtention(extension);

                if ((detection is not null) && (detection != FileType.Unknown))
                {
                    return detection.Value;
                }
            }

            return FileType.Unknown;
        }

        /// <summary>
        /// Asks only the image and video providers, image first.
        /// </summary>
        public MediaType GetMediaTypeByExtention(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return MediaType.Unknown;
            }

            foreach (var needle in _mediaProviders)
            {
                var detection = needle.GetMediaTypeByExtention(extension);

                if (detection != MediaType.Unknown)
                {
                    return detection;
                }
            }

            return MediaType.Unknown;
        }

        /// <summary>
        /// The magnitude is the floor of log base 1024, and the size is divided by 2^(10·mag). For
        /// 1536: log1024 ≈ 1.06 gives mag 1, 1536/1024 = 1.5, shown as "1.5 KB" with the current
        /// culture's number format. Negative sizes are formatted by their absolute value with a
        /// leading minus.
        /// </summary>
        public string GetFileSizeString(long filesize)
        {
            var sizeSuffixes = new[] { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

            if (filesize < 0)
            {
                return "-" + GetFileSizeString(-filesize);
            }

            if (filesize == 0)
            {
                return "0 B";
            }

            var mag = (int)Math.Log(filesize, 1024);
            var adjustedSize = (decimal)filesize / (1L << (mag * 10));

            return string.Format("{0:n1} {1}", adjustedSize, sizeSuffixes[mag]);
        }

        /// <summary>
        /// Returns the first file provider that reports it handles the type, or null if none does.
        /// </summary>
        public IFileProcessorService? GetFileProcessorService(FileType fileType)
        {
            foreach (var service in _fileProviders)
            {
                if (service.HandlesFileType(fileType))
                {
                    return service;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on the file type each media provider reports; null when neither image nor video
        /// matches.
        /// </summary>
        public IMediaProcessorService? GetMediaProcessorService(FileType fileType)
        {
            foreach (var service in _mediaProviders)
            {
                if (service.GetFileType() == fileType)
                {
                    return service;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search keyed on the reported media type.
        /// </summary>
        public IMediaProcessorService? GetMediaProcessorService(MediaType fileType)
        {
            foreach (var service in _mediaProviders)
            {
                if (service.GetMediaType() == fileType)
                {
                    return service;
                }
            }

            return null;
        }

        /// <summary>
        /// Selects the DocumentFormats entries whose category is among the given types. WinUI
        /// receives their extensions as listed, Android the distinct MIME types, and iOS and Mac
        /// Catalyst the distinct identifiers from UtiOf. An empty selection yields empty arrays for
        /// every platform.
        /// </summary>
        public static FilePickerFileType BuildDocumentPickerType(params IEnumerable<FileType> fileTypes)
        {
            var formats = DocumentFormats.All.Where(f => fileTypes.Contains(f.FileType)).ToList();

            return new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string?>?>
            {
                { DevicePlatform.WinUI, formats.Select(f => f.Extension).ToArray() },
                { DevicePlatform.Android, formats.Select(f => f.MimeType).Distinct().ToArray() },
                { DevicePlatform.iOS, formats.Select(f => UtiOf(f.Extension)).Distinct().ToArray() },
                { DevicePlatform.MacCatalyst, formats.Select(f => UtiOf(f.Extension)).Distinct().ToArray() },
            });
        }

        /// <summary>
        /// Ignores the extension and always returns the generic data identifier, so the Apple
        /// platforms get that single identifier for any document selection.
        /// </summary>
        private static string UtiOf(string extension) => "public.data";

        /// <summary>
        /// Collects the per-platform values for every requested type and removes duplicates at the
        /// end, so repeated types or shared values such as "public.data" appear once. Types not
        /// listed in the switch, such as Unknown, add nothing, and an empty list yields empty
        /// arrays.
        /// </summary>
        public FilePickerFileType BuildCombinedFilePickerType(IReadOnlyList<FileType> fileTypes)
        {
            var allExtensions = new List<string?>();
            var iosUtis = new List<string?>();
            var androidMimes = new List<string?>();
            var catalystUtis = new List<string?>();

            foreach (var ft in fileTypes)
            {
                switch (ft)
                {
                    case FileType.Image:
                        // Images use the same extension list as the image provider's WinUI filter,
                        // while video and audio below use fixed lists.
                        allExtensions.AddRange(_imageFileTypeProvider.GetSupportedFormatList());
                        iosUtis.Add("public.image");
                        androidMimes.Add("image/*");
                        catalystUtis.Add("public.image");
                        break;

                    case FileType.Video:
                        allExtensions.AddRange([".mp4", ".mov", ".avi", ".wmv", ".webm", ".mkv"]);
                        iosUtis.Add("public.movie");
                        androidMimes.Add("video/*");
                        catalystUtis.Add("public.movie");
                        break;

                    case FileType.Audio:
                        allExtensions.AddRange([".mp3", ".wav"]);
                        iosUtis.Add("public.audio");
                        androidMimes.Add("audio/*");
                        catalystUtis.Add("public.audio");
                        break;

                    case FileType.Document:
                    case FileType.Pdf:
                    case FileType.Archive:
                        var docPicker = BuildDocumentPickerType(ft);
                        var docExtensions = DocumentFormats.All.Where(f => f.FileType == ft).Select(f => f.Extension);
                        allExtensions.AddRange(docExtensions);
                        // docPicker.Value holds the entries of that picker for the platform the
                        // app runs on, so both Apple lists receive whatever the running platform's
                        // document filter contains.
                        iosUtis.AddRange(docPicker.Value!);
                        androidMimes.AddRange(DocumentFormats.All.Where(f => f.FileType == ft).Select(f => f.MimeType));
                        catalystUtis.AddRange(docPicker.Value!);
                        break;
                }
            }

            return new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string?>?>
            {
                { DevicePlatform.WinUI, allExtensions.Distinct().ToArray() },
                { DevicePlatform.iOS, iosUtis.Distinct().ToArray() },
                { DevicePlatform.Android, androidMimes.Distinct().ToArray() },
                { DevicePlatform.MacCatalyst, catalystUtis.Distinct().ToArray() },
            });
        }
    }
}
