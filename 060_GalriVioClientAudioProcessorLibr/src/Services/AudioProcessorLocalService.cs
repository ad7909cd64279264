/*
 * Imports audio into a local repository and answers questions about supported audio formats. Every
 * import path ends in the same steps: hash the bytes with SHA-256, look for an existing entry with
 * the same hash and size, parse the bytes with ATL to read metadata, store a copy under a unique
 * name in the repository's storage folder, then insert a new entity. Local paths, packaged
 * resources and raw byte arrays all feed this flow. Cloud imports only register a placeholder with
 * a cloud ID, serialised by a one-slot semaphore. Two static tables drive format detection and
 * MIME types: extension-to-format and extension-to-MIME.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Enums;
using GalriVio.Client.AudioProcessorLibrary.Models;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.AudioProcessorLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Enums;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using ATL;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using FileHelper = GalriVio.Client.FileManagementLibrary.Helpers.FileHelper;

namespace GalriVio.Client.AudioProcessorLibrary.Services;

public class AudioProcessorLocalService : IFileProcessorService
{
    /// <summary>
    /// Supplies duplicate lookup by hash, inserts, updates, cloud-ID lookup and the storage folder
    /// used for copied files.
    /// </summary>
    private readonly AudioFileRepository _audioFileRepository;
    /// <summary>
    /// Allows one caller at a time, so the lookup-then-insert in ImportFromCloudByCloudIdAsync is
    /// never interleaved between callers.
    /// </summary>
    SemaphoreSlim semaphorePullAudio = new SemaphoreSlim(1, 1);
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<AudioProcessorLocalService> _logger;
    private readonly IFileResourceService _fileResourceService;

    /// <summary>
    /// Maps each ATL format to its lowercase, dot-prefixed extensions and backs every extension
    /// query in this class. Lists may overlap: ".dsf" appears under both Psf and Dsf.
    /// </summary>
    private static readonly Dictionary<AtlAudioFormat, string[]> _formatToExtensions = new()
    {
            // MPEG (Layer I/II/III MPEG audio)
            { AtlAudioFormat.Mpeg, [".mp1", ".mp2", ".mp3"] },

            // OGG (Ogg container: Vorbis, Opus vs.)
            { AtlAudioFormat.Ogg, [".ogg", ".oga", ".opus", ".spx"] },

            // MPC (MP Concept / Musepack)
            { AtlAudioFormat.Mpc, [".mp+", ".mpc"] },

            // FLAC (Free Lossless Audio Codec)
            { AtlAudioFormat.Flac, [".flac"] },

            // APE (Monkey's Audio)
            { AtlAudioFormat.Ape, [".ape"] },

            // WMA (Windows Media Audio / ASF container)
            { AtlAudioFormat.Wma, [".asf", ".wma"] },

            // MIDI
            { AtlAudioFormat.Midi, [".mid", ".midi"] },

            // AAC (raw AAC)
            { AtlAudioFormat.Aac, [".aac"] },

            // AC3 (Dolby Digital raw .ac3)
            { AtlAudioFormat.Ac3, [".ac3"] },

            // OptimFROG
            { AtlAudioFormat.OptimFrog, [".ofr", ".ofs"] },

            // WavPack
            { AtlAudioFormat.WavPack, [".wv"] },

            // WAV (RIFF/Wave)
            { AtlAudioFormat.Wav, [".wav", ".bwf", ".bwav"] },

            // PSF family (miniPSF included)
            { AtlAudioFormat.Psf, [".psf", ".psf1", ".minipsf", ".minipsf1", ".psf2", ".minipsf2", ".ssf", ".minissf", ".dsf", ".minidsf", ".gsf", ".minigsf", ".qsf", ".miniqsf"] },

            // SPC (SPC700 / SNES)
            { AtlAudioFormat.Spc, [".spc"] },

            // DTS (raw Digital Theater Systems)
            { AtlAudioFormat.Dts, [".dts"] },

            // VQF (Yamaha TwinVQ)
            { AtlAudioFormat.Vqf, [".vqf"] },

            // TTA
            { AtlAudioFormat.Tta, [".tta"] },

            // DSF / DSD
            { AtlAudioFormat.Dsf, [".dsf", ".dsd"] },

            // TAK
            { AtlAudioFormat.Tak, [".tak"] },

            // Tracker / module family
            { AtlAudioFormat.Mod, [".mod"] },
            { AtlAudioFormat.S3m, [".s3m"] },
            { AtlAudioFormat.Xm, [".xm"] },
            { AtlAudioFormat.It, [".it"] },

            // AIFF / AIFF-C / AU
            { AtlAudioFormat.Aiff, [".aif", ".aiff", ".aifc", ".snd"] },

            // VGM / GYM
            { AtlAudioFormat.Vgm, [".vgm", ".vgz"] },
            { AtlAudioFormat.Gym, [".gym"] },

            // MP4 / AAC container in MP4
            { AtlAudioFormat.Mp4, [".mp4", ".m4a", ".m4b", ".m4p", ".m4r", ".m4v", ".aax"] },

            // Audible .aa container
            { AtlAudioFormat.Aa, [".aa"] },

            // Core Audio Format
            { AtlAudioFormat.Caf, [".caf"] },

            // Matroska / WebM containers (audio inside MKA)
            { AtlAudioFormat.Mka, [".mka", ".weba", ".webm"] }
    };


    /// <summary>
    /// Flattens every extension list and lowercases it. Distinct then collapses the repeated ".dsf"
    /// into one entry, and the result is sorted alphabetically.
    /// </summary>
    public List<string> GetSupportedExtensions()
    {
        return _formatToExtensions.SelectMany(kvp => kvp.Value)
            .Select(x => x.ToLowerInvariant())
            .Distinct()
            .OrderBy(x => x)
            .ToList();
    }

    /// <summary>
    /// Accepts either a bare extension that starts with a dot or any path or file name. For
    /// example, "song.MP3" gives ".MP3", which is lowercased to ".mp3" and found under Mpeg. A
    /// dotless "mp3" has no extension according to Path.GetExtension, so it returns Unknown.
    /// </summary>
    public AtlAudioFormat GetFormatFromExtension(string pathOrExt)
    {
        if (string.IsNullOrWhiteSpace(pathOrExt))
            return AtlAudioFormat.Unknown;

        // Eğer tam dosya ismi geldiyse uzantıyı al, değilse gelen değeri uzantı kabul et.
        string ext = pathOrExt.StartsWith(".") ? pathOrExt : Path.GetExtension(pathOrExt);
        if (string.IsNullOrEmpty(ext))
            return AtlAudioFormat.Unknown;

        ext = ext.ToLowerInvariant();

        // Returns the first format whose list contains the extension, in the dictionary's
        // enumeration order. For ".dsf" that is whichever of Psf and Dsf is enumerated first.
        foreach (var (format, extensions) in _formatToExtensions)
            if (extensions.Any(e => e.Equals(ext, StringComparison.OrdinalIgnoreCase)))
                return format;

        return AtlAudioFormat.Unknown;
    }

    /// <summary>
    /// Hands back the table's own array as a read-only view. A format that has no entry gets an
    /// empty list instead of null.
    /// </summary>
    public IReadOnlyList<string> GetExtensions(AtlAudioFormat format)
    {
        if (!_formatToExtensions.TryGetValue(format, out var exts))
            return [];

        return exts;
    }

    public AudioProcessorLocalService(
        AudioFileRepository audioFileRepository,
        IHttpClientFactory httpClientFactory,
        ILogger<AudioProcessorLocalService> logger,
        IApiClientService apiClientService,
        IFileResourceService fileResourceService
        )
    {
        _audioFileRepository = audioFileRepository;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _fileResourceService = fileResourceService;
    }

    public AudioFileRepository Repository => _audioFileRepository;


    /// <summary>
    /// Reads the whole file into memory once, and uses those bytes for both the hash and metadata
    /// parsing. Every exception is caught and turned into a failed result whose message carries the
    /// exception text.
    /// </summary>
    public ImportFileResult ImportFileFromLocalPath(string fullPath)
    {
        try
        {
            string? sha256Hash = null;
            long bytesSize = 0;

            byte[] data = FileHelper.ReadAllBytes(fullPath);
            bytesSize = data.Length;

            sha256Hash = FileHelper.GetSHA256Hash(data);

            // Duplicates are matched on hash and byte size together. A match keeps its stored copy
            // and only takes the new file name and path.
            AudioLocalEntity? existingAudio = _audioFileRepository.CheckExist(sha256Hash, bytesSize);
            if (existingAudio != null)
            {
                existingAudio.FileName = Path.GetFileName(fullPath);
                existingAudio.OriginalPath = fullPath;

                // Saves the renamed entry, then returns the existing entity as a success. No
                // parsing or copying happens for a duplicate.
                _audioFileRepository.Update(existingAudio, false);
                return new ImportFileResult()
                {
                    Success = true,
                    Message = "Audio already exists in the repository.",
                    File = existingAudio
                };
            }

            using var stream = new MemoryStream(data, writable: false);
            // ATL reads the track from the in-memory bytes. The empty path means format detection
            // comes from the content, not from a file name.
            var audioFileInfo = new ATL.Track(stream, "");
            if (audioFileInfo is null)
                return new ImportFileResult() { Success = false, Message = "The provided file is not a valid audio." };

            var originalFileInfo = new OriginalFileInfo()
            {
                OriginalPath = fullPath,
                ShaHash = sha256Hash,
                OriginalFileSizeBytes = bytesSize
            };

            // Copies the file into storage and builds the entity. Nothing is written to the
            // repository until the insert below.
            var result = GenerateFromAudioTrack(audioFileInfo, originalFileInfo);
            if (!result.Success)
            {
                return new ImportFileResult() { Success = false, Message = result.Message };
            }

            var repoResponse = _audioFileRepository.Insert(result.Audio!);

            // The entity is returned only when the insert succeeded. A failed insert reports the
            // repository's message and a null file.
            return new ImportFileResult()
            {
                Success = repoResponse.Success,
                Message = repoResponse.Message,
                File = repoResponse.Success ? result.Audio : null
            };

        }
        catch (Exception ex)
        {
            return new ImportFileResult()
            {
                Success = false,
                Message = "Failed to import audio: " + ex.Message
            };
        }
    }

    /// <summary>
    /// Builds the stored copy's name from the format ATL detected, not from the source file's
    /// extension, then copies the original file from disk to that name. The source path must still
    /// exist when this runs.
    /// </summary>
    private ImportAudioResult GenerateFromAudioTrack(ATL.Track track, OriginalFileInfo originalFileInfo)
    {
        string extention = GetExtentionByTrack(track);

        string fileName = Path.Combine(
                Repository.LocalStoragePath,
                FileHelper.GenerateUniqueFileName(extention)
                );

        GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Copy(originalFileInfo.OriginalPath!, fileName);


        // Prefers ATL's millisecond duration and falls back to whole seconds. For example,
        // DurationMs 0 with Duration 215 gives 215000 ms, which is 3:35.
        var duration = TimeSpan.FromMilliseconds(track.DurationMs > 0 ? track.DurationMs : track.Duration * 1000.0);

        AudioLocalEntity audio = new AudioLocalEntity()
        {
            Title = track.Title,
            Artist = track.Artist,
            Album = track.Album,
            Duration = duration,
            BitrateKbps = track.Bitrate,
            SampleRateHz = (int)track.SampleRate,
            Channels = track.ChannelsArrangement.NbChannels,
            Author = track.Artist,
            CreatedAt = track.Date ?? DateTime.UtcNow,
            LastAccessedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
            CurrentSyncStatus = SyncStatus.LocalOnly,
            FileBytesSize = originalFileInfo.OriginalFileSizeBytes,
            FileExtension = Path.GetExtension(originalFileInfo.OriginalPath),
            FileName = Path.GetFileName(originalFileInfo.OriginalPath),
            FileType = GalriVio.UserDataLibrary.Core.Enums.FileType.Audio,
            GeneratedTime = DateTime.UtcNow,
            LocalOriginalFileSizeBytes = originalFileInfo.OriginalFileSizeBytes,
            LocalSha256Hash = originalFileInfo.ShaHash,
            LocalPath = fileName,
            OriginalPath = originalFileInfo?.OriginalPath,
            MimeType = GetContentTypeFromPathOrExt(fileName),
        };

        return new ImportAudioResult()
        {
            Success = true,
            Audio = audio
        };
    }

    /// <summary>
    /// Imports raw bytes with no file name. The stored name and FileName therefore both come from
    /// the generated unique name.
    /// </summary>
    public ImportAudioResult ImportAudioFromData(
        byte[] audioData,
        OriginalFileInfo? originalFileInfo = null,
        string? remoteUrl = null)
    {
        var generateResult = GenerateAudioFromData(audioData);
        if (!generateResult.Success)
            return generateResult;

        // A duplicate found by hash already has a local ID and is returned as it is.
        if (generateResult.Audio.LocalId > 0)
            return generateResult;

        // The remote URL is attached only to entities that are about to be inserted. A duplicate
        // keeps whatever RemoteUrl it already had.
        if (!string.IsNullOrEmpty(remoteUrl))
            generateResult.Audio.RemoteUrl = remoteUrl;

        var repoResponse = _audioFileRepository.Insert(generateResult.Audio);

        return new ImportAudioResult()
        {
            Success = repoResponse.Success,
            Message = repoResponse.Message,
            Audio = repoResponse.ResponseObject
        };
    }

    /// <summary>
    /// Adapts the file-level import to the audio result type. The cast gives null when the imported
    /// file is not an AudioLocalEntity.
    /// </summary>
    public ImportAudioResult ImportFromLocalPath(string fullPath)
    {
        var fileImportResult = ImportFileFromLocalPath(fullPath);
        return new ImportAudioResult()
        {
            Success = fileImportResult.Success,
            Message = fileImportResult.Message,
            Audio = fileImportResult.File as AudioLocalEntity
        };
    }

    /// <summary>
    /// Looks up a packaged resource by name, first as given and then under "Resources/Raw/". An
    /// exception or null from the first lookup moves on to the second, while an exception from the
    /// second ends the import as a failure.
    /// </summary>
    public async Task<ImportAudioResult> ImportFromResources(string filename)
    {
        Stream? itemStream = null;
        /* asset */
        try
        {
            itemStream = await _fileResourceService.GetStreamFromPackageFile(filename);
        }
        catch { itemStream = null; }

        /* raw */
        try
        {
            if (itemStream == null)
                itemStream = await _fileResourceService.GetStreamFromPackageFile("Resources/Raw/" + filename);
        }
        catch
        {
            return new ImportAudioResult(false);
        }

        try
        {
            // read stream into byte[] once
            using (var ms = new MemoryStream())
            {
                // Buffers the whole resource into memory so it can be hashed and parsed. The
                // source stream is released as soon as the copy is done.
                await itemStream.CopyToAsync(ms);
                itemStream.Dispose();

                // Passes the resource name so the entity's FileName and FileExtension come from
                // it, not from the generated storage name.
                var generateResult = GenerateAudioFromData(ms.ToArray(), filename);
                if (!generateResult.Success)
                    return generateResult;

                // A duplicate found by hash already has a local ID and is returned as it is.
                if (generateResult.Audio!.LocalId > 0)
                    return generateResult;

                var repoResponse = _audioFileRepository.Insert(generateResult.Audio!);

                return new ImportAudioResult(repoResponse.Success, repoResponse.ResponseObject)
                {
                    Message = repoResponse.Message
                };

            }
        }
        catch (Exception ex)
        {
            // Any failure while reading, generating or inserting produces a bare failed result
            // without a message.
            return new ImportAudioResult(false);
        }

    }

    /// <summary>
    /// Downloads audio from cloud by cloud ID and imports it into the local repository, returning the processed audio file result.
    /// </summary>
    public async Task<ImportAudioResult> ImportFromCloudByCloudIdAsync(string resAudioCloudId, bool highPriority = false)
    {
        // The tenant is read before waiting on the semaphore, so the insert uses the tenant that
        // was current when the call began.
        var tenantId = _audioFileRepository.CurrentTenant;
        await semaphorePullAudio.WaitAsync();

        try
        {
            var response = _audioFileRepository.GetByCloudId(resAudioCloudId);

            if (response?.Success == true)
            {
                var audio = response.ResponseObject;
                // Raises an existing entry to high priority only while it is still remote-only. An
                // entry already downloaded, or already marked, is left unchanged.
                if (highPriority && !audio.HighPriority && audio.CurrentSyncStatus == SyncStatus.RemoteOnly)
                {
                    audio.HighPriority = true;
                    _audioFileRepository.Update(audio, true);
                }
                return new ImportAudioResult(true, audio) { Message = "Audio imported successfully from cloud." };
            }

            // Creates a placeholder holding only the cloud ID, a RemoteOnly status and the
            // priority flag. No audio bytes are fetched here.
            var res = new AudioLocalEntity()
            {
                CloudId = resAudioCloudId,
                CurrentSyncStatus = SyncStatus.RemoteOnly,
                HighPriority = highPriority
            };

            var newAudio = _audioFileRepository.Insert(res, tenantId);

            // A tenant mismatch reported by the repository is passed on under that exact message,
            // so callers can tell it apart from other failures.
            if (!newAudio.Success && newAudio.Message == "tenant-mismatch")
                return new ImportAudioResult(false) { Message = "tenant-mismatch" };

            return new ImportAudioResult(newAudio.Success, newAudio.ResponseObject)
            {
                Message = "Audio imported successfully from cloud."
            };
        }
        catch (Exception ex)
        {
            return new ImportAudioResult(false) { Message = ex.Message };
        }
        finally
        {
            // Released in finally so that an exception or an early return cannot leave the
            // semaphore held and block later cloud imports.
            semaphorePullAudio.Release();
        }
    }



    /// <summary>
    /// Returns Unknown for blank or unsupported input and Audio otherwise. Support is judged by
    /// IsSupportedFormat, including its substring matching.
    /// </summary>
    public GalriVio.UserDataLibrary.Core.Enums.FileType? GetFileTypeByExtention(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension) || !IsSupportedFormat(extension))
            return GalriVio.UserDataLibrary.Core.Enums.FileType.Unknown;

        return GalriVio.UserDataLibrary.Core.Enums.FileType.Audio;
    }

    public bool IsSupportedFormat(string extension)
    {
        // Matches when the argument is a case-insensitive substring of any listed extension. For
        // example, "MP3" matches ".mp3", and so does a fragment such as "p3".
        return GetSupportedFormatList().Exists(x => x.Contains(extension, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Unlike GetFormatFromExtension, this throws on blank input. It needs an exact lowercase
    /// extension, dot included, and does not take paths.
    /// </summary>
    public AtlAudioFormat GetFormatForExtention(string extention)
    {
        if (string.IsNullOrWhiteSpace(extention))
            throw new ArgumentException("Extension cannot be null or empty.", nameof(extention));

        extention = extention.ToLowerInvariant();


        // When nothing matches, FirstOrDefault yields a default pair whose array is null, and the
        // comparison below detects that.
        var pair = _formatToExtensions.FirstOrDefault(kvp => kvp.Value.Contains(extention));
        if (pair.Equals(default(KeyValuePair<AtlAudioFormat, string[]>)))
            return AtlAudioFormat.Unknown;

        return pair.Key;
    }

    /// <summary>
    /// Concatenates extension lists in enum order without removing duplicates, so ".dsf" appears
    /// twice here. Formats that have no table entry add nothing.
    /// </summary>
    public List<string> GetSupportedFormatList()
    {
        var result = new List<string>();

        // Tüm AtlAudioFormat değerlerini iteratif olarak tarayarak sadece _formatToExtensions içinde bulunan uzantıları birleştiriyoruz.
        foreach (AtlAudioFormat format in Enum.GetValues<AtlAudioFormat>())
        {
            if (_formatToExtensions.ContainsKey(format))
            {
                result.AddRange(_formatToExtensions[format]);
            }
        }

        return result;
    }

    public FileLocalEntity? GetFileByCloudId(string cloudId)
    {
        // Returns the entity held in the repository response for that cloud ID.
        return _audioFileRepository.GetByCloudId(cloudId).ResponseObject;
    }

    public FileLocalEntity? GetFile(int localId)
    {
        return _audioFileRepository.GetById(localId);
    }

    public AudioLocalEntity? GetAudio(int localId) => _audioFileRepository.GetById(localId);

    /// <summary>
    /// Returns the given path unchanged when the file exists. A missing file, or any exception from
    /// the existence check, gives null.
    /// </summary>
    public string? ResolveUploadPath(string filepath)
    {
        try
        {
            var fullPath = filepath;

            if (!FileHelper.Exists(fullPath))
                throw new FileNotFoundException("Dosya bulunamadı", fullPath);

            return fullPath;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Resolves a MIME type from a path or a dot-prefixed extension, case-insensitively. For
    /// example, "x/abc.M4A" gives ".M4A", which maps to "audio/mp4". Blank input, a missing
    /// extension or an extension not in the table, such as ".mp1", gives
    /// "application/octet-stream".
    /// </summary>
    private string GetContentTypeFromPathOrExt(string? pathOrExtension)
    {
        if (string.IsNullOrWhiteSpace(pathOrExtension))
            return "application/octet-stream";

        // Eğer tam dosya ismi geldiyse uzantıyı al, değilse gelen değeri uzantı kabul et.
        string ext = pathOrExtension.StartsWith(".") ? pathOrExtension : Path.GetExtension(pathOrExtension);

        if (string.IsNullOrEmpty(ext))
            return "application/octet-stream";

        if (!_extToMime.TryGetValue(ext, out var mime))
            return "application/octet-stream";

        return mime;
    }

    public GalriVio.UserDataLibrary.Core.Enums.FileType GetFileType()
    {
        return GalriVio.UserDataLibrary.Core.Enums.FileType.Audio;
    }

    /// <summary>
    /// Covers only part of the extension-to-format table. Extensions left out, such as ".mp1",
    /// ".mpc" and ".vqf", fall back to the generic binary type in the lookup above.
    /// </summary>
    private static readonly Dictionary<string, string> _extToMime =
    new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
            // MPEG (Layer I/II/III)
            [".mp3"] = "audio/mpeg",

            // PCM / RIFF Wave
            [".wav"] = "audio/wav",

            // Free Lossless Audio Codec
            [".flac"] = "audio/flac",

            // Raw AAC (MP4 values for MP4 container)
            [".aac"] = "audio/aac",
            [".m4a"] = "audio/mp4",
            [".m4b"] = "audio/mp4",
            [".m4r"] = "audio/mp4",
            [".mp4"] = "audio/mp4",

            // Ogg container (Vorbis, Opus)
            [".ogg"] = "audio/ogg",
            [".oga"] = "audio/ogg",
            [".opus"] = "audio/ogg",

            // Speex inside Ogg
            [".spx"] = "audio/x-speex",

            // Windows Media Audio / ASF container
            [".wma"] = "audio/x-ms-wma",
            [".asf"] = "audio/x-ms-asf",

            // AIFF / AIFF-C and Sun AU
            [".aiff"] = "audio/aiff",
            [".aif"] = "audio/aiff",
            [".aifc"] = "audio/aiff",
            [".snd"] = "audio/basic",

            // Core Audio Format
            [".caf"] = "audio/x-caf",

            // Dolby Digital / Digital Theater Systems
            [".ac3"] = "audio/ac3",
            [".dts"] = "audio/vnd.dts",

            // WavPack hybrid lossy/lossless
            [".wv"] = "audio/wavpack",

            // Monkey's Audio
            [".ape"] = "audio/ape",

            // True Audio
            [".tta"] = "audio/x-tta",

            // TAK / OptimFROG variants
            [".tak"] = "audio/x-tak",
            [".ofr"] = "audio/x-ofr",
            [".ofs"] = "audio/x-ofs",

            // DSD Stream File / DSD raw
            [".dsf"] = "audio/x-dsf",
            [".dsd"] = "audio/x-dsd",

            // Matroska / WebM audio
            [".mka"] = "audio/x-matroska",
            [".weba"] = "audio/webm",
            [".webm"] = "audio/webm",

            // Tracker modules
            [".mod"] = "audio/x-mod",
            [".s3m"] = "audio/x-s3m",
            [".xm"] = "audio/x-xm",
            [".it"] = "audio/x-it",

            // MIDI
            [".mid"] = "audio/midi",
            [".midi"] = "audio/midi",

            // VGM / GYM
            [".vgm"] = "audio/vgm",
            [".vgz"] = "audio/vgm",
            [".gym"] = "audio/gym",

            // PSF / miniPSF (PlayStation etc.)
            [".psf"] = "audio/psf",
            [".psf1"] = "audio/psf",
            [".psf2"] = "audio/psf",
            [".minipsf"] = "audio/psf",
            [".minipsf1"] = "audio/psf",
            [".minipsf2"] = "audio/psf",
            [".ssf"] = "audio/ssf",
            [".minissf"] = "audio/ssf",
            [".gsf"] = "audio/gsf",
            [".minigsf"] = "audio/gsf",
            [".qsf"] = "audio/qsf",
            [".miniqsf"] = "audio/qsf",

            // Audible (AA)
            [".aa"] = "audio/audible",
    };


    /// <summary>
    /// Rejects null or empty data before doing any work, then generates the entity and inserts it
    /// unless it matched an existing entry.
    /// </summary>
    public ImportAudioResult ImportAudioFromData(byte[] data, string? filename = null)
    {
        if (data == null || data.Length == 0)
            return new ImportAudioResult(false) { Message = "Downloaded audio is empty" };

        /* Generate */
        var generateResult = GenerateAudioFromData(data, filename);
        if (!generateResult.Success || generateResult.Audio == null)
            return generateResult;

        // A positive LocalId means the entity came from the duplicate check, so it is returned as
        // is to avoid inserting it a second time.
        if (generateResult.Audio.LocalId > 0)
            return generateResult;

        var repoResponse = _audioFileRepository.Insert(generateResult.Audio);

        return new ImportAudioResult()
        {
            Success = repoResponse.Success,
            Audio = repoResponse.ResponseObject,
            Message = repoResponse.Message
        };
    }

    /// <summary>
    /// Produces an entity without inserting it, but writes the bytes into storage first. Callers
    /// must insert the result themselves unless its LocalId is already set. Errors come back as
    /// failed results rather than exceptions.
    /// </summary>
    internal ImportAudioResult GenerateAudioFromData(
        byte[] data,
        string? filename = null)
    {
        try
        {
            if (data.Length == 0)
                return new ImportAudioResult(false)
                { Message = "Downloaded audio is empty" };

            var sha256Hash = FileHelper.GetSHA256Hash(data);

            // A match returns the stored entity, which already has its LocalId. Callers use that
            // to skip the insert.
            var checkExistResult = _audioFileRepository.CheckExist(sha256Hash, data.Length);
            if (checkExistResult != null)
                return new ImportAudioResult()
                {
                    Success = true,
                    Message = "Audio already exists in the repository.",
                    Audio = checkExistResult
                };


            using var stream = new MemoryStream(data, writable: false);

            // The storage extension comes from the format ATL detects in the bytes. Unrecognised
            // content is stored with ".bin".
            var track = new ATL.Track(stream, "");
            string extention = GetExtentionByTrack(track);
            string filePath = Path.Combine(
                _audioFileRepository.LocalStoragePath,
                FileHelper.GenerateUniqueFileName(extention)
                );


            FileHelper.WriteAllBytes(filePath, data);

            var duration = TimeSpan.FromMilliseconds(track.DurationMs > 0 ? track.DurationMs : track.Duration * 1000.0);

            var originalFileSizeBytes = (long)data.Length;
            // Byte imports have no source file, so OriginalPath points at the stored copy.
            var originalPath = filePath;

            // Unlike the local-path import, this leaves sync status, timestamps, MIME type and
            // file type at the entity's defaults.
            var entity = new AudioLocalEntity()
            {
                Title = track.Title,
                Artist = track.Artist,
                Album = track.Album,
                Duration = duration,
                BitrateKbps = track.Bitrate,
                SampleRateHz = (int)track.SampleRate,
                Channels = track.ChannelsArrangement.NbChannels,
                FileExtension = Path.GetExtension(filename)!,
                LocalPath = filePath,
                OriginalPath = originalPath,
                LocalOriginalFileSizeBytes = originalFileSizeBytes,
                FileBytesSize = (long)data.Length,
                LocalSha256Hash = sha256Hash,
                FileName = filename ?? Path.GetFileName(filePath),
            };

            return new ImportAudioResult(true, entity);
        }
        catch (Exception ex)
        {
            return new ImportAudioResult(false) { Message = "Error generating audio from data: " + ex.Message };
        }
    }

    /// <summary>
    /// Chooses an extension from ATL's detected format name, compared in upper case. For example,
    /// ShortName "Flac" becomes "FLAC", which maps to ".flac". A null track, a null format, or any
    /// name not listed gives ".bin".
    /// </summary>
    private string GetExtentionByTrack(ATL.Track track)
    {
        if (track?.AudioFormat is null)
            return ".bin";

        string shortName = track.AudioFormat.ShortName?.ToUpperInvariant() ?? "";

        // ATL AudioFormat.ShortName değerlerine göre haritalama
        string extension = shortName switch
        {
            "MPEG" or "MP3" or "MPEG AUDIO" => ".mp3",
            "OGG" => ".ogg",
            "MPC" or "MUSEPACK" => ".mpc",
            "FLAC" => ".flac",
            "APE" or "MONKEY'S AUDIO" => ".ape",
            "WMA" or "WINDOWS MEDIA AUDIO" => ".wma",
            "AAC" or "ADVANCED AUDIO CODING" => ".aac",
            "MP4" or "MPEG-4" or "MPEG4" => ".m4a",
            "AC3" or "DOLBY" => ".ac3",
            "DTS" => ".dts",
            "WAVPACK" => ".wv",
            "WAV" or "PCM" => ".wav",
            "AIFF" or "AIF" => ".aiff",
            "MIDI" => ".mid",
            "DSF" or "DSD" => ".dsf",
            "TAK" => ".tak",
            "TTA" => ".tta",
            "OFR" or "OPTIMFROG" => ".ofr",
            "CAF" or "CORE AUDIO" => ".caf",
            "MKA" or "MATROSKA" => ".mka",
            "AUDIBLE" or "AA" => ".aa",
            _ => ".bin"
        };

        return extension;
    }
}
