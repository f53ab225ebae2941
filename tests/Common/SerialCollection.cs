using Xunit;

namespace zenririx.Tests.Common
{
    /// <summary>
    /// Tests that start HTTP clients or trace listeners run after the parallel ones: on Mono the first
    /// use of either reads the configuration file, and doing that while other tests read their
    /// settings can leave those settings empty.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class SerialCollection
    {
        public const string Name = "Common serial";
    }
}
