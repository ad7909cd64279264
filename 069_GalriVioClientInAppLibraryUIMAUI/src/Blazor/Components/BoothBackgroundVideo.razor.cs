using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Booth arka plan videosu. Video önce akış URL'inden oynatılır, paralelde dosya Blob olarak indirilir.
/// Akış takılırsa ya da 2,5 sn içinde görüntü vermezse Blob Object URL'ine geçilir. İndirilen Blob'lar
/// sorgu dizesi atılmış URL anahtarıyla önbellekte tutulur; aynı video ikinci kez açılınca doğrudan buradan çalar.
/// </summary>
public class BoothBackgroundVideo : ComponentBase, IDisposable
{
    private ElementReference _ref;
    private bool _disposed;
    /// <summary>
    /// This is the last Src handed to __akBoothBgBind. Re-renders with the same Src skip binding
    /// and only call play.
    /// </summary>
    private string? _boundSrc;

    /// <summary>
    /// Sayfaya bir kez eklenen (idempotent) JS yardımcıları: Blob indirme/önbellek, src atama, oynatma,
    /// oynatmayı dürtme, takılma tespiti ve bağlama.
    /// </summary>
    public const string EnsureFnJs =
        // Aynı anahtar için tek indirme; başarısız olursa 500 ms sonra bir kez daha denenir.
        "if(!window.__akBoothBgBind){window.__akBgBlobCache=window.__akBgBlobCache||{};window.__akBgBlobPending={};" +
        "window.__akBgBlobFromUrl=function(url,key){var c=window.__akBgBlobCache,p=window.__akBgBlobPending;if(!url)return Promise.resolve('');" +
        "if(c[key])return Promise.resolve(c[key]);if(p[key])return p[key];" +
        "var once=function(){return fetch(url,{cache:'no-store'}).then(function(r){if(!r.ok)throw new Error('http '+r.status);return r.blob();});};" +
        "var pr=once().catch(function(e){console.log('[BoothBg] blob fetch basarisiz, 1 kez daha deneniyor: '+e);return new Promise(function(res){setTimeout(res,500);}).then(once);})" +
        ".then(function(b){var u=URL.createObjectURL(b);c[key]=u;return u;})" +
        ".catch(function(e){console.log('[BoothBg] blob fetch basarisiz: '+e);return '';});p[key]=pr;" +
        "pr.then(function(){if(p[key]===pr)delete p[key];});return pr;};" +
        // src yalnız değiştiyse atanır ve yüklenir.
        "window.__akBoothBgSetSrc=function(v,u){if(!v||!u)return;if(v.src!==u){v.src=u;try{v.load();}catch(e){}}};" +
        // Sesli oynatma engellenirse sessize düşülüp yeniden denenir.
        "window.__akBoothBgPlay=function(v,m){if(!v)return;v.__akBgMuted=m;v.playsInline=true;v.muted=m;if(!m)v.volume=1;" +
        "if(!v.paused&&v.readyState>=3)return;" +
        "var p=v.play();if(p&&p.catch)p.catch(function(){v.muted=true;var q=v.play();if(q&&q.catch)q.catch(function(){});});};" +
        // loadeddata/canplay'de ve 500 ms aralıkla en çok 12 kez duran videoyu yeniden oynatır.
        "window.__akBoothBgKick=function(v){if(!v)return;" +
        "if(!v.__akBgKickBound){v.__akBgKickBound=1;" +
        "var t=function(){if(v.paused)window.__akBoothBgPlay(v,!!v.__akBgMuted);};v.addEventListener('loadeddata',t);v.addEventListener('canplay',t);}" +
        "var n=0;(function r(){if(!v.isConnected)return;" +
        "if(v.readyState>=2&&!v.paused)return;if(++n>12)return;" +
        "if(v.paused)window.__akBoothBgPlay(v,!!v.__akBgMuted);setTimeout(r,500);})();};" +
        // Hata varsa ya da veri yokken ağ durumu boş/kaynaksızsa akış takılmış sayılır.
        "window.__akBoothBgStuck=function(v){return !!v.error||(v.readyState<2&&(v.networkState===0||v.networkState===3));};" +
        // Önbellekte Blob varsa ondan, yoksa akıştan başlar; Blob gelince akış takıldıysa ya da geç kaldıysa Blob'a geçer.
        "window.__akBoothBgBind=function(v,url,key,m){if(!v||!url)return;v.__akBgMuted=!!m;if(v.__akBgKey===key&&v.src)return;v.__akBgKey=key;v.muted=!!m;" +
        "var c=window.__akBgBlobCache;" +
        "if(!v.__akBgTimeBound){v.__akBgTimeBound=1;v.addEventListener('loadeddata',function(){console.log('[BoothBg] ilk kare '+Math.round(performance.now()-(v.__akBgT0||0))+' ms, kaynak='+v.__akBgKind+' '+String(v.__akBgKey||'').split('/').pop());});}" +
        "var start=function(u,kind){v.__akBgT0=performance.now();v.__akBgKind=kind;window.__akBoothBgSetSrc(v,u);window.__akBoothBgKick(v);};" +
        "if(c[key]){start(c[key],'onbellek');return;}" +
        "start(url,'akis');" +
        "window.__akBgBlobFromUrl(url,key).then(function(b){if(!b||v.__akBgKey!==key||!v.isConnected||v.src===b)return;var t=performance.now();" +
        "(function chk(){if(v.__akBgKey!==key||!v.isConnected||v.src===b)return;if(v.readyState>=2&&!v.error)return;" +
        "var stuck=window.__akBoothBgStuck(v),late=performance.now()-t>2500;if(!stuck&&!late){setTimeout(chk,250);return;}" +
        "console.log('[BoothBg] akis '+(stuck?'takildi':'2,5 sn icinde goruntu vermedi')+' (rs='+v.readyState+' ns='+v.networkState+(v.error?' err='+v.error.code:'')+'), Blob a geciliyor');" +
        "start(b,'blob');window.__akBoothBgPlay(v,!!v.__akBgMuted);})();});};}";

    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string? Src { get; set; }
    [Parameter] public bool Muted { get; set; }
    [Parameter] public string CssClass { get; set; } = "";
    [Parameter] public string Style { get; set; } = "width:100%; height:100%; object-fit:cover;";

    /// <summary>Blob önbelleği anahtarı: URL'in sorgu dizesinden önceki kısmı.</summary>
    public static string CacheKey(string url)
    {
        // The query string is dropped so that URLs differing only in their query share one Blob.
        // For example, "v.mp4?t=1" and "v.mp4?t=2" both map to "v.mp4". A URL without '?' is
        // returned whole.
        int queryStart = url.IndexOf('?');
        return queryStart >= 0 ? url.Substring(0, queryStart) : url;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "video");
        builder.AddAttribute(1, "id", "boothBgVideo");
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "autoplay");
        builder.AddAttribute(4, "loop");
        builder.AddAttribute(5, "playsinline");
        builder.AddAttribute(6, "style", Style);
        // _ref becomes usable only after the element is rendered, which is why every JS call
        // happens in OnAfterRenderAsync.
        builder.AddElementReferenceCapture(7, element => _ref = element);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // With an empty Src nothing is bound, and the video element stays without a source.
        if (_disposed || string.IsNullOrEmpty(Src))
        {
            return;
        }

        // Any JS failure is swallowed. Since _boundSrc is then not updated, the next render tries
        // to bind again.
        try
        {
            // This runs on every render. The script is guarded by window.__akBoothBgBind, so the
            // helpers are defined only once per page.
            await JS.InvokeVoidAsync("eval", EnsureFnJs);
            if (_boundSrc != Src)
            {
                await JS.InvokeVoidAsync("__akBoothBgBind", _ref, Src, CacheKey(Src), Muted);
                // The component may be disposed while the bind call was awaited. In that case stop
                // before recording _boundSrc or calling play.
                if (_disposed)
                {
                    return;
                }

                _boundSrc = Src;
            }

            // This is called on every render. The JS helper returns early when the video is
            // already playing with readyState >= 3. If audible playback is refused, it retries
            // muted.
            await JS.InvokeVoidAsync("__akBoothBgPlay", _ref, Muted);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Dispose only stops further JS calls. The Blob cache lives on window, so a later instance
    /// with the same key plays straight from it.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
    }
}
