/*
 * Exercises public types of the Common library directly, each test building its input in memory
 * and checking what comes back. Two helpers carry most tests: OnOtherThread runs an action on a
 * fresh thread and hands back whatever it threw, so cross-thread behaviour such as the
 * configuration file's mutex and the random generator can be checked. RoundTrip passes a value
 * through BinaryFormatter, so the enum types and the data set wrapper are checked on a rebuilt
 * copy. The exception log tests share a collection with the add-in host tests because the log they
 * install is process-wide.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Algorithms.Bayesian;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Windows.Controls;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    // The Common library's public types that the add-in itself does not call.
    public class CommonLibraryTests
    {
        /// <summary>
        /// An IntEnum with two fixed instances; the serialization constructor forwards to the base
        /// so BinaryFormatter can rebuild a copy, which then compares equal to the original by
        /// value.
        /// </summary>
        [Serializable]
        private sealed class Weekday : IntEnum
        {
            public static readonly Weekday Monday = new Weekday(1, "Monday");
            public static readonly Weekday Tuesday = new Weekday(2, "Tuesday");
            private Weekday(int value, string description) : base(value, description) { }
            private Weekday(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// A ByteEnum with no ordinary constructor: instances only come from the serialization
        /// constructor, whether through Of or through BinaryFormatter.
        /// </summary>
        [Serializable]
        private sealed class Grade : ByteEnum
        {
            private Grade(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public static Grade Of(byte value)
            {
                // Builds the SerializationInfo a deserializer would pass, with the byte under "v";
                // Of(3) surviving a round trip with Value 3 shows the base takes its value from
                // this entry.
                var info = new SerializationInfo(typeof(Grade), new FormatterConverter());
                info.AddValue("v", value);
                return new Grade(info, new StreamingContext());
            }
        }

        /// <summary>
        /// Returns the action's exception, or null when it finished normally. The five-second Join
        /// is asserted so a blocking action fails the test instead of hanging it, and error is only
        /// read after Join, once the thread has stopped writing it.
        /// </summary>
        private static Exception OnOtherThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.Start();
            Assert.True(thread.Join(5000));
            return error;
        }

        private static T RoundTrip<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                // Rewinds to the start; otherwise Deserialize would begin at the end of what was
                // just written.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void BayesianClassifierWritesBackTheWordCountsItRead()
        {
            // Spam count and multiplier, two spam words with counts, then the same for ham; version 2
            // adds the message size limit at the end, 6100 where the data has none.
            byte[] Data(uint version, int secondSpamWord, params int[] sizeLimit)
            {
                var writer = new SerializationWriter(256);
                writer.Write(version);
                // Each array is count, multiplier, number of words, then word and count pairs:
                // spam {3, 1, 2, (1, 10), (secondSpamWord, 20)} and ham {5, 2, 1, (2, 7)}.
                foreach (var list in new[] { new[] { 3, 1, 2, 1, 10, secondSpamWord, 20 }, new[] { 5, 2, 1, 2, 7 } })
                {
                    writer.Write(list[0]);
                    writer.Write(list[1]);
                    writer.Write(list[2]);
                    for (int i = 3; i < list.Length; i += 2)
                    {
                        // A word is 16 raw bytes all equal to its number, written with no length
                        // prefix, so secondSpamWord 2 gives a second word and 1 repeats the first.
                        writer.WriteBytesDirect(Enumerable.Repeat((byte)list[i], 16).ToArray(), 0, 16);
                        writer.Write(list[i + 1]);
                    }
                }
                // With no sizeLimit argument nothing is appended and the stream ends after the ham
                // words.
                sizeLimit.ToList().ForEach(writer.Write);
                return writer.ToArray();
            }

            var classifier = new BayesianClassifier();
            // The stream read has no limit, so the written bytes can only match if every word and
            // count survived the read in order.
            classifier.DeserializeObjectData(new SerializationReader(Data(2, 2)));
            var written = new SerializationWriter(256);
            classifier.SerializeObjectData(written);
            Assert.Equal(Data(2, 2, 6100), written.ToArray());
            classifier.Dispose();
            // The same word twice is refused.
            Assert.Throws<ArgumentException>(() => new BayesianClassifier().DeserializeObjectData(new SerializationReader(Data(2, 1))));
        }

        [Fact]
        public void ConfigurationFileReadsSectionsWhileHoldingTheFilesMutex()
        {
            using (var file = new ConfigurationFileManager(@"C:\conf dir\mail.xml",
                "<Root><Mail><Port> 25 </Port><Secure>true</Secure><Empty/></Mail><Mail><Port>x</Port></Mail></Root>"))
            {
                Assert.True(file.SectionExist("Mail"));
                Assert.False(file.SectionExist("Proxy"));
                var sections = file.GetSection("Mail");
                Assert.Equal(2, sections.Count);
                // " 25 " still reads as 25 despite its spaces, and the empty element yields ""
                // rather than the default; only a missing key gives the default, and text that is
                // no number throws.
                Assert.Equal(25, sections[0].GetInt32("Port", 0));
                Assert.True(sections[0].GetBoolean("Secure", false));
                Assert.Equal("", sections[0].GetString("Empty", "default"));
                Assert.Equal(7, sections[1].GetInt32("Missing", 7));
                Assert.Throws<FormatException>(() => sections[1].GetInt32("Port", 0));
                // A missing section is added empty.
                Assert.Single(file.GetSection("Proxy"));
                Assert.True(file.SectionExist("Proxy"));

                // Another thread waits for the file's mutex until the manager is disposed.
                var other = new PellaLor.Common.Threading.Mutex("C__conf_dir_mail_xml");
                // The 50 ms attempt runs on a thread other than the one holding the mutex, and
                // fails with the message the assertion matches.
                Assert.StartsWith("Could not acquire mutex", OnOtherThread(() => other.AcquireMutex(50)).Message);
                file.Dispose();
                // After Dispose the mutex is taken within 2000 ms and released on the same thread
                // that took it.
                Assert.Null(OnOtherThread(() => { other.AcquireMutex(2000); other.Dispose(); }));
            }
            // An unclosed root: SectionExist answers false, while GetSection throws a plain
            // Exception, as Assert.Throws matches the exact type.
            using (var broken = new ConfigurationFileManager("broken.xml", "<Root>"))
            {
                Assert.False(broken.SectionExist("Mail"));
                Assert.Throws<Exception>(() => broken.GetSection("Mail"));
            }
        }

        [Fact]
        public void ExEnumsCompareByValueAndKeepItThroughSerialization()
        {
            // The copy is a new object, yet ==, != and GetHashCode work on the value, and ToString
            // gives the description.
            Weekday monday = RoundTrip(Weekday.Monday);
            Assert.NotSame(Weekday.Monday, monday);
            Assert.True(monday == Weekday.Monday);
            Assert.Equal(Weekday.Monday.GetHashCode(), monday.GetHashCode());
            Assert.True(monday != Weekday.Tuesday);
            Assert.Equal("Tuesday", Weekday.Tuesday.ToString());

            // Two Grades made separately from 3 are Equal; 3 and 4 are not.
            Grade grade = RoundTrip(Grade.Of(3));
            Assert.Equal((byte)3, grade.Value);
            Assert.True(grade.Equals(Grade.Of(3)));
            Assert.False(grade.Equals(Grade.Of(4)));
        }

        [Fact]
        public void DataSetKeepsItsRowsAndTheirStatesThroughTheWrapper()
        {
            var dataSet = new DataSet("Stats");
            DataTable table = dataSet.Tables.Add("Senders");
            table.Columns.Add("Address", typeof(string));
            table.Columns.Add("Blocked", typeof(int));
            table.Rows.Add("a@example.com", 1);
            table.Rows.Add("b@example.com", 2);
            // Both first rows become Unchanged; the edit then leaves row 0 Modified with original
            // 1 and current 5, and the third row is Added. All three states and both versions of
            // row 0 must survive serialization.
            dataSet.AcceptChanges();
            table.Rows[0]["Blocked"] = 5;
            table.Rows.Add("c@example.com", 3);

            // The wrapper, not the DataSet, is serialized; its DataSet property hands back the
            // rebuilt set.
            DataSet read = RoundTrip(new WrappedDataSet(dataSet)).DataSet;
            DataTable senders = read.Tables["Senders"];
            Assert.Equal(new[] { DataRowState.Modified, DataRowState.Unchanged, DataRowState.Added }, senders.Rows.Cast<DataRow>().Select(r => r.RowState).ToArray());
            Assert.Equal(5, senders.Rows[0]["Blocked"]);
            Assert.Equal(1, senders.Rows[0]["Blocked", DataRowVersion.Original]);
            Assert.Equal("c@example.com", senders.Rows[2]["Address"]);
        }

        [Fact]
        public void HtmlLabelDrawsColouredTextAndImagesOnTheirLines()
        {
            using (var image = new Bitmap(12, 12))
            using (var label = new HtmlLabel { Size = new Size(200, 60), BackColor = Color.White })
            using (var bitmap = new Bitmap(200, 60))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.Lime);
                }
                // Index 0 here is the image the "$0" source of the img tag refers to.
                label.BitmapImages.Add(image);
                label.Text = "<font color=\"#FF0000\"><b>WWWW</b></font><br/><img src=\"$0\"/>";
                label.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 60));

                // Taken as the height of the text line, so rows from top on hold the image line.
                int top = label.Font.Height + 1;
                // Scans the 60 by top block at the top left, column i % 60 and row i / 60; more
                // than 10 strongly red pixels show the red font reached the bold text.
                var red = Enumerable.Range(0, 60 * top).Select(i => bitmap.GetPixel(i % 60, i / 60)).Count(c => c.R > 200 && c.G < 80 && c.B < 80);
                Assert.True(red > 10);
                // Five pixels into the second line, x 5 lies inside the 12-pixel image and x 20
                // past it, so one is lime and the other the white back colour.
                Assert.Equal(Color.Lime.ToArgb(), bitmap.GetPixel(5, top + 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(20, top + 5).ToArgb());
            }
        }

        [Fact]
        public void HtmlLabelPaintsEmptyLinksAndBrushesInsideLinks()
        {
            // No assertion: the test passes when drawing an empty self-closed link and a brush
            // inside a link completes without throwing.
            using (var label = new HtmlLabel { Size = new Size(200, 60) })
            using (var bitmap = new Bitmap(200, 60))
            {
                label.Text = "<a id=\"empty\"/><a id=\"link\"><brush type=\"Linear\">in</brush> link</a>";
                label.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 60));
            }
        }

        [Fact]
        public void RandomNumbersStayInTheirRangeOnEveryThread()
        {
            // The upper bound is exclusive, so 10 to 30 gives 10 through 29; more than one
            // distinct value in 200 draws shows the values vary, an empty range 5 to 5 returns 5,
            // and another thread also gets values in range.
            int[] values = Enumerable.Range(0, 200).Select(i => GlobalRandomNumber.Next(10, 30)).ToArray();
            Assert.All(values, v => Assert.InRange(v, 10, 29));
            Assert.True(values.Distinct().Count() > 1);
            Assert.Equal(5, GlobalRandomNumber.Next(5, 5));
            Assert.Null(OnOtherThread(() => Assert.InRange(GlobalRandomNumber.Next(1, 3), 1, 2)));
        }

        [Fact]
        public void LinkerHelperDisposesWhatItIsGiven()
        {
            var stream = new MemoryStream();
            PellaLor.Common.MonoLinker_EnsureIncludeManager.EnsureClassInclusion(stream);
            PellaLor.Common.MonoLinker_EnsureIncludeManager.EnsureClassInclusion(null);
            // The helper disposed the stream it was given, and took null without throwing.
            Assert.False(stream.CanRead);
        }
    }

    /// <summary>
    /// In the host collection, so no other test of that collection runs while this one installs and
    /// removes the log.
    /// </summary>
    [Collection(AddinHostCollection.Name)]
    public class ExceptionLogTests
    {
        // A log as a product would derive one; it writes to neither the file nor the event log.
        private sealed class QueueOnlyExceptionLog : ExceptionLog
        {
            /// <summary>
            /// Sets the fields the base reads when publishing and registers this object as the log
            /// the static members use; before that Enabled is false.
            /// </summary>
            public QueueOnlyExceptionLog()
            {
                _enqueued = new Queue<ExceptionLogItem>();
                _logTypes = DiagnosticsLogTypeEnum.adUnspecified;
                // Medium is the threshold: Verbose falls below it, Important passes.
                _logLevel = ExceptionLevelEnum.Medium;
                _loggingEnabled = true;
                _instance = this;
            }

            public void Disable()
            {
                _logTypes = DiagnosticsLogTypeEnum.adDisabled;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                // Clears the registration after the base dispose, so Enabled turns false again and
                // later tests start with no log.
                _instance = null;
            }
        }

        [Fact]
        public void ExceptionLogQueuesWhatReachesItsLevelUntilDisabled()
        {
            Assert.False(ExceptionLog.Enabled);
            // With no log registered, Publish throws instead of dropping the item.
            Assert.Throws<InvalidOperationException>(() => ExceptionLog.Publish(new Exception("no log")));

            using (var log = new QueueOnlyExceptionLog())
            {
                Assert.True(ExceptionLog.Enabled);
                ExceptionLog.Publish(new Exception("below the level"), ExceptionLevelEnum.Verbose);
                ExceptionLog.Publish(new Exception("outer", new Exception("inner")), ExceptionLevelEnum.Important);
                // Level Any always passes.
                ExceptionLog.Publish("plain message", ExceptionLevelEnum.Any, false);
                // Of three publishes only the Verbose one is dropped, giving 2; the outer
                // exception with its inner counts as one.
                Assert.Equal(2, log.Count);

                log.Disable();
                ExceptionLog.Publish(new Exception("disabled"), ExceptionLevelEnum.Important);
                Assert.Equal(2, log.Count);
            }
            Assert.False(ExceptionLog.Enabled);
        }
    }
}
