/*
 * Runs the poll service end to end. Each test seeds rows through Make and ModelBaseFunctions and
 * writes trace XML or a download queue into the working folder. It then runs one pass by
 * constructing Service and checks the database and the files. The helpers build trace documents as
 * strings, with a report's XML nested as escaped text inside a property value.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using PriroTec.Persistence.BaseClasses;
using RalraVo.PollService;
using SYTEVIO.Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test runs the service as Main does, in a fresh working folder that holds the folders
    /// named in App.config.
    /// </summary>
    [Collection("Database")]
    public class ServiceTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty folder.
        /// CurrentDirectory is shared by the whole process, and the Database collection keeps these
        /// tests from running in parallel with others in that collection.
        /// </summary>
        public ServiceTests()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Make.Tag("poll"))).FullName;
            foreach (string folder in new[] { "traces", "jobfiles", "documents" })
            {
                Directory.CreateDirectory(folder);
            }
        }

        private static void WriteTraces(string name, params string[] traces)
        {
            // All given traces go under one traces root in a single file inside traces, where the
            // service picks them up.
            File.WriteAllText("traces/" + name, "<?xml version=\"1.0\"?><traces>" + string.Concat(traces) + "</traces>");
        }

        private static string Trace(string type, string source, string inner)
        {
            // The time is fixed so no test depends on the clock, and inner is inserted unescaped
            // as raw child elements.
            return "<trace><type>" + type + "</type><source>" + source + "</source><time>2026-12-13T10:15:00</time>" + inner + "</trace>";
        }

        private static string Property(string key, string value)
        {
            // Only the value is escaped, so a Report's markup arrives as text, for example <
            // becomes &lt;.
            return "<property><key>" + key + "</key><value>" + SecurityElement.Escape(value) + "</value></property>";
        }

        private static string Report(string id, params string[] answers)
        {
            return Property("AFRE", "<Report id=\"" + id + "\">" + string.Concat(answers) + "</Report>");
        }

        private static string Answer(string question, string value)
        {
            // Neither question nor value is escaped, so test values must not contain quotes or
            // angle brackets.
            return "<Answer question=\"" + question + "\"><Value option=\"\" value=\"" + value + "\"/></Answer>";
        }

        private static int FreeOrderId()
        {
            // Picks an id 100 above the highest order so AddWithCustomId cannot collide: a maximum
            // of 250 gives 350, and an empty table gives 100.
            return ModelBaseFunctions.NumRows("SELECT IFNULL(MAX(Id), 0) + 100 FROM orders");
        }

        [Fact]
        public void P1_LoadAndUnloadReportsCompleteTheAction()
        {
            var load = Make.Saved(Make.Action(OrderActionTypeEnum.Load, Make.Line(1, 0, 100), Make.Line(2, 0, 10)));
            var unload = Make.Saved(Make.Action(OrderActionTypeEnum.Unload));
            // For LADEN, AANTLO goes to Packing_Loaded, AANTRET to Packing_Unloaded, PBNR to CMR,
            // OPME to Comment and GEW1 to the first line's KgTotal.
            WriteTraces("report.xml",
                Trace("12", "AB-12", Property("AID", "3-" + load.Id) + Property("LID", "LT-1") + Report("LADEN", Answer("AANTLO", "4"), Answer("AANTRET", "1"), Answer("PBNR", "CMR-0815"), Answer("OPME", "dock 4"), Answer("GEW1", "812.5"))),
                Trace("13", "AB-12", Property("AID", "3-" + unload.Id) + Report("LOSSEN", Answer("AANTLO", "6"), Answer("AANTRET", "2"))));
            new Service();

            var read = ModelBaseFunctions.Get<OrderAction>(load.Id);
            Assert.Equal(new object[] { 4, 1, "gereed", true, "CMR-0815", "dock 4", "LT-1" }, new object[] { read.Packing_Loaded, read.Packing_Unloaded, read.LastFleetState, read.IsDone, read.CMR, read.Comment, read.Lifetime_Id });
            // Only the first line takes GEW1, and the second keeps its 10.
            Assert.Equal(new[] { 812.5m, 10m }, read.OrderLines.Select(x => x.KgTotal));
            read = ModelBaseFunctions.Get<OrderAction>(unload.Id);
            // LOSSEN flips the mapping: AANTLO 6 becomes Packing_Unloaded and AANTRET 2 becomes
            // Packing_Loaded.
            Assert.Equal(new object[] { 2, 6, "gereed", true }, new object[] { read.Packing_Loaded, read.Packing_Unloaded, read.LastFleetState, read.IsDone });
        }

        [Fact]
        public void P2_ScanQueuesEachScannedFileForTheOrder()
        {
            var order = new Order { Id = FreeOrderId() };
            ModelBaseFunctions.AddWithCustomId(order);
            // The order id is padded with spaces, so the expected queue shows OPME is trimmed
            // before use.
            WriteTraces("scan.xml", Trace("12", "AB-12", Report("SCAN", Answer("OPME", " " + order.Id + " "), Answer("SCAN", "scan1.pdf"), Answer("SCAN", "scan2.pdf"))));
            new Service();

            // Each queue line is ticks, order id and file name joined by ##.
            var queued = File.ReadAllLines("downloadfiles.txt").Select(x => x.Split(new[] { "##" }, StringSplitOptions.None)).ToList();
            Assert.Equal(new[] { order.Id + "/scan1.pdf", order.Id + "/scan2.pdf" }, queued.Select(x => x[1] + "/" + x[2]));
            Assert.All(queued, x => Assert.InRange(new DateTime(long.Parse(x[0])), DateTime.Now.AddMinutes(-1), DateTime.Now));
        }

        [Fact]
        public void P3_QueuedFilesMoveWaitExpireOrAreSkipped()
        {
            string now = DateTime.Now.Ticks.ToString();
            File.WriteAllText("jobfiles/arrived.pdf", "pdf");
            File.WriteAllText("jobfiles/other.pdf", "pdf");
            File.WriteAllText("escape.pdf", "pdf");
            Directory.CreateDirectory("documents/77");
            File.WriteAllText("documents/77/arrived.pdf", "old");
            // Expected outcomes: the nameless line is dropped, and arrived.pdf replaces the old
            // copy. waiting.pdf is absent but fresh and stays queued, while expired.pdf is four
            // days old and is dropped. Both lines with .. are dropped without touching a file.
            File.WriteAllLines("downloadfiles.txt", new[]
            {
                now + "##77##",
                now + "##77##arrived.pdf",
                now + "##77##waiting.pdf",
                DateTime.Now.AddDays(-4).Ticks + "##77##expired.pdf",
                now + "##77##../escape.pdf",
                now + "##..##other.pdf"
            });
            new Service();

            Assert.Equal("pdf", File.ReadAllText("documents/77/arrived.pdf"));
            Assert.False(File.Exists("jobfiles/arrived.pdf"));
            Assert.Equal(new[] { now + "##77##waiting.pdf" }, File.ReadAllLines("downloadfiles.txt"));
            // Neither .. path leaves its folder, so both sources stay where they are.
            Assert.True(File.Exists("escape.pdf") && File.Exists("jobfiles/other.pdf"));
            Assert.False(File.Exists("documents/escape.pdf") || File.Exists("other.pdf"));
        }

        [Fact]
        public void P4_LifetimeTraceChangesTheLifetimeId()
        {
            var action = Make.Saved(Make.Action(OrderActionTypeEnum.Load));
            // The second trace has no LID and must leave LT-9 in place.
            WriteTraces("lifetime.xml", Trace("10", "AB-12", Property("AID", "1-" + action.Id) + Property("LID", "LT-9")), Trace("10", "AB-12", Property("AID", "1-" + action.Id)));
            new Service();

            Assert.Equal("LT-9", ModelBaseFunctions.Get<OrderAction>(action.Id).Lifetime_Id);
            Assert.Empty(Directory.GetFiles("traces"));
        }

        [Fact]
        public void P5_PositionTraceStoresTheCarsPosition()
        {
            var car = Make.Saved(new Car { CarLicense = Make.Tag("PL") });
            // Both traces name the car by license, and the later one wins.
            WriteTraces("position.xml",
                Trace("1", car.CarLicense, "<coordinate><latitude>52.1</latitude><longitude>4.1</longitude></coordinate>"),
                Trace("1", car.CarLicense, "<coordinate><latitude>52.3702</latitude><longitude>4.8952</longitude></coordinate>"));
            new Service();

            var read = ModelBaseFunctions.Get<Car>(car.Id);
            Assert.Equal(new[] { "52.3702", "4.8952" }, new[] { read.CurrentLatitude, read.CurrentLongitude });
        }

        [Fact]
        public void P6_ProcessedFilesGoAndFailingFilesStay()
        {
            var action = Make.Saved(Make.Action(OrderActionTypeEnum.Load));
            WriteTraces("good.xml", Trace("10", "AB-12", Property("AID", "1-" + action.Id) + Property("LID", "LT-3")), Trace("12", "AB-12", "<property><key>AFRE</key></property>"));
            // AANTLO vier is not a number, so processing throws and bad.xml stays in traces.
            WriteTraces("bad.xml", Trace("12", "AB-12", Property("AID", "3-" + action.Id) + Property("LID", "LT-4") + Report("LADEN", Answer("AANTLO", "vier"))));
            new Service();

            Assert.Equal(new[] { Path.Combine("traces", "bad.xml") }, Directory.GetFiles("traces"));
            Assert.False(ModelBaseFunctions.Get<OrderAction>(action.Id).IsDone);
            // The log holds a start line and the exception type.
            string log = File.ReadAllText("Errorlog.txt");
            Assert.Contains("Started!", log);
            Assert.Contains("FormatException", log);
        }
    }
}
