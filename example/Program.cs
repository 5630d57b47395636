/*
 * Demo that prints a UTC time converted to IST and round-trips a string through EncrypDecrypt. It
 * also sorts anonymous objects by a property named in a string, with the name and direction given
 * in lower or upper case.
 */
using System;
using System.Linq;
using EvmeLio.DateTimeFunctions;
using EvmeLio.EncryptDecrypt;
using EvmeLio.Extensions;

namespace EvmeLio.Example
{
    public class Program
    {
        public static void Main()
        {
            // 20:00 UTC plus IST's 5 h 30 min is 01:30 on 14 December.
            var utc = new DateTime(2026, 12, 13, 20, 0, 0, DateTimeKind.Utc);
            Console.WriteLine("IST: " + DateFunction.ConvertUtcToIstStandardFormatDayMonthWithTime(utc));

            IEncrypDecrypt crypto = new EncrypDecrypt();
            var secret = crypto.Encrypt("Hello EvmeLio");
            Console.WriteLine($"Encrypted: {secret}, decrypted: {crypto.Decrypt(secret)}");

            var books = new[] { new { Title = "Ramayana", Pages = 120 }, new { Title = "Gita", Pages = 300 } }.AsQueryable();
            Console.WriteLine("By pages, DESC: " + string.Join(", ", books.OrderBy("pages", "DESC").Select(b => b.Title)));
        }
    }
}
