/*
 * Entity Framework context on the connection string named FIFISContext, with one set per model
 * table; accounts are read from the same UserProfiles table.
 */
using evvotro.Models;
using System.Data.Entity;

namespace evvotro.DAL
{
    public class FIFISContext : DbContext
    {
        public FIFISContext() : base("FIFISContext")
        {
        }

        public DbSet<Course> Courses { get; set; }
        public DbSet<Album> Albums { get; set; }
        public DbSet<Photo> Photos { get; set; }
        public DbSet<Comment> Comments { get; set; }
        public DbSet<CustomEvent> Events { get; set; }
        public DbSet<UserProfile> UserProfiles { get; set; }
    }
}
