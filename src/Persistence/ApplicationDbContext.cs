using MidgarDL.Api.Models;
using Microsoft.EntityFrameworkCore;

namespace MidgarDL.Api.Persistence
{
    /// <summary>
    /// Represents the application's database context for Entity Framework Core.
    /// </summary>
    public class ApplicationDbContext : DbContext
    {
        /// <summary>
        /// Options come from dependency injection; the provider and connection are set there, not
        /// in this class.
        /// </summary>
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options) { }

        /// <summary>
        /// Gets or sets the collection of users in the database.
        /// </summary>
        public DbSet<User> Users { get; set; }

        /// <summary>
        /// Gets or sets the collection of message histories in the database.
        /// </summary>
        public DbSet<MessageHistory> MessageHistories { get; set; }
    }
}
