/*
 * Makes a toggle button step through its states in its own order on each click: checked goes to
 * unchecked, unchecked goes to indeterminate only when the button is three-state, and
 * indeterminate goes to checked. A captured local variable holds the state this order starts from;
 * it is refreshed after each click and after each state event. The handling runs from each Loaded
 * until the next Unloaded.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace BELSATEC.Components
{
  public class GeneroClickOrder : Behavior<ToggleButton>
  {
    private IDisposable _subscription;

    protected override void OnAttached()
    {
      base.OnAttached();

      var isChecked = AssociatedObject.IsChecked;
      var clickHandling = Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Click")
		              .Do(e => {
          						const bool on = true;
									  switch (isChecked)
									  {
										  case on:
											  AssociatedObject.IsChecked = false;
											  break;
											
										  case false:
                                              // Without three-state, an unchecked button is left
                                              // as this handler finds it.
                                              if (AssociatedObject.IsThreeState)
											    AssociatedObject.IsChecked = null;
											  break;

										  default: // null => check
											  AssociatedObject.IsChecked = true;
											  break;
									  }
									  // Recorded so the next click starts from the state this
									  // click produced.
									  isChecked = AssociatedObject.IsChecked;
		              });
      // The update is queued on the dispatcher rather than done at once, so it runs after the
      // event being handled has finished.
      var stateChanges = Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Checked")
        .Merge(Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Unchecked"))
        .Merge(Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Indeterminate"))
		      .Do(e => { AssociatedObject.Dispatcher.BeginInvoke(() => { isChecked = AssociatedObject.IsChecked; }); });

      var clicks = clickHandling.Merge(stateChanges).TakeUntil(Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Unloaded"));
      // Unloading ends the clicks; each load starts them again from the box's state then. Kept so
      // that detaching ends them too.
      _subscription = Observable.FromEventPattern<RoutedEventArgs>(AssociatedObject, "Loaded")
        .Do(e => { isChecked = AssociatedObject.IsChecked; })
        .Select(e => clicks).StartWith(clicks).Switch().Subscribe();
    }

    protected override void OnDetaching()
    {
      // Ends the current handling even if the button is still loaded.
      _subscription.Dispose();
      base.OnDetaching();
    }
  }
}
