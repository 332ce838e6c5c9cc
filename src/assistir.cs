/*
 * Records one member's attendance at one event, with the number of people coming and the score
 * given.
 */
namespace Pelvino.BD
{
    public class assistir
    {
        public int id_soci { get; set; }
        public int id_esdeveniment { get; set; }
        public int quantitat_persones { get; set; }
        public int valoracio { get; set; }
    
        /// <summary>
        /// Navigation properties to the related member and event rows, matched through the two id
        /// fields above.
        /// </summary>
        public virtual socis socis { get; set; }
        public virtual esdeveniments esdeveniments { get; set; }
    }
}
