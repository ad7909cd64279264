/*
 * Shows a view as an in-page modal overlay on the current page, rather than as a navigation modal.
 * It wraps the page content in a Grid and adds a full-span overlay Grid with a high ZIndex, which
 * holds the view inside a Border. Modal views are created once per type, from the service helper
 * or the parameterless constructor, and cached. Between showings they sit hidden in a shared
 * holder Grid, so reopening reuses the same instance. Open state belongs to each manager, while
 * the page wrappers, the instance cache and the holder are static and shared by every manager.
 * Changes to the visual tree go through MainThread.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Runtime.CompilerServices;
using GalriVio.Client.CommonLibrary.Helpers;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

public class ModalManager : IModalManager
{
    /// <summary>
    /// Built anew on each open and set to null on close; it is the only element added to the page
    /// for a showing.
    /// </summary>
    private Grid? _backgroundOverlay;
    private View? _currentModal;
    /// <summary>
    /// Writes take _lockObject, but several reads (IsModalOpen, ShowModalAsync, the tap handler)
    /// read it without the lock.
    /// </summary>
    private bool _isModalOpen = false;
    private readonly object _lockObject = new object();

    /// <summary>
    /// Maps a page to the Grid that is its Content. An entry is reused only while page.Content is
    /// still that same Grid.
    /// </summary>
    private static readonly Dictionary<Page, Grid> _pageWrappers = new();

    /// <summary>
    /// One view per type, shared by all ModalManager instances. A view can have only one parent, so
    /// each instance moves between the cache holder and an overlay Border.
    /// </summary>
    private static readonly Dictionary<Type, View> _modalInstances = new();
    private static readonly object _modalInstancesLock = new object();

    /// <summary>
    /// Cached views sit here so they stay in the visual tree. The holder is invisible and
    /// input-transparent, and ZIndex -9999 keeps it under the page content, so they neither show
    /// nor catch taps.
    /// </summary>
    private static readonly Grid _modalCacheHolder = new Grid
    {
        IsVisible = false,
        InputTransparent = true,
        ZIndex = -9999
    };

    /// <summary>
    /// Once this is true, EnsureCacheHolderAttachedAsync returns at once. The holder then stays in
    /// whichever wrapper Grid it was first added to.
    /// </summary>
    private static bool _isCacheHolderAttached = false;
    private static readonly object _holderLock = new object();

    public bool IsModalOpen => _isModalOpen;

    public event EventHandler? ModalOpened;
    public event EventHandler? ModalClosed;

    public async Task ShowModalAsync<T>() where T : View
    {
        await ShowModalAsync<T>(new ModalOptions());
    }

    public async Task ShowModalAsync<T>(ModalOptions options) where T : View
    {
        await ShowModalAsync(typeof(T), options);
    }

    public async Task ShowModalAsync(Type modalType)
    {
        await ShowModalAsync(modalType, new ModalOptions());
    }

    public async Task ShowModalAsync(Type modalType, ModalOptions options)
    {
        // Every type-based overload ends here. A cached instance is reused; a failed creation
        // surfaces as InvalidOperationException before any state changes.
        var modalInstance = await GetOrCreateModalInstanceSafeAsync(modalType);
        await ShowModalAsync(modalInstance, options);
    }

    public async Task ShowModalAsync(View modalContent, ModalOptions options)
    {
        if (options == null)
        {
            options = new ModalOptions();
        }

        // Only one modal is shown at a time. Closing first returns the previous view to the holder
        // before the new one is set up.
        if (_isModalOpen)
        {
            await CloseModalAsync();
        }

        lock (_lockObject)
        {
            _isModalOpen = true;
        }

        _currentModal = modalContent;

        if (options.BindingContext != null)
        {
            _currentModal.BindingContext = options.BindingContext;
        }

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            lock (_holderLock)
            {
                // The view must leave the holder before it can become the Border's Content, since
                // a view has a single parent.
                if (_modalCacheHolder.Children.Contains(modalContent))
                {
                    _modalCacheHolder.Children.Remove(modalContent);
                }
            }
        });

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                _backgroundOverlay = CreateBackgroundOverlay(options);

                if (options.CloseOnBackgroundTap)
                {
                    var tapGesture = new TapGestureRecognizer();
                    // The flag check makes a tap that lands after the modal has already closed do
                    // nothing.
                    tapGesture.Tapped += async (s, e) =>
                    {
                        if (_isModalOpen)
                        {
                            await CloseModalAsync();
                        }
                    };
                    _backgroundOverlay.GestureRecognizers.Add(tapGesture);
                }

                // A transparent Border with no stroke only positions the modal, using the
                // alignment and padding from the options.
                var containerBorder = new Border
                {
                    VerticalOptions = options.VerticalOptions,
                    HorizontalOptions = options.HorizontalOptions,
                    Padding = options.Padding,
                    BackgroundColor = Colors.Transparent,
                    StrokeThickness = 0,
                    Content = modalContent
                };

                modalContent.Scale = 1;
                modalContent.Opacity = 1;
                modalContent.IsVisible = true;
                // Clearing drops recognizers from earlier showings, including the one added just
                // below last time, so they do not pile up on the cached view.
                modalContent.GestureRecognizers.Clear();

                var contentTapGesture = new TapGestureRecognizer();
                contentTapGesture.Tapped += (s, e) => { };
                modalContent.GestureRecognizers.Add(contentTapGesture);

                _backgroundOverlay.Children.Add(containerBorder);

                // ModalOpened is raised only when the overlay was actually placed on a page.
                bool overlayAdded = await AddOverlayToPageAsync();

                if (overlayAdded)
                {
                    _backgroundOverlay.Opacity = 1;
                    _backgroundOverlay.IsVisible = true;
                    containerBorder.IsVisible = true;
                    ModalOpened?.Invoke(this, EventArgs.Empty);
                }
            }
            catch
            {
                // Any failure while building or attaching resets the state, so the next
                // ShowModalAsync starts from closed.
                _backgroundOverlay = null;
                _currentModal = null;

                lock (_lockObject)
                {
                    _isModalOpen = false;
                }
            }
        });
    }

    public async Task CloseModalAsync()
    {
        bool shouldClose = false;
        View? modalToClean = null;

        // The flag is flipped and the view captured inside one lock. When two closes race, only
        // one of them goes on to tear down.
        lock (_lockObject)
        {
            if (_isModalOpen)
            {
                shouldClose = true;
                _isModalOpen = false;
                modalToClean = _currentModal;
            }
        }

        if (!shouldClose) return;

        try
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // RemoveOverlayFromPage copies _backgroundOverlay into a local before its first
                // await, so nulling the field straight after does not lose the reference.
                RemoveOverlayFromPage();
                _backgroundOverlay = null;
            });

            if (modalToClean != null)
            {
                // Moves the view back into the holder and resets it, so the cached instance is
                // ready for its next showing.
                await CleanModalParent(modalToClean);
            }

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                ModalClosed?.Invoke(this, EventArgs.Empty);
            });
        }
        catch
        {
            _backgroundOverlay = null;
        }
    }

    public async Task PreloadModalAsync<T>() where T : View
    {
        await PreloadModalAsync(typeof(T));
    }

    public async Task PreloadModalAsync(Type modalType)
    {
        // A cached type returns here even if its instance was never placed in the holder.
        lock (_modalInstancesLock)
        {
            if (_modalInstances.ContainsKey(modalType))
            {
                return;
            }
        }

        var instance = await GetOrCreateModalInstanceSafeAsync(modalType);
        
        // Attaching needs a current ContentPage. Without one, the instance is still added to the
        // holder, but the holder is not in any page.
        await EnsureCacheHolderAttachedAsync();

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            lock (_holderLock)
            {
                if (!_modalCacheHolder.Children.Contains(instance))
                {
                    instance.IsVisible = false;
                    _modalCacheHolder.Children.Add(instance);
                }
            }
        });
    }

    private async Task EnsureCacheHolderAttachedAsync()
    {
        if (_isCacheHolderAttached)
        {
            return;
        }

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            try
            {
                var currentPage = GetCurrentPage();
                if (currentPage == null)
                {
                    return;
                }

                var wrapperGrid = GetOrCreateWrapperGridOnUI(currentPage);
                if (wrapperGrid == null)
                {
                    return;
                }

                lock (_holderLock)
                {
                    // The state is checked again under the lock, and the holder is added only if
                    // the wrapper does not already contain it.
                    if (!_isCacheHolderAttached || !wrapperGrid.Children.Contains(_modalCacheHolder))
                    {
                        if (!wrapperGrid.Children.Contains(_modalCacheHolder))
                        {
                            wrapperGrid.Children.Add(_modalCacheHolder);
                        }
                        _isCacheHolderAttached = true;
                    }
                }
            }
            catch
            {
            }
        });
    }

    private async Task<View> GetOrCreateModalInstanceSafeAsync(Type modalType)
    {
        lock (_modalInstancesLock)
        {
            if (_modalInstances.TryGetValue(modalType, out var existing) && existing != null)
            {
                return existing;
            }
        }

        var instance = await CreateModalInstanceOnUIAsync(modalType);
        
        if (instance == null)
        {
            throw new InvalidOperationException($"Could not create instance of {modalType.Name}");
        }

        lock (_modalInstancesLock)
        {
            _modalInstances[modalType] = instance;
        }
        return instance;
    }

    private async Task<View?> CreateModalInstanceOnUIAsync(Type modalType)
    {
        return await MainThread.InvokeOnMainThreadAsync(() =>
        {
            try
            {
                // A view registered with the service helper wins, so it receives its dependencies.
                // Otherwise the parameterless constructor is used. Any exception yields null,
                // which the caller turns into InvalidOperationException.
                if (ServiceHelper.GetService(modalType) is View serviceView) 
                    return serviceView;
                
                return Activator.CreateInstance(modalType) as View;
            }
            catch
            {
                return null;
            }
        });
    }

    private async Task<bool> AddOverlayToPageAsync()
    {
        if (_backgroundOverlay == null)
        {
            return false;
        }

        // Attaching the holder first gives it a wrapper on the current page before the overlay is
        // added there.
        await EnsureCacheHolderAttachedAsync();

        return await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                var currentPage = GetCurrentPage();
                if (currentPage == null)
                {
                    return false;
                }

                var wrapperGrid = GetOrCreateWrapperGridOnUI(currentPage);
                if (wrapperGrid == null)
                {
                    return false;
                }

                // Detaching from any earlier parent is required before the overlay can be added to
                // the wrapper.
                if (_backgroundOverlay.Parent is Layout oldParent)
                {
                    oldParent.Children.Remove(_backgroundOverlay);
                }

                Grid.SetRow(_backgroundOverlay, 0);
                Grid.SetColumn(_backgroundOverlay, 0);
                
                // Example: a wrapper with 3 rows and 2 columns gives a span of 3 by 2 from cell
                // (0,0). A wrapper without definitions, such as one built below, gives 1 by 1, and
                // the overlay covers the whole page.
                int rowCount = wrapperGrid.RowDefinitions?.Count > 0 ? wrapperGrid.RowDefinitions.Count : 1;
                int colCount = wrapperGrid.ColumnDefinitions?.Count > 0 ? wrapperGrid.ColumnDefinitions.Count : 1;
                Grid.SetRowSpan(_backgroundOverlay, rowCount);
                Grid.SetColumnSpan(_backgroundOverlay, colCount);

                if (_backgroundOverlay.Parent != wrapperGrid)
                {
                    wrapperGrid.Children.Add(_backgroundOverlay);
                }
                
                return true;
            }
            catch
            {
                return false;
            }
        });
    }

    private Grid? GetOrCreateWrapperGridOnUI(ContentPage page)
    {
        // If the page's Content was replaced since the wrapper was stored, the stale entry is
        // dropped and the wrapper is worked out again.
        if (_pageWrappers.TryGetValue(page, out var wrapper) && page.Content == wrapper)
        {
            return wrapper;
        }

        _pageWrappers.Remove(page);

        // A page whose content is already a Grid is used directly, so the overlay becomes a
        // sibling of that Grid's own children.
        if (page.Content is Grid pageGrid)
        {
            _pageWrappers[page] = pageGrid;
            return pageGrid;
        }

        var originalContent = page.Content;

        if (originalContent != null)
        {
            var newWrapper = new Grid();
            // The content is detached from the page before being added to the new Grid, because it
            // cannot have two parents at once.
            page.Content = null;
            newWrapper.Children.Add(originalContent);
            page.Content = newWrapper;
            _pageWrappers[page] = newWrapper;
            return newWrapper;
        }
        else
        {
            var newWrapper = new Grid();
            page.Content = newWrapper;
            _pageWrappers[page] = newWrapper;
            return newWrapper;
        }
    }

    private async void RemoveOverlayFromPage()
    {
        var overlay = _backgroundOverlay;
        if (overlay == null) return;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            try
            {
                var currentPage = GetCurrentPage();

                // If the overlay sits in the current page's stored wrapper, it is removed from
                // there. Otherwise it is removed from whatever layout holds it.
                if (currentPage != null && _pageWrappers.TryGetValue(currentPage, out var storedWrapper)
                    && storedWrapper.Children.Contains(overlay))
                {
                    storedWrapper.Children.Remove(overlay);
                    return;
                }

                // Falls back to whichever layout holds the overlay, for example a wrapper stored
                // for a page that is no longer current.
                if (overlay.Parent is Layout parentLayout)
                {
                    parentLayout.Children.Remove(overlay);
                }
            }
            catch
            {
            }
        });
    }

    private async Task CleanModalParent(View modalContent)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            try
            {
                var parent = modalContent.Parent;
                if (parent != null)
                {
                    // Containers with a single child are cleared through Content, and layouts
                    // through Children. After a normal showing the parent is the Border built in
                    // ShowModalAsync.
                    switch (parent)
                    {
                        case ContentView contentView:
                            contentView.Content = null;
                            break;
                        case Border border:
                            border.Content = null;
                            break;
                        case ScrollView scrollView:
                            scrollView.Content = null;
                            break;
                        case Layout layout:
                            layout.Children.Remove(modalContent);
                            break;
                    }
                }

                lock (_holderLock)
                {
                    if (!_modalCacheHolder.Children.Contains(modalContent))
                    {
                        _modalCacheHolder.Children.Add(modalContent);
                    }
                }

                // Resets transforms that animations may have set while the view was shown, so the
                // next showing starts from a neutral state.
                modalContent.Scale = 1;
                modalContent.Opacity = 1;
                modalContent.TranslationX = 0;
                modalContent.TranslationY = 0;
                modalContent.Rotation = 0;
                modalContent.IsVisible = false;
            }
            catch
            {
            }
        });
    }

    private Grid CreateBackgroundOverlay(ModalOptions options)
    {
        // The color comes from the options or the default, and BackgroundOpacity becomes its alpha
        // channel; for example, 0.5 gives a half-transparent backdrop.
        var backgroundColor = options.BackgroundColor ?? GetDefaultBackgroundColor();

        var overlay = new Grid
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            BackgroundColor = backgroundColor.WithAlpha((float)options.BackgroundOpacity),
            ZIndex = 9999,
            InputTransparent = false
        };

        return overlay;
    }

    private Color GetDefaultBackgroundColor()
    {
        try
        {
            if (Application.Current?.Resources.TryGetValue("Brand950", out var theme) == true)
            {
                // The resource is used only if it holds a Color; any other value type falls back
                // to black.
                if (theme is Color brand950) return brand950;
            }
            return Colors.Black;
        }
        catch
        {
            return Colors.Black;
        }
    }
    
    private ContentPage? GetCurrentPage()
    {
        try
        {
            // Only the first window is read. Shell, NavigationPage and TabbedPage give their
            // current page, but only when it is a ContentPage; any exception yields null.
            var mainPage = Application.Current?.Windows[0].Page;
            return mainPage switch
            {
                Shell shell => shell.CurrentPage as ContentPage,
                NavigationPage navPage => navPage.CurrentPage as ContentPage,
                TabbedPage tabPage => tabPage.CurrentPage as ContentPage,
                ContentPage page => page,
                _ => null
            };
        }
        catch
        {
            return null;
        }
    }

    public View? GetModalInstance(Type modalType)
    {
        // Looks up the cache only; returns null for a type that was never shown or preloaded, and
        // never creates an instance.
        lock (_modalInstancesLock)
        {
            _modalInstances.TryGetValue(modalType, out var instance);
            return instance;
        }
    }
}
