/*
 * Describes an external program that can be started from the application, stored as XML attributes
 * and elements, and tracks the one Process started for it. Launch starts the program through the
 * shell and hands the result to the process property. That setter releases any earlier process,
 * drops one that has already exited, and subscribes to Exited so the entry clears itself when the
 * program ends. ReleaseProcess is the one place that clears _process and disposes the handle, and
 * it can ask the main window to close first. IsProgramRunning matches by process name, not by the
 * tracked handle.
 */
using System;
using System.Security.Principal;
using System.Windows;
using System.Xml.Serialization;
using Debug = System.Diagnostics.Debug;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using ProcessWindowStyle = System.Diagnostics.ProcessWindowStyle;

namespace FRStack.Model
{
    public sealed class ProgramLaunch : IComparable<ProgramLaunch>
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string GlobalProfile { get; set; }
        /// <summary>
        /// 0 is Normal, 1 Minimized and 2 Maximized. ShowName reads any other number as Normal, and
        /// Launch then leaves WindowStyle at its default.
        /// </summary>
        [XmlAttribute]
        public int Show { get; set; }
        [XmlAttribute]
        public bool IsRunningCheck { get; set; }
        [XmlAttribute]
        public bool CloseOnProfileChange { get; set; }
        [XmlElement]
        public string Filename { get; set; }
        [XmlElement]
        public string Arguments { get; set; }
        [XmlAttribute]
        public bool IsMenu { get; set; }

        public ProgramLaunch()
        {}

        /// <summary>
        /// Goes through CopyFrom, so empty strings in source leave this copy's strings null. The
        /// tracked process is not copied.
        /// </summary>
        public ProgramLaunch( ProgramLaunch source )
        {
            CopyFrom( source );
        }

        [XmlIgnore]
        public string ShowName
        {
            get
            {
                switch( Show )
                {
                    case 1: return "Minimized";
                    case 2: return "Maximized";
                    default: return "Normal";
                }
            }
            // An unknown string leaves Show unchanged.
            set
            {
                switch( value )
                {
                    case "Normal": Show = 0; break;
                    case "Minimized": Show = 1; break;
                    case "Maximized": Show = 2; break;
                }
            }
        }

        [XmlIgnore]
        public bool IsProcessLaunched
        {
            // True only while a tracked handle exists. The Exited handler or ReleaseProcess clears
            // it.
            get { return process != null; }
        }

        /// <summary>
        /// When IsRunningCheck is off it returns false without looking. Otherwise any process with
        /// a matching name counts, including ones this entry did not start.
        /// </summary>
        public bool IsProgramRunning()
        {
            System.Diagnostics.Debug.WriteLine( $"IsRunning BEGIN: FileName=\"{Filename}\"; Arguments=\"{Arguments}\"; IsRunningCheck={(IsRunningCheck ? "true" : "false")}" );

            if( !IsRunningCheck )
            {
                return false;
            }

            // The name is Filename without folder or extension, so "C:\Tools\app.exe" looks for
            // processes named "app".
            bool running = System.Diagnostics.Process.GetProcessesByName( System.IO.Path.GetFileNameWithoutExtension( Filename ) ).Length > 0;
            System.Diagnostics.Debug.WriteLine( $"IsRunning END: FileName=\"{Filename}\"; Arguments=\"{Arguments}\" = {(running ? "RUNNING" : "NOT RUNNING")}" );
            return running;
        }

        [XmlIgnore]
        private Process _process;
        [XmlIgnore]
        public Process process
        {
            get { return _process; }
            set
            {
                // Assigning the current object again does nothing, which avoids releasing it and
                // subscribing twice.
                if( _process == value ) return;

                if( _process != null )
                {
                    // The old process is released first, and CloseOnProfileChange decides whether
                    // its window is asked to close.
                    ReleaseProcess( CloseOnProfileChange );
                }

                if( value != null )
                {
                    // HasExited can throw, for example when the handle lacks access rights. Any
                    // exception drops the new value.
                    try
                    {
                        if( value.HasExited )
                        {
                            value.Close();
                            value.Dispose();
                            value = null;
                        }
                    }
                    catch { value = null; }
                }

                if( value != null )
                {
                    _process = value;
                    // Exited arrives on a worker thread, so the release is marshalled to the UI
                    // dispatcher. It passes false because the program is already gone. A handler of
                    // a process that has since been replaced releases nothing.
                    _process.Exited += ( sender, e ) =>
                    {
                        if( System.Threading.Thread.CurrentThread == MainWindow.Instance.Dispatcher.Thread )
                        {
                            if( sender == _process ) ReleaseProcess( false );
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke( new Action( () => { if( sender == _process ) ReleaseProcess( false ); } ) );
                        }
                    };
                    // Set after subscribing. If it fails, the process stays tracked but no exit
                    // notice arrives.
                    try { _process.EnableRaisingEvents = true; }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns whether a Process object is now tracked. It is false when Process.Start returns
        /// null or when the program exits before the setter checks it.
        /// </summary>
        public bool Launch()
        {
            ProcessStartInfo si = new ProcessStartInfo();

            si.FileName = Filename;
            if( !string.IsNullOrEmpty( Arguments ) ) { si.Arguments = Arguments; }

            if( Show == 0 ) { si.WindowStyle = ProcessWindowStyle.Normal; }
            else if( Show == 1 ) { si.WindowStyle = ProcessWindowStyle.Minimized; }
            else if( Show == 2 ) { si.WindowStyle = ProcessWindowStyle.Maximized; }

            // Shell execute lets Filename be any file or target the shell can open, not only an
            // executable.
            si.UseShellExecute = true;

            Debug.WriteLine( $"Process.Start: FileName=\"{Filename}\"; Arguments=\"{Arguments}\"" );
            this.process = Process.Start( si );
            return _process != null;
        }

        public void CloseProcess( bool sendwmclose )
        {
            ReleaseProcess( sendwmclose );
        }

        private void ReleaseProcess( bool sendwmclose )
        {
            // _process is cleared before the close attempt. The Exited handler then finds sender
            // differs from _process and does not release a second time.
            Process p = _process;
            _process = null;
            try
            {
                if( p == null ) return;

                if( !p.HasExited && sendwmclose )
                {
                    Debug.WriteLine( $"Process.CloseMainWindow: FileName=\"{Filename}\"; Arguments=\"{Arguments}\"" );
                    p.CloseMainWindow();
                    // Waits at most 10 seconds. If the program is still running after that, the
                    // handle is closed anyway and the program keeps running untracked.
                    p.WaitForExit( 10000 );
                }

                Debug.WriteLine( $"Process.Close: FileName=\"{Filename}\"; Arguments=\"{Arguments}\"" );
                p.Close();
                p.Dispose();
            }
            catch { }
            p = null;
        }

        /// <summary>
        /// Orders entries by Name, ignoring case, for sorting in lists. other is not checked for
        /// null.
        /// </summary>
        public int CompareTo( ProgramLaunch other )
        {
            int ret = string.Compare( Name, other.Name, true );

            return ret;
        }

        /// <summary>
        /// Strings are copied only when non-empty, so blank source fields keep this object's
        /// values. Show and the flags are always copied. Returns this so calls can be chained.
        /// </summary>
        public ProgramLaunch CopyFrom( ProgramLaunch source )
        {
            if( !string.IsNullOrEmpty( source.Name ) ) Name = source.Name;
            if( !string.IsNullOrEmpty( source.GlobalProfile ) ) GlobalProfile = source.GlobalProfile;
            Show = source.Show;
            IsMenu = source.IsMenu;
            CloseOnProfileChange = source.CloseOnProfileChange;
            IsRunningCheck = source.IsRunningCheck;
            if( !string.IsNullOrEmpty( source.Filename ) ) Filename = source.Filename;
            if( !string.IsNullOrEmpty( source.Arguments ) ) Arguments = source.Arguments;
            return this;
        }

        /// <summary>
        /// True when the current Windows identity belongs to the built-in Administrators role.
        /// </summary>
        public static bool IsAdministrator()
        {
            return new WindowsPrincipal( WindowsIdentity.GetCurrent() ).IsInRole( WindowsBuiltInRole.Administrator );
        }

        /// <summary>
        /// False while this program runs as administrator: the programs it launches would then
        /// run with administrator rights too.
        /// </summary>
        public static bool CanLaunchPrograms()
        {
            return !IsAdministrator();
        }
    }
}
