using System;
using Newtonsoft.Json;

namespace Calrara.Fx.Models.Post
{
    /// <summary>
    /// Identifies a post by post id, service id and post type id.
    /// </summary>
    public class PostReference
    {
        /// <summary>
        /// Creates an empty reference.
        /// </summary>
        public PostReference()
        {
        }

        /// <summary>
        /// Creates a reference.
        /// </summary>
        public PostReference(Guid postId, Guid calraraServiceId, Guid postTypeId)
        {
            this.PostId = postId;
            this.CalraraServiceId = calraraServiceId;
            this.PostTypeId = postTypeId;
        }

        /// <summary>
        /// Id of the post.
        /// </summary>
        [JsonProperty]
        public Guid PostId { get; private set; }

        /// <summary>
        /// Id of the owning Calrara service.
        /// </summary>
        [JsonProperty]
        public Guid CalraraServiceId { get; private set; }

        /// <summary>
        /// Id of the post type.
        /// </summary>
        [JsonProperty]
        public Guid PostTypeId { get; private set; }
    }
}
