using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using GalriVio.Client.PrintLibrary.Interfaces;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>One scripted printer state reported by the simulator.</summary>
public sealed record PixCutSimulatorStep(
   string PrinterState,
   string SubState,
   string Alerts = "::0",
   int? JobState = null,
   int JobSubState = 0,
   int CutContours = 0,
   int CuttingProgress = 0,
   int TransferStatus = 0);

/// <summary>In-process simulator of the PixCut USB protocol. Replies are queued and read back
/// separately from the write, as on a real device. Optional quirks:
///   NoisyReplies       — an unsolicited event is queued ahead of every answer and every answer
///                        is split in two parts;
///   RejectComboWithErrorCode — the combo-job is answered with that error code;
///   RejectChunkNumber  — the given data chunk is rejected;
///   ActiveJobIdOverride + SilentJobInfoCount — the device's active job id differs from the
///                        assigned one, and the first get-job-info polls get no reply.
/// Chunks are split into the plt document then the jpeg.</summary>
public sealed class PixCutSimulatorDevice : IPixCutTransport
{
   readonly object _gate = new();
   readonly BlockingCollection<byte[]> _controlOut = new();
   readonly BlockingCollection<byte[]> _dataOut = new();
   bool _uploadStarted;
   bool _uploadDone;
   bool _pollingStarted;
   int _chunkNumber;
   long _currentDocRemaining;
   int _stepIndex = -1;
   string _currentDoc = "";
   int _silentJobInfoLeft = -1;

   public PixCutSimulatorStep InitialStep { get; set; }
      = new("20", "2000", "::0");

   /// <summary>Script advances once per printer-state poll after upload finishes; holds the last
   /// entry at the end.</summary>
   public List<PixCutSimulatorStep> Steps { get; } = [];

   public int AssignedJobId { get; set; } = 19;
   public int LoadedMediaSize { get; set; } = 5013;

   public PixCutSimulatorStep? UploadStep { get; set; }

   public List<string> Methods { get; } = [];

   /// <summary>Chunks per document, in order: the plt then the jpeg.</summary>
   public List<(string Document, int Bytes)> Uploads { get; } = [];
   public List<int> JobIdsInChunks { get; } = [];
   public int ComboJpegSize { get; private set; }
   public int ComboPltSize { get; private set; }

   /// <summary>The combo-job's media-size/media-type. Null = the combo carried none. Recorded
   /// even on a rejected combo-job, since the request is what the device saw.</summary>
   public int? ComboMediaSize { get; private set; }
   public int? ComboMediaType { get; private set; }
   public int? RejectComboWithErrorCode { get; set; }
   public int? RejectChunkNumber { get; set; }
   public int? ErrorEventAfterChunk { get; set; }
   /// <summary>Queue an unsolicited event ahead of every answer and split the answer in two.</summary>
   public bool NoisyReplies { get; set; }
   /// <summary>The first N get-job-info polls get no reply.</summary>
   public int SilentJobInfoCount { get; set; }
   /// <summary>The device's active job id, when it differs from AssignedJobId: job-id-list
   /// reports it, and get-job-info answers only polls for it.</summary>
   public int? ActiveJobIdOverride { get; set; }

   public bool Cancelled { get; private set; }

   /// <summary>Status round-trips answered while a payload is still being uploaded.</summary>
   public int StatusQueriesDuringUpload { get; private set; }

   public string DeviceId => "pixcut-usb://FAKE0001";
   public bool IsOpen { get; private set; } = true;

   /// <summary>
   /// During an upload with UploadStep set, that step wins. Before the first post-upload
   /// printer-state poll, _stepIndex is -1, so InitialStep is reported. After that, the index is
   /// clamped, so the last script entry repeats.
   /// </summary>
   PixCutSimulatorStep Current =>
      UploadStep is not null && _uploadStarted && !_uploadDone
         ? UploadStep
         : _stepIndex >= 0 && Steps.Count != 0
            ? Steps[Math.Min(_stepIndex, Steps.Count - 1)]
            : InitialStep;

   public void Write(PixCutChannel channel, byte[] data, int offset, int count, int timeoutMs)
   {
      if (!IsOpen) throw new IOException("device disconnected");
      // Copied so the caller may reuse its buffer after Write returns.
      byte[] packet = data.AsSpan(offset, count).ToArray();
      lock (_gate)
      {
         if (channel == PixCutChannel.Control) HandleControl(packet);
         else HandleData(packet);
      }
   }

   public int Read(PixCutChannel channel, byte[] buffer, int offset, int count, int timeoutMs)
   {
      if (!IsOpen) throw new IOException("device disconnected");
      var queue = channel == PixCutChannel.Control ? _controlOut : _dataOut;
      // A timeout returns 0 bytes instead of throwing.
      if (!queue.TryTake(out var reply, timeoutMs)) return 0;
      // A reply longer than count is truncated, and the rest of it is dropped rather than
      // requeued.
      int n = Math.Min(count, reply.Length);
      Buffer.BlockCopy(reply, 0, buffer, offset, n);
      return n;
   }

   public int DrainInput(PixCutChannel channel, int quietMs = 300)
   {
      var queue = channel == PixCutChannel.Control ? _controlOut : _dataOut;
      int n = 0;
      while (queue.TryTake(out var chunk)) n += chunk.Length;   // fake: flow is deterministic
      return n;
   }

   public void Disconnect() => IsOpen = false;
   public void Dispose() => IsOpen = false;

   // --- Control channel ---

   void HandleControl(byte[] packet)
   {
      string text = Encoding.UTF8.GetString(packet);
      if (!text.StartsWith("cmd json\n", StringComparison.Ordinal))
         throw new InvalidOperationException($"bad control frame: {text}");
      var obj = JsonNode.Parse(text["cmd json\n".Length..])!.AsObject();
      int id = obj["id"]!.GetValue<int>();
      string method = obj["method"]!.GetValue<string>();
      Methods.Add(method);
      var p = obj["params"];
      JsonNode? result;
      switch (method)
      {
         case "get-prop":
            if (_uploadStarted && !_uploadDone) StatusQueriesDuringUpload++;
            var names = p!.AsArray().Select(n => n!.GetValue<string>()).ToList();
            // The script advances once per printer-state poll after the upload finished.
            if (names.Contains("printer-state") && _uploadDone && _pollingStarted) _stepIndex++;
            result = new JsonArray(names.Select(PropValue).ToArray());
            break;
         case "combo-job":
            var tasks = p!.AsArray();
            // The first task is the jpeg and the second the plt, and media values come only from
            // the first task.
            ComboJpegSize = tasks[0]!["params"]!["file-size"]!.GetValue<int>();
            ComboPltSize = tasks[1]!["params"]!["file-size"]!.GetValue<int>();
            ComboMediaSize = tasks[0]!["params"]!["media-size"]?.GetValue<int>();
            ComboMediaType = tasks[0]!["params"]!["media-type"]?.GetValue<int>();
            // A rejection is an array holding error-code, in place of the job_id object.
            result = RejectComboWithErrorCode is int rejectedCode
               ? new JsonArray { new JsonObject { ["error-code"] = rejectedCode } }
               : new JsonObject { ["job_id"] = AssignedJobId };
            break;
         case "get-job-info":
            _pollingStarted = true;
            int asked = p!["job-id"]!.GetValue<int>();
            // -1 marks "not yet loaded": SilentJobInfoCount is read once, on the first
            // get-job-info, and later changes to it are ignored.
            if (_silentJobInfoLeft < 0) _silentJobInfoLeft = SilentJobInfoCount;
            // Silent polls count down whatever job id was asked. Once they run out, polls for an
            // id other than ActiveJobIdOverride still get no reply. Both paths return before
            // Enqueue, so Methods records the call but nothing is queued.
            if (_silentJobInfoLeft > 0 || ActiveJobIdOverride is int active && asked != active)
            {
               if (_silentJobInfoLeft > 0) _silentJobInfoLeft--;
               return;   // no reply at all
            }
            var step = Current;
            // A step without JobState answers with an empty array, not an error.
            result = step.JobState is int s ? new JsonArray(new JsonObject{
               ["job-id"] = asked, ["job-state"] = s,
               ["job-sub-state"] = step.JobSubState, ["job-state-reason"] = 0,
               ["cut-contours"] = step.CutContours, ["cutting-progress"] = step.CuttingProgress,
               ["transfer-status"] = step.TransferStatus, ["media-size"] = 5013,
               ["user-account"] = "12345678", ["channel"] = -1 }) : new JsonArray();
            break;
         case "get-job-id-list":
            // The list is reported as a single string, not a JSON array.
            result = new JsonObject { ["job-id-list"] = $"{ActiveJobIdOverride ?? AssignedJobId}" };
            break;
         case "cancel-job":
            Cancelled = true;
            result = new JsonArray { "OK" };
            break;
         case "set-prop":
            result = new JsonObject { ["error-code"] = 0 };
            break;
         default:
            result = new JsonObject();
            break;
      }
      var replyObj = new JsonObject { ["id"] = id, ["result"] = result };
      Enqueue(_controlOut, replyObj.ToJsonString());
   }

   JsonNode PropValue(string name) => name switch
   {
      "printer-state" => JsonValue.Create(Current.PrinterState),
      "printer-sub-state" => JsonValue.Create(Current.SubState),
      "printer-state-alerts" => JsonValue.Create(Current.Alerts),
      "media-size" => new JsonObject { ["media-size"] = LoadedMediaSize },
      "model" => "DHP700",
      "sku" => "PR001",
      "firmware-revision" => "1.0.15_0054",
      "hardware-revision" => "x05",
      "serial-number" => "FAKE0001",
      _ => new JsonObject(),
   };

   void Enqueue(BlockingCollection<byte[]> queue, string json)
   {
      if (!NoisyReplies) { queue.Add(Encoding.UTF8.GetBytes(json)); return; }
      // An unsolicited event the reader must skip, then the reply split across two reads
      var noise = Encoding.UTF8.GetBytes("{\"method\":\"event.status-change\",\"params\":{\"x\":1}}\0\r\n");
      var bytes = Encoding.UTF8.GetBytes(json + "\0\r\n");
      // Example: a 41-byte framed reply splits into 20 and 21 bytes. Only noisy replies carry the
      // "\0\r\n" terminator.
      int split = bytes.Length / 2;
      queue.Add(noise);
      queue.Add(bytes.AsSpan(0, split).ToArray());
      queue.Add(bytes.AsSpan(split).ToArray());
   }

   // --- Data channel ---

   void HandleData(byte[] packet)
   {
      _uploadStarted = true;
      int lf = Array.IndexOf(packet, (byte)'\n');
      string line = Encoding.ASCII.GetString(packet, 0, lf);
      if (!line.StartsWith("cmd data EXTLEN=", StringComparison.Ordinal))
         throw new InvalidOperationException($"bad data frame: {line}");
      int extLen = int.Parse(line["cmd data EXTLEN=".Length..]);
      // BitConverter reads the job id in the machine's byte order.
      int jobId = BitConverter.ToInt32(packet, lf + 1);
      JobIdsInChunks.Add(jobId);
      // EXTLEN covers the 4-byte job id plus the body. Example: header "cmd data EXTLEN=1004\n"
      // (21 bytes) with 1004 more bytes gives carried = 1025 - 21 - 4 = 1000 = 1004 - 4.
      int carried = packet.Length - lf - 1 - 4;
      if (carried != extLen - 4) throw new InvalidOperationException($"EXTLEN {extLen} but body {carried}");
      // Document boundaries come from the combo-job sizes, so combo-job must be sent before any
      // data. A chunk that overruns the plt counts wholly toward the plt, and the next chunk
      // starts the jpeg.
      if (_currentDocRemaining <= 0)   // plt first, jpeg second
      {
         bool first = Uploads.Count == 0;
         _currentDoc = first ? "plt" : "jpg";
         _currentDocRemaining = first ? ComboPltSize : ComboJpegSize;
         Uploads.Add((_currentDoc, 0));
      }
      _currentDocRemaining -= carried;
      var last = Uploads[^1];
      Uploads[^1] = (last.Document, last.Bytes + carried);
      _chunkNumber++;

      // _chunkNumber was already incremented, so RejectChunkNumber and ErrorEventAfterChunk are
      // 1-based.
      string reply = RejectChunkNumber is int rejected && _chunkNumber == rejected
         ? $"cmd data EXTLEN={extLen} ER unsupported cmd"
         : $"cmd data EXTLEN={extLen} OK";
      _dataOut.Add(Encoding.ASCII.GetBytes(reply));
      // The error event is queued after that chunk's reply, so the reader sees the reply first.
      if (ErrorEventAfterChunk is int afterN && _chunkNumber == afterN)
         _dataOut.Add(Encoding.UTF8.GetBytes(
            "{\"method\":\"event.rpt_err\",\"params\":{\"error-code\":8303}}"));
      // Done only once both documents are fully counted. Script steps still wait for get-job-info
      // polling to start.
      if (Uploads.Count == 2 && _currentDocRemaining <= 0) _uploadDone = true;
   }
}

/// <summary>Returns a simulator transport so the driver can run end to end without hardware.</summary>
public sealed class PixCutSimulatorProvider : IPixCutDeviceProvider
{
   public const string DeviceId = "pixcut-usb://SIMULATOR";

   public IReadOnlyList<PixCutDeviceDescriptor> Enumerate() =>
      [new PixCutDeviceDescriptor(DeviceId, "Liene PixCut S1 (simulator)", Transport: "simulator")];

   public int LoadedMediaSize { get; set; } = 5013;

   public PixCutSimulatorDevice? LastDevice { get; private set; }

   public IPixCutTransport Open(string deviceId)
   {
      // The provider's LoadedMediaSize must be set before Open, and every Open returns a fresh
      // device with its own script.
      var device = new PixCutSimulatorDevice { LoadedMediaSize = LoadedMediaSize };
      LastDevice = device;
      // Because the last entry repeats, polling ends on the final step of this script.
      foreach (var generation in new[] { "3002", "3018", "3019", "3020", "3021", "3028" })
         device.Steps.Add(new PixCutSimulatorStep("40", generation, "::0", 3, 3005));
      device.Steps.Add(new PixCutSimulatorStep("40", "3030", "::0", 3, 3005, 3, 1));
      device.Steps.Add(new PixCutSimulatorStep("40", "3030", "::0", 3, 3005, 3, 3));
      device.Steps.Add(new PixCutSimulatorStep("40", "3031", "::0", 3, 3005, 3, 3));
      device.Steps.Add(new PixCutSimulatorStep("20", "2000", "::0", 9, 9000, 3, 3));
      return device;
   }
}
