/*
 * Writes one message at each of the six levels after Initialize, then reads MagicalFinder.log from
 * the MagicalFinder folder under the temp path. Warn, Error and Fatal must appear there, and
 * Trace, Debug and Info must not.
 */
using System;
using System.IO;
using MagicalFinder.Shared;
using Xunit;

namespace MagicalFinder.Tests
{
    public class LoggingServiceTests
    {
        [Fact]
        public void WarnErrorAndFatalReachTheLogFileAndTheLowerLevelsDoNot()
        {
            var log = new LoggingService();
            log.Initialize();
            // The GUID suffix makes every message unique to this run, so lines from earlier runs
            // in the same log file can neither satisfy nor break the asserts.
            string id = Guid.NewGuid().ToString("N");

            log.Trace("t" + id, "C");
            log.Debug("d" + id, "C");
            log.Info("i" + id, "C");
            log.Warn("w" + id, "C");
            log.Error("e" + id, "C");
            log.Fatal("f" + id, "C");

            string text = File.ReadAllText(Path.Combine(Path.GetTempPath() + "MagicalFinder", "MagicalFinder.log"));
            // Each expected line has the form "|Level|", then the second argument, a dot, the
            // calling test method's name, a space and the message.
            Assert.Contains("|Warn|C.WarnErrorAndFatalReachTheLogFileAndTheLowerLevelsDoNot w" + id, text);
            Assert.Contains("|Error|C.WarnErrorAndFatalReachTheLogFileAndTheLowerLevelsDoNot e" + id, text);
            Assert.Contains("|Fatal|C.WarnErrorAndFatalReachTheLogFileAndTheLowerLevelsDoNot f" + id, text);
            Assert.DoesNotContain("t" + id, text);
            Assert.DoesNotContain("d" + id, text);
            Assert.DoesNotContain("i" + id, text);
        }
    }
}
