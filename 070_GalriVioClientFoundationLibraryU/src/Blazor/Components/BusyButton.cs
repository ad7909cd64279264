using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Components
{
    /// <summary>
    /// A button that is disabled while <see cref="Busy"/> is set or while its own click handler runs,
    /// so a second tap cannot start the same work twice.
    /// </summary>
    public class BusyButton : ComponentBase
    {
        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Style { get; set; }
        [Parameter] public bool Busy { get; set; }
        [Parameter] public EventCallback OnClick { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        private bool _running;

        private bool IsBusy => Busy || _running;

        private async Task HandleClickAsync(MouseEventArgs _)
        {
            if (IsBusy) return;
            _running = true;
            try
            {
                await OnClick.InvokeAsync();
            }
            finally
            {
                _running = false;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", Class);
            builder.AddAttribute(3, "style", Style);
            builder.AddAttribute(4, "disabled", IsBusy);
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClickAsync));
            builder.AddContent(6, ChildContent);
            builder.CloseElement();
        }
    }
}
