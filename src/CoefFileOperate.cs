/*
 * Reads and writes per-pixel screen correction coefficients by calling a native database library
 * through P/Invoke. Methods that take a dirPath open the database, check it, do one read or write
 * and close it again before returning. The methods without a path rely on a database the native
 * library already has open from OpenDataBase, and CloseDataBase must follow them. A native read
 * gives back a status, a pointer and a byte length; on status 0 the bytes are copied into managed
 * arrays and the pointer is released with Marshal.FreeHGlobal. A region is given as a start plus a
 * size and turned into inclusive begin and end pixel columns and rows.
 */
using System;
using System.Runtime.InteropServices;
using Lx.CSharp.Common.Log;
using Nova.LCT.CorrectionProtocol;

namespace MultiLayerCorrectionFileOperate
{
    /// <summary>
    /// Status codes returned as int by the methods below: 0 is success and every failure is
    /// negative. Some read methods return a non-zero native status unchanged instead of one of
    /// these values, so callers should treat any non-zero result as failure.
    /// </summary>
    public enum FileOperateResult
    {
        Success = 0,
        FileIsNotExist = -1,//文件不存在
        OutOfResolutionRange = -2,//超出屏体分辨率范围
        OutOfDataLength = -3,//索引超出矫正系数数据长度范围
        DataLengthError = -4,//数据长度有问题
        DecryptError = -5,//解密异常
        EncryptError = -6,//加密异常
        RaiseAnException = -7,//外部引发了一个异常
        CoefTypeError = -8, //校正系数存储方式异常
        GreatDataBaseFail = -9,//创建数据库失败
        WriteScreenInfoFail = -10,//写屏体信息失败
        SetMultiLayerSizeFail = -11,//设置校多层正数据库Size失败
        WriteMultiLayerCoefFail = -12,//写多层校正系数失败
        WriteWriteCoefFail = -13, //写色度逐点多层校正系数失败
        OpenDataBaseFail = -14, //打开数据库失败
    }
    public class CoefFileOperate
    {
        /// <summary>
        /// Every openDataBase call in the class passes this constant as the password argument.
        /// </summary>
        private const string C_DB_PASSWORD = "<DB_PASSWORD>";

        //统一基础数据文件读取显示屏像素列数，行数与机柜信息
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "openDataBase", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool openDataBase(string passWord, string dirPath);

        /// <summary>
        /// Ends the native session that openDataBase began; the path-taking methods call it in
        /// finally, so it also runs after a failed open.
        /// </summary>
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "dataBaseClose", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void dataBaseClose();

        /// <summary>
        /// dbType is passed by ref, so the native call may change it; GreatDataBase then passes the
        /// resulting value on to writeScreenInfo.
        /// </summary>
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "creatDataBase", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool creatDataBase(string orgDbPath, string tarDir, ref int dbType);

        /// <summary>
        /// Fills the four ref arguments and returns 0 on success; the managed wrappers pass their
        /// own variables in the native order: columns, rows, cabinet count, type.
        /// </summary>
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "readScreenInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int readScreenInfo(ref int pixelCols, ref int pixelRows, ref int cabinetNum, ref int dbType);

        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "writeScreenInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int writeScreenInfo(ref int pixelCols, ref int pixelRows, ref int cabinetNum, ref int dbType);

        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "setCoefSaveType", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setCoefSaveType(ref bool isMultiLayer);
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "getCoefSaveType", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int getCoefSaveType();
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "setDBFileMode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setDBFileMode(ref bool DBAndFile);
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "getDBFileMode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool getDBFileMode();
        /// <summary>
        /// dataLen is a byte count, not an element count; WriteMultiLayerCoefChroma passes twice
        /// the ushort array length.
        /// </summary>
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "writeCoefficients", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int writeCoefficients(ref int begPixCol, ref int begPixRow, ref int endPixCol, ref int endPixRow, ushort[] arrayData, ref int dataLen);

        /// <summary>
        /// On success the native side sets arrayData to a buffer and dataLen to its size in bytes;
        /// callers copy dataLen / 2 shorts from it and free it.
        /// </summary>
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "readCoefficients", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int readCoefficients(ref int begPixCol, ref int begPixRow, ref int endPixCol, ref int endPixRow, ref IntPtr arrayData, ref int dataLen);

        /// <summary>
        /// Both lengths are in bytes: dataLen is the coefficient byte count and layerLen is four
        /// bytes per UInt32 layer entry.
        /// </summary>
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "writeMultiLayerCoefficients", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int writeMultiLayerCoefficients(ref int begPixCol, ref int begPixRow, ref int endPixCol, ref int endPixRow, Byte[] coefs, ref int dataLen, UInt32[] layerList, ref int layerLen);

        /// <summary>
        /// Returns three buffers, each with its own byte length: the coefficient bytes, the
        /// gray-scale list (read as Int32, so length / 4 entries) and the gray-interval bytes.
        /// </summary>
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "readMultiLayerCoefficients", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int readMultiLayerCoefficients(ref int begPixCol, ref int begPixRow, ref int endPixCol, ref int endPixRow, ref IntPtr coefs, ref int dataLen, ref IntPtr layerList, ref int layerLen, ref IntPtr grayIntervalList, ref int IntervalLen);

        /// <summary>
        /// Returns the layer count of the open database; GetUploadLayer reports it directly.
        /// </summary>
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "getMultiLayerSize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int getMultiLayerSize();

        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "setMultiLayerSize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Boolean setMultiLayerSize(ref int val);

        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "writeLowGrayCoefficients", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int writeLowGrayCoefficients(ref int begPixCol, ref int begPixRow, ref int endPixCol, ref int endPixRow, ref IntPtr arrayData, ref int dataLen);

        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "readLowGrayCoefficients", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int readLowGrayCoefficients(ref int begPixCol, ref int begPixRow, ref int endPixCol, ref int endPixRow, ref IntPtr arrayData, ref int dataLen);

        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "setDataBaseCoefSaveType", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setDataBaseCoefSaveType(ref int type);
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "getDataBaseCoefSaveType", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int getDataBaseCoefSaveType();
        [DllImport(@".\MultiLayerCorrectionFileOperate_Cplusplus\gdatabaseimp.dll", EntryPoint = "readCabinetCoefficients", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 readCabinetCoefficients(String cabinetName, ref Int32 begPixCol, ref Int32 begPixRow, ref Int32 endPixCol, ref Int32 endPixRow, ref IntPtr arrayData, ref Int32 dataLen, ref Int32 coefType);

        /// <summary>
        /// Marshal.SizeOf(ushort) is 2, so this is 2 * 8 = 16 bytes.
        /// </summary>
        private readonly int _pixelCoefLen = Marshal.SizeOf(typeof(ushort)) * 8;
        /// <summary>
        /// Marshalled size of the header struct, counting its two fixed eight-element arrays and
        /// the PixelArea2 field.
        /// </summary>
        private readonly int _areaHeaderLen = Marshal.SizeOf(typeof(MultiLayerAreaCoefFileHeader));

        /// <summary>
        /// Opens the database at dirPath, reads its layer count into ploadLayer and closes it
        /// again. It returns false without touching ploadLayer when the open fails, and it sets
        /// ploadLayer to -1 and returns false when an exception is thrown.
        /// </summary>
        public bool GetUploadLayer(string dirPath, ref int ploadLayer)
        {
            try
            {
                bool bRet = openDataBase(C_DB_PASSWORD, dirPath);
                if (!bRet) return bRet;
                // The native value goes to the caller as it is; no range check is applied here.
                ploadLayer = getMultiLayerSize();
            }
            catch (Exception e)
            {
                ploadLayer = -1;
                
                System.Diagnostics.Debug.WriteLine(e.Message);
                Log.LogException(e);
                
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed open.
                dataBaseClose();
            }
            return true;
        }

        /// <summary>
        /// Self-contained read of low-gray coefficients: it opens dirPath, accepts only a database
        /// whose coefficient save type is 2, checks the region against the screen size, copies the
        /// shorts and closes the database in finally. lowGrayCoefficients stays null on every
        /// failure path.
        /// </summary>
        public int ReadLowGrayInfoAndCoefsFromFile(string dirPath, long startX, long startY, long width, long height, out short[] lowGrayCoefficients)
        {
            IntPtr ptrArrayData = IntPtr.Zero;
            lowGrayCoefficients = null;

            try
            {
                bool bRet = openDataBase(C_DB_PASSWORD, dirPath);
                if (!bRet)
                {
                    return (int)FileOperateResult.OpenDataBaseFail;
                }
                //get screen info
                int screenWidth = 0;
                int screenHeight = 0;
                int cabinetNum = 0;
                int dbType = 0;
                // The status is not checked, so the screen size used by the range test below is
                // whatever the native call leaves in these variables, starting from 0.
                readScreenInfo(ref screenWidth, ref screenHeight, ref cabinetNum, ref dbType);

                //判断读取的模式是否正确
                if (getDataBaseCoefSaveType() != 2)
                {
                    // Returning from inside try still runs the finally block, so the database is
                    // closed on this path too.
                    return (int)FileOperateResult.CoefTypeError;
                }

                // The region's far edge, offset plus size, must lie on the screen.
                if (startX + width > screenWidth || startY + height > screenHeight)
                    return (int)FileOperateResult.OutOfResolutionRange;

                int dataLen = 0;
                int pixBegCol = (int)startX;
                int pixBegRow = (int)startY;
                // Ends are inclusive: startX 100 with width 200 gives columns 100 through 299.
                int pixEndCol = (int)(startX + width - 1);
                int pixEndRow = (int)(startY + height - 1);
                int iRet = readLowGrayCoefficients(ref pixBegCol, ref pixBegRow, ref pixEndCol, ref pixEndRow, ref ptrArrayData, ref dataLen);
                // A non-zero native status is returned as it is, not mapped to a
                // FileOperateResult.
                if (iRet != 0) return iRet;
                // dataLen is in bytes, so 600 bytes become 300 Int16 values.
                lowGrayCoefficients = new Int16[dataLen / 2];
                Marshal.Copy(ptrArrayData, lowGrayCoefficients, 0, dataLen / 2);
                // The buffer is freed only after the copy; the managed array is what the caller
                // keeps.
                Marshal.FreeHGlobal(ptrArrayData);
                return iRet;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Log.LogException(e);
                
                return (int)FileOperateResult.RaiseAnException;
            }
            finally
            {
                dataBaseClose();
            }
        }

        /// <summary>
        /// Opens dirPath, reads the width and height into the caller's variables and closes the
        /// database on both the success and failure paths. It returns false when the open or the
        /// read fails; the cabinet count and type are read but discarded.
        /// </summary>
        public bool ReadScreenInfo(string dirPath, ref int screenWidth, ref int screenHeight)
        {
            bool bRet = openDataBase(C_DB_PASSWORD, dirPath);
            if (!bRet) return bRet;

            //get screen info
            int cabinetNum = 0, dbType = 0;
            int iRet = readScreenInfo(ref screenWidth, ref screenHeight, ref cabinetNum, ref dbType);
            if (iRet != 0)
            {
                dataBaseClose();
                return false;
            }
            dataBaseClose();
            return true;
        }

        /// <summary>
        /// Self-contained read for databases whose save type is 1: it opens dirPath, checks the
        /// region against the screen, reads the multi-layer brightness data with its gray-scale and
        /// interval lists, and then reads the common coefficients for the same rectangle. All four
        /// outputs start null, and the database is closed in finally.
        /// </summary>
        public int ReadMultiLayerGrayInfoAndCoefsFromFile(string dirPath, long startX, long startY, long width, long height, out int[] grayScaleList, out Byte[] grayIntervalList, out Byte[] coefArrayMultiCorrectionBright, out short[] coefArrayCommonCorrection)
        {
            IntPtr ptrGrayArrayData = IntPtr.Zero;
            IntPtr grayScaleListPtr = IntPtr.Zero;
            IntPtr grayIntervalListPtr = IntPtr.Zero;

            IntPtr ptrArrayData = IntPtr.Zero;
            grayScaleList = null;
            grayIntervalList = null;
            coefArrayMultiCorrectionBright = null;
            coefArrayCommonCorrection = null;

            try
            {
                bool bRet = openDataBase(C_DB_PASSWORD, dirPath);
                if (!bRet)
                {
                    return (int)FileOperateResult.OpenDataBaseFail;
                }

                //get screen info
                int screenWidth = 0;
                int screenHeight = 0;
                int cabinetNum = 0;
                int dbType = 0;
                // As in the low-gray variant, the status of this read is not checked before the
                // size is used.
                readScreenInfo(ref screenWidth, ref screenHeight, ref cabinetNum, ref dbType);

                //判断读取的模式是否正确
                if (getDataBaseCoefSaveType() != 1)
                {
                    return (int)FileOperateResult.CoefTypeError;
                }

                // The far edge must fit: startX 1800 with width 200 gives 2000, which is rejected
                // on a screen 1920 pixels wide.
                if (startX + width > screenWidth || startY + height > screenHeight)
                    return (int)FileOperateResult.OutOfResolutionRange;

                // dataLen is reused: it first holds the multi-layer byte count, and
                // readCoefficients later overwrites it with the common coefficient byte count.
                int dataLen = 0, grayDataLen=0, grayIntervalLen = 0;
                int pixBegCol = (int)startX;
                int pixBegRow = (int)startY;
                int pixEndCol = (int)(startX + width - 1);
                int pixEndRow = (int)(startY + height - 1);

                int iRet = readMultiLayerCoefficients(ref pixBegCol, ref pixBegRow, ref pixEndCol, ref pixEndRow, ref ptrGrayArrayData, ref dataLen, ref grayScaleListPtr, ref grayDataLen, ref grayIntervalListPtr, ref grayIntervalLen);
                // A failed read hands back no buffers, so its code is returned as it is.
                if (iRet != 0) return iRet;
                
                // Brightness coefficients are copied as raw bytes with no conversion, byte for
                // byte.
                coefArrayMultiCorrectionBright = new Byte[dataLen];
                Marshal.Copy(ptrGrayArrayData, coefArrayMultiCorrectionBright, 0, dataLen);
                Marshal.FreeHGlobal(ptrGrayArrayData);

                // Sends the copied coefficient bytes to Helper.Print with TestLog.LogDebug.
                Helper.Print(coefArrayMultiCorrectionBright, TestLog.LogDebug);

                // grayDataLen counts bytes; 32 bytes give 8 Int32 gray levels.
                grayScaleList = new Int32[grayDataLen / 4];
                Marshal.Copy(grayScaleListPtr, grayScaleList, 0, grayDataLen / 4);
                Marshal.FreeHGlobal(grayScaleListPtr);

                grayIntervalList = new Byte[grayIntervalLen];
                Marshal.Copy(grayIntervalListPtr, grayIntervalList, 0, grayIntervalLen);
                Marshal.FreeHGlobal(grayIntervalListPtr);
                
                if (iRet == 0)
                {
                    // The second read uses the same begin and end values, so both coefficient sets
                    // cover one rectangle.
                    iRet = readCoefficients(ref pixBegCol, ref pixBegRow, ref pixEndCol, ref pixEndRow, ref ptrArrayData, ref dataLen);
                    // If this read fails, the three multi-layer outputs are already filled while
                    // coefArrayCommonCorrection stays null.
                    if (iRet != 0) return iRet;
                    coefArrayCommonCorrection = new Int16[dataLen / 2];
                    Marshal.Copy(ptrArrayData, coefArrayCommonCorrection, 0, dataLen / 2);
                    Marshal.FreeHGlobal(ptrArrayData);
                }
                return iRet;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Log.LogException(e);
                
                return (int)FileOperateResult.RaiseAnException;
            }
            finally
            {
                dataBaseClose();
            }
        }

        /// <summary>
        /// Creates a database from orgDbPath in tarDir and writes the screen size, cabinet count
        /// and type into it. It neither opens nor closes the database through openDataBase or
        /// dataBaseClose, and it maps each failure to its own FileOperateResult.
        /// </summary>
        public int GreatDataBase(string orgDbPath, string  tarDir, int dbType, int screenWidth, int screenHeight,int cabinetNum)
        {
            try
            {
                //创建数据库
                bool bRet = creatDataBase(orgDbPath, tarDir, ref dbType);
                if (!bRet) return (int)FileOperateResult.GreatDataBaseFail;

                //写屏体信息
                int iRet = writeScreenInfo(ref screenWidth, ref screenHeight, ref cabinetNum, ref dbType);
                if (iRet != 0) return (int)FileOperateResult.WriteScreenInfoFail;

                return (int)FileOperateResult.Success;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Log.LogException(e);
                
                return (int)FileOperateResult.RaiseAnException;
            }
        }

        /// <summary>
        /// Opens dirPath, checks that the inclusive end pixel lies on the screen and writes the
        /// multi-layer brightness bytes with their layer list. If either array is null or empty,
        /// nothing is written and Success is still returned. The database is closed in finally.
        /// </summary>
        public int WriteMultiLayerCoefBrightness(string dirPath, int begPixCol, int begPixRow, int endPixCol, int endPixRow, Byte[] coefs, UInt32[] layerList)
        {

            try
            {
                bool bRet = openDataBase(C_DB_PASSWORD, dirPath);
                if (!bRet)
                {
                    return (int)FileOperateResult.OpenDataBaseFail;
                }
                //get screen info
                int screenWidth = 0;
                int screenHeight = 0;
                int cabinetNum = 0;
                int dbType = 0;
                readScreenInfo(ref screenWidth, ref screenHeight, ref cabinetNum, ref dbType);

                // Ends are inclusive, so endPixCol 1919 gives 1920, which fits a screen 1920
                // pixels wide; only the end coordinates are compared with the screen.
                if ((endPixCol + 1) > screenWidth || (endPixRow + 1) > screenHeight)
                    return (int)FileOperateResult.OutOfResolutionRange;

                if (coefs != null && coefs.Length > 0 && layerList != null && layerList.Length > 0)
                {
                    int dataLen = coefs.Length;
                    // The native side takes the layer list length in bytes: 8 layers become 32.
                    int layerLen = 4 * layerList.Length;
                    int iRet = writeMultiLayerCoefficients(ref begPixCol, ref begPixRow, ref endPixCol, ref endPixRow, coefs, ref dataLen, layerList, ref layerLen);
                    // Any non-zero native status is collapsed to WriteMultiLayerCoefFail.
                    if (iRet != 0) return (int)FileOperateResult.WriteMultiLayerCoefFail;
                }
                return (int)FileOperateResult.Success;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Log.LogException(e);
                
                return (int)FileOperateResult.RaiseAnException;
            }
            finally
            {
                dataBaseClose();
            }
        }

        /// <summary>
        /// Works like the brightness write but sends ushort coefficients through writeCoefficients.
        /// An empty or null array again skips the write and returns Success.
        /// </summary>
        public int WriteMultiLayerCoefChroma(string dirPath, int begPixCol, int begPixRow, int endPixCol, int endPixRow, ushort[] arrayData)
        {

            try
            {
                bool bRet = openDataBase(C_DB_PASSWORD, dirPath);
                if (!bRet)
                {
                    return (int)FileOperateResult.OpenDataBaseFail;
                }
                //get screen info
                int screenWidth = 0;
                int screenHeight = 0;
                int cabinetNum = 0;
                int dbType = 0;
                readScreenInfo(ref screenWidth, ref screenHeight, ref cabinetNum, ref dbType);

                if ((endPixCol + 1) > screenWidth || (endPixRow + 1) > screenHeight)
                    return (int)FileOperateResult.OutOfResolutionRange;

                if (arrayData != null && arrayData.Length > 0)
                {
                    // 1000 ushort values are passed as a byte length of 2000.
                    int dataLen = 2 * arrayData.Length;
                    int iRet = writeCoefficients(ref begPixCol, ref begPixRow, ref endPixCol, ref endPixRow, arrayData, ref dataLen);
                    if (iRet != 0) return (int)FileOperateResult.WriteWriteCoefFail;
                }
                return (int)FileOperateResult.Success;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Log.LogException(e);
                
                return (int)FileOperateResult.RaiseAnException;
            }
            finally
            {
                dataBaseClose();
            }
        }

        /// <summary>
        /// Opens a database that stays open for the path-less read methods until CloseDataBase is
        /// called.
        /// </summary>
        public int OpenDataBase(string dirPath)
        {
            try
            {
                return openDataBase(C_DB_PASSWORD, dirPath) ? (int)FileOperateResult.Success : (int)FileOperateResult.OpenDataBaseFail;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                
                Log.LogException(e);
                return (int)FileOperateResult.RaiseAnException;
            }
        }

        public void CloseDataBase()
        {
            dataBaseClose();
        }

        /// <summary>
        /// Path-less read that needs an open database. It does no save-type or screen-bound check,
        /// so the rectangle goes straight to the native call; the output stays null on a non-zero
        /// status or an exception.
        /// </summary>
        public int ReadCommonCoefsFromFile_Screen(long startX, long startY, long width, long height, out short[] coefArrayCommonCorrection)
        {
            IntPtr ptrArrayData = IntPtr.Zero;
            coefArrayCommonCorrection = null;

            try
            {
                int dataLen = 0;
                int pixBegCol = (int)startX;
                int pixBegRow = (int)startY;
                int pixEndCol = (int)(startX + width - 1);
                int pixEndRow = (int)(startY + height - 1);

                int iRet = readCoefficients(ref pixBegCol, ref pixBegRow, ref pixEndCol, ref pixEndRow, ref ptrArrayData, ref dataLen);
                // A failed read hands back no buffer, so its code is returned as it is.
                if (iRet != 0) return iRet;
                coefArrayCommonCorrection = new Int16[dataLen / 2];
                Marshal.Copy(ptrArrayData, coefArrayCommonCorrection, 0, dataLen / 2);
                Marshal.FreeHGlobal(ptrArrayData);
                return iRet;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Log.LogException(e);
                
                return (int)FileOperateResult.RaiseAnException;
            }
        }

        /// <summary>
        /// Same as the screen read but scoped to the named cabinet through readCabinetCoefficients.
        /// coefType is passed by ref, but any change the native call makes to it is not seen by the
        /// caller, because the parameter is not ref here.
        /// </summary>
        public int ReadCommonCoefsFromFile_Cabinet(long startX, long startY, long width, long height, out short[] coefArrayCommonCorrection, String cabinetName, Int32 coefType)
        {
            IntPtr ptrArrayData = IntPtr.Zero;
            coefArrayCommonCorrection = null;

            try
            {
                int dataLen = 0;
                int pixBegCol = (int)startX;
                int pixBegRow = (int)startY;
                // For a region starting at 10 with width 20, the end column is 29.
                int pixEndCol = (int)(startX + width - 1);
                int pixEndRow = (int)(startY + height - 1);

                int iRet = readCabinetCoefficients(cabinetName, ref pixBegCol, ref pixBegRow, ref pixEndCol, ref pixEndRow, ref ptrArrayData, ref dataLen, ref coefType);
                if (iRet != 0) return iRet;
                coefArrayCommonCorrection = new Int16[dataLen / 2];
                Marshal.Copy(ptrArrayData, coefArrayCommonCorrection, 0, dataLen / 2);
                Marshal.FreeHGlobal(ptrArrayData);
                return iRet;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Log.LogException(e);
                
                return (int)FileOperateResult.RaiseAnException;
            }
        }

        /// <summary>
        /// Needs a database already opened with OpenDataBase. The buffers are copied only when the
        /// native read returns 0; otherwise its code is returned and the outputs stay null.
        /// </summary>
        public int ReadMultiLayerCoefsFromFile(long startX, long startY, long width, long height, out int[] grayScaleList, out byte[] grayIntervalList, out byte[] coefArrayMultiCorrectionBright)
        {
            //存储亮度多层校正系数
            IntPtr ptrGrayArrayData = IntPtr.Zero;
            // Filled by the native call with the gray-scale list buffer, whose length is in bytes.
            IntPtr grayScaleListPtr = IntPtr.Zero;
            // Filled with the gray-interval buffer, whose length is also in bytes.
            IntPtr grayIntervalListPtr = IntPtr.Zero;
            grayScaleList = null;
            grayIntervalList = null;
            coefArrayMultiCorrectionBright = null;

            try
            {
                int dataLen = 0, grayDataLen = 0, grayIntervalLen = 0;
                int pixBegCol = (int)startX;
                int pixBegRow = (int)startY;
                int pixEndCol = (int)(startX + width - 1);
                int pixEndRow = (int)(startY + height - 1);

                int iRet = readMultiLayerCoefficients(ref pixBegCol, ref pixBegRow, ref pixEndCol, ref pixEndRow, ref ptrGrayArrayData, 
                    ref dataLen, ref grayScaleListPtr, ref grayDataLen, ref grayIntervalListPtr, ref grayIntervalLen);
                if (iRet != 0) return iRet;

                coefArrayMultiCorrectionBright = new byte[dataLen];
                Marshal.Copy(ptrGrayArrayData, coefArrayMultiCorrectionBright, 0, dataLen);
                Marshal.FreeHGlobal(ptrGrayArrayData);
                // Sends the copied coefficient bytes to Helper.Print with TestLog.LogDebug, as the
                // dirPath variant does.
                Helper.Print(coefArrayMultiCorrectionBright, TestLog.LogDebug);

                // Byte length divided by 4 gives the Int32 count: 32 bytes become 8 entries.
                grayScaleList = new Int32[grayDataLen / 4];
                Marshal.Copy(grayScaleListPtr, grayScaleList, 0, grayDataLen / 4);
                Marshal.FreeHGlobal(grayScaleListPtr);

                grayIntervalList = new Byte[grayIntervalLen];
                Marshal.Copy(grayIntervalListPtr, grayIntervalList, 0, grayIntervalLen);
                Marshal.FreeHGlobal(grayIntervalListPtr);

                return iRet;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Log.LogException(e);
                
                return (int)FileOperateResult.RaiseAnException;
            }
        }

        /// <summary>
        /// Path-less low-gray read that needs an open database. Unlike the dirPath variant, it
        /// skips the save-type and bounds checks. It returns the native status and copies the
        /// shorts only when that status is 0.
        /// </summary>
        public int ReadLowGrayCoefsFromFile(long startX, long startY, long width, long height, out short[] lowGrayCoefficients)
        {
            IntPtr ptrArrayData = IntPtr.Zero;
            lowGrayCoefficients = null;

            try
            {
                int dataLen = 0;
                int pixBegCol = (int)startX;
                int pixBegRow = (int)startY;
                int pixEndCol = (int)(startX + width - 1);
                int pixEndRow = (int)(startY + height - 1);

                int iRet = readLowGrayCoefficients(ref pixBegCol, ref pixBegRow, ref pixEndCol, ref pixEndRow, ref ptrArrayData, ref dataLen);
                if (iRet == 0)
                {
                    lowGrayCoefficients = new Int16[dataLen / 2];
                    Marshal.Copy(ptrArrayData, lowGrayCoefficients, 0, dataLen / 2);
                    Marshal.FreeHGlobal(ptrArrayData);
                }
                return iRet;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                
                Log.LogException(e);
                return (int)FileOperateResult.RaiseAnException;
            }
        }

        /// <summary>
        /// Reads screen info from the already open database. The outputs are declared as width,
        /// height, type, cabinet count, but the native call takes them as columns, rows, cabinet
        /// count, type, so each variable is passed by name in that order.
        /// </summary>
        public int ReadScreenInfo(out int screenWidth, out int screenHeight, out int dbType, out int cabinetNum)
        {
            // The outputs are zeroed first so that they hold defined values if the native call
            // throws.
            screenWidth = 0;
            screenHeight = 0;
            dbType = 0;
            cabinetNum = 0;
            try
            {
                int iRet = readScreenInfo(ref screenWidth, ref screenHeight, ref cabinetNum, ref dbType);
                return iRet;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                
                Log.LogException(e);
                return (int)FileOperateResult.RaiseAnException;
            }
        }

        /// <summary>
        /// Opens a fixed test database, reads a 304 x 152 region at the origin and then 152 x 152
        /// regions at (200,200) and (400,400), then closes it. The results and statuses are not
        /// examined.
        /// </summary>
        private void TestCommonCoefs_Screen()
        {
            String dirPath = "D:\\测试\\数据库\\逐点\\960x1080.db";
            long beginX = 0;
            long beginY = 0;
            long screenWidth = 304;
            long screenHeight = 152;
            OpenDataBase(dirPath);
            int iRet;
            short[] coefArrayCommonCorrection;
            iRet = ReadCommonCoefsFromFile_Screen(beginX, beginY, screenWidth, screenHeight, out coefArrayCommonCorrection);
            short[] coefArrayCommonCorrection2;
            iRet = ReadCommonCoefsFromFile_Screen(200, 200, screenWidth/2, screenHeight, out coefArrayCommonCorrection2);
            short[] coefArrayCommonCorrection3;
            iRet = ReadCommonCoefsFromFile_Screen(400, 400, screenWidth/2, screenHeight, out coefArrayCommonCorrection3);
            CloseDataBase();
        }

        /// <summary>
        /// Reads cabinet "23" from a fixed test database, first as a 304 x 152 region from the
        /// origin and then as 20 x 30 at (10,15), which covers columns 10 to 29 and rows 15 to 44.
        /// </summary>
        private void TestCommonCoefs_Cabinet()
        {
            String dirPath = "D:\\测试\\数据库\\逐点\\304xiangti.db";
            long beginX = 0;
            long beginY = 0;
            long screenWidth = 304;
            long screenHeight = 152;
            String cabinetName = "23";
            Int32 coefType = 0;
            OpenDataBase(dirPath);
            int iRet;
            short[] coefArrayCommonCorrection;
            iRet = ReadCommonCoefsFromFile_Cabinet(beginX, beginY, screenWidth, screenHeight, out coefArrayCommonCorrection, cabinetName, coefType);
            short[] coefArrayCommonCorrection2;
            iRet = ReadCommonCoefsFromFile_Cabinet(10, 15, 20, 30, out coefArrayCommonCorrection2, cabinetName, coefType);
            CloseDataBase();
        }

        /// <summary>
        /// Runs only the cabinet test; TestCommonCoefs_Screen is not called from here.
        /// </summary>
        public void RunTest2()
        {
            TestCommonCoefs_Cabinet();
        }

    }
}
