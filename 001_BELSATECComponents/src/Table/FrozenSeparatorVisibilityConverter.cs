/*
 * Computes the visibility of a frozen-column separator for a TableColumn view model. The value is
 * computed at once and recomputed when the table property for the chosen side changes. Disposing
 * the returned object ends that subscription, and other view models return nothing.
 */
using BELSATEC.Core;
using System;
using System.Windows;

namespace BELSATEC.Components.Table
{
    public class FrozenSeparatorVisibilityConverter : IComputedPropertyConverter
    {
        #region Properties
        public FrozenSeparatorPosition Position { get; set; }
        #endregion

        #region Methods
        public IDisposable Convert(ComputedPropertyContext property)
        {
            var column = property.ViewModel as ViewModels.TableColumn;
            if (column != null)
            {
                property.ConvertedValue = ConvertToVisibility(column);

                // Position is read here to pick which table property is watched, so only the
                // frozen column of one side is observed.
                return NotifyPropertyChangedObservable.FromNotifyPropertyChanged(column.Table,
                    new[]
                    {
                        Position == FrozenSeparatorPosition.Left ?
                            "LeftFrozenColumn" :
                            "RightFrozenColumn"
                    })
                    .Subscribe(_ => property.ConvertedValue = ConvertToVisibility(column));
            }

            return null;    
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Example: with Position Left and column B as the table's LeftFrozenColumn, B's separator
        /// is Visible unless B is collapsed, while column A gets Collapsed.
        /// </summary>
        private Visibility ConvertToVisibility(ViewModels.TableColumn column)
        {
            if (column.Visibility == Visibility.Collapsed)
            {
                return Visibility.Collapsed;
            }

            if (Position == FrozenSeparatorPosition.Left)
            {
                if (column != column.Table.LeftFrozenColumn)
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
            else if (column != column.Table.RightFrozenColumn)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
        #endregion
    }
}
