using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorreLor.Tests
{
    /// <summary>
    /// One app data folder for the whole run, so the stand-ins store nothing in the user's folder.
    /// </summary>
    public class AppFixture
    {
        public AppFixture()
        {
            var data = Path.Combine(Path.GetTempPath(), "torrelor-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }
    }

    [CollectionDefinition(Name)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
        public const string Name = "app";
    }
}
