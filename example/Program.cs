using System;
using System.IO;
using System.Linq;
using MultiLayerCorrectionFileOperate;

namespace Example
{
    /// <summary>
    /// Creates a store for an 8 x 4 screen, writes chroma and four-layer brightness coefficients
    /// for the whole screen, then reads the screen size, the layer count and a 3 x 2 sub-region
    /// back and prints them.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            const int width = 8, height = 4;
            string path = Path.Combine(Path.GetTempPath(), "example.db");
            CoefFileOperate store = new CoefFileOperate();

            int ret = store.GreatDataBase("", path, 1, width, height, 2);
            Console.WriteLine("GreatDataBase: " + ret);
            store.CloseDataBase();

            // Chroma: eight ushort a pixel, pixel index * 10 + coefficient index.
            ushort[] chroma = new ushort[width * height * 8];
            for (int i = 0; i < chroma.Length; i++)
                chroma[i] = (ushort)(i / 8 * 10 + i % 8);
            Console.WriteLine("WriteMultiLayerCoefChroma: " + store.WriteMultiLayerCoefChroma(path, 0, 0, width - 1, height - 1, chroma));

            // Brightness: one byte a gray level a pixel, the column times the layer plus the row.
            uint[] grays = { 16, 64, 128, 255 };
            byte[] brightness = new byte[width * height * grays.Length];
            for (int i = 0; i < brightness.Length; i++)
            {
                int pixel = i / grays.Length, layer = i % grays.Length;
                brightness[i] = (byte)(pixel % width * (layer + 1) + pixel / width);
            }
            Console.WriteLine("WriteMultiLayerCoefBrightness: " + store.WriteMultiLayerCoefBrightness(path, 0, 0, width - 1, height - 1, brightness, grays));

            int layers = 0;
            store.GetUploadLayer(path, ref layers);
            Console.WriteLine("GetUploadLayer: " + layers);

            int screenWidth = 0, screenHeight = 0;
            store.ReadScreenInfo(path, ref screenWidth, ref screenHeight);
            Console.WriteLine("ReadScreenInfo: " + screenWidth + " x " + screenHeight);

            int[] grayScaleList;
            byte[] grayIntervalList, bright;
            short[] common;
            ret = store.ReadMultiLayerGrayInfoAndCoefsFromFile(path, 2, 1, 3, 2, out grayScaleList, out grayIntervalList, out bright, out common);
            Console.WriteLine("ReadMultiLayerGrayInfoAndCoefsFromFile (columns 2-4, rows 1-2): " + ret);
            Console.WriteLine("  gray levels: " + string.Join(" ", grayScaleList));
            Console.WriteLine("  gray intervals: " + string.Join(" ", grayIntervalList));
            for (int p = 0; p < bright.Length / grays.Length; p++)
                Console.WriteLine("  column " + (2 + p % 3) + ", row " + (1 + p / 3) + ": brightness "
                    + string.Join(" ", bright.Skip(p * grays.Length).Take(grays.Length))
                    + "; chroma " + string.Join(" ", common.Skip(p * 8).Take(8)));
            return ret;
        }
    }
}
