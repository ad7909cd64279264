using GalriVio.Client.FileManagementLibrary.Models.Entities;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Services
{
    /// <summary>
    /// Katman onizleme islerini calistirmak icin yardimcilar: medyanin cloud'a aktarilmasini beklemek
    /// ve callback tabanli islemleri Task'e cevirmek.
    /// </summary>
    public static class LayerPreviewRunner
    {
        /// <summary>
        /// Medyanin cloud id'si olusana kadar bekler. Dinleyici eklendikten sonra durum yeniden kontrol edilir,
        /// boylece kayit sirasinda gelen senkron kacirilmaz.
        /// </summary>
        public static Task WhenCloudReadyAsync(MediaLocalEntity media, CancellationToken cancellationToken = default)
        {
            if (media.IsCloudObjectExist)
                return Task.CompletedTask;

            // Continuations run asynchronously, so awaiting code does not run inside the event
            // raiser.
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            media.SyncCompleted += OnSyncCompleted;

            // Checking again after subscribing catches a sync that finished between the first
            // check and the subscription.
            if (media.IsCloudObjectExist)
            {
                media.SyncCompleted -= OnSyncCompleted;
                tcs.TrySetResult();
            }

            // If the token is already cancelled, Register runs the callback at once. After
            // completion, a later cancel is a no-op because TrySetCanceled fails.
            if (cancellationToken.CanBeCanceled)
                cancellationToken.Register(() =>
                {
                    media.SyncCompleted -= OnSyncCompleted;
                    tcs.TrySetCanceled(cancellationToken);
                });

            return tcs.Task;

            void OnSyncCompleted(object sender, EventArgs e)
            {
                media.SyncCompleted -= OnSyncCompleted;
                tcs.TrySetResult();
            }
        }

        /// <summary>Callback tabanli bir islemi, callback'in verdigi sonucla tamamlanan bir Task'e cevirir.</summary>
        public static Task<TResult> RunAsync<TResult>(Action<Action<TResult>> start, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);

            if (cancellationToken.CanBeCanceled)
                cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));

            try
            {
                // Only the first result counts and later callbacks are ignored. If the callback is
                // never called and there is no token, the task never completes.
                start(r => tcs.TrySetResult(r));
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }
    }
}
