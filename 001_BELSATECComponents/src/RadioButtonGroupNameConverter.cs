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
                    // The name is given again whenever the group's items change.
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
        /// The buttons of a group share its name, given out once from the counter; in a queryable
        /// group several can be checked, so each button gets a name of its own.
        /// </summary>
        private static string ConvertToGroupName(
            SelectableItem item,
            RadioGroup radioGroup)
        {
            if (radioGroup.IsQueryable)
                return (_idGenerator++).ToString();

            if (radioGroup.GroupName == null)
                radioGroup.GroupName = (_idGenerator++).ToString();
            return radioGroup.GroupName;
        }

        public void ConvertBack(
            ComputedPropertyContext property)
        {
            throw new NotImplementedException();
        }
    }
}
