/*
 * Entity for the socis table, which assistir's foreign key references.
 */
namespace Pelvino.BD
{
    public class socis
    {
        public int id { get; set; }
        public string nom { get; set; }
    }
}
