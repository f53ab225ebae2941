/*
 * Wraps a stored change token string in a CSOM ChangeToken. When the time inside the token lies
 * further back than the configured number of hours, it moves that time forward to the limit.
 * Format errors are logged and the token is returned unchanged. Each adjustment is logged as an
 * event that records the original and the adjusted token.
 */
using System;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;

internal sealed partial class ChangeTokenTrimmer
{
    private static int ConfiguredTimeLimit()
    {
        return AppConfig.MaxTimePeriodToGetLatestChangesInHours;
    }


    private readonly ILogger _logger;

    internal ChangeTokenTrimmer(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Here we calculate if the change token date is further in the past than the configured limit. If so,
    /// we set the date back to the configured limit
    /// </summary>
    public Microsoft.SharePoint.Client.ChangeToken CreateChangeToken(string changeTokenValue)
    {
        var adjustedChangeToken = new Microsoft.SharePoint.Client.ChangeToken()
        {
            StringValue = changeTokenValue
        };
        // Any exception from the adjustment, including the format errors below, is logged instead
        // of thrown, and the token keeps its original string.
        try
        {
            this.AdjustChangeTokenDateForMaximumLimit(adjustedChangeToken);
        }
        catch (Exception e)
        {
            var logInfo = _logger.GetLogInfo();
            logInfo.Properties["ChangeToken"] = adjustedChangeToken.StringValue;
            logInfo.Properties["Location"] = "AdjustChangeTokenDateForMaximumLimit";
            _logger.LogExeption(e, logInfo);
        }
        
        return adjustedChangeToken;
    }

    private void AdjustChangeTokenDateForMaximumLimit(Microsoft.SharePoint.Client.ChangeToken aValue)
    {
        // A null or empty token string is returned as it is, with no check.
        if (!string.IsNullOrEmpty(aValue?.StringValue))
        {
            var token = aValue?.StringValue;
            var splittedToken = aValue.StringValue.Split(';');
            // Exactly five parts are required, so both four and six parts throw.
            if (splittedToken.Length != 5)
            {
                throw new FormatException("ChangeToken wasn't in a correct format It should contain 5 values separated by ; symbols.");
            }

            if (!long.TryParse(splittedToken[3], out long changeTokenTicks))
            {
                throw new FormatException("ChangeToken wasn't in a correct format. Hasn't been able to parse ticks.");
            }
            // DateTime subtraction ignores kind, so the ticks are compared with UtcNow as if they
            // were UTC.
            var span = DateTime.UtcNow - new DateTime(changeTokenTicks);

            var allowedHourSpan = ChangeTokenTrimmer.ConfiguredTimeLimit();
            // The comparison is strict, so a token exactly at the limit is kept. With a limit of
            // 24, a token 30 hours old becomes now minus 24 hours with its last part set to -1,
            // while one 20 hours old is left as is.
            if (span.TotalHours > allowedHourSpan)
            {
                var adjScopeTimeStamp = DateTime.UtcNow.AddHours(-allowedHourSpan);
                // Invariant culture keeps the ticks in plain digits whatever the machine's
                // culture.
                splittedToken[3] = adjScopeTimeStamp.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
                splittedToken[4] = "-1";
                aValue.StringValue = string.Join(";", splittedToken);
                //log this
                var logInfo = _logger.GetLogInfo();
                logInfo.Properties["OriginalTimeStamp"] = token;
                logInfo.Properties["AdjustedTimeStamp"] = aValue.StringValue;
                logInfo.Properties["Location"] = "TimeLimitChangeTokenBuilder.AdjustChangeTokenDateForMaximumLimit";
                _logger.LogEvent("ChangeTokenAdjusted", logInfo);
            }
        }
    }
}
