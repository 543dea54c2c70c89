/*
 * Sends console output to a StringWriter for each test, after wiping stored data, so the monitor's
 * log and the rate prompt's messages can be searched; Dispose restores the console and stops the
 * monitor. The prompt tests queue message-box answers through Guide.AnswerNextMessageBoxForTest
 * and check the stored "rated" value.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using ValmeLor.OS;
using ValmeLor.Storage;
using ValmeLor.Utility;
using Xunit;

namespace ValmeLor.Tests
{
    [Collection("Engine")]
    public class OsTests : IDisposable
    {
        readonly StringWriter m_Console = new StringWriter();
        /// <summary>
        /// Captured when the instance is built, before the constructor swaps in the StringWriter,
        /// so Dispose can put it back.
        /// </summary>
        readonly TextWriter m_OldConsole = Console.Out;

        public OsTests(EngineFixture engine)
        {
            StorageManager.DeleteAllData("confirmDelete");
            Console.SetOut(m_Console);
        }

        public void Dispose()
        {
            Console.SetOut(m_OldConsole);
            // Stopped here so the monitor is not left running into the next test.
            Monitor.Stop();
        }

        [Fact]
        public void TheMonitorReportsFeaturesAndExceptionsButNotFormatErrors()
        {
            Assert.True(Monitor.Start());
            Monitor.TrackFeature("level");
            Monitor.HandleException(new FormatException("bad number"), "parsing");
            Monitor.HandleException(new InvalidOperationException("broken"), "loading");
            string log = m_Console.ToString();
            Assert.Contains("[analytics] feature level", log);
            Assert.Contains("loading", log);
            Assert.DoesNotContain("parsing", log);
        }

        [Fact]
        public void NoToTheRatePromptStoresRatedAndStopsAsking()
        {
            Guide.AnswerNextMessageBoxForTest(1);
            OSControls.RateGamePrompt("Game");
            Assert.Equal(1, StorageManager.GetData("rated"));

            OSControls.RateGamePrompt("Game");
            // Splitting on the question gives two pieces only if it was asked once, so the second
            // call, with "rated" stored, does not ask again.
            Assert.Equal(2, m_Console.ToString().Split("Are you enjoying").Length);
        }

        [Fact]
        public void YesThenTheStoreOpensTheReviewAndStoresRated()
        {
            // The first answer is for the question, the second for the box that follows it.
            Guide.AnswerNextMessageBoxForTest(0);
            Guide.AnswerNextMessageBoxForTest(0);
            OSControls.RateGamePrompt("Game");
            Assert.Contains("5 Stars", m_Console.ToString());
            Assert.Contains("[marketplace review]", m_Console.ToString());
            Assert.Equal(1, StorageManager.GetData("rated"));
        }
    }
}
