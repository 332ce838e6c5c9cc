/*
 * Stores a named file path linked to one event through id_esdeveniment; EventoBD's SelectDocument
 * returns only the first match.
 */
namespace Pelvino.BD
{
    public class documents
    {
        public int id { get; set; }
        public string nom { get; set; }
        public string ruta { get; set; }
        public int id_esdeveniment { get; set; }
    
        public virtual esdeveniments esdeveniments { get; set; }
    }
}
