using System;

namespace Calrara.Fx.Models.Post
{
    /// <summary>
    /// Base of post contexts; each derived type states the service that owns its posts.
    /// </summary>
    public class PostBaseContext
    {
        /// <summary>
        /// Id of the owning Calrara service.
        /// </summary>
        public Guid CalraraServiceId { get; set; }

        /// <summary>
        /// Id of the topic the post belongs to.
        /// </summary>
        public Guid TopicId { get; set; }
    }
}
