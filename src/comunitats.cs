/*
 * Entity for the comunitats table: a community's id and name.
 */
namespace Pelvino.BD
{
    public class comunitats
    {
        public int id { get; set; }
        public string nom { get; set; }
    }
}
