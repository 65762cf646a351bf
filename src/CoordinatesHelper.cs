/*
 * Converts a decimal-degree coordinate into a degrees, minutes and seconds string for the ticket
 * printer. It can produce a hemisphere letter with separators, or a packed, zero-padded NMEA-style
 * digit string. DecimalPosToDegrees does the split and rounding, calls AddZeros for NMEA padding,
 * and takes the aligned-form separators from EpsonTMT88IV.Traduz_ASCII.
 */
using System;

namespace PrinterSupport
{
    public class CoordinatesHelper
    {
        public enum enumLongLat
        {
            Latitude = 1,
            Longitude = 2
        }
        public enum enumReturnformat
        {
            WithSigns = 0,
            NMEA
        }

        /// <summary>
        /// The sign is dropped for the arithmetic and kept only as the hemisphere letter. Example:
        /// -8.5125 as Longitude gives 8 degrees, 0.5125*60 = 30.75 minutes, then 0.75*60 = 45
        /// seconds after rounding, with letter W; NMEA output is "008" + "30" + "45". A Type
        /// outside the enum leaves the letter empty, and an unknown Outputformat returns an empty
        /// string.
        /// </summary>
        public string DecimalPosToDegrees(double Decimalpos, enumLongLat Type, enumReturnformat Outputformat,
                                            int SecondResolution, bool aligned)
        {
            Int32 nDegree = 0;
            double nMinutes = 0;
            double nseconds = 0;
            string tsign = "";
            double tempdegree = Decimalpos;

            if (tempdegree < 0) tempdegree = Decimalpos * -1;
            nDegree = (int)Math.Floor(tempdegree);                      //Minutos e segundos
            nMinutes = (tempdegree - nDegree) * 60;                     //Passa para minutos. Minutos decimais
            nseconds = (nMinutes - Math.Floor(nMinutes)) * 60;          //Passa segundos para float.
            nMinutes = Math.Floor(nMinutes);                            //Minutos, Inteiro
            // Rounding can give 60 seconds, e.g. 59.9996 rounds to 60.000 at three places, so they
            // carry into minutes and 60 minutes into degrees.
            nseconds = Math.Round(nseconds, SecondResolution);             //Resolução dos segundos.
            if (nseconds >= 60) { nseconds -= 60; nMinutes++; }
            if (nMinutes >= 60) { nMinutes -= 60; nDegree++; }

            //Obtém o sinal da coordenada.
            if (Type == enumLongLat.Latitude)
            {
                if (Decimalpos < 0) tsign = "S"; else tsign = "N";
            }
            else if (Type == enumLongLat.Longitude)
            {
                if (Decimalpos < 0) tsign = "W"; else tsign = "E";
            }

            //Preenche os campos de retorno
            if (Outputformat == enumReturnformat.NMEA)
            {
                // The NMEA form carries no hemisphere letter, so the sign is lost in this output.
                return AddZeros(nDegree, 3) + AddZeros(nMinutes, 2) + AddZeros(nseconds, 2);
            }
            else if (Outputformat == enumReturnformat.WithSigns)
            {
                string ndegree_str, nminutes_str, nseconds_str;
                if (!aligned)
                    return tsign + " " + nDegree + (char)248 + nMinutes + (char)39 + nseconds + (char)34;
                else
                {
                    // Pads each field to width three by its integer part, so 5.123 seconds becomes
                    // two spaces then 5.123; values of 100 or more get no padding.
                    ndegree_str = (nDegree < 10 && nDegree >= 0) ? "  " + nDegree : (nDegree < 100 && nDegree >= 10) ? " " + nDegree : nDegree + "";
                    nminutes_str = (nMinutes < 10 && nMinutes >= 0) ? "  " + nMinutes : (nMinutes < 100 && nMinutes >= 10) ? " " + nMinutes : nMinutes + "";
                    nseconds_str = (nseconds < 10 && nseconds >= 0) ? "  " + nseconds : (nseconds < 100 && nseconds >= 10) ? " " + nseconds : nseconds + "";

                    return tsign + " " + ndegree_str + EpsonTMT88IV.Traduz_ASCII("248") + nminutes_str + EpsonTMT88IV.Traduz_ASCII("039") + nseconds_str + EpsonTMT88IV.Traduz_ASCII("034");
                }
            }
            return "";
        }
       
        /// <summary>
        /// Left-pads with zeros until the integer part has Zeros digits and keeps any fraction:
        /// AddZeros(5.25, 2) gives "05.25", while 123 with 2 is returned unchanged. ToString uses
        /// the current culture's decimal separator.
        /// </summary>
        public string AddZeros(Double Value, int Zeros)
        {
            if (Math.Floor(Value).ToString().Length < Zeros)
            {
                return new string('0', Zeros - Math.Floor(Value).ToString().Length) + Value.ToString();
            }
            else
                return Value.ToString();
        }

    }
}
