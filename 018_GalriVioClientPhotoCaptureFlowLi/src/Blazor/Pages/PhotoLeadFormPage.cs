/*
 * Handles the page's lifecycle and its remote control. On initialization it subscribes to the view
 * model's StateChanged and loads settings; on disposal it unsubscribes and disposes the view
 * model. BuildRemoteState turns the current fields into a KioskState snapshot with ids of the form
 * f plus the field index. ExecuteRemoteAsync reads the same ids back from a command's arguments,
 * pushes them into the view model and submits. Timeout and consent-checkbox events from the markup
 * are also handled here.
 */
#pragma warning disable CS1591
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages
{
    public partial class PhotoLeadFormPage
    {
        private async System.Threading.Tasks.Task OnTimeoutExpiredAsync()
        {
            // Navigation comes first, then InvokeAsync runs StateHasChanged on the renderer's
            // dispatcher.
            Nav.NavigateToHome();
            await InvokeAsync(StateHasChanged);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Subscribing before LoadFromSettings means any StateChanged raised while settings
            // load already triggers a re-render.
            ViewModel.StateChanged += OnStateChanged;
            ViewModel.LoadFromSettings();
        }

        /// <summary>
        /// The re-render is marshalled through InvokeAsync so it runs on the renderer's dispatcher
        /// whichever thread raises StateChanged. The returned task is not awaited.
        /// </summary>
        private void OnStateChanged() => InvokeAsync(StateHasChanged);

        void System.IDisposable.Dispose()
        {
            // Unsubscribing happens before disposal, so the disposed view model cannot call back
            // into this page.
            ViewModel.StateChanged -= OnStateChanged;
            ViewModel.Dispose();
        }

        // ---------- Remote kontrol (GO BACK kodu + mevcut alan değerleri) ----------
        private const string RemoteBack = "back";
        private const string RemoteSkip = "skip";
        /// <summary>
        /// Joins a multi-select field id and a choice, as in f2::Red.
        /// </summary>
        private const string MultiSep = "::";

        /// <summary>
        /// Field 3 becomes "f3". ExecuteRemoteAsync builds ids the same way, so the argument keys
        /// match the published fields.
        /// </summary>
        private static string FieldId(int idx) =>
            "f" + idx.ToString(System.Globalization.CultureInfo.InvariantCulture);

        private GalriVio.RemoteControlLibrary.Core.Models.KioskState BuildRemoteState()
        {
            var state = new GalriVio.RemoteControlLibrary.Core.Models.KioskState
            {
                Title = ViewModel.Title,
                Subtitle = ViewModel.Subtitle,
                Fields = new List<GalriVio.RemoteControlLibrary.Core.Models.RemoteField>()
            };

            // Text fields map their FieldType to Email, Phone or Text. A single-select becomes one
            // Select whose value is the first selected choice or null, with each choice used as
            // both option id and label.
            foreach (var f in ViewModel.Fields)
            {
                if (f.IsTextField)
                {
                    state.Fields.Add(new GalriVio.RemoteControlLibrary.Core.Models.RemoteField
                    {
                        Id = FieldId(f.Idx),
                        Label = f.Label,
                        Required = f.IsRequired,
                        Kind = f.FieldType switch
                        {
                            "email" => GalriVio.RemoteControlLibrary.Core.Enums.RemoteFieldKind.Email,
                            "phone" => GalriVio.RemoteControlLibrary.Core.Enums.RemoteFieldKind.Phone,
                            _ => GalriVio.RemoteControlLibrary.Core.Enums.RemoteFieldKind.Text
                        },
                        Value = f.Value,
                        Placeholder = ViewModel.PlaceholderFor(f),
                        Error = f.HasError ? f.ErrorMessage : null,
                    });
                }
                else if (f.IsSingleSelect)
                {
                    state.Fields.Add(new GalriVio.RemoteControlLibrary.Core.Models.RemoteField
                    {
                        Id = FieldId(f.Idx),
                        Label = f.Label,
                        Required = f.IsRequired,
                        Kind = GalriVio.RemoteControlLibrary.Core.Enums.RemoteFieldKind.Select,
                        Value = f.SelectedChoices.FirstOrDefault(),
                        Error = f.HasError ? f.ErrorMessage : null,
                        Options = f.Choices
                            .Select(c => new GalriVio.RemoteControlLibrary.Core.Models.RemoteChoice { Id = c, Label = c })
                            .ToList()
                    });
                }
                else if (f.IsChoiceField)
                {
                    // A multi-select becomes one optional checkbox per choice. For field 2
                    // "Colors" with Red and Blue, the ids are f2::Red and f2::Blue and the labels
                    // are "Colors - Red" and "Blue". Only the first checkbox carries the field's
                    // error.
                    bool firstChoice = true;
                    foreach (string c in f.Choices)
                    {
                        state.Fields.Add(new GalriVio.RemoteControlLibrary.Core.Models.RemoteField
                        {
                            Id = FieldId(f.Idx) + MultiSep + c,
                            Label = firstChoice ? f.Label + " - " + c : c,
                            Required = false,
                            Kind = GalriVio.RemoteControlLibrary.Core.Enums.RemoteFieldKind.Checkbox,
                            Value = f.SelectedChoices.Contains(c) ? "true" : "false",
                            Error = firstChoice && f.HasError ? f.ErrorMessage : null,
                        });
                        firstChoice = false;
                    }
                }
            }

            // Back is always offered and Skip only while IsSkipVisible, both with Danger style.
            state.Actions.Add(new GalriVio.RemoteControlLibrary.Core.Models.RemoteAction
            {
                Id = RemoteBack,
                Label = ViewModel.GoBackButtonText,
                Style = GalriVio.RemoteControlLibrary.Core.Enums.RemoteActionStyle.Danger
            });

            if (ViewModel.IsSkipVisible)
            {
                state.Actions.Add(new GalriVio.RemoteControlLibrary.Core.Models.RemoteAction
                {
                    Id = RemoteSkip,
                    Label = L10n["Skip"],
                    Style = GalriVio.RemoteControlLibrary.Core.Enums.RemoteActionStyle.Danger
                });
            }

            return state;
        }

        /// <summary>
        /// Returns true for a handled back or skip. Returns false for an unknown action, including
        /// a skip while Skip is hidden. For submitFields it applies the arguments and then submits.
        /// </summary>
        private Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string> args)
        {
            if (actionId == RemoteBack)
            {
                ViewModel.GoBack();
                return Task.FromResult(true);
            }

            if (actionId == RemoteSkip && ViewModel.IsSkipVisible)
            {
                ViewModel.Skip();
                return Task.FromResult(true);
            }

            if (actionId != "submitFields")
            {
                return Task.FromResult(false);
            }

            // Null arguments count as an empty set: every field keeps its value and the form is
            // submitted as it stands.
            args ??= new Dictionary<string, string>();
            foreach (var f in ViewModel.Fields)
            {
                string id = FieldId(f.Idx);
                if (f.IsTextField)
                {
                    // A missing key leaves a text field untouched, while a null value clears it.
                    if (args.TryGetValue(id, out string? v))
                    {
                        ViewModel.UpdateFieldText(f.Idx, v ?? string.Empty);
                    }
                }
                else if (f.IsSingleSelect)
                {
                    // An empty, unknown or already selected pick changes nothing; a new valid pick
                    // goes to ToggleChoice.
                    if (args.TryGetValue(id, out string? pick)
                        && !string.IsNullOrEmpty(pick)
                        && f.Choices.Contains(pick)
                        && !f.SelectedChoices.Contains(pick))
                    {
                        ViewModel.ToggleChoice(f.Idx, pick);
                    }
                }
                else if (f.IsChoiceField)
                {
                    foreach (string c in f.Choices)
                    {
                        if (!args.TryGetValue(id + MultiSep + c, out string? on))
                        {
                            continue;
                        }

                        // Only "true", compared case-insensitively, means selected; any other
                        // present value means cleared. A choice is toggled only when the wanted
                        // state differs, and absent keys keep their state.
                        bool wantSelected = string.Equals(on, "true", StringComparison.OrdinalIgnoreCase);
                        if (wantSelected != f.SelectedChoices.Contains(c))
                        {
                            ViewModel.ToggleChoice(f.Idx, c);
                        }
                    }
                }
            }

            // Submit's result decides the outcome. True reports success; false leads to the
            // refresh and throw below, so the remote caller gets invalid_fields rather than false.
            if (ViewModel.Submit())
            {
                return Task.FromResult(true);
            }

            // Reddedildi: hata ekranda görünsün diye UI'ı yenile ve sebebi fırlat.
            StateHasChanged();
            throw new GalriVio.Client.RemoteControlLibrary.Services.RemoteCommandRejectedException("invalid_fields");
        }

        /// <summary>
        /// Only a boolean true event value sets consent; null or any non-bool value clears it.
        /// </summary>
        private void OnConsentCheckChanged(ChangeEventArgs e) =>
            ViewModel.SetConsent(e.Value is bool b && b);
    }
}
#nullable restore
