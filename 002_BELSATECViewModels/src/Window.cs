/*
 * Window view model holding its content plus accelerator, focus, idle, QA-ready and drag services,
 * each stored through the inherited CheckForPropertyChange with a matching name constant. The
 * constructor builds LocalActionCommand, which acts only on the local action named "interrupt": it
 * marks the arguments handled, turns off forwarding to the server and sends an interrupt signal
 * instead. Detach drops the content before the base class detaches.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using BELSATEC.Core;
using BELSATEC.ViewModels.ServerActions;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    /// <summary>
    /// Lets XAML place a window's child element directly inside it, assigning that element to
    /// Content.
    /// </summary>
    [ContentProperty("Content")]
    public class Window : DecoratedModel
    {
        public const string ContentPropertyName = "Content";

        private object _backingContent;
        public object Content 
        {
            get
            {
                return _backingContent;
            }
            set
            {
                CheckForPropertyChange(ContentPropertyName, ref _backingContent, value);
            }
        }

        public const string IsCurrentPropertyName = "IsCurrent";

        private bool _backingIsCurrent;
        public bool IsCurrent 
        {
            get
            {
                return _backingIsCurrent;
            }
            set
            {
                CheckForPropertyChange(IsCurrentPropertyName, ref _backingIsCurrent, value);
            }
        }

	    public const string AcceleratorServicePropertyName = "AcceleratorService";

	    AcceleratorService _backingAcceleratorService;
	    public AcceleratorService AcceleratorService 
	    {
		    get
		    {
			    return _backingAcceleratorService;
		    }
		    set
		    {
			    CheckForPropertyChange(AcceleratorServicePropertyName, ref _backingAcceleratorService, value);
		    }
	    }

	    public const string FocusServicePropertyName = "FocusService";

	    FocusService _backingFocusService;
	    public FocusService FocusService 
	    {
		    get
		    {
			    return _backingFocusService;
		    }
		    set
		    {
			    CheckForPropertyChange(FocusServicePropertyName, ref _backingFocusService, value);
		    }
	    }
        
	    public const string IdleServicePropertyName = "IdleService";

	    IdleService _backingIdleService;
	    public IdleService IdleService 
	    {
		    get
		    {
			    return _backingIdleService;
		    }
		    set
		    {
			    CheckForPropertyChange(IdleServicePropertyName, ref _backingIdleService, value);
		    }
	    }

	    public const string QAReadyServicePropertyName = "QAReadyService";

	    QAReadyService _backingQAReadyService;
	    public QAReadyService QAReadyService 
	    {
		    get
		    {
			    return _backingQAReadyService;
		    }
		    set
		    {
			    CheckForPropertyChange(QAReadyServicePropertyName, ref _backingQAReadyService, value);
		    }
	    }

	    public const string DragServicePropertyName = "DragService";

	    DragService _backingDragService;
	    public DragService DragService 
	    {
		    get
		    {
			    return _backingDragService;
		    }
		    set
		    {
			    CheckForPropertyChange(DragServicePropertyName, ref _backingDragService, value);
		    }
	    }




		public Window()
		{
			SetUpLocalActionCommand();
		}


        public override void Detach()
        {
	        // Content is cleared through its setter, so the change passes through
	        // CheckForPropertyChange before base.Detach runs.
	        Content = null;
			base.Detach();
        }


	    /// <summary>
	    /// Set once by the constructor; the private setter stops outside code from replacing it.
	    /// </summary>
	    public ICommand LocalActionCommand {get; private set;}

		void SetUpLocalActionCommand()
		{
			LocalActionCommand = new ActionCommand<LocalActionArgs>(
				(args) =>
					{
						// The comparison is exact and case-sensitive; any other action name leaves
						// the arguments untouched, so Handled and ForwardToServer keep the values
						// they arrived with.
						if (args.ActionName == "interrupt")
						{
							args.Handled = true;
							args.ForwardToServer = false;
							Server.Current.SendInterruptSignal();
						}
					}
				);
		}
	}
}
