/*
 * View model for one clickable action showing text, an optional image and a comment, with an
 * enabled flag and a display disposition. Each setter raises property-change notification through
 * CheckForPropertyChange, and ClickCommand turns command execution into the Click event. Detach
 * releases the image before the base class raises UnloadedEvent and detaches server actions.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    public class ActionView : ViewModel
    {
        public const string CommentPropertyName = "Comment";
        public const string ImagePropertyName = "Image";
        public const string IsEnabledPropertyName = "IsEnabled";

        public const string TextPropertyName = "Text";

        public const string DispositionPropertyName = "Disposition";

        public ActionView()
        {
            SetUpClickCommand();
        }

        public override void Detach()
        {
            // The image is detached here as well as on replacement in the Image setter, so an
            // image still assigned at teardown is released.
            if (Image != null)
                Image.Detach();

            base.Detach();
        }

        private string _backingComment;
        public string Comment
        {
            get
            {
                return _backingComment;
            }
            set
            {
                CheckForPropertyChange(CommentPropertyName, ref _backingComment, value);
            }
        }

        private Image _backingImage;
        public Image Image
        {
            get
            {
                return _backingImage;
            }
            set
            {
                // The old image is detached before replacement; the same instance assigned again
                // stays attached.
                if (_backingImage != null && _backingImage != value)
                    _backingImage.Detach();
                CheckForPropertyChange(ImagePropertyName, ref _backingImage, value);
            }
        }

        private bool _backingIsEnabled;
        [DefaultValue(false)]
        public bool IsEnabled
        {
            get
            {
                return _backingIsEnabled;
            }
            set
            {
                CheckForPropertyChange(IsEnabledPropertyName, ref _backingIsEnabled, value);
            }
        }

        private string _backingText;
        public string Text
        {
            get
            {
                return _backingText;
            }
            set
            {
                CheckForPropertyChange(TextPropertyName, ref _backingText, value);
            }
        }

        public ICommand ClickCommand { get; private set; }
        private void SetUpClickCommand()
        {
            // The lambda does not consult IsEnabled; with no Click subscribers, executing it does
            // nothing.
            ClickCommand = new ActionCommand(() =>
            {
                if (Click != null)
                    Click(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Raised with EventArgs.Empty each time ClickCommand executes; ActionViewGroup executes
        /// that command when typed text matches exactly one item.
        /// </summary>
        public event EventHandler Click;

        private ActionViewDisposition _backingDisposition;
        [DefaultValue(ActionViewDisposition.TextOnly)]
        public ActionViewDisposition Disposition
        {
            get
            {
                return _backingDisposition;
            }
            set
            {
                CheckForPropertyChange(DispositionPropertyName, ref _backingDisposition, value);
            }
        }
    }
}
