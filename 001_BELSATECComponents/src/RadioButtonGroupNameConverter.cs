using BELSATEC.Core;
using BELSATEC.ViewModels;
using System;
using System.Reactive.Linq;

namespace BELSATEC.Components
{
    /// <summary>
    /// This property converter converts a radio group
    /// to the string name that the buttons will use.
    ///
    /// This function is the "glue" that makes a group
    /// of buttons act like a set of radio buttons
    /// associated for a specific question.
    ///
    /// </summary>
    public class RadioButtonGroupNameConverter : IComputedPropertyConverter
    {
        /// <summary>
        /// Static and shared by every converter, so each group name it gives out is unique for the
        /// process.
        /// </summary>
        private static uint _idGenerator = 0;
        public IDisposable Convert(ComputedPropertyContext property)
        {
            var item =
                property.ViewModel as SelectableItem;
            if (item != null)
            {
                var radioGroup =
                    item.Selector as RadioGroup;
                if (radioGroup != null)
                {
                    // A new id is handed out on each call and whenever the group's items change,
                    // so a group's buttons share a name only if every item's conversion runs again
                    // with the same count.
                    property.ConvertedValue =
                        ConvertToGroupName(item, radioGroup);

                    var obs =
                        Observable.FromEventPattern(
                            radioGroup.Items, "CollectionChanged");

                    return
                        obs.Subscribe(
                            _ => property.ConvertedValue =
                                ConvertToGroupName(item, radioGroup));
                }
            }

            return null;
        }

        /// <summary>
        /// The item and group are not used; the name comes only from the counter.
        /// </summary>
        private static string ConvertToGroupName(
            SelectableItem item,
            RadioGroup radioGroup)
        {
            var id = _idGenerator++;
            return id.ToString();
        }

        public void ConvertBack(
            ComputedPropertyContext property)
        {
            throw new NotImplementedException();
        }
    }
}
