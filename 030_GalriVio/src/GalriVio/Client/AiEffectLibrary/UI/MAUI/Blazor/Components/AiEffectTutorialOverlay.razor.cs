/*
 * Runs a guided tour over the AI effects page: it dims the screen, cuts a highlighted hole around
 * the element for the current step, and places an explanation card next to it.
 * `OnParametersSetAsync` starts the tour when `Active` turns on. From then on, three things move
 * it along: the card buttons (`NextAsync`, `BackAsync`, `SkipAsync`, `FinishAsync`), view-model
 * property changes, and JS viewport callbacks. Every step change goes through `SyncToStepAsync`,
 * which measures the target through JS and stores it in `_rect`. `BuildRenderTree` turns `_index`,
 * `_rect`, `_measuring` and `_isMobile` into blockers, the spotlight and the card. `_syncVersion`
 * is shared across these paths so that a newer step change or a close discards a measurement still
 * in flight.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.Components
{
    // AI Effects sayfası için "tanıtım tur" bindirmesi. Hedef öğeler `data-tour` ile işaretlidir;
    // hedef ölçülünce çevresi spotlight ile vurgulanır, kart hedefin altına (sığmazsa üstüne) yerleşir.
    // Hedef bulunamazsa kart ortalanır ve tüm ekran karartılır.
    // Kapatma = X / Atla / bitir → OnClosed.
    public class AiEffectTutorialOverlay : ComponentBase, IAsyncDisposable
    {
        // Tur adımları (Steps dizisi sırası aşağıdaki index sabitleriyle hizalıdır).
        //   IsStepApplicable(i) → o adıma geçilebilir mi (ref-image alanı gizliyse atlanır).
        private static readonly TutStep[] Steps = new[]
        {
            new TutStep("[data-tour='ae-create']", "AeTutCreateTitle", "AeTutCreateBody",
                RequiresModal: false, IsAction: true),
            new TutStep("[data-tour='ae-name']", "AeTutNameTitle", "AeTutNameBody",
                RequiresModal: true),
            new TutStep("[data-tour='ae-prompt']", "AeTutPromptTitle", "AeTutPromptBody",
                RequiresModal: true),
            new TutStep("[data-tour='ae-vars']", "AeTutVarsTitle", "AeTutVarsBody",
                RequiresModal: true),
            new TutStep("[data-tour='ae-options']", "AeTutOptionsTitle", "AeTutOptionsBody",
                RequiresModal: true),
            new TutStep("[data-tour='ae-refimages']", "AeTutRefImagesTitle", "AeTutRefImagesBody",
                RequiresModal: true),
            new TutStep("[data-tour='ae-test']", "AeTutTestTitle", "AeTutTestBody",
                RequiresModal: true),
            // Test çıktısının görüldüğü yer.
            new TutStep("[data-tour='ae-result']", "AeTutResultTitle", "AeTutResultBody",
                RequiresModal: true),
            // Test sonucu → kapak.
            new TutStep("[data-tour='ae-cover']", "AeTutCoverTitle", "AeTutCoverBody",
                RequiresModal: true),
            // Son adım: kaydetme.
            new TutStep("[data-tour='ae-save']", "AeTutFinishTitle", "AeTutFinishBody",
                RequiresModal: false, IsFinish: true),
        };

        // Tur sırasında boş kalan isim/prompt alanları için varsayılanlar. Yalnız boşsa yazılır.
        private const string DefaultEffectName = "Neon Cyberpunk";
        /// <summary>
        /// Written into the prompt field only when it is blank, or, on leaving the test step, when
        /// the trimmed prompt is shorter than five characters.
        /// </summary>
        private const string DefaultEffectPrompt = "Transform the person into a neon cyberpunk character with glowing neon lights, cybernetic details, and a futuristic city street at night.";

        // Step-to-index eşlemeleri (Steps dizisi sırasıyla hizalı).
        private const int FirstModalStep = 1;       // ae-name: modal açılınca geçilen ilk adım
        /// <summary>
        /// `IsStepApplicable` skips this step whenever `NewEffectRefImagesVisible` is false, so the
        /// counter total and the next/previous moves all jump over it.
        /// </summary>
        private const int RefImagesStep = 5;        // ae-refimages: yalnız ViewModel.NewEffectRefImagesVisible
        /// <summary>
        /// While a test result cannot be used as the cover, `EffectiveSelector` aims this step at
        /// the result area instead of its own anchor.
        /// </summary>
        private const int CoverStep = 8;            // ae-cover: ViewModel.CanUseTestResultAsCover veya ae-result fallback
        /// <summary>
        /// `NameStep` shares index 1 with `FirstModalStep`, so the first modal step is also the
        /// step whose name field gets filled on Next.
        /// </summary>
        private const int NameStep = 1;
        private const int PromptStep = 2;
        /// <summary>
        /// Leaving this step with Next starts a test run through `AutoFillStep`, unless one is
        /// already generating or done.
        /// </summary>
        private const int TestStep = 6;             // ae-test adımı index'i
        /// <summary>
        /// Each side of the measured target grows by this many pixels to form the hole, then is
        /// clamped to the viewport in `Hole`.
        /// </summary>
        private const int SpotlightPadding = 6;     // hedef çevresinde highlight boşluğu (px)
        /// <summary>
        /// This is the desktop card width; `CardStyle` uses 300 on mobile instead.
        /// </summary>
        private const double CardWidth = 340;
        /// <summary>
        /// The real card height is never measured, so this estimate alone decides whether the card
        /// fits below the target or flips above it.
        /// </summary>
        private const double EstimatedCardHeight = 220;
        private const double Gap = 12;
        private const double Margin = 16;

        /// <summary>
        /// With 14 attempts and a 120 ms pause after each miss, a missing target costs about 1.7 s
        /// before the card falls back to the centred layout.
        /// </summary>
        private const int MeasureRetries = 14;      // hedef ölçümü tekrar denemesi
        private const int MeasureRetryDelayMs = 120;
        /// <summary>
        /// When the modal opens, the tour waits this long before measuring the first modal step.
        /// </summary>
        private const int ModalSettleDelayMs = 300; // Create modal iç elementlerinin DOM'a oturması için
        /// <summary>
        /// This value is compared with `ScreenW` from JS, both on each sync and on viewport
        /// callbacks, to pick the mobile card width.
        /// </summary>
        private const double MobileBreakpoint = 768; // ekran genişliği <= 768 → mobil biçim
        /// <summary>
        /// This is always a valid index into `Steps`; rendering, the button handlers and the VM
        /// handler all read `Steps[_index]` directly.
        /// </summary>
        private int _index;
        /// <summary>
        /// A null value means no target is shown: the full-screen blocker is drawn and the card is
        /// centred.
        /// </summary>
        private Rect? _rect;
        /// <summary>
        /// While true, the card is not rendered, so it never flashes at the previous step's
        /// position during a measurement.
        /// </summary>
        private bool _measuring;
        private bool _isMobile;   // ölçümde set; viewport değişiminde karşılaştırılır
        /// <summary>
        /// Each sync captures this value and abandons its work as soon as it no longer matches,
        /// which happens after a newer sync or a deactivate.
        /// </summary>
        private int _syncVersion; // bayat ölçüm/senkronizasyon iptali (geri/ileri/kapat sırasında)
        private bool _started;    // tur o an aktif mi (Active toggle takibi)
        /// <summary>
        /// The flag becomes true only after the JS observe call succeeds, so a failed attempt is
        /// retried on the next activation.
        /// </summary>
        private bool _observing;  // DotNet ölçüm aboneliği	(Observe/Unobserve, DisposeAsync'te bırakılır)
        private bool _subscribed; // VM/kültür abonelikleri (yalnız tur aktifken; kapanınca bırakılır)

        /// <summary>
        /// This reference is passed as the first argument to every `AiEffectTour` measurement call.
        /// </summary>
        private ElementReference _rootEl;          // .aet-root kök öğesi (JS ölçümlerine verilir)
        /// <summary>
        /// The reference is created once, on first observe, reused on later activations, and
        /// disposed only in `DisposeAsync`.
        /// </summary>
        private DotNetObjectReference<AiEffectTutorialOverlay>? _selfRef;

        /// <summary>
        /// The stylesheet is emitted on every render. The root ignores pointer events, so only the
        /// transparent blockers, the full blocker and the card catch clicks. The spotlight's huge
        /// box-shadow darkens everything outside the hole without covering the target.
        /// </summary>
        private const string StyleMarkup = @"<style>
    /* .aet-root fixed;inset:0 → kendi containing-block'unu doldurur (viewport ya da filtreli ata). Çocuklar
       ABSOLUTE ile köke göre konumlanır → containing-block ne olursa olsun doğru oturur, tab içinde kalır. */
    .aet-root { position: fixed; inset: 0; z-index: 100000; pointer-events: none; }
    .aet-blocker { position: absolute; pointer-events: auto; background: transparent; }
    .aet-blocker-full { position: absolute; inset: 0; pointer-events: auto; background: rgba(15, 23, 42, 0.6); }
    .aet-spotlight {
        position: absolute; pointer-events: none;
        border-radius: 10px;
        box-shadow: 0 0 0 200vmax rgba(15, 23, 42, 0.6);
        animation: aetFadeIn 200ms ease;
    }
    .aet-card {
        position: absolute; z-index: 1; pointer-events: auto;
        background: #fff; border-radius: 14px;
        box-shadow: 0 12px 40px rgba(0, 0, 0, 0.25);
        padding: 18px 20px 16px;
        max-width: calc(100vw - 24px);
        animation: aetFadeIn 200ms ease;
    }
    .aet-close {
        position: absolute; top: 10px; right: 10px;
        width: 28px; height: 28px; border: none; background: none; cursor: pointer;
        display: flex; align-items: center; justify-content: center;
        color: var(--neutral-400, #9CA3AF); border-radius: 8px;
        touch-action: manipulation;
        transition: background 150ms ease, color 150ms ease;
    }
    .aet-close:hover { background: var(--neutral-100, #F3F4F6); color: var(--neutral-700, #374151); }
    .aet-step-counter { font-size: 12px; font-weight: 600; color: var(--purple-500, #8B5CF6); margin-bottom: 6px; }
    .aet-title { font-size: 17px; font-weight: 700; color: var(--neutral-900, #111827); margin-bottom: 8px; padding-right: 28px; }
    .aet-body { font-size: 14px; color: var(--neutral-600, #4B5563); line-height: 1.5; margin-bottom: 16px; white-space: pre-line; }
    .aet-actions { display: flex; gap: 10px; justify-content: flex-end; }
    .aet-btn {
        border-radius: 10px; padding: 9px 16px; font-size: 14px; font-weight: 600;
        cursor: pointer; touch-action: manipulation;
        transition: background 150ms ease, color 150ms ease, border-color 150ms ease;
    }
    .aet-btn-ghost { background: none; border: 1px solid var(--neutral-200, #E5E7EB); color: var(--neutral-600, #4B5563); }
    .aet-btn-ghost:hover { background: var(--neutral-100, #F3F4F6); }
    .aet-btn-primary { background: var(--purple-600, #7C3AED); border: 1px solid var(--purple-600, #7C3AED); color: #fff; }
    .aet-btn-primary:hover { background: var(--purple-700, #6D28D9); }

    @keyframes aetFadeIn { from { opacity: 0; } to { opacity: 1; } }

    /* Mobil / dar ekran: bottom-sheet YOK — kart hedefin yanında (CardStyle flip). Yalnız kompaktlaştır. */
    @media (max-width: 768px) {
        .aet-card { padding: 13px 15px 12px; }
        .aet-step-counter { margin-bottom: 4px; }
        .aet-title { font-size: 15px; margin-bottom: 6px; padding-right: 24px; }
        .aet-body { font-size: 13px; margin-bottom: 12px; }
        .aet-actions { gap: 10px; }
        .aet-btn { min-height: 42px; padding: 9px 14px; flex: 1; }
    }
    @media (pointer: coarse) {
        .aet-btn { min-height: 44px; }
        .aet-close { width: 36px; height: 36px; }
    }
</style>

";

        /// <summary>
        /// This is the inline X icon drawn inside the close button; its colour follows the button
        /// through `currentColor`.
        /// </summary>
        private const string CloseIconMarkup = "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";

        /// <summary>
        /// The tour reads and writes this view model's create-form fields and listens to its
        /// `PropertyChanged` while the tour is active.
        /// </summary>
        [Parameter] public AiEffectsViewModel ViewModel { get; set; } = default!;
        /// <summary>
        /// Only transitions matter: false→true restarts the tour at step 0, and true→false tears it
        /// down.
        /// </summary>
        [Parameter] public bool Active { get; set; }
        /// <summary>
        /// `SkipAsync` raises this callback, whether the tour ends by X, Skip, the last Next, a
        /// failed save or the form closing on the finish step.
        /// </summary>
        [Parameter] public EventCallback OnClosed { get; set; }

        /// <summary>
        /// The JS runtime reaches the `AiEffectTour` functions for viewport, rect, observe and
        /// unobserve.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Titles, bodies and button labels are looked up by key on every render, so a culture
        /// change only needs a re-render.
        /// </summary>
        [Inject] private SettingsL10n L10n { get; set; } = default!;

        // === Görünüm ===

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, StyleMarkup);
            // The root div is rendered even when inactive, so `_rootEl` is already captured before
            // the first JS measurement runs.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "aet-root");
            builder.AddElementReferenceCapture(3, el => _rootEl = el);

            if (Active)
            {
                var step = Steps[_index];
                // With a measured target, four transparent blockers tile the viewport around the
                // hole so only the target stays clickable; the spotlight only dims.
                if (_rect != null)
                {
                    // Hedef dışındaki dört bölgeyi tıklamaya kapat + hedefi vurgula.
                    AddBlocker(builder, 4, "top");
                    // Each blocker uses three sequence numbers (seq to seq+2), so the starts are
                    // spaced by four to stay distinct.
                    AddBlocker(builder, 8, "left");
                    AddBlocker(builder, 12, "right");
                    AddBlocker(builder, 16, "bottom");
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "aet-spotlight");
                    builder.AddAttribute(22, "style", SpotlightStyle());
                    builder.CloseElement();
                }
                else
                {
                    // With no target, one dark layer covers and blocks the whole screen.
                    builder.AddMarkupContent(23, "<div class=\"aet-blocker-full\"></div>");
                }

                // While `_measuring` is true, only the dimming is shown; the card appears once
                // `SyncToStepAsync` finishes.
                if (!_measuring)
                {
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "aet-card");
                    builder.AddAttribute(26, "style", CardStyle());

                    builder.OpenElement(27, "button");
                    builder.AddAttribute(28, "class", "aet-close");
                    // The close button does the same as Skip: it deactivates and raises
                    // `OnClosed`.
                    builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SkipAsync));
                    builder.AddAttribute(30, "aria-label", L10n["OnboardingSkip"]);
                    builder.AddMarkupContent(31, CloseIconMarkup);
                    builder.CloseElement();

                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "aet-step-counter");
                    // The counter shows the position among applicable steps only. For example,
                    // with reference images hidden it reads "6 / 9" on the test step.
                    builder.AddContent(34, DisplayStepNumber);
                    builder.AddContent(35, " / ");
                    builder.AddContent(36, DisplayTotalSteps);
                    builder.CloseElement();

                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "aet-title");
                    builder.AddContent(39, L10n[step.TitleKey]);
                    builder.CloseElement();

                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "aet-body");
                    builder.AddContent(42, L10n[step.BodyKey]);
                    builder.CloseElement();

                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "aet-actions");
                    // The intro step offers Skip and Next, and the finish step offers Back and
                    // Finish. Middle steps offer Back only beyond index 1, because `BackAsync`
                    // cannot leave the first modal step while the modal is open.
                    if (step.IsAction)
                    {
                        AddButton(builder, 50, "aet-btn aet-btn-ghost", SkipAsync, "OnboardingSkip");
                        AddButton(builder, 60, "aet-btn aet-btn-primary", NextAsync, "OnboardingNext");
                    }
                    else if (step.IsFinish)
                    {
                        AddButton(builder, 70, "aet-btn aet-btn-ghost", BackAsync, "OnboardingBack");
                        AddButton(builder, 80, "aet-btn aet-btn-primary", FinishAsync, "OnboardingFinish");
                    }
                    else
                    {
                        if (_index > 1)
                            AddButton(builder, 90, "aet-btn aet-btn-ghost", BackAsync, "OnboardingBack");
                        else
                            AddButton(builder, 100, "aet-btn aet-btn-ghost", SkipAsync, "OnboardingSkip");
                        AddButton(builder, 110, "aet-btn aet-btn-primary", NextAsync, "OnboardingNext");
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one transparent click-catching rectangle whose geometry comes from `BlockerStyle`.
        /// </summary>
        private void AddBlocker(RenderTreeBuilder builder, int seq, string side)
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", "aet-blocker");
            builder.AddAttribute(seq + 2, "style", BlockerStyle(side));
            builder.CloseElement();
        }

        /// <summary>
        /// Each button takes four sequence numbers (seq to seq+3), and callers space their starts
        /// by ten.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, int seq, string cssClass, Func<Task> onClick, string textKey)
        {
            builder.OpenElement(seq, "button");
            builder.AddAttribute(seq + 1, "class", cssClass);
            builder.AddAttribute(seq + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(seq + 3, L10n[textKey]);
            builder.CloseElement();
        }

        /// <summary>
        /// Every step is applicable except the reference-images step, and that one is applicable
        /// only while its field is visible.
        /// </summary>
        private bool IsStepApplicable(int index) => index != RefImagesStep || ViewModel.NewEffectRefImagesVisible;

        /// <summary>
        /// Returns the first applicable index after `from`, or null when none is left; `NextAsync`
        /// treats null as the end of the tour.
        /// </summary>
        private int? NextApplicable(int from)
        {
            for (var n = from + 1; n < Steps.Length; n++)
                if (IsStepApplicable(n)) return n;
            return null;
        }

        /// <summary>
        /// Searches backward down to `lower`, which is inclusive, and returns null if nothing
        /// applicable is found there.
        /// </summary>
        private int? PrevApplicable(int from, int lower)
        {
            for (var n = from - 1; n >= lower; n--)
                if (IsStepApplicable(n)) return n;
            return null;
        }

        /// <summary>
        /// This is 10, or 9 while the reference-images step is skipped.
        /// </summary>
        private int DisplayTotalSteps
        {
            get
            {
                var total = 0;
                for (var i = 0; i < Steps.Length; i++) if (IsStepApplicable(i)) total++;
                return total;
            }
        }

        /// <summary>
        /// Gives a 1-based position: it counts the applicable steps from 0 up to and including
        /// `_index`. For example, index 6 gives 7 with reference images visible and 6 without.
        /// </summary>
        private int DisplayStepNumber
        {
            get
            {
                var current = 0;
                for (var i = 0; i <= _index && i < Steps.Length; i++) if (IsStepApplicable(i)) current++;
                return current;
            }
        }

        /// <summary>
        /// The tour subscribes first, then starts the viewport observer, then measures, so VM and
        /// viewport events can reach it by the time the first step is shown.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (Active && !_started)
            {
                _started = true;       // her Active=true geçişinde tur baştan başlatılır
                _index = 0;
                Subscribe();
                await EnsureObservingAsync();
                await SyncToStepAsync();
            }
            else if (!Active && _started)
            {
                _started = false;      // bir sonraki açılışta tur yeniden başlar
                // Clearing `_started` before the teardown lets the next `Active=true` restart the
                // tour.
                await DeactivateAsync();
            }
        }

        /// <summary>
        /// The `_subscribed` flag makes this idempotent, so repeated activations never attach the
        /// handlers twice.
        /// </summary>
        private void Subscribe()
        {
            if (_subscribed) return;
            ViewModel.PropertyChanged += OnViewModelChanged;
            L10n.CultureChanged += OnCultureChanged;
            _subscribed = true;
        }

        /// <summary>
        /// Detaches only when attached, so both `DeactivateAsync` and `DisposeAsync` can call it
        /// safely.
        /// </summary>
        private void Unsubscribe()
        {
            if (!_subscribed) return;
            ViewModel.PropertyChanged -= OnViewModelChanged;
            L10n.CultureChanged -= OnCultureChanged;
            _subscribed = false;
        }

        /// <summary>
        /// Re-renders through the component dispatcher so labels pick up the new culture; the
        /// returned task is discarded.
        /// </summary>
        private void OnCultureChanged() => _ = InvokeAsync(StateHasChanged);

        // Modal açılıp kapanması ve test durumu değişimi tur adımını senkronize eder.
        private void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only modal visibility and test state drive the tour; every other property change, or
            // any change while inactive, is ignored.
            if (!Active) return;
            var propertyName = e.PropertyName;
            if (propertyName != "ShowCreateModal" && propertyName != "TestEffectState") return;
            _ = InvokeAsync(async () =>
            {
                var modalOpen = ViewModel.ShowCreateModal;
                // When the create modal opens on the intro step, the tour moves to the first modal
                // step and hides both the card and the hole while the modal settles. It then
                // checks again that the tour is still active and the modal still open before
                // measuring.
                if (_index == 0 && modalOpen)
                {
                    _index = FirstModalStep;
                    _measuring = true;     // modal açılınca kart ekrandan kaldırılsın ki modal temiz görünsün
                    _rect = null;          // eski (Create butonunun) deliği gizlenir
                    StateHasChanged();
                    // Modal iç öğelerinin DOM'a oturmasını bekle.
                    await Task.Delay(ModalSettleDelayMs);
                    if (!Active || !ViewModel.ShowCreateModal) return;   // bu arada tur sonlandıysa sync ÇAĞIRMA
                    await SyncToStepAsync();
                    return;
                }

                // Closing the modal on any modal-only step sends the tour back to the intro step.
                // The finish step does not require the modal, so the next branch handles it
                // instead.
                if (_index >= FirstModalStep && Steps[_index].RequiresModal && !modalOpen)
                {
                    // Modal adımındayken modal kapandıysa giriş adımına dön.
                    _index = 0;
                    await SyncToStepAsync();
                    return;
                }

                // On the finish step, the form closing ends the tour. This is the path a
                // successful save takes if the modal closes afterwards.
                if (Steps[_index].IsFinish && !modalOpen && propertyName == "ShowCreateModal")
                {
                    // Kaydetme sonrası form kapandı → tur biter.
                    await SkipAsync();
                    return;
                }

                // A test-state change can make the result usable as the cover, which switches
                // `EffectiveSelector` between the cover and result anchors, so the target is
                // measured again.
                if (_index == CoverStep && propertyName == "TestEffectState")
                {
                    // Kapak adımında test durumu değişti → hedef (kapak / test sonucu) yeniden ölçülür.
                    await SyncToStepAsync();
                }
            });
        }

        // === Gezinti ===

        private async Task NextAsync()
        {
            // On the intro step, Next only opens the modal; `OnViewModelChanged` advances the
            // index. If the modal is already open, the tour falls through and moves straight to
            // step 1.
            if (Steps[_index].IsAction && !ViewModel.ShowCreateModal)
            {
                // Giriş adımında "Etki Ekle" modalını tur adına aç; adım geçişi modal açılınca yapılır.
                ViewModel.OpenCreateModal();
                return;
            }

            // Boş isim/prompt alanlarını doldur, test/kapak adımında ilgili işlemi tetikle.
            AutoFillStep(_index);

            // Fill-in happens for the step being left, before `_index` changes.
            var next = NextApplicable(_index);
            // When no applicable step is left, the tour closes as if skipped.
            if (!next.HasValue) { await SkipAsync(); return; }    // son uygulanabilir adım → tur biter
            _index = next.Value;
            await SyncToStepAsync();
        }

        // Geçilen adıma göre boş alanları varsayılanlarla doldurur, testi başlatır veya test sonucunu kapak yapar.
        private void AutoFillStep(int index)
        {
            // Each step's fill-in only touches its own field, and only when that field is blank,
            // so values the user typed are kept.
            if (index == NameStep)
            {
                if (string.IsNullOrWhiteSpace(ViewModel.NewEffectName))
                    ViewModel.NewEffectName = DefaultEffectName;
                return;
            }

            if (index == PromptStep)
            {
                if (string.IsNullOrWhiteSpace(ViewModel.NewEffectPrompt))
                    ViewModel.NewEffectPrompt = DefaultEffectPrompt;
                return;
            }

            // The test runs when the user leaves the test step. A trimmed prompt under five
            // characters, such as "cat", is replaced by the default first. The run is not awaited,
            // so the tour moves on while it generates.
            if (index == TestStep)
            {
                // Test zaten çalışıyor/bittiyse yeniden başlatma.
                if (ViewModel.TestEffectState == "generating" || ViewModel.TestEffectState == "done")
                {
                    return;
                }

                // Prompt çok kısaysa varsayılan prompt'u yerleştir, sonra testi başlat.
                if ((ViewModel.NewEffectPrompt?.Trim().Length ?? 0) < 5)
                {
                    ViewModel.NewEffectPrompt = DefaultEffectPrompt;
                }

                _ = RunTestSafeAsync();
                return;
            }

            // Leaving the cover step applies the test result as the cover only when the view model
            // allows it; otherwise nothing changes.
            if (index == CoverStep)
            {
                // Test sonucu varsa kapak olarak kullan.
                if (ViewModel.CanUseTestResultAsCover)
                {
                    ViewModel.UseTestResultAsCover();
                }
            }
        }

        /// <summary>
        /// Because the test run is fire-and-forget, any exception it raises is absorbed here
        /// instead of going unobserved.
        /// </summary>
        private async Task RunTestSafeAsync()
        {
            try
            {
                await ViewModel.RunTestEffect();
            }
            catch
            {
                // test hatası turu düşürmez.
            }
        }

        /// <summary>
        /// With the modal open, the lower bound is the first modal step, so Back cannot return to
        /// the intro step. For example, from the test step with reference images hidden, Back lands
        /// on the options step (index 4).
        /// </summary>
        private async Task BackAsync()
        {
            if (_index <= 0) return;

            var lower = ViewModel.ShowCreateModal ? FirstModalStep : 0;
            var prev = PrevApplicable(_index, lower);
            if (!prev.HasValue) return;                    // giriş/modal sınırı → geri gidilmez
            _index = prev.Value;
            await SyncToStepAsync();
        }

        /// <summary>
        /// Because `_started` is cleared, a later parameter set that still has `Active` true starts
        /// the tour again from step 0.
        /// </summary>
        private async Task SkipAsync()
        {
            await DeactivateAsync();
            _started = false;
            if (OnClosed.HasDelegate) await OnClosed.InvokeAsync();
        }

        // Son adım: boş isim/prompt varsayılanlarla doldurulur, sonra etki kaydedilir.
        // Kayıt başarısızsa tur kapatılır, form açık kalır.
        private async Task FinishAsync()
        {
            if (string.IsNullOrWhiteSpace(ViewModel.NewEffectName))
            {
                ViewModel.NewEffectName = DefaultEffectName;
            }

            if (string.IsNullOrWhiteSpace(ViewModel.NewEffectPrompt))
            {
                ViewModel.NewEffectPrompt = DefaultEffectPrompt;
            }

            // A thrown save counts the same as a save that returns false.
            var saved = false;
            try
            {
                saved = await ViewModel.SaveEffect();
            }
            catch
            {
                // save exception → turu bitir, kullanıcı formu düzeltebilsin
            }

            // On success this method leaves the tour open; it ends through the finish branch of
            // `OnViewModelChanged` when `ShowCreateModal` turns false.
            if (!saved)
            {
                await SkipAsync();
            }
        }

        // === Ölçüm / konumlandırma ===
        // Kapak adımında test sonucu kapak yapılamıyorsa test sonucu alanı hedeflenir; aksi halde adımın kendi selector'ı.
        private string? EffectiveSelector(TutStep step)
        {
            // Reading `_index` here, and not the step that was passed in, keeps the fallback tied
            // to the cover step's position.
            if (_index == CoverStep && !ViewModel.CanUseTestResultAsCover)
            {
                return "[data-tour='ae-result']";
            }

            return step.AnchorSelector;
        }

        // Bayat ölçüm iptali: her SyncToStepAsync sürümü artırır; ölçüm bitince sürüm değiştiyse sonuç atılır.
        private async Task SyncToStepAsync()
        {
            // The card is hidden and the old hole cleared at once, and a render is pushed so the
            // user sees only the dimming until the new target is known.
            var version = ++_syncVersion;
            var step = Steps[_index];
            _measuring = true;
            _rect = null;
            StateHasChanged();

            try
            {
                // Of the viewport result, only `ScreenW` is used here. If the call fails, the tour
                // assumes a desktop layout.
                var vp = await JS.InvokeAsync<Rect>("AiEffectTour.getViewport", _rootEl);
                _isMobile = vp.ScreenW <= MobileBreakpoint;
            }
            catch { _isMobile = false; }
            if (version != _syncVersion) return;

            var selector = EffectiveSelector(step);
            Rect? rect = null;
            if (selector != null)
            {
                // Every await in the loop is followed by a version check, so a newer sync or a
                // deactivate abandons this one without touching `_rect` or `_measuring`.
                for (var i = 0; i < MeasureRetries; i++)
                {
                    try
                    {
                        rect = await JS.InvokeAsync<Rect?>("AiEffectTour.getRect", _rootEl, selector, true);
                    }
                    catch { rect = null; }
                    if (version != _syncVersion) return;
                    if (rect != null) break;
                    await Task.Delay(MeasureRetryDelayMs);
                    if (version != _syncVersion) return;
                }
            }

            _rect = rect;       // null → kart ortalanır + tüm ekran karartılır
            _measuring = false;
            StateHasChanged();
        }

        /// <summary>
        /// Bumping the version cancels any sync still in flight; clearing the rect and the
        /// measuring flag resets rendering to the empty root.
        /// </summary>
        private async Task DeactivateAsync()
        {
            _syncVersion++;     // bekleyen ölçüm varsa iptal
            _rect = null;
            _measuring = false;
            Unsubscribe();
            await StopObservingAsync();
        }

        /// <summary>
        /// `_observing` is set only after the JS call succeeds, so a failure leaves the tour
        /// working without live repositioning.
        /// </summary>
        private async Task EnsureObservingAsync()
        {
            if (_observing) return;
            try
            {
                _selfRef ??= DotNetObjectReference.Create(this);
                await JS.InvokeVoidAsync("AiEffectTour.observe", _selfRef);
                _observing = true;
            }
            catch { /* JS yoksa rect yerinde kalır, tur yine de çalışır */ }
        }

        /// <summary>
        /// The flag is cleared before the JS call, so even a failed unobserve counts as stopped and
        /// is not repeated.
        /// </summary>
        private async Task StopObservingAsync()
        {
            if (!_observing) return;
            _observing = false;
            try { await JS.InvokeVoidAsync("AiEffectTour.unobserve"); } catch { /* tarayıcı geçti */ }
        }

        /// <summary>
        /// JS calls this through `_selfRef`. It is ignored while inactive or while a sync is
        /// measuring, because that sync will set `_rect` itself.
        /// </summary>
        [JSInvokable]
        public async Task OnViewportChanged()
        {
            if (!Active || _measuring) return;
            var step = Steps[_index];
            var selector = EffectiveSelector(step);
            if (selector == null) return;
            try
            {
                var rect = await JS.InvokeAsync<Rect?>("AiEffectTour.getRect", _rootEl, selector, false);
                // Mobil↔PC geçişi → adım baştan ölçülür (SyncToStepAsync).
                if (rect != null && (rect.ScreenW <= MobileBreakpoint) != _isMobile)
                {
                    await SyncToStepAsync();
                    return;
                }
                // A null rect here switches to the full blocker and a centred card until the next
                // callback finds the target.
                _rect = rect;
                // This callback arrives through JS interop, so the render is requested through the
                // dispatcher.
                await InvokeAsync(StateHasChanged);
            }
            catch { /* ölçüm hatası turu düşürmez */ }
        }

        /// <summary>
        /// Formats with the invariant culture so CSS always gets a dot separator; for example, 12.5
        /// becomes "12.5px" and 10 becomes "10px".
        /// </summary>
        private static string Px(double v) => v.ToString("0.##", CultureInfo.InvariantCulture) + "px";

        /// <summary>
        /// Callers must have a non-null `_rect`. For example, Top 100, Left 20, Width 200, Height
        /// 40, Vw 390 and Vh 800 give a hole at top 94 and left 14, with width 212 and height 52.
        /// </summary>
        private (double top, double left, double width, double height) Hole()
        {
            var r = _rect!;
            var top = Math.Max(0, r.Top - SpotlightPadding);
            var left = Math.Max(0, r.Left - SpotlightPadding);
            var right = Math.Min(r.Vw, r.Left + r.Width + SpotlightPadding);
            var bottom = Math.Min(r.Vh, r.Top + r.Height + SpotlightPadding);
            return (top, left, Math.Max(0, right - left), Math.Max(0, bottom - top));
        }

        private string SpotlightStyle()
        {
            var h = Hole();
            return $"top:{Px(h.top)};left:{Px(h.left)};width:{Px(h.width)};height:{Px(h.height)};";
        }

        /// <summary>
        /// The four rectangles tile the viewport around the hole: full-width bands above and below,
        /// and side pieces as tall as the hole. With the `Hole` example, the top band is 94 high,
        /// the left piece 14 wide, the right piece starts at 226 and is 164 wide, and the bottom
        /// band starts at 146 and is 654 high.
        /// </summary>
        private string BlockerStyle(string side)
        {
            var r = _rect!;
            var h = Hole();
            return side switch
            {
                "top" => $"top:0;left:0;width:{Px(r.Vw)};height:{Px(h.top)};",
                "left" => $"top:{Px(h.top)};left:0;width:{Px(h.left)};height:{Px(h.height)};",
                "right" => $"top:{Px(h.top)};left:{Px(h.left + h.width)};width:{Px(Math.Max(0, r.Vw - h.left - h.width))};height:{Px(h.height)};",
                _ => $"top:{Px(h.top + h.height)};left:0;width:{Px(r.Vw)};height:{Px(Math.Max(0, r.Vh - h.top - h.height))};",
            };
        }

        /// <summary>
        /// The card goes below the target unless the estimated height would pass `Vh - Margin`;
        /// then it goes above, but never closer to the top than `Margin`. It is horizontally
        /// centred on the hole and clamped inside the margins.
        /// </summary>
        private string CardStyle()
        {
            var cardWidth = _isMobile ? 300.0 : CardWidth;   // mobilde dar kart
            if (_rect == null)
            {
                return "top:50%;left:50%;transform:translate(-50%,-50%);width:" + Px(cardWidth) + ";max-width:calc(100vw - 24px);";
            }

            var r = _rect;
            var h = Hole();
            // varsayılan: hedefin ALTI, sığmazsa ÜSTÜ (en az Margin kadar içeride).
            var top = h.top + h.height + Gap;
            // For example, a hole ending at 700 with Vh 800 gives 712 + 220 > 784, so the card
            // moves to `h.top - 232`, and no higher than 16.
            if (top + EstimatedCardHeight > r.Vh - Margin)
            {
                var topAbove = h.top - EstimatedCardHeight - Gap;
                top = Math.Max(Margin, topAbove);
            }

            // `Math.Max` keeps the upper bound at least `Margin`, since `Math.Clamp` throws when
            // min exceeds max. For example, Vw 320 with a 340-wide card gives -36, which is raised
            // to 16.
            var maxLeft = Math.Max(Margin, r.Vw - cardWidth - Margin);
            var left = Math.Clamp(h.left + h.width / 2 - cardWidth / 2, Margin, maxLeft);
            return $"top:{Px(top)};left:{Px(left)};width:{Px(cardWidth)};";
        }

        /// <summary>
        /// Releases the VM and culture handlers and the JS observer even if the tour is still
        /// active, then frees the .NET reference held by JS.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Unsubscribe();
            await StopObservingAsync();
            _selfRef?.Dispose();
        }

        /// <summary>
        /// Each step holds its anchor selector, its localisation keys for title and body, and
        /// flags. `RequiresModal` makes a closing modal reset the tour, `IsAction` makes Next open
        /// the modal, and `IsFinish` selects the Back/Finish buttons.
        /// </summary>
        private sealed record TutStep(string AnchorSelector, string TitleKey, string BodyKey, bool RequiresModal = false, bool IsAction = false, bool IsFinish = false);

        /// <summary>
        /// JS fills this object. Top, Left, Width and Height are used directly as absolute offsets
        /// inside the root, Vw and Vh bound the hole and the card, and ScreenW picks the mobile
        /// layout.
        /// </summary>
        private sealed class Rect
        {
            public double Top { get; set; }
            public double Left { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public double Vw { get; set; }
            public double Vh { get; set; }
            public double ScreenW { get; set; }
        }
    }
}
