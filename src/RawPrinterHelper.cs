// RawPrinterHelper.cs
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace PrinterSupport
{
	/// <summary>
	/// Classe que deverá ser utilizada para a impressão em impressoras que suportem linguagens == 'RAW'
	/// </summary>
	public class RawPrinterHelper
	{
		// Structure and API declarions:
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
        public class DOCINFOA
        {
            /// <summary>
            /// Marshalled as ANSI strings to match the "A" entry points below.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }
        #region Printer Managment API

        /// <summary>
        /// The A variants are used because all text is sent as single-byte ANSI.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint="OpenPrinterA", SetLastError=true, CharSet=CharSet.Ansi, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        private static extern bool OpenPrinterAPI(
            [MarshalAs(UnmanagedType.LPStr)] string szPrinter, 
            out IntPtr hPrinter,
            IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint="ClosePrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        private static extern bool ClosePrinterAPI(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint="StartDocPrinterA", SetLastError=true, CharSet=CharSet.Ansi, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        private static extern bool StartDocPrinterAPI(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] RawPrinterHelper.DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint="EndDocPrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        private static extern bool EndDocPrinterAPI(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint="StartPagePrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        private static extern bool StartPagePrinterAPI(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint="EndPagePrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        private static extern bool EndPagePrinterAPI(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint="WritePrinter", SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        private static extern bool WritePrinterAPI(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

		#endregion

        // Private Variables
		private static IntPtr hPrinter = IntPtr.Zero;

        #region External Interface
		/// <summary>
		/// Inicia a impressão na impressora
		/// </summary>
		/// <param name="jobName">Nome a dar ao Job</param>
		/// <param name="printerName">Nome da impressora</param>
		/// <returns>True or false</returns>
		public static bool StartJob(string jobName, string printerName)
		{
			// Open a handle to the printer
			// If there is a failure to open the printer then
			// throw an exception 
			if (false == OpenPrinterAPI(printerName, out hPrinter, IntPtr.Zero))
			{
				// Failure to open throws instead of returning false, so callers' false branch is
				// never reached.
				throw new Win32Exception(Marshal.GetLastWin32Error()); 
			}

			// Fill in the DocInfo structure to describe the document
			// we'll send to the print.
			DOCINFOA di = new DOCINFOA();
			di.pDocName = jobName;
			di.pOutputFile = null;
			// The bytes sent are ESC/POS commands and text, so they go as RAW whatever the
			// printer default is.
			di.pDataType = "RAW";

			// Notify the printer of a new document
			if (false == StartDocPrinterAPI(hPrinter, 1, di))
			{
				// If StartDocPrinter fails then close the printer handle and
				// throw an exception back to the caller
				int lastErr = Marshal.GetLastWin32Error();
				// Reset after closing so later calls see no open printer.
				ClosePrinterAPI(hPrinter);
				hPrinter = IntPtr.Zero;

				throw new Win32Exception(lastErr);
			}
			return true;
		}
		/// <summary>
		/// Inicia uma nova página de impressão.
		/// </summary>
		/// <returns>True or False</returns>
		public static bool StartPage()
		{
			// The handle is one static field shared by all callers, so only one job can be open at
			// a time.
			if ( hPrinter == IntPtr.Zero )
				throw new Exception("A impressora ainda não se encontra aberta para a impressão.");
			if(false == StartPagePrinterAPI(hPrinter))
			{
				int lastErr = Marshal.GetLastWin32Error();
				ClosePrinterAPI(hPrinter);
				hPrinter = IntPtr.Zero;

				throw new Win32Exception(lastErr);
			}
			return true;
		}

		/// <summary>
		/// Função que envia uma string de chars e imprime-os na impressora
		/// </summary>
		/// <param name="data">String de Dados a Imprimir</param>
		/// <returns>TRUE/FALSE</returns>
		public static bool PrintData(string data)
		{

			// How many characters are in the string?
			IntPtr pBytes;//unmanaged pointer

			// The count is in chars; it equals the ANSI byte count only because every character
			// sent is single-byte.
			Int32 dwCount = data.Length;		// no. de chars
			pBytes		  = Marshal.StringToCoTaskMemAnsi(data);//aloca memória no buf !?
			bool success  = true;
			try
			{
				// Send the converted ANSI string to the printer
				success = SendBytesToPrinter(pBytes, dwCount);
				// Freed on both paths because the buffer is unmanaged and the GC never reclaims
				// it.
				Marshal.FreeCoTaskMem(pBytes);
			}
			catch ( Exception )
			{
				Marshal.FreeCoTaskMem(pBytes);
				success = false;
				throw;
			}
			return success;
		}
		/// <summary>
		/// Envia bytes para a impressora
		/// </summary>
		/// <param name="pBytes">Ponteiro Unmanaged</param>
		/// <param name="dwCount">Tamanho do buffer</param>
		/// <returns></returns>
		private static bool SendBytesToPrinter(IntPtr pBytes, Int32 dwCount)
		{
			if ( hPrinter == IntPtr.Zero )
				throw new Exception("A impressora ainda não se encontra aberta para a impressão.");
			Int32 dwWritten = 0;
			bool success    = true;

			// Send the data to the printer
			if (false == WritePrinterAPI(hPrinter, pBytes, dwCount, out dwWritten))
			{
				int lastErr = Marshal.GetLastWin32Error();
				ClosePrinterAPI(hPrinter);
				hPrinter = IntPtr.Zero;
				
				throw new Win32Exception(lastErr);
			}

			// A short write is reported as false rather than an exception; the print methods
			// ignore this result.
			if ( dwCount > dwWritten )
				success = false;
			
			return success;
		}

		/// <summary>
		/// Fecha a página de impressão actual
		/// </summary>
		/// <returns>True or false</returns>
		public static bool EndPage()
		{
			if ( hPrinter == IntPtr.Zero )
				throw new Exception("A impressora ainda não se encontra aberta para a impressão.");
			if(false == EndPagePrinterAPI(hPrinter))
			{
				int lastErr = Marshal.GetLastWin32Error();
				ClosePrinterAPI(hPrinter);
				hPrinter = IntPtr.Zero;

				throw new Win32Exception(lastErr);
			}
			return true;
		}
		/// <summary>
		/// Termina o job da impressora.
		/// </summary>
		/// <returns>True/False</returns>
		public static bool EndJob()
		{
			if ( hPrinter == IntPtr.Zero )
				throw new Exception("A impressora ainda não se encontra aberta para a impressão.");
			// We're finished with the print job so close the
			// printer job and close the printer handle
			bool success = EndDocPrinterAPI(hPrinter); 

			success = ClosePrinterAPI(hPrinter) && success;
			// Reset so the next StartJob and the guards above see no open printer.
			hPrinter = IntPtr.Zero;//invalida o worker
			return success;
		}
        #endregion
	}
}
