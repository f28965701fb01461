/*
 * Represents one page of a Folder, whose Body decides whether it is the folder's CurrentPage. A
 * page with a Body makes itself current when it is added or when its Body changes. A page whose
 * Body becomes null stops being current only if it was current.
 */
using System;
using System.Windows.Markup;

namespace BELSATEC.ViewModels
{
    [ContentProperty("Body")]
    public class FolderPage : DecoratedModel
    {
        public const String IsCurrentPropertyName = "IsCurrent";
        public const String WidgetPropertyName = "Widget";
        public const String CommentPropertyName = "Comment";
        public const String BodyPropertyName = "Body";

        private Boolean _backingIsCurrent;
        private ViewModel _backingWidget;
        private String _backingComment;
        private Object _backingBody;

        internal void UpdateFolderCurrentPage ()
        {
            // The latest page to gain a Body wins; for example, setting the Body of page B after
            // page A makes B current.
            if (Body != null)
            {
                Folder.CurrentPage = this;
            }
            else
            {
                // A null Body never clears another page's current status.
                if (Folder.CurrentPage == this)
                {
                    Folder.CurrentPage = null;
                }
            }
        }

        public Folder Folder { get; internal set; }

        [System.ComponentModel.DefaultValue(false)]
        public Boolean IsCurrent
        {
            get { return _backingIsCurrent; }
            set { CheckForPropertyChange(IsCurrentPropertyName, ref _backingIsCurrent, value); }
        }

        public ViewModel Widget
        {
            get { return _backingWidget; }
            set { CheckForPropertyChange(WidgetPropertyName, ref _backingWidget, value); }
        }

        public String Comment
        {
            get { return _backingComment; }
            set { CheckForPropertyChange(CommentPropertyName, ref _backingComment, value); }
        }

        public Object Body
        {
            get { return _backingBody; }
            set
            {
                // The Folder check matters because UpdateFolderCurrentPage dereferences Folder. A
                // page not yet in a folder just stores its Body and is evaluated when added.
                if (CheckForPropertyChange(BodyPropertyName, ref _backingBody, value) &&
                    Folder != null)
                {
                    UpdateFolderCurrentPage();
                }
            }
        }
    }
}
