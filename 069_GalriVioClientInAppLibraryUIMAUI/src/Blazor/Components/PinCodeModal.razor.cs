/*
 * Shows a four-box PIN prompt that moves focus forward as digits are typed and checks the joined
 * digits against the stored "PinCode" setting once the last box is filled. OnParametersSet watches
 * IsOpen for a false-to-true change and sets one-shot flags. OnAfterRenderAsync uses those flags
 * to move the overlay to the document body through JS interop and to focus the first box. Success
 * and cancel both report closing through IsOpenChanged, and success then raises OnSuccess. Every
 * path that closes or rejects replaces the digit array with four empty strings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

public partial class PinCodeModal
{
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private InAppL10n L10n { get; set; } = null!;

    /// <summary>PIN doğrulaması PhotoBooth.MAUI'deki DashboardPage.DisplayAuthenticationAsync ile
    /// birebir aynı anahtardan okunur: SettingsService.GetValue<string>("PinCode").
    /// PhotoBoothInitializer bu anahtarı "PinCode" olarak kaydediyor. İki kod yolunun farklı
    /// anahtara okuması, admin'in kaydettiği PIN'in falso kabul edilmesine yol açabilir.</summary>
    [Inject]
    private ISettingsService SettingsService { get; set; } = null!;

    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string Description { get; set; } = "";
    [Parameter] public EventCallback OnSuccess { get; set; }

    /// <summary>
    /// One string per box, indexed 0–3; TryValidatePinAsync joins them in order, so the length must
    /// match _pinInputRefs and the four input boxes.
    /// </summary>
    private string[] _pinValues = new[] { "", "", "", "" };
    private bool _pinError;
    private ElementReference[] _pinInputRefs = new ElementReference[4];
    private bool _shouldFocusFirst;

    // ===== TELEPORT =====
    // Modal WebView içindeki .webContainer'ın content stacking context'i içinde
    // kalıyordu; DashBoard'ın .dashPanel'i (z-index 2) modalin ÜSTÜNE çizildiği için
    // operatör kendi PIN ekranının arkasındaki ikona basabiliyordu (ön-ikon istisnası
    // başarısız oluyordu: iki z-index da .webContainer'ın tabanıyla karşılaştırılıyordu).
    // Çözüm: modal overlay açıldığında body'e taşınır → root stacking context'ine girer;
    // tam ekran ve herhangi bir girişim yoksa 2560px viewport'ta en üstte çizilir.
    // Overlay [data-overlay="true"] işaretlidir; BlurZoomModal.show() veri-öznitelik ile
    // hedef ararken bu overlay'ı atlar ve child modal'ı yanlış yere taşımaz.
    private ElementReference _overlayRef;
    private bool _wasOpen;      // IsOpen rising edge takibi (OnParametersSet içinde)
    private bool _shouldTeleport;

    protected override void OnParametersSet()
    {
        // Modal KAPANDI → bir sonraki açılış bir "rising edge" olsun diye state sıfırla.
        if (!IsOpen)
        {
            _pinError = false;
            _pinValues = new[] { "", "", "", "" };
            _shouldFocusFirst = false;
            _shouldTeleport = false;
        }
        // Modal YENİ AÇILDI (false → true) → ilk input'a focus + body'e teleport.
        // Önceki test'te rising edge reset sonrası _shouldFocusFirst = false kalıyordu;
        // tıkla açıldığında focus asla tetiklenmiyordu.
        else if (!_wasOpen)
        {
            _shouldFocusFirst = true;
            _shouldTeleport = true;
        }
        // Recording IsOpen after both branches means a parent that keeps passing true re-renders
        // without focusing or teleporting again.
        _wasOpen = IsOpen;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // A closed modal makes no interop calls, and OnParametersSet has already cleared the flags
        // it would otherwise use.
        if (!IsOpen) return;

        // Teleport önce — taşıma sonrası focus yeniden kurulur. Bu sayede shake/error
        // re-render'ları (aynı olay turunda StateHasChanged ile) stale _overlayRef
        // kullanmaz; tek render turunda tek teleport garantisi.
        if (_shouldTeleport)
        {
            // The flag is cleared before the awaits, so a render that starts while interop is
            // still pending does not teleport a second time.
            _shouldTeleport = false;
            try { await JS.InvokeVoidAsync("teleportToBody", _overlayRef); }
            catch { /* JS yoksa sessizce devam */ }
            try { await JS.InvokeVoidAsync("pinInputGuard.attach", _overlayRef); }
            catch { }
        }

        if (_shouldFocusFirst)
        {
            _shouldFocusFirst = false;
            // Yields once so the focus call runs on a later continuation instead of inline in this
            // render pass.
            await Task.Yield();
            try { await _pinInputRefs[0].FocusAsync(); } catch { }
        }
    }

    private async Task OnPinInput(int idx, ChangeEventArgs e)
    {
        // A null event value becomes an empty string, which neither moves focus nor triggers
        // validation.
        var val = e.Value?.ToString() ?? "";
        _pinValues[idx] = val;
        // Example: typing in box 1 stores the value and focuses box 2; typing in box 3, the last,
        // validates instead of moving on.
        if (!string.IsNullOrEmpty(val) && idx < 3)
        {
            await _pinInputRefs[idx + 1].FocusAsync();
        }
        if (idx == 3 && !string.IsNullOrEmpty(val))
        {
            await TryValidatePinAsync();
        }
    }

    private async Task OnPinKeyDown(int idx, KeyboardEventArgs e)
    {
        if (e.Key == "Backspace")
        {
            // Üretecın yaptığı (PhotoBooth'tan geçen) düzeltme: boş bir kutuda Backspace'te
            // bir önceki kutuya geçip onun değerini siliyordu. Artık:
            //   - mevcut kutu doluysa → mevcut kutuyu temizle (burada kal)
            //   - mevcut kutu boşsa ve idx > 0 → önceki kutuyu temizle ve ona geç
            //   - idx == 0 ve boşsa → hiçbir şey yapma (geçiş yoktan temizle)
            if (!string.IsNullOrEmpty(_pinValues[idx]))
            {
                _pinValues[idx] = "";
                _pinError = false;
                // DOM'daki value bind'i sıfırla — aksi hâlde kullanıcı aynı kutuya tuşa
                // bastığında oninput val → "tekrar ilk rakam" olarak set ediliyordu,
                // Backspace hiçbir görsel etki bırakmıyordu.
                await InvokeAsync(StateHasChanged);
            }
            else if (idx > 0)
            {
                _pinValues[idx - 1] = "";
                _pinError = false;
                await InvokeAsync(StateHasChanged);
                await _pinInputRefs[idx - 1].FocusAsync();
            }
        }
        else if (e.Key == "Escape")
        {
            // Escape takes the same path as an overlay click: it closes without raising OnSuccess.
            await CloseModal();
        }
    }

    private async Task TryValidatePinAsync()
    {
        // Example: boxes "1", "2", "", "4" join to "124", so a box left empty still produces a
        // shorter string, and that string is compared as it stands.
        var entered = string.Join("", _pinValues);
        // Storage key PhotoBooth.DashboardPage.DisplayAuthenticationAsync ile aynı.
        // GetValue<string> null dönebilir (henüz set edilmemiş) → first-run akışta
        // form boşla submit ettiğinde değer null gelir; mevcut PinCode'sız kabul edilir.
        var saved = SettingsService.GetValue<string>("PinCode");
        // When no PIN is stored, any entry is accepted, including four empty boxes.
        if (string.IsNullOrEmpty(saved) || entered == saved)
        {
            _pinError = false;
            // The parent is told to close before OnSuccess runs, so the success handler sees the
            // modal already closing.
            await IsOpenChanged.InvokeAsync(false);
            await OnSuccess.InvokeAsync();
            _pinValues = new[] { "", "", "", "" };
        }
        else
        {
            // The error flag stays set until Backspace clears it or the modal closes.
            _pinError = true;
            _pinValues = new[] { "", "", "", "" };
            await InvokeAsync(StateHasChanged);
            // Güvenlik + UX: shake animasyonu sırasında DOM'daki input değerlerinin üzerine
            // yazılmasını engelle (güvenlik cephesi, JS'in oninput DOM-clear fix'iyle çakışmasın)
            // ve shake/error render'ından sonra yeni yanlış PIN denemesi focus loss'a düşürmesin.
            try { await JS.InvokeVoidAsync("pinInputGuard.clearInputs", _overlayRef); } catch { }
            try { await _pinInputRefs[0].FocusAsync(); } catch { }
        }
    }

    private async Task CloseModal()
    {
        _pinError = false;
        _pinValues = new[] { "", "", "", "" };
        await IsOpenChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Clicking the overlay cancels: the modal closes and OnSuccess is not raised.
    /// </summary>
    private Task OnOverlayClicked() => CloseModal();
}
