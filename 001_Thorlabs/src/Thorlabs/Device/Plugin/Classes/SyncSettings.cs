/*
 * Bindable sync settings for four sync sources: manual, external, internal and triggered. Each
 * source has a mode selection byte, a float delay and a delay unit byte. The default constructor
 * sets all twelve to zero, and the copy constructor takes all twelve from another instance, always
 * through the property setters. Each setter uses SetProperty, so bound views hear about a change
 * only when the new value differs from the stored one.
 */
using Prism.Mvvm;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.Classes
{
    public class SyncSettings : BindableBase
    {
        #region Variables
        /// <summary>
        /// Manual group: mode and unit are byte codes from 0 to 255, and the delay is a
        /// single-precision float.
        /// </summary>
        private byte _manualSyncModeSel;
        private float _manualSyncDelay;
        private byte _manualSyncDelayUnit;

        /// <summary>
        /// External group, with the same three types as the manual group.
        /// </summary>
        private byte _externalSyncModeSel;
        private float _externalSyncDelay;
        private byte _externalSyncDelayUnit;

        /// <summary>
        /// Internal group, with the same three types.
        /// </summary>
        private byte _internalSyncModeSel;
        private float _internalSyncDelay;
        private byte _internalSyncDelayUnit;

        /// <summary>
        /// Triggered group, with the same three types.
        /// </summary>
        private byte _triggeredSyncModeSel;
        private float _triggeredSyncDelay;
        private byte _triggeredSyncDelayUnit;

        #endregion Variables

        public SyncSettings()
        {
            // The fields already start at zero, so these assignments leave every value as it was
            // and SetProperty raises no PropertyChanged for any of them.
            this.ManualSyncModeSel = 0;
            this.ManualSyncDelay = 0.0f;
            this.ManualSyncDelayUnit = 0;

            this.ExternalSyncModeSel = 0;
            this.ExternalSyncDelay = 0.0f;
            this.ExternalSyncDelayUnit = 0;

            this.InternalSyncModeSel = 0;
            this.InternalSyncDelay = 0.0f;
            this.InternalSyncDelayUnit = 0;

            this.TriggeredSyncModeSel = 0;
            this.TriggeredSyncDelay = 0.0f;
            this.TriggeredSyncDelayUnit = 0;
        }

        public SyncSettings(SyncSettings sync_settings)
        {
            // A null source throws on this first read. Otherwise each group is copied in the order
            // the fields are declared.
            this.ManualSyncModeSel = sync_settings.ManualSyncModeSel;
            this.ManualSyncDelay = sync_settings.ManualSyncDelay;
            this.ManualSyncDelayUnit = sync_settings.ManualSyncDelayUnit;

            this.ExternalSyncModeSel = sync_settings.ExternalSyncModeSel;
            this.ExternalSyncDelay = sync_settings.ExternalSyncDelay;
            this.ExternalSyncDelayUnit = sync_settings.ExternalSyncDelayUnit;

            this.InternalSyncModeSel = sync_settings.InternalSyncModeSel;
            this.InternalSyncDelay = sync_settings.InternalSyncDelay;
            this.InternalSyncDelayUnit = sync_settings.InternalSyncDelayUnit;

            this.TriggeredSyncModeSel = sync_settings.TriggeredSyncModeSel;
            this.TriggeredSyncDelay = sync_settings.TriggeredSyncDelay;
            this.TriggeredSyncDelayUnit = sync_settings.TriggeredSyncDelayUnit;
        }

        #region Properties
        public byte ManualSyncModeSel
        {
            get
            {
                return _manualSyncModeSel;
            }
            set
            {
                // Stores the value and raises PropertyChanged with the property's own name when it
                // changes; all twelve setters work this way.
                this.SetProperty(ref _manualSyncModeSel, value);
            }
        }

        public float ManualSyncDelay
        {
            get
            {
                return _manualSyncDelay;
            }
            set
            {
                // Float comparison is exact: assigning 1.5f twice notifies once, while 1.5f
                // followed by 1.5000001f notifies twice.
                this.SetProperty(ref _manualSyncDelay, value);
            }
        }

        public byte ManualSyncDelayUnit
        {
            get
            {
                return _manualSyncDelayUnit;
            }
            set
            {
                // The unit code is stored as given; nothing here checks it against the delay or
                // the mode.
                this.SetProperty(ref _manualSyncDelayUnit, value);
            }
        }

        public byte ExternalSyncModeSel
        {
            get
            {
                return _externalSyncModeSel;
            }
            set
            {
                this.SetProperty(ref _externalSyncModeSel, value);
            }
        }

        public float ExternalSyncDelay
        {
            get
            {
                return _externalSyncDelay;
            }
            set
            {
                // Same exact float comparison as the manual delay; the internal and triggered
                // delays follow it too.
                this.SetProperty(ref _externalSyncDelay, value);
            }
        }

        public byte ExternalSyncDelayUnit
        {
            get
            {
                return _externalSyncDelayUnit;
            }
            set
            {
                this.SetProperty(ref _externalSyncDelayUnit, value);
            }
        }

        public byte InternalSyncModeSel
        {
            get
            {
                return _internalSyncModeSel;
            }
            set
            {
                this.SetProperty(ref _internalSyncModeSel, value);
            }
        }

        public float InternalSyncDelay
        {
            get
            {
                return _internalSyncDelay;
            }
            set
            {
                this.SetProperty(ref _internalSyncDelay, value);
            }
        }

        public byte InternalSyncDelayUnit
        {
            get
            {
                return _internalSyncDelayUnit;
            }
            set
            {
                this.SetProperty(ref _internalSyncDelayUnit, value);
            }
        }

        public byte TriggeredSyncModeSel
        {
            get
            {
                return _triggeredSyncModeSel;
            }
            set
            {
                this.SetProperty(ref _triggeredSyncModeSel, value);
            }
        }

        public float TriggeredSyncDelay
        {
            get
            {
                return _triggeredSyncDelay;
            }
            set
            {
                this.SetProperty(ref _triggeredSyncDelay, value);
            }
        }

        public byte TriggeredSyncDelayUnit
        {
            get
            {
                return _triggeredSyncDelayUnit;
            }
            set
            {
                // Last of the twelve setters, with the same change-only notification as the rest.
                this.SetProperty(ref _triggeredSyncDelayUnit, value);
            }
        }
        #endregion Properties
    }
}
