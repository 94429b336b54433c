/*
 * Static helpers for converting dates, bytes, structs, tables and objects, running cmd.exe or
 * batch files and reading their standard output, and for small IP, JSON-text, date-string and file
 * tasks. The class has no fields, so each method works only on its arguments and on whatever OS
 * resource it touches. Several methods are each other's inverse. BuildUInt16 and BuildUInt32 read
 * the little-endian bytes that UshortToBytes and UintToBytes write. StructToBytes and
 * BytesToStruct round-trip a marshalable struct. IntToIp and IpToInt convert between an int and
 * dotted text with the high byte first. SaveTable writes an XML file with its schema, which
 * LoadTable needs to rebuild the columns.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Data.SqlClient;
using System.Linq;
using System.Collections;
using System.Threading.Tasks;
using Lx.CSharp.Common.Log;
namespace MultiLayerCorrectionFileOperate
{
    /// <summary>
    /// Has only static members and no fields, so no call depends on an earlier call to this class.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// 计算转化秒
        /// </summary>
        /// <param name="xdatenow"></param>
        /// <returns></returns>
        public static UInt32 xDateSeconds(DateTime xdatenow)
        {
            // Adds seconds since the 1970 epoch field by field from the DateTime's calendar
            // values. Kind and milliseconds are ignored, so a local time counts from local
            // midnight of the epoch, not from UTC.
            Int64 _Second = 0;                                      //秒
            Int32 _Minute = 60;                                     //分
            Int32 _Hour = 3600;                                     //时
            Int64 _Day = 86400;                                     //天
            Int32 _EpochYear = 1970;                                //起始年
            // Entry m-1 is the number of days before month m in a common year. For March,
            // months[2] is 59, which is 31 + 28.
            Int32[] months = new Int32[12] { 0, 31, 59, 90,         //平年月份天数
                120, 151, 181, 212, 243, 273, 304, 334 };         //平年月份天数
            Int32[] years = new Int32[2] { 365, 366 };              //平年和闰年的总天数
            Int32 _LeapYearCnt = 0;                                 //闰年的计算 

            _Second += xdatenow.Second;
            _Second += xdatenow.Minute * _Minute;
            _Second += xdatenow.Hour * _Hour;
            // Day 1 of a month adds no whole day, so the day count is Day - 1. On the 10th, nine
            // days of 86400 seconds are added.
            _Second += (xdatenow.Day - 1) * _Day;
            if (DateTime.IsLeapYear(xdatenow.Year) && xdatenow.Month > 2)
            {
                // months holds the days before each month in a common year; in a leap year one
                // extra day is added for the months after February.
                _Second += (months[xdatenow.Month - 1] + 1) * _Day;
            }
            else
            {
                // Also taken for January and February of a leap year, because the leap day has not
                // been reached yet.
                _Second += months[xdatenow.Month - 1] * _Day;
            }
            // Counts the whole years from 1970 up to, but not including, the date's own year. That
            // year's days are already counted by the month and day steps.
            Int32 _YearCount = xdatenow.Year - _EpochYear;
            for (Int32 i = 0; i < _YearCount; i++)
            {
                // Counts leap years in the half-open range [1970, Year). For Year 2024 this gives
                // 54 years, 13 of them leap.
                if (DateTime.IsLeapYear(_EpochYear + i))
                {
                    _LeapYearCnt++;
                }
            }
            // For Year 2024, 41 * 365 + 13 * 366 = 19723 days, which is 19723 * 86400 seconds
            // before adding the month, day and time parts.
            _Second += ((_YearCount - _LeapYearCnt) * years[0] +
                _LeapYearCnt * years[1]) * _Day;

            // _Second is Int64, so dates up to 2106-02-07 06:28:15 fit the UInt32 result; a later
            // date, or one before 1970, is out of its range and Convert.ToUInt32 throws.
            return Convert.ToUInt32(_Second);
        }
        //4个uint8_t类型的数组组成一个uint32_t，使用小端模式
        /// <summary>
        /// 4个uint8_t类型的数组组成一个uint32_t，使用小端模式
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="b3"></param>
        /// <param name="b4"></param>
        /// <returns></returns>
        public static uint BuildUInt32(byte b1, byte b2, byte b3, byte b4)
        {
            // b1 becomes the least significant byte and b4 the most significant. For bytes 0x78,
            // 0x56, 0x34, 0x12 the result is 0x12345678.
            uint value = b4;
            value <<= 8;
            value |= b3;
            value <<= 8;
            value |= b2;
            value <<= 8;
            value |= b1;

            return value;
        }

        /// <summary>
        /// 四字节的UTC时间转换  （秒）
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>

        public static DateTime GetGMTDateTime(Int64 Value)
        {
            // Splits Value into 365-day years, then a day, hour, minute and second within the
            // remainder. The date is built at the start of the computed year, and the day offset,
            // less the leap days, is then added.
            Int64 DateY = 1970;
            Int64 DateM = 1;
            Int64 DateD = 1;
            Int64 DateH = 0;
            Int64 DateN = 0;
            Int64 DateS = 0;
            Int64 offsetYear = 0;
            Int64 offsetDate = 0;
            Int64 offsetHour = 0;
            Int64 offsetMinute = 0;
            Int64 offsetSecond = 0;

            // The year count divides by 365 days, so leap days are not counted here; the leapYears
            // loop below subtracts one day per leap year between 1970 and the computed year.
            // Example: 86400*366 gives offsetYear 1, offsetDate 1, leapYears 0, so 1971-01-02.
            offsetYear = (Value / 365 / 24 / 60 / 60);
            DateY += offsetYear;

            // Whole days left in the current 365-day year. For Value 1704067200: 54 years use
            // 1702944000 seconds, and the remaining 1123200 seconds give 13 days.
            offsetDate = (Value % (365 * 24 * 60 * 60) / 24 / 60 / 60);
            int leapYears = 0;//闰年
            // DateTime.IsLeapYear, as in xDateSeconds, so century years like 2100 are not counted.
            for (int i = 1970; i < DateY; i++)
            {
                //是闰年
                if (DateTime.IsLeapYear(i))
                { leapYears += 1; }
            }


            // Each later field takes the remainder after the larger units: seconds within the day,
            // divided by 3600, give the hour.
            offsetHour = (Value % (365 * 24 * 60 * 60) % (24 * 60 * 60) / 60 / 60);
            DateH += offsetHour;
            offsetMinute = (Value % (365 * 24 * 60 * 60) % (24 * 60 * 60) % (60 * 60) / 60);
            DateN += offsetMinute;

            offsetSecond = (Value % (365 * 24 * 60 * 60) % (24 * 60 * 60) % (60 * 60) % 60);
            DateS += offsetSecond;

            // The year is cast to int. DateTime throws ArgumentOutOfRangeException when the year
            // passes 9999. The result has DateTimeKind.Unspecified.
            DateTime dt = new DateTime((int)DateY, (int)DateM, (int)DateD, (int)DateH, (int)DateN, (int)DateS);
            // AddDays can step back across the start of the year. For Value 1704067200, 13 days
            // less 13 leap years gives day 0, which is the first day of year 2024.
            DateTime dt2 = dt.AddDays(offsetDate - leapYears);
            return dt2;
        }

        /// <summary>
        /// 获取本机IP.
        /// </summary>
        /// <returns></returns>
        public static string GetInternalIP()
        {
            // A failure in host-name resolution is caught, and the method returns an empty string
            // instead of throwing.
            try
            {
                // Returned as it is when the host resolves but none of its addresses is IPv4.
                string _ipAddress = "？";
                IPHostEntry localHost = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress _ipAddr in localHost.AddressList)
                {
                    // Only IPv4 addresses are taken. The first one in AddressList order wins, and
                    // IPv6 entries are skipped.
                    if (_ipAddr.AddressFamily == AddressFamily.InterNetwork)
                    {
                        _ipAddress = _ipAddr.ToString();
                        break;
                    }
                }
                return _ipAddress;
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Unix时间转换为C#时间
        /// </summary>
        /// <param name="timeStamp">Unix时间戳格式</param>
        /// <returns>C#格式时间</returns>
        public static DateTime FromUnixTime(int timeStamp)
        {
            // The base is 08:00 on the epoch day, so the result is eight hours later than plain
            // UTC epoch seconds. timeStamp 0 gives 08:00:00, and 3600 gives 09:00:00.
            DateTime dt = new DateTime(1970, 1, 1, 8, 0, 0);
            return dt.AddSeconds(timeStamp);
        }
        /// <summary>
        /// C# 时间类型转换Unix时间
        /// </summary>
        /// <param name="tm">DateTime时间格式</param>
        /// <returns>Unix时间戳格式</returns>
        public static int ConvertToUnixTime(DateTime tm)
        {
            // Uses the same 08:00 base as FromUnixTime, so the two methods are inverses. A time of
            // 09:00 on the epoch day gives 3600.
            DateTime dt = new DateTime(1970, 1, 1, 8, 0, 0);
            // Convert.ToInt32 rounds fractional seconds to the nearest even integer. It throws
            // OverflowException when the span exceeds the Int32 range.
            return Convert.ToInt32((tm - dt).TotalSeconds);
        }
        /// <summary>
        /// 截取字符串，从指定下标开始，截取指定的长度
        /// </summary>
        /// <param name="bytes">需要截取的字符串</param>
        /// <param name="index">开始下表</param>
        /// <param name="len">截取的长度</param>
        /// <returns></returns>
        public static byte[] SubBytes(byte[] bytes, int index, int len)
        {
            // Copies bytes[index] through bytes[index + len - 1]. For a 6-byte array, index 2 and
            // len 3 give bytes 2, 3 and 4. A range past the end throws IndexOutOfRangeException,
            // and a negative len throws OverflowException at allocation.
            byte[] subbyte = new byte[len];
            int n = 0;
            for (int i = index; i < len + index; i++)
            {
                subbyte[n] = bytes[i];
                n++;
            }
            return subbyte;
        }

        /// <summary>
        /// 截取字符串，从指定下标截取到结束。（包括指定下标的数据）
        /// </summary>
        /// <param name="bytes">需要截取的字符串</param>
        /// <param name="index">开始下表</param>
        /// <returns></returns>
        public static byte[] SubBytes(byte[] bytes, int index)
        {
            // Takes everything from index to the end. An index equal to the array length gives an
            // empty array.
            int len = bytes.Length - index;
            byte[] subbyte = new byte[len];
            int n = 0;
            for (int i = index; i < len + index; i++)
            {
                subbyte[n] = bytes[i];
                n++;
            }
            return subbyte;
        }


        ///<summary>
        ///结构体转byte数组
        ///</summary>
        ///<param name="obj">要转换的结构体</param>
        ///<returns>转换后的byte数组</returns>
        public static byte[] StructToBytes(object obj)
        {
            //得到结构体的大小

            int size = Marshal.SizeOf(obj);
            //创建byte数组大小。
            byte[] bytes = new byte[size];
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将结果体拷贝到分配好的内存空间
            Marshal.StructureToPtr(obj, structPtr, false);
            //从内存空间拷贝到byte数组
            Marshal.Copy(structPtr, bytes, 0, size);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            //返回byte数组
            return bytes;

        }

        ///<summary>
        ///byte数组转结构体
        ///</summary>
        ///<param name="bytes">byte数组</param>
        ///<param name="type">结构体类型</param>
        ///<returns>转换后的结构体</returns>
        public static T BytesToStruct<T>(byte[] bytes)
        {
            // Only the first SizeOf(T) bytes are used, and any extra bytes are ignored. A shorter
            // array makes Marshal.Copy throw.
            Type type = typeof(T);
            //得到结构体的大小
            int size = Marshal.SizeOf(type);
            //分配结构体大小的内存空间

            IntPtr structPtr = Marshal.AllocHGlobal(size);

            // The finally frees the unmanaged buffer whether PtrToStructure succeeds or throws, so
            // no path leaks it.
            try
            {
                //将byte数组拷贝到分配好的内存空间
                Marshal.Copy(bytes, 0, structPtr, size);
                //将内存空间转换为目标结构体

                return (T)Marshal.PtrToStructure(structPtr, type);
            }
            finally
            {
                //释放内存空间
                Marshal.FreeHGlobal(structPtr);
            }
        }



        ///<summary>
        ///byte数组转结构体
        ///</summary>
        ///<param name="bytes">byte数组</param>
        ///<param name="type">结构体类型</param>
        ///<returns>转换后的结构体</returns>
        public static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(strcutType);
            //分配结构体大小的内存空间

            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将byte数组拷贝到分配好的内存空间
            try
            {
                // As in the generic overload, the array must hold at least SizeOf(strcutType)
                // bytes.
                Marshal.Copy(bytes, 0, structPtr, size);
                // The struct comes back boxed as object, and the caller casts it to the real type.
                return Marshal.PtrToStructure(structPtr, strcutType);
            }
            finally
            {
                //释放内存空间
                Marshal.FreeHGlobal(structPtr);
            }

        }

        /// <summary>
        /// 比较dataTable是否相同
        /// 必须确定是同一张表
        ///</summary>
        public static bool CompareTable(DataTable dtOne, DataTable dtTwo)
        {
            // Tables are equal only when they hold the same multiset of rows by column value. Row
            // order is ignored.
            bool bRet = false;

            // Two null tables are also reported as not equal.
            if (dtOne==null || dtTwo==null) return false;
            // A cheap count check that lets different sizes skip the LINQ comparison.
            if (dtOne.Rows.Count != dtTwo.Rows.Count) return false;

            try
            {
                // Except with DataRowComparer compares column values, and it also removes
                // duplicates, so the repeat count of each row of dtOne is compared with dtTwo's too.
                var exceptRows1 = (from row in dtOne.AsEnumerable()
                                   select row).Except(from row in dtTwo.AsEnumerable()
                    select row, DataRowComparer.Default);

                var exceptRows2 = (from row in dtTwo.AsEnumerable()
                                   select row).Except(from row in dtOne.AsEnumerable()
                                                        select row, DataRowComparer.Default);

                // Groups dtTwo's rows by value, so that rowsTwo[row] is the number of copies of an
                // equal row.
                var rowsTwo = dtTwo.AsEnumerable().ToLookup(row => row, DataRowComparer.Default);
                // For dtOne {A, A, B} and dtTwo {A, B, B}, both Except sets are empty, but A
                // counts 2 against 1, so the result is false.
                bRet = (exceptRows1.Count() <= 0 && exceptRows2.Count() <= 0)
                    && dtOne.AsEnumerable().GroupBy(row => row, DataRowComparer.Default).All(rows => rows.Count() == rowsTwo[rows.Key].Count());
            }
            catch (Exception)
            {
                // Any exception raised while comparing rows makes the tables count as different.
                bRet = false;
            }

            return bRet;
        }


        /// <summary>
        /// 比较dataTable是否相同
        /// 必须确定是同一张表
        ///</summary>
        public static bool CompareTable(DataTable dtOne, DataTable dtTwo,
            out DataTable dtNew,out DataTable dtUpdate,out DataTable dtDelete,string[] keys)
        {
            // Every out parameter starts as null, so each return path leaves all three assigned.
            dtNew = null;
            dtUpdate = null;
            dtDelete = null;
            // A null table and a table with no rows are both treated as empty.
            bool isDtOneEmpty = (dtOne == null || dtOne.Rows.Count<=0);
            bool isDtTwoEmpty = (dtTwo == null || dtTwo.Rows.Count <= 0);

            if (isDtOneEmpty && isDtTwoEmpty)
            {
                // Both tables empty: they are equal, and all three outputs stay null.
                return true;
            }
            else if (isDtOneEmpty && !isDtTwoEmpty)
            {
                // dtNew is the caller's dtTwo itself, not a copy, so changing it changes dtTwo.
                dtNew = dtTwo;
                return false;
            }
            else if (!isDtOneEmpty && isDtTwoEmpty)
            {
                // Likewise, dtDelete refers to dtOne itself.
                dtDelete = dtOne;
                return false;
            }
            else
            {
                // Clone copies only the schema, so each output starts empty with dtTwo's columns,
                // ready for ImportRow.
                dtNew = dtTwo.Clone();
                dtUpdate = dtTwo.Clone();
                dtDelete = dtTwo.Clone();
                try
                {
                    // Rows of dtOne with no row of equal values in dtTwo. Each was either removed
                    // or changed.
                    var exceptRows1 = (from row in dtOne.AsEnumerable()
                                    select row).Except(from row in dtTwo.AsEnumerable()
                                    select row, DataRowComparer.Default);

                    // Rows of dtTwo with no row of equal values in dtOne. Each was either added or
                    // changed.
                    var exceptRows2 = (from row in dtTwo.AsEnumerable()
                                    select row).Except(from row in dtOne.AsEnumerable()
                                      select row, DataRowComparer.Default);

                    // Unlike the first overload, neither row counts nor duplicate counts are
                    // checked here. Tables with the same distinct rows return true.
                    if (exceptRows1.Count() <= 0 && exceptRows2.Count() <= 0) return true;
                    //处理删除
                    foreach (var item in exceptRows1)
                    {                        
                        // A removed dtOne row has key values that no longer appear in dtTwo. A
                        // changed row is still found by key and is handled in the next loop.
                        DataRow[] rows = dtTwo.Select(GetSelectStr(keys, item));
                        if (rows == null || rows.Length == 0)
                            dtDelete.ImportRow(item);
                    }
                    //2.处理添加修改
                    foreach (var item in exceptRows2)
                    {
                        // For keys {"Id"}, dtOne {1,a},{2,b} and dtTwo {1,x},{3,c}: {2,b} goes to
                        // dtDelete, {1,x} to dtUpdate and {3,c} to dtNew.
                        DataRow[] rows = dtOne.Select(GetSelectStr(keys, item));
                        if (rows == null || rows.Length == 0)
                            dtNew.ImportRow(item);
                        else
                            dtUpdate.ImportRow(item);
                    }
                    return false;
                }
                catch (Exception)
                {
                    // An exception, such as a key column missing from a table, is reported as
                    // "different", as in the overload above.
                    return false;
                }
            }

           
        }


        /// <summary>
        /// Builds a DataTable.Select filter such as Id='7' and Type='A' that matches every key
        /// column of row. With null or empty keys the filter is empty, Select returns all rows, and
        /// CompareTable then sends every differing row to dtUpdate.
        /// </summary>
        static string GetSelectStr(string[] keys, DataRow row)
        {
            if (keys == null || keys.Length == 0) return string.Empty;
            else
            {
                string strFilter = string.Empty;
                foreach (string key in keys)
                {
                    // Each value is compared as a quoted string literal. Single quotes are
                    // doubled, so a value like it's becomes 'it''s' and stays inside the literal.
                    strFilter += string.Format("{0}='{1}' and ", key, row[key].ToString().Replace("'", "''"));
                }
                // Removes the trailing " and " that the loop leaves after the last key.
                strFilter = strFilter.Remove(strFilter.Length - " and ".Length);
                return strFilter;
            }
        }



        /// <summary>
        /// 判断 vNum 是否为符合标准
        /// </summary>
        /// <param name="vNum"></param>
        /// <returns></returns>
        public static bool IsValidVehicleNum(String vNum)
        {
            // The pattern is alternatives joined by |, with no ^ or $ anchors.
            String _regexPattern = @"([京津沪渝冀豫云辽黑湘皖鲁新苏浙赣鄂桂甘晋蒙陕吉闽贵粤青藏川宁琼]{1}(([A-HJ-Z]{1}[A-HJ-NP-Z0-9]{5})|([A-HJ-Z]{1}(([DF]{1}[A-HJ-NP-Z0-9]{1}[0-9]{4})|([0-9]{5}[DF]{1})))|([A-HJ-Z]{1}[A-D0-9]{1}[0-9]{3}警)))|([0-9]{6}使)|((([沪粤川云桂鄂陕蒙藏黑辽渝]{1}A)|鲁B|闽D|蒙E|蒙H)[0-9]{4}领)|(WJ[京津沪渝冀豫云辽黑湘皖鲁新苏浙赣鄂桂甘晋蒙陕吉闽贵粤青藏川宁琼·•]{1}[0-9]{4}[TDSHBXJ0-9]{1})|([VKHBSLJNGCE]{1}[A-DJ-PR-TVY]{1}[0-9]{5})";

            // Regex.IsMatch is true when a match is found anywhere in vNum. A null vNum throws
            // ArgumentNullException.
            return Regex.IsMatch(vNum, _regexPattern);
        }
        /// <summary>
        /// 字节流转字符串(Byte[]→Ascll编码)
        /// </summary>
        /// <param name="array">待转换字节流</param>
        /// <returns></returns>
        public static string ByteArrayToString(byte[] array)
        {
            // Bytes 0–127 are decoded one at a time as ASCII. Each run of bytes above 127 is
            // gathered and decoded in one GBK call, so multi-byte characters stay together. For
            // {0x41, 0xC4, 0xE3, 0x42} the result is "A", then the GBK decoding of C4 E3, then
            // "B".
            string str = string.Empty;
            List<byte> list = new List<byte>();

            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] <= 127)
                {
                    // Pending high bytes are flushed before the ASCII character is appended, so
                    // the output keeps the input order.
                    if (list.Count != 0)
                    {
                        str += ChrGbk(list.ToArray());
                        list.Clear();
                    }

                    str += Chr(array[i]);
                }
                else
                {
                    list.Add(array[i]);
                }
            }
            // A trailing run of high bytes has no ASCII byte after it to trigger a flush, so it is
            // flushed here.
            if (list.Count != 0)
            {
                str += ChrGbk(list.ToArray());
            }
            return str;
        }

        /// <summary>
        /// 将编码转换成字符
        /// </summary>
        /// <param name="asciiCode"></param>
        /// <returns></returns>
        private static string Chr(int asciiCode)
        {
            // Accepts 0–255, but ASCIIEncoding turns any byte above 127 into '?'.
            // ByteArrayToString passes only bytes up to 127.
            if (asciiCode >= 0 && asciiCode <= 255)
            {
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                byte[] byteArray = new byte[] { (byte)asciiCode };
                return asciiEncoding.GetString(byteArray);
            }
            throw new Exception("ASCII Code is not valid.");
        }

        /// <summary>
        /// 将编码转换成字符,解决中文问题
        /// </summary>
        /// <param name="gbkBytes"></param>
        /// <returns></returns>
        private static string ChrGbk(byte[] gbkBytes)
        {
            // On .NET Core and later, the name GBK resolves only after CodePagesEncodingProvider
            // has been registered. Otherwise GetEncoding throws ArgumentException.
            Encoding encoding = Encoding.GetEncoding("GBK");
            return encoding.GetString(gbkBytes);
        }
        /// <summary>
        /// 执行批处理
        /// </summary>
        /// <param name="batchName">批处理名</param>
        /// <returns>批处理输出信息</returns>
        public static string ExecBatch(string batchName, string args,bool outPutToLog=false)
        {
            // Runs batchName directly with args as its command line. The method blocks until the
            // process exits and returns everything it wrote to standard output.
            string outPut = string.Empty;
            //设置外部程序名,此处为执行批处理文件,需要带有完整的路径
            ProcessStartInfo start = new ProcessStartInfo(batchName, args);

            //不使用操作系统外壳程序启动
            start.UseShellExecute = false;

            //不创建窗口
            start.CreateNoWindow = true;

            //设置外部程序的启动参数（命令行参数），如果需要多个参数，在此处用空格隔开即可
            //特别注意的是，参数中有包含空格的，请将该参数用两个“\””括起来；

            //指示是否将应用程序输出写入到Process.StandardOutput流中.
            start.RedirectStandardOutput = true;

            //隐藏窗体方式
            start.WindowStyle = ProcessWindowStyle.Hidden;

            //声明一个Process类
            Process p = new Process();
            // RedirectStandardOutput needs UseShellExecute false, otherwise Start throws
            // InvalidOperationException. Standard error is not redirected, so it is not captured.
            p.StartInfo = start;

            // Output is read to its end before waiting, so a child writing more than the pipe
            // buffer is not left blocked on the write.
            if (p.Start())
            {
                //p.StandardOutput 读取外部程序的输出信息，并将其保存在outPut里
                outPut = p.StandardOutput.ReadToEnd();

                //无限期等待进程 p 退出。
                p.WaitForExit();
            }

            // Close releases the Process object's resources. It does not stop the child, which has
            // already exited at this point.
            if (p != null) 
                p.Close();

            //返回，以方便其他用到批处理的地方调用这个方法
            return outPut;
        }

        /// <summary>
        /// Runs cmdStr through cmd.exe, so built-in commands, pipes and &amp;&amp; work. The method
        /// blocks with no time limit.
        /// </summary>
        public static string ExecCmd(string cmdStr, bool outPutToLog = false)
        {
            string outPut = string.Empty;

            // /C makes cmd.exe run the command and then exit, so WaitForExit can return. cmdStr is
            // passed unquoted and follows cmd's own quoting rules.
            string arg = string.Format("/C {0}", cmdStr);
            //设置外部程序名,此处为执行批处理文件,需要带有完整的路径
            ProcessStartInfo start = new ProcessStartInfo("cmd.exe", arg);
            //不使用操作系统外壳程序启动
            start.UseShellExecute = false;
            start.CreateNoWindow = true;//不创建窗口
            start.WindowStyle = ProcessWindowStyle.Hidden;//隐藏窗体方式

            //指示是否将应用程序输出写入到Process.StandardOutput流中.
            start.RedirectStandardOutput = true;

            //声明一个Process类
            Process p = new Process();
            p.StartInfo = start;
            // Output is read to its end before waiting, so a child that writes more than the pipe
            // buffer is not left blocked on the write.
            if (p.Start())
            {
                //p.StandardOutput 读取外部程序的输出信息，并将其保存在outPut里
                outPut = p.StandardOutput.ReadToEnd();
                //无限期等待进程 p 退出。
                p.WaitForExit();
            }
            if (p != null) p.Close();
            return outPut;
        }
        /// <summary>
        /// 获取起止期间全部年月
        /// </summary>
        /// <param name="startYearMonth"></param>
        /// <param name="endYearMonth"></param>
        /// <returns></returns>
        public static List<string> GetAllYearMonth(string startYearMonth,string endYearMonth)
        {
            // Both arguments are expected as six-character yyyyMM strings. The result lists every
            // month from start to end, inclusive, in the same format.
            List<string> list = new List<string>();
            // The years are compared as their first four characters.
            if(startYearMonth.Substring(0, 4) == endYearMonth.Substring(0, 4)) //同一年
            {
                if (startYearMonth.Substring(4) == endYearMonth.Substring(4)) //同月
                    list.Add(startYearMonth);
                else
                {
                    // nMonthSpan - 1 months lie strictly between the two. For "202303" to "202306"
                    // the list is 202303, 202304, 202305, 202306.
                    int nMonthSpan= int.Parse(endYearMonth.Substring(4)) - int.Parse(startYearMonth.Substring(4));
                    list.Add(startYearMonth);
                    for(int i=1;i< nMonthSpan;++i)
                    {
                        // Pads months below 10 to two digits, so month 4 becomes "04".
                        string temp = int.Parse(startYearMonth.Substring(4) )+ i < 10 ? (int.Parse(startYearMonth.Substring(4)) + i).ToString().PadLeft(2, '0') : (int.Parse(startYearMonth.Substring(4)) + i).ToString();
                        list.Add(startYearMonth.Substring(0, 4) + temp);
                    }

                    list.Add(endYearMonth);
                }
            }
            else if(startYearMonth.Substring(0, 4).CompareTo(endYearMonth.Substring(0, 4))<0)
            {
                int nYearSpan = int.Parse(endYearMonth.Substring(0, 4)) - int.Parse(startYearMonth.Substring(0, 4));
                if (nYearSpan == 1) //次年
                {
                    // Months left after the start month up to December. From "202311" that is 1,
                    // which adds 202312.
                    int nYearMonthSpan = 12- int.Parse(startYearMonth.Substring(4));
                    list.Add(startYearMonth);
                    for (int i = 1; i <= nYearMonthSpan; ++i)
                    {
                        string temp = int.Parse(startYearMonth.Substring(4)) + i < 10 ? (int.Parse(startYearMonth.Substring(4)) + i).ToString().PadLeft(2, '0') : (int.Parse(startYearMonth.Substring(4)) + i).ToString();
                        list.Add(startYearMonth.Substring(0, 4) + temp);
                    }

                    // Months after January in the end year. For an end of "202402" the tail is
                    // 202401, 202402.
                    int nSpecialYearMonthSpan = int.Parse(endYearMonth.Substring(4)) - 1;
                    string strOther = endYearMonth.Substring(0, 4) + "01";
                    list.Add(strOther);
                    for (int i = 1; i <= nSpecialYearMonthSpan; ++i)
                    {
                        string temp = int.Parse(strOther.Substring(4)) + i < 10 ? (int.Parse(strOther.Substring(4)) + i).ToString().PadLeft(2, '0') : (int.Parse(strOther.Substring(4)) + i).ToString();
                        list.Add(strOther.Substring(0, 4) +temp);
                    }
                }
                else if(nYearSpan>1) //超次年
                {
                    // With more than one year between them: the start year's tail, then each full
                    // middle year, then the end year's head.
                    int nYearMonthSpan = 12 - int.Parse(startYearMonth.Substring(4));
                    list.Add(startYearMonth);
                    for (int i = 1; i <= nYearMonthSpan; ++i)
                    {
                        string temp = int.Parse(startYearMonth.Substring(4)) + i < 10 ? (int.Parse(startYearMonth.Substring(4)) + i).ToString().PadLeft(2, '0') : (int.Parse(startYearMonth.Substring(4)) + i).ToString();
                        list.Add(startYearMonth.Substring(0, 4) + temp);
                    }
                    int nOtherYear = 0 ;
                    string strOtherYearMonth = "";

                    // Each whole year strictly between the start and end years. From 2022 to 2025
                    // these are 2023 and 2024.
                    for (int j = 1; j < nYearSpan; ++j)
                    {
                        nOtherYear = int.Parse(startYearMonth.Substring(0, 4)) + j;
                        strOtherYearMonth = nOtherYear.ToString()+"01";
                        list.Add(strOtherYearMonth);
                        // i runs from 1 to 11, adding 02 to 12 after the 01 entry added just
                        // above.
                        for (int i = 1; i < 12; ++i)
                        {
                            string temp = int.Parse(strOtherYearMonth.Substring(4)) + i < 10 ? (int.Parse(strOtherYearMonth.Substring(4)) + i).ToString().PadLeft(2, '0') : (int.Parse(strOtherYearMonth.Substring(4)) + i).ToString();
                            list.Add(strOtherYearMonth.Substring(0, 4) + temp);
                        }
                    }
                    int nSpecialYearMonthSpan = int.Parse(endYearMonth.Substring(4)) - 1;
                    string strOther = endYearMonth.Substring(0, 4) + "01";
                    list.Add(strOther);
                    for (int i = 1; i <= nSpecialYearMonthSpan; ++i)
                    {
                        string temp = int.Parse(strOther.Substring(4)) + i < 10 ? (int.Parse(strOther.Substring(4)) + i).ToString().PadLeft(2, '0') : (int.Parse(strOther.Substring(4)) + i).ToString();
                        list.Add(strOther.Substring(0, 4)  + temp);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Writes lowercase hex without zero padding, separated by spaces: {0x0A, 0xFF} becomes "a
        /// ff". The last byte is added after the loop, so an empty array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void Print(byte[] data)
        {
            int i = 0;
            StringBuilder stringBuilder = new StringBuilder();
            while (i < data.Length - 1)
            {
                stringBuilder.Append(Convert.ToString(data[i++], 16));
                stringBuilder.Append(' ');
            }
            stringBuilder.Append(Convert.ToString(data[data.Length - 1], 16));
            Log.LogInfo(stringBuilder.ToString());
        }
        /// <summary>
        /// Same text as Print(byte[]), but printFunction receives it instead of Log.LogInfo.
        /// </summary>
        public static void Print(byte[] data, Action<string> printFunction)
        {
            int i = 0;
            StringBuilder stringBuilder = new StringBuilder();
            while (i < data.Length - 1)
            {
                stringBuilder.Append(Convert.ToString(data[i++], 16));
                stringBuilder.Append(' ');
            }
            stringBuilder.Append(Convert.ToString(data[data.Length - 1], 16));
            printFunction(stringBuilder.ToString());
        }
        public static string GetIpString(uint ip)
        {
            // BitConverter uses the machine's byte order, and the first byte in memory becomes the
            // first octet. On a little-endian machine, 0x0100A8C0 gives 192.168.0.1.
            return new IPAddress(BitConverter.GetBytes(ip)).ToString();
        }

        public static object[] GetStrInBracketsAndTheOtherIndex(string input, char singleBracket, int index)
        {
            // Given the position of a brace, finds its matching brace by nesting depth. Returns {
            // the text between the two braces, the index of the matching brace }.
            string strRet = string.Empty;
            // Returns null when the input has no '{' or no '}' at all, or when the character at
            // index is not singleBracket.
            if (!input.Contains('{') || !input.Contains('}')) return null;
            if (input[index] != singleBracket) return null;
            int startIndex = -1;
            int endIndex = -1;
            int relativeIndex = -1;
            // For "a{b{c}d}e" with index 1, the depth goes 1, 2, 1, 0 and reaches 0 at index 7.
            // The result is { "b{c}d", 7 }.
            if (singleBracket == '{')
            {
                int temp = 0;
                startIndex = index;
                for (int i = startIndex; i < input.Length; i++)
                {
                    if (input[i] == '{') temp++;
                    if (input[i] == '}') temp--;
                    if (temp == 0)
                    {
                        endIndex = i; break;
                    }
                }
                // The brace must have a match. Otherwise endIndex stays -1, the length is
                // negative, and Substring throws ArgumentOutOfRangeException.
                strRet = input.Substring(startIndex + 1, endIndex - startIndex - 1);
                relativeIndex = endIndex;
            }
            else if (singleBracket == '}')
            {
                int temp = 0;
                endIndex = index;
                // Scans left, counting each '}' up and each '{' down, until depth 0 gives the
                // opening brace.
                for (int i = endIndex; i >= 0; i--)
                {
                    if (input[i] == '{') temp--;
                    if (input[i] == '}') temp++;
                    if (temp == 0)
                    {
                        startIndex = i; break;
                    }
                }
                strRet = input.Substring(startIndex + 1, endIndex - startIndex - 1);
                relativeIndex = startIndex;
            }
            // When singleBracket is neither brace, the result is { "", -1 }.
            return new object[] { strRet, relativeIndex };
        }

        public static T DataRowToModel<T>(DataRow row) where T : new()
        {
            // Each column sets the public property whose name matches exactly. Columns with no
            // such property are skipped. A null row gives a freshly constructed model.
            T model = new T();
            if (row != null)
            {
                Type type = model.GetType();
                for (int i = 0; i < row.Table.Columns.Count; i++)
                {
                    PropertyInfo property = type.GetProperty(row.Table.Columns[i].ColumnName.ToString());
                    if (property != null)
                    {
                        // A DBNull column leaves the property at the value the constructor gave
                        // it.
                        if (row[i] != DBNull.Value)
                        {
                            // The column value must be assignable to the property type, otherwise
                            // SetValue throws ArgumentException.
                            property.SetValue(model, row[i], null);
                        }
                    }
                }
            }
            return model;
        }

        public static T DataRowToModel<T>(SqlDataReader row) where T : new()
        {
            // Reads the reader's current row only, so Read must already have returned true before
            // this call.
            T model = new T();
            if (row != null)
            {
                Type type = model.GetType();
                for (int i = 0; i < row.FieldCount; i++)
                {
                    PropertyInfo property = type.GetProperty(row.GetName(i));
                    if (property != null)
                    {
                        if (row[i] != DBNull.Value)
                        {
                            // A string property takes the value's string form; any other takes the
                            // value as read, as in the DataRow overload above.
                            property.SetValue(model, property.PropertyType == typeof(string) ? row[i].ToString() : row[i], null);
                        }
                    }
                }
            }
            return model;
        }

        public static DataTable ListToDataTable<T>(IEnumerable<T> collection)
        {
            // Creates one column per public property, named after the property, in the order
            // GetProperties returns them.
            var props = typeof(T).GetProperties();
            var dt = new DataTable();
            // DataColumn takes no Nullable<T>, so a nullable property gets a column of T.
            dt.Columns.AddRange(props.Select(p => new DataColumn(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType)).ToArray());
            if (collection.Count() > 0)
            {
                // Count() and ElementAt(i) go through the sequence again on each call, so the
                // collection is expected to give the same items every time.
                for (int i = 0; i < collection.Count(); i++)
                {
                    ArrayList tempList = new ArrayList();
                    foreach (PropertyInfo pi in props)
                    {
                        object obj = pi.GetValue(collection.ElementAt(i), null);
                        tempList.Add(obj);
                    }
                    object[] array = tempList.ToArray();
                    // Passing true accepts the changes, so the loaded rows are in the Unchanged
                    // state.
                    dt.LoadDataRow(array, true);
                }
            }
            return dt;
        }

        /// <summary>
        /// Builds one new T per row. Each writable property whose name is a column gets that
        /// column's value.
        /// </summary>
        public static IList<T> DataTableToList<T>(DataTable dt) where T : new()
        {
            IList<T> ts = new List<T>();
            string tempName = "";
            foreach (DataRow dr in dt.Rows)
            {
                T t = new T();
                PropertyInfo[] propertys = t.GetType().GetProperties();
                foreach (PropertyInfo pi in propertys)
                {
                    tempName = pi.Name;
                    if (dt.Columns.Contains(tempName))
                    {
                        // Read-only properties are skipped, because SetValue would throw on them.
                        if (!pi.CanWrite)
                        {
                            continue;
                        }

                        object value = dr[tempName];
                        // DBNull leaves the property at its constructed value. Any other value
                        // must fit the property type, or SetValue throws.
                        if (value != DBNull.Value)
                            pi.SetValue(t, value, null);
                    }
                }
                ts.Add(t);
            }
            return ts;
        }

        /// <summary>
        /// Same mapping as DataTableToList, but the items are returned as object.
        /// </summary>
        public static IList<object> DataTableToList2<T>(DataTable dt) where T : new()
        {
            IList<object> result = new List<object>();
            string tempName = "";
            foreach (DataRow dr in dt.Rows)
            {
                T t = new T();
                PropertyInfo[] propertys = t.GetType().GetProperties();
                foreach (PropertyInfo pi in propertys)
                {
                    tempName = pi.Name;
                    if (dt.Columns.Contains(tempName))
                    {
                        if (!pi.CanWrite)
                        { 
                            continue;
                        }

                        object value = dr[tempName];
                        if (value != DBNull.Value)
                            pi.SetValue(t, value, null);
                    }
                }
                result.Add(t);
            }
            return result;
        }

        /// <summary>
        /// 获取分页数据，PageIndex为0时返回整张表
        /// </summary>
        public static DataTable GetPagedTable(DataTable dt, int PageIndex, int PageSize)
        {
            // Pages are numbered from 1. Page 0 returns the original table itself, not a copy.
            if (PageIndex == 0) return dt;

            DataTable newdt = dt.Clone();
            // With PageSize 10 on 25 rows: page 2 covers rows 10–19, page 3 covers rows 20–24, and
            // page 4 returns an empty clone.
            int rowbegin = (PageIndex - 1) * PageSize;
            int rowend = PageIndex * PageSize;

            if (rowbegin >= dt.Rows.Count) return newdt;

            if (rowend > dt.Rows.Count) rowend = dt.Rows.Count;
            for (int i = rowbegin; i <= rowend - 1; i++)
            {
                DataRow newdr = newdt.NewRow();
                DataRow dr = dt.Rows[i];
                foreach (DataColumn column in dt.Columns)
                {
                    // Values are copied by column name into new rows. The page rows are separate
                    // from dt's rows and are in the Added state.
                    newdr[column.ColumnName] = dr[column.ColumnName];
                }
                newdt.Rows.Add(newdr);
            }
            return newdt;
        }

        /// <summary>
        /// 将字符串中的数字转换为中文数字
        /// </summary>
        public static string NumberToChinese(string numberStr)
        {
            // Each ASCII digit is replaced by the character at the same position in chineseStr.
            // All other characters stay as they are, so "A12" keeps its A.
            string numStr = "0123456789";
            string chineseStr = "零一二三四五六七八九";
            char[] c = numberStr.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                int index = numStr.IndexOf(c[i]);
                if (index != -1)
                    c[i] = chineseStr.ToCharArray()[index];
            }
            return new string(c);
        }

        /// <summary>
        /// 将数字字符转换为中文数字
        /// </summary>
        public static string NumberToChinese(char numberChar)
        {
            string numStr = "0123456789";
            string chineseStr = "零一二三四五六七八九";
            char c = numberChar;
            // A character that is not an ASCII digit is returned unchanged, as a one-character
            // string.
            int index = numStr.IndexOf(c);
            if (index != -1)
                c = chineseStr.ToCharArray()[index];
            return c.ToString();
        }

        public static bool IsIPFormat(string ipStr)
        {
            // Returns true exactly when splitting on '.' gives four parts, whatever those parts
            // contain.
            string[] ipParts = ipStr.Split('.');
            if (ipParts == null || ipParts.Length != 4)
            {
                return false;
            }
            return true;
        }

        public static T GetEnum<T>(string value)
        {
            // Enum.Parse accepts a member name or a numeric string and is case-sensitive. An
            // unknown name, or a T that is not an enum, throws ArgumentException.
            return (T)Enum.Parse(typeof(T), value);
        }

        public static string ByteArrayToHexString(byte[] data)
        {
            // Two uppercase hex digits per byte with no separator: {0x0A, 0xFF} gives "0AFF".
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// 解析简单json字符串，写入字典
        /// </summary>
        public static void JsonHandle(string jsonStr, ref Lazy<Dictionary<string, string>> tmpDic)
        {
            // The enclosing braces are dropped, then the text is split on every comma and the first
            // colon, so values holding commas or nested objects are cut apart.
            string[] items = jsonStr.TrimStart('{').TrimEnd('}').Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                // The key is the text before the first colon, and the value is everything after
                // it. All double quotes are removed and whitespace is kept. "b":"x:y" gives key b
                // and value x:y.
                string key = items[i].Split(':')[0].Replace("\"", "");
                string value = items[i].Substring((items[i].Split(':')[0] + ":").Length).Replace("\"", "");
                // Reading Value creates the dictionary on first use. A repeated key overwrites the
                // earlier value.
                if (!tmpDic.Value.ContainsKey(key))
                    tmpDic.Value.Add(key, value);
                else
                    tmpDic.Value[key] = value;
            }
        }

        public static string IntToIp(int ipInt)
        {
            StringBuilder sb = new StringBuilder();
            // Writes the high byte first. The & 0xFF removes the sign bits that >> copies in, so
            // 0xC0A80001 held as a negative int still gives 192.168.0.1.
            sb.Append((ipInt >> 24) & 0xFF).Append(".");
            sb.Append((ipInt >> 16) & 0xFF).Append(".");
            sb.Append((ipInt >> 8) & 0xFF).Append(".");
            sb.Append(ipInt & 0xFF);
            return sb.ToString();
        }

        public static int IpToInt(string ip)
        {
            char[] separator = new char[] { '.' };
            string[] items = ip.Split(separator);
            // Inverse of IntToIp. A first octet above 127 moves into the sign bit, so the int is
            // negative.
            return int.Parse(items[0]) << 24
                    | int.Parse(items[1]) << 16
                    | int.Parse(items[2]) << 8
                    | int.Parse(items[3]);
        }

        /// <summary>
        /// 以json格式发送POST请求
        /// </summary>
        public static string PostRequest(string inputStr, string url)
        {
            string result = string.Empty;
            // Sends inputStr as a UTF-8 JSON body and returns the response body, also decoded as
            // UTF-8.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            // The 800 ms timeout covers getting the request stream and getting the response. When
            // it runs out, a WebException propagates to the caller.
            request.Timeout = 800;
            request.ContentType = "application/json";
            byte[] data = Encoding.UTF8.GetBytes(inputStr);
            request.ContentLength = data.Length;
            using (Stream reqStream = request.GetRequestStream())
            {
                reqStream.Write(data, 0, data.Length);
                reqStream.Close();
            }
            // A non-success HTTP status also throws WebException here, so the string is returned
            // only for a successful reply.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }

        public static byte SwitchToByte(char a)
        {
            // Keeps the low 8 bits of the UTF-16 code unit in the default unchecked context: 'A'
            // gives 65, and any higher bits are lost.
            return (byte)a;
        }

        /// <summary>
        /// 2个uint8_t组成一个uint16_t，使用小端模式
        /// </summary>
        public static ushort BuildUInt16(byte b1, byte b2)
        {
            // b1 is the low byte and b2 the high byte: (0x34, 0x12) gives 0x1234.
            ushort value = b2;
            value <<= 8;
            value |= b1;
            return value;
        }

        public static byte[] UshortToBytes(ushort input)
        {
            byte[] bytes = new byte[2];
            for (int i = 0; i < 2; i++)
            {
                // Writes the low byte first: 0x1234 gives {0x34, 0x12}, which is what BuildUInt16
                // reads back.
                bytes[i] = (byte)((input & (0xFF << i * 8)) >> i * 8);
            }
            return bytes;
        }

        public static byte[] UintToBytes(uint input)
        {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                // 0xFFu keeps the mask unsigned, so at i = 3 it is 0xFF000000 and not a negative
                // int. 0x12345678 gives {0x78, 0x56, 0x34, 0x12}.
                bytes[i] = (byte)((input & (0xFFu << i * 8)) >> i * 8);
            }
            return bytes;
        }

        public static byte[] UlongToBytes(ulong input)
        {
            byte[] bytes = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                // A ulong mask lets shifts of up to 56 bits pick out all eight bytes, lowest
                // first.
                bytes[i] = (byte)((input & (0xFFUL << i * 8)) >> i * 8);
            }
            return bytes;
        }

        /// <summary>
        /// 执行命令，10秒内未结束返回"false"
        /// </summary>
        public static string ExecCmd3(string cmdStr)
        {
            string outPut = string.Empty;
            string arg = string.Format("/C {0}", cmdStr);
            ProcessStartInfo start = new ProcessStartInfo("cmd.exe", arg);
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.WindowStyle = ProcessWindowStyle.Hidden;
            start.RedirectStandardOutput = true;
            Process p = new Process();
            p.StartInfo = start;
            if (p.Start())
            {
                // Output is read while waiting, so a large output does not block the child. After
                // 10 seconds the process is killed and closed, and the string "false" is returned.
                Task<string> reading = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(10000))
                {
                    p.Kill();
                    p.Close();
                    return "false";
                }
                // The process has exited at this point, so Result waits only for the reader to
                // reach the end of the output.
                outPut = reading.Result;
            }
            if (p != null) p.Close();
            return outPut;
        }

        /// <summary>
        /// A call with only cmdStr binds to this overload rather than the one with an optional
        /// parameter, because C# prefers the candidate whose defaults are not filled in.
        /// </summary>
        public static string ExecCmd(string cmdStr)
        {
            string outPut = string.Empty;
            string arg = string.Format("/C {0}", cmdStr);
            ProcessStartInfo start = new ProcessStartInfo("cmd.exe", arg);
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.WindowStyle = ProcessWindowStyle.Hidden;
            start.RedirectStandardOutput = true;
            Process p = new Process();
            p.StartInfo = start;
            if (p.Start())
            {
                outPut = p.StandardOutput.ReadToEnd();
                // Blocks until cmd.exe exits, with no time limit.
                p.WaitForExit();
            }
            if (p != null) p.Close();
            return outPut;
        }

        /// <summary>
        /// 执行命令，10秒内未结束返回"false"
        /// </summary>
        public static string ExecCmd2(string cmdStr)
        {
            string outPut = string.Empty;
            string arg = string.Format("/C {0}", cmdStr);
            ProcessStartInfo start = new ProcessStartInfo("cmd.exe", arg);
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.WindowStyle = ProcessWindowStyle.Hidden;
            start.RedirectStandardOutput = true;
            Process p = new Process();
            p.StartInfo = start;
            if (p.Start())
            {
                // Same timed run as ExecCmd3: the reading starts before the wait, and a process
                // still running after 10 seconds is killed and "false" is returned.
                Task<string> reading = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(10000))
                {
                    p.Kill();
                    p.Close();
                    return "false";
                }
                outPut = reading.Result;
            }
            if (p != null) p.Close();
            return outPut;
        }

        public static bool Ping(string ip)
        {
            bool online = false;
            try
            {
                // A null or empty address is reported offline without sending anything.
                if (string.IsNullOrEmpty(ip)) return false;
                using (System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping())
                {
                    // 100 ms per ping. A slower reply counts as offline, and so does any
                    // exception, such as a host name that cannot be resolved.
                    int timeout = 100;
                    System.Net.NetworkInformation.PingReply reply = pingSender.Send(ip, timeout);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                        online = true;
                    else
                        online = false;
                    pingSender.Dispose();
                }
            }
            catch (Exception)
            {
                online = false;
            }
            return online;
        }

        public static DateTime StringToDateTime(string dateTimeStr)
        {
            // The text must match the format exactly, milliseconds included. A null provider uses
            // the current culture, and a mismatch throws FormatException.
            return DateTime.ParseExact(dateTimeStr, "yyyy-MM-dd HH:mm:ss.fff", null);
        }

        public static string DateTimeToString_yyyy_MM_dd_HH_mm_ss_fff(DateTime dateTime)
        {
            // fff writes milliseconds as three digits. In a custom format, ':' is the current
            // culture's time separator.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public static string DateTimeToString_yyyyMMddHHmmss(DateTime dateTime)
        {
            // Fourteen digits with no separators, so the strings sort in time order.
            return dateTime.ToString("yyyyMMddHHmmss");
        }

        public static string DateTimeToString_yyyy_MM_dd_HH_mm_ss2(DateTime dateTime)
        {
            // Replaces the single space between date and time with '/', giving
            // yyyy-MM-dd/HH:mm:ss.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss").Replace(' ', '/');
        }

        public static string DateTimeToString_yyyy_MM_dd_HH_mm_ss(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 合并两个字符串数组
        /// </summary>
        public static string[] UnitArray(string[] a, string[] b)
        {
            // Returns a's items followed by b's. A null array throws NullReferenceException.
            string[] result = new string[a.Length + b.Length];
            for (int i = 0; i < a.Length; i++)
                result[i] = a[i];
            // Positions after a's items take b's items from index 0.
            for (int i = a.Length; i < result.Length; i++)
                result[i] = b[i - a.Length];
            return result;
        }

        public static void Free(ref DataTable dt)
        {
            if (dt != null)
            {
                // Clear removes all rows before Dispose is called on the table.
                dt.Clear();
                dt.Dispose();
            }
        }

        /// <summary>
        /// 保存表到文件
        /// </summary>
        public static void SaveTable(string filePath, object dt)
        {
            try
            {
                // Non-table input is ignored, and the catch below swallows every error, so a
                // failed save leaves no sign to the caller.
                if (dt == null) return;
                DataTable table = dt as DataTable;
                if (table == null) return;
                // The directory is what stands before the last "\"; a path without a backslash has
                // none to create.
                string dirPath = filePath.Substring(0, Math.Max(filePath.LastIndexOf('\\'), 0));
                if (dirPath.Length > 0 && !Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);
                // Works on a copy so that setting TableName does not rename the caller's table.
                // WriteXml throws when the table name is empty.
                DataTable copy = table.Copy();
                if (string.IsNullOrEmpty(copy.TableName))
                    copy.TableName = "Table";
                using (FileStream stream = File.Create(filePath))
                {
                    // WriteSchema puts the schema in the file, and LoadTable's ReadXml needs it to
                    // rebuild the columns. File.Create overwrites any existing file.
                    copy.WriteXml(stream, XmlWriteMode.WriteSchema);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 从文件读取表
        /// </summary>
        public static DataTable LoadTable(string filePath)
        {
            DataTable table = null;
            try
            {
                // A missing file returns null. So does any read or parse error, because the catch
                // swallows it.
                if (!File.Exists(filePath)) return table;
                using (FileStream stream = File.OpenRead(filePath))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTDs are refused and no resolver is set, so no external entity or schema is
                    // fetched while reading.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(stream, settings))
                    {
                        DataTable loaded = new DataTable();
                        // DataTable.ReadXml cannot infer a schema from data alone, so the file
                        // needs the inline schema that SaveTable writes.
                        loaded.ReadXml(reader);
                        table = loaded;
                    }
                }
            }
            catch
            {
            }
            return table;
        }

        public static string ReadFile(string filePath)
        {
            // A missing file gives an empty string. Any other I/O error propagates to the caller.
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }
            string content = string.Empty;
            using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                fs.Seek(0, SeekOrigin.Begin);
                // StreamReader detects a byte-order mark and otherwise decodes the text as UTF-8.
                using (StreamReader sr = new StreamReader(fs))
                {
                    content = sr.ReadToEnd();
                }
            }
            return content;
        }
    }

     
}
