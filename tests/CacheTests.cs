/*
 * Checks CacheDBExecuter against a fresh cache file that Cache.Create builds for each test. The
 * tests cover filling the cache from a JSON dump, reading back the newest records and searching by
 * filter.
 */
using db_client_new.Essentials;
using db_client_new.LocalDB;
using Newtonsoft.Json;
using System.Linq;
using Xunit;
using Record = db_client_new.Essentials.Record;

namespace db_client_new.Tests
{
    public class CacheTests
    {
        /// <summary>
        /// Builds a JSON array of Records from (id, nomer, fio) tuples. Model is "m" plus the id,
        /// so a test can tell which row a field came from; for example, id 6 gives "m6".
        /// </summary>
        private static string json(params (int id, string nomer, string fio)[] rows)
        {
            return JsonConvert.SerializeObject(rows.Select(r => new Record { Id = r.id, Nomer = r.nomer, Fio = r.fio, Model = "m" + r.id }));
        }

        [Fact]
        public void DumpToCache_FillsAndReplaces_AndBadJsonLeavesTheOldContents()
        {
            CacheDBExecuter cache = Cache.Create();
            Assert.Equal(2, cache.dumpToCache(json((1, "A", "x"), (2, "B", "y"))));
            Assert.Equal(3, cache.dumpToCache(json((5, "C", "x"), (6, "D", "y"), (7, "E", "z"))));
            // A truncated array is expected to return 0 and leave the second dump's three records
            // in place, as the next two asserts check.
            Assert.Equal(0, cache.dumpToCache("[{\"Id\":"));
            Assert.Equal(new[] { 7, 6, 5 }, cache.getCommand(100).Select(r => r.Id));
            Assert.Equal("m6", cache.getCommand(100)[1].Model);
        }

        [Fact]
        public void GetCommand_GivesTheHighestIdsFirst_AndFallsBackTo100()
        {
            CacheDBExecuter cache = Cache.Create();
            cache.dumpToCache(JsonConvert.SerializeObject(Enumerable.Range(1, 120).Select(i => new Record { Id = i })));
            Assert.Equal(new[] { 120, 119, 118 }, cache.getCommand(3).Select(r => r.Id));
            // A non-numeric count after get is expected to give 100 rows, and a dump request is
            // expected to give null.
            Assert.Equal(100, cache.getCommand("get x").Count);
            Assert.Null(cache.getCommand("dump 3"));
        }

        [Fact]
        public void Search_MatchesAnyFilledFieldAsASubstring_IgnoringCase()
        {
            CacheDBExecuter cache = Cache.Create();
            cache.dumpToCache(json((1, "AB-12", "Иванов"), (2, "CD-34", "Петров"), (3, "EF-56", "Сидоров")));
            Assert.Equal(new[] { 1, 2 }, cache.search(new Filter { Nomer = "ab", Fio = "ПЕТР" }).Select(r => r.Id).OrderBy(i => i));
            Assert.Empty(cache.search(new Filter { Otdel = "nothing" }));
            Assert.Equal(3, cache.search(new Filter()).Count);
        }
    }
}
