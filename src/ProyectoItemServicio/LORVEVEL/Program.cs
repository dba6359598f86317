/*
 * Reads tag names from tags.json, pulls each tag's recorded values from a PI server in 30-minute
 * windows between two dates given as arguments, and writes every numeric value to resultados.json.
 * Main checks the arguments, calls LeerTagsDesdeJson, and opens the server. It then loops over
 * tags and windows, closes the server, and hands the collected list to GuardarResultadosComoJson.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PISDK;
using System.IO;
using System.Text.RegularExpressions;

namespace PI_EvvoBex
{
    /// <summary>
    /// One entry parsed from tags.json; entries with no tag name are dropped while reading.
    /// </summary>
    class TagLimit
    {
        public string tag;
        public double limiteInferior;
        public double limiteSuperior;
    }
    /// <summary>
    /// One recorded value whose timestamp is already formatted as text, ready to be written out.
    /// </summary>
    class TagResult
    {
        public string tag;
        public string timestamp;
        public double value;
    }
    class Program
    {
        static void Main(string[] args)
        {
            // === 1. Recepción y evaluación de parámetros de entrada ===
            DateTime fechaInicio;
            DateTime fechaFin;

            // Ends silently with no output file if fewer than two arguments are given or either
            // one fails to parse as a date.
            if (args.Length < 2 || !DateTime.TryParse(args[0], out fechaInicio) || !DateTime.TryParse(args[1], out fechaFin))
            {
                return;
            }

            // Keeps the original start so that each tag can reset fechaInicio, which the inner
            // loop advances.
            DateTime fechaIteracion = fechaInicio;

            // === LEER tags.json ===
            var tagsList = LeerTagsDesdeJson("tags.json");
            // An empty list ends the run before any server connection is made.
            if (tagsList == null || tagsList.Count == 0)
            {
                return;
            }

            // === INICIO CONEXIÓN CON PI ===
            PISDK.PISDK sdk = new PISDK.PISDK();
            var resultados = new List<TagResult>();

            PISDK.Server myServer = sdk.Servers["GMOHIS"];

            myServer.Open("");

            // === BUCLE POR CADA TAG ===
            foreach (var tag in tagsList)
            {
                fechaInicio = fechaIteracion;

                string tagName = tag.tag;
                PIPoint myPoint = myServer.PIPoints[tagName];

                // Splits the range into 30-minute windows; for example, 08:00 to 09:10 gives
                // 08:00–08:30, 08:30–09:00 and 09:00–09:30, so the last window can reach past
                // fechaFin.
                while (fechaInicio < fechaFin)
                {
                    string tInicio = fechaInicio.ToString("yyyy-MM-dd HH:mm");
                    DateTime nextTime = fechaInicio.AddMinutes(30);
                    string tFinal = nextTime.ToString("yyyy-MM-dd HH:mm");

                    PIValues myVals = myPoint.Data.RecordedValues(
                        tInicio,
                        tFinal,
                        BoundaryTypeConstants.btInterp,
                        "",
                        FilteredViewConstants.fvShowFilteredState,
                        null
                    );

                    foreach (PIValue myVal in myVals)
                    {
                        // Skips entries that carry no data.
                        if (myVal.Value is DBNull)
                            continue;

                        // El valor en el límite con la ventana siguiente se toma solo de ésta
                        if (nextTime < fechaFin && myVal.TimeStamp.LocalDate.ToString("yyyy-MM-dd HH:mm") == tFinal)
                            continue;

                        double valor;
                        // Values whose text does not parse as a double are dropped without notice.
                        if (double.TryParse(myVal.Value.ToString(), out valor))
                        {
                            resultados.Add(new TagResult
                            {
                                tag = tag.tag,
                                timestamp = myVal.TimeStamp.LocalDate.ToString("yyyy-MM-dd HH:mm:ss"),
                                value = valor
                            });
                        }
                    }
                    fechaInicio = nextTime;
                }
            }

            myServer.Close();
            // Writes the file even when no values were collected, giving an empty array.
            GuardarResultadosComoJson(resultados, "resultados.json");
        }

        /// <summary>
        /// Finds each brace-delimited block with no nested braces. Inside a block it matches "key":
        /// value pairs whose value is either a quoted string or digits with an optional decimal
        /// part.
        /// </summary>
        static List<TagLimit> LeerTagsDesdeJson(string ruta)
        {
            string contenido = File.ReadAllText(ruta);
            var lista = new List<TagLimit>();

            // Expresión para cada objeto dentro de la lista: {...}
            Regex regexObjetos = new Regex(@"\{[^\}]*\}");
            MatchCollection objetos = regexObjetos.Matches(contenido);

            foreach (Match obj in objetos)
            {
                string texto = obj.Value;

                // Expresión para extraer pares "clave": "valor" o "clave": número
                Regex regexClaves = new Regex(@"""(.*?)""\s*:\s*("".*?""|\d+(\.\d+)?)");
                MatchCollection claves = regexClaves.Matches(texto);

                TagLimit tagLimit = new TagLimit();

                foreach (Match clave in claves)
                {
                    string nombre = clave.Groups[1].Value;
                    // Removes the quotes from string values; numeric values pass through
                    // unchanged.
                    string valor = clave.Groups[2].Value.Trim('"');

                    // Other keys are ignored. A limit that fails to parse is left at 0 by
                    // TryParse.
                    if (nombre == "tag") tagLimit.tag = valor;
                    else if (nombre == "limiteInferior") double.TryParse(valor, out tagLimit.limiteInferior);
                    else if (nombre == "limiteSuperior") double.TryParse(valor, out tagLimit.limiteSuperior);
                }

                // Blocks without a tag key are skipped, so only named entries reach Main.
                if (!string.IsNullOrEmpty(tagLimit.tag))
                {
                    lista.Add(tagLimit);
                }
            }

            return lista;
        }

        static void GuardarResultadosComoJson(List<TagResult> resultados, string ruta)
        {
            using (StreamWriter writer = new StreamWriter(ruta))
            {
                writer.WriteLine("[");

                for (int i = 0; i < resultados.Count; i++)
                {
                    var r = resultados[i];

                    writer.Write("  {");
                    writer.Write("\"tag\": \"" + r.tag + "\", ");
                    writer.Write("\"timestamp\": \"" + r.timestamp + "\", ");
                    // Uses the invariant culture so the decimal separator is always a dot,
                    // whatever the machine's locale.
                    writer.Write("\"value\": " + r.value.ToString(CultureInfo.InvariantCulture));
                    writer.Write("}");

                    if (i < resultados.Count - 1)
                        writer.WriteLine(","); // Coma después de cada objeto excepto el último
                    else
                        writer.WriteLine();    // Sin coma en el último
                }

                writer.WriteLine("]");
            }
        }
    }
}
