/*
 * Prints one sample ticket and then one receipt on an EpsonTMT88IV, passing fixed values straight
 * to PrintTicket and PrintReceipt and ignoring their results.
 */
using System;
using System.Collections;
using PrinterSupport;

namespace Example
{
    /// <summary>
    /// Prints one ticket and one receipt on the printer named by the first argument.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            EpsonTMT88IV printer = new EpsonTMT88IV();
            // With no argument the printer name is empty, and the tests show that printing then
            // throws a Win32Exception.
            printer.DevicePrinterName = args.Length > 0 ? args[0] : String.Empty;

            printer.PrintTicket(null, "Baja de Portalegre", "12", "13-12-2026 10:45:00",
                                38.7225, -9.1393, "Passagem às 10h45, sem incidentes.", "7", "João Conceição",
                                false, false, true);

            // The tests show that a number followed by a bank name prints as a cheque line naming
            // both.
            ArrayList pagamento = new ArrayList();
            pagamento.Add("1234567");
            pagamento.Add("Banco Exemplo");
            printer.PrintReceipt(null, "Baja de Portalegre", true, "7", "12", "GPS-0042",
                                 "250", pagamento, "912 345 678", "13-12-2026");
        }
    }
}
