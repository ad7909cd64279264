using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.WhiteLabelingLibrary.Models.Entities;

/// <summary>
/// One user's stored white-label settings, plus the sync state kept alongside them.
/// </summary>
public class WhiteLabelingLocalEntity : CloudSyncableObject, IDbEntityObject
{
    // White-label settings to be used by the app
    public WhiteLabelParameters? ActiveSettings
    {
        get;
        set;
    }

    // Are whitelabel settings enabled for the domain of the microsite in the response?
    // Response may be null (unknown), or true/false (known)
    public bool? MicrositeEnabled
    {
        get;
        set;
    }
    
    // Tracks the user's Server Version of the stored ActiveSetting.
    public long ActiveServerVersion
    {
        get;
        set;
    }
    
    // Tracks the user's Updated time of the stored ActiveSetting.
    public DateTime ActiveServerUpdatedAtUtc
    {
        get;
        set;
    }

    // true means the client should try to sync pending local changes up to server.
    public bool IsDirty
    {
        get;
        set;
    }
    
    // Timestamp when the settings were last modified on the current device
    // Does not need to be accurate; used to check if this device has more recent changes than the server. 
    public DateTime? LocalModifiedAtUtc
    {
        get;
        set;
    }
    
    /// <summary>
    /// A server copy held apart from ActiveSettings, with its own version and update time below.
    /// </summary>
    public WhiteLabelingDtoModel? StagingSettings
    {
        get;
        set;
    }
    
    public long? StagingServerVersion
    {
        get;
        set;
    }
    
    public DateTime? StagingServerUpdatedAtUtc
    {
        get;
        set;
    }

    /// The database doesn't support mandatory fields, but we store the UserId for easier debugging
    public string? UserId
    {
        get;
        set;
    }

    // true when the user has downloaded the initial server sync
    public bool InitialServerSyncCompleted
    {
        get;
        set;
    }

    /// <summary>
    /// Leaves every property at its default, so ActiveSettings is null until it is set.
    /// </summary>
    public WhiteLabelingLocalEntity()
    {
        
    }

    /// <summary>
    /// Starts a user's record with empty settings, version 0, a staging version of 0 instead of
    /// null, and a non-null LocalModifiedAtUtc.
    /// </summary>
    public WhiteLabelingLocalEntity(string userId)
    {
        UserId = userId;
        ActiveServerVersion = 0;
        ActiveSettings = new WhiteLabelParameters();
        LocalModifiedAtUtc = DateTime.MinValue;
        StagingServerVersion = 0L;
        InitialServerSyncCompleted = false;
    }

    /// <summary>
    /// Copies the DTO into ActiveSettings in place, then marks the entity dirty with a fresh local
    /// time. Server versions and staging fields are left unchanged.
    /// </summary>
    public WhiteLabelingLocalEntity UpdateCurrentParameters(WhiteLabelingDtoModel whiteLabel)
    {
        // NOTE: We write the whole object, otherwise the serialization in the database will lead to partially uninitialized models. 
        if ( ActiveSettings == null )
            ActiveSettings = new WhiteLabelParameters
            {
                
            };
        
        // Every DTO field must be listed here and in GetDtoModel, or it is lost when the settings
        // are converted one way and back again.
        ActiveSettings.DomainAddress = whiteLabel.DomainAddress;
        ActiveSettings.TxtRecordVerifyId = whiteLabel.TxtRecordVerifyId;
        ActiveSettings.TxtRecordVerifyName = whiteLabel.TxtRecordVerifyName;
        ActiveSettings.AppLogo = whiteLabel.AppLogo;
        ActiveSettings.AppSquareLogo = whiteLabel.AppSquareLogo;
        ActiveSettings.WebsiteLogo = whiteLabel.WebsiteLogo;
        ActiveSettings.BackgroundColor = whiteLabel.BackgroundColor;
        ActiveSettings.PrimaryTextColor = whiteLabel.PrimaryTextColor;
        ActiveSettings.SecondaryTextColor = whiteLabel.SecondaryTextColor;
        ActiveSettings.ButtonTextColor = whiteLabel.ButtonTextColor;
        ActiveSettings.ButtonBackgroundColor = whiteLabel.ButtonBackgroundColor;
        ActiveSettings.CountdownColor = whiteLabel.CountdownColor;
        ActiveSettings.QRBackgroundColor = whiteLabel.QRBackgroundColor;
        ActiveSettings.BackgroundMedia = whiteLabel.BackgroundMedia;
        ActiveSettings.CopyrightText = whiteLabel.CopyrightText;
        ActiveSettings.CompanyNameText = whiteLabel.CompanyNameText;
        ActiveSettings.AppName = whiteLabel.AppName;
        ActiveSettings.TitleText = whiteLabel.TitleText;
        ActiveSettings.Enabled = whiteLabel.Enabled;
        ActiveSettings.HidePromoSections = whiteLabel.HidePromoSections;
        
        // MicrositeEnabled is kept on the entity, not in ActiveSettings, and GetDtoModel reads it
        // back from here.
        MicrositeEnabled = whiteLabel.MicrositeEnabled;
        
        LocalModifiedAtUtc = DateTime.UtcNow;
        IsDirty = true;
        
        return this;
    }

    /// <summary>
    /// Replaces only the staging fields. ActiveSettings, IsDirty and LocalModifiedAtUtc stay as
    /// they were.
    /// </summary>
    public WhiteLabelingLocalEntity UpdateStagingParameters(WhiteLabelingDtoModel whiteLabel, long stagingServerVersion, DateTime dtStagingServerUpdatedAtUtc)
    {
        StagingSettings = whiteLabel;
        StagingServerVersion = stagingServerVersion;
        StagingServerUpdatedAtUtc = dtStagingServerUpdatedAtUtc;
        
        return this;
    }

    /// <summary>
    /// ActiveSettings must be set first. The ! only silences the warning, so an entity from the
    /// parameterless constructor throws NullReferenceException here.
    /// </summary>
    public WhiteLabelingDtoModel GetDtoModel()
    {
        return new WhiteLabelingDtoModel
        {
            DomainAddress = ActiveSettings!.DomainAddress,
            TxtRecordVerifyId = ActiveSettings.TxtRecordVerifyId,
            TxtRecordVerifyName = ActiveSettings.TxtRecordVerifyName,
            AppLogo = ActiveSettings.AppLogo,
            AppSquareLogo = ActiveSettings.AppSquareLogo,
            WebsiteLogo = ActiveSettings.WebsiteLogo,
            BackgroundColor = ActiveSettings.BackgroundColor,
            PrimaryTextColor = ActiveSettings.PrimaryTextColor,
            SecondaryTextColor = ActiveSettings.SecondaryTextColor,
            ButtonTextColor = ActiveSettings.ButtonTextColor,
            ButtonBackgroundColor = ActiveSettings.ButtonBackgroundColor,
            CountdownColor = ActiveSettings.CountdownColor,
            QRBackgroundColor = ActiveSettings.QRBackgroundColor,
            BackgroundMedia = ActiveSettings.BackgroundMedia,
            CopyrightText = ActiveSettings.CopyrightText,
            CompanyNameText = ActiveSettings.CompanyNameText,
            AppName = ActiveSettings.AppName,
            TitleText = ActiveSettings.TitleText,
            Enabled = ActiveSettings.Enabled,
            HidePromoSections = ActiveSettings.HidePromoSections,
            MicrositeEnabled = MicrositeEnabled,
        };
    }
}
