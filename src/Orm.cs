using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using Pelvino.BD;

namespace Pelvino.Models
{
    /// <summary>
    /// Context de la base de dades pelvino; la cadena de connexió "pelvino" ve de l'App.config del programa.
    /// </summary>
    public class Orm : DbContext
    {
        //Context compartit per totes les funcions d'EventoBD
        public static Orm bd = new Orm();

        static Orm()
        {
            //L'esquema el crea pelvino.sql, no EF
            Database.SetInitializer<Orm>(null);
        }

        public Orm() : base("name=pelvino") { }

        public DbSet<esdeveniments> esdeveniments { get; set; }
        public DbSet<documents> documents { get; set; }
        public DbSet<valoracions> valoracions { get; set; }
        public DbSet<assistir> assistir { get; set; }
        public DbSet<comunitats> comunitats { get; set; }

        protected override void OnModelCreating(DbModelBuilder model)
        {
            //Les taules es diuen com les classes, i sense cascades
            model.Conventions.Remove<PluralizingTableNameConvention>();
            model.Conventions.Remove<OneToManyCascadeDeleteConvention>();

            model.Entity<esdeveniments>().Property(e => e.titol).IsRequired();
            model.Entity<valoracions>().HasKey(v => new { v.id_soci, v.id_esdeveniment });
            model.Entity<assistir>().HasKey(a => new { a.id_soci, a.id_esdeveniment });

            //Claus foranes de les propietats de navegació
            model.Entity<documents>().HasRequired(d => d.esdeveniments).WithMany().HasForeignKey(d => d.id_esdeveniment);
            model.Entity<assistir>().HasRequired(a => a.esdeveniments).WithMany().HasForeignKey(a => a.id_esdeveniment);
            model.Entity<assistir>().HasRequired(a => a.socis).WithMany().HasForeignKey(a => a.id_soci);
        }
    }
}
