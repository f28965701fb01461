/*
 * Defines two small view models used in table rows. TableEditField owns an Image: it detaches the
 * old image when a different one is assigned, and detaches the current one when the field itself
 * detaches. TableCell links an ActiveField value to its TableRow and TableColumn. Those two links
 * have internal setters, so code outside this assembly cannot change them.
 */
using System.Windows.Markup;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    public class TableEditField : ViewModel
    {
        #region Detach

        /// <summary>
        /// The current image is detached before the base detach, so an owned image never outlives
        /// its field.
        /// </summary>
        public override void Detach()
        {
            if (Image != null)
            {
                Image.Detach();
            }

            base.Detach();
        }

        #endregion

        #region Image

        public const string ImagePropertyName = "Image";
        private Image _backingImage = null;


        public Image Image
        {
            get
            {
                return _backingImage;
            }

            set
            {
                // The old image is detached when another is set; setting the current image again
                // leaves it attached.
                if (_backingImage != null && _backingImage != value)
                {
                    _backingImage.Detach();
                }

                CheckForPropertyChange(ImagePropertyName, ref _backingImage, value);
            }
        }

        #endregion
    }

    /// <summary>
    /// In XAML, content placed directly inside a TableCell element becomes its Value.
    /// </summary>
    [ContentProperty("Value")]
    public class TableCell : DecoratedModel
    {
        #region Column

        public const string ColumnPropertyName = "Column";
        private TableColumn _backingColumn = null;

        public TableColumn Column
        {
            get { return _backingColumn; }
            // Internal, so it is assigned from inside the assembly, such as by the TableRow cell
            // collection when a cell is added or replaced.
            internal set
            {
                CheckForPropertyChange(ColumnPropertyName, ref _backingColumn, value);
            }
        }

        #endregion

        #region Row
        public const string RowPropertyName = "Row";
        private TableRow _backingRow = null;

        public TableRow Row
        {
            get { return _backingRow; }
            internal set
            {
                CheckForPropertyChange(RowPropertyName, ref _backingRow, value);
            }
        }

        #endregion

        #region Value
        public const string ValuePropertyName = "Value";
        private ActiveField _backingValue = null;

        public ActiveField Value
        {
            get { return _backingValue; }
            set
            {
                CheckForPropertyChange(ValuePropertyName, ref _backingValue, value);
            }
        }

        #endregion
    }
}
