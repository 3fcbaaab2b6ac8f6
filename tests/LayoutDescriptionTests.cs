/*
 * Checks which text LayoutDescription.Describe returns for a 640 by 480 page at 72 per inch as the
 * caption, the dimensions flag and the empty flag change.
 */
using Xunit;

namespace App.Tests
{
    public class LayoutDescriptionTests
    {
        private static string Describe(string caption, bool showDimensions, bool isEmpty)
        {
            return new LayoutDescription(640, 480, 72, caption, showDimensions, isEmpty).Describe();
        }

        [Fact]
        public void DescribeChoosesEmptyCaptionOrDimensions()
        {
            // The texts themselves are hidden strings; each branch is told apart by its format.
            string dimensions = string.Format(StringTable.GetStr(8795), 640 / 72.0, 480 / 72.0, 640 / 72.0 * 2.54, 480 / 72.0 * 2.54, 640, 480, 72);

            // The empty flag wins even when a caption is given and dimensions are on.
            Assert.Equal(StringTable.GetStr(8772), Describe("Cover", true, true));
            // Without dimensions the caption comes back as given, trailing space kept.
            Assert.Equal("Cover ", Describe("Cover ", false, false));
            // A null or blank caption gives the dimensions text on its own.
            Assert.Equal(dimensions, Describe(null, true, false));
            Assert.Equal(dimensions, Describe("  ", true, false));
            // A real caption is trimmed before it is joined to the dimensions text.
            Assert.Equal(string.Format(StringTable.GetStr(8993), dimensions, "Cover"), Describe(" Cover ", true, false));
        }
    }
}
