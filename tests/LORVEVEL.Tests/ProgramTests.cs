/*
 * Tests run the LORVEVEL program's entry point in-process, each time in a fresh temporary
 * directory holding the given tags.json. They then compare the resultados.json it leaves there
 * with the expected text, or expect no such file. Ejecutar switches the process-wide current
 * directory for the run and restores it afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace PI_EvvoBex.Tests
{
    public class ProgramTests
    {
        // Ejecuta el programa en un directorio nuevo con el tags.json dado; devuelve resultados.json o null
        static string Ejecutar(string tags, params string[] args)
        {
            // A new random folder means no resultados.json from an earlier run can be present, so
            // a null result shows that this run wrote nothing.
            string directorio = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directorio);
            File.WriteAllText(Path.Combine(directorio, "tags.json"), tags);

            string anterior = Directory.GetCurrentDirectory();
            // The program runs inside the test process, so it finds tags.json and writes its
            // output through the current directory; the finally block restores it even when the
            // program throws.
            Directory.SetCurrentDirectory(directorio);
            try
            {
                // The args array is wrapped in an object[] so that Invoke passes it as Main's
                // single string[] parameter rather than spreading its items as separate arguments.
                Assembly.Load("LORVEVEL").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Directory.SetCurrentDirectory(anterior);
            }

            string ruta = Path.Combine(directorio, "resultados.json");
            return File.Exists(ruta) ? File.ReadAllText(ruta) : null;
        }

        [Fact]
        public void EscribeLosValoresDeCadaVentana()
        {
            string resultado = Ejecutar("[{\"tag\": \"TI-101\", \"limiteInferior\": 0}, {\"limiteSuperior\": 5}]", "2026-01-01 00:00", "2026-01-01 01:00");

            Assert.Equal(string.Join(Environment.NewLine,
                "[",
                "  {\"tag\": \"TI-101\", \"timestamp\": \"2026-01-01 00:00:00\", \"value\": 10},",
                "  {\"tag\": \"TI-101\", \"timestamp\": \"2026-01-01 00:20:00\", \"value\": 20},",
                "  {\"tag\": \"TI-101\", \"timestamp\": \"2026-01-01 00:30:00\", \"value\": 30},",
                "  {\"tag\": \"TI-101\", \"timestamp\": \"2026-01-01 00:40:00\", \"value\": 40},",
                "  {\"tag\": \"TI-101\", \"timestamp\": \"2026-01-01 01:00:00\", \"value\": 60}",
                "]",
                ""), resultado);
        }

        /// <summary>
        /// The cases cover a missing end date, an end argument that is not a date, and a tags entry
        /// with limits but no "tag" field.
        /// </summary>
        [Theory]
        [InlineData("[{\"tag\": \"TI-101\"}]", "2026-01-01 00:00")]
        [InlineData("[{\"tag\": \"TI-101\"}]", "2026-01-01 00:00", "no es fecha")]
        [InlineData("[{\"limiteInferior\": 0}]", "2026-01-01 00:00", "2026-01-01 01:00")]
        public void NoEscribeNadaSinParametrosOTagsValidos(string tags, params string[] args)
        {
            Assert.Null(Ejecutar(tags, args));
        }
    }
}
