/*
 * Checks the static Helper utilities one group per test: date conversion, byte packing and struct
 * marshalling, DataTable comparison, paging and model mapping, XML files, text parsing, IP
 * conversion, shell commands and an HTTP JSON post. Most tests round-trip a value through a pair
 * of helpers, to bytes and back, to a table and back or to a file and back, so the input is also
 * the expected value. RunCommands, PostJson and IpAddresses start real processes, a local HTTP
 * listener and a ping, so they depend on the machine that runs them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MultiLayerCorrectionFileOperate;
using Xunit;

namespace MultiLayerCorrectionFileOperate.Tests
{
    /// <summary>
    /// Id is plain and Score nullable, so TablesAndModels can check that int? becomes an int column
    /// and that nulls survive the trip back.
    /// </summary>
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? Score { get; set; }
    }

    public class HelperTests
    {
        /// <summary>
        /// Columns Id (int) and Name (string); each row is an object array in that order.
        /// </summary>
        private static DataTable Table(params object[][] rows)
        {
            DataTable dt = new DataTable("Items");
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Name", typeof(string));
            foreach (object[] row in rows)
                dt.Rows.Add(row);
            return dt;
        }

        [Fact]
        public void DatesAndTimes()
        {
            Assert.Equal(1705276800u, Helper.xDateSeconds(new DateTime(2024, 1, 15)));
            // The time part adds 3661 = 3600 + 60 + 1 seconds for one hour, one minute and one
            // second.
            Assert.Equal(1709251200u + 3661u, Helper.xDateSeconds(new DateTime(2024, 3, 1, 1, 1, 1)));
            // GetGMTDateTime turns the same seconds back into the same value.
            Assert.Equal(new DateTime(2024, 1, 15), Helper.GetGMTDateTime(1705276800));

            DateTime t = new DateTime(2023, 6, 7, 8, 9, 10, 123);
            // The milliseconds are dropped first, so this round trip is checked on a whole-second
            // value.
            Assert.Equal(t.AddMilliseconds(-123), Helper.FromUnixTime(Helper.ConvertToUnixTime(t.AddMilliseconds(-123))));
            // The fff format keeps the 123 ms, so the full value comes back.
            Assert.Equal(t, Helper.StringToDateTime(Helper.DateTimeToString_yyyy_MM_dd_HH_mm_ss_fff(t)));
            Assert.Equal("20230607080910", Helper.DateTimeToString_yyyyMMddHHmmss(t));
            Assert.Equal("2023-06-07 08:09:10", Helper.DateTimeToString_yyyy_MM_dd_HH_mm_ss(t));
            Assert.Equal("2023-06-07/08:09:10", Helper.DateTimeToString_yyyy_MM_dd_HH_mm_ss2(t));

            // The list runs across the year end, from month 12 straight to month 01.
            Assert.Equal(new[] { "202311", "202312", "202401", "202402" }, Helper.GetAllYearMonth("202311", "202402"));
            Assert.Equal(new[] { "202403", "202404", "202405" }, Helper.GetAllYearMonth("202403", "202405"));
            List<string> span = Helper.GetAllYearMonth("202312", "202501");
            // One month, twelve more, then one: 1 + 12 + 1 = 14.
            Assert.Equal(14, span.Count);
            Assert.Equal(new[] { "202312", "202401" }, span.Take(2));
            Assert.Equal(new[] { "202412", "202501" }, span.Skip(12));
        }

        [Fact]
        public void BytesAndNumbers()
        {
            // The low byte comes first: 0x34 low and 0x12 high make 0x1234.
            Assert.Equal((ushort)0x1234, Helper.BuildUInt16(0x34, 0x12));
            byte[] u16 = Helper.UshortToBytes(0xBEEF);
            // UshortToBytes must give its bytes in the order BuildUInt16 takes them, low first.
            Assert.Equal((ushort)0xBEEF, Helper.BuildUInt16(u16[0], u16[1]));
            byte[] u32 = Helper.UintToBytes(0xDEADBEEF);
            Assert.Equal(0xDEADBEEF, Helper.BuildUInt32(u32[0], u32[1], u32[2], u32[3]));
            // The lowest byte, 08, comes first.
            Assert.Equal(new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }, Helper.UlongToBytes(0x0102030405060708UL));

            byte[] data = { 0x0a, 0xff, 0x10, 0x01 };
            // With a count it takes that many bytes from the index; without one it takes
            // everything to the end.
            Assert.Equal(new byte[] { 0xff, 0x10 }, Helper.SubBytes(data, 1, 2));
            Assert.Equal(new byte[] { 0x10, 0x01 }, Helper.SubBytes(data, 2));
            // Two upper-case hex digits for each byte, leading zero kept.
            Assert.Equal("0AFF1001", Helper.ByteArrayToHexString(data));
            Assert.Equal((byte)65, Helper.SwitchToByte('A'));

            string printed = null;
            Helper.Print(data, s => printed = s);
            // Print writes lower-case hex with no leading zeros, separated by spaces: 0x0a becomes
            // "a" and 0x01 becomes "1".
            Assert.Equal("a ff 10 1", printed);

            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            // With no delegate Print writes to standard error, so that stream is swapped for a
            // StringWriter and restored in finally for later tests.
            Console.SetError(log);
            try { Helper.Print(data); }
            finally { Console.SetError(error); }
            Assert.Contains("a ff 10 1", log.ToString());
        }

        [Fact]
        public void StructsAsBytes()
        {
            MultiLayerAreaCoefFileHeader header = new MultiLayerAreaCoefFileHeader
            {
                GrayScaleList = new uint[] { 1, 2, 3, 4, 5, 6, 7, 0xFFFFFFFF },
                GrayIntervalList = new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 },
            };
            byte[] bytes = Helper.StructToBytes(header);
            // Eight uints fill bytes 0 to 31, so the last gray level sits at 7 * 4 = 28 and the
            // intervals start at 32, with no padding between.
            Assert.Equal(0xFFFFFFFF, BitConverter.ToUInt32(bytes, 28));
            Assert.Equal((byte)8, bytes[32]);

            MultiLayerAreaCoefFileHeader back = Helper.BytesToStruct<MultiLayerAreaCoefFileHeader>(bytes);
            Assert.Equal(header.GrayScaleList, back.GrayScaleList);
            Assert.Equal(header.GrayIntervalList, back.GrayIntervalList);
            // The Type overload returns object and needs a cast.
            back = (MultiLayerAreaCoefFileHeader)Helper.BytesToStruct(bytes, typeof(MultiLayerAreaCoefFileHeader));
            Assert.Equal(header.GrayIntervalList, back.GrayIntervalList);
        }

        [Fact]
        public void CompareTables()
        {
            DataTable one = Table(new object[] { 1, "a" }, new object[] { 2, "b" }, new object[] { 3, "c" });
            // A copy compares equal; a null table does not.
            Assert.True(Helper.CompareTable(one, one.Copy()));
            Assert.False(Helper.CompareTable(one, null));

            // Against the first table, Id 2 has Name changed and Id 3 is replaced by Id 4.
            DataTable two = Table(new object[] { 1, "a" }, new object[] { 2, "B" }, new object[] { 4, "d" });
            Assert.False(Helper.CompareTable(one, two));
            DataTable dtNew, dtUpdate, dtDelete;
            // Keyed on Id, rows only in the second are new, rows whose other columns differ are
            // updates, and rows only in the first are deletes; any difference makes the result
            // false.
            Assert.False(Helper.CompareTable(one, two, out dtNew, out dtUpdate, out dtDelete, new[] { "Id" }));
            Assert.Equal(4, dtNew.Rows.Cast<DataRow>().Single()["Id"]);
            Assert.Equal("B", dtUpdate.Rows.Cast<DataRow>().Single()["Name"]);
            Assert.Equal(3, dtDelete.Rows.Cast<DataRow>().Single()["Id"]);

            Assert.True(Helper.CompareTable(one, one.Copy(), out dtNew, out dtUpdate, out dtDelete, new[] { "Id" }));
            Assert.False(Helper.CompareTable(null, two, out dtNew, out dtUpdate, out dtDelete, new[] { "Id" }));
            // With no first table, all of the second is new, and the second table object itself is
            // handed back.
            Assert.Same(two, dtNew);
            // A key column missing from the tables makes the comparison false.
            Assert.False(Helper.CompareTable(one, two, out dtNew, out dtUpdate, out dtDelete, new[] { "Missing" }));
        }

        [Fact]
        public void TablesAndModels()
        {
            // Odd Ids (1, 3, 5) get a null Score and even Ids their own number.
            List<Item> items = Enumerable.Range(1, 5).Select(i => new Item { Id = i, Name = "n" + i, Score = i % 2 == 0 ? i : (int?)null }).ToList();
            DataTable dt = Helper.ListToDataTable(items);
            Assert.Equal(typeof(int), dt.Columns["Id"].DataType);
            // The nullable Score becomes a plain int column.
            Assert.Equal(typeof(int), dt.Columns["Score"].DataType);

            IList<Item> back = Helper.DataTableToList<Item>(dt);
            Assert.Equal(items.Select(i => i.Name), back.Select(i => i.Name));
            Assert.Equal(items.Select(i => i.Score), back.Select(i => i.Score));
            // DataTableToList2 returns an untyped list, so its item needs a cast; index 2 holds Id
            // 3.
            Assert.Equal(3, ((Item)Helper.DataTableToList2<Item>(dt)[2]).Id);
            Assert.Equal("n4", Helper.DataRowToModel<Item>(dt.Rows[3]).Name);

            DataTable page = Helper.GetPagedTable(dt, 2, 2);
            // Pages count from 1: page 2 of size 2 holds rows 3 and 4.
            Assert.Equal(new object[] { 3, 4 }, page.Rows.Cast<DataRow>().Select(r => r["Id"]));
            Assert.Equal(1, Helper.GetPagedTable(dt, 3, 2).Rows.Count);
            Assert.Equal(0, Helper.GetPagedTable(dt, 4, 2).Rows.Count);
            // Page 0 returns the table itself, not a page.
            Assert.Same(dt, Helper.GetPagedTable(dt, 0, 2));

            Helper.Free(ref dt);
            // Free clears the table passed by ref rather than dropping it.
            Assert.Equal(0, dt.Rows.Count);
        }

        [Fact]
        public void TablesAndTextInFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string path = dir + "\\saved\\table.xml";
            DataTable dt = Table(new object[] { 1, "a" }, new object[] { 2, "b" });
            // The name is cleared, so the save is checked with an empty table name.
            dt.TableName = "";
            // The saved folder under dir does not exist yet, so SaveTable is expected to create
            // it.
            Helper.SaveTable(path, dt);

            DataTable loaded = Helper.LoadTable(path);
            // The column types come back with the data, so Id loads as int again.
            Assert.Equal(typeof(int), loaded.Columns["Id"].DataType);
            Assert.True(Helper.CompareTable(dt, loaded));
            // ReadFile returns the raw XML text of the file.
            Assert.Contains("<Name>b</Name>", Helper.ReadFile(path));

            // A file name that is also the name of the folder holding it.
            Helper.SaveTable(dir + "\\t\\t", dt);
            Assert.True(Helper.CompareTable(dt, Helper.LoadTable(dir + "\\t\\t")));

            // A missing file gives a null table and an empty string, not an exception.
            Assert.Null(Helper.LoadTable(dir + "\\missing.xml"));
            Assert.Equal(string.Empty, Helper.ReadFile(dir + "\\missing.xml"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Text()
        {
            Lazy<Dictionary<string, string>> dic = new Lazy<Dictionary<string, string>>();
            // Key a appears twice and the later value, 3, is kept.
            Helper.JsonHandle("{\"a\":\"1\",\"b\":\"2\",\"a\":\"3\"}", ref dic);
            Assert.Equal(new Dictionary<string, string> { { "a", "3" }, { "b", "2" } }, dic.Value);

            object[] inner = Helper.GetStrInBracketsAndTheOtherIndex("x{a{b}c}y", '{', 1);
            // Characters: x is 0, { is 1, a 2, { 3, b 4, } 5, c 6, } 7; the nested pair is
            // skipped, so the open at 1 matches the close at 7.
            Assert.Equal(new object[] { "a{b}c", 7 }, inner);
            // Starting from the close at 7 works backwards to the open at 1.
            Assert.Equal(new object[] { "a{b}c", 1 }, Helper.GetStrInBracketsAndTheOtherIndex("x{a{b}c}y", '}', 7));
            // 'x' is not a bracket, so the result is null.
            Assert.Null(Helper.GetStrInBracketsAndTheOtherIndex("x{a}", 'x', 1));

            byte[] gbk = { (byte)'A', 0xD6, 0xD0, 0xCE, 0xC4, (byte)'B', 0xD6, 0xD0 };
            // Single-byte letters mixed with two-byte characters, including a pair at the very
            // end, are expected to read as the string shown.
            Assert.Equal("A中文B中", Helper.ByteArrayToString(gbk));

            // Each digit is replaced on its own and other characters are kept.
            Assert.Equal("a一二零", Helper.NumberToChinese("a120"));
            Assert.Equal("九", Helper.NumberToChinese('9'));
            Assert.True(Helper.IsValidVehicleNum("京A12345"));
            Assert.False(Helper.IsValidVehicleNum("AB-1234"));
            Assert.Equal(FileOperateResult.OpenDataBaseFail, Helper.GetEnum<FileOperateResult>("OpenDataBaseFail"));
            Assert.Equal(new[] { "a", "b", "c" }, Helper.UnitArray(new[] { "a" }, new[] { "b", "c" }));
        }

        [Fact]
        public void IpAddresses()
        {
            Assert.Equal("200.100.50.25", Helper.IntToIp(Helper.IpToInt("200.100.50.25")));
            // A first part of 200 is 128 or more and sets the top bit, so the int is negative.
            Assert.True(Helper.IpToInt("200.100.50.25") < 0);
            // The lowest byte of the number, 0x7F, becomes the first part of the dotted string.
            Assert.Equal("127.0.0.1", Helper.GetIpString(0x0100007F));
            Assert.True(Helper.IsIPFormat("127.0.0.1"));
            // A string with only three parts is rejected.
            Assert.False(Helper.IsIPFormat("127.0.1"));
            string own = Helper.GetInternalIP();
            // Depending on the machine, the lookup may give one of the two placeholder strings
            // shown instead of an address.
            Assert.True(own == "？" || own == string.Empty || Helper.IsIPFormat(own));

            Assert.True(Helper.Ping("127.0.0.1"));
            // An empty host gives false rather than an exception.
            Assert.False(Helper.Ping(""));
        }

        [Fact]
        public async Task RunCommands()
        {
            // Each runner is expected to return the command's whole output, final newline
            // included.
            Assert.Equal("one\n", Helper.ExecCmd("echo one"));
            Assert.Equal("two\n", Helper.ExecCmd("echo two", true));
            Assert.Equal("three\n", Helper.ExecCmd2("echo three"));
            Assert.Equal("four\n", Helper.ExecCmd3("echo four"));
            Assert.Equal("five\n", Helper.ExecBatch("cmd.exe", "/C echo five"));

            // More output than a pipe holds; each call is given 30 s, so a hang fails the test.
            string many = string.Concat(Enumerable.Range(1, 20000).Select(i => i + "\n"));
            Func<string>[] calls = { () => Helper.ExecCmd("seq 20000"), () => Helper.ExecCmd("seq 20000", true),
                () => Helper.ExecCmd2("seq 20000"), () => Helper.ExecCmd3("seq 20000"), () => Helper.ExecBatch("cmd.exe", "/C seq 20000") };
            foreach (Func<string> call in calls)
            {
                // Run on the pool, so WhenAny can stop waiting after 30 s even if the call never
                // returns.
                Task<string> run = Task.Run(call);
                // The call's own task must finish before the delay task.
                Assert.Same(run, await Task.WhenAny(run, Task.Delay(30000)));
                Assert.Equal(many, await run);
            }
        }

        [Fact]
        public void PostJson()
        {
            // Port 0 lets the system pick a free port; the probe stops at once so the HttpListener
            // can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string url = "http://127.0.0.1:" + port + "/post/";
            using (HttpListener listener = new HttpListener())
            {
                // HttpListener prefixes must end with a slash.
                listener.Prefixes.Add(url);
                listener.Start();
                // A thread of its own: a blocked pool thread would slow the request's own async work.
                Thread server = new Thread(() =>
                {
                    // Serves exactly one request and answers with its content type and UTF-8 body,
                    // so the test sees both in one string.
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(context.Request.ContentType + " " + body);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                });
                server.Start();
                // The non-ASCII character must arrive intact and the content type must be exactly
                // application/json.
                Assert.Equal("application/json {\"a\":\"中\"}", Helper.PostRequest("{\"a\":\"中\"}", url));
                // Waits until the response is sent before the listener is disposed.
                server.Join();
            }
        }
    }
}
