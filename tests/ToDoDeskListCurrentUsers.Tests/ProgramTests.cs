using ComponentOwl.EmailSubmit;
using Xunit;

namespace ComponentOwl.EmailSubmit.Tests
{
    /// <summary>
    /// Tests of the program's jobs; kept in one class, since they set
    /// process-wide settings (WebRequest.DefaultWebProxy, PATH).
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void MainWithTwoArgumentsReturnsZero()
        {
            // Without the argument check, Main would read a third argument that isn't there
            Assert.Equal(0, Program.Main(new[] { "Ann", "ann@example.com" }));
        }
    }
}
