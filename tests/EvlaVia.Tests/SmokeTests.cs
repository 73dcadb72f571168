using Xunit;
using EvlaVia.BookCore.VistaDBBook;
namespace EvlaVia.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void NewBookHasSystemTables()
        {
            using (BookDB db = Books.New())
            {
                Assert.Equal(BookVersion.VersionNumber.Version2, BookVersion.CheckVersion(db));
            }
        }
    }
}
