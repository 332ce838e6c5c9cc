using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Pelvino.Models;

namespace Pelvino.BD
{
    /// <summary>
    /// Classe amb totes les querys o funcions relacionades
    /// amb els esdeveniments de la base de dades
    /// </summary>
    public class EventoBD
    {

        //Funció per insertar nous esdeveniments a la base de dades
        public static bool Insert(string titol, string descripcio, DateTime data, TimeSpan hora, string adreca, int id_comunitat, string latitud, string longitud, string quantitat_max, string quantitat_minima, string preu, string pagament, DateTime data_max, string cont_assitents,string meet, string imatge)
        {
            bool bool_insert;

            esdeveniments esdeveniment = new esdeveniments();
            esdeveniment.titol = titol;
            esdeveniment.descripcio = descripcio;
            esdeveniment.data = data;
            esdeveniment.hora = hora;
            esdeveniment.adreca = adreca;
            esdeveniment.id_comunitat = id_comunitat;
            esdeveniment.latitud = latitud;
            esdeveniment.longitud = longitud;
            esdeveniment.quantitat_max = quantitat_max;
            esdeveniment.quantitat_mínima = quantitat_minima;
            esdeveniment.preu = preu;
            esdeveniment.pagament = pagament;
            esdeveniment.data_max = data_max;
            esdeveniment.cont_assitents = cont_assitents;
            esdeveniment.meet = meet;
            esdeveniment.imatge = imatge;

            //El programa afegeix a la base de dades un nou esdeveniment
            Orm.bd.esdeveniments.Add(esdeveniment);

            //Comprovar que la inserció s'ha efectuat correctament
            try
            {
                // Success is assumed before saving; every catch below resets the flag to false, so
                // the return value reflects the outcome.
                bool_insert = true;
                Orm.bd.SaveChanges();
            }
            //Comprovar si hi ha algun error a la base de dades
            catch (System.Data.Entity.Infrastructure.DbUpdateException errorBd)
            {
                // The SqlException sits two InnerException levels below the DbUpdateException; its
                // Number chooses the message in comprobarTryCatch. Any other cause shows the exception.
                SqlException errorSql = errorBd.InnerException?.InnerException as SqlException;
                MessageBox.Show(errorSql != null ? comprobarTryCatch(errorSql) : "Error: " + errorBd);
                bool_insert = false;
            }
            //Comprovar si hi ha algun error a la validació de dades
            catch (System.Data.Entity.Validation.DbEntityValidationException errorValidacio)
            {
                // Concatenation uses the exception's ToString, so the user sees the type, message
                // and stack trace.
                MessageBox.Show("Error " + errorValidacio);
                bool_insert = false;
            }
            //Comprovació si hi ha algun error en el registre de l'esdeveniment
            catch (Exception error)
            {
                MessageBox.Show("Error: " + error);
                bool_insert = false;
            }
            finally
            {
                treurePendent(esdeveniment);
            }

            return bool_insert;
        }

        /// <summary>
        /// Same field mapping as Insert, but only DbUpdateException is caught; validation and other
        /// exceptions reach the caller.
        /// </summary>
        public static bool InsertModificar(string titol, string descripcio, DateTime data, TimeSpan hora, string adreca, int id_comunitat, string latitud, string longitud, string quantitat_max, string quantitat_minima, string preu, string pagament, DateTime data_max, string cont_assitents, string meet, string imatge)
        {
            bool bool_insert;

            esdeveniments esdeveniment = new esdeveniments();
            esdeveniment.titol = titol;
            esdeveniment.descripcio = descripcio;
            esdeveniment.data = data;
            esdeveniment.hora = hora;
            esdeveniment.adreca = adreca;
            esdeveniment.id_comunitat = id_comunitat;
            esdeveniment.latitud = latitud;
            esdeveniment.longitud = longitud;
            esdeveniment.quantitat_max = quantitat_max;
            esdeveniment.quantitat_mínima = quantitat_minima;
            esdeveniment.preu = preu;
            esdeveniment.pagament = pagament;
            esdeveniment.data_max = data_max;
            esdeveniment.cont_assitents = cont_assitents;
            esdeveniment.meet = meet;
            esdeveniment.imatge = imatge;


            //El programa afegeix a la base de dades un nou esdeveniment
            Orm.bd.esdeveniments.Add(esdeveniment);

            //Comprovar que la inserció s'ha efectuat correctament
            try
            {
                bool_insert = true;
                Orm.bd.SaveChanges();
            }
            //Comprovar si hi ha algun error a la base de dades
            catch (System.Data.Entity.Infrastructure.DbUpdateException errorBd)
            {
                SqlException errorSql = errorBd.InnerException?.InnerException as SqlException;
                MessageBox.Show(errorSql != null ? comprobarTryCatch(errorSql) : "Error: " + errorBd);
                bool_insert = false;
            }
            finally
            {
                treurePendent(esdeveniment);
            }

            return bool_insert;
        }

        /// <summary>
        /// Adds one document to an existing event; returns false after showing the SQL message if
        /// the save is rejected.
        /// </summary>
        public static bool InsertDocumento(string nom, string ruta, int id_esdeveniment)
        {
            bool bool_insert;
            documents documento = new documents();
            documento.nom = nom;
            documento.ruta = ruta;
            documento.id_esdeveniment = id_esdeveniment;

            //El programa afegeix a la base de dades un nou document
            Orm.bd.documents.Add(documento);

            //Comprovar que la inserció s'ha efectuat correctament
            try
            {
                bool_insert = true;
                Orm.bd.SaveChanges();
            }
            //Comprovar si hi ha algun error a la base de dades
            catch (System.Data.Entity.Infrastructure.DbUpdateException errorBd)
            {
                SqlException errorSql = errorBd.InnerException?.InnerException as SqlException;
                MessageBox.Show(errorSql != null ? comprobarTryCatch(errorSql) : "Error: " + errorBd);
                bool_insert = false;
            }
            finally
            {
                treurePendent(documento);
            }

            return bool_insert;
        }

        /// <summary>
        /// The rating is stored as given, with no range check here.
        /// </summary>
        public static bool InsertValoracions(int id_soci, int id_esdeveniment, int valoracio)
        {
            bool bool_insert;
            valoracions valoraciones = new valoracions();
            valoraciones.id_soci = id_soci;
            valoraciones.id_esdeveniment = id_esdeveniment;
            valoraciones.valoracio = valoracio;

            //El programa afegeix a la base de dades una nova valoració
            Orm.bd.valoracions.Add(valoraciones);

            //Comprovar que la inserció s'ha efectuat correctament
            try
            {
                bool_insert = true;
                Orm.bd.SaveChanges();
            }
            //Comprovar si hi ha algun error a la base de dades
            catch (System.Data.Entity.Infrastructure.DbUpdateException errorBd)
            {
                SqlException errorSql = errorBd.InnerException?.InnerException as SqlException;
                MessageBox.Show(errorSql != null ? comprobarTryCatch(errorSql) : "Error: " + errorBd);
                bool_insert = false;
            }
            finally
            {
                treurePendent(valoraciones);
            }

            return bool_insert;
        }


        //Selecciona tots els esdeveniments de dintre la base de dades
        public static List<esdeveniments> SelectTotsEsdeveniments()
        {
            List<esdeveniments> esdevenimentsLlista = Orm.bd.esdeveniments.Select(esdeveniments => esdeveniments).ToList();
            return esdevenimentsLlista;
        }

        //Selecciona l'esdeveniment amb el id que es passa per paràmetre
        public static esdeveniments SelectEsdeveniment(int id)
        {
            // Returns null when no event has this id.
            esdeveniments esdeveniment = Orm.bd.esdeveniments.Where(esdeveniments => esdeveniments.id == id).FirstOrDefault();
            return esdeveniment;
        }

        public static documents SelectDocument(int id)
        {
            // The parameter is an event id; returns one of that event's documents, or null if it
            // has none.
            documents documents = Orm.bd.documents.Where(documents => documents.id_esdeveniment == id).FirstOrDefault();
            return documents;
        }

        public static int SelectEsdevenimentDocument(string titol)
        {
            // Titles are not checked for uniqueness here, so the first row returned decides; with
            // no match, reading id throws NullReferenceException.
            esdeveniments esdeveniment = Orm.bd.esdeveniments.Where(esdeveniments => esdeveniments.titol == titol).FirstOrDefault();
            return esdeveniment.id;
        }

        //Selecciona tot els esdeveniments que pertanyen a una comunitat concreta
        public static List<esdeveniments> SelectGridEsdevenimentEspecifica(int id_comunitat)
        {
            // Ordered by id so the grid shows events in a stable order.
            List<esdeveniments> esdeveniment = Orm.bd.esdeveniments.Where(esdeveniments => esdeveniments.id_comunitat == id_comunitat).OrderBy(esdeveniments => esdeveniments.id).ToList();
            return esdeveniment;
        }

        public static List<esdeveniments> SelectEsdevenimentBuscar(int id)
        {
            // Returns an empty list rather than null when nothing matches.
            List<esdeveniments> esdeveniment = Orm.bd.esdeveniments.Where(esdeveniments => esdeveniments.id == id).ToList();
            return esdeveniment;
        }

        //Esborra l'esdeveniment amb el id especificat a la funció
        public static int Delete(int id)
        {
            // The entity comes from Orm.bd, so Remove can act on it; a missing id gives null and
            // Remove throws.
            esdeveniments esdeveniment = SelectEsdeveniment(id);
            Orm.bd.esdeveniments.Remove(esdeveniment);
            // Save errors are not caught here and reach the caller; the event then stays in Orm.bd as it was.
            try
            {
                Orm.bd.SaveChanges();
            }
            finally
            {
                treurePendent(esdeveniment);
            }
            // Returns the id that was passed in, not a value read back from the database.
            return id;
        }

        public static void DeleteDocumento(documents document)
        {
            // The document must be tracked by Orm.bd, for example one returned by SelectDocument.
            Orm.bd.documents.Remove(document);
            Orm.bd.SaveChanges();
        }

        public static void DeleteValoracions(esdeveniments esdeveniment)
        {
            //Esborra totes les valoracions de l'esdeveniment; si no en té cap, no fa res
            Orm.bd.valoracions.RemoveRange(SelectValoracions(esdeveniment));
            Orm.bd.SaveChanges();
        }

        public static valoracions SelectValoracio(esdeveniments esdeveniment)
        {
            valoracions valoracions = Orm.bd.valoracions.Where(valoracions => valoracions.id_esdeveniment == esdeveniment.id).FirstOrDefault();
            if(valoracions == null)
            {
                return null;
            }
            return valoracions;
        }

        public static List<esdeveniments> SelectEsdeveniments(int id)
        {
            List<esdeveniments> esdeveniment = Orm.bd.esdeveniments.Where(esdeveniments => esdeveniments.id == id).ToList();
            return esdeveniment;
        }

        public static List<assistir> SelectAssistir(esdeveniments esdeveniment)
        {
            // ToList returns an empty list when nobody attended.
            List<assistir> assistits = Orm.bd.assistir.Where(assistir => assistir.id_esdeveniment == esdeveniment.id).ToList();
            if (assistits == null)
            {
                return null;
            }

            return assistits;
        }

        public static List<valoracions> SelectValoracions(esdeveniments esdeveniment)
        {
            List<valoracions> valoracionsLlista = Orm.bd.valoracions.Where(valoracions => valoracions.id_esdeveniment == esdeveniment.id).ToList();
            if(valoracionsLlista == null)
            {
                return null;
            }

            return valoracionsLlista;
        }


        public static List<assistir> SelectAssistits()
        {
            List<assistir> assistits = Orm.bd.assistir.Select(assistits => assistits).ToList();
            return assistits;
        }

        public static List<comunitats> SelectComunitats()
        {
            List<comunitats> comunitatsLlista = Orm.bd.comunitats.Select(comunitats => comunitats).ToList();
            return comunitatsLlista;
        }

        //Si el registre no s'ha desat o esborrat, el context compartit el torna a deixar com era perquè no torni a fallar al següent desament
        private static void treurePendent(object registre)
        {
            System.Data.Entity.Infrastructure.DbEntityEntry entrada = Orm.bd.Entry(registre);
            if (entrada.State == System.Data.Entity.EntityState.Added)
                entrada.State = System.Data.Entity.EntityState.Detached;
            else if (entrada.State == System.Data.Entity.EntityState.Deleted)
                entrada.State = System.Data.Entity.EntityState.Unchanged;
        }

        //Comprovar tots els possibles errors que es poden donar a la base de dades
        public static string comprobarTryCatch(SqlException errorSql)
        {
            string error;
            // The Number values are SQL Server error numbers; 2601 and 2627 both give the same
            // duplicate message.
            switch (errorSql.Number)
            {
                case 2:
                    error = "Error del servidor";
                    break;
                case 547:
                    error = "Registre té dades repetides";
                    break;
                case 2601:
                    error = "Registre duplicat";
                    break;
                case 2627:
                    error = "Registre duplicat";
                    break;
                case 4060:
                    error = "No es pot obrir la bd";
                    break;
                default:
                    // Unlisted numbers show the raw number and server message, so no error is
                    // hidden.
                    error = errorSql.Number + " - " + errorSql.Message;
                    break;
            }

            return error;
        }
    }
}
