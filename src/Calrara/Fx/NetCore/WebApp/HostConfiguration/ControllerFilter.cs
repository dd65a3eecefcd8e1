namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Microsoft.AspNetCore.Mvc.ApplicationParts;
    using Microsoft.AspNetCore.Mvc.Controllers;

    /// <summary>
    /// A feature provider for filtering Controllers to be loaded on application start up.
    /// </summary>
    internal class ControllerFilter : IApplicationFeatureProvider<ControllerFeature>
    {
        private static List<Assembly> AssembliesToFilter { get; set; }
        private static List<Type> Controllers { get; set; }

        /// <summary>
        /// The lists are static and shared by every host in the process, and registrations are
        /// never removed.
        /// </summary>
        static ControllerFilter()
        {
            AssembliesToFilter = new List<Assembly>();
            Controllers = new List<Type>();
        }

        internal static void AddFilterAssembly(Assembly assembly)
        {
            // Assemblies are compared by full name, so the same assembly loaded twice is
            // registered once.
            if (!AssembliesToFilter.Any(x => x.FullName.Equals(assembly.FullName)))
            {
                AssembliesToFilter.Add(assembly);
            }
        }

        internal static void AddController(Type controller)
        {
            if (!Controllers.Any(x => x.FullName.Equals(controller.FullName)))
            {
                Controllers.Add(controller);
            }
        }

        /// <summary>
        /// Applies the provider. Assemblies who's assembly name equals any of the assemblies in getting passed in the AssembliesToFilter List will be
        /// included in the ControllerFeature. Others will be removed.
        /// </summary>
        public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
        {
            // Iterates backwards so removing an entry does not shift the ones still to visit.
            for (int i = feature.Controllers.Count - 1; i >= 0; i--)
            {
                var ctrl = feature.Controllers[i];

                // Only controllers from filtered assemblies are dropped, and only if they were not
                // registered by hand; controllers from other assemblies are left as they are.
                if (AssembliesToFilter.Any(x => x.FullName.Equals(ctrl.Assembly.FullName)) && !Controllers.Any(x => x.FullName.Equals(ctrl.FullName)))
                {
                    feature.Controllers.Remove(ctrl);
                }
            }

            // Registered controllers are added even when their assembly was never filtered or is
            // not an application part.
            for (int i = Controllers.Count - 1; i >= 0; i--)
            {
                var ctrlInfoToAdd = Controllers[i].GetTypeInfo();

                if (!feature.Controllers.Any(x => x.Equals(ctrlInfoToAdd)))
                {
                    feature.Controllers.Add(ctrlInfoToAdd);
                }
            }
        }
    }
}
