/*
 * Collects source lists for eight Content Security Policy directive groups.
 * ContentSecurityPolicyOptionsBuilder exposes one ContentSecurityPolicyDirectiveBuilder per group,
 * and Build copies each builder's Sources into a ContentSecurityPolicyOptions with matching
 * properties.
 */
using System.Collections.Generic;

namespace Calrara.Fx.NetCore.WebApp.Security
{
    public class ContentSecurityPolicyOptions
    {
        /// <summary>
        /// Each list starts empty rather than null, so readers can enumerate any directive without
        /// a null check.
        /// </summary>
        public List<string> Defaults { get; set; } = new List<string>();
        public List<string> Scripts { get; set; } = new List<string>();
        public List<string> Styles { get; set; } = new List<string>();
        public List<string> Images { get; set; } = new List<string>();
        public List<string> Fonts { get; set; } = new List<string>();
        public List<string> Media { get; set; } = new List<string>();
        public List<string> Frame { get; set; } = new List<string>();
        public List<string> FrameAncestors { get; set; } = new List<string>();

    }

    public sealed class ContentSecurityPolicyOptionsBuilder
    {
        /// <summary>
        /// Each directive builder is created up front, so configuration code can add sources
        /// without creating one; assigning through the setter swaps the whole directive.
        /// </summary>
        public ContentSecurityPolicyDirectiveBuilder Defaults { get; set; } = new ContentSecurityPolicyDirectiveBuilder();
        public ContentSecurityPolicyDirectiveBuilder Scripts { get; set; } = new ContentSecurityPolicyDirectiveBuilder();
        public ContentSecurityPolicyDirectiveBuilder Styles { get; set; } = new ContentSecurityPolicyDirectiveBuilder();
        public ContentSecurityPolicyDirectiveBuilder Images { get; set; } = new ContentSecurityPolicyDirectiveBuilder();
        public ContentSecurityPolicyDirectiveBuilder Fonts { get; set; } = new ContentSecurityPolicyDirectiveBuilder();
        public ContentSecurityPolicyDirectiveBuilder Media { get; set; } = new ContentSecurityPolicyDirectiveBuilder();
        public ContentSecurityPolicyDirectiveBuilder Frame { get; set; } = new ContentSecurityPolicyDirectiveBuilder();
        public ContentSecurityPolicyDirectiveBuilder FrameAncestors { get; set; } = new ContentSecurityPolicyDirectiveBuilder();


        /// <summary>
        /// One options instance per builder: every Build call fills and returns this same object,
        /// so a later Build also changes options returned earlier.
        /// </summary>
        private readonly ContentSecurityPolicyOptions options = new ContentSecurityPolicyOptions();
        /// <summary>
        /// Internal, so only code in this assembly can turn the builder into options.
        /// </summary>
        internal ContentSecurityPolicyOptions Build()
        {
            options.Defaults = Defaults.Sources;
            options.Scripts = Scripts.Sources;
            options.Styles = Styles.Sources;
            options.Images = Images.Sources;
            options.Fonts = Fonts.Sources;
            options.Media = Media.Sources;
            options.Frame = Frame.Sources;
            options.FrameAncestors = FrameAncestors.Sources;

            return options;
        }
    }
}
