/*
 * Backs a disclaimer screen by reading every shown value from the settings service each time a
 * property is read: title, HTML body, colours, button labels, and the background image or video.
 * When the service or a stored value is missing, a hard-coded fallback is used.
 * OnAnySettingChanged turns the service's AnyValueChanged event into PropertyChanged notifications
 * for each property derived from the changed key, so bindings read them again. The disclaimer body
 * flows from DisclaimerText through DecodeHtml and CreatePreviewHtml into an HtmlWebViewSource.
 * The two commands pass the user's choice to the session manager.
 */
using GalriVio.Client.SettingsLibrary.Constants;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Services;
using System.ComponentModel;
using System.Windows.Input;
using GalriVio.Client.SettingsLibrary;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Interfaces;
using Microsoft.Maui.Controls;
using System.Text.RegularExpressions;
using System.Net;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.ViewModel
{
    /// <summary>
    /// Keeps no cached values of its own besides the four injected services; every bindable value
    /// is a computed, get-only property.
    /// </summary>
    public class DisclaimerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// May be null; every property reads it through ?. so a missing service yields the fallback
        /// values instead of throwing.
        /// </summary>
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Supplies the repository used to resolve an image background from its LocalId.
        /// </summary>
        private readonly ImageProcessorLocalService _imageService;
        /// <summary>
        /// Supplies the repository used to resolve a video background to a local file path.
        /// </summary>
        private readonly IVideoProcessorService _videoProcessorService;
        /// <summary>
        /// Receives the accept and deny decisions raised by the two commands.
        /// </summary>
        private readonly SessionManagerService _sessionService;

        /// <summary>
        /// Raised only from OnAnySettingChanged, carrying the names of the computed properties that
        /// a changed settings key affects.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        // Commands
        public ICommand DenyCommand { get; }
        public ICommand AcceptCommand { get; }

        public DisclaimerViewModel(
            ISettingsService settingsService,
            ImageProcessorLocalService imageService,
            IVideoProcessorService videoProcessorService,
            SessionManagerService sessionService)
        {
            _settingsService = settingsService;
            _imageService = imageService;
            _sessionService = sessionService;
            _videoProcessorService = videoProcessorService;

            // Subscribe to setting changes
            if (_settingsService != null)
            {
                // None of the properties has a setter, so without this subscription bindings would
                // never be told that a setting changed.
                _settingsService.AnyValueChanged += OnAnySettingChanged;
            }

            // Initialize commands
            DenyCommand = new Command(async () =>
            {
                // The deny path is handed entirely to the session manager with the arguments true
                // and false.
                _sessionService.ClearSession(true, false);
            });

            AcceptCommand = new Command(async () =>
            {
                // Records acceptance in the session manager; the view model keeps no accepted flag
                // of its own.
                _sessionService.SetDisclaimerAccepted();

            });
        }

        /// <summary>
        /// Builds a fresh HtmlWebViewSource from the current DisclaimerText on each call.
        /// DisclaimerText falls back to an empty string, so null never arrives here. An empty
        /// setting returns null instead of a page, while whitespace-only or empty-paragraph text
        /// still yields a page showing the placeholder.
        /// </summary>
        private HtmlWebViewSource UpdateDisclaimerText()
        {

            string? disclaimerText = DisclaimerText;

            if (!string.IsNullOrEmpty(disclaimerText))
            {
                // Decode HTML entities first
                string decodedText = DecodeHtml(disclaimerText);
       
                // Decoding runs before wrapping so that entity-escaped markup such as &lt;b&gt;
                // becomes a real tag the WebView renders, not literal text.
                string fullHtml = CreatePreviewHtml(decodedText);
                return new()
                {
                    Html = fullHtml
                };

            }
            return null;
        }


        /// <summary>
        /// Wraps the body in a complete HTML document with a fixed stylesheet. The content is
        /// inserted unescaped, so any markup in the setting is rendered as HTML.
        /// </summary>
        private string CreatePreviewHtml(string content)
        {
            // Trimmed content equal to one of the two empty-editor markers counts as empty. For
            // example, "  <p></p>" followed by a newline trims to "<p></p>" and gets the
            // placeholder, while "<p> </p>" matches neither marker and is shown as is.
            var processedContent = string.IsNullOrWhiteSpace(content) || content.Trim() == "<p><br></p>" || content.Trim() == "<p></p>"
                ? "<p style='color: #9CA3AF; font-style: italic;'>No content to display</p>"
                : content;

            // In this verbatim interpolated string every CSS brace is doubled so that only
            // {processedContent} is substituted; a single brace added to the stylesheet would be
            // read as an interpolation hole. The ql-* rules style alignment, colour and background
            // class names whenever the content uses them.
            return $@"<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8'>
    <meta name='viewport' content='width=device-width, initial-scale=1'>
    <title>Disclaimer Text Preview</title>
    <style>
        body {{
            font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', system-ui, sans-serif;
            line-height: 1.6;
            margin: 16px;
            color: #6B7280;
            background: white;
            font-size: 16px;
        }}
        
        /* Typography */
        p {{ margin: 0 0 16px 0; }}
        h1, h2, h3 {{ margin: 24px 0 16px 0; font-weight: 600; }}
        h1 {{ font-size: 2em; color: #111827; }}
        h2 {{ font-size: 1.5em; color: #1F2937; }}
        h3 {{ font-size: 1.25em; color: #374151; }}
        
        /* Text formatting */
        strong, b {{ font-weight: 600; color: #111827; }}
        em, i {{ font-style: italic; }}
        u {{ text-decoration: underline; }}
        
        /* Lists */
        ul, ol {{ 
            margin: 16px 0; 
            padding-left: 32px; 
        }}
        li {{ 
            margin: 8px 0; 
            line-height: 1.5;
        }}
        
        /* Links */
        a {{ 
            color: #3B82F6; 
            text-decoration: none; 
            border-bottom: 1px solid transparent;
            transition: border-bottom-color 0.2s;
        }}
        a:hover {{ 
            border-bottom-color: #3B82F6;
        }}
        
        /* Quill specific classes */
        .ql-align-center {{ text-align: center; }}
        .ql-align-right {{ text-align: right; }}
        .ql-align-justify {{ text-align: justify; }}
        
        /* Colors */
        .ql-color-red {{ color: #EF4444; }}
        .ql-color-orange {{ color: #F97316; }}
        .ql-color-yellow {{ color: #EAB308; }}
        .ql-color-green {{ color: #22C55E; }}
        .ql-color-blue {{ color: #3B82F6; }}
        .ql-color-purple {{ color: #A855F7; }}
        
        /* Background colors */
        .ql-bg-red {{ background-color: #FEF2F2; padding: 2px 4px; border-radius: 4px; }}
        .ql-bg-orange {{ background-color: #FFF7ED; padding: 2px 4px; border-radius: 4px; }}
        .ql-bg-yellow {{ background-color: #FEFCE8; padding: 2px 4px; border-radius: 4px; }}
        .ql-bg-green {{ background-color: #F0FDF4; padding: 2px 4px; border-radius: 4px; }}
        .ql-bg-blue {{ background-color: #EFF6FF; padding: 2px 4px; border-radius: 4px; }}
        .ql-bg-purple {{ background-color: #FAF5FF; padding: 2px 4px; border-radius: 4px; }}
        
        /* Hide Quill UI elements */
        .ql-ui {{ display: none; }}
        
        /* Responsive */
        @media (max-width: 640px) {{
            body {{ margin: 12px; font-size: 14px; }}
            h1 {{ font-size: 1.75em; }}
            h2 {{ font-size: 1.375em; }}
            h3 {{ font-size: 1.125em; }}
        }}
    </style>
</head>
<body>
    {processedContent}
</body>
</html>";
        }


        private string DecodeHtml(string htmlContent)
        {
            // Null or empty input is returned unchanged; UpdateDisclaimerText only calls this with
            // non-empty text.
            if (string.IsNullOrEmpty(htmlContent))
                return htmlContent;

            // Regex.Unescape throws on an escape it cannot parse, such as a lone trailing
            // backslash. The catch then returns the input with neither pass applied.
            try
            {
                // First clean up any escaped sequences
                string decoded = Regex.Unescape(htmlContent);

                // Then decode HTML entities like &lt; &gt; &quot; etc.
                decoded = WebUtility.HtmlDecode(decoded);

                // Because Unescape runs first, an entity-encoded backslash such as &#92;n ends up
                // as the two characters \n, not a newline.
                return decoded;
            }
            catch
            {
                // If decoding fails, return original
                return htmlContent;
            }
        }



        /// <summary>
        /// Each settings-backed property queries the service on every get and uses its fallback
        /// only when the service or the stored value is null. A stored empty string is returned as
        /// is.
        /// </summary>
        public string SaveDirectory => _settingsService?.GetValue<string>("SaveDirectory") ?? "";
        public string DisclaimerTitle => _settingsService?.GetValue<string>("DisclaimerTitle") ?? "";
        public string DisclaimerText => _settingsService?.GetValue<string>("DisclaimerText") ?? "";
        /// <summary>
        /// A new source object is created on every read and may be null. The WebView only picks up
        /// changes when PropertyChanged names HtmlSource, which OnAnySettingChanged does together
        /// with DisclaimerText.
        /// </summary>
        public HtmlWebViewSource HtmlSource => UpdateDisclaimerText();


        /// <summary>
        /// Shared by the image and video properties; its Type and LocalId decide what is looked up.
        /// </summary>
        public FileSettingEntry? Background =>
            _settingsService?.GetValue<FileSettingEntry>("DisclaimerScreenBackground");
        /// <summary>
        /// Colour fallbacks apply only when the stored value is null, the same null-only rule as
        /// every other setting here.
        /// </summary>
        public string BackgroundColor => _settingsService?.GetValue<string>("UIColorsBackground") ?? "#42307D";
        public string PrimaryColor => _settingsService?.GetValue<string>("UIColorsPrimary") ?? "#7F56D9";
        public string SecondaryColor => _settingsService?.GetValue<string>("UIColorsSecondary") ?? "#6941C6";
        public string ButtonTextColor => _settingsService?.GetValue<string>("UIColorsButtonText") ?? "#FFFFFF";
        public string CountdownColor => _settingsService?.GetValue<string>("UIColorsCountdown") ?? "#7F56D9";
        /// <summary>
        /// The label fallbacks DENY and ACCEPT follow the same null-only rule.
        /// </summary>
        public string DenyButtonText => _settingsService?.GetValue<string>("GeneralDeny") ?? "DENY";

        public string AcceptButtonText => _settingsService?.GetValue<string>("GeneralAccept") ?? "ACCEPT";

        // Direct image source from image service
        public ImageSource? BackgroundImageSource
        {
            // Looks up the image repository by LocalId without checking Background.Type. It
            // returns null when there is no background, no repository, or no entity with that id.
            // Otherwise it converts the entity with GetImageSource on every read.
            get
            {
                if (Background == null || _imageService?.Repository == null)
                    return null;

                var imageEntity = _imageService.Repository.GetById(Background.LocalId);

                if (imageEntity != null)
                {
                    return imageEntity.GetImageSource();
                }

                return null;
            }
        }

        // Visibility properties - simple conditions only
        public bool IsBackgroundImageVisible => BackgroundImageSource != null;


        // Video source using video service
        public string? BackgroundVideoFilePath
        {
            // Returns a path only when the background entry has type Video and the video
            // repository holds an entity with its LocalId. Any other type, a missing entry or a
            // missing entity gives null.
            get
            {
                if (Background == null || _imageService?.Repository == null)
                    return null;

                if (Background.Type != FileType.Video)
                {
                    return null;
                }

                var videoEntity = _videoProcessorService?.Repository.GetById(Background.LocalId);
                if (videoEntity != null)
                {
                    return videoEntity.LocalPath;
                }

                return null;
            }
        }


        /// <summary>
        /// An empty path counts as no video, the same as null.
        /// </summary>
        public bool IsBackgroundVideoVisible => !String.IsNullOrEmpty(BackgroundVideoFilePath);

        

                /// <summary>
                /// Maps a changed settings key to the view-model properties that read it; keys not
                /// listed here raise nothing.
                /// </summary>
                private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
        {
            // Both background sources and both visibility flags are derived from this one key, so
            // all four are raised together for bindings to read them again.
            if (e.Key == "DisclaimerScreenBackground")
            {
                // Trigger property changes for background-related properties
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundImageSource)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBackgroundImageVisible)));

                // Handle video background
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundVideoFilePath)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBackgroundVideoVisible)));
                // Early returns end handling once a key has matched. The later single-key checks
                // cannot overlap anyway, because a key equals at most one of them.
                return;
            }

            if (e.Key == "SaveDirectory")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveDirectory)));
                return;
            }

            if (e.Key == "DisclaimerTitle")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisclaimerTitle)));
                return;
            }

       

            if (e.Key == "DisclaimerText")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisclaimerText)));
                // HtmlSource is built from DisclaimerText, so it is raised too; otherwise the
                // WebView would keep showing the old page.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HtmlSource)));
                return;
            }


            // Each colour key maps to exactly one property; for example, a change to
            // UIColorsPrimary raises only PrimaryColor.
            if (e.Key == "UIColorsBackground")
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundColor)));

            if (e.Key == "UIColorsPrimary")
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrimaryColor)));

            if (e.Key == "UIColorsSecondary")
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SecondaryColor)));

            if (e.Key == "UIColorsButtonText")
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ButtonTextColor)));

            if (e.Key == "UIColorsCountdown")
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CountdownColor)));


            // Button label keys follow the same one-key-to-one-property mapping.
            if (e.Key == "GeneralDeny")
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DenyButtonText)));

            if (e.Key == "GeneralAccept")
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AcceptButtonText)));
        }
    }

}
