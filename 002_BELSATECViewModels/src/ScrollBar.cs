/*
 * Holds three integer scroll settings named for an array's offset, page size and total size, each
 * stored through CheckForPropertyChange with its name constant.
 */
namespace BELSATEC.ViewModels
{
    public class ScrollBar : ViewModel
    {
        #region Property names

        public const string ArrayOffsetPropertyName = "ArrayOffset";
        public const string ArrayPageSizePropertyName = "ArrayPageSize";
        public const string ArraySizePropertyName = "ArraySize";

        #endregion

        #region Backing fields

        /// <summary>
        /// All three start at 0. The setters store any int, including negatives, and do not keep
        /// ArrayOffset plus ArrayPageSize within ArraySize, so callers must keep the values
        /// consistent.
        /// </summary>
        private int _backingArrayOffset;
        private int _backingArrayPageSize;
        private int _backingArraySize;

        #endregion

        #region Properties

        /// <summary>
        /// Changing ArraySize does not move ArrayOffset, because each setter touches only its own
        /// field.
        /// </summary>
        public int ArrayOffset
        {
            get { return _backingArrayOffset; }
            set
            {
                CheckForPropertyChange(ArrayOffsetPropertyName,
                    ref _backingArrayOffset, value);
                
            }
        }

        public int ArrayPageSize
        {
            get { return _backingArrayPageSize; }
            set
            {
                CheckForPropertyChange(ArrayPageSizePropertyName,
                    ref _backingArrayPageSize, value);
            }
        }

        public int ArraySize
        {
            get { return _backingArraySize; }
            set
            {
                CheckForPropertyChange(ArraySizePropertyName,
                    ref _backingArraySize, value);
            }
        }
        
        #endregion

        #region Methods



        #endregion

    }
}
