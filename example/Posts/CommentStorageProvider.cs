using Calrara.Fx.NetCore.Repositories.Post;

namespace Calrara.Fx.Example.Posts
{
    /// <summary>
    /// Keeps comments in the SQLite database of <see cref="SqlResourceId" />.
    /// </summary>
    public class CommentStorageProvider : DatabasePostStorageProvider<Comment, CommentContext>
    {
        /// <summary>
        /// The SQL resource (ConnectionStrings:{id} in appsettings.json).
        /// </summary>
        public static readonly Guid SqlResourceId = new Guid("b7e2d4f1-5a3c-4e8b-9d60-1f2a3b4c5d6e");
    }
}
