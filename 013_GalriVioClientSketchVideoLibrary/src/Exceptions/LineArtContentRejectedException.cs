/*
 * Defines a sealed exception for rejected line-art content, catchable as an
 * InvalidOperationException.
 */
using System;

namespace GalriVio.Client.SketchVideoLibrary.Exceptions
{
    public sealed class LineArtContentRejectedException : InvalidOperationException
    {
        public LineArtContentRejectedException(string message) : base(message)
        {
        }
    }
}
