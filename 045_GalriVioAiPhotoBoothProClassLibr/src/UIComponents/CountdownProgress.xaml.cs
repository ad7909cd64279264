/*
 * Draws a countdown ring in a MAUI view and runs the timer behind it, where CountdownValue holds
 * the remaining time in milliseconds while MaxValue and StartFromSeconds are in seconds. Start
 * replaces the cancellation source in a shared field and runs StartCountdownAsync off the UI
 * thread; that loop reads the field once, then pushes the remaining time to the main thread about
 * every 16 ms until it reaches zero or the source is cancelled. Every CountdownValue change
 * invalidates the graphics view, and the nested drawable turns the value into an arc. Stop,
 * Refresh, Reset, lifecycle handlers and an external refresh signal all act through that one
 * cancellation source.
 */
using System.Windows.Input;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.UIComponents;


public partial class CountdownProgress : ContentView
{
    /// <summary>
    /// Holds the source of the current run, and stays in place after being cancelled, so
    /// IsCancellationRequested tells whether that run is still live.
    /// </summary>
    private CancellationTokenSource? _countdownCancellationTokenSource;
    /// <summary>
    /// Set by OnUnloaded and consumed once by OnLoaded; when true the countdown restarts on load
    /// even if AutoStart is false.
    /// </summary>
    private bool _wasRunningBeforeUnload;


    /// <summary>
    /// Outer width and height of the ring in device-independent units; the drawable subtracts
    /// RingThickness from it so the stroke stays inside the bounds.
    /// </summary>
    public static readonly BindableProperty SizeProperty =
       BindableProperty.Create(nameof(Size), typeof(double), typeof(CountdownProgress),
           propertyChanged: OnSizeChanged);

    // SettingsLibrary refresh signal
    public static readonly BindableProperty RefreshSignalProperty =
        BindableProperty.Create(
            nameof(RefreshSignal),
            typeof(IRefreshSignal),
            typeof(CountdownProgress),
            propertyChanged: OnRefreshSignalChanged);

    /// <summary>
    /// Remaining time in milliseconds, written by the countdown loop, Refresh and Reset; each
    /// change triggers a redraw.
    /// </summary>
    public static readonly BindableProperty CountdownValueProperty =
       BindableProperty.Create(nameof(CountdownValue), typeof(int), typeof(CountdownProgress),
           propertyChanged: OnCountdownValueChanged);

    /// <summary>
    /// Full duration in seconds; it is the denominator of the ring fraction and the fallback start
    /// time when StartFromSeconds is not positive.
    /// </summary>
    public static readonly BindableProperty MaxValueProperty =
        BindableProperty.Create(nameof(MaxValue), typeof(int), typeof(CountdownProgress),
            propertyChanged: OnMaxValueChanged);

    public static readonly BindableProperty BackgroundColorProperty =
        BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(CountdownProgress),
            defaultValue: Colors.Transparent);

    /// <summary>
    /// The default is read from the application resources when the static fields initialise, so
    /// Application.Current must already hold a "White" color resource at that point, or the lookup
    /// throws.
    /// </summary>
    public static readonly BindableProperty ProgressColorProperty =
        BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(CountdownProgress),
            defaultValue: (Color)Application.Current.Resources["White"]);

    public static readonly BindableProperty BaseRingColorProperty =
        BindableProperty.Create(nameof(BaseRingColor), typeof(Color), typeof(CountdownProgress),
            defaultValue: (Color)Application.Current.Resources["White"]);

    public static readonly BindableProperty RingThicknessProperty =
        BindableProperty.Create(nameof(RingThickness), typeof(float), typeof(CountdownProgress),
            defaultValue: 8.0f,
            propertyChanged: (b, o, n) => ((CountdownProgress)b).ProgressGraphicsView?.Invalidate());

    /// <summary>
    /// Checked on Loaded, after Refresh and after Reset to decide whether to start the timer
    /// automatically.
    /// </summary>
    public static readonly BindableProperty AutoStartProperty =
       BindableProperty.Create(nameof(AutoStart), typeof(bool), typeof(CountdownProgress),
           defaultValue: true);

    public static readonly BindableProperty ShowCountdownTextProperty =
        BindableProperty.Create(
            propertyName: nameof(ShowCountdownText),
            returnType: typeof(bool),
            declaringType: typeof(CountdownProgress),
            defaultValue: true,
            propertyChanged: OnShowCountdownTextChanged);

    /// <summary>
    /// Start time in seconds; zero or less means the countdown falls back to MaxValue.
    /// </summary>
    public static readonly BindableProperty StartFromSecondsProperty =
        BindableProperty.Create(
            nameof(StartFromSeconds),
            typeof(int),
            typeof(CountdownProgress),
            defaultValue: 0,
            propertyChanged: OnStartSecondsChanged);

    public static readonly BindableProperty StartCountdownCommandProperty =
            BindableProperty.Create(
                        propertyName: nameof(StartCountdownCommand),
                        returnType: typeof(ICommand),
                        declaringType: typeof(CountdownProgress));

    public event EventHandler? CountdownCompleted;
    /// <summary>
    /// Carries the start time in seconds; it is raised from the countdown loop without being
    /// dispatched to the main thread.
    /// </summary>
    public event EventHandler<double>? CountDownStarted;

    public static readonly BindableProperty CountdownCompletedCommandProperty =
        BindableProperty.Create(
            propertyName: nameof(CountdownCompletedCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(CountdownProgress));

    public double Size
    {
        get => (double)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public IRefreshSignal RefreshSignal
    {
        get => (IRefreshSignal)GetValue(RefreshSignalProperty);
        set => SetValue(RefreshSignalProperty, value);
    }

    private static void OnRefreshSignalChanged(
        BindableObject bindable,
        object oldValue,
        object newValue)
    {
        var control = (CountdownProgress)bindable;

        // Unsubscribing from the old signal before subscribing to the new one keeps a swapped
        // signal from restarting this control.
        if (oldValue is IRefreshSignal oldSignal)
            oldSignal.Refreshed -= control.OnExternalRefreshRequested;

        if (newValue is IRefreshSignal newSignal)
            newSignal.Refreshed += control.OnExternalRefreshRequested;
    }

    private void OnExternalRefreshRequested(object? sender, EventArgs e)
    {
        // This control has no data to reload, so just restart the countdown
        Start();
    }

    public int CountdownValue
    {
        get => (int)GetValue(CountdownValueProperty);
        set => SetValue(CountdownValueProperty, value);
    }

    public string CountdownSecValue
    {
        get
        {
            // Negative values count as zero, and flooring means 2999 ms shows "2", so "0" is shown
            // during the last second before completion.
            var ms = Math.Max(0, CountdownValue);
            var sec = Math.Floor(ms / 1000.0);
            return sec.ToString("0");
        }
    }

    public int MaxValue
    {
        get => (int)GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public Color BackgroundColor
    {
        get => (Color)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }

    public Color ProgressColor
    {
        get => (Color)GetValue(ProgressColorProperty);
        set => SetValue(ProgressColorProperty, value);
    }

    public Color BaseRingColor
    {
        get => (Color)GetValue(BaseRingColorProperty);
        set => SetValue(BaseRingColorProperty, value);
    }

    public float RingThickness
    {
        get => (float)GetValue(RingThicknessProperty);
        set => SetValue(RingThicknessProperty, value);
    }

    public bool AutoStart
    {
        get => (bool)GetValue(AutoStartProperty);
        set => SetValue(AutoStartProperty, value);
    }

    private static void OnShowCountdownTextChanged(
    BindableObject bindable,
    object oldValue,
    object newValue)
    {
        if (bindable is CountdownProgress ctrl)
        {
            // Raises a change notification for the property name so bindings that depend on it
            // re-read the value.
            ctrl.OnPropertyChanged(nameof(ShowCountdownText));
        }
    }

    public bool ShowCountdownText
    {
        get => (bool)GetValue(ShowCountdownTextProperty);
        set => SetValue(ShowCountdownTextProperty, value);
    }

    private static void OnStartSecondsChanged(
        BindableObject bindable,
        object oldValue,
        object newValue)
    {
        if (bindable is CountdownProgress ctrl)
        {
            ctrl.OnPropertyChanged(nameof(StartFromSeconds));
        }
    }

    public int StartFromSeconds
    {
        get => (int)GetValue(StartFromSecondsProperty);
        set => SetValue(StartFromSecondsProperty, value);
    }

    public ICommand StartCountdownCommand
    {
        get => (ICommand)GetValue(StartCountdownCommandProperty);
        set => SetValue(StartCountdownCommandProperty, value);
    }

    public ICommand CountdownCompletedCommand
    {
        get => (ICommand)GetValue(CountdownCompletedCommandProperty);
        set => SetValue(CountdownCompletedCommandProperty, value);
    }

    public CountdownProgress()
    {
        InitializeComponent();

        // The drawable keeps a reference to this control and reads its properties on every draw,
        // so there is nothing to push into it when values change.
        ProgressGraphicsView.Drawable = new ProgressDrawable(this);

        // Attach lifecycle handlers
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object? sender, EventArgs e)
    {
        // Restart the countdown if it was running when unloaded
        if (_wasRunningBeforeUnload)
        {
            _wasRunningBeforeUnload = false;
            Start();
            return;
        }

        // Otherwise start normally if configured
        if (AutoStart)
        {
            Start();
        }
    }

    private void OnUnloaded(object? sender, EventArgs e)
    {
        // Track if the countdown was running so we can restart it later
        _wasRunningBeforeUnload =
            _countdownCancellationTokenSource != null &&
            !_countdownCancellationTokenSource.IsCancellationRequested;

        Stop();
    }

    private static void OnSizeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The drawable check guards against a change arriving before the constructor has assigned
        // the drawable.
        if (bindable is CountdownProgress control &&
            control.ProgressGraphicsView?.Drawable != null)
        {
            control.ProgressGraphicsView.Invalidate();
        }
    }

    private static void OnCountdownValueChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CountdownProgress control &&
            control.ProgressGraphicsView?.Drawable != null)
        {
            control.ProgressGraphicsView.Invalidate();
        }
    }

    private static void OnMaxValueChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CountdownProgress control &&
            control.ProgressGraphicsView?.Drawable != null)
        {
            control.ProgressGraphicsView.Invalidate();
        }
    }

    public async Task StartCountdownAsync(int startSeconds = -1)
    {
        // For example, with StartFromSeconds 0 and MaxValue 10, a call with no argument starts
        // from 10 seconds, which is 10000 ms.
        if (startSeconds <= 0)
            startSeconds = StartFromSeconds > 0 ? StartFromSeconds : MaxValue;

        var startMs = Math.Max(0, startSeconds * 1000);
        var lastDisplayedSecond = -1;
        // Captured once, so a later Start that replaces the field does not redirect this loop;
        // cancelling this source is the only way to end it. With no source in the field the loop
        // body never runs, and only the initial value is shown.
        var cts = _countdownCancellationTokenSource;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            CountdownValue = startMs;
            OnPropertyChanged(nameof(CountdownSecValue));
            lastDisplayedSecond = (int)Math.Floor(startMs / 1000.0);
        });

        // A zero duration completes at once on the main thread and cancels the source, so
        // OnUnloaded will not see it as running.
        if (startMs <= 0)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                CountdownCompleted?.Invoke(this, EventArgs.Empty);
                CountdownCompletedCommand?.Execute(null);
            });

            cts?.Cancel();
            return;
        }

        // Remaining time is measured from the stopwatch rather than by counting delays, so late or
        // slow ticks do not make the countdown drift.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        CountDownStarted?.Invoke(this, startSeconds);

        while (cts != null &&
               !cts.IsCancellationRequested)
        {
            var elapsedMs = (int)sw.ElapsedMilliseconds;
            var remainingMs = startMs - elapsedMs;
            // The final tick sets the value to exactly zero and raises both the event and the
            // command on the main thread before cancelling its own source.
            if (remainingMs <= 0)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    CountdownValue = 0;
                    OnPropertyChanged(nameof(CountdownSecValue));
                    CountdownCompleted?.Invoke(this, EventArgs.Empty);
                    CountdownCompletedCommand?.Execute(null);
                });

                cts.Cancel();
                break;
            }

            var remainingSec = (int)Math.Floor(remainingMs / 1000.0);
            // The seconds text is re-announced only when the whole second changes, while the ring
            // value below is updated every tick.
            if (remainingSec != lastDisplayedSecond)
            {
                lastDisplayedSecond = remainingSec;
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    OnPropertyChanged(nameof(CountdownSecValue));
                });
            }

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                CountdownValue = remainingMs;
            });

            try
            {
                // A wait of about 16 ms gives roughly sixty updates a second; cancelling during
                // the wait throws and ends the loop.
                await Task.Delay(16, cts.Token);
            }
            catch (TaskCanceledException)
            {
                break;
            }
        }
    }

    public void Start()
    {
        // Cancelling the previous source first makes any earlier loop exit at its next check, so
        // two loops do not keep writing CountdownValue.
        _countdownCancellationTokenSource?.Cancel();
        _countdownCancellationTokenSource = new CancellationTokenSource();

        // The loop captures the source held in this field when it begins. Stop cancels whichever
        // source the field holds at that moment.
        _ = Task.Run(() => StartCountdownAsync(-1), _countdownCancellationTokenSource.Token);
    }

    public void Stop()
    {
        // The source is cancelled but kept in the field, which is what OnUnloaded's running check
        // depends on.
        if (_countdownCancellationTokenSource != null && !_countdownCancellationTokenSource.IsCancellationRequested)
        {
            _countdownCancellationTokenSource.Cancel();
        }
    }

    public void Refresh()
    {
        // After stopping, a 50 ms delay passes before the value is reset on the main thread and
        // the countdown restarted, giving the old loop time to leave before the fresh start value
        // is written.
        Stop();

        Task.Delay(50).ContinueWith(_ =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Same fallback as StartCountdownAsync, e.g. StartFromSeconds 0 and MaxValue 5
                // gives 5000 ms and a full ring.
                var startSeconds = StartFromSeconds > 0 ? StartFromSeconds : MaxValue;
                var startMs = Math.Max(0, startSeconds * 1000);

                CountdownValue = startMs;
                OnPropertyChanged(nameof(CountdownSecValue));

                ProgressGraphicsView?.Invalidate();

                if (AutoStart)
                {
                    Start();
                }
            });
        });
    }

    public void Reset()
    {
        // Unlike Refresh this runs synchronously on the caller's thread and returns early, leaving
        // the current value in place, when both StartFromSeconds and MaxValue are zero or less.
        Stop();
        var startSeconds = StartFromSeconds > 0 ? StartFromSeconds : MaxValue;
        var startMs = Math.Max(0, startSeconds * 1000);

        if (startMs == 0)
            return;

        CountdownValue = startMs;
        ProgressGraphicsView?.Invalidate();

        if (AutoStart)
        {
            Start();
        }
    }

    /// <summary>
    /// Renders only the progress arc from the parent's current values; it keeps no state of its own
    /// besides the parent reference.
    /// </summary>
    private class ProgressDrawable : IDrawable
    {
        private readonly CountdownProgress _parent;

        public ProgressDrawable(CountdownProgress parent)
        {
            _parent = parent;
        }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            try
            {
                // A non-positive MaxValue draws nothing at all.
                if (_parent.MaxValue <= 0) return;
                // Example: MaxValue 10 and CountdownValue 2500 give max 10000, clamped 0.25 and
                // percentage 25.
                var max = Math.Max(1, _parent.MaxValue * 1000.0);
                var clamped = Math.Max(0, Math.Min(1, _parent.CountdownValue / max));
                var percentage = (int)(clamped * 100);

                // Example: Size 200 and thickness 8 give a 192 square placed at 4,4, so the
                // centred stroke reaches the edges exactly.
                var ringThickness = _parent.RingThickness;
                var size = (float)_parent.Size - ringThickness;
                var x = ringThickness / 2f;
                var y = ringThickness / 2f;

                // Truncating to a whole percent means anything under 1% draws nothing, e.g. 90 ms
                // remaining of 10000 gives 0.009 and percentage 0.
                if (percentage > 0)
                {
                    canvas.StrokeColor = _parent.ProgressColor;
                    canvas.StrokeSize = ringThickness;
                    canvas.StrokeLineCap = LineCap.Butt;

                    float startAngle = -270;
                    // At or near a full fraction a closed ellipse is drawn, since an arc spanning
                    // a full 360 degrees may not render as a complete ring.
                    if (clamped >= 0.999)
                    {
                        canvas.DrawEllipse(x, y, size, size);
                    }
                    else
                    {
                        // With clamped 0.25 the arc runs from -270 to -360 degrees, a quarter
                        // turn.
                        float endAngle = startAngle - (float)(360 * clamped);
                        canvas.DrawArc(x, y, size, size, startAngle, endAngle, false, false);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
