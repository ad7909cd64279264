/*
 * Records that pair an entity's local database id with its cloud id, and records that bind an
 * entity's local id to a media or file item of a given type.
 */
using GalriVio.Client.UserDataLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.UserDataLibrary.Models;

public record EntityDbInfo(int LocalId, string CloudId, DateTime? generatedTime = null);

public record MediaBindRecord(int EntityLocalId, MediaType Type, int MediaLocalId);

public record FileBindRecord(int EntityLocalId, FileType Type, int MediaLocalId);
