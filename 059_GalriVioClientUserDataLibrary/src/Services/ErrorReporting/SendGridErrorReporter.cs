using GalriVio.Client.UserDataLibrary.Interfaces.ErrorReporting;
using GalriVio.Client.UserDataLibrary.Models.Entities;
using SendGrid;
using SendGrid.Helpers.Mail;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalriVio.Client.UserDataLibrary.Services.ErrorReporting
{
    /// <summary>
    /// Settings for the mail reporter; a blank SendGridApiKey turns sending off, and
    /// EnvironmentName is used only when an entity's Environment is blank.
    /// </summary>
    public class ErrorReportingOptions
    {
        public string SendGridApiKey { get; set; } = string.Empty;
        public string TemplateId { get; set; } = string.Empty;
        public string FromEmail { get; set; } = string.Empty;
        public string FromName { get; set; } = "GalriVio";
        public string ToEmail { get; set; } = "development@mailhost.example";
        public string ToName { get; set; } = "Development Team";
        public string EnvironmentName { get; set; } = "Dev";
        public string ApplicationName { get; set; } = "IosApp";
    }

    /// <summary>
    /// Sends crash entries as one SendGrid template email built from the subject, body and text
    /// that BuildPayload produces. Both overloads catch every exception, so reporting never throws
    /// into the caller, and both return early without sending when the API key is blank. The
    /// single-entry overload mails one entity; the list overload merges many into one message. Each
    /// message goes to two recipients: the configured ToEmail and a second fixed address.
    /// </summary>
    public class SendGridErrorReporter : IErrorReporter
    {
        private readonly ErrorReportingOptions _options;

        public SendGridErrorReporter(ErrorReportingOptions options)
        {
            // A null options object is rejected here, because every later send reads the key,
            // addresses and template id from it.
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public async Task ReportExceptionAsync(AppCrashLogLocalEntity exceptionEntity)
        {
            try
            {
                // The payload is built before the key check, so a disabled reporter still formats
                // the entry; any exception from that is swallowed by the catch below.
                var (subject, body, text) = BuildPayload(exceptionEntity);

                // Skip if disabled
                if (string.IsNullOrWhiteSpace(_options.SendGridApiKey))
                    return;

                var client = new SendGridClient(_options.SendGridApiKey);
                var from = new EmailAddress(_options.FromEmail, _options.FromName);
                var to = new List<EmailAddress> { new EmailAddress(_options.ToEmail, _options.ToName), new EmailAddress("error@mailhost.example", "Developers") };
                // The anonymous object becomes the template's dynamic data, so the template must
                // use the field names subject, body and text.
                var msg = MailHelper.CreateSingleTemplateEmailToMultipleRecipients(from, to, _options.TemplateId, new
                {
                    subject = subject,
                    body = body,
                    text = text
                });

                await client.SendEmailAsync(msg).ConfigureAwait(false);
            }
            catch
            {
                // Don't throw if mail reporting fails
            }
        }

        public async Task ReportExceptionAsync(List<AppCrashLogLocalEntity> exceptionEntities)
        {
            try
            {
                var subject = string.Empty;
                var body = string.Empty;
                var text = string.Empty;
                // Tracks whether the chosen subject came from an entry whose Source is
                // "FirstChance Trap", so a later entry from another source can replace it.
                bool subjectIsFallback = true; // true when no non-fallback entry has been seen yet

                foreach (var exceptionEntity in exceptionEntities)
                {
                    var (entitySubject, entityBody, entityText) = BuildPayload(exceptionEntity);

                    // Prefer the first non-fallback entry's subject; only use a
                    // fallback-derived subject if every entry is a FirstChance Trap.
                    bool isFallback = string.Equals(exceptionEntity.Source, "FirstChance Trap", StringComparison.Ordinal);
                    // The first check is true only on the first pass, because BuildPayload always
                    // returns a subject beginning with "[". Trace: sources [FirstChance Trap, UI,
                    // Net] take the trap subject first, replace it with the UI subject on the
                    // second pass, and keep that subject on the third.
                    if (string.IsNullOrWhiteSpace(subject) || (subjectIsFallback && !isFallback))
                    {
                        subject = entitySubject;
                        subjectIsFallback = isFallback;
                    }

                    // Bodies and stack texts are joined in list order with no separator beyond
                    // each part's own trailing newline.
                    body += entityBody;
                    text += entityText;
                }

                if (exceptionEntities.Count > 1)
                {
                    // For example, three entries give "<chosen subject> (+2 more)"; a single entry
                    // keeps its subject unchanged.
                    subject += $" (+{exceptionEntities.Count - 1} more)";
                }

                // An empty list still reaches this point with empty content, so mail is sent
                // whenever a key is set; the crash handler only calls this overload with a
                // non-empty list.
                if (string.IsNullOrWhiteSpace(_options.SendGridApiKey))
                    return;

                var client = new SendGridClient(_options.SendGridApiKey);
                var from = new EmailAddress(_options.FromEmail, _options.FromName);
                var to = new List<EmailAddress> { new EmailAddress(_options.ToEmail, _options.ToName), new EmailAddress("error@mailhost.example", "Developers") };
                var msg = MailHelper.CreateSingleTemplateEmailToMultipleRecipients(from, to, _options.TemplateId, new
                {
                    subject = subject,
                    body = body,
                    text = text
                });

                await client.SendEmailAsync(msg).ConfigureAwait(false);
            }
            catch
            {
                // Ignored
            }
        }

        /// <summary>
        /// Turns one entity into the mail parts: a one-line subject, a labelled multi-line body,
        /// and a text block that holds the stack trace.
        /// </summary>
        private (string Subject, string Body, string Text) BuildPayload(AppCrashLogLocalEntity exceptionEntity)
        {
            var platform = exceptionEntity.Platform.ToString();
            var osVersion = exceptionEntity.OsVersion;
            var deviceModel = exceptionEntity.DeviceModel;
            var manufacturer = exceptionEntity.Manufacturer;
            var appVersion = exceptionEntity.AppVersion;
            var applicationName = _options.ApplicationName;
            // A blank Environment on the entity falls back to the configured EnvironmentName, and
            // a blank Source or ExceptionType gets a placeholder, so the subject never shows empty
            // brackets.
            var environmentName = string.IsNullOrWhiteSpace(exceptionEntity.Environment)
                ? _options.EnvironmentName
                : exceptionEntity.Environment;
            var source = string.IsNullOrWhiteSpace(exceptionEntity.Source) ? "Unknown" : exceptionEntity.Source;
            var exceptionType = string.IsNullOrWhiteSpace(exceptionEntity.ExceptionType) ? "Unknown Error" : exceptionEntity.ExceptionType;
            var rawMessage = exceptionEntity.ErrorMessage ?? string.Empty;
            // Only the subject is shortened; for example, a 200-character message shows its first
            // 120 characters plus "...", while the body below keeps the full text.
            var truncatedMessage = rawMessage.Length > 120 ? rawMessage.Substring(0, 120) + "..." : rawMessage;

            var subject = $"[{source}] {exceptionType}: {truncatedMessage}";
            
            var bodyBuilder = new System.Text.StringBuilder();
            bodyBuilder.AppendLine($"Application : {applicationName}");
            bodyBuilder.AppendLine($"Environment : {environmentName}");
            bodyBuilder.AppendLine($"Version     : {appVersion}");
            bodyBuilder.AppendLine($"Platform    : {platform}");
            bodyBuilder.AppendLine($"OS Version  : {osVersion}");
            bodyBuilder.AppendLine($"Device      : {manufacturer} {deviceModel}");
            bodyBuilder.AppendLine($"Source      : {source}");
            bodyBuilder.AppendLine($"Exception   : {exceptionType}");
            bodyBuilder.AppendLine($"Message     : {rawMessage}");
            // The inner exception lines are added only when there is an inner message, so the
            // crash handler's "Unknown Error" inner type never shows on its own.
            if (!string.IsNullOrWhiteSpace(exceptionEntity.InnerExceptionMessage))
            {
                bodyBuilder.AppendLine($"InnerException : {exceptionEntity.InnerExceptionType}");
                bodyBuilder.AppendLine($"InnerMessage   : {exceptionEntity.InnerExceptionMessage}");
            }
            // A default OccurredAt is replaced by the send time, and "u" prints it in the
            // universal sortable format ending in Z.
            var occurredAt = exceptionEntity.OccurredAt == default ? DateTime.UtcNow : exceptionEntity.OccurredAt;
            bodyBuilder.AppendLine($"Occurred At (UTC) : {occurredAt:u}");

            var body = bodyBuilder.ToString();

            var textBuilder = new System.Text.StringBuilder();
            textBuilder.AppendLine("Exception detail:");
            textBuilder.AppendLine(exceptionEntity.StackTrace);
            var text = textBuilder.ToString();

            return (subject, body, text);
        }
    }
}
