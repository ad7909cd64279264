/*
 * Holds the state of an interactive prompt form where a user types a name and number, picks one
 * colour, one scene and one weather, and ticks any number of interests, then sends the result to
 * the session manager. Each single-choice group is backed by one enum property with boolean
 * wrappers for radio-style binding. The interests are independent flags that are joined into one
 * comma-separated string on submit. The form is cleared, and the fields the session asks for are
 * reloaded, whenever the session manager raises SessionCreated or SessionEffectSelected, and once
 * during construction. Theme colours, button captions and a background file come from the settings
 * service and are re-announced when the matching setting key changes.
 */
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Windows.Input;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.ViewModel
{
    /// <summary>
    /// Derives from ObservableObject, so every SetProperty call below raises PropertyChanged only
    /// when the new value differs from the stored one.
    /// </summary>
    public class InteractivePromptFormViewModel : ObservableObject
    {
        /// <summary>
        /// Describes which fields the current session wants. The session handler keeps this
        /// instance and overwrites its members in place rather than replacing it.
        /// </summary>
        private InteractivePromptNeeds _promptNeeds = new InteractivePromptNeeds();
        /// <summary>
        /// A one-element list whose only item is this view model; it is set once in the constructor
        /// and the property cannot be reassigned.
        /// </summary>
        public List<InteractivePromptFormViewModel> InteractiveFormCollection { get; }

        public InteractivePromptNeeds PromptNeeds
        {
            get => _promptNeeds;
            set => SetProperty(ref _promptNeeds, value);
        }

        private readonly ISettingsService? _settingsService;
        private readonly IMediaProcessorService? _mediaProcessorService;
        private readonly IVideoProcessorService? _videoProcessorService;
        private string _title;
        private readonly SessionManagerService? _sessionManagerService;
        // Input properties
        private string? name;
        /// <summary>
        /// The free-text inputs are bound through SetProperty, and the session handler resets each
        /// of them to an empty string, not null.
        /// </summary>
        public string? Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        private string? number;
        public string? Number
        {
            get => number;
            set => SetProperty(ref number, value);
        }

        private string? color;
        public string? Color
        {
            get => color;
            set => SetProperty(ref color, value);
        }

        private string? interest;
        public string? Interest
        {
            get => interest;
            set => SetProperty(ref interest, value);
        }

        private string? scene;
        public string? Scene
        {
            get => scene;
            set => SetProperty(ref scene, value);
        }

        private string? weather;
        public string? Weather
        {
            get => weather;
            set => SetProperty(ref weather, value);
        }

        private string? customPrompt;
        public string? CustomPrompt
        {
            get => customPrompt;
            set => SetProperty(ref customPrompt, value);
        }

        // Color selection properties
        private PromptColor _selectedColor = PromptColor.None;
        /// <summary>
        /// Single source of truth for the colour group. The six Is...Selected wrappers read from
        /// it, so after a change all six are re-announced to keep every radio button in sync.
        /// </summary>
        public PromptColor SelectedColor
        {
            get => _selectedColor;
            set
            {
                if (SetProperty(ref _selectedColor, value))
                {
                    OnPropertyChanged(nameof(IsRedSelected));
                    OnPropertyChanged(nameof(IsOrangeSelected));
                    OnPropertyChanged(nameof(IsYellowSelected));
                    OnPropertyChanged(nameof(IsGreenSelected));
                    OnPropertyChanged(nameof(IsBlueSelected));
                    OnPropertyChanged(nameof(IsPurpleSelected));
                }
            }
        }

        public bool IsRedSelected
        {
            get => SelectedColor == PromptColor.Red;
            // Setting false is ignored, so unticking one option cannot clear the group; only
            // assigning SelectedColor directly, for example to None, deselects all six. The same
            // rule holds for the scene and weather wrappers.
            set { if (value) SelectedColor = PromptColor.Red; }
        }

        public bool IsOrangeSelected
        {
            get => SelectedColor == PromptColor.Orange;
            set { if (value) SelectedColor = PromptColor.Orange; }
        }

        public bool IsYellowSelected
        {
            get => SelectedColor == PromptColor.Yellow;
            set { if (value) SelectedColor = PromptColor.Yellow; }
        }

        public bool IsGreenSelected
        {
            get => SelectedColor == PromptColor.Green;
            set { if (value) SelectedColor = PromptColor.Green; }
        }

        public bool IsBlueSelected
        {
            get => SelectedColor == PromptColor.Blue;
            set { if (value) SelectedColor = PromptColor.Blue; }
        }

        public bool IsPurpleSelected
        {
            get => SelectedColor == PromptColor.Purple;
            set { if (value) SelectedColor = PromptColor.Purple; }
        }
        public string GetSelectedColor()
        {
            // Returns the enum member name, for example Blue gives "Blue", or an empty string when
            // nothing is chosen, so the submitted prompt never carries the text "None".
            return SelectedColor != PromptColor.None ? SelectedColor.ToString() : string.Empty;
        }

        // Interests selection properties
        private bool isCarsSelected = false;
        /// <summary>
        /// Interest flags are independent checkboxes with no enum behind them; GetSelectedInterests
        /// turns the ticked ones into text.
        /// </summary>
        public bool IsCarsSelected
        {
            get => isCarsSelected;
            set => SetProperty(ref isCarsSelected, value);
        }

        private bool isSportsSelected = false;
        public bool IsSportsSelected
        {
            get => isSportsSelected;
            set => SetProperty(ref isSportsSelected, value);
        }

        private bool isTravelSelected = false;
        public bool IsTravelSelected
        {
            get => isTravelSelected;
            set => SetProperty(ref isTravelSelected, value);
        }

        private bool isMoviesSelected = false;
        public bool IsMoviesSelected
        {
            get => isMoviesSelected;
            set => SetProperty(ref isMoviesSelected, value);
        }

        private bool isMusicSelected = false;
        public bool IsMusicSelected
        {
            get => isMusicSelected;
            set => SetProperty(ref isMusicSelected, value);
        }

        private bool isGamingSelected = false;
        public bool IsGamingSelected
        {
            get => isGamingSelected;
            set => SetProperty(ref isGamingSelected, value);
        }

        private bool isFashionSelected = false;
        public bool IsFashionSelected
        {
            get => isFashionSelected;
            set => SetProperty(ref isFashionSelected, value);
        }

        private bool isTechnologySelected = false;
        public bool IsTechnologySelected
        {
            get => isTechnologySelected;
            set => SetProperty(ref isTechnologySelected, value);
        }

        private bool isNatureSelected = false;
        public bool IsNatureSelected
        {
            get => isNatureSelected;
            set => SetProperty(ref isNatureSelected, value);
        }

        // Scene selection properties
        private PromptScene _selectedScene = PromptScene.None;
        /// <summary>
        /// Works like SelectedColor: one enum value, with six wrappers re-announced together
        /// whenever it changes.
        /// </summary>
        public PromptScene SelectedScene
        {
            get => _selectedScene;
            set
            {
                if (SetProperty(ref _selectedScene, value))
                {
                    OnPropertyChanged(nameof(IsBeachSceneSelected));
                    OnPropertyChanged(nameof(IsCitySceneSelected));
                    OnPropertyChanged(nameof(IsForestSceneSelected));
                    OnPropertyChanged(nameof(IsMountainsSceneSelected));
                    OnPropertyChanged(nameof(IsStudioSceneSelected));
                    OnPropertyChanged(nameof(IsPartySceneSelected));
                }
            }
        }

        public bool IsBeachSceneSelected
        {
            get => SelectedScene == PromptScene.Beach;
            set { if (value) SelectedScene = PromptScene.Beach; }
        }

        public bool IsCitySceneSelected
        {
            get => SelectedScene == PromptScene.City;
            set { if (value) SelectedScene = PromptScene.City; }
        }

        public bool IsForestSceneSelected
        {
            get => SelectedScene == PromptScene.Forest;
            set { if (value) SelectedScene = PromptScene.Forest; }
        }

        public bool IsMountainsSceneSelected
        {
            get => SelectedScene == PromptScene.Mountains;
            set { if (value) SelectedScene = PromptScene.Mountains; }
        }

        public bool IsStudioSceneSelected
        {
            get => SelectedScene == PromptScene.Studio;
            set { if (value) SelectedScene = PromptScene.Studio; }
        }

        public bool IsPartySceneSelected
        {
            get => SelectedScene == PromptScene.Party;
            set { if (value) SelectedScene = PromptScene.Party; }
        }
        /// <summary>
        /// Same as GetSelectedColor: Party gives "Party" and None gives an empty string.
        /// </summary>
        public string GetSelectedScene()
        {
            return SelectedScene != PromptScene.None ? SelectedScene.ToString() : string.Empty;
        }

        // Weather selection properties
        private PromptWeather _selectedWeather = PromptWeather.None;
        /// <summary>
        /// Same radio pattern for weather; the session handler resets it by assigning None here.
        /// </summary>
        public PromptWeather SelectedWeather
        {
            get => _selectedWeather;
            set
            {
                if (SetProperty(ref _selectedWeather, value))
                {
                    OnPropertyChanged(nameof(IsSunnySelected));
                    OnPropertyChanged(nameof(IsCloudySelected));
                    OnPropertyChanged(nameof(IsRainySelected));
                    OnPropertyChanged(nameof(IsSnowySelected));
                    OnPropertyChanged(nameof(IsFoggySelected));
                    OnPropertyChanged(nameof(IsStormySelected));
                }
            }
        }

        public bool IsSunnySelected
        {
            get => SelectedWeather == PromptWeather.Sunny;
            set { if (value) SelectedWeather = PromptWeather.Sunny; }
        }

        public bool IsCloudySelected
        {
            get => SelectedWeather == PromptWeather.Cloudy;
            set { if (value) SelectedWeather = PromptWeather.Cloudy; }
        }

        public bool IsRainySelected
        {
            get => SelectedWeather == PromptWeather.Rainy;
            set { if (value) SelectedWeather = PromptWeather.Rainy; }
        }

        public bool IsSnowySelected
        {
            get => SelectedWeather == PromptWeather.Snowy;
            set { if (value) SelectedWeather = PromptWeather.Snowy; }
        }

        public bool IsFoggySelected
        {
            get => SelectedWeather == PromptWeather.Foggy;
            set { if (value) SelectedWeather = PromptWeather.Foggy; }
        }

        public bool IsStormySelected
        {
            get => SelectedWeather == PromptWeather.Stormy;
            set { if (value) SelectedWeather = PromptWeather.Stormy; }
        }
        public string GetSelectedWeather()
        {
            return SelectedWeather != PromptWeather.None ? SelectedWeather.ToString() : string.Empty;
        }

        // Visual theming properties
        public string BackgroundColor => _settingsService?.GetValue<string>("UIColorsBackground") ?? "#42307D";
        /// <summary>
        /// Each theming value and caption is read from settings on every get, falling back to the
        /// literal when the service is null or returns null for the key. OnAnySettingChanged raises
        /// the matching change so bindings fetch it again.
        /// </summary>
        public string PrimaryColor => _settingsService?.GetValue<string>("UIColorsPrimary") ?? "#7F56D9";
        public string SecondaryColor => _settingsService?.GetValue<string>("UIColorsSecondary") ?? "#6941C6";
        public string ButtonTextColor => _settingsService?.GetValue<string>("UIColorsButtonText") ?? "#FFFFFF";
        public string CountdownColor => _settingsService?.GetValue<string>("UIColorsCountdown") ?? "#7F56D9";
        public string GoBackButtonText => _settingsService?.GetValue<string>("GeneralGoBack") ?? "GO BACK";
        public string SkipButtonText => _settingsService?.GetValue<string>("GeneralSkip") ?? "SKIP";
        public string SubmitButtonText => _settingsService?.GetValue<string>("GeneralSubmit") ?? "SUBMIT";
        /// <summary>
        /// Nothing in this class assigns it, so it starts as null until a caller sets it.
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// A plain auto-property: changing it after binding raises no PropertyChanged, so a view
        /// only sees the value present when it reads it.
        /// </summary>
        public bool IsSkipButtonVisible { get; set; }

        // Commands
        public ICommand GoBackCommand { get; }
        public ICommand SkipCommand { get; }
        public ICommand SubmitCommand { get; }
        public ICommand SelectColorCommand { get; }

        /// <summary>
        /// The session manager must be non-null, because it is used here and in each command
        /// without a check. The settings, media and video services may be null and are only used
        /// through null-conditional access.
        /// </summary>
        public InteractivePromptFormViewModel(
            ISettingsService? settingsService,
            IMediaProcessorService? mediaProcessorService,
            IVideoProcessorService? videoProcessorService,
            SessionManagerService? sessionManagerService)
        {
            _sessionManagerService = sessionManagerService;
            _sessionManagerService.SessionCreated += SessionManagerService_SessionCreated;
            // Both events go to the same handler, so choosing an effect clears the form and
            // reloads the needed fields just as a new session does.
            _sessionManagerService.SessionEffectSelected += SessionManagerService_SessionCreated;
            _settingsService = settingsService;
            _mediaProcessorService = mediaProcessorService;
            _videoProcessorService = videoProcessorService;
            InteractiveFormCollection = new List<InteractivePromptFormViewModel>() { this };

            // Only the settings service is watched for changes; the handler filters by key.
            if (_settingsService != null)
            {
                _settingsService.AnyValueChanged += OnAnySettingChanged;
            }

            GoBackCommand = new Command(async () =>
            {
                _sessionManagerService.ClearSession(true, false);
            });

            // Skipping submits a fresh, empty parameter object, so none of the values entered so
            // far reach the session.
            SkipCommand = new Command(async () =>
            {
                _sessionManagerService.SetInteractivePromptForm(new InteractivePromptParameters());
            });

            // Builds the submitted parameters from the current selections. Interest is also
            // written back to the view model so bound views show the joined text. Example: with
            // Cars and Music ticked, Blue chosen and no scene, the parameters get Interest "Cars,
            // Music", Color "Blue" and Scene "".
            SubmitCommand = new Command(async () =>
            {
                var interestString = GetSelectedInterests();
                Interest = interestString;
                var prompt = new InteractivePromptParameters();
                prompt.Name = Name;
                prompt.Number = Number;
                prompt.Color = GetSelectedColor();
                prompt.Scene = GetSelectedScene();
                prompt.Weather = GetSelectedWeather();
                prompt.CustomPrompt = CustomPrompt;
                prompt.Interest = interestString;
                _sessionManagerService.SetInteractivePromptForm(prompt);
            });

            // Stores the command parameter in the free-text Color field only. It does not change
            // SelectedColor, and Submit reads the colour from SelectedColor through
            // GetSelectedColor.
            SelectColorCommand = new Command<string>((colorValue) =>
            {
                Color = colorValue;
            });

            // Runs the reset once with no event data, so a new instance starts with empty inputs
            // and the current session's needs loaded. It comes after the services and commands are
            // assigned.
            SessionManagerService_SessionCreated(this, null);
        }

        /// <summary>
        /// Ignores sender and event data; the same reset runs for SessionCreated,
        /// SessionEffectSelected and the constructor call.
        /// </summary>
        private void SessionManagerService_SessionCreated(object? sender, SessionResultEntity? e)
        {
            Name = string.Empty;
            Number = string.Empty;
            Color = string.Empty;
            Interest = string.Empty;
            Scene = string.Empty;
            Weather = string.Empty;
            CustomPrompt = string.Empty;

            // Update the selected states in the ViewModel
            IsCarsSelected = false;
            IsSportsSelected = false;
            IsTravelSelected = false;
            IsMoviesSelected = false;
            IsMusicSelected = false;
            IsGamingSelected = false;
            IsFashionSelected = false;
            IsTechnologySelected = false;
            IsNatureSelected = false;

            // Update the selected states in the ViewModel
            IsRedSelected = true;
            // Assigning false to these wrappers leaves the weather unchanged, because their
            // setters act only on true. The three enum assignments below are what clear colour,
            // scene and weather.
            IsSunnySelected = false;
            IsCloudySelected = false;
            IsRainySelected = false;
            IsSnowySelected = false;
            IsFoggySelected = false;
            IsStormySelected = false;
            // Order matters for the final state. The Red set above is replaced by None here, so
            // after the reset all three groups read None and every wrapper reports false.
            SelectedColor = PromptColor.None;
            SelectedScene = PromptScene.None;
            SelectedWeather = PromptWeather.None;

            // Copies each requested field into the existing PromptNeeds object. Because the object
            // itself is not replaced, SetProperty would not fire, so the change is raised by hand
            // afterwards for bindings to read it again.
            var prompt = _sessionManagerService.GetInteractivePromptNeeds();
            PromptNeeds.Name = prompt.Name;
            PromptNeeds.Number = prompt.Number;
            PromptNeeds.Color = prompt.Color;
            PromptNeeds.Interest = prompt.Interest;
            PromptNeeds.Scene = prompt.Scene;
            PromptNeeds.Weather = prompt.Weather;
            PromptNeeds.CustomPrompt = prompt.CustomPrompt;
            OnPropertyChanged(nameof(PromptNeeds));
        }
        /// <summary>
        /// Adds names in a fixed order regardless of click order and joins them with comma and
        /// space. For example, Nature and Cars ticked gives "Cars, Nature", and nothing ticked
        /// gives an empty string.
        /// </summary>
        public string GetSelectedInterests()
        {
            var selectedInterests = new List<string>();
            if (IsCarsSelected) selectedInterests.Add("Cars");
            if (IsSportsSelected) selectedInterests.Add("Sports");
            if (IsTravelSelected) selectedInterests.Add("Travel");
            if (IsMoviesSelected) selectedInterests.Add("Movies");
            if (IsMusicSelected) selectedInterests.Add("Music");
            if (IsGamingSelected) selectedInterests.Add("Gaming");
            if (IsFashionSelected) selectedInterests.Add("Fashion");
            if (IsTechnologySelected) selectedInterests.Add("Technology");
            if (IsNatureSelected) selectedInterests.Add("Nature");
            return string.Join(", ", selectedInterests);
        }


        /// <summary>
        /// Resolves the background setting into a local file path, recomputed on every get. The
        /// setting is parsed as JSON with CloudId and/or LocalId; CloudId is used when it resolves
        /// to a file, otherwise a positive LocalId is tried. Any exception, such as malformed JSON
        /// or a non-object value, ends in an empty string.
        /// </summary>
        public string BackgroundFilePath
        {
            get
            {
                try
                {
                    var value = _settingsService?.GetValue<object>("InteractivePromptScreenBackground");
                    if (value == null) return string.Empty;

                    // The value is requested as object, so ToString gives its text form, and that
                    // text is what gets parsed.
                    var raw = value.ToString();
                    if (string.IsNullOrEmpty(raw)) return string.Empty;

                    // Parse as JSON to get FileManagement IDs
                    var jsonDoc = JsonSerializer.Deserialize<JsonElement>(raw);
                    
                    // Handle double-encoded JSON (if it's a string containing JSON)
                    if (jsonDoc.ValueKind == JsonValueKind.String)
                    {
                        // Handles a JSON string whose content is itself JSON, such as a string
                        // holding {"LocalId":7}, which is parsed a second time into the object. An
                        // empty inner string leaves jsonDoc as a string, so the property lookups
                        // below throw and the result is an empty path.
                        var innerJson = jsonDoc.GetString();
                        if (!string.IsNullOrEmpty(innerJson))
                            jsonDoc = JsonSerializer.Deserialize<JsonElement>(innerJson);
                    }
                    
                    // Try to get CloudId first
                    if (jsonDoc.TryGetProperty("CloudId", out var cloudIdElement))
                    {
                        // GetString throws if CloudId is not a JSON string. That skips the LocalId
                        // fallback and returns an empty path through the catch.
                        var cloudId = cloudIdElement.GetString();
                        if (!string.IsNullOrWhiteSpace(cloudId))
                        {
                            // The video service is asked first, and the media service only when
                            // that gives null or the video service is absent.
                            var fileEntity = _videoProcessorService?.GetFileByCloudId(cloudId)
                                ?? _mediaProcessorService?.GetFileByCloudId(cloudId);
                            
                            // A found file with a null LocalPath returns an empty string at once,
                            // and the LocalId fallback is not tried in that case.
                            if (fileEntity != null)
                                return fileEntity.LocalPath ?? string.Empty;
                        }
                    }

                    // Fall back to LocalId
                    if (jsonDoc.TryGetProperty("LocalId", out var localIdElement) && 
                        localIdElement.TryGetInt32(out var localId) && 
                        localId > 0)
                    {
                        // LocalId must be a JSON number that fits in an int and is above zero.
                        // Values such as 0, negatives, the string "7" or decimals are skipped. The
                        // lookup order matches the CloudId branch.
                        var fileEntity = _videoProcessorService?.GetFile(localId) 
                            ?? _mediaProcessorService?.GetFile(localId);
                        
                        if (fileEntity != null)
                            return fileEntity.LocalPath ?? string.Empty;
                    }
                }
                catch
                {
                    // If parsing fails, return empty string
                }
                
                // Reached when no id resolves to a file or when parsing failed.
                return string.Empty;
            }
        }

        /// <summary>
        /// Classifies the resolved path by extension, ignoring case. "bg.MP4" gives "Video",
        /// "bg.png" gives "Image", and an empty path or an unlisted extension such as ".txt" gives
        /// "None".
        /// </summary>
        public string SelectedBackgroundType
        {
            get
            {
                var filePath = BackgroundFilePath;
                if (string.IsNullOrEmpty(filePath))
                    return "None";

                var extension = Path.GetExtension(filePath).ToLowerInvariant();
                var imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
                var videoExtensions = new[] { ".mp4", ".mov", ".avi", ".wmv", ".mkv" };

                if (imageExtensions.Contains(extension)) return "Image";
                if (videoExtensions.Contains(extension)) return "Video";
                return "None";
            }
        }

        /// <summary>
        /// Each of these reads SelectedBackgroundType, which recomputes BackgroundFilePath. Every
        /// get therefore re-parses the setting and queries the services, and
        /// IsImageOrVideoBackgroundSelected can do this twice.
        /// </summary>
        public bool IsImageBackgroundSelected => SelectedBackgroundType == "Image";
        public bool IsVideoBackgroundSelected => SelectedBackgroundType == "Video";
        public bool IsImageOrVideoBackgroundSelected => IsImageBackgroundSelected || IsVideoBackgroundSelected;

        /// <summary>
        /// Maps a changed setting key to the property that reads it; keys not listed here raise
        /// nothing.
        /// </summary>
        private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
        {
            // All five background-derived properties depend on the same key, so they are
            // re-announced together. The early return skips the remaining key checks, which cannot
            // match this key anyway.
            if (e.Key == "InteractivePromptScreenBackground")
            {
                OnPropertyChanged(nameof(BackgroundFilePath));
                OnPropertyChanged(nameof(SelectedBackgroundType));
                OnPropertyChanged(nameof(IsImageBackgroundSelected));
                OnPropertyChanged(nameof(IsVideoBackgroundSelected));
                OnPropertyChanged(nameof(IsImageOrVideoBackgroundSelected));
                return;
            }

            // The remaining checks are independent ifs. At most one matches, since each compares
            // the same key to a different literal.
            if (e.Key == "UIColorsBackground")
            {
                OnPropertyChanged(nameof(BackgroundColor));
            }
            if (e.Key == "UIColorsPrimary")
            {
                OnPropertyChanged(nameof(PrimaryColor));
            }
            if (e.Key == "UIColorsSecondary")
            {
                OnPropertyChanged(nameof(SecondaryColor));
            }
            if (e.Key == "UIColorsButtonText")
            {
                OnPropertyChanged(nameof(ButtonTextColor));
            }
            if (e.Key == "UIColorsCountdown")
            {
                OnPropertyChanged(nameof(CountdownColor));
            }
            if (e.Key == "GeneralGoBack")
            {
                OnPropertyChanged(nameof(GoBackButtonText));
            }
            if (e.Key == "GeneralSkip")
            {
                OnPropertyChanged(nameof(SkipButtonText));
            }
            if (e.Key == "GeneralSubmit")
            {
                OnPropertyChanged(nameof(SubmitButtonText));
            }
        }
    }
}
