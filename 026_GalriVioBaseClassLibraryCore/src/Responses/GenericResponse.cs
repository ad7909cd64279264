/*
 * Carries an operation's outcome, message and elapsed time. Only the three-argument constructor
 * records a start time, which UpdateProcessingTime later measures against.
 */
using System;

namespace GalriVio.BaseClassLibrary.Core.Responses
{
    public class GenericResponse
    {
        public GenericResponse(bool success, DateTime dtStart, string message = "")
        {
            Success = success;
            // UtcNow is read twice, so the text and the TimeSpan may differ slightly, and dtStart
            // should be UTC since it is subtracted from UtcNow. For example, 1.23456 s formats as
            // "1.235 seconds.".
            ProcessingTime = (DateTime.UtcNow - dtStart).TotalSeconds.ToString("0.000") + " seconds.";
            ProcessingTimeSpan = DateTime.UtcNow - dtStart;
            ProcessStartedDateTime = dtStart;
            Message = message;
        }

        public GenericResponse()
        {

        }

        /// <summary>
        /// A bare new GenericResponse() picks the parameterless constructor, since C# prefers the
        /// overload that needs no default arguments.
        /// </summary>
        public GenericResponse(bool success = false)
        {
            Success = success;
        }

        public bool Success { get; set; }

        public string? Message { get; set; }

        public string ProcessingTime { get; private set; }

        public TimeSpan ProcessingTimeSpan { get; private set; }

        public DateTime ProcessStartedDateTime { get; private set; }

        public static GenericResponse CreateSuccessResponse(string message = "")
        {
            return new GenericResponse(true)
            {
                Message = message
            };
        }

        public static GenericResponse CreateErrorResponse(string message)
        {
            return new GenericResponse(false)
            {
                Message = message
            };
        }

        /// <summary>
        /// Without a recorded start, ProcessStartedDateTime is DateTime.MinValue and the elapsed
        /// time spans about two thousand years.
        /// </summary>
        public void UpdateProcessingTime()
        {
            ProcessingTime = (DateTime.UtcNow - ProcessStartedDateTime).TotalSeconds.ToString("0.000") + " seconds.";
            ProcessingTimeSpan = DateTime.UtcNow - ProcessStartedDateTime;
        }

    }
}
