/*
 * Holds edit options for a text editor view model: whether Return and Tab keys are accepted, both
 * scroll bar visibilities, and whether an edit toolbox is shown. Each setter passes its name
 * constant, its backing field by reference and the new value to the inherited
 * CheckForPropertyChange, so the private fields are written only through that call.
 */
using System.Windows.Controls;

namespace BELSATEC.ViewModels
{
	public class TextEdit : Edit
    {
	    /// <summary>
	    /// Each constant spells its property's name exactly and is the string that property's
	    /// setter passes to CheckForPropertyChange.
	    /// </summary>
	    public const string WantReturnsPropertyName = "WantReturns";
	    public const string WantTabsPropertyName = "WantTabs";
	    public const string VerticalScrollBarVisibilityPropertyName = "VerticalScrollBarVisibility";
	    public const string HorizontalScrollBarVisibilityPropertyName = "HorizontalScrollBarVisibility";
	    public const string ShowEditToolBoxPropertyName = "ShowEditToolBox";

	    private bool _backingWantReturns;
	    public bool WantReturns 
	    {
		    get
		    {
			    return _backingWantReturns;
		    }
		    set
		    {
			    CheckForPropertyChange(WantReturnsPropertyName, ref _backingWantReturns, value);
		    }
	    }

	    private bool _backingWantTabs;
	    public bool WantTabs 
	    {
		    get
		    {
			    return _backingWantTabs;
		    }
		    set
		    {
			    CheckForPropertyChange(WantTabsPropertyName, ref _backingWantTabs, value);
		    }
	    }

	    /// <summary>
	    /// Like the horizontal field below, this starts at ScrollBarVisibility's zero member,
	    /// Disabled, until a value is set.
	    /// </summary>
	    private ScrollBarVisibility _backingVerticalScrollBarVisibility;
	    public ScrollBarVisibility VerticalScrollBarVisibility 
	    {
		    get
		    {
			    return _backingVerticalScrollBarVisibility;
		    }
		    set
		    {
			    CheckForPropertyChange(VerticalScrollBarVisibilityPropertyName, ref _backingVerticalScrollBarVisibility, value);
		    }
	    }

	    private ScrollBarVisibility _backingHorizontalScrollBarVisibility;
	    public ScrollBarVisibility HorizontalScrollBarVisibility 
	    {
		    get
		    {
			    return _backingHorizontalScrollBarVisibility;
		    }
		    set
		    {
			    CheckForPropertyChange(HorizontalScrollBarVisibilityPropertyName, ref _backingHorizontalScrollBarVisibility, value);
		    }
	    }
       
	    private bool _backingShowEditToolBox;
	    public bool ShowEditToolBox 
	    {
		    get
		    {
			    return _backingShowEditToolBox;
		    }
		    set
		    {
			    CheckForPropertyChange(ShowEditToolBoxPropertyName, ref _backingShowEditToolBox, value);
		    }
	    }
    }
}
