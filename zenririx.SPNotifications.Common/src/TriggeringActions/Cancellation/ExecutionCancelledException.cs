using System;

namespace zenririx.SPNotifications.Common.TriggeringActions.Cancellation
{
    /// <summary>
    /// Reason of execution cancellation.
    /// </summary>
    public enum ConfigurationCancellationReason
    {
        /// <summary>
        /// Configuration was disabled.
        /// </summary>
        Disabled,
        /// <summary>
        /// Configuration was changed or deleted.
        /// </summary>
        ChangedOrDeleted
    }

    /// <summary>
    /// Thrown when execution of a notification configuration
    /// was cancelled because the configuration was changed, disabled or deleted.
    /// </summary>
    public class ExecutionCancelledException : OperationCanceledException
    {
        /// <summary>
        /// Id of the item during which execution of the configuration was interrupted.
        /// </summary>
        public int? InterruptedItemId { get; set; }

        /// <summary>
        /// The message is fixed at construction; InterruptedItemId is set separately by the
        /// thrower.
        /// </summary>
        public ExecutionCancelledException(string configurationName, ConfigurationCancellationReason reason)
            : base(GetMessage(configurationName, reason))
        {
        }

        public static string GetMessage(string configurationName, ConfigurationCancellationReason reason)
        {
            // Any reason other than Disabled, including values outside the enum, reads as "changed
            // or deleted".
            var reasonText = reason == ConfigurationCancellationReason.Disabled ? "disabled" : "changed or deleted";

            return $"Execution of configuration '{configurationName}' was cancelled, because the configuration was {reasonText}.";
        }

        /// <summary>
        /// Finds ExecutionCancelledException in exception and its inner exceptions.
        /// </summary>
        public static ExecutionCancelledException FindIn(Exception exception)
        {
            // Walks only the InnerException chain; exceptions nested inside an
            // AggregateException's other inner exceptions are not searched.
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is ExecutionCancelledException cancelled)
                {
                    return cancelled;
                }
            }

            // Null when no exception in the chain is an ExecutionCancelledException, including
            // when the input is null.
            return null;
        }
    }
}
