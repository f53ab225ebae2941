/*
 * Declares four internal contracts: a work processor that reports pending work and state, a
 * cleanable, a releasable disposable lock, and a disposable change-log writer.
 */
using System;
using zenririx.SPNotifications.DataAccess.Entities;

internal interface IWorkItemProcessor
{
  bool HasPendingWork();

  object GetState();

  void Process();
}

internal interface ICleanable
{
  void Cleanup();
}

internal interface ICleanupLock : IDisposable
{
  bool TryRelease();
}

internal interface IChangeLogWriter : IDisposable
{
  bool WriteChangeLog(ChangeLog changeLog, string message, DateTime date);
}
