/*
 * Holds the tests that need no server. They cover how Controller turns form fields into a search
 * filter and validates a record, when LiveSearchTrigger fires, how FileSettings parses key=value
 * lines, and how CommandMatcher splits a request line. The assembly attribute turns off parallel
 * runs for every test class, because tests share settings.cfg, the cache file and Client's static
 * queue.
 */
using db_client_new;
using db_client_new.ClientModules;
using db_client_new.LocalDB;
using db_client_new.Settings;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace db_client_new.Tests
{
    public class UnitTests
    {
        [Fact]
        public void Search_HandsTheModelOnlyTheCheckedFieldsTrimmed()
        {
            RecordingModel m = new RecordingModel();
            // Each field comes as a value plus an enable flag, given as the text True or False.
            // Every value is " 12 ", so the asserts show that only enabled fields pass through,
            // trimmed to "12".
            Controller.newInstance(new RecordingView(), m).search(new Dictionary<string, string> {
                { Controller.P_NOMER_ENABLE, "True" }, { Controller.P_NOMER, " 12 " },
                { Controller.P_MODEL_ENABLE, "False" }, { Controller.P_MODEL, " 12 " },
                { Controller.P_OTRYAD_ENABLE, "False" }, { Controller.P_OTRYAD, " 12 " },
                { Controller.P_OTDEL_ENABLE, "True" }, { Controller.P_OTDEL, " 12 " },
                { Controller.P_FIO_ENABLE, "False" }, { Controller.P_FIO, " 12 " } });
            Assert.Equal("12", m.Searched.Nomer);
            Assert.Equal("12", m.Searched.Otdel);
            // Disabled fields may be null or empty; concatenation turns null into an empty string,
            // so either passes.
            Assert.Equal("", m.Searched.Model + m.Searched.Otryad + m.Searched.Fio);
        }

        private static Dictionary<string, string> recordData(string nomer, string fio, string id)
        {
            // Fills every field with a short valid value, so the one field a test makes bad
            // decides the error.
            return new Dictionary<string, string> {
                { Controller.P_FIO, fio }, { Controller.P_MODEL, "m" }, { Controller.P_NOMER, nomer },
                { Controller.P_OTDEL, "d" }, { Controller.P_OTRYAD, "o" }, { Controller.P_ID, id } };
        }

        [Fact]
        public void ValidateRecord_StopsAtTheFirstFailingField_AndRefusesANonNumericId()
        {
            RecordingView v = new RecordingView();
            // A 256-character FIO with an empty number yields only the FIO error, so FIO is
            // checked first and checking stops at the first failure.
            Assert.Null(Controller.validateRecord(recordData("", new string('ф', 256), "1"), v));
            Assert.Equal(new[] { "ФИО должно быть короче 255 символов" }, v.Errors);

            v = new RecordingView();
            Assert.Null(Controller.validateRecord(recordData("", "fio", "1"), v));
            Assert.Equal(new[] { "Номер не может быть пустым и длиннее 255 символов" }, v.Errors);

            v = new RecordingView();
            Assert.Null(Controller.validateRecord(recordData("A1", "fio", "x"), v));
            Assert.Equal(new[] { "Идентификатор должен быть числом" }, v.Errors);
        }

        [Fact]
        public void LiveSearchTrigger_FiresOnceAfterQuiet_AndTriggerOffStopsIt()
        {
            int fired = 0;
            // With a 200 ms delay, two quick triggers must run onExecute once and nothing more in
            // the next 600 ms.
            LiveSearchTrigger trigger = LiveSearchTrigger.newInstance(200);
            trigger.onExecute += () => Interlocked.Increment(ref fired);
            trigger.start();
            trigger.trigger();
            trigger.trigger();
            Wait.For(() => fired > 0);
            Thread.Sleep(600);
            Assert.Equal(1, fired);
            trigger.trigger();
            // triggerOff right after trigger cancels the pending run, so the count is still 1
            // after three times the delay.
            trigger.triggerOff();
            Thread.Sleep(600);
            trigger.stop();
            Assert.Equal(1, fired);
        }

        [Fact]
        public void FileSettings_ReadsKeyValueLines_GivesDefaults_AndCreatesAMissingFile()
        {
            string file = Path.GetTempFileName();
            // port appears twice and the later 80 is expected to win. cache_limit is not a number,
            // so its default 500 comes back, as 15 does for a missing key.
            File.WriteAllLines(file, new[] { "ip=127.0.0.1", "port=8080", "cache_limit=many", "port=80" });
            FileSettings settings = FileSettings.newInstance(file);
            Assert.Equal("127.0.0.1", settings.getStringValue("ip", "localhost"));
            Assert.Equal(80, settings.getIntValue("port", 1234));
            Assert.Equal(500, settings.getIntValue("cache_limit", 500));
            Assert.Equal(15, settings.getIntValue("cache_update_time", 15));

            File.Delete(file);
            // newInstance on a missing path is expected to create the file.
            FileSettings.newInstance(file);
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void CommandMatcher_KeepsBacktickedArgumentsWhole_SplitsBareOnes_AndRejectsAStrayBacktick()
        {
            // The backticked argument keeps its inner space and loses its backticks, while the
            // bare 5 and x are split on spaces; no error gives an empty string.
            CommandMatcher cm = CommandMatcher.newInstance("search `{\"Fio\":\"a b\"}` 5 x");
            Assert.Equal("search", cm.getCommand());
            Assert.Equal(new[] { "{\"Fio\":\"a b\"}", "5", "x" }, cm.getArguments());
            Assert.Equal("", cm.getError());

            // A backtick inside a bare argument is expected to produce a non-empty error.
            Assert.NotEqual("", CommandMatcher.newInstance("get 5`0 1").getError());
        }
    }
}
