/*
 * Checks that image files written by IsiFiles read back through IrisISIFile3 and ISIMultifile, and
 * that the line sources chained on them reverse, stitch, merge, upscale, cache and mask dots as
 * expected. Each test writes into a folder unique to its instance, which Dispose deletes with
 * everything in it. Dot and Dots unpack a read line with the same high-bits-first packing IsiFiles
 * writes, so expected values can be plain dot arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using global::VeltaDex;
using global::VeltaDex.Image;
using Xunit;

namespace Tests.VeltaDex
{
    /// <summary>
    /// .isi and .ism files and the line sources the print reads them through.
    /// </summary>
    public class ImageTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests from sharing files, since xUnit creates one instance
        /// per test.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "isi-" + Guid.NewGuid().ToString("N"));

        public ImageTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        string File(string name) { return Path.Combine(folder, name); }

        static int Dot(byte[] line, int x, int bpp)
        {
            int bit = x * bpp;
            // Dots are packed from the high end of each byte: for bpp 2 and x 5, bit is 10, so the
            // value is byte 1 shifted right by 8 − 2 − 2 = 4 and masked with 3.
            return (line[bit / 8] >> (8 - bpp - bit % 8)) & ((1 << bpp) - 1);
        }

        static int[] Dots(byte[] line, int count, int bpp)
        {
            return Enumerable.Range(0, count).Select(x => Dot(line, x, bpp)).ToArray();
        }

        [Fact]
        public void IsiOpensWithWhatWasWrittenAndRefusesOtherVersionsAndMissingFiles()
        {
            string path = IsiFiles.Write(File("a.isi"), new IsiFiles.Image
            {
                Width = 30, Height = 5, BitsPerPixel = 2, Colors = new[] { "cyan", "magenta", "white" }, ModeName = "4 pass bidirectional",
                Passes = 4, Interleave = 2, Direction = 1, Overprints = 2, TestPrint = true, XOffset = 1.5, YOffset = 2.25,
                HorizontalCopies = 3, VerticalCopies = 2, HorizontalCopyGap = 0.5, VerticalCopyGap = 0.75
            });
            var file = new IrisISIFile3(path, FileMode.Open, FileAccess.Read);
            Assert.True(file.Open());
            // Both dpi values are IsiFiles' defaults, and Direction 1 reads back as Bidirectional.
            Assert.Equal(new object[] { 30, 5, 604.761905, 601.183432, 2, 3, "white" },
                new object[] { file.HorizontalDots, file.VerticalDots, file.HorizontalDotsPerInch, file.VerticalDotsPerInch, file.BitsPerPixel, file.ColorMap.NumberOfColors, file.ColorMap.Colors[2] });
            Assert.Equal(new object[] { "4 pass bidirectional", 4, 2, PrintDirection.Bidirectional, 2, true, 604.761905, 601.183432 },
                new object[] { file.PrintModeName, file.PrintModePasses, file.PrintModeInterleave, file.PrintModeDirection, file.Overprints, file.TestPrint, file.PrintModeHorizontalDpi, file.PrintModeVerticalDpi });
            Assert.Equal(new object[] { 1.5, 2.25, 3, 2, 0.5, 0.75, 0L },
                new object[] { file.XOffset, file.YOffset, file.HorizontalCopies, file.VerticalCopies, file.HorizontalCopyGap, file.VerticalCopyGap, file.FileOffset });
            Assert.Equal(8, file.Preview.Width);
            file.Dispose();
            // The preview is read after Dispose, so it stays usable once the file is closed.
            Assert.Equal(4, file.Preview.Height);

            IsiFiles.Write(File("old.isi"), new IsiFiles.Image { Version = 2 });
            // A wrong version throws, while a file that is not an image or does not exist makes
            // Open return false instead.
            Assert.Throws<IrisISIFileBadVersionException>(() => new IrisISIFile3(File("old.isi"), FileMode.Open, FileAccess.Read).Open());
            System.IO.File.WriteAllText(File("text.isi"), "not an image");
            Assert.False(new IrisISIFile3(File("text.isi"), FileMode.Open, FileAccess.Read).Open());
            Assert.False(new IrisISIFile3(File("missing.isi"), FileMode.Open, FileAccess.Read).Open());
        }

        [Fact]
        public void ShippedJetIdTestPrintOpens()
        {
            string jetId = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "diagnostic prints", "IQ-Hex-JetID.isi");
            var file = new IrisISIFile3(jetId, FileMode.Open, FileAccess.Read);
            Assert.True(file.Open());
            Assert.True(file.TestPrint);
            Assert.Equal(new[] { "cyan", "magenta", "yellow", "black", "white" }, file.ColorMap.Colors);
            Assert.NotNull(file.Preview);
            file.Dispose();
        }

        [Fact]
        public void IsmGivesBothLayersAndTheGlobalPreview()
        {
            string path = IsiFiles.WriteMultifile(File("two.ism"),
                new IsiFiles.Image { Colors = new[] { "white" }, Dot = (p, x, y) => 1 },
                new IsiFiles.Image { Colors = new[] { "cyan", "magenta", "yellow", "black" }, Width = 12, Dot = (p, x, y) => x == p ? 1 : 0 });
            var multifile = new ISIMultifile(path);
            multifile.Open();
            Assert.True(multifile.IsOpen);
            // Width, height and offsets are the four doubles WriteMultifile writes first, then the
            // copy counts, the gaps and a zero test-print byte; the global preview is its 16-wide
            // PNG.
            Assert.Equal(new object[] { 4.0, 2.5, 1.0, 0.5, 2, 3, 0.25, 0.125, false, 16 },
                new object[] { multifile.Width, multifile.Height, multifile.XOffset, multifile.YOffset, multifile.HorizontalCopies, multifile.VerticalCopies,
                    multifile.HorizontalCopyGap, multifile.VerticalCopyGap, multifile.TestPrint, multifile.GlobalPreview.Width });

            List<IrisISIFile3> layers = multifile.GetLayers<IrisISIFile3>();
            multifile.Dispose();
            Assert.Equal(new[] { "white" }, layers[0].ColorMap.Colors);
            Assert.Equal(4, layers[1].ColorMap.NumberOfColors);

            // A layer is read by opening the .ism again at that layer's FileOffset; its dots sit
            // at x == p, so plane 2, yellow, has its dot at x 2 on every line.
            var colours = new ISIFileImageLineSource(new IrisISIFile3(path, FileMode.Open, FileAccess.Read, layers[1].FileOffset), false);
            Assert.True(colours.Open());
            byte[][] line = colours.NewLine();
            colours.ReadLine(3, line);
            Assert.Equal(new[] { 0, 0, 1, 0, 0 }, Dots(line[2], 5, 1));
            colours.Dispose();

            System.IO.File.WriteAllText(File("bad.ism"), "ISI");
            var bad = new ISIMultifile(File("bad.ism"));
            // A three-byte file does not throw; Open only leaves IsOpen false.
            bad.Open();
            Assert.False(bad.IsOpen);
        }

        [Fact]
        public void DotsArePackedAtOneTwoAndFourBitsPerPixel()
        {
            foreach (int bpp in new[] { 1, 2, 4 })
            {
                string path = IsiFiles.Write(File(bpp + ".isi"), new IsiFiles.Image { Width = 9, BitsPerPixel = bpp, Colors = new[] { "black" }, Dot = (p, x, y) => (x + y) % (1 << bpp) });
                var source = new ISIFileImageLineSource(new IrisISIFile3(path, FileMode.Open, FileAccess.Read), false);
                Assert.True(source.Open());
                // Bits round up to whole bytes: 9 dots take 2, 3 and 5 bytes at 1, 2 and 4 bits
                // per pixel.
                Assert.Equal((9 * bpp + 7) / 8, source.LineLengthBytes);
                byte[][] line = source.NewLine();
                source.ReadLine(1, line);
                Assert.Equal(Enumerable.Range(0, 9).Select(x => (x + 1) % (1 << bpp)).ToArray(), Dots(line[0], 9, bpp));
                source.Dispose();
            }
        }

        [Fact]
        public void SourceChainIntoTheCacheHoldsTheFilesDotsInEachSourcesOrder()
        {
            // 5 dots by 4 lines, one plane: line y has its dot at x = y.
            string path = IsiFiles.Write(File("diag.isi"), new IsiFiles.Image { Width = 5, Height = 4, Colors = new[] { "cyan" }, Dot = (p, x, y) => x == y ? 1 : 0 });
            ImageLineSource file = new ISIFileImageLineSource(new IrisISIFile3(path, FileMode.Open, FileAccess.Read), false);
            var reversed = new ReversedImageLineSource(file);
            // Gaps are in inches at the image dpi, so 3/604.761905 is 3 dots and 1/601.183432 is
            // one line.
            var info = new StitchingImageLineSource.StitchingInfo
            {
                ImageSource = reversed, ImagePath = path, HorizontalCopies = 1, HorizontalCopyGap = 3 / 604.761905,
                VerticalCopies = 1, VerticalCopyGap = 1 / 601.183432, VerticalGapDPI = 601.183432, LeftEdge = 1, VerticalImageOffset = 2
            };
            var stitched = new T1000StitchingImageLineSource(info, 604.761905, 1);
            var upscaled = new UpscaleImageLineSource1To2(stitched, new byte[] { 0, 3 });

            var cache = new ImageCache(100);
            cache.SetDataSource(upscaled);
            // 14 dots is left edge 1 + copy 5 + gap 3 + copy 5, so HorizontalCopies 1 gives two
            // copies; 11 lines is offset 2 + 4 + gap 1 + 4; 2 bits per pixel over 14 dots is 28
            // bits, 4 bytes.
            Assert.Equal(new object[] { 14L, 11, 2, 4 }, new object[] { upscaled.HorizontalDots, upscaled.VerticalDots, upscaled.BitsPerPixel, upscaled.LineLengthBytes });
            cache.CacheLines(1);
            Assert.Equal(12, cache.LinesInCache);
            // cache line 1 + 2 blank = reversed line 0 = file line 3: dot at 3 in each copy.
            Assert.Equal(new[] { 0, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 3, 0 }, Dots(cache.GetLine(3)[0], 14, 2));
            Assert.Equal(new int[14], Dots(cache.GetLine(7)[0], 14, 2));
            Assert.Equal(new[] { 0, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 3, 0 }, Dots(cache.GetLine(8)[0], 14, 2));
            Assert.Equal(new[] { 0, 3, 0, 0, 0, 0, 0, 0, 0, 3, 0, 0, 0, 0 }, Dots(cache.GetLine(11)[0], 14, 2));
            Assert.Equal("cyan", cache.SourceColorMap.Colors[0]);
        }

        [Fact]
        public void CacheRetiresAndRefillsAndIsEmptyWhenEveryLineIsRetired()
        {
            string path = IsiFiles.Write(File("tall.isi"), new IsiFiles.Image { Width = 8, Height = 10, Colors = new[] { "black" }, Dot = (p, x, y) => x == y % 8 ? 1 : 0 });
            var cache = new ImageCache(4);
            cache.SetDataSource(new ISIFileImageLineSource(new IrisISIFile3(path, FileMode.Open, FileAccess.Read), false));
            cache.CacheLines(2);
            // The cache holds at most the 4 lines it was built with, however many more the source
            // has.
            Assert.Equal(4, cache.LinesInCache);
            Assert.Equal(new int[8], Dots(cache.GetLine(1)[0], 8, 1));
            // Retiring drops lines from the front and refills from the source, so the count stays
            // 4 while lines remain.
            cache.RetireLines(3);
            Assert.Equal(4, cache.LinesInCache);
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0, 0 }, Dots(cache.GetLine(0)[0], 8, 1));
            cache.RetireLines(6);
            Assert.Equal(4, cache.LinesInCache);
            cache.RetireLines(3);
            // Near the end of the source too little is left to refill, so the count falls to 2 and
            // later to 0.
            Assert.Equal(2, cache.LinesInCache);
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0, 0 }, Dots(cache.GetLine(1)[0], 8, 1));
            Assert.Equal(new int[8], Dots(cache.GetLine(3)[0], 8, 1));
            cache.RetireLines(2);
            Assert.Equal(0, cache.LinesInCache);
            cache.ClearDataSource();
            cache.RemoveDataSource();
        }

        [Fact]
        public void MergingAndUpscalingFollowThePlanesAndTheirColourConversions()
        {
            string white = IsiFiles.Write(File("w.isi"), new IsiFiles.Image { Width = 4, Colors = new[] { "white" }, Dot = (p, x, y) => 1 });
            string colours = IsiFiles.Write(File("c.isi"), new IsiFiles.Image { Width = 4, Height = 3, Colors = new[] { "cyan", "black" }, Dot = (p, x, y) => x == p ? 1 : 0 });
            var merged = new SourceMergingImageLineSource(
                new ISIFileImageLineSource(new IrisISIFile3(white, FileMode.Open, FileAccess.Read), false),
                new ISIFileImageLineSource(new IrisISIFile3(colours, FileMode.Open, FileAccess.Read), false));
            // Each stage maps dot values through its table: a set 1-bit dot becomes 1 in the
            // 1-to-2 stage and then 5 in the 2-to-4 stage.
            var upscaled = new UpscaleImageLineSource2To4(new UpscaleImageLineSource1To2(merged, new byte[] { 0, 1 }), new byte[] { 0, 5, 10, 15 });
            // The black plane uses this table in place of the default one, so its set dots end at
            // 9 rather than 5.
            upscaled.AddColorConversion("black", new byte[] { 0, 9, 9, 9 });
            Assert.True(upscaled.Open());
            Assert.Equal(new[] { "white", "cyan", "black" }, upscaled.GetColorMap().Colors);
            Assert.Equal(6, upscaled.VerticalDots);
            byte[][] line = upscaled.NewLine();
            upscaled.ReadLine(1, line);
            Assert.Equal(new[] { 5, 5, 5, 5 }, Dots(line[0], 4, 4));
            Assert.Equal(new[] { 5, 0, 0, 0 }, Dots(line[1], 4, 4));
            // In c.isi, p counts that file's planes only, so black is p 1 and its dot is at x 1.
            Assert.Equal(new[] { 0, 9, 0, 0 }, Dots(line[2], 4, 4));
            upscaled.ReadLine(4, line);
            Assert.Equal(new[] { 0, 0, 0, 0 }, Dots(line[1], 4, 4));
            upscaled.Dispose();
        }

        [Fact]
        public void PhaseMasksRepeatTheirLinesAndMoveWithTheImage()
        {
            string path = IsiFiles.Write(File("mask.isi"), new IsiFiles.Image { Width = 8, Height = 4, BitsPerPixel = 2, Colors = new[] { "mask" }, Dot = (p, x, y) => x == y ? 2 : 0 });
            var mask = new Mask(new IrisISIFile3(path, FileMode.Open, FileAccess.Read), new List<int> { 3 });
            var source = new ISIFileImageLineSource(mask.MaskFile, true);
            Assert.True(source.Open());
            // With the true flag the 2-bit mask file is read at 1 bit per pixel, and its value 2
            // shows as a set dot.
            Assert.Equal(1, source.BitsPerPixel);
            var phases = new PhaseMaskCollection();
            phases.SetPhases(source, new List<MaskPhase> { new MaskPhase(0, 3) });
            phases.InitPhases(1);
            Assert.Equal(1, phases.NumberOfPhases);
            Assert.Equal(new[] { 1, 0, 0, 0, 0, 0, 0, 0 }, Dots(phases[0].GetLine(1)[0], 8, 1));
            Assert.Equal(new[] { 0, 0, 0, 1, 0, 0, 0, 0 }, Dots(phases[0].GetLine(0)[0], 8, 1));
            phases.UpdatePhases(6);
            Assert.Equal(new[] { 0, 0, 0, 1, 0, 0, 0, 0 }, Dots(phases[0].GetLine(2)[0], 8, 1));
            phases.Close();
            Assert.Equal(0, phases.NumberOfPhases);
        }
    }
}
