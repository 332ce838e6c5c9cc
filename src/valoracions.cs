/*
 * One soci's rating of one event; both ids together form the key.
 */
namespace Pelvino.BD
{
    public class valoracions
    {
        public int id_soci { get; set; }
        public int id_esdeveniment { get; set; }
        public int valoracio { get; set; }
    }
}
