/*
 * Holds two static flags that WPF bindings can follow, and each setter raises
 * StaticPropertyChanged only when the value actually changes.
 */
using System;
using System.ComponentModel;

namespace MagicalFinder.WPF
{
    public static class AppSettings
    {
        private static bool _FindViewVisible;
        public static bool FindViewVisible
        {
            get { return _FindViewVisible; }
            set
            {
                if (value != _FindViewVisible)
                {
                    _FindViewVisible = value;
                    NotifyStaticPropertyChanged("FindViewVisible");
                }
            }
        }

        private static bool _UpdateButtonEnable;
        public static bool UpdateButtonEnable
        {
            get { return _UpdateButtonEnable; }
            set
            {
                if (value != _UpdateButtonEnable)
                {
                    _UpdateButtonEnable = value;
                    NotifyStaticPropertyChanged("UpdateButtonEnable");
                }
            }
        }

        /// <summary>
        /// WPF treats a static event with this name and signature as change notification for the
        /// static properties of the class.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        private static void NotifyStaticPropertyChanged(String propertyName)
        {
            // The sender is null because there is no instance. The name passed must match the
            // property name exactly, or bindings miss the update.
            if (StaticPropertyChanged != null)
                StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
        }
    }
}
