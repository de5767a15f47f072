using System;
using System.ComponentModel;

namespace Fdi.Ui
{
    /// <summary>
    /// Provides a set of settings for the UID such as the specialist mode and the UID layout.
    /// </summary>
    public sealed class UidSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The specialist flag is the only mutable state and the only one that raises
        /// PropertyChanged; the validation flag and the layout settings are fixed once constructed.
        /// </summary>
        private bool _specialist;
        private readonly bool _validateUidInput;
        private readonly UidLayoutSettings _layoutSettings;

        /// <summary>
        /// Creates an instance of <see cref="UidSettings"/>.
        /// </summary>
        /// <param name="isSpecialist">The specialist mode for UID, <c>true</c> for specialist, otherwise <c>false</c>.</param>
        /// <param name="layoutSettings">Specified the UID and uipplugin layout settings.</param>
        public UidSettings(bool isSpecialist, UidLayoutSettings layoutSettings)
        {
            // Layout settings are required because LayoutSettings hands this reference out without
            // any further check.
            if (layoutSettings == null)
            {
                throw new ArgumentNullException("layoutSettings");
            }
            // Setting through the property raises PropertyChanged, but no handler can be attached
            // during construction, so nobody is notified of the initial value.
            this.Specialist = isSpecialist;
            this._layoutSettings = layoutSettings;
            // This overload always turns input validation on; only the three-argument overload can
            // turn it off.
            this._validateUidInput = true;
        }

        /// <summary>
        /// Creates an instance of <see cref="UidSettings"/>.
        /// </summary>
        /// <param name="isSpecialist">The specialist mode for UID, <c>true</c> for specialist, otherwise <c>false</c>.</param>
        /// <param name="layoutSettings">Specified the UID and uipplugin layout settings.</param>
        /// <param name="validateUidInput">Determines if input validity should be checked.<c>true</c> to check, <c>false</c> not to check.</param>
        public UidSettings(bool isSpecialist, UidLayoutSettings layoutSettings, bool validateUidInput)
        {
            if (layoutSettings == null)
            {
                throw new ArgumentNullException("layoutSettings");
            }
            this.Specialist = isSpecialist;
            this._layoutSettings = layoutSettings;
            this._validateUidInput = validateUidInput;
        }

        /// <summary>
        /// Gets or sets the specialist mode for UID, <c>true</c> for specialist, otherwise <c>false</c>.
        /// </summary>
        public bool Specialist
        {
            get { return this._specialist; }
            set
            {
                this._specialist = value;
                // Raised on every set, even when the new value equals the old one.
                this.OnPropertyChanged("Specialist");
            }
        }

        /// <summary>
        /// Gets if input to UID should be checked for validity.It may be that value showed on UID
        /// is not same as the actual value of the device.So we need to be strict when parameter is
        /// being written for validity checking.
        /// </summary>
        public bool ValidateUidInput { get { return this._validateUidInput; } }

        /// <summary>
        /// Gets the UID and uipplugin layout settings.
        /// </summary>
        public UidLayoutSettings LayoutSettings { get { return this._layoutSettings; } }

        /// <summary>
        /// Occurs when a property has been changed in this settings instance.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached; with none, a set is silent.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
