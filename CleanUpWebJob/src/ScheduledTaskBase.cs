/// <summary>
/// Abstract CleanupJobBase subtype that adds no members, so subclasses get the CleanupJobBase
/// contract unchanged.
/// </summary>
internal abstract class ScheduledTaskBase : CleanupJobBase
{
}
