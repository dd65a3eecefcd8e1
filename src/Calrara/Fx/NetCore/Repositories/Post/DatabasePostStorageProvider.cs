/*
 * Stores posts of one type in a Posts table of the SQLite database that belongs to a SQL resource,
 * opening a new PostDbContext for each operation. Initialize must run before any other member,
 * because the connection string and the current identity both come from the services and resource
 * id it sets. Each row keeps the whole PersistedPost as JSON in Data, with its id, service, type,
 * topic and creation time copied to columns for lookup and ordering. Updates, likes and reactions
 * share one read–change–write path in ChangeAsync. CreateAsync saves first and then calls the post
 * type's e-mail handler.
 */
using Calrara.Fx.Contexts;
using Calrara.Fx.Models.Post;
using Calrara.Fx.Models.Social;
using Calrara.Fx.NetCore.Data;
using Calrara.Fx.NetCore.Post;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.Repositories.Post
{
    /// <summary>
    /// Base of post storage providers that keep posts in the SQLite database of a SQL resource
    /// (setting ConnectionStrings:{sqlResourceId}).
    /// </summary>
    public abstract class DatabasePostStorageProvider<TPostType, TPostContext> : IPostStorageProvider<TPostType, TPostContext>, IPostService<TPostContext>
        where TPostType : PostBaseWithContext<TPostContext>, new()
        where TPostContext : PostBaseContext, new()
    {
        private IServiceProvider Services { get; set; }

        private Guid SqlResourceId { get; set; }

        /// <summary>
        /// Resolved on every read, from the services given to Initialize.
        /// </summary>
        private string Identity => Services.GetRequiredService<ICalraraContext>().Identity;

        /// <summary>
        /// Called by AddPostProvider with the request's services.
        /// </summary>
        internal void Initialize(IServiceProvider services, Guid sqlResourceId)
        {
            Services = services;
            SqlResourceId = sqlResourceId;
        }

        public async ValueTask<IPersistedPost<T>> GetAsync<T>(PostReference postReference)
        {
            using var database = OpenDatabase();
            return Read<T>(await FindAsync(database, postReference));
        }

        public async ValueTask<IList<IPersistedPost<T>>> GetAsync<T>(Guid topicId)
        {
            // A new TPostType is built only to read its PostTypeId, so posts of other types in the
            // same topic are left out. Results come oldest first.
            var postTypeId = new TPostType().PostTypeId;
            using var database = OpenDatabase();
            var records = await database.Posts.Where(p => p.TopicId == topicId && p.PostTypeId == postTypeId).OrderBy(p => p.CreatedAt).ToListAsync();
            return records.Select(r => (IPersistedPost<T>)Read<T>(r)).ToList();
        }

        public ValueTask<IPersistedPost<T>> UpdateAsync<T>(IPersistedPost<T> postToUpdate)
        {
            // Only Post is replaced. Reference, CreatedBy, CreatedAt, likes and reactions stay as
            // stored, whatever postToUpdate carries.
            return ChangeAsync<T>(postToUpdate.Reference, post => post.Post = postToUpdate.Post);
        }

        public ValueTask<IPersistedPost<T>> ToggleLikeAsync<T>(IPersistedPost<T> postToToggle)
        {
            var identity = Identity;
            return ChangeAsync<T>(postToToggle.Reference, post =>
            {
                // Remove returns false when the identity has not liked the post, and then the like
                // is added. With likes [a], identity a leaves []; identity b gives [a, b].
                if (!post.Likes.Remove(identity))
                    post.Likes.Add(identity);
            });
        }

        /// <summary>
        /// Reacting replaces the identity's reaction; not reacting removes it if it has that type.
        /// </summary>
        public ValueTask<IPersistedPost<T>> AddOrUpdateReactionAsync<T>(IPersistedPost<T> postToReact, bool isReacts, ReactionType reactionType)
        {
            var identity = Identity;
            return ChangeAsync<T>(postToReact.Reference, post =>
            {
                // Reactions of other identities are always kept. For this identity: isReacts false
                // with Love, against its Like and Love, keeps only Like; isReacts true with Wow
                // drops both and adds Wow.
                post.Reactions = post.Reactions.Where(r => r.Identity != identity || (!isReacts && r.ReactionType != reactionType)).ToList();
                if (isReacts)
                    post.Reactions.Add(new PostReaction { Identity = identity, ReactionType = reactionType });
            });
        }

        public async ValueTask<IPersistedPost<T>> DeleteAsync<T>(PostReference postReference)
        {
            using var database = OpenDatabase();
            // FindAsync throws KeyNotFoundException when there is no match, so nothing is removed.
            // The returned post is read from the removed record still in memory.
            var record = await FindAsync(database, postReference);
            database.Posts.Remove(record);
            await database.SaveChangesAsync();
            return Read<T>(record);
        }

        /// <summary>
        /// Stores the post under a new id and hands it to the post type's e-mail handler.
        /// </summary>
        public async ValueTask<IPersistedPost<T>> CreateAsync<T>(T post)
        {
            // T is unconstrained, so the cast goes through object. A T that is not a
            // PostBaseWithContext<TPostContext> throws InvalidCastException here, before anything
            // is stored.
            var data = (PostBaseWithContext<TPostContext>)(object)post;
            var persisted = new PersistedPost<T>
            {
                Reference = new PostReference(Guid.NewGuid(), data.Context.CalraraServiceId, data.PostTypeId),
                Post = post,
                CreatedBy = Identity,
                CreatedAt = DateTime.UtcNow
            };
            // The database is disposed before the e-mail handler runs, so the post is already
            // saved if the handler then throws. The exception still reaches the caller.
            using (var database = OpenDatabase())
            {
                database.Posts.Add(Write(new PostRecord
                {
                    PostId = persisted.Reference.PostId,
                    CalraraServiceId = persisted.Reference.CalraraServiceId,
                    PostTypeId = persisted.Reference.PostTypeId,
                    CreatedAt = persisted.CreatedAt
                }, persisted));
                await database.SaveChangesAsync();
            }

            // The handler is typed on TPostType, so the persisted post is cast through object to
            // that type.
            await Services.GetRequiredService<IPostEmailHandler<TPostType, TPostContext>>().PostCreatedAsync((IPersistedPost<TPostType>)(object)persisted, Services);
            return persisted;
        }

        private async ValueTask<IPersistedPost<T>> ChangeAsync<T>(PostReference postReference, Action<PersistedPost<T>> change)
        {
            using var database = OpenDatabase();
            var record = await FindAsync(database, postReference);
            // Read builds a separate object from the JSON. The change is made on that object, and
            // Write serializes it back into the tracked record so SaveChangesAsync updates Data
            // and TopicId.
            var post = Read<T>(record);
            change(post);
            Write(record, post);
            await database.SaveChangesAsync();
            return post;
        }

        private PostDbContext OpenDatabase()
        {
            // Each call builds the connection string from configuration and makes a new context
            // with its tables ensured. Callers dispose it with using.
            var connectionString = SqlResourceDatabase.GetConnectionString(Services.GetRequiredService<IConfiguration>(), SqlResourceId);
            var database = new PostDbContext(new DbContextOptionsBuilder<PostDbContext>().UseSqlite(connectionString).Options);
            SqlResourceDatabase.EnsureTables(database);
            return database;
        }

        private static async Task<PostRecord> FindAsync(PostDbContext database, PostReference reference)
        {
            // Service and post type must match as well as PostId, so an id given with another
            // service or type counts as not found.
            var record = await database.Posts.SingleOrDefaultAsync(p => p.PostId == reference.PostId && p.CalraraServiceId == reference.CalraraServiceId && p.PostTypeId == reference.PostTypeId);
            return record ?? throw new KeyNotFoundException($"No post {reference.PostId} of post type {reference.PostTypeId} in service {reference.CalraraServiceId}");
        }

        private static PersistedPost<T> Read<T>(PostRecord record)
        {
            return JsonConvert.DeserializeObject<PersistedPost<T>>(record.Data);
        }

        private static PostRecord Write<T>(PostRecord record, PersistedPost<T> post)
        {
            // TopicId is copied from the post's context on every write, so the column used by
            // GetAsync(topicId) follows topic changes.
            record.TopicId = ((PostBaseWithContext<TPostContext>)(object)post.Post).Context.TopicId;
            record.Data = JsonConvert.SerializeObject(post);
            return record;
        }
    }
}
