/*
 * Holds drag-and-drop state (acceptance, feedback, operation, buffer, MIME types, move and copy
 * permissions) and encodes drag events as semicolon-separated strings. Each event method writes
 * the DragDropEvent code as an integer first, then its own fields, and hands the text to
 * DragValueProvider, the one channel all six methods share. Operations and insertion positions are
 * sent as their enum value minus one, printed as integers.
 */
using System;
using System.ComponentModel;
using BELSATEC.ViewModels.ServerActions;

namespace BELSATEC.ViewModels
{
    public class DragService : ViewModel
    {
        public const string IsAcceptedPropertyName = "IsAccepted";
        bool _backingIsAccepted;
        [DefaultValue(false)]
        public bool IsAccepted
        {
            get { return _backingIsAccepted; }
            set { CheckForPropertyChange(IsAcceptedPropertyName, ref _backingIsAccepted, value); }
        }

        public const string FeedbackPropertyName = "Feedback";
        DragDropFeedback _backingFeedback;
        [DefaultValue(DragDropFeedback.None)]
        public DragDropFeedback Feedback
        {
            get { return _backingFeedback; }
            set { CheckForPropertyChange(FeedbackPropertyName, ref _backingFeedback, value); }
        }

        public const string OperationPropertyName = "Operation";
        DragDropOperation _backingOperation;
        [DefaultValue(DragDropOperation.None)]
        public DragDropOperation Operation
        {
            get { return _backingOperation; }
            set { CheckForPropertyChange(OperationPropertyName, ref _backingOperation, value); }
        }
        public const string BufferPropertyName = "Buffer";
        string _backingBuffer;
        public string Buffer
        {
            get { return _backingBuffer; }
            set { CheckForPropertyChange(BufferPropertyName, ref _backingBuffer, value); }
        }

        public const string MimeTypesPropertyName = "MimeTypes";
        string _backingMimeTypes;
        public string MimeTypes
        {
            get { return _backingMimeTypes; }
            set { CheckForPropertyChange(MimeTypesPropertyName, ref _backingMimeTypes, value); }
        }

        public const string RequiredMimeTypePropertyName = "RequiredMimeType";
        string _backingRequiredMimeType;
        public string RequiredMimeType
        {
            get { return _backingRequiredMimeType; }
            set { CheckForPropertyChange(RequiredMimeTypePropertyName, ref _backingRequiredMimeType, value); }
        }

        public const string CanMovePropertyName = "CanMove";
        bool _backingCanMove;
        /// <summary>
        /// CanMove and CanCopy are plain stored flags; none of the event methods below reads them.
        /// </summary>
        [DefaultValue(false)]
        public bool CanMove
        {
            get { return _backingCanMove; }
            set { CheckForPropertyChange(CanMovePropertyName, ref _backingCanMove, value); }
        }

        public const string CanCopyPropertyName = "CanCopy";
        bool _backingCanCopy;
        [DefaultValue(false)]
        public bool CanCopy
        {
            get { return _backingCanCopy; }
            set { CheckForPropertyChange(CanCopyPropertyName, ref _backingCanCopy, value); }
        }

        /// <summary>
        /// Created once per instance and exposed without a setter, so every event method writes to
        /// the same provider.
        /// </summary>
        ValueProvider _backingDragValueProvider = new ValueProvider();
        public ValueProvider DragValueProvider { get { return _backingDragValueProvider; } }

        /// <summary>
        /// Sends the Start code and dragID; for example, a dragID of "x7" gives "&lt;Start&gt;;x7".
        /// </summary>
        public void Start(string dragID)
        {
            DragValueProvider.Value(string.Format("{0:d};{1}", (int)DragDropEvent.Start, dragID));
        }
        /// <summary>
        /// Sends the Enter code, dragID and the operation minus one. The subtraction happens on the
        /// enum and {2:d} prints the result as an integer, so an operation whose value is 2 is sent
        /// as 1.
        /// </summary>
        public void Enter(string dragID, DragDropOperation operation)
        {
            DragValueProvider.Value(string.Format("{0:d};{1};{2:d}", (int)DragDropEvent.Enter, dragID, operation - 1));
        }
        /// <summary>
        /// Sends only the Leave code, as a single field.
        /// </summary>
        public void Leave(string dragID)
        {
            DragValueProvider.Value(string.Format("{0:d}", (int)DragDropEvent.Leave));
        }
        public void Over(int targetIndex, DragDropOperation operation, DragDropInsertion insert)
        {
            // Format: phase;targetIndex;operation-1, followed by ;insert-1 unless insert is None,
            // in which case that field is omitted.
            DragValueProvider.Value(string.Format("{0:d};{1};{2:d}{3}", (int)DragDropEvent.Over, targetIndex, operation - 1, insert != DragDropInsertion.None ? string.Format(";{0:d}", insert - 1) : string.Empty));
        }
        /// <summary>
        /// Same layout as Over but with the Drop code: targetIndex 4 with insert None gives
        /// "&lt;Drop&gt;;4;&lt;operation-1&gt;", and any other insert appends ";&lt;insert-1&gt;".
        /// </summary>
        public void Drop(int targetIndex, DragDropOperation operation, DragDropInsertion insert)
        {
            DragValueProvider.Value(string.Format("{0:d};{1};{2:d}{3}", (int)DragDropEvent.Drop, targetIndex, operation - 1, insert != DragDropInsertion.None ? string.Format(";{0:d}", insert - 1) : string.Empty));
        }
        /// <summary>
        /// Sends only the Finished code, with no other fields.
        /// </summary>
        public void Finished()
        {
            DragValueProvider.Value(string.Format("{0:d}", (int)DragDropEvent.Finished));
        }
    }
}
