/*
 * Tests sticker listing, numbering and resizing of imported user stickers, and creation of the
 * cross-domain file, using the configured sticker folders and the temporary folder from
 * ProgramTest. The tests first write real image files with WriteImage, then check what the
 * Stickers and Util methods return or leave on disk.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace PhotoCollage.Tests
{
    public class StickersTests : ProgramTest
    {
        /// <summary>
        /// Creates the folder if needed, then saves a blank 4 by 4 bitmap under the given name, so
        /// the listing code finds a real image file.
        /// </summary>
        private static void WriteImage(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            using (Bitmap bmp = new Bitmap(4, 4))
            {
                bmp.Save(Path.Combine(folder, name));
            }
        }

        [Fact]
        public void StickerListOrdersEachFolderAndSkipsBadNames()
        {
            WriteImage(Config.stickersAppFolderPath, "b.png");
            WriteImage(Config.stickersAppFolderPath, "a.png");
            // A name containing a space and a text file are both expected to be left out of the
            // list.
            WriteImage(Config.stickersAppFolderPath, "bad name.png");
            File.WriteAllText(Path.Combine(Config.stickersAppFolderPath, "notes.txt"), "");
            WriteImage(Config.stickersUserFolderPath, "00001.png");
            WriteImage(Config.stickersUserFolderPath, "00002.PNG");

            CatSticker[] categories = Stickers.Get();

            Assert.Equal(new[] { "Stickers", "My stickers" }, categories.Select(category => category.name));
            Assert.Equal(new[] { "a.png", "b.png" }, categories[0].stickers.Select(sticker => sticker.name));
            Assert.Equal("http://stickers.embedded.com/a.png", categories[0].stickers[0].url);
            // App stickers come out in ascending name order but user stickers in descending order,
            // and the uppercase extension is still accepted.
            Assert.Equal(new[] { "00002.PNG", "00001.png" }, categories[1].stickers.Select(sticker => sticker.name));
            Assert.Equal("http://userstickers.embedded.com/00002.PNG", categories[1].stickers[0].url);
            // A folder that does not exist gives an empty list instead of an exception.
            Assert.Empty(Stickers.GetImages(Path.Combine(tempDir, "missing"), Config.stickersAppVirtualDomain));
        }

        [Fact]
        public void ImportNumbersAfterTheHighestNumberAndShrinksToTheConfiguredSize()
        {
            DirectoryInfo folder = Directory.CreateDirectory(Config.stickersUserFolderPath);
            // With no files yet, numbering starts at 00001.
            Assert.Equal("00001", Stickers.GetNextIdFromDirectory(folder));

            WriteImage(folder.FullName, "00042.png");
            WriteImage(folder.FullName, "00007.gif");
            // 99999x.png is not read as a number; if it were, the next id would be above 42 and
            // the check below would fail.
            WriteImage(folder.FullName, "99999x.png");
            Assert.Equal("00043", Stickers.GetNextIdFromDirectory(folder));

            // The image is twice the maximum width and half the maximum height, so scaling to the
            // maximum width halves both sides and the height ends at a quarter of the maximum,
            // keeping the aspect ratio.
            using (Bitmap wide = new Bitmap(Config.maxStickerImportWidth * 2, Config.maxStickerImportHeight / 2))
            using (Bitmap shrunk = Util.ResizeImage(wide, Config.maxStickerImportWidth, Config.maxStickerImportHeight, true))
            using (Bitmap small = Util.ResizeImage(new Bitmap(10, 20), Config.maxStickerImportWidth, Config.maxStickerImportHeight, true))
            {
                Assert.Equal(new Size(Config.maxStickerImportWidth, Config.maxStickerImportHeight / 4), shrunk.Size);
                // An image already within the limits keeps its size and is not enlarged.
                Assert.Equal(new Size(10, 20), small.Size);
            }
        }

        [Fact]
        public void CrossDomainFileIsWrittenOnceAndLeftAlone()
        {
            string crossPath = Path.Combine(Config.stickersUserFolderPath, "crossdomain.xml");

            Stickers.CreateUserCrossFileIfNotExist();
            Assert.Contains("<allow-access-from domain=\"*\" />", File.ReadAllText(crossPath));

            // Overwriting the file shows that a second call leaves an existing file as it is.
            File.WriteAllText(crossPath, "kept");
            Stickers.CreateUserCrossFileIfNotExist();
            Assert.Equal("kept", File.ReadAllText(crossPath));
        }
    }
}
