/*
 * Shared helpers for the service: a busy-wait delay, lookup of settings in an XML file kept under
 * the common application data folder, connection-string builders, lenient conversions that fall
 * back to zero or a default date, and two rounding routines. ReadConfigura is the entry point for
 * configuration, and the service host reads its host name and port through it at start. The
 * conversion helpers swallow parse errors, so callers get 0 or DateTime's default value instead of
 * an exception.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Xml;

namespace VerbaPadWinSrv
{
    public static class MainMod
    {
        /// <summary>
        /// Spins in a tight loop, re-reading the clock until at least the given milliseconds have
        /// passed, so the thread stays busy for the whole wait; zero or a negative value returns
        /// after the first check.
        /// </summary>
        public static void  Espera(double milisecs)
        {
            DateTime dataini;
            TimeSpan diftime;
            double dif;

            dataini = System.DateTime.Now;
            while (true)
            {
                diftime = DateTime.Now - dataini;
                dif = diftime.TotalMilliseconds;
                if (dif >= milisecs)
                {
                    break;
                }
            }

        }


        public static string GetServerBasePath()
        {
            string result = "";
            result = ReadConfigura("filepath");

            return result;
        }


        /// <summary>
        /// Returns the text of the first element whose name matches nodename case-insensitively, or
        /// "" when the file, folder or element is missing, because every exception is caught.
        /// </summary>
        public static string ReadConfigura(string nodename)
        {
            nodename = nodename.ToLower();

            string result = "";

            // Folder lookups and creation are wrapped in a try; if they fail, diraux stays null,
            // the file path below throws, and that is caught too, so the result is "".
            DirectoryInfo dirbase = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            DirectoryInfo diraux = null;
            DirectoryInfo dirverba = null;

            try {

                var ds = dirbase.GetDirectories();
                foreach (DirectoryInfo di in ds)
                {
                    // Matching is case-insensitive here, and the folder is created if no match is
                    // found, so later runs reuse it.
                    if (di.Name.ToLower() == "jalridor")
                    {
                        dirverba = di;
                    }
                }

                if (dirverba == null)
                {
                    dirverba = dirbase.CreateSubdirectory("Jalridor");
                }

                ds = dirverba.GetDirectories();
                foreach (DirectoryInfo di in ds)
                {
                    if (di.Name.ToLower() == "VerbaPadService")
                    {
                        diraux = di;
                    }
                }

                if (diraux == null)
                {
                    diraux = dirverba.CreateSubdirectory("VerbaPadService");
                }
            }
            catch
            {

            }

            XmlTextReader reader = null;
            try
            {

                reader = new XmlTextReader(String.Format(@"{0}\VerbaPadServiceConfig.xml", diraux.FullName));
                // A null resolver stops the reader from fetching external resources such as DTDs
                // referenced by the file.
                reader.XmlResolver = null;
                string elementname = "";
                string textvalue = "";
                bool hasname = false;
                bool hasvalue = false;

                // Tracks the most recent element name and text; a text node seen while the current
                // element name equals nodename gives the result, so for
                // <settings><hostname>srv</hostname></settings> with "HostName" the value is
                // "srv".
                while (reader.Read())
                {
                    try
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                hasname = true;
                                elementname = reader.Name.ToLower();

                                break;
                            case XmlNodeType.Text:
                                hasvalue = true;
                                textvalue = reader.Value;

                                break;

                        }

                        if (elementname == nodename)
                        {
                            if (hasvalue)
                            {
                                result = textvalue;
                                // This break leaves the while loop, not the switch, so the first
                                // match wins and later duplicates are ignored.
                                break; //sai do laço
                            }

                        }
                    }
                    catch (Exception er)
                    {

                    }

                    // Once a name and a text have both been seen, they are cleared so a later
                    // element's text is not paired with an earlier element's name.
                    if (hasname && hasvalue)
                    {
                        //limpa variaveis pra uma proxima passada...
                        hasname = false;
                        hasvalue = false;
                        elementname = "";
                        textvalue = "";
                    }


                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            return result;
        }

        internal static string ConnStrDB()
        {
            return string.Format(@"Data Source=c:\temp\Teste.db3;");
        }

        /// <summary>
        /// The file name is inserted as given, with no quoting, into a SQLite-style "Data Source="
        /// string.
        /// </summary>
        internal static string ConnStrDB(string filename)
        {
            return string.Format(@"Data Source={0};", filename);
        }

        internal static string ConnStrDBConfig()
        {
            return string.Empty;
        }

        /// <summary>
        /// Builds a SQL Server-style connection string with a 5-second connect timeout; values are
        /// inserted verbatim.
        /// </summary>
        internal static string ConnStrManual(string server, string dbname, string login, string password)
        {
            string strconn = string.Format(@"Data Source={0};Initial Catalog={1};User ID={2};" +
                "password={3};Connect Timeout=5", server, dbname, login, password);
            return strconn;
        }

        /// <summary>
        /// Parses with the current culture; null input throws on ToString and bad text fails to
        /// parse, and both are caught and give 0.
        /// </summary>
        internal static double drdouble(object value)
        {
            double result = 0.00;
            try
            {
                result = Double.Parse(value.ToString());
            }
            catch (Exception e)
            {
                result = 0.00;
            }

            return result;
        }

        /// <summary>
        /// Same fallback as drdouble: "3.7", "" or null all give 0 because int.Parse rejects them.
        /// </summary>
        internal static int drint(object value)
        {
            int result = 0;

            try
            {
                result = int.Parse(value.ToString());
            }
            catch (Exception e)
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Reads a four-digit year, then two-digit month and day at offsets 5 and 8, skipping one
        /// separator character each; a short string throws from Substring, and an unparsable part
        /// becomes 0 and then fails in the DateTime constructor.
        /// </summary>
        internal static DateTime AMD2DateTime(string DataAMD)
        {
            int ano = drint(DataAMD.Substring(0, 4));
            int mes = drint(DataAMD.Substring(5, 2));
            int dia = drint(DataAMD.Substring(8, 2));

            DateTime data = new DateTime(ano, mes, dia);
            return data;
        }

        /// <summary>
        /// On a parse failure or null, the default DateTime (year 1) is returned.
        /// </summary>
        internal static DateTime drDateTime(object value)
        {
            DateTime data = new DateTime();

            try
            {
                data = DateTime.Parse(value.ToString());
            }
            catch
            {
            }

            return data;

        }

        /// <summary>
        /// Joins date and time with a space before parsing, with the same default on failure.
        /// </summary>
        internal static DateTime drDateTime(string data, string hora)
        {
            string datahora = string.Format("{0} {1}", data, hora);

            DateTime result = new DateTime();

            try
            {
                result = DateTime.Parse(datahora);
            }
            catch
            {
            }

            return result;

        }

        //arredonda com AwayFromZero
        internal static double ArredondaVal(double valor, int decimais)
        {
            // Only an exact fractional part of 0.5 gets a tiny nudge away from zero before
            // rounding, e.g. 2.5 becomes 2.500000000001 and then rounds to 3, while -2.5 becomes
            // -2.500000000001 and then -3.
            double valr;
            double intpart;
            double decpart;
            
            valr = Math.Floor(valor);

            decpart = valor - valr;
            if (decpart == 0.5){ 
                valor = valor + Math.Sign(valor) * 0.000000000001;
            }

            intpart = Math.Round(valor, decimais, MidpointRounding.AwayFromZero);

            return intpart;

        }
        /// <summary>
        /// String-based rounding; Tipo selects the mode, where 1 rounds up on a trailing 5, 2
        /// truncates, 3 rounds up when any dropped digit is non-zero, 4 returns the value
        /// unchanged, and any other value truncates.
        /// </summary>
        internal static double ArredondaVal(Double curVal, Object CasasDec, Object Tipo) {

            string intpart = "";
            string decpart = "";
            int numcdec;
            Double novodbl = 0;
            Double novodbl1 = 0;

            string intstr = "";
            string saux = "";

            int CasasDec1 = drint(CasasDec);
            int Tipo1 = drint(Tipo);


            if (Tipo1 == 4) { 
                return curVal;
            }

            intstr = System.Convert.ToString(Math.Floor(curVal)).Trim();
            saux = System.Convert.ToString(curVal).Trim();


            // The digit count after the separator is the difference in text lengths; a whole
            // number gives -1, which clamps CasasDec1 to -1 and returns the value unchanged below.
            numcdec = saux.Length - intstr.Length - 1; //verifica se tem decimais

            if (CasasDec1 > numcdec) CasasDec1 = numcdec;

            if (numcdec == CasasDec1) {
                return curVal; // se a quantidade de decimais for igual o arredondamento nao deve ser realizad.
            }

            // For 3.75 the fraction prints as "0.75", so decpart is "75"; with one place, novodbl
            // is 7 (the kept digits) and novodbl1 is 5 (the dropped digits).
            intpart = System.Convert.ToString(curVal - Math.Floor(curVal)).Trim(); //separa a parte decimal
            decpart = intpart.Substring(2, numcdec); //separa os decimais

            novodbl = System.Convert.ToDouble("0" + decpart.Substring(0, CasasDec1));
            novodbl1 = System.Convert.ToDouble(decpart.Substring(CasasDec1, numcdec - CasasDec1));

            intpart = intstr;

            if (CasasDec1 > 0)
            {


                // With 3.75 and one place, decpart ends in 5, so 3.7501 is rounded to 3.8.
                if (Tipo1 == 1) // para cima
                {
                    if (decpart.EndsWith("5"))
                    {
                        curVal = curVal + 0.0001;
                    }
                    return Math.Round(curVal, CasasDec1);

                }
                else if (Tipo1 == 2) // para baixo
                {
                    // Truncates: 3.75 with one place becomes "3.7", which is then parsed with the
                    // invariant culture.
                    saux = String.Format("{0}.{1}", intpart, novodbl.ToString().Trim().PadLeft(CasasDec1, '0'));
                    return Convert.ToDouble(saux, CultureInfo.InvariantCulture);
                }
                else if (Tipo1 == 3) //mid
                {


                    // With 3.75, 7 becomes 8, giving 3.8; with 3.95, 9 becomes 10, whose last
                    // digit is 0, so the integer part is carried to give 4.
                    if (novodbl1 > 0)
                    {
                        novodbl = novodbl + 1;
                        if (Convert.ToDouble(Right_String(novodbl.ToString().PadLeft(CasasDec1, '0'), CasasDec1)) == 0)
                        {
                            novodbl = 0;
                            saux = String.Format("{0}.{1}", (Convert.ToDouble(intpart) + 1), novodbl);
                            return Convert.ToDouble(saux, CultureInfo.InvariantCulture);
                        }
                    }

                    saux = String.Format("{0}.{1}", Convert.ToDouble(intpart), novodbl.ToString().PadLeft(CasasDec1, '0'));
                    return Convert.ToDouble(saux, CultureInfo.InvariantCulture);
                }
                else //Normal
                {

                    // Default mode truncates like mode 2, so 3.75 with one place gives 3.7.
                    saux = String.Format("{0}.{1}", Convert.ToDouble(intpart), novodbl.ToString().PadLeft(CasasDec1, '0'));
                    return Convert.ToDouble(saux, CultureInfo.InvariantCulture);
                }

            }
            else
            {


                // With zero places, only a single dropped digit of exactly "5" gets the upward
                // nudge before rounding.
                if (Tipo1 == 1) // para cima
                {
                    if (decpart == "5")
                    {
                        curVal = curVal + 0.01;
                    }
                    return Math.Round(curVal, CasasDec1);

                }
                else if (Tipo1 == 2) // para baixo
                {
                    saux = String.Format("{0}.{1}", intpart, decpart.Substring(0, CasasDec1));
                    return Convert.ToDouble(saux, CultureInfo.InvariantCulture);
                }
                else if (Tipo1 == 3) //mid
                {

                    if (novodbl1 > 0)
                    {
                        saux = String.Format("{0}.{1}", intpart, novodbl);
                        return Convert.ToDouble(saux + "1", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        saux = String.Format("{0}.{1}", intpart, novodbl);
                        return Convert.ToDouble(saux, CultureInfo.InvariantCulture);
                    }
                }
                else //Normal
                {

                    // With zero places novodbl is 0, so 3.75 yields "3.0", which parses to 3.
                    saux = String.Format("{0}.{1}", intpart, novodbl);
                    return Convert.ToDouble(saux, CultureInfo.InvariantCulture);
                }
            }

        }



        /// <summary>
        /// Returns the last comp characters; throws if comp exceeds the string length.
        /// </summary>
        private static string Right_String(string str, int comp)
        {
            string result = "";
            result = str.Substring(str.Length - comp);
            return result;
        }


    }
}
