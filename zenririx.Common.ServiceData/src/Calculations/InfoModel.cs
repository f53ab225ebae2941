using Newtonsoft.Json;

namespace zenririx.Common.ServiceData.Calculations
{
    /// <summary>
    /// Run state of a configuration (initialization, disabling, last error), stored as JSON in its
    /// Info column. Empty text reads as a model with every flag off.
    /// </summary>
    public class InfoModel
    {
        public bool Initializing { get; set; }

        public bool InitializationCompleted { get; set; }

        public bool Disabling { get; set; }

        /// <summary>
        /// Set with Disabling when the configuration is disabled without notifying its owners.
        /// </summary>
        public bool DoNotSendEmailOnDisable { get; set; }

        public bool HasErrors { get; set; }

        public string Error { get; set; }

        public int ItemsProcessed { get; set; }

        /// <summary>
        /// Number of target records the run found to process.
        /// </summary>
        public int TargetRecordsCount { get; set; }

        /// <summary>
        /// Version range of the items being processed when the run stopped.
        /// </summary>
        public int ProcessingFromVersion { get; set; }

        public int ProcessingToVersion { get; set; }

        public void SetTargetRecordsCount(int count)
        {
            TargetRecordsCount = count;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static InfoModel FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new InfoModel();
            }

            return JsonConvert.DeserializeObject<InfoModel>(json) ?? new InfoModel();
        }

        /// <summary>
        /// Marks the state as disabling, keeping its other values; sendNotification false also sets
        /// DoNotSendEmailOnDisable.
        /// </summary>
        public static string SetDisablingFlag(string json, bool sendNotification)
        {
            var info = FromJson(json);
            info.Disabling = true;
            info.DoNotSendEmailOnDisable = !sendNotification;
            return info.ToJson();
        }

        public static string RemoveDisablingFlag(string json)
        {
            var info = FromJson(json);
            info.Disabling = false;
            info.DoNotSendEmailOnDisable = false;
            return info.ToJson();
        }
    }
}
