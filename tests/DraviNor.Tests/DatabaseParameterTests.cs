/*
 * Checks the parameter store of Database.Instance: string, bool, int and float values are saved
 * under "test." keys and read back, and one test opens the database file directly through SQLite
 * to read what the Parameter table holds. Each test saves or deletes its key before reading it, so
 * the result does not depend on what another test left in the shared file.
 */
using System;
using System.IO;
using DraviNor.Model;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// Parameters go through Database.Instance, which encodes text values with VMPC on disk.
    /// </summary>
    public class DatabaseParameterTests
    {
        [Fact]
        public void StringParameterIsEncodedOnDiskAndReadBackPlain()
        {
            Database.Instance.SaveStringParameter("test.text", "Zażółć 1234");
            // Saving twice under one key shows that the second save replaces the first, so the
            // read returns only the later value.
            Database.Instance.SaveStringParameter("test.text", "Zażółć 5678");

            Assert.Equal("Zażółć 5678", Database.Instance.GetStringParameter("test.text", null));
            // This second, raw connection reads the stored column without the store's decoding.
            using (var raw = new SQLite.SQLiteConnection(Path.Combine(TestHome.Documents, "EllelioOptima.db3")))
            {
                var stored = raw.ExecuteScalar<string>("select [Vals] from [Parameter] where [Key] = ?", "test.text");
                Assert.NotNull(stored);
                // The plain digits must not appear in the stored text, which shows the value is
                // changed before it is written.
                Assert.DoesNotContain("5678", stored);
            }
        }

        [Fact]
        public void BoolParameterIsTrueOnlyForOne()
        {
            Database.Instance.SaveBoolParameter("test.flag", true);
            Assert.True(Database.Instance.GetBoolParameter("test.flag", false));
            Database.Instance.SaveBoolParameter("test.flag", false);
            Assert.False(Database.Instance.GetBoolParameter("test.flag", true));
            // An int of 2 under the same key reads as false, so the bool getter looks for exactly
            // 1, not for any value other than zero.
            Database.Instance.SaveIntParameter("test.flag", 2);
            Assert.False(Database.Instance.GetBoolParameter("test.flag", true));
        }

        [Fact]
        public void MissingKeyGivesTheDefault()
        {
            Database.Instance.DeleteParameter("test.none");
            Assert.True(Database.Instance.GetBoolParameter("test.none", true));
            Assert.Equal("def", Database.Instance.GetStringParameter("test.none", "def"));
            // With no default given, the string getter returns null for an absent key.
            Assert.Null(Database.Instance.GetStringParameter("test.none"));
            Assert.Equal(7, Database.Instance.GetIntParameter("test.none", 7));
            Assert.Equal(1.5f, Database.Instance.GetFloatParameter("test.none", 1.5f));
        }
    }
}
