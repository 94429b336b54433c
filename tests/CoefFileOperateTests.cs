/*
 * Exercises the coefficient store against real database files in the temp folder. Each test builds
 * a fresh store with GreatDataBase, fills it through the write methods or by inserting rows
 * straight into its tables with Seed, then reads regions back and compares them with arrays
 * rebuilt by the same generators. Failures are checked by the FileOperateResult code returned, by
 * a false result, or by any non-zero result. Write methods and some readers take the file path
 * each call, while the path-less readers work on the store opened by OpenDataBase, so tests
 * bracket them with OpenDataBase and CloseDataBase.
 */
using System;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using MultiLayerCorrectionFileOperate;
using Xunit;

namespace MultiLayerCorrectionFileOperate.Tests
{
    /// <summary>
    /// The native store holds one open database at a time, so these tests share one collection and
    /// never run side by side.
    /// </summary>
    [Collection("Store")]
    public class CoefFileOperateTests
    {
        /// <summary>
        /// A 6 x 4 screen, so 24 pixels; every generator and expected array below is sized from
        /// these two constants.
        /// </summary>
        private const int Width = 6, Height = 4;
        /// <summary>
        /// Three gray levels give three brightness bytes a pixel; 300 is above a byte, so the last
        /// interval is expected as 270 &amp; 0xFF, from 300 - 30 = 270.
        /// </summary>
        private static readonly uint[] Grays = { 10, 30, 300 };
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own
        /// CoefFileOperate object.
        /// </summary>
        private readonly CoefFileOperate _store = new CoefFileOperate();

        private static string NewPath()
        {
            // A GUID name, so no test meets another's file; nothing is created here, which the
            // failure cases use to get OpenDataBaseFail or a false result.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
        }

        private string NewStore()
        {
            string path = NewPath();
            // An empty source makes a new store rather than a copy; the 1 and 2 come back from
            // ReadScreenInfo as db type and cabinet count.
            Assert.Equal(0, _store.GreatDataBase("", path, 1, Width, Height, 2));
            // GreatDataBase leaves the store open, as CreatesStore shows by reading screen info
            // straight after it, so it is closed before the path-taking methods use the file.
            _store.CloseDataBase();
            return path;
        }

        /// <summary>Chroma: eight ushort a pixel, counted up from start over the region.</summary>
        private static ushort[] Chroma(int pixels, int start)
        {
            // Values count up from start, eight a pixel, so every coefficient differs; start 1000
            // with 4 pixels gives 1000 to 1031.
            return Enumerable.Range(start, pixels * 8).Select(i => (ushort)i).ToArray();
        }

        /// <summary>Brightness: one byte a gray level a pixel.</summary>
        private static byte[] Brightness(int pixels)
        {
            // Byte i holds i * 7 cut to a byte, laid out pixel by pixel with the gray levels
            // inside each pixel; index 40 gives 280, stored as 24.
            return Enumerable.Range(0, pixels * Grays.Length).Select(i => (byte)(i * 7)).ToArray();
        }

        /// <summary>A store with chroma and brightness written for the whole screen.</summary>
        private string MultiLayerStore()
        {
            string path = NewStore();
            Assert.Equal(0, _store.WriteMultiLayerCoefChroma(path, 0, 0, Width - 1, Height - 1, Chroma(Width * Height, 0)));
            // The Grays passed here are what GetUploadLayer later counts as layers.
            Assert.Equal(0, _store.WriteMultiLayerCoefBrightness(path, 0, 0, Width - 1, Height - 1, Brightness(Width * Height), Grays));
            return path;
        }

        private static void Seed(string path, string sql, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The values of the whole-screen arrays for the pixels of a region, row by row.</summary>
        private static T[] Region<T>(T[] screen, int perPixel, int col, int row, int width, int height)
        {
            // Takes width pixels from column col of each row in turn from a row-major screen
            // array; perPixel 8, col 2, row 1, width 3 skips (1 * 6 + 2) * 8 = 64 values and takes
            // 24.
            return Enumerable.Range(row, height)
                .SelectMany(r => screen.Skip((r * Width + col) * perPixel).Take(width * perPixel)).ToArray();
        }

        [Fact]
        public void CreatesStore()
        {
            string path = NewPath();
            Assert.Equal(0, _store.GreatDataBase("", path, 3, 16, 8, 4));
            int width, height, dbType, cabinets;
            // No OpenDataBase is needed, because GreatDataBase has left the new store open.
            Assert.Equal(0, _store.ReadScreenInfo(out width, out height, out dbType, out cabinets));
            Assert.Equal(new[] { 16, 8, 3, 4 }, new[] { width, height, dbType, cabinets });
            _store.CloseDataBase();

            // A source path that does not exist fails instead of making a new store.
            Assert.Equal((int)FileOperateResult.GreatDataBaseFail, _store.GreatDataBase(NewPath(), NewPath(), 1, 16, 8, 4));

            // A store made from an existing one keeps its coefficients and takes the new screen.
            string copy = NewPath();
            Assert.Equal(0, _store.GreatDataBase(MultiLayerStore(), copy, 2, Width, Height + 1, 1));
            _store.CloseDataBase();
            Assert.Equal(0, _store.OpenDataBase(copy));
            Assert.Equal(0, _store.ReadScreenInfo(out width, out height, out dbType, out cabinets));
            Assert.Equal(new[] { Width, Height + 1, 2, 1 }, new[] { width, height, dbType, cabinets });
            short[] common;
            Assert.Equal(0, _store.ReadCommonCoefsFromFile_Screen(0, 0, Width, Height, out common));
            // The copy is read over the old 6 x 4 area, though its screen is one row taller, and
            // matches the source's chroma value for value.
            Assert.Equal(Chroma(Width * Height, 0).Select(v => (short)v), common);
            _store.CloseDataBase();
        }

        [Fact]
        public void WritesChroma()
        {
            string path = NewStore();
            ushort[] chroma = Chroma(4, 1000);
            // End coordinates are inclusive: columns 1 to 2 and rows 2 to 3 make 2 x 2 = 4 pixels,
            // matching Chroma(4, ...).
            Assert.Equal(0, _store.WriteMultiLayerCoefChroma(path, 1, 2, 2, 3, chroma));

            Assert.Equal(0, _store.OpenDataBase(path));
            short[] back;
            // The reader takes a width and height rather than end coordinates.
            Assert.Equal(0, _store.ReadCommonCoefsFromFile_Screen(1, 2, 2, 2, out back));
            Assert.Equal(chroma.Select(v => (short)v), back);
            Assert.Equal(0, _store.ReadCommonCoefsFromFile_Screen(0, 2, 2, 1, out back));
            // Column 0 of row 2 was never written and reads as eight zeros; column 1 holds the
            // first written pixel.
            Assert.Equal(new short[8].Concat(chroma.Take(8).Select(v => (short)v)), back);
            _store.CloseDataBase();

            Assert.Equal((int)FileOperateResult.OpenDataBaseFail, _store.WriteMultiLayerCoefChroma(NewPath(), 0, 0, 0, 0, Chroma(1, 0)));
            Assert.Equal((int)FileOperateResult.OutOfResolutionRange, _store.WriteMultiLayerCoefChroma(path, 0, 0, Width, Height - 1, Chroma((Width + 1) * Height, 0)));
            // Two pixels with one pixel's eight values: a length mismatch gives
            // WriteWriteCoefFail, not a range error.
            Assert.Equal((int)FileOperateResult.WriteWriteCoefFail, _store.WriteMultiLayerCoefChroma(path, 0, 0, 1, 0, Chroma(1, 0)));
            // Columns 1 to 6 are six pixels and the array fits them, yet end column 6 is past the
            // last column 5, so the range check still fails.
            Assert.Equal((int)FileOperateResult.OutOfResolutionRange, _store.WriteMultiLayerCoefChroma(path, 1, 0, Width, 0, Chroma(Width, 0)));
        }

        [Fact]
        public void WritesBrightness()
        {
            string path = NewStore();
            byte[] brightness = Brightness(6);
            // Columns 3 to 5 and rows 1 to 2 make 6 pixels, times 3 gray levels = 18 bytes.
            Assert.Equal(0, _store.WriteMultiLayerCoefBrightness(path, 3, 1, 5, 2, brightness, Grays));

            Assert.Equal(0, _store.OpenDataBase(path));
            int[] grays;
            byte[] intervals, back;
            Assert.Equal(0, _store.ReadMultiLayerCoefsFromFile(3, 1, 3, 2, out grays, out intervals, out back));
            Assert.Equal(brightness, back);
            Assert.Equal(Grays.Select(g => (int)g), grays);
            _store.CloseDataBase();

            // Four bytes for one pixel with three gray levels does not fit and fails the write.
            Assert.Equal((int)FileOperateResult.WriteMultiLayerCoefFail, _store.WriteMultiLayerCoefBrightness(path, 0, 0, 0, 0, new byte[4], Grays));
            // The length fits here, so the failure comes from the missing file.
            Assert.Equal((int)FileOperateResult.OpenDataBaseFail, _store.WriteMultiLayerCoefBrightness(NewPath(), 0, 0, 0, 0, new byte[3], Grays));
        }

        [Fact]
        public void CountsUploadedLayers()
        {
            int layers = 0;
            Assert.True(_store.GetUploadLayer(MultiLayerStore(), ref layers));
            // The layer count equals the number of gray levels written.
            Assert.Equal(Grays.Length, layers);
            Assert.False(_store.GetUploadLayer(NewPath(), ref layers));
        }

        [Fact]
        public void ReadsScreenSize()
        {
            string path = NewStore();
            int width = 0, height = 0;
            Assert.True(_store.ReadScreenInfo(path, ref width, ref height));
            Assert.Equal(new[] { Width, Height }, new[] { width, height });
            // The path overload reports a missing file as false rather than as a code.
            Assert.False(_store.ReadScreenInfo(NewPath(), ref width, ref height));

            Assert.Equal(0, _store.OpenDataBase(path));
            int dbType, cabinets;
            Assert.Equal(0, _store.ReadScreenInfo(out width, out height, out dbType, out cabinets));
            Assert.Equal(new[] { Width, Height, 1, 2 }, new[] { width, height, dbType, cabinets });
            _store.CloseDataBase();
            // Once closed, the path-less overload has no store to read and returns non-zero.
            Assert.NotEqual(0, _store.ReadScreenInfo(out width, out height, out dbType, out cabinets));
        }

        [Fact]
        public void ReadsMultiLayerAndCommonCoefficients()
        {
            string path = MultiLayerStore();
            int[] grays;
            byte[] intervals, brightness;
            short[] common;
            Assert.Equal(0, _store.ReadMultiLayerGrayInfoAndCoefsFromFile(path, 2, 1, 3, 2, out grays, out intervals, out brightness, out common));
            Assert.Equal(new[] { 10, 30, 300 }, grays);
            // The first interval is the first gray level, each other one the step from the level
            // before: 10, 30 - 10 = 20, then 270 cut to a byte.
            Assert.Equal(new byte[] { 10, 20, 270 & 0xFF }, intervals);
            Assert.Equal(Region(Brightness(Width * Height), Grays.Length, 2, 1, 3, 2), brightness);
            Assert.Equal(Region(Chroma(Width * Height, 0), 8, 2, 1, 3, 2).Select(v => (short)v), common);

            // Columns 0 to 6 are one past the screen's last column.
            Assert.Equal((int)FileOperateResult.OutOfResolutionRange, _store.ReadMultiLayerGrayInfoAndCoefsFromFile(path, 0, 0, Width + 1, 1, out grays, out intervals, out brightness, out common));
            // A store with no multi-layer coefficients answers CoefTypeError.
            Assert.Equal((int)FileOperateResult.CoefTypeError, _store.ReadMultiLayerGrayInfoAndCoefsFromFile(NewStore(), 0, 0, 1, 1, out grays, out intervals, out brightness, out common));
        }

        [Fact]
        public void ReadsLowGrayCoefficients()
        {
            string path = NewStore();
            // A low-gray row for column 4, row 3, holding the bytes 1, 0, 0xFF, 0xFF.
            Seed(path, "INSERT INTO pixels(kind, col, row, data) VALUES (@p0, @p1, @p2, @p3)", "lowgray", 4, 3, new byte[] { 1, 0, 0xFF, 0xFF });
            short[] lowGray;
            Assert.Equal(0, _store.ReadLowGrayInfoAndCoefsFromFile(path, 3, 3, 2, 1, out lowGray));
            // Column 3 has no row and reads as zeros; column 4's bytes read as shorts low byte
            // first: 1, 0 gives 1 and 0xFF, 0xFF gives -1.
            Assert.Equal(new short[] { 0, 0, 1, -1 }, lowGray);
            Assert.Equal((int)FileOperateResult.OutOfResolutionRange, _store.ReadLowGrayInfoAndCoefsFromFile(path, 0, 0, 1, Height + 1, out lowGray));
            // A store with only multi-layer and chroma data has no low-gray rows, so it answers
            // CoefTypeError.
            Assert.Equal((int)FileOperateResult.CoefTypeError, _store.ReadLowGrayInfoAndCoefsFromFile(MultiLayerStore(), 0, 0, 1, 1, out lowGray));
        }

        [Fact]
        public void ReadsOnAnOpenStore()
        {
            string path = MultiLayerStore();
            Seed(path, "INSERT INTO pixels(kind, col, row, data) VALUES (@p0, @p1, @p2, @p3)", "lowgray", 0, 0, new byte[] { 7, 0 });
            Assert.Equal(0, _store.OpenDataBase(path));
            short[] first, second, lowGray;
            int[] grays;
            byte[] intervals, brightness;
            // Several reads share one open store; results are compared only after CloseDataBase.
            Assert.Equal(0, _store.ReadCommonCoefsFromFile_Screen(0, 0, 2, 1, out first));
            Assert.Equal(0, _store.ReadCommonCoefsFromFile_Screen(4, 3, 2, 1, out second));
            // One column, the last one, over all four rows.
            Assert.Equal(0, _store.ReadMultiLayerCoefsFromFile(5, 0, 1, 4, out grays, out intervals, out brightness));
            Assert.Equal(0, _store.ReadLowGrayCoefsFromFile(0, 0, 2, 1, out lowGray));
            _store.CloseDataBase();

            ushort[] chroma = Chroma(Width * Height, 0);
            Assert.Equal(Region(chroma, 8, 0, 0, 2, 1).Select(v => (short)v), first);
            Assert.Equal(Region(chroma, 8, 4, 3, 2, 1).Select(v => (short)v), second);
            Assert.Equal(Region(Brightness(Width * Height), Grays.Length, 5, 0, 1, 4), brightness);
            // The same intervals as in the test above, with 270 written already cut to a byte: 270
            // - 256 = 14.
            Assert.Equal(new byte[] { 10, 20, 14 }, intervals);
            Assert.Equal(new short[] { 7, 0 }, lowGray);

            Assert.NotEqual(0, _store.ReadLowGrayCoefsFromFile(0, 0, 1, 1, out lowGray));
            // A failed read leaves the out array null.
            Assert.Null(lowGray);
            Assert.Equal((int)FileOperateResult.OpenDataBaseFail, _store.OpenDataBase(NewPath()));
        }

        [Fact]
        public void ReadsCabinetCoefficients()
        {
            string path = NewStore();
            for (int row = 0; row < 2; row++)
                for (int col = 0; col < 3; col++)
                    Seed(path, "INSERT INTO cabinets(name, col, row, coef_type, data) VALUES (@p0, @p1, @p2, @p3, @p4)",
                        "23", col, row, 1, BitConverter.GetBytes((short)(row * 10 + col)));
            Assert.Equal(0, _store.OpenDataBase(path));
            short[] coefs;
            Assert.Equal(0, _store.ReadCommonCoefsFromFile_Cabinet(1, 0, 2, 2, out coefs, "23", 0));
            // Columns 1 to 2 of rows 0 to 1 give 1, 2, then 11, 12.
            Assert.Equal(new short[] { 1, 2, 11, 12 }, coefs);
            // No cabinet is named "24", so nothing matches.
            Assert.NotEqual(0, _store.ReadCommonCoefsFromFile_Cabinet(0, 0, 1, 1, out coefs, "24", 0));
            // Columns 2 to 3 reach column 3, where no cabinet row was seeded.
            Assert.NotEqual(0, _store.ReadCommonCoefsFromFile_Cabinet(2, 0, 2, 1, out coefs, "23", 0));
            _store.CloseDataBase();
        }
    }
}
