/*
 * Formats a transponder ticket and a deposit receipt as text plus printer commands, and streams
 * them to a receipt printer through RawPrinterHelper. Each print method opens a job on the printer
 * named by DevicePrinterName, starts a page, sends one piece after another with PrintData, then
 * ends the page and the job; on an exception it ends both and rethrows. RawPrinterHelper keeps a
 * single static printer handle, so only one job can be open at a time across all instances. Free
 * text passes through cleanupCharset, and GetCenteredString left-pads lines to the paper width.
 */
using System;
using System.Text;
using System.Collections;

namespace PrinterSupport
{
	/// <summary>
	/// Summary description for EpsonTMT88IV.
	/// </summary>
	public class  EpsonTMT88IV
	{

		#region Private Constants
		// Epson TM-T88IV Paper Length = 79.5mm * 80 char/inch = 39 Characters
		private const int  PaperLength			= 39;

		// A string representing a new line
		private const string CRLF = "\r\n";
		
		/// <summary>
		/// Each code is a run of three-digit decimal character codes that SetPrintTextColor2 turns
		/// into bytes with Traduz_ASCII; the two differ only in the last group.
		/// </summary>
		private const string red_on_code		= "029040078002000048050";
		private const string red_off_code		= "029040078002000048049";
		
		#endregion
		
		/// <summary>
		/// Empty until set; used as the printer name when each job is opened.
		/// </summary>
		private string deviceName = String.Empty;
		public string DevicePrinterName
		{
			get { return this.deviceName; }
			set { this.deviceName = value; }
		}
		/// <summary>
		/// Função que converte os caracteres especiais portugueses para caracteres suportados pela impressora
		/// </summary>
		/// <param name="input">Texto que possivelmente contem caracteres "especiais"</param>
		/// <returns></returns>
		public static string cleanupCharset(string input)
		{
			// Null and empty input both yield an empty string.
			if (input == null || input.Length == 0)
				return string.Empty;
			StringBuilder buffer= new StringBuilder();
			int l= input.Length;
			char[] chars = input.ToCharArray();
			for (int i = 0; i < l; i++)
			{
                // && binds tighter than ||, so a character passes unchanged when it is an ASCII
                // letter, a space, anything from '!' to '?' (digits and most punctuation) or a
                // square bracket. Everything else, including plain ASCII such as '@' or '_', goes
                // through mapChar; "Nº" keeps N and turns º into the character with code 248.
                if (chars[i] >= 'A' && chars[i] <= 'Z' || chars[i] == ' ' || chars[i] >= 'a' && chars[i] <= 'z' || chars[i] >= '!' && chars[i] <= '?' || chars[i] == '[' || chars[i] == ']')
                    buffer.Append(chars[i].ToString());
                else
                {
                    string ascii = mapChar(chars[i]);
                    buffer.Append(EpsonTMT88IV.Traduz_ASCII(ascii));
                }
			}
			return buffer.ToString();
		}

		/// <summary>
		/// Returns a three-digit decimal code string for Traduz_ASCII, not a character. Some
		/// accented letters map to their plain letter, others to a single-byte code of their own.
		/// </summary>
		public static string mapChar(char c)
		{
			// Default for any character not listed below, so every unlisted character prints as
			// the same symbol.
			string ascii= "178";
			switch(c)
			{
				case 'á': ascii = "097"; break;
				case 'Á': ascii = "065"; break;
				case 'à': ascii = "097"; break;
				case 'À': ascii = "065"; break;
				case 'é': ascii = "101"; break;
				case 'É': ascii = "144"; break;
				case 'è': ascii = "101"; break;
				case 'È': ascii = "069"; break;
				case 'í': ascii = "161"; break;
				case 'Í': ascii = "073"; break;
				case 'ì': ascii = "141"; break;
				case 'Ì': ascii = "073"; break;
				case 'ó': ascii = "162"; break;
				case 'Ó': ascii = "079"; break;
				case 'ò': ascii = "111"; break;
				case 'Ò': ascii = "079"; break;
				case 'õ': ascii = "111"; break;
				case 'Õ': ascii = "079"; break;
				case 'ã': ascii = "097"; break;
				case 'Ã': ascii = "065"; break;
				case 'ú': ascii = "163"; break;
				case 'Ú': ascii = "085"; break;
				case 'ù': ascii = "117"; break;
				case 'Ù': ascii = "085"; break;
				case 'ç': ascii = "099"; break;
				case 'Ç': ascii = "067"; break;
				case 'º': ascii = "248"; break;
				case 'ª': ascii = "166"; break;
			}
			return ascii;
		}

		/// <summary>
		/// Imprime um ticket do Transponder
		/// </summary>
		/// <param name="nomeProva">Nome da prova</param>
		/// <param name="concorrente">Numero do emblema do concorrente</param>
		/// <param name="datahora">Data e Hora de emissão do relógio</param>
		/// <param name="latitude">Latitude do ponto</param>
		/// <param name="longitude">Longitude do ponto</param>
		/// <param name="observacoes">observações a imprimir</param>
		/// <param name="numeroTicket">Número do ticket</param>
		/// <returns></returns>
        public bool PrintTicket(string logopath, string nomeProva, string concorrente, 
										string datahora, double latitude, double longitude, 
										string observacoes, string numeroTicket, string nomePiloto, bool reverse, bool decimalFormat, bool aligned)
		{
			// StartJob and StartPage throw a Win32Exception on failure rather than returning
			// false, so callers get exceptions as well as the boolean.
			if(RawPrinterHelper.StartJob("printTicket", this.deviceName))
			{
				if(RawPrinterHelper.StartPage())
				{
					try
					{
                    string line = "###############################";
                    // The 31-character banner gets (39 - 31) / 2 = 4 leading spaces.
                    RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(line, EpsonTMT88IV.PaperLength,true));
                    RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString("#  CYNOTRO - SISTEMA GPS #", EpsonTMT88IV.PaperLength, true));
                    RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(line, EpsonTMT88IV.PaperLength, true));
                    RawPrinterHelper.PrintData(CRLF);
                    
                    // Colour mode stays on for everything sent after it, so it is switched off
                    // right after the title.
                    SetPrintTextColor2(true);
                    RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(cleanupCharset(nomeProva), EpsonTMT88IV.PaperLength, true));
					SetPrintTextColor2(false);
					RawPrinterHelper.PrintData(CRLF);
					// Only the pilot name is cleaned; concorrente and datahora are sent as given.
					RawPrinterHelper.PrintData(string.Format("Concorrente: {0}",concorrente+(string.IsNullOrEmpty(nomePiloto)?"":" - "+cleanupCharset(nomePiloto))));
					RawPrinterHelper.PrintData(CRLF);
					RawPrinterHelper.PrintData(string.Format("Data/Hora:  {0}",datahora));
					RawPrinterHelper.PrintData(CRLF);
                    RawPrinterHelper.PrintData(CRLF);
					
                    CoordinatesHelper ch = new CoordinatesHelper();
                    // Seconds keep three decimal places; with aligned set, each field is
                    // space-padded so the latitude and longitude lines line up.
                    RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(ch.DecimalPosToDegrees(latitude, CoordinatesHelper.enumLongLat.Latitude, CoordinatesHelper.enumReturnformat.WithSigns, 3,aligned), EpsonTMT88IV.PaperLength, true));
                    RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(ch.DecimalPosToDegrees(longitude, CoordinatesHelper.enumLongLat.Longitude, CoordinatesHelper.enumReturnformat.WithSigns, 3,aligned),EpsonTMT88IV.PaperLength, true));
					RawPrinterHelper.PrintData(CRLF);
					RawPrinterHelper.PrintData(EpsonTMT88IV.cleanupCharset(string.Format("Ticket Nº: {0}",numeroTicket)));
					RawPrinterHelper.PrintData(CRLF);
                    RawPrinterHelper.PrintData(CRLF);
                    RawPrinterHelper.PrintData(EpsonTMT88IV.cleanupCharset("Observações: " + observacoes));
					
					RawPrinterHelper.PrintData(CRLF);
                    // ESC/POS paper feed followed by a GS V cut, ending the ticket.
                    RawPrinterHelper.PrintData(Convert.ToChar(0x1b) + "J" + Convert.ToChar(5));
                    RawPrinterHelper.PrintData(Convert.ToChar(0x1d) + "V" + Convert.ToChar(0x42) + Convert.ToChar(0));
					}
					catch ( Exception )
					{
						// Ending the page and job here closes the document and clears the static
						// printer handle before the exception reaches the caller.
						RawPrinterHelper.EndPage();
						RawPrinterHelper.EndJob();
						throw;
					}
					RawPrinterHelper.EndPage();
				}
				RawPrinterHelper.EndJob();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Função para imprimir o recibo do Ticket
		/// </summary>
		/// <param name="nomeProva">Nome da prov</param>
		/// <param name="numeroTicket">Número do ticket</param>
		/// <param name="numConcorrente">Número do emblema do concorrente</param>
		/// <param name="safetyboxid">Identificativo do Transponder</param>
		/// <param name="valorCaucao">Valor do caução</param>
		/// <param name="pagamento">Um array com a informação do cheque caso possua. 
		/// Se o Array tiver 2 elementos, o elemento [0] é o número do cheque e o [1] é o Banco acolhedor.</param>
		/// <returns></returns>
		public bool PrintReceipt(string logopath, string nomeProva, bool original, string numeroTicket, string numConcorrente, string safetyboxid, 
								string valorCaucao, System.Collections.ArrayList pagamento, string contacto, string data)
		{
			// Same job sequence as PrintTicket. pagamento's Count is read inside the try, so a
			// null list ends the job and rethrows.
			if(RawPrinterHelper.StartJob("printReceipt", this.deviceName))
			{
				if(RawPrinterHelper.StartPage())
				{
					try
					{
                        string line = "###############################";
                        RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(line, EpsonTMT88IV.PaperLength, true));
                        RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString("#  CYNOTRO - SISTEMA GPS #", EpsonTMT88IV.PaperLength, true));
                        RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(line, EpsonTMT88IV.PaperLength, true));
                        RawPrinterHelper.PrintData(CRLF);

                        SetPrintTextColor2(true);
                        RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(cleanupCharset(nomeProva), EpsonTMT88IV.PaperLength, true));
						SetPrintTextColor2(false);
						RawPrinterHelper.PrintData(CRLF);
						// The label is chosen by original, and the whole line goes through
						// cleanupCharset so Nº prints as a single-byte code.
						string str=cleanupCharset(string.Format("Recibo Nº:  {0} {1}",numeroTicket, (original)?"   [Original]":"[Duplicado]"));
						RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(str, EpsonTMT88IV.PaperLength,true));
						RawPrinterHelper.PrintData(CRLF);
						
						// This text is far longer than PaperLength, so GetCenteredString adds no
						// padding and the printer wraps it.
						string warranty= "De acordo com as 'PRESCRICOES ESPECIFICAS DE TODO O TERRENO' eu, representante do" +
										 "   concorrente Nº [{0}], confirmo que tenho em meu poder o sistema GPS/GSM com" +
										" a identificação [{1}]. ";
						warranty=cleanupCharset(string.Format(warranty, numConcorrente, safetyboxid));
						RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(warranty, EpsonTMT88IV.PaperLength,true));

						warranty ="Pelo qual entreguei o valor de {0} Eur sob forma de: ";
						warranty=cleanupCharset(string.Format(warranty, valorCaucao));
						RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(warranty, EpsonTMT88IV.PaperLength,true));
						RawPrinterHelper.PrintData(CRLF);

						// One element prints the cash text, and two print a cheque with [0] as its
						// number and [1] as its bank. Any other count, zero included, prints the
						// generic text; elements go through ToString, so a null element throws.
						string form=(pagamento.Count==1)?"Numerário.":
									(pagamento.Count==2)?string.Format("Cheque Nº {0} do Banco: {1} à ordem da GARTERIA.",pagamento[0].ToString(),pagamento[1].ToString()):
									"Outra forma de pagamento.";

						RawPrinterHelper.PrintData(cleanupCharset(form));RawPrinterHelper.PrintData("");
						RawPrinterHelper.PrintData(CRLF);
						RawPrinterHelper.PrintData(CRLF);
						
						warranty="O sistema acima indicado, em caso de necessidade, podera ser trocado pela CynoTro, sendo esta alteração comunicada ao Colégio de Comissários";
						RawPrinterHelper.PrintData(GetCenteredString(cleanupCharset(warranty), EpsonTMT88IV.PaperLength, true)); 
						RawPrinterHelper.PrintData(CRLF);
						
						warranty="De acordo com o regulamento comprometo-me a devolver o equipamento no final da prova";
						RawPrinterHelper.PrintData(GetCenteredString(cleanupCharset(warranty), EpsonTMT88IV.PaperLength, true)); 
						RawPrinterHelper.PrintData(CRLF);
						
						warranty="Contacto: " + contacto;
						// The contact and date lines skip cleanupCharset, so accented characters
						// in them reach the printer unmapped.
						RawPrinterHelper.PrintData(warranty); 
						RawPrinterHelper.PrintData(CRLF);
						RawPrinterHelper.PrintData(CRLF);

						warranty="Ass ___________________________________";
						RawPrinterHelper.PrintData(EpsonTMT88IV.GetCenteredString(warranty, EpsonTMT88IV.PaperLength, true)); 
						warranty="Data: " + data;
						RawPrinterHelper.PrintData(warranty); 
						RawPrinterHelper.PrintData(CRLF);
						// An underscore rule exactly PaperLength wide; being as long as the paper,
						// it gets no padding.
						RawPrinterHelper.PrintData(GetCenteredString(new string('_', EpsonTMT88IV.PaperLength), EpsonTMT88IV.PaperLength, true)); 
						warranty="O CHEQUE SO É DEVOLVIDO EM TROCA DESTE TALÃO ATÉ À AFIXAÇÃO FINAL DOS RESULTADOS DESTA PROVA";
						RawPrinterHelper.PrintData(GetCenteredString(cleanupCharset(warranty), EpsonTMT88IV.PaperLength, true)); 
						RawPrinterHelper.PrintData(GetCenteredString(new string('_', EpsonTMT88IV.PaperLength), EpsonTMT88IV.PaperLength, true)); 
						RawPrinterHelper.PrintData(CRLF);

						warranty="Os cheques que não forem levantados ficarão em posse da CynoTro até reclamação dos mesmos num prazo máximo de 60 dias";
						RawPrinterHelper.PrintData(GetCenteredString(cleanupCharset(warranty), EpsonTMT88IV.PaperLength, true)); 
						RawPrinterHelper.PrintData(GetCenteredString(new string('_', EpsonTMT88IV.PaperLength), EpsonTMT88IV.PaperLength, true)); 
						RawPrinterHelper.PrintData(GetCenteredString(" Contactos",EpsonTMT88IV.PaperLength,true));
                        RawPrinterHelper.PrintData(GetCenteredString(" www.cynotro.example ", EpsonTMT88IV.PaperLength, true));
                        RawPrinterHelper.PrintData(GetCenteredString(" 900 000 000", EpsonTMT88IV.PaperLength, true));

						RawPrinterHelper.PrintData(CRLF);
						RawPrinterHelper.PrintData(CRLF);
						RawPrinterHelper.PrintData(Convert.ToChar(0x1b) + "J" + Convert.ToChar(5));
                        RawPrinterHelper.PrintData(Convert.ToChar(0x1d) + "V" + Convert.ToChar(0x42) + Convert.ToChar(0));
					}
					catch ( Exception )
					{
						RawPrinterHelper.EndPage();
						RawPrinterHelper.EndJob();
						throw;
					}
					RawPrinterHelper.EndPage();
				}
				RawPrinterHelper.EndJob();
				return true;
			}
			return false;
		}



		/// <summary>
		/// Sends the colour on sequence when bOn is true and the off sequence otherwise.
		/// </summary>
		private static void SetPrintTextColor2(bool bOn )
		{
			RawPrinterHelper.PrintData(Traduz_ASCII((bOn)
							? EpsonTMT88IV.red_on_code
							: EpsonTMT88IV.red_off_code));
		}
		/// <summary>
		/// Sets barcode parameters with GS h, w, H and f, then prints the barcode with GS k. The
		/// data is framed by asterisks and ended by a zero character, followed by the same feed and
		/// cut as the print methods.
		/// </summary>
		private static void PrintBarCode( string barcode)
		{
			RawPrinterHelper.PrintData (System.Convert.ToChar (0x1d) +"h"+System.Convert.ToChar (40));
			RawPrinterHelper.PrintData (System.Convert.ToChar (0x1d) + "w" + System.Convert.ToChar (3));
			RawPrinterHelper.PrintData (System.Convert.ToChar (0x1d) + "H" + System.Convert.ToChar (2));
			RawPrinterHelper.PrintData (System.Convert.ToChar (0x1d) + "f" + System.Convert.ToChar (1));
			RawPrinterHelper.PrintData (System.Convert.ToChar (0x1d) + "k" + System.Convert.ToChar (4) + "*" + barcode +"*" + System.Convert.ToChar (0));
			RawPrinterHelper.PrintData (System.Convert.ToChar (0x1b) + "J" + System.Convert.ToChar (5));
            RawPrinterHelper.PrintData(System.Convert.ToChar(0x1d) + "V" + Convert.ToChar(0x42) + System.Convert.ToChar(0));
		}

		/// <summary>
		/// Padding is (paperLength - length) / 2 with integer division, so 39 and a 10-character
		/// string give 14 spaces; strings at least as long as the paper get none. There is no right
		/// padding, and null throws ArgumentNullException.
		/// </summary>
		private static string GetCenteredString( string str, int paperLength, bool bAppendCRLF )
		{
			if ( str == null )
				throw new ArgumentNullException("str");

			int blankChars = paperLength < str.Length ? 0 : Math.Abs( paperLength - str.Length ) / 2;
			StringBuilder strBuf = new StringBuilder();
			if (blankChars>0)
				strBuf.Append(new string(' ', blankChars));
			strBuf.Append(str);

			if ( bAppendCRLF )
			{
				strBuf.Append ( CRLF );
			}

			return strBuf.ToString();
		}

		/// <summary>
		/// Reads the string in groups of three decimal digits and turns each group into the
		/// character with that code, so "039034" yields characters 39 and 34. A trailing group
		/// shorter than three digits is parsed as it is, and non-digit text makes int.Parse throw a
		/// FormatException.
		/// </summary>
		public static string Traduz_ASCII( string ascii)
		{
            StringBuilder str = new StringBuilder();
            int chars = 3;
            for (int i = 0; i < ascii.Length; i += 3 )
            {
                chars = ((ascii.Length - i)>3)?3:(ascii.Length - i);
                str.Append(Convert.ToChar(int.Parse(ascii.Substring(i, chars))));
            }

            return str.ToString();
        }
    }
}
