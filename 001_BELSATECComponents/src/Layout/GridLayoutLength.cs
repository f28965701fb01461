/*
 * Immutable length for grid rows and columns with four kinds: pixel, star, auto and container.
 * Construction rejects NaN, infinite and negative values and any other unit type. Auto and
 * container lengths always store 1.0 whatever value is passed, so equality, hashing and Value
 * treat all auto lengths as one value and all container lengths as another. ToString renders each
 * kind in a fixed, culture-invariant form.
 */
using System;
using System.Globalization;
using System.Text;

namespace BELSATEC.Components.Layout
{
    public struct GridLayoutLength
    {
        private const double Default = 1.0;
        private double _unitValue;
        private GridLayoutUnitType _unitType;
        private static readonly GridLayoutLength s_auto;
        private static readonly GridLayoutLength s_container;
        static GridLayoutLength()
        {
            GridLayoutLength.s_auto = new GridLayoutLength(Default, GridLayoutUnitType.Auto);
            GridLayoutLength.s_container = new GridLayoutLength(Default, GridLayoutUnitType.Container);
        }

        public GridLayoutLength(double pixels)
            : this(pixels, GridLayoutUnitType.Pixel)
        {
        }

        public GridLayoutLength(double value, GridLayoutUnitType type)
        {
            // Zero passes; only NaN, infinity and values below zero throw.
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
            {
                throw new ArgumentException("The argument is invalid.", "value");
            }
            else
            {
                switch (type)
                {
                    case GridLayoutUnitType.Auto:
                    case GridLayoutUnitType.Pixel:
                    case GridLayoutUnitType.Star:
                    case GridLayoutUnitType.Container:
                        break;
                    default:
                        throw new ArgumentException("The argument is invalid.", "type");
                }
                // Example: new GridLayoutLength(5, Auto) stores 1.0, so it equals
                // GridLayoutLength.Auto.
                this._unitValue = (type == GridLayoutUnitType.Auto || type == GridLayoutUnitType.Container) ? Default : value;
                this._unitType = type;
            }
        }

        public static bool operator ==(GridLayoutLength gl1, GridLayoutLength gl2)
        {
            // Compares the kind and Value, so 2 star and 2 pixels differ, while any two auto
            // lengths are always equal.
            return gl1.GridLayoutUnitType == gl2.GridLayoutUnitType
                && gl1.Value == gl2.Value;
        }

        public static bool operator !=(GridLayoutLength gl1, GridLayoutLength gl2)
        {
            return gl1.GridLayoutUnitType != gl2.GridLayoutUnitType
                || gl1.Value != gl2.Value;
        }

        public override bool Equals(object oCompare)
        {
            if (oCompare is GridLayoutLength)
            {
                GridLayoutLength l = (GridLayoutLength)oCompare;
                return (this == l);
            }
            return false;
        }

        public bool Equals(GridLayoutLength gridLayoutLength)
        {
            return (this == gridLayoutLength);
        }

        public override int GetHashCode()
        {
            // Truncates the value before adding the kind, so 40.2 and 40.7 pixels share a hash.
            // Equal lengths still always hash alike.
            return (int)(this._unitValue) + (int)(this._unitType);
        }

        /// <summary>
        /// Pixel is the only kind this reports as absolute.
        /// </summary>
        public bool IsAbsolute
        {
            get { return this._unitType == GridLayoutUnitType.Pixel; }
        }

        public bool IsAuto
        {
            get { return this._unitType == GridLayoutUnitType.Auto; }
        }

        public bool IsStar
        {
            get { return this._unitType == GridLayoutUnitType.Star; }
        }

        public bool IsContainer
        {
            get { return this._unitType == GridLayoutUnitType.Container; }
        }

        public double Value
        {
            get
            {
                if (_unitType == GridLayoutUnitType.Auto || _unitType == GridLayoutUnitType.Container)
                {
                    // Auto and Container report the shared default of 1.0 instead of their own
                    // field, which the constructor already set to the same number.
                    return s_auto._unitValue;
                }
                return this._unitValue;
            }
        }

        public GridLayoutUnitType GridLayoutUnitType
        {
            get { return this._unitType; }
        }

        public override string ToString()
        {
            return ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Examples: Pixel 40 gives "40", Star 2.5 gives "2.5*" in the invariant culture, and Auto
        /// gives "Auto". The builder capacities are only initial buffer sizes.
        /// </summary>
        internal string ToString(CultureInfo cultureInfo)
        {
            StringBuilder stringBuilder;
            if (_unitType == GridLayoutUnitType.Auto)
            {
                stringBuilder = new StringBuilder(4);
                stringBuilder.Append("Auto");
            }
            else if (_unitType == GridLayoutUnitType.Container)
            {
                stringBuilder = new StringBuilder(9);
                stringBuilder.Append("Container");
            }
            else if (_unitType == GridLayoutUnitType.Pixel)
            {
                stringBuilder = new StringBuilder(12);
                stringBuilder.Append(Convert.ToString(_unitValue, cultureInfo));
            }
            else
            {
                stringBuilder = new StringBuilder(13);
                stringBuilder.Append(Convert.ToString(_unitValue, cultureInfo));
                stringBuilder.Append("*");
            }
            return stringBuilder.ToString();
        }

        public static GridLayoutLength Auto
        {
            get { return s_auto; }
        }
        public static GridLayoutLength Container
        {
            get { return s_container; }
        }
    }
}
