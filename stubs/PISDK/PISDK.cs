// Sustituto del PI SDK y del servidor PI, para ejecutar el programa sin ellos: cada servidor NOMBRE sirve el archivo NOMBRE.csv.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PISDK
{
    public enum BoundaryTypeConstants { btInterp }
    public enum FilteredViewConstants { fvShowFilteredState }

    public class PISDK
    {
        public Servidores Servers { get; } = new Servidores();
    }
    public class Servidores
    {
        public Server this[string nombre] => new Server(nombre);
    }
    public class Server
    {
        private string nombre;
        public Dictionary<string, PIPoint> PIPoints = new Dictionary<string, PIPoint>();

        public Server(string nombre)
        {
            this.nombre = nombre;
        }

        public void Open(string conexion)
        {
            // === LEER ARCHIVO: tag,yyyy-MM-dd HH:mm:ss,valor ===
            foreach (string linea in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, nombre + ".csv")))
            {
                string[] campos = linea.Split(',');
                if (campos.Length < 3)
                    continue;

                object valor;
                double numero;
                if (campos[2] == "") valor = DBNull.Value; // valor malo
                else if (double.TryParse(campos[2], NumberStyles.Float, CultureInfo.InvariantCulture, out numero)) valor = numero;
                else valor = campos[2]; // estado digital

                if (!PIPoints.ContainsKey(campos[0]))
                    PIPoints[campos[0]] = new PIPoint();

                PIPoints[campos[0]].Data.eventos.Add(new PIValue(DateTime.ParseExact(campos[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), valor));
            }

            foreach (var punto in PIPoints.Values)
                punto.Data.eventos.Sort((a, b) => a.TimeStamp.LocalDate.CompareTo(b.TimeStamp.LocalDate));
        }

        public void Close()
        {
            PIPoints.Clear();
        }
    }
    public class PIPoint
    {
        public DatosPunto Data = new DatosPunto();
    }
    public class DatosPunto
    {
        public List<PIValue> eventos = new List<PIValue>();

        /// <summary>
        /// This stub ignores the boundary type, filter expression, filtered view and async
        /// arguments: it always interpolates at both ends and returns every stored event strictly
        /// between them, whereas the real PI SDK applies the filter expression. It also reads start
        /// and end only with DateTime.Parse, so relative PI time expressions that the real SDK
        /// accepts, such as "*", fail here.
        /// </summary>
        public PIValues RecordedValues(string inicio, string fin, BoundaryTypeConstants limites, string filtro, FilteredViewConstants vista, object estadoAsincrono)
        {
            DateTime tInicio = DateTime.Parse(inicio, CultureInfo.InvariantCulture);
            DateTime tFin = DateTime.Parse(fin, CultureInfo.InvariantCulture);
            var valores = new PIValues();

            AgregarLimite(valores, tInicio);
            foreach (var evento in eventos)
            {
                if (evento.TimeStamp.LocalDate > tInicio && evento.TimeStamp.LocalDate < tFin)
                    valores.Add(evento);
            }
            AgregarLimite(valores, tFin);

            return valores;
        }

        // Valor interpolado en el instante dado (btInterp)
        private void AgregarLimite(PIValues valores, DateTime instante)
        {
            PIValue anterior = null;
            PIValue siguiente = null;

            foreach (var evento in eventos)
            {
                if (evento.TimeStamp.LocalDate == instante)
                {
                    valores.Add(evento);
                    return;
                }
                if (evento.TimeStamp.LocalDate < instante) anterior = evento;
                else if (siguiente == null) siguiente = evento;
            }

            if (anterior == null || siguiente == null)
                return;

            object valor = anterior.Value;
            if (anterior.Value is double && siguiente.Value is double)
            {
                double a = (double)anterior.Value;
                double b = (double)siguiente.Value;
                double fraccion = (instante - anterior.TimeStamp.LocalDate).TotalSeconds / (siguiente.TimeStamp.LocalDate - anterior.TimeStamp.LocalDate).TotalSeconds;
                valor = a + (b - a) * fraccion;
            }
            valores.Add(new PIValue(instante, valor));
        }
    }
    public class PIValues : List<PIValue>
    {
    }
    public class PIValue
    {
        public object Value;
        public MarcaTiempo TimeStamp;

        public PIValue(DateTime fecha, object valor)
        {
            TimeStamp = new MarcaTiempo { LocalDate = fecha };
            Value = valor;
        }
    }
    public class MarcaTiempo
    {
        public DateTime LocalDate;
    }
}
