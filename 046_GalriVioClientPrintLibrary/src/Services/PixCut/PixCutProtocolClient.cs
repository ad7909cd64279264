/*
 * Sends JSON control requests to a PixCut device over an IPixCutTransport and uploads job data in
 * acknowledged chunks. Control requests are serialized by a lock, tagged with a 15-bit id, and
 * answered by reading the control channel until a reply with that id appears. Any other object
 * read along the way goes through HandleUnsolicited, which raises EventReceived or throws on an
 * error event. Higher-level calls (GetProps, CreateComboJob and others) build on Request and dig
 * ids and error codes out of loosely shaped replies. UploadAsync runs under a separate async lock
 * and waits for an OK or ER token after every chunk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.PrintLibrary.Interfaces;

namespace GalriVio.Client.PrintLibrary.Services.PixCut
{
    /// <summary>
    /// PixCut yazici/kesici icin JSON kontrol ve veri yukleme protokolu istemcisi.
    /// </summary>
    public sealed class PixCutProtocolClient
    {
        /// <summary>
        /// Raw replies longer than this are cut before logging, with the full length appended.
        /// </summary>
        private const int TrafficLogMaxChars = 4000;

        private readonly IPixCutTransport _transport;
        private readonly PixCutTimings _timings;
        private readonly Action<string>? _log;
        /// <summary>
        /// Serializes Request, so only one control request is written and awaiting its reply at a
        /// time.
        /// </summary>
        private readonly object _controlLock = new();
        /// <summary>
        /// A SemaphoreSlim rather than a lock, because UploadAsync awaits chunk delays while
        /// holding it.
        /// </summary>
        private readonly SemaphoreSlim _dataLock = new(1, 1);
        /// <summary>
        /// Kept across requests so that a JSON object split over two reads is completed by the next
        /// read; cleared on timeout and in DrainAll.
        /// </summary>
        private readonly PixCutJsonStream _controlStream = new();
        /// <summary>
        /// Starts somewhere in 1..32768 so ids do not begin at the same value after every restart.
        /// </summary>
        private int _nextId = (Environment.TickCount & 0x7FFF) + 1;

        // Yaniti ayni gelen istegin kalip kesilmis ozeti ("get-prop media-size" gibi)
        // — yalniz DEGISIMI logla, dongude surekli tekrarlayan okumalara gunluk dolmayalim.
        private readonly Dictionary<string, string> _lastTraffic = new(StringComparer.Ordinal);

        /// <summary>Tek port mimarisinde okuma yazilimla ayni port — iki dis thread ayni anda
        /// okuyamaz. Istegin bekledigi yanitin DISINDAKI her sey (yazici olaylari, sira disi
        /// yanit teslimleri) olay hattina verilir; boylece uzun bir istek okuyucu thread'ini
        /// tutarken gelen olay kaybolmaz.</summary>
        public event Action<JsonElement>? EventReceived;

        public PixCutProtocolClient(IPixCutTransport transport, PixCutTimings? timings = null,
            Action<string>? log = null)
        {
            // A null transport is rejected at once; missing timings fall back to a default
            // PixCutTimings.
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
            _timings = timings ?? new PixCutTimings();
            _log = log;
        }

        /// <summary>Istege baglanan zaman asimlari (varsayilanlar).</summary>
        public PixCutTimings Timings => _timings;

        /// <summary>JSON kontrol istegi gonderir, id ve method eslesen yaniti dondurur.</summary>
        public JsonElement Request(string method, JsonNode parameters)
        {
            lock (_controlLock)
            {
                // The mask keeps ids within 15 bits; e.g. an increment to 32768 masks to 0, which
                // the next line turns into 1 because 0 is never used as an id.
                int id = Interlocked.Increment(ref _nextId) & 0x7FFF;
                if (id == 0) id = 1;
                var payload = PixCutFraming.EncodeJson(new JsonObject
                {
                    ["id"] = id, ["method"] = method, ["params"] = parameters,
                });
                _transport.Write(PixCutChannel.Control, payload, 0, payload.Length,
                    (int)_timings.RequestTimeout.TotalMilliseconds);

                // The deadline covers the whole wait for the reply, not each single read.
                var buffer = new byte[4096];
                var deadline = DateTime.UtcNow + _timings.RequestTimeout;
                while (DateTime.UtcNow < deadline)
                {
                    // Each read waits at most one second and at least 50 ms, so the deadline is
                    // rechecked often even when the line is silent.
                    int wait = Math.Max(50, (int)(deadline - DateTime.UtcNow).TotalMilliseconds);
                    int read = _transport.Read(PixCutChannel.Control, buffer, 0, buffer.Length,
                        Math.Min(wait, 1000));
                    // An empty or failed read just loops again until the deadline passes.
                    if (read <= 0) continue;
                    _controlStream.Append(buffer, 0, read);
                    foreach (var obj in _controlStream.TakeObjects())
                    {
                        // Only a numeric id equal to this request's id counts as the reply;
                        // everything else is treated as an event or a stray reply.
                        if (obj.TryGetProperty("id", out var idEl) &&
                            idEl.ValueKind == JsonValueKind.Number && idEl.GetInt32() == id)
                        {
                            LogTraffic(method, parameters, obj);
                            return obj;
                        }
                        // May throw for an error event, which aborts this request before its reply
                        // arrives.
                        HandleUnsolicited(obj);
                    }
                }
                _log?.Invoke($"[PIXCUT] '{method}' istegine yanit gelmedi ({_timings.RequestTimeout.TotalSeconds:F0} sn)");
                // Istek zaman asimina ugradi: geciken (bayat) yanitlar kontrol hattinin onune
                // duser ve izleyen tum isteklerin sirasini kaydirir.
                _controlStream.Clear();
                // Discards bytes still arriving on the control line so that a late reply is not
                // matched against the next request.
                _transport.DrainInput(PixCutChannel.Control, 300);
                throw new PixCutTimeoutException("no reply to " + method);
            }
        }

        /// <summary>Ham JSON trafigini gunluge verir; ayni yanit ust uste gelirse tekrarlamaz.</summary>
        private void LogTraffic(string method, JsonNode? parameters, JsonElement reply)
        {
            // Nothing is compared or remembered when no log callback was given.
            if (_log == null) return;
            string p = parameters?.ToJsonString() ?? "";
            // Method plus serialized parameters identify a request shape, e.g. "get-prop
            // [\"media-size\"]".
            string key = method + " " + p;
            string raw = reply.GetRawText();
            // Only the result part is compared, so a reply that differs only in its id is treated
            // as unchanged and not logged again.
            string result = reply.TryGetProperty("result", out var rr) ? rr.GetRawText() : raw;
            if (_lastTraffic.TryGetValue(key, out var last) && last == result)
                return;
            _lastTraffic[key] = result;
            string shown = raw.Length > TrafficLogMaxChars
                ? raw[..TrafficLogMaxChars] + $"... ({raw.Length} karakter)" : raw;
            _log($"[PIXCUT-RAW] >> {method} {Truncate(p)} << {shown}");
        }

        /// <summary>
        /// Shortens request parameters for logging to 600 characters plus a note of the original
        /// length.
        /// </summary>
        private static string Truncate(string s) =>
            s.Length > 600 ? s[..600] + $"... ({s.Length} karakter)" : s;

        private void HandleUnsolicited(JsonElement obj)
        {
            string? method = obj.TryGetProperty("method", out var m) && m.ValueKind == JsonValueKind.String
                ? m.GetString() : null;
            // A device error event is turned into a PixCutDeviceException carrying any error code
            // found in the object.
            if (method == "event.rpt_err")
            {
                string err = obj.TryGetProperty("params", out var p) ? p.GetRawText() : obj.GetRawText();
                throw new PixCutDeviceException("printer error event: " + err, FindErrorCode(obj));
            }
            if (method != null)
                _log?.Invoke("[PIXCUT] olay: " + method + " " + Truncate(obj.GetRawText()));
            // Every non-error object, with or without a method, is passed to subscribers.
            EventReceived?.Invoke(obj);
        }

        /// <summary>Birden fazla ozellik tek istekte okunur: result[i] <-> names[i].</summary>
        public IReadOnlyDictionary<string, JsonElement?> GetProps(params string[] names)
        {
            // Sends the names as a JSON array; the reply's result array is expected in the same
            // order.
            var reply = Request("get-prop", new JsonArray(names.Select(n => (JsonNode)JsonValue.Create(n)!).ToArray()));
            var result = new Dictionary<string, JsonElement?>();
            JsonElement? res = reply.TryGetProperty("result", out var r) ? r : null;
            for (int i = 0; i < names.Length; i++)
            {
                JsonElement? value = null;
                // A missing result, a non-array result or a shorter array leaves the value null
                // for that name.
                if (res.HasValue && res.Value.ValueKind == JsonValueKind.Array && i < res.Value.GetArrayLength())
                {
                    var item = res.Value[i];
                    // An item shaped like {"model": "X"} is unwrapped to "X"; any other item is
                    // used as it is.
                    value = item.ValueKind == JsonValueKind.Object && item.TryGetProperty(names[i], out var unwrapped)
                        ? unwrapped : item;
                }
                result[names[i]] = value;
            }
            return result;
        }

        public PixCutStatus GetStatus()
        {
            // Missing or non-numeric states become 0 through ToInt.
            var props = GetProps("printer-state", "printer-sub-state", "printer-state-alerts");
            var alerts = props["printer-state-alerts"];
            return new PixCutStatus(
                ToInt(props["printer-state"]), ToInt(props["printer-sub-state"]),
                PixCutAlerts.ParseCodes(alerts), alerts?.ToString() ?? "");
        }

        public PixCutDeviceInfo Identify()
        {
            var props = GetProps("model", "sku", "firmware-revision", "hardware-revision", "serial-number", "media-size");
            // A media size of 0 or below, including one that is missing or unreadable, is reported
            // as null.
            int media = ToInt(props["media-size"]);
            return new PixCutDeviceInfo(
                ToStr(props["model"]), ToStr(props["sku"]), ToStr(props["firmware-revision"]),
                ToStr(props["hardware-revision"]), ToStr(props["serial-number"]),
                media > 0 ? media : null);
        }

        /// <summary>media-size/media-type/big-data icin ham JSON yaniti.
        /// <see cref="GetStatus"/>un verdigi alert kodu bu ayrintiyi sunmaz.</summary>
        public string DescribeMediaRaw()
        {
            // Any failure other than cancellation, including a timeout or a device error event, is
            // turned into a readable text instead of an exception.
            try
            {
                var r = Request("get-prop", new JsonArray("media-size", "media-type", "big-data"));
                return r.GetRawText();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                return $"(okunamadi: {ex.GetType().Name}: {ex.Message})";
            }
        }

        /// <summary>Is durumunu okur. Sonuc dizi ise ilk eleman alinir; "info" altinda
        /// bir nesne varsa o dondurulur.</summary>
        public JsonElement? GetJobInfo(int jobId)
        {
            var reply = Request("get-job-info", new JsonObject { ["job-id"] = jobId });
            if (!reply.TryGetProperty("result", out var res)) return null;
            // An empty result array yields a default element whose kind is Undefined, so the
            // method returns null.
            var info = res.ValueKind == JsonValueKind.Array
                ? (res.GetArrayLength() > 0 ? res[0] : default)
                : res;
            // A nested "info" object takes precedence over the outer object.
            if (info.ValueKind == JsonValueKind.Object && info.TryGetProperty("info", out var inner)
                && inner.ValueKind == JsonValueKind.Object)
                info = inner;
            return info.ValueKind == JsonValueKind.Object ? info : null;
        }

        /// <summary>Calisan is kimlikleri.</summary>
        public IReadOnlyList<int> GetActiveJobIds()
        {
            var reply = Request("get-job-id-list", new JsonObject());
            // A reply without a result yields an empty list rather than an error.
            if (!reply.TryGetProperty("result", out var res)) return Array.Empty<int>();
            return ExtractJobIds(res);
        }

        /// <summary>Calisan isi yazicidan siler.</summary>
        public void CancelJob(int jobId) =>
            Request("cancel-job", new JsonObject { ["job-id"] = jobId });

        /// <summary>Otomatik kapanma suresini ayarlar (saniye).</summary>
        public bool SetAutoOffInterval(int seconds)
        {
            var reply = Request("set-prop", new JsonObject { ["auto-off-interval"] = seconds });
            // True when the result holds no error code or code 0, and also when the reply has no
            // result at all.
            int? code = reply.TryGetProperty("result", out var res) ? FindErrorCode(res) : null;
            return code is null or 0;
        }

        /// <summary>combo-job: JPEG baski isi (document-format 9) ve PLT kesim isi
        /// (document-format 18) tek istekte gonderilir; ilk is kimligi dondurulur.</summary>
        public int CreateComboJob(int jpegLength, int pltLength, int copies = 1, int mediaSize = 5013,
            int mediaType = 2030)
        {
            // One random stem names both documents, so the print file and the cut file share a
            // base name.
            string stem = Guid.NewGuid().ToString("N");
            var @params = new JsonObject
            {
                ["uuid"] = "f45d69a1da22727c26aa863ea657de8b32a501f2", ["job-url"] = "", ["print-quality"] = 4,
                ["copies"] = copies, ["document-name"] = stem + ".jpg", ["file-size"] = jpegLength,
                ["document-format"] = 9, ["hash-method"] = 1, ["hash-value"] = "26b8714aea78792854637621ad5cf1c4ed31ad1f",
                ["media-size"] = mediaSize, ["media-type"] = mediaType, ["user-account"] = "12345678",
                ["job-type"] = 600, ["channel"] = 14864, ["timeout"] = 180,
            };
            // The print-job entry comes first and the cut-job entry second in the combo request.
            var list = new JsonArray
            {
                new JsonObject { ["method"] = "print-job", ["params"] = @params },
                new JsonObject { ["method"] = "cut-job", ["params"] = new JsonObject
                { ["file-size"] = pltLength, ["document-format"] = 18, ["document-name"] = stem + ".plt",
                  ["job-url"] = "", ["hash-method"] = 1, ["hash-value"] = "26b8714aea78792854637621ad5cf1c4ed31ad1f",
                  ["timeout"] = 100 } },
            };
            var reply = Request("combo-job", list);
            JsonElement? res = reply.TryGetProperty("result", out var r) ? r : null;
            // The returned id is the first positive id found in walk order by ExtractJobIds.
            var ids = res.HasValue ? ExtractJobIds(res.Value) : Array.Empty<int>();
            int? code = res.HasValue ? FindErrorCode(res.Value) : null;
            // Without any job id the call fails, with the device's error text when a code is
            // present and with the raw reply otherwise.
            if (ids.Count == 0)
            {
                if (code.HasValue)
                    throw new PixCutDeviceException($"printer rejected the job (error-code {code}: {PixCutAlerts.Describe(code.Value).Description})", code);
                throw new PixCutDeviceException("no job id in combo-job reply: " + reply.GetRawText(), null);
            }
            return ids[0];
        }

        /// <summary>Veriyi dilimler. Her dilim icin yazicidan OK veya ER bekler. Yazma kilidi
        /// tutulur: ayni portta bile gondericiler sirayla ilerlesin, dilimler karismasin.</summary>
        public async Task UploadAsync(byte[] payload, int jobId, Action<double>? progress,
            Func<TimeSpan, CancellationToken, Task> delay, CancellationToken ct)
        {
            // Waiting for the lock honours cancellation; the finally block releases it only after
            // it was acquired.
            await _dataLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var chunks = PixCutFraming.EncodeDataChunks(payload, jobId, 4075).ToList();
                var buffer = new byte[4096];
                // Collects JSON objects that arrive on the data channel during this upload;
                // partial objects carry over to later reads.
                var events = new PixCutJsonStream();
                for (int i = 0; i < chunks.Count; i++)
                {
                    // Cancellation is checked before each chunk is written, not while a chunk is
                    // waiting for its acknowledgement.
                    ct.ThrowIfCancellationRequested();
                    _transport.Write(PixCutChannel.Data, chunks[i], 0, chunks[i].Length,
                        (int)_timings.AckTimeout.TotalMilliseconds);
                    // Text collected for this chunk only, so an OK from an earlier chunk cannot
                    // satisfy the next one.
                    var pending = new StringBuilder();
                    var deadline = DateTime.UtcNow + _timings.AckTimeout;
                    Match match = Match.Empty;
                    // The whole collected text is matched again after each read, so a token split
                    // across two reads is still found.
                    while (!(match = AckRegex.Match(pending.ToString())).Success)
                    {
                        if (DateTime.UtcNow > deadline)
                            throw new PixCutTimeoutException($"no acknowledgement for chunk {i + 1}/{chunks.Count}");
                        int wait = Math.Max(50, (int)(deadline - DateTime.UtcNow).TotalMilliseconds);
                        int read = _transport.Read(PixCutChannel.Data, buffer, 0, buffer.Length,
                            Math.Min(wait, 1000));
                        if (read <= 0) continue;
                        // Onay ile ayni okumada gelen JSON olaylari kaybolmasin —
                        // kontrol olaylariyla ayni teslimden gecer.
                        events.Append(buffer, 0, read);
                        // An error event among these objects throws and ends the upload.
                        foreach (var obj in events.TakeObjects())
                            HandleUnsolicited(obj);
                        // Latin-1 maps every byte to one character, so the token search works even
                        // when binary bytes arrive with it.
                        pending.Append(Encoding.Latin1.GetString(buffer, 0, read));
                    }
                    // Group 1 holds the matched token; ER ends the upload with the text received
                    // so far.
                    if (match.Groups[1].Value == "ER")
                        throw new PixCutDeviceException($"printer refused chunk {i + 1}/{chunks.Count}: {pending.ToString().Trim()}", null);
                    // Progress is the share of acknowledged chunks, e.g. with 4 chunks it reports
                    // 0.25, 0.5, 0.75 and 1.
                    progress?.Invoke((double)(i + 1) / chunks.Count);
                    // The pause only happens between chunks, never after the last one, and goes
                    // through the injected delay so it can be cancelled.
                    if (i < chunks.Count - 1 && _timings.ChunkDelay > TimeSpan.Zero)
                        await delay(_timings.ChunkDelay, ct).ConfigureAwait(false);
                }
            }
            finally { _dataLock.Release(); }
        }

        /// <summary>Her iki portu da bosaltir (oturum sonu).</summary>
        public void DrainAll()
        {
            // The control stream's partial buffer is dropped along with the bytes still waiting on
            // both channels.
            _controlStream.Clear();
            _transport.DrainInput(PixCutChannel.Control, 300);
            _transport.DrainInput(PixCutChannel.Data, 300);
        }

        /// <summary>
        /// Accepts a number that fits in Int32 or an invariant-culture integer string; anything
        /// else, including 3.5 and null, gives 0.
        /// </summary>
        internal static int ToInt(JsonElement? e) => e is { ValueKind: JsonValueKind.Number } v
            && v.TryGetInt32(out int n) ? n
            : e is { ValueKind: JsonValueKind.String } s && int.TryParse(
                s.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int m) ? m : 0;

        /// <summary>
        /// Returns 0 when the element is not an object or lacks the property.
        /// </summary>
        internal static int ToInt(JsonElement obj, string property) =>
            obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(property, out var v) ? ToInt(v) : 0;

        /// <summary>
        /// Numbers keep their raw JSON text, e.g. 12 becomes "12"; other kinds give null.
        /// </summary>
        private static string? ToStr(JsonElement? e) => e switch
        {
            { ValueKind: JsonValueKind.String } v => v.GetString(),
            { ValueKind: JsonValueKind.Number } v => v.GetRawText(),
            _ => null,
        };

        /// <summary>
        /// Walks the value recursively and collects positive ids without duplicates, keeping
        /// first-seen order.
        /// </summary>
        internal static IReadOnlyList<int> ExtractJobIds(JsonElement value)
        {
            var ids = new List<int>();
            void Walk(JsonElement v)
            {
                switch (v.ValueKind)
                {
                    case JsonValueKind.Number:
                        if (v.TryGetInt32(out int n) && n > 0 && !ids.Contains(n)) ids.Add(n);
                        break;
                    case JsonValueKind.String:
                        // Strings may hold several ids, e.g. "12;7, 12" gives 12 and 7.
                        foreach (string part in (v.GetString() ?? "").Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                            if (int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out var p) && p > 0 && !ids.Contains(p)) ids.Add(p);
                        break;
                    case JsonValueKind.Array:
                        foreach (var item in v.EnumerateArray()) Walk(item);
                        break;
                    case JsonValueKind.Object:
                        // Only these keys are followed inside objects; ids under any other key are
                        // ignored.
                        foreach (var key in new[] { "job-id-list", "job_id_list", "job-id", "job_id", "result" })
                            if (v.TryGetProperty(key, out var inner)) Walk(inner);
                        break;
                }
            }
            Walk(value);
            return ids;
        }

        internal static int? FindErrorCode(JsonElement value)
        {
            // Depth-first search in document order, returning the first error-code found.
            switch (value.ValueKind)
            {
                case JsonValueKind.Object:
                    foreach (var prop in value.EnumerateObject())
                    {
                        // Hata kodu yalniz error-code/error_code alanindan, sayi ya da metin
                        // olarak okunur; yoksa ic ice degerlerde aranir.
                        if (prop.Name is "error-code" or "error_code" &&
                            ToInt(prop.Value) is int direct && prop.Value.ValueKind is JsonValueKind.Number or JsonValueKind.String)
                            return direct;
                        // When a property is not an error code, its value is searched before the
                        // next property is looked at.
                        if (FindErrorCode(prop.Value) is int nested) return nested;
                    }
                    break;
                case JsonValueKind.Array:
                    foreach (var item in value.EnumerateArray())
                        if (FindErrorCode(item) is int found) return found;
                    break;
            }
            return null;
        }

        /// <summary>
        /// Word boundaries make OK or ER count only as a whole token, so "ERROR" does not match.
        /// </summary>
        private static readonly Regex AckRegex = new("\\b(OK|ER)\\b", RegexOptions.CultureInvariant);
    }
}
