using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Services;

/// <summary>
/// Robotta oynatilan hareket ile ekrandaki onizlemeyi baglar: Update ile gelen hareket
/// tablosu burada tutulur, artan Version onizlemenin yeniden olusturulmasini tetikler.
/// </summary>
public sealed class GlambotPreviewState
{
    public RobotMovementTable? Table { get; private set; }
    // Onizlemenin gosterdigi hareket; Select ile (ornek secimi) degisebilir.
    public string? MovementId { get; private set; }
    public int Version { get; private set; }

    public event EventHandler? Changed;

    public void Update(RobotMovementTable? table, string? movementId = null)
    {
        Table = table;
        // A null id keeps the current selection.
        if (movementId != null)
            MovementId = movementId;
        // Bumped even when the table is the same, so listeners always rebuild after Update.
        Version++;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Kaydedilmis bir hareketi yeniden olusturmadan onizlemede gosterir.</summary>
    public void Select(string movementId)
    {
        // Re-selecting the movement already shown raises no event and leaves Version unchanged.
        if (MovementId == movementId) return;
        MovementId = movementId;
        Version++;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
