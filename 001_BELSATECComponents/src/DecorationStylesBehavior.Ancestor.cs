using System.Linq;
using System.Windows.Interactivity;
using BELSATEC.Core;

namespace BELSATEC.Components
{
    /// <summary>
    /// The behavior of the same kind on the nearest ancestor, which PreventOverwriting defers to.
    /// </summary>
    public partial class DecorationStylesBehavior
    {
        /// <summary>
        /// Looked up on first use and kept until the element unloads; null when no ancestor has one.
        /// </summary>
        private DecorationStylesBehavior DecorationStylesBehaviorAncestor
        {
            get
            {
                if (_decorationStylesBehaviorAncestor == null && AssociatedObject != null)
                    _decorationStylesBehaviorAncestor = AssociatedObject.GetAncestors()
                        .SelectMany(a => Interaction.GetBehaviors(a).OfType<DecorationStylesBehavior>()).FirstOrDefault();
                return _decorationStylesBehaviorAncestor;
            }
        }
    }
}
