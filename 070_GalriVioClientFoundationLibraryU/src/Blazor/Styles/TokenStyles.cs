/*
 * Emits the design tokens as two style blocks. The first is brand CSS built by ProductThemeCss
 * from a ProductTheme. The second is a fixed :root block of neutral, semantic, shadow, radius,
 * sidebar and transition variables. On initialization the component subscribes to
 * ProductThemeState.Changed and rebuilds the brand CSS whenever that event fires. Dispose removes
 * the subscription again.
 */
using System;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Styles
{
    public class TokenStyles : ComponentBase, IDisposable
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // MarkupString writes the built CSS into the page as raw markup instead of
            // HTML-escaped text.
            __builder.AddContent(0, new MarkupString($"<style>{_brandCss}</style>"));
            __builder.AddMarkupContent(1, @"
");
            __builder.AddMarkupContent(2, @"<style>
    /* ===== CSS VARIABLES ===== */
    :root {
        /* Purple Accent */
        /* Blue Accent */
        --blue-50: #EFF8FF;
        --blue-100: #D1E9FF;
        --blue-200: #B2DDFF;
        --blue-300: #84CAFF;
        --blue-400: #53B1FD;
        --blue-500: #2E90FA;
        --blue-600: #1570EF;
        --blue-700: #175CD3;
        --blue-800: #1849A9;
        --blue-900: #194185;
        /* Green */
        --green-25: #F6FEF9;
        --green-50: #ECFDF3;
        --green-200: #ABEFC6;
        /* Neutrals */
        --neutral-25: #FCFCFD;
        --neutral-50: #F9FAFB;
        --neutral-100: #F2F4F7;
        --neutral-200: #EAECF0;
        --neutral-300: #D0D5DD;
        --neutral-400: #98A2B3;
        --neutral-500: #667085;
        --neutral-600: #475467;
        --neutral-700: #344054;
        --neutral-800: #1D2939;
        --neutral-900: #101828;
        /* Semantic */
        --success-500: #12B76A;
        --success-50: #ECFDF3;
        --success-700: #027A48;
        --error-500: #F04438;
        --error-50: #FEF3F2;
        --error-700: #B42318;
        --warning-500: #F79009;
        --warning-50: #FFFAEB;
        --warning-700: #B54708;
        --info-500: #0BA5EC;
        --info-50: #F0F9FF;
        /* Sidebar */
        --sidebar-width-expanded: 280px;
        --sidebar-width-collapsed: 72px;
        /* Button Gradient */
        /* Shadows */
        --shadow-xs: 0px 1px 2px rgba(16, 24, 40, 0.05);
        --shadow-sm: 0px 1px 3px rgba(16, 24, 40, 0.1), 0px 1px 2px rgba(16, 24, 40, 0.06);
        --shadow-md: 0px 4px 8px -2px rgba(16, 24, 40, 0.1), 0px 2px 4px -2px rgba(16, 24, 40, 0.06);
        --shadow-lg: 0px 12px 16px -4px rgba(16, 24, 40, 0.08), 0px 4px 6px -2px rgba(16, 24, 40, 0.03);
        --shadow-xl: 0px 20px 24px -4px rgba(16, 24, 40, 0.08), 0px 8px 8px -4px rgba(16, 24, 40, 0.03);
        /* Radius */
        --radius-sm: 6px;
        --radius-md: 8px;
        --radius-lg: 12px;
        --radius-xl: 16px;
        /* Transitions */
        --transition-fast: 150ms ease;
        --transition-normal: 250ms ease;
        --transition-slow: 350ms cubic-bezier(0.4, 0, 0.2, 1);
    }

</style>");
        }

        [Inject]
        private IServiceProvider Services { get; set; } = default!;

        protected override void OnInitialized()
        {
            // The state service is optional. GetService returns null when it is not registered,
            // and then the component never re-renders on theme changes.
            _state = Services.GetService(typeof(ProductThemeState)) as ProductThemeState;
            if (_state != null)
            {
                _state.Changed += OnThemeChanged;
            }
            // The theme is chosen in this order: the state's current theme, then a registered
            // ProductTheme, then ProductTheme.Default.
            _brandCss = ProductThemeCss.Build(
                _state?.Current
                ?? Services.GetService(typeof(ProductTheme)) as ProductTheme
                ?? ProductTheme.Default);
        }

        private void OnThemeChanged(object? sender, EventArgs e)
        {
            if (_state == null)
            {
                return;
            }

            _brandCss = ProductThemeCss.Build(_state.Current);
            // Changed may fire outside the renderer's synchronization context, so the re-render is
            // dispatched through InvokeAsync.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Removing the handler stops the event from keeping a reference to this component and
        /// calling StateHasChanged on it after it has been disposed.
        /// </summary>
        public void Dispose()
        {
            if (_state != null)
            {
                _state.Changed -= OnThemeChanged;
            }
        }

        private ProductThemeState? _state;
        private string _brandCss = string.Empty;
    }
}
