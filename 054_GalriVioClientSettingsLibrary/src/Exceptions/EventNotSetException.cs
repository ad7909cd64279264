/*
 * Invalid-operation exception carrying a fixed message that no current event is set.
 */
using System;

namespace GalriVio.Client.SettingsLibrary.Exceptions;

public class EventNotSetException : InvalidOperationException
{
    public EventNotSetException() : base("No current event is set.")
    {
    }
}
