/*
 * Drives EpsonTMT88IV and RawPrinterHelper against ordinary files used as printer names, then
 * reads the written bytes back to check text and control codes. Print creates a temp file, runs a
 * job against it and deletes it afterwards. Ticket and Receipt wrap Print with fixed sample
 * arguments. Further tests cover a printer that cannot be opened, a write that fails, and
 * cleanupCharset's character mapping.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using PrinterSupport;
using Xunit;

// RawPrinterHelper keeps one static printer handle, so no two jobs may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinterSupport.Tests
{
    public class PrintingTests
    {
        /// <summary>
        /// ESC and GS open ESC/POS commands, and Deg is the degree character the printer output
        /// uses.
        /// </summary>
        const string Esc = "\u001b", Gs = "\u001d", Deg = "\u00f8";

        // Runs the print job on a fresh file as the printer and returns what it received.
        static string Print(Action<EpsonTMT88IV> job)
        {
            string path = Path.GetTempFileName();
            try
            {
                EpsonTMT88IV printer = new EpsonTMT88IV();
                printer.DevicePrinterName = path;
                job(printer);
                // Latin1 maps each byte to one char, so control bytes and codes above 127 compare
                // exactly.
                return Encoding.Latin1.GetString(File.ReadAllBytes(path));
            }
            finally
            {
                // Runs even when an assertion inside the job fails, so no temp file is left
                // behind.
                File.Delete(path);
            }
        }

        static string Ticket(string nomePiloto, double latitude, double longitude)
        {
            return Print(p => Assert.True(p.PrintTicket(null, "Baja", "12", "13-12-2026 10:45", latitude, longitude,
                                                        "Sem incidentes", "7", nomePiloto, false, false, false)));
        }

        static string Receipt(bool original, params string[] pagamento)
        {
            return Print(p => Assert.True(p.PrintReceipt(null, "Baja", original, "7", "12", "GPS-1", "250",
                                                         new ArrayList(pagamento), "912", "13-12-2026")));
        }

        [Fact]
        public void PrintTicket_WritesTheTicket()
        {
            string ticket = Ticket("João", 38.7225, 9.5);

            Assert.StartsWith("    ###############################\r\n      #  CYNOTRO - SISTEMA GPS #\r\n", ticket);
            // The event name is padded and framed by two GS ( N commands that differ only in their
            // last byte.
            Assert.Contains(Gs + "(N\u0002\u000002" + "                 Baja\r\n" + Gs + "(N\u0002\u000001", ticket);
            // The accented letter in the name comes out as a plain a.
            Assert.Contains("Concorrente: 12 - Joao\r\n", ticket);
            Assert.Contains("N 38" + Deg + "43'21\"", ticket);
            // Unlike the padded helper call, the ticket prints coordinates without padding.
            Assert.Contains("E 9" + Deg + "30'0\"", ticket);
            Assert.Contains("Ticket N" + Deg + ": 7\r\n", ticket);
            Assert.Contains("Observacoes: Sem incidentes\r\n", ticket);
            // The ticket ends with an ESC J paper feed followed by a GS V cut.
            Assert.EndsWith(Esc + "J\u0005" + Gs + "VB\u0000", ticket);

            ticket = Ticket("", -38.7225, -9.5);
            // An empty pilot name drops the dash and name entirely.
            Assert.Contains("Concorrente: 12\r\n", ticket);
            Assert.Contains("S 38" + Deg + "43'21\"", ticket);
            Assert.Contains("W 9" + Deg + "30'0\"", ticket);
        }

        [Fact]
        public void PrintReceipt_NamesCopyAndPayment()
        {
            string cheque = Receipt(true, "1234567", "Banco X");
            Assert.Contains("[Original]", cheque);
            Assert.Contains("Cheque N" + Deg + " 1234567 do Banco: Banco X a ordem", cheque);
            // A single entry, here "dinheiro", prints as cash, and an empty list prints as another
            // form of payment.
            string numerario = Receipt(false, "dinheiro");
            Assert.Contains("[Duplicado]", numerario);
            Assert.Contains("Numerario.", numerario);
            Assert.Contains("Outra forma de pagamento.", Receipt(false));
        }

        [Fact]
        public void MissingOrFailedPrinter_Throws()
        {
            // A random name in the temp folder that does not exist as a file.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach (string name in new[] { "", missing })
            {
                EpsonTMT88IV printer = new EpsonTMT88IV();
                printer.DevicePrinterName = name;
                Assert.Throws<Win32Exception>(() => printer.PrintTicket(null, "Baja", "12", "", 0, 0, "", "7", "", false, false, false));
            }
            // A failed open must not create the missing path.
            Assert.False(File.Exists(missing));

            // StartPage before any StartJob throws a plain Exception whose message is reused
            // below.
            Exception e = Assert.Throws<Exception>(() => RawPrinterHelper.StartPage());
            Assert.Equal("A impressora ainda não se encontra aberta para a impressão.", e.Message);

            // A failed write closes the job, so a later EndJob finds no open printer.
            Assert.True(RawPrinterHelper.StartJob("full", "/dev/full") && RawPrinterHelper.StartPage());
            // /dev/full opens normally but fails every write, so the write raises a
            // Win32Exception.
            Assert.Throws<Win32Exception>(() => RawPrinterHelper.PrintData("x"));
            Assert.Equal(e.Message, Assert.Throws<Exception>(() => RawPrinterHelper.EndJob()).Message);
        }

        [Fact]
        public void CleanupCharset_MapsToPrinterCodes()
        {
            // Null comes back as an empty string rather than throwing.
            Assert.Equal("", EpsonTMT88IV.cleanupCharset(null));
            Assert.Equal("Az 09 [x]", EpsonTMT88IV.cleanupCharset("Az 09 [x]"));
            // Each accented letter becomes a single character from the printer's code table, as
            // asserted here.
            Assert.Equal("c\u00a1\u0090", EpsonTMT88IV.cleanupCharset("çíÉ"));
            // '@' is also remapped, so not every ASCII symbol passes through unchanged.
            Assert.Equal("\u00b2", EpsonTMT88IV.cleanupCharset("@"));
        }
    }
}
