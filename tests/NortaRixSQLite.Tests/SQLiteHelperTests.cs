/*
 * Tests a SQLite helper that maps attributed classes to tables. It creates the database file and
 * tables lazily, adds columns for new properties, sends tenant classes to their own file and logs
 * each statement with its values written in. Each test opens helpers in a GUID-named temp folder
 * through Open, which registers them for disposal. Results are checked both through the helper and
 * by reading the file directly with Microsoft.Data.Sqlite. A separate test maps DataTable rows
 * onto objects by property name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using NortaRix.SQLite;
using Xunit;

namespace NortaRixSQLite.Tests
{
    /// <summary>
    /// Maps to table people. Attributed properties use the given column names and unattributed ones
    /// keep their own names, as the schema check expects.
    /// </summary>
    [VZTable("people")]
    public class Person
    {
        [VZColumn("id", IsPrimary = true)]
        public int Id { get; set; }
        [VZColumn("name")]
        public string Name { get; set; }
        /// <summary>
        /// The schema check expects a non-nullable int to become INTEGER NOT NULL and int? to stay
        /// nullable.
        /// </summary>
        public int Age { get; set; }
        public int? Score { get; set; }
        /// <summary>
        /// Excluded from the table, so the schema lists four columns, not five.
        /// </summary>
        [VZIgnoreColumns]
        public string Note { get; set; }
    }

    /// <summary>The same table, later with one more property.</summary>
    [VZTable("people")]
    public class PersonV2
    {
        [VZColumn("id", IsPrimary = true)]
        public int Id { get; set; }
        [VZColumn("name")]
        public string Name { get; set; }
        public int Age { get; set; }
        public int? Score { get; set; }
        public string City { get; set; }
    }

    /// <summary>
    /// The tenant attribute stores this class in its own file, archive.db, beside the main
    /// database, as the tenant test reads it.
    /// </summary>
    [VZTable("events"), VZTenant("archive")]
    public class ArchivedEvent
    {
        [VZColumn("id", IsPrimary = true)]
        public long Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>001's SQLiteHelper over the SqlSugar stand-in, on a real SQLite file.</summary>
    public class SQLiteHelperTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sqlite-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every SQL statement the helper reports, checked with Contains and StartsWith.
        /// </summary>
        readonly List<string> log = new List<string>();
        /// <summary>
        /// The helper gets only a weak reference to the log action, so this field keeps the
        /// delegate alive for the test's lifetime.
        /// </summary>
        readonly Action<string> logAction;
        readonly List<SQLiteHelper> helpers = new List<SQLiteHelper>();

        /// <summary>
        /// Adds to the list under a lock, so a statement logged from another thread cannot race
        /// another add.
        /// </summary>
        public SQLiteHelperTests() => logAction = s => { lock (log) log.Add(s); };

        public void Dispose()
        {
            helpers.ForEach(h => h.Dispose());
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>
        /// The path is relative to the temp folder and may include subfolders that do not exist
        /// yet.
        /// </summary>
        SQLiteHelper Open(string file, params Type[] types)
        {
            var helper = new SQLiteHelper(Path.Combine(dir, file), new WeakReference<Action<string>>(logAction), types.ToList());
            helpers.Add(helper);
            return helper;
        }

        /// <summary>Reads the file directly: each column as "name type notnull pk".</summary>
        string[] Schema(string file, string table)
        {
            using (var c = new SqliteConnection("Data Source=" + Path.Combine(dir, file)))
            {
                c.Open();
                var cmd = c.CreateCommand();
                // table_info gives one row per column with name, type, notnull and pk. For a
                // missing table it gives no rows, which the tenant test relies on.
                cmd.CommandText = "PRAGMA table_info(" + table + ")";
                var cols = new List<string>();
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) cols.Add(r["name"] + " " + r["type"] + " " + r["notnull"] + " " + r["pk"]);
                return cols.ToArray();
            }
        }

        /// <summary>
        /// Sorted by Id. A null Score prints as empty, e.g. "2:B:40:".
        /// </summary>
        static string Names(IEnumerable<Person> people) => string.Join(",", people.OrderBy(p => p.Id).Select(p => p.Id + ":" + p.Name + ":" + p.Age + ":" + p.Score));

        [Fact]
        public void CreatesDatabaseAndTablesOnFirstUseAndLogsEachStatement()
        {
            var helper = Open("sub/main.db", typeof(Person));
            // Opening creates nothing. The first query creates the file and its sub folder.
            Assert.False(File.Exists(Path.Combine(dir, "sub/main.db")));
            Assert.Empty(helper.FindAll<Person>());
            Assert.True(File.Exists(Path.Combine(dir, "sub/main.db")));
            Assert.Equal(new[] { "id INTEGER 1 1", "name TEXT 0 0", "Age INTEGER 1 0", "Score INTEGER 0 0" }, Schema("sub/main.db", "people"));
            Assert.Contains(log, s => s.StartsWith("CREATE TABLE IF NOT EXISTS \"people\""));

            // Values reach the log written into the SQL.
            Assert.True(helper.Insert(new Person { Id = 1, Name = "O'Neil", Age = 30 }));
            // The quote in O'Neil is doubled in the logged SQL, and a null Score shows as NULL.
            Assert.Contains("INSERT INTO \"people\" (\"id\", \"name\", \"Age\", \"Score\") VALUES (1, 'O''Neil', 30, NULL)", log);

            // A later property gets its column in the existing table.
            helper.Dispose();
            var v2 = Open("sub/main.db", typeof(PersonV2));
            Assert.Equal("O'Neil", v2.Get<PersonV2>(p => p.Id == 1).Name);
            // The new column is appended last in the existing table, and the old row is still read
            // through the new class.
            Assert.Equal("City TEXT 1 0", Schema("sub/main.db", "people").Last());
            Assert.True(v2.Insert(new PersonV2 { Id = 2, Name = "b", City = "Rome" }));
            Assert.Equal("Rome", v2.Get<PersonV2>(p => p.Id == 2).City);
        }

        [Fact]
        public async System.Threading.Tasks.Task WritesAndQueriesGiveTheRowsTheDatabaseHolds()
        {
            var db = Open("crud.db", typeof(Person));
            Assert.True(db.Insert(new Person { Id = 1, Name = "a", Age = 20, Score = 5 }, new Person { Id = 2, Name = "b", Age = 30 }, new Person { Id = 3, Name = "c", Age = 30, Score = 9 }));
            // Inserting no items returns false.
            Assert.False(db.Insert<Person>());
            // A duplicate primary key throws SqliteException instead of returning false.
            Assert.Throws<SqliteException>(() => db.Insert(new Person { Id = 1, Name = "dup" }));

            Assert.True(db.Update(new Person { Id = 2, Name = "B", Age = 31 }));
            // Updating an id that is not in the table returns false.
            Assert.False(db.Update(new Person { Id = 9, Name = "none" }));
            // The anonymous object sets only Age. Rows 2 and 3 (ages 31 and 30) match and both
            // become 40.
            Assert.True(db.Update<Person>(new { Age = 40 }, p => p.Age >= 30));
            Assert.False(db.Update<Person>(new { Age = 1 }, p => p.Name == "none"));
            // Id 3 exists and is updated. Ids 4 and 5 do not exist and are inserted, the last one
            // asynchronously.
            Assert.True(db.SaveOrUpdate(new Person { Id = 3, Name = "C", Age = 41, Score = 9 }));
            Assert.True(db.SaveOrUpdate(new Person { Id = 4, Name = "d", Age = 20 }));
            Assert.True(await db.SaveOrUpdateAsync(new Person { Id = 5, Name = "e", Age = 50 }));
            // Row 2 keeps name B from the earlier update and age 40 from the bulk update.
            Assert.Equal("1:a:20:5,2:B:40:,3:C:41:9,4:d:20:,5:e:50:", Names(db.FindAll<Person>()));

            Assert.Equal("b".ToUpper(), db.Get<Person>(p => p.Id == 2).Name);
            Assert.Null(db.Get<Person>(p => p.Id == 99));
            Assert.Equal("1,4", string.Join(",", db.FindAll<Person>(p => p.Age == 20).Select(p => p.Id)));
            // The ages above 20 are 40, 41 and 50, which gives 3.
            Assert.Equal(3, db.Count<Person>(p => p.Age > 20));
            // Returns true when a row matches (row 3 has Score 9) and false when none does (no age
            // above 60).
            Assert.True(db.Max<Person>(p => p.Score > 8));
            Assert.False(db.Max<Person>(p => p.Age > 60));
            // false sorts descending. Of the null-score rows 2, 4 and 5, age 50 is highest, so row
            // 5 comes first.
            Assert.Equal("5:e:50:", Names(new[] { db.FirstAfterOrderBy<Person>(p => p.Age, false, p => p.Score == null) }));
            Assert.Equal("1:a:20:5", Names(new[] { db.FirstAfterOrderBy<Person>(p => p.Age, true, p => true) }));
            // Distinct ages across all rows: 20 appears twice but is returned once.
            Assert.Equal(new[] { 20, 40, 41, 50 }, db.Group<Person>(p => p.Age, null).Select(p => p.Age).OrderBy(a => a));
            Assert.Equal(new[] { 40, 41, 50 }, db.Group<Person>(p => p.Age, p => p.Age > 20).Select(p => p.Age).OrderBy(a => a));

            // Every row has Age over 10, so the total is 5. Page 2 with size 2 holds rows 3 and 4.
            var page = db.Select<Person>(p => p.Age > 10, 2, 2, out long total);
            Assert.Equal(5, total);
            Assert.Equal("3:C:41:9,4:d:20:", Names(page));

            Assert.True(db.Delete<Person>(p => p.Id == 1));
            Assert.False(db.Delete<Person>(p => p.Id == 1));
            // The raw SQL condition deletes row 2, the only row named B.
            Assert.True(db.Delete<Person>("\"name\" = 'B'"));
            // Row 1, the other age-20 row, is already gone, so only row 4 is deleted.
            Assert.Equal(1, await db.DeleteAsync<Person>(p => p.Age == 20));
            Assert.Equal(1, await db.DeleteAsync<Person>("Age = 50"));
            // Only row 3 is left after the four deletes.
            Assert.Equal("3:C:41:9", Names(db.FindAll<Person>()));
        }

        [Fact]
        public void TenantClassUsesItsOwnDatabase()
        {
            // Both classes go through one helper on main.db, and ArchivedEvent's rows land in
            // archive.db.
            var db = Open("main.db", typeof(Person), typeof(ArchivedEvent));
            Assert.True(db.Insert(new ArchivedEvent { Id = 7, Text = "old" }));
            Assert.True(db.Insert(new Person { Id = 1, Name = "a" }));
            Assert.Equal("old", db.Get<ArchivedEvent>(e => e.Id == 7).Text);
            using (var c = new SqliteConnection("Data Source=" + Path.Combine(dir, "archive.db")))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = "SELECT Text FROM events";
                // The row is read straight from archive.db, which shows where it was stored.
                Assert.Equal("old", cmd.ExecuteScalar());
            }
            // No people table in archive.db, so untenanted classes stay in main.db.
            Assert.Empty(Schema("archive.db", "people"));
            Assert.Contains(log, s => s.StartsWith("INSERT INTO \"events\""));
        }

        /// <summary>
        /// name2 differs from the table's Name2 column only by case. Its default "kept" surviving
        /// shows that matching is case-sensitive.
        /// </summary>
        public class Row
        {
            public int Id { get; set; }
            public decimal Price { get; set; }
            public string Name { get; set; }
            public long Big { get; set; }
            public string name2 { get; set; } = "kept";
        }

        [Fact]
        public void ConvertToMapsRowsOntoSameNamedProperties()
        {
            var table = new DataTable();
            table.Columns.Add("Id", typeof(long));
            table.Columns.Add("Price", typeof(double));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Big", typeof(string));
            table.Columns.Add("Name2", typeof(string));
            // Id is long and Price is double, both converted to int and decimal. Big is the string
            // "7", and the expected 0 shows it is left at its default.
            table.Rows.Add(5L, 2.5, "x", "7", "other");
            // DBNull sets Name to null.
            table.Rows.Add(6L, 1.0, DBNull.Value, "8", "other");
            var rows = CollectionHelper.ConvertTo<Row>(table);
            Assert.Equal(new[] { "5 2.5 x 0 kept", "6 1 null 0 kept" },
                rows.Select(r => r.Id + " " + r.Price.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + (r.Name ?? "null") + " " + r.Big + " " + r.name2));
            // A null table gives null, and a table with columns but no rows gives an empty result.
            Assert.Null(CollectionHelper.ConvertTo<Row>((DataTable)null));
            Assert.Empty(CollectionHelper.ConvertTo<Row>(table.Clone()));
        }
    }
}
