/*
 * Editor-template request whose ExceptIds version-check list starts empty rather than null.
 */
using GalriVio.UserDataLibrary.Core.Models;
using System.Collections.Generic;

namespace GalriVio.TemplateManagementLibrary.Core.Models.Api;

public class GetEditorTemplateRequest
{
    public List<EntityVersionCheckModel> ExceptIds { get; set; } = [];
}
