/*
 * Carries sizing settings for a widget. Width and height each have an enabled flag, a string hint
 * and a SizePolicy, and width also has a sample hint with no height counterpart. Every property is
 * a plain stored value passed through CheckForPropertyChange with its name constant, and nothing
 * here derives one property from another.
 */
using System.ComponentModel;
using System.Linq;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    public class LayoutPolicy : ViewModel
    {
        #region Property names

        public const string IsWidthEnabledPropertyName = "IsWidthEnabled";
        public const string IsHeightEnabledPropertyName = "IsHeightEnabled";
        public const string WidthHintPropertyName = "WidthHint";
        public const string WidthSampleHintPropertyName = "WidthSampleHint";
        public const string WidthPolicyPropertyName = "WidthPolicy";
        public const string HeightHintPropertyName = "HeightHint";
        public const string HeightPolicyPropertyName = "HeightPolicy";

        #endregion

        #region Backing fields

        /// <summary>
        /// These initializers start both axes enabled and with SizePolicy.All. The DefaultValue
        /// attributes on the properties repeat these values, so a layout that omits them matches
        /// the default.
        /// </summary>
        private bool _backingIsWidthEnabled = true;     // Default
        private bool _backingIsHeightEnabled = true;    // Default
        /// <summary>
        /// The hint strings start as null and are stored as given, with no parsing or checking in
        /// this class.
        /// </summary>
        private string _backingWidthHint;
        private string _backingWidthSampleHint;
        private SizePolicy _backingWidthPolicy = SizePolicy.All;    // DefaultValue
        private string _backingHeightHint;
        private SizePolicy _backingHeightPolicy = SizePolicy.All;   // DefaultValue

        #endregion

        #region Properties

        /// <summary>
        /// The width settings are independent of one another here: turning width off does not reset
        /// its policy or hints.
        /// </summary>
        [DefaultValue(true)]
        public bool IsWidthEnabled
        {
            get { return _backingIsWidthEnabled; }
            set
            {
                CheckForPropertyChange(IsWidthEnabledPropertyName,
                                       ref _backingIsWidthEnabled, value);
            }
        }

        [DefaultValue(true)]
        public bool IsHeightEnabled
        {
            get { return _backingIsHeightEnabled; }
            set
            {
                CheckForPropertyChange(IsHeightEnabledPropertyName,
                                       ref _backingIsHeightEnabled, value); ;
            }
        }

        public string WidthHint
        {
            get { return _backingWidthHint; }
            set
            {
                CheckForPropertyChange(WidthHintPropertyName,
                                       ref _backingWidthHint, value);
            }
        }

        /// <summary>
        /// Only width has a sample hint; there is no HeightSampleHint.
        /// </summary>
        public string WidthSampleHint
        {
            get { return _backingWidthSampleHint; }
            set
            {
                CheckForPropertyChange(WidthSampleHintPropertyName,
                                       ref _backingWidthSampleHint, value);
            }
        }

        [DefaultValue(SizePolicy.All)]
        public SizePolicy WidthPolicy
        {
            get { return _backingWidthPolicy; }
            set
            {
                CheckForPropertyChange(WidthPolicyPropertyName,
                    ref _backingWidthPolicy, value);
            }
        }

        public string HeightHint
        {
            get { return _backingHeightHint; }
            set
            {
                CheckForPropertyChange(HeightHintPropertyName,
                                       ref _backingHeightHint, value);
            }
        }

        [DefaultValue(SizePolicy.All)]
        public SizePolicy HeightPolicy
        {
            get { return _backingHeightPolicy; }
            set 
            {
                CheckForPropertyChange(HeightPolicyPropertyName,
                    ref _backingHeightPolicy, value);
            }
        } 

        #endregion
    }
}
