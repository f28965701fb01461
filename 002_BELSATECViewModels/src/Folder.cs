/*
 * Models a folder of pages whose CurrentPage follows the pages' contents. Pages is created on
 * first access as a FolderPages collection, which sets each added page's Folder back-reference and
 * lets the page decide whether it becomes current. Removing or replacing a page clears its link,
 * and also clears CurrentPage if CurrentPage was that page.
 */
using System;
using System.Windows.Markup;
using System.Collections.ObjectModel;

namespace BELSATEC.ViewModels
{
    [ContentProperty("Pages")]
    public class Folder : DecoratedModel
    {
        public const String CurrentPagePropertyName = "CurrentPage";

        private ObservableCollection<FolderPage> _backingPages;
        private FolderPage _backingCurrentPage;

        public override void Detach ()
        {
            // Clears CurrentPage before the base detach.
            CurrentPage = null;
            base.Detach();
        }

        public ObservableCollection<FolderPage> Pages
        {
            // Created lazily so it can be handed this folder as the owner.
            get { return _backingPages ?? (_backingPages = new FolderPages(this)); }
        }

        public FolderPage CurrentPage
        {
            get { return _backingCurrentPage; }
            internal set { CheckForPropertyChange(CurrentPagePropertyName, ref _backingCurrentPage, value); }
        }
    }

    internal class FolderPages : ObservableCollection<FolderPage>
    {
        private Folder _folder;

        public FolderPages (Folder folder)
        {
            _folder = folder;
        }

        protected override void OnCollectionChanged(
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The base call comes first, so CollectionChanged listeners see new pages before their
            // Folder link is set.
            base.OnCollectionChanged(e);

            switch (e.Action)
            {
                // The Folder link must be set before UpdateFolderCurrentPage, which reads it; an
                // added page with a Body becomes current.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    ((FolderPage)e.NewItems[0]).Folder = _folder;
                    ((FolderPage)e.NewItems[0]).UpdateFolderCurrentPage();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    ((FolderPage)e.OldItems[0]).Folder = null;
                    // A reference comparison; CurrentPage is cleared only when the removed page
                    // was current.
                    if (_folder.CurrentPage == e.OldItems[0])
                        _folder.CurrentPage = null;
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    ((FolderPage)e.OldItems[0]).Folder = null;
                    if (_folder.CurrentPage == e.OldItems[0])
                        _folder.CurrentPage = null;
                    ((FolderPage)e.NewItems[0]).Folder = _folder;
                    ((FolderPage)e.NewItems[0]).UpdateFolderCurrentPage();
                    break;
                // Move and Reset leave Folder links and CurrentPage as they are.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
            }
        }
    }
}
