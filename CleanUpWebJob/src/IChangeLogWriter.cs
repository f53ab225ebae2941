/*
 * Contract for a disposable writer that tries to record a value and time against a change log.
 */
using System;
using zenririx.SPNotifications.DataAccess.Entities;

internal interface IChangeLogWriter : IDisposable
{
    bool TryWriteChangeLog(ChangeLog changeLog, string value, DateTime time);
}
