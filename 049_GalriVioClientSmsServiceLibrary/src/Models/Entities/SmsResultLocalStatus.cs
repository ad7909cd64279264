/*
 * Declares four named local states that an SMS result record can hold.
 */
using GalriVio.SmsServiceLibrary.Core.Models;

namespace GalriVio.Client.SmsServiceLibrary.Models.Entities;

public enum SmsResultLocalStatus
{
    Initialized,
    SessionResultSet,
    ReadyToStart,
    Completed
}
