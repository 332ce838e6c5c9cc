/*
 * Exercises EventoBD against a live database: each test makes its own events with a Guid in the
 * title, finds their ids by that title, and checks inserts, lookups, deletes and how failures are
 * reported. The tests share one database and bdconnection.connection, so the assembly runs them
 * one at a time and each test counts only its own rows. ExecutaSql writes rows straight through
 * that connection, and AmbMissatge closes the form that a failing call opens.
 */
using System;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Pelvino.BD;
using Pelvino.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelvino.Tests
{
    //Proves contra el substitut de SQL Server, que ha d'estar engegat
    public class EventoBDTests
    {
        static readonly DateTime data = new DateTime(2027, 3, 21, 0, 0, 0);

        /// <summary>
        /// Every field but the title and community is fixed; InsereixILlistaEsdeveniments reads
        /// several back, among them the time 17:45:30 and the price "12,5", and expects them
        /// unchanged.
        /// </summary>
        static bool Inserir(string titol, int id_comunitat = 1) =>
            EventoBD.Insert(titol, "descripció", data, new TimeSpan(17, 45, 30), "Plaça", id_comunitat, "41.1", "2.2", "100", "7", "12,5", "Bizum", data.AddDays(-3), "0", "meet", "foto.png");

        /// <summary>
        /// The Guid makes the title unique, so the id looked up by title is this event's and not
        /// one left by an earlier run or another test.
        /// </summary>
        static int Nou(string prefix, int id_comunitat = 1)
        {
            string titol = prefix + Guid.NewGuid();
            Assert.True(Inserir(titol, id_comunitat));
            return EventoBD.SelectEsdevenimentDocument(titol);
        }

        //Tanca el MessageBox que la crida ha de mostrar
        static T AmbMissatge<T>(Func<T> crida)
        {
            // The helper thread polls every 50 ms for the first open form, then closes it through
            // BeginInvoke so Close runs on the form's own thread and crida can return. If no form
            // ever opens, the thread keeps polling; IsBackground lets the process end anyway.
            new Thread(() =>
            {
                while (Application.OpenForms.Count == 0) Thread.Sleep(50);
                Form form = Application.OpenForms[0];
                form.BeginInvoke(new Action(form.Close));
            }) { IsBackground = true }.Start();
            return crida();
        }

        //SQL directe per bdconnection; torna l'error del servidor, o null
        static SqlException ExecutaSql(string sql, int id, int soci = 1)
        {
            if (bdconnection.connection.State != ConnectionState.Open) bdconnection.connection.Open();
            SqlCommand command = new SqlCommand(sql, bdconnection.connection);
            command.Parameters.AddWithValue("@id", id);
            command.Parameters.AddWithValue("@soci", soci);
            // Record.Exception gives null on success, which the cast passes through; any thrown
            // exception that is not a SqlException makes the cast itself throw
            // InvalidCastException.
            return (SqlException)Record.Exception(() => command.ExecuteNonQuery());
        }

        [Fact]
        public void InsereixILlistaEsdeveniments()
        {
            // Primer goes to comunitat 2 and Segon to comunitat 1, so the comunitat 2 list below
            // must include the one and leave out the other.
            int primer = Nou("Primer ", 2), segon = Nou("Segon ", 1);
            string titol = "Modificat " + Guid.NewGuid();
            Assert.True(EventoBD.InsertModificar(titol, "d", data, TimeSpan.Zero, "a", 2, "", "", "", "", "", "", data, "", "", ""));
            int modificat = EventoBD.SelectEsdevenimentDocument(titol);

            Assert.Superset(new[] { primer, segon, modificat }.ToHashSet(), EventoBD.SelectTotsEsdeveniments().Select(e => e.id).ToHashSet());
            // A fresh Orm reads the row from the database instead of reusing an entity another
            // context may still track, so the whole round trip is checked.
            using (Orm nou = new Orm())
            {
                esdeveniments llegit = nou.esdeveniments.Single(e => e.id == primer);
                Assert.Equal(new object[] { data, new TimeSpan(17, 45, 30), data.AddDays(-3), 2, "7", "12,5", "foto.png" },
                    new object[] { llegit.data, llegit.hora, llegit.data_max, llegit.id_comunitat, llegit.quantitat_mínima, llegit.preu, llegit.imatge });
            }
            Assert.Equal(primer, EventoBD.SelectEsdeveniment(primer).id);
            Assert.Null(EventoBD.SelectEsdeveniment(-1));
            Assert.Single(EventoBD.SelectEsdeveniments(segon));
            Assert.Empty(EventoBD.SelectEsdevenimentBuscar(-1));
            var comunitat = EventoBD.SelectGridEsdevenimentEspecifica(2).Select(e => e.id).ToList();
            // Comparing the list with its own sorted copy checks the order by id without knowing
            // which other events are in it.
            Assert.Equal(comunitat.OrderBy(id => id), comunitat);
            Assert.Contains(modificat, comunitat);
            Assert.DoesNotContain(segon, comunitat);
        }

        [Fact]
        public void DocumentsIValoracions()
        {
            int id = Nou("Documents ");
            Assert.True(EventoBD.InsertDocumento("Cartell", "docs/cartell.pdf", id));
            documents document = EventoBD.SelectDocument(id);
            Assert.Equal("docs/cartell.pdf", document.ruta);
            EventoBD.DeleteDocumento(document);
            Assert.Null(EventoBD.SelectDocument(id));

            esdeveniments esdeveniment = EventoBD.SelectEsdeveniment(id);
            Assert.True(EventoBD.InsertValoracions(1, id, 4));
            Assert.True(EventoBD.InsertValoracions(2, id, 5));
            Assert.Equal(2, EventoBD.SelectValoracions(esdeveniment).Count);
            Assert.Equal(id, EventoBD.SelectValoracio(esdeveniment).id_esdeveniment);
            EventoBD.DeleteValoracions(esdeveniment);
            Assert.Empty(EventoBD.SelectValoracions(esdeveniment));
            // The second call checks that deleting when no ratings are left does not throw.
            EventoBD.DeleteValoracions(esdeveniment);
        }

        [Fact]
        public void EsborraEsdeveniment()
        {
            int id = Nou("Esborrat ");
            Assert.Equal(id, EventoBD.Delete(id));
            Assert.Null(EventoBD.SelectEsdeveniment(id));

            //Un esborrat rebutjat no ha de fer fallar els desaments següents
            int valorat = Nou("Valorat ");
            // With this rating pointing at the event, Delete must fail with a DbUpdateException.
            Assert.Null(ExecutaSql("INSERT INTO valoracions (id_soci, id_esdeveniment, valoracio) VALUES (@soci, @id, 2)", valorat));
            Assert.ThrowsAny<DbUpdateException>(() => EventoBD.Delete(valorat));
            Assert.True(Inserir("Després " + Guid.NewGuid()));
        }

        [Fact]
        public void AssistenciaIComunitats()
        {
            int id = Nou("Assistència ");
            // Taken before inserting, since attendance rows from other tests stay in the shared
            // database.
            int abans = EventoBD.SelectAssistits().Count;
            foreach (int soci in new[] { 1, 2 })
                Assert.Null(ExecutaSql("INSERT INTO assistir (id_soci, id_esdeveniment, quantitat_persones, valoracio) VALUES (@soci, @id, 3, 4)", id, soci));
            Assert.Equal(new[] { 1, 2 }, EventoBD.SelectAssistir(EventoBD.SelectEsdeveniment(id)).Select(a => a.id_soci).OrderBy(s => s));
            Assert.Equal(abans + 2, EventoBD.SelectAssistits().Count);
            // Barcelona and Girona must both be among the communities; the test adds none.
            Assert.Subset(EventoBD.SelectComunitats().Select(c => c.nom).ToHashSet(), new[] { "Barcelona", "Girona" }.ToHashSet());
        }

        [Fact]
        public void ValoracioRebutjadaNoBloquejaElsSegüents()
        {
            int id = Nou("Valoració ");
            Assert.True(EventoBD.InsertValoracions(1, id, 3));
            // A repeated soci-event pair and a rating for the nonexistent event -1 must each
            // return false; the document insert then checks that later saves still work.
            Assert.False(AmbMissatge(() => EventoBD.InsertValoracions(1, id, 5)));
            Assert.False(AmbMissatge(() => EventoBD.InsertValoracions(1, -1, 5)));
            Assert.True(EventoBD.InsertDocumento("Acta", "acta.pdf", id));
        }

        [Fact]
        public void EsdevenimentSenseTitol()
        {
            // Inserir returns false after a message, while InsertModificar lets the validation
            // error for the required titol escape.
            Assert.False(AmbMissatge(() => Inserir(null)));
            Assert.Throws<DbEntityValidationException>(() => EventoBD.InsertModificar(null, "", data, TimeSpan.Zero, "", 1, "", "", "", "", "", "", data, "", "", ""));
            Assert.True(Inserir("Després " + Guid.NewGuid()));
        }

        [Fact]
        public void MissatgesDErrorsSql()
        {
            int id = Nou("Errors ");
            string valoracio = "INSERT INTO valoracions (id_soci, id_esdeveniment, valoracio) VALUES (2, @id, 1)";
            Assert.Null(ExecutaSql(valoracio, id));
            // The second identical insert breaks the valoracions key, which comprobarTryCatch
            // reports as a duplicate.
            Assert.Equal("Registre duplicat", EventoBD.comprobarTryCatch(ExecutaSql(valoracio, id)));
            Assert.Equal("Registre té dades repetides", EventoBD.comprobarTryCatch(ExecutaSql("INSERT INTO documents (nom, ruta, id_esdeveniment) VALUES ('a', 'b', @id)", -1)));
            SqlException nul = ExecutaSql("INSERT INTO socis (nom) VALUES (NULL)", id);
            // For the null name, comprobarTryCatch gives the error number 515 followed by the
            // server's own message.
            Assert.Equal("515 - " + nul.Message, EventoBD.comprobarTryCatch(nul));
        }
    }
}
