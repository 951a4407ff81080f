// Stand-in for SharePoint: the feature definitions installed in the farm (those of the hive, see SPFeatureDefinition).
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>The feature definitions of the farm, by id.</summary>
    public class SPFeatureDefinitionCollection : IEnumerable<SPFeatureDefinition>
    {
        internal SPFeatureDefinitionCollection()
        {
        }

        /// <summary>The definition with this id, or null when it is not installed.</summary>
        public SPFeatureDefinition this[Guid featureId]
        {
            get { return this.FirstOrDefault(d => d.Id == featureId); }
        }

        /// <summary>Enumerates the definitions.</summary>
        public IEnumerator<SPFeatureDefinition> GetEnumerator()
        {
            return SPFeatureDefinition.All.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>The feature definitions of the farm.</summary>
    public partial class SPFarm
    {
        /// <summary>The feature definitions installed in the farm.</summary>
        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get { return new SPFeatureDefinitionCollection(); }
        }
    }
}
