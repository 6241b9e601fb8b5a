using System.Windows;
using System.Windows.Controls;
using IXVEVO.Voice;

namespace IXVEVO.Visuals
{
    /// <summary>
    /// The voice-help panel: while it is shown, the program listens for its command words and
    /// lists them.
    /// </summary>
    public partial class SpeechControl : UserControl
    {
        /// <summary>
        /// The words, each the name of an action the program has.
        /// </summary>
        public static readonly string[] Commands = { "clear", "print", "tags", "folders" };

        private readonly SpeechSupport Speech = new SpeechSupport();
        private bool SpeechReady;

        /// <summary>
        /// Raised on the UI thread with each recognised command word.
        /// </summary>
        public event SpeechSupport.ProcessCommand CommandRecognized;

        public SpeechControl()
        {
            InitializeComponent();
            CommandList.ItemsSource = Commands;
            Speech.OnProcessCommand += new SpeechSupport.ProcessCommand(Speech_OnProcessCommand);
        }

        private void SpeechControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                Speech.StopSpeech();
                return;
            }
            if (!SpeechReady)
            {
                SpeechReady = Speech.InitializeSpeech() && Speech.UpdateSpeechGrammar(Commands, true);
            }
            Speech.StartSpeech();
        }

        private void Speech_OnProcessCommand(string command)
        {
            Dispatcher.BeginInvoke(new SpeechSupport.ProcessCommand(RaiseCommandRecognized), command);
        }

        private void RaiseCommandRecognized(string command)
        {
            if (CommandRecognized != null)
            {
                CommandRecognized(command);
            }
        }

        /// <summary>
        /// Stops listening and lets the recognizer go, as the program exits. Only a recognizer
        /// that got its grammar is let go: releasing one without it fails.
        /// </summary>
        public void Close()
        {
            Speech.StopSpeech();
            if (SpeechReady)
            {
                Speech.UninitializeSpeech();
            }
        }
    }
}
