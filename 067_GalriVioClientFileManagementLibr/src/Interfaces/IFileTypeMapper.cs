/*
 * Contract that picks the media or file processor service for a file or media type, maps an
 * extension to a file type, formats a byte size as text and describes the supported formats of a
 * file type.
 */
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;


namespace GalriVio.Client.FileManagementLibrary.Interfaces;

public interface IFileTypeMapper
{

    IMediaProcessorService GetMediaProcessorService(FileType fileType);

    IMediaProcessorService GetMediaProcessorService(MediaType fileType);

    IFileProcessorService GetFileProcessorService(FileType fileType);

    FileType GetFileTypeByExtention(string extension);

    string GetFileSizeString(long filesize);

    string GetSupportedFormatsText(FileType filetype);



}
