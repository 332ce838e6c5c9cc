/*
 * Demonstrates EventoBD end to end: inserts two events and prints them all, finds the first by its
 * title to attach a document and a rating and to reload it, lists the communities, then deletes
 * the second event and prints how many remain.
 */
using System;
using Pelvino.BD;

namespace Pelvino.Exemple
{
    //Programa d'exemple: fa servir EventoBD com ho faria el programa de la comunitat
    class Program
    {
        static void Main()
        {
            //Alguns esdeveniments nous
            EventoBD.Insert("Calçotada", "Dinar de germanor", new DateTime(2027, 2, 14), new TimeSpan(13, 30, 0), "Plaça Major", 1, "41.38", "2.17", "80", "10", "15", "Efectiu", new DateTime(2027, 2, 10), "0", "", "calcots.png");
            EventoBD.Insert("Castanyada", "Castanyes i panellets", new DateTime(2027, 10, 31), new TimeSpan(18, 0, 0), "Casal", 2, "41.98", "2.82", "50", "5", "3", "Bizum", new DateTime(2027, 10, 29), "0", "", "");

            foreach (esdeveniments esdeveniment in EventoBD.SelectTotsEsdeveniments())
                Console.WriteLine(esdeveniment.id + " " + esdeveniment.titol + " " + esdeveniment.data.ToString("yyyy-MM-dd") + " " + esdeveniment.hora);

            // The id found by title is reused for the reload, the document and the rating that
            // follow.
            int id = EventoBD.SelectEsdevenimentDocument("Calçotada");
            esdeveniments calcotada = EventoBD.SelectEsdeveniment(id);
            Console.WriteLine("Per id " + id + ": " + calcotada.titol + ", comunitat " + calcotada.id_comunitat);

            //Un document i una valoració
            EventoBD.InsertDocumento("Cartell", "docs/cartell.pdf", id);
            Console.WriteLine("Document: " + EventoBD.SelectDocument(id).ruta);
            // Soci 1 rates the event 5; soci and event together form the valoracions key, so this
            // pair can be stored only once.
            EventoBD.InsertValoracions(1, id, 5);
            Console.WriteLine("Valoracions: " + EventoBD.SelectValoracions(calcotada).Count);

            foreach (comunitats comunitat in EventoBD.SelectComunitats())
                Console.WriteLine("Comunitat " + comunitat.id + ": " + comunitat.nom);

            //Esborrar un esdeveniment
            int castanyada = EventoBD.SelectEsdevenimentDocument("Castanyada");
            // Delete's result is printed as is; the tests expect it to be the id of the deleted
            // event.
            Console.WriteLine("Esborrat " + EventoBD.Delete(castanyada) + "; queden " + EventoBD.SelectTotsEsdeveniments().Count);
        }
    }
}
