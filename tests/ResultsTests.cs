using System.IO;
using Xunit;

namespace PelroTix.Tests
{
    public class ResultsTests : SceneTest
    {
        [Fact]
        public void ExportsToAFolder()
        {
            MeasureStereo();
            Run("no", "set ResultsScreen.formats Equalizer APO", "click ResultsScreen.OnExport", $"pick {export}/room.txt");
            WaitFor(() => Dialog != null);
            Assert.True(File.Exists(Path.Combine(export, "room", "Configuration File.txt")));
        }
    }
}
