/*
 * Caps how old a ';'-separated change token may be. When its timestamp segment is older than the
 * configured number of hours, it is moved forward to that limit and an event is logged. Errors
 * while adjusting are logged, and the token keeps its input value.
 */
using System;
using System.Globalization;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;

internal sealed partial class ChangeTokenTrimmer
{
    private readonly ILogger logger;

    private static int GetMaxTimePeriodInHours()
    {
        return AppConfig.MaxTimePeriodToGetLatestChangesInHours;
    }

    public ChangeToken TrimChangeToken(string changeToken)
    {
        ChangeToken token = new ChangeToken { StringValue = changeToken };

        try
        {
            this.AdjustChangeToken(token);
        }
        catch (Exception ex)
        {
            // Exceptions from AdjustChangeToken are logged with the token and not rethrown.
            // StringValue is changed only after every check passes, so on failure it still holds
            // the input.
            TelemetryInfo info = logger.GetLogInfo();
            info.Properties["ChangeToken"] = token.StringValue;
            info.Properties["Operation"] = "TrimChangeToken";
            logger.LogExeption(ex, info);
        }

        return token;
    }

    private void AdjustChangeToken(ChangeToken token)
    {
        // A null or empty token is left as is.
        if (!string.IsNullOrEmpty(token?.StringValue))
        {
            string originalValue = token?.StringValue;
            string[] parts = token.StringValue.Split(';');

            if (parts.Length != 5)
            {
                throw new FormatException("The change token does not consist of five parts.");
            }

            long ticks;
            // Segment 3, counted from zero, holds the timestamp as DateTime ticks.
            if (!long.TryParse(parts[3], out ticks))
            {
                throw new FormatException("The change token does not hold a valid timestamp.");
            }

            TimeSpan age = DateTime.UtcNow - new DateTime(ticks);
            int maxHours = GetMaxTimePeriodInHours();

            // Example: with a limit of 24 hours and a token 30 hours old, segment 3 becomes the
            // ticks of now minus 24 hours and segment 4 becomes "-1". A token 10 hours old is left
            // alone.
            if (age.TotalHours > maxHours)
            {
                DateTime start = DateTime.UtcNow.AddHours(-maxHours);
                parts[3] = start.Ticks.ToString(CultureInfo.InvariantCulture);
                parts[4] = "-1";
                token.StringValue = string.Join(";", parts);

                TelemetryInfo info = logger.GetLogInfo();
                info.Properties["OriginalChangeToken"] = originalValue;
                info.Properties["TrimmedChangeToken"] = token.StringValue;
                info.Properties["WorkerId"] = "ChangeTokenTrimmer";
                logger.LogEvent("ChangeTokenTrimmed", info);
            }
        }
    }
}
