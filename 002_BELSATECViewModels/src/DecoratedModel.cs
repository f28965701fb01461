/*
 * A view model base that adds one bindable DecorationStyles property, raising property-change
 * notification through CheckForPropertyChange.
 */
namespace BELSATEC.ViewModels
{
    public class DecoratedModel : ViewModel
    {
        public const string DecorationStylesPropertyName = "DecorationStyles";

        private DecorationStyles _backingDecorationStyles;
        public DecorationStyles DecorationStyles
        {
            get
            {
                return _backingDecorationStyles;
            }
            set
            {
                CheckForPropertyChange(DecorationStylesPropertyName, ref _backingDecorationStyles, value);
            }
        }
    }
}
