/*
 * Checks the static icon dictionaries on ImageSet: both hold the same 122 names, small icons at
 * 16×16 and large ones at 32×32, and a LoadAllIcon call does not clear an entry added by hand.
 */
using System.Drawing;
using System.Linq;
using EvlaVia.BookImageSet;
using Xunit;

namespace EvlaVia.Tests
{
    public class ImageSetTests
    {
        [Fact]
        public void EveryNameHasASmallAndALargeIcon()
        {
            Assert.Equal(122, ImageSet.SmallIconList.Count);
            Assert.Equal(122, ImageSet.LargeIconList.Count);
            Assert.Equal(ImageSet.SmallIconList.Keys.OrderBy(k => k), ImageSet.LargeIconList.Keys.OrderBy(k => k));
            Assert.All(ImageSet.SmallIconList.Values, i => Assert.Equal(new Size(16, 16), i.Size));
            Assert.All(ImageSet.LargeIconList.Values, i => Assert.Equal(new Size(32, 32), i.Size));
            Assert.Contains("search", ImageSet.SmallIconList.Keys);
            Assert.Contains("mail_save", ImageSet.LargeIconList.Keys);

            ImageSet.SmallIconList["extra"] = ImageSet.SmallIconList["search"];
            ImageSet.LoadAllIcon();
            // A small count of 123 after LoadAllIcon shows the added key survives the reload. It
            // is removed at the end because the dictionaries are static and shared with every
            // other test.
            Assert.Equal(123, ImageSet.SmallIconList.Count);
            Assert.Equal(122, ImageSet.LargeIconList.Count);
            ImageSet.SmallIconList.Remove("extra");
        }
    }
}
