/*
 * Holds the scan options, plus a signal threshold and a mute flag for each of eight meters. The
 * values are stored as XML attributes, and PropertyChanged is raised on every set, even when the
 * value is unchanged. The indexed helpers map meter indexes 0 to 7 onto the numbered properties;
 * the first threshold is named SignalLevel, not SignalLevel1. The helpers go through the
 * properties, so index-based changes notify listeners too. An index outside 0 to 7 reads as false
 * or 0 and is ignored on set.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace FRStack.Model
{
    /// <summary>
    /// Not sealed, and its fields are protected, so a subclass can change values directly without
    /// raising PropertyChanged.
    /// </summary>
    public class ScanSettings : INotifyPropertyChanged
    {
        protected ScanModes _ScanMode;
        protected int _ScanDwell;
        protected int _ScanResume;
        protected int _SignalLevel;

        /// <summary>
        /// Thresholds for meters 2 to 8. The constructor does not set them, so they start at 0,
        /// unlike SignalLevel.
        /// </summary>
        protected int _SignalLevel2;
        protected int _SignalLevel3;
        protected int _SignalLevel4;
        protected int _SignalLevel5;
        protected int _SignalLevel6;
        protected int _SignalLevel7;
        protected int _SignalLevel8;

        /// <summary>
        /// One flag per meter. Meter index 0 maps to MuteEnable1.
        /// </summary>
        protected bool _MuteEnable1;
        protected bool _MuteEnable2;
        protected bool _MuteEnable3;
        protected bool _MuteEnable4;
        protected bool _MuteEnable5;
        protected bool _MuteEnable6;
        protected bool _MuteEnable7;
        protected bool _MuteEnable8;

        /// <summary>
        /// The defaults are dwell 2, resume 2, SignalLevel -90, Pause mode and every mute flag on.
        /// XmlSerializer runs this constructor first, so any attribute missing from saved XML keeps
        /// these defaults.
        /// </summary>
        public ScanSettings()
        {
            _ScanDwell = 2;
            _ScanResume = 2;
            _SignalLevel = -90;
            _ScanMode = ScanModes.Pause;

            _MuteEnable1 = true;
            _MuteEnable2 = true;
            _MuteEnable3 = true;
            _MuteEnable4 = true;
            _MuteEnable5 = true;
            _MuteEnable6 = true;
            _MuteEnable7 = true;
            _MuteEnable8 = true;
        }

        /// <summary>
        /// The numbers are explicit, so reordering members does not change stored values. XmlEnum
        /// without a name writes the member name.
        /// </summary>
        public enum ScanModes
        {
            [XmlEnum]
            Pause = 0,
            [XmlEnum]
            PauseHold = 1,
            [XmlEnum]
            PauseStop = 2,
        }

        [XmlAttribute]
        public ScanModes ScanMode
        {
            get { return _ScanMode; }
            // No equality check is made, so every assignment notifies, even one that repeats the
            // value.
            set { _ScanMode = value; OnPropertyChanged( "ScanMode" ); }
        }

        [XmlAttribute]
        public int ScanDwell
        {
            get { return _ScanDwell; }
            set { _ScanDwell = value; OnPropertyChanged( "ScanDwell" ); }
        }

        [XmlAttribute]
        public int ScanResume
        {
            get { return _ScanResume; }
            set { _ScanResume = value; OnPropertyChanged( "ScanResume" ); }
        }

        [XmlAttribute]
        public int SignalLevel
        {
            get { return _SignalLevel; }
            set { _SignalLevel = value; OnPropertyChanged( "SignalLevel" ); }
        }

        [XmlAttribute]
        public int SignalLevel2
        {
            get { return _SignalLevel2; }
            set { _SignalLevel2 = value; OnPropertyChanged( "SignalLevel2" ); }
        }

        [XmlAttribute]
        public int SignalLevel3
        {
            get { return _SignalLevel3; }
            set { _SignalLevel3 = value; OnPropertyChanged( "SignalLevel3" ); }
        }

        [XmlAttribute]
        public int SignalLevel4
        {
            get { return _SignalLevel4; }
            set { _SignalLevel4 = value; OnPropertyChanged( "SignalLevel4" ); }
        }

        [XmlAttribute]
        public int SignalLevel5
        {
            get { return _SignalLevel5; }
            set { _SignalLevel5 = value; OnPropertyChanged( "SignalLevel5" ); }
        }

        [XmlAttribute]
        public int SignalLevel6
        {
            get { return _SignalLevel6; }
            set { _SignalLevel6 = value; OnPropertyChanged( "SignalLevel6" ); }
        }

        [XmlAttribute]
        public int SignalLevel7
        {
            get { return _SignalLevel7; }
            set { _SignalLevel7 = value; OnPropertyChanged( "SignalLevel7" ); }
        }

        [XmlAttribute]
        public int SignalLevel8
        {
            get { return _SignalLevel8; }
            set { _SignalLevel8 = value; OnPropertyChanged( "SignalLevel8" ); }
        }

        [XmlAttribute]
        public bool MuteEnable1
        {
            get { return _MuteEnable1; }
            set { _MuteEnable1 = value; OnPropertyChanged( "MuteEnable1" ); }
        }

        [XmlAttribute]
        public bool MuteEnable2
        {
            get { return _MuteEnable2; }
            set { _MuteEnable2 = value; OnPropertyChanged( "MuteEnable2" ); }
        }

        [XmlAttribute]
        public bool MuteEnable3
        {
            get { return _MuteEnable3; }
            set { _MuteEnable3 = value; OnPropertyChanged( "MuteEnable3" ); }
        }

        [XmlAttribute]
        public bool MuteEnable4
        {
            get { return _MuteEnable4; }
            set { _MuteEnable4 = value; OnPropertyChanged( "MuteEnable4" ); }
        }

        [XmlAttribute]
        public bool MuteEnable5
        {
            get { return _MuteEnable5; }
            set { _MuteEnable5 = value; OnPropertyChanged( "MuteEnable5" ); }
        }

        [XmlAttribute]
        public bool MuteEnable6
        {
            get { return _MuteEnable6; }
            set { _MuteEnable6 = value; OnPropertyChanged( "MuteEnable6" ); }
        }

        [XmlAttribute]
        public bool MuteEnable7
        {
            get { return _MuteEnable7; }
            set { _MuteEnable7 = value; OnPropertyChanged( "MuteEnable7" ); }
        }

        [XmlAttribute]
        public bool MuteEnable8
        {
            get { return _MuteEnable8; }
            set { _MuteEnable8 = value; OnPropertyChanged( "MuteEnable8" ); }
        }

        /// <summary>
        /// Index 0 reads MuteEnable1 and index 7 reads MuteEnable8. Any other index, such as 8 or
        /// -1, returns false, as if muting were off.
        /// </summary>
        public bool GetMuteEnable( int meterindex )
        {
            switch( meterindex )
            {
                case 0: return MuteEnable1;
                case 1: return MuteEnable2;
                case 2: return MuteEnable3;
                case 3: return MuteEnable4;
                case 4: return MuteEnable5;
                case 5: return MuteEnable6;
                case 6: return MuteEnable7;
                case 7: return MuteEnable8;
            }

            return false;
        }

        /// <summary>
        /// An index outside 0 to 7 changes nothing and raises no event.
        /// </summary>
        public void SetMuteEnable( int meterindex, bool val )
        {
            switch( meterindex )
            {
                case 0: MuteEnable1 = val; break;
                case 1: MuteEnable2 = val; break;
                case 2: MuteEnable3 = val; break;
                case 3: MuteEnable4 = val; break;
                case 4: MuteEnable5 = val; break;
                case 5: MuteEnable6 = val; break;
                case 6: MuteEnable7 = val; break;
                case 7: MuteEnable8 = val; break;
            }
        }

        /// <summary>
        /// Index 0 returns SignalLevel and index 1 returns SignalLevel2. An out-of-range index
        /// returns 0, which looks the same as an unset threshold on meters 2 to 8.
        /// </summary>
        public int GetSignalLevelByIndex( int meterindex )
        {
            int signalLevel = 0;

            switch( meterindex )
            {
                case 0: signalLevel = SignalLevel; break;
                case 1: signalLevel = SignalLevel2; break;
                case 2: signalLevel = SignalLevel3; break;
                case 3: signalLevel = SignalLevel4; break;
                case 4: signalLevel = SignalLevel5; break;
                case 5: signalLevel = SignalLevel6; break;
                case 6: signalLevel = SignalLevel7; break;
                case 7: signalLevel = SignalLevel8; break;
            }
            return signalLevel;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised on whichever thread set the property.
        /// </summary>
        protected void OnPropertyChanged( string name )
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( name ) );
        }
    }
}
