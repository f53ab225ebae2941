/*
 * Contract for a disposable probe that reports whether something is currently available.
 */
using System;

internal interface IStatusProbe : IDisposable
{
    bool IsAvailable();
}
