/*
 * Unit tests for the EvmeLio helpers: IST date formatting, enum name lookup, string encryption,
 * sorting and filtering an IQueryable by property names given as strings, and unwrapping query
 * results. Book and Shelf give the sort tests a nested property path. No test changes the static
 * Books array, and its order differs from every expected order, so a sort that did nothing would
 * fail.
 */
using System;
using System.Linq;
using EvmeLio.DateTimeFunctions;
using EvmeLio.ENum;
using EvmeLio.EncryptDecrypt;
using EvmeLio.Extensions;
using EvmeLio.LinqExtensions;
using Xunit;
using ZenviVexAdminModels.DataTableModel;

namespace EvmeLio.Tests
{
    public class Shelf
    {
        public int Rank { get; set; }
    }

    public class Book
    {
        public string Title { get; set; }

        public int Pages { get; set; }

        public Shelf Shelf { get; set; }
    }

    /// <summary>
    /// Generic wrapper; MapToResult is expected to return its Instance instead of the wrapper
    /// itself.
    /// </summary>
    public class SelectAllAndExpand<T>
    {
        public T Instance { get; set; }
    }

    public class CoreTests
    {
        /// <summary>
        /// Rank order (Upanishad 1, Gita 2, Ramayana 3) differs from page order (Ramayana 120, Gita
        /// 300, Upanishad 450) and from the array order, so each sort key gives its own result.
        /// </summary>
        private static readonly Book[] Books =
        {
            new Book { Title = "Gita", Pages = 300, Shelf = new Shelf { Rank = 2 } },
            new Book { Title = "Ramayana", Pages = 120, Shelf = new Shelf { Rank = 3 } },
            new Book { Title = "Upanishad", Pages = 450, Shelf = new Shelf { Rank = 1 } }
        };

        [Fact]
        public void ConvertsUtcToIstAcrossMidnight()
        {
            // The DateTime kind is Unspecified; 20:15 plus 5 h 30 min is 01:45 on 1 February, so
            // day, month and AM/PM all roll over.
            var utc = new DateTime(2026, 1, 31, 20, 15, 0);

            Assert.Equal("01-02-2026 01:45 AM", DateFunction.ConvertUtcToIstStandardFormatWithTime(utc));
            Assert.Equal("Sunday, 01 Feb 2026", DateFunction.ConvertUtcToIstStandardFormatDayMonthWithoutTime(utc));
        }

        [Fact]
        public void NamesRolesAndBookTypes()
        {
            Assert.Equal("Admin", EnumToName.GetRolesName(1));
            Assert.Equal("CB", EnumToName.GetBookTypeName(1));
            Assert.Equal("CP", EnumToName.GetBookTypeName(2));
        }

        [Fact]
        public void EncryptsAndDecrypts()
        {
            IEncrypDecrypt crypto = new EncrypDecrypt();

            // Fixed ciphertext while EVMELIO_ENCRYPTION_KEY is unset, which pins the default key
            // and the output format.
            Assert.Equal("V1aqTDGdfBNEMVTS3mLrBw==", crypto.Encrypt("Hello EvmeLio"));
            Assert.Equal("नमस्ते, EvmeLio!", crypto.Decrypt(crypto.Encrypt("नमस्ते, EvmeLio!")));
            // The variable is set only while this instance is built, so the test expects the key
            // to be read in the constructor. Clearing it afterwards keeps other tests on the
            // default key.
            Environment.SetEnvironmentVariable("EVMELIO_ENCRYPTION_KEY", "K3y0fApp");
            IEncrypDecrypt keyed = new EncrypDecrypt();
            Environment.SetEnvironmentVariable("EVMELIO_ENCRYPTION_KEY", null);
            Assert.NotEqual("V1aqTDGdfBNEMVTS3mLrBw==", keyed.Encrypt("Hello EvmeLio"));
            Assert.Equal("Hello EvmeLio", keyed.Decrypt(keyed.Encrypt("Hello EvmeLio")));
        }

        [Fact]
        public void SortsByNestedPropertyNamedAtRunTime()
        {
            var query = Books.AsQueryable();

            // Lower-case path and direction, so the test expects names to match regardless of
            // case; rank ascending gives 1, 2, 3.
            Assert.Equal(new[] { "Upanishad", "Gita", "Ramayana" }, query.OrderBy("shelf.rank", "asc").Select(b => b.Title));
            Assert.Equal(new[] { "Ramayana", "Gita", "Upanishad" }, query.OrderBy("shelf.rank", "DESC").Select(b => b.Title));
            // Pages ascending is 120, 300, 450; Shelf.Rank descending (3, 2, 1) gives the same
            // titles.
            Assert.Equal(new[] { "Ramayana", "Gita", "Upanishad" }, query.OrderByDynamic("Pages", DtOrderDir.Asc).Select(b => b.Title));
            Assert.Equal(new[] { "Ramayana", "Gita", "Upanishad" }, query.OrderByDynamic("Shelf.Rank", DtOrderDir.Desc).Select(b => b.Title));
            // An empty string is expected to come back empty rather than throw.
            Assert.Equal(string.Empty, "".FirstCharToUpper());
        }

        [Fact]
        public void SearchesAnyPropertyIgnoringCase()
        {
            var query = Books.AsQueryable();

            Assert.Equal(new[] { "Ramayana" }, query.WhereDynamic("RAMA").Select(b => b.Title));
            // 450 appears only as Upanishad's Pages, so non-string properties are expected to be
            // searched as text.
            Assert.Equal(new[] { "Upanishad" }, query.WhereDynamic("450").Select(b => b.Title));
            // An empty search term keeps all three books.
            Assert.Equal(3, query.WhereDynamic("").Count());
        }

        [Fact]
        public void MapsResultsUnwrappingSelectAllAndExpand()
        {
            // A plain Book, a wrapped Book and an unrelated string; the string is expected to be
            // dropped and the wrapper unwrapped.
            var results = new object[] { Books[0], new SelectAllAndExpand<Book> { Instance = Books[1] }, "other" }.AsQueryable();

            Assert.Equal(new[] { Books[0], Books[1] }, results.MapToResult<Book>());
        }
    }
}
