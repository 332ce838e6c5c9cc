/*
 * Entity for one row of the esdeveniments table, given to and returned by EventoBD. The model
 * requires titol. Counts, price, coordinates and the attendee count are plain strings, so they are
 * stored as written ("12,5" stays "12,5"); only the date, time and deadline are typed.
 */
using System;

namespace Pelvino.BD
{
    public class esdeveniments
    {
        public int id { get; set; }
        public string titol { get; set; }
        public string descripcio { get; set; }
        public DateTime data { get; set; }
        public TimeSpan hora { get; set; }
        public string adreca { get; set; }
        public int id_comunitat { get; set; }
        public string latitud { get; set; }
        public string longitud { get; set; }
        public string quantitat_max { get; set; }
        public string quantitat_mínima { get; set; }
        public string preu { get; set; }
        public string pagament { get; set; }
        public DateTime data_max { get; set; }
        public string cont_assitents { get; set; }
        public string meet { get; set; }
        public string imatge { get; set; }
    }
}
