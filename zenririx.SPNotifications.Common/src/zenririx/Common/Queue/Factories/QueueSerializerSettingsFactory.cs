using Newtonsoft.Json;

namespace zenririx.Common.Queue.Factories
{
    /// <summary>
    /// JSON settings of the queue messages' body. Type names are written for every object, so a
    /// receiver that reads the body as a QueueMessage gets the concrete message, handler and data types.
    /// </summary>
    public static class QueueSerializerSettingsFactory
    {
        public static JsonSerializerSettings Create()
        {
            return new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
        }
    }
}
