/*
 * Wraps one SpeechRecognitionEngine that listens for a list of words supplied by the caller and
 * reports each recognized phrase through OnProcessCommand. InitializeSpeech creates the engine on
 * the default audio input. UpdateSpeechGrammar then merges or removes words, builds a Choices
 * grammar from wordsList and hooks its recognition event. StartSpeech and StopSpeech switch
 * continuous recognition on and off. The engine field, wordsList and bStatus are shared between
 * callers and the short-lived threads that start, stop and tear down recognition, and StartSpeech
 * does nothing until InitializeSpeech and an UpdateSpeechGrammar leaving at least one word have
 * both run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Recognition;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Speech.Synthesis;
using IXVEVO.TouchSmart.InfoviewWindow;

namespace IXVEVO.Voice
{
    public class SpeechSupport
    {
        /// <summary>
        /// Phrases the grammar is built from; StartSpeech refuses to run while this list is empty.
        /// </summary>
        List<string> wordsList = new List<string>();

        private SpeechRecognitionEngine SpeechEngine = null;
        private Grammar gr = null;

        /// <summary>
        /// True while recognition runs; it is set and cleared by the worker threads, not by the
        /// calling thread.
        /// </summary>
        private bool bStatus = false;

        public event ProcessCommand OnProcessCommand = null;

        public delegate void NoArgumentDelegate();

        public delegate void ProcessCommand(string Command);

        /// <summary>
        /// Returns true as soon as the start thread is launched, not once recognition has begun.
        /// Returns false without an engine, while bStatus is already true, or with no words. An
        /// error inside the thread is swallowed and leaves bStatus false.
        /// </summary>
        public bool StartSpeech()
        {
            if (SpeechEngine != null && bStatus == false && wordsList.Count > 0)
            {
                try
                {
                    new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            SpeechEngine.RecognizeAsync(RecognizeMode.Multiple);
                            // Set by the worker thread once the start call succeeded, so a
                            // StopSpeech right after StartSpeech may still see false.
                            bStatus = true;
                        }
                        catch
                        {
                        }
                    })).Start();
                }
                catch (InvalidOperationException)                
                {
                    return true;
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true once the stop thread is launched, and that thread clears bStatus even when
        /// RecognizeAsyncStop throws. Returns false without an engine or while bStatus is still
        /// false.
        /// </summary>
        public bool StopSpeech()
        {
            if (SpeechEngine != null && bStatus == true)
            {
                new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        SpeechEngine.RecognizeAsyncStop();
                    }
                    catch
                    {
                    }
                    bStatus = false;
                })).Start();                
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true only when it creates the engine. A call while an engine exists returns
        /// false, and so does any failure to build it or attach the default audio device.
        /// </summary>
        public bool InitializeSpeech()
        {
            if (SpeechEngine == null)
            {
                try
                {
                    SpeechEngine = new SpeechRecognitionEngine();
                    SpeechEngine.SetInputToDefaultAudioDevice();
                    
                    return true;
                }
                catch(Exception ex)
                {
                    // An engine without its input is not kept, so a later call can try again.
                    if (SpeechEngine != null)
                    {
                        SpeechEngine.Dispose();
                    }
                    SpeechEngine = null;
                    return false;
                }
            }

            return false;
        }

        

        /// <summary>
        /// The engine field is nulled at once, so InitializeSpeech can build a new engine while the
        /// old one is still shutting down on the thread.
        /// </summary>
        public void UninitializeSpeech()
        {
            if (SpeechEngine != null)
            {
                // The thread works on its own reference, since the field is cleared below.
                SpeechRecognitionEngine engine = SpeechEngine;
                Thread st=new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        engine.UnloadAllGrammars();
                        
                        engine.RecognizeAsyncCancel();
                        engine.RecognizeAsyncStop();
                        engine.Dispose();
                    }
                    catch
                    {
                    }
                    // With the words cleared, StartSpeech returns false until UpdateSpeechGrammar
                    // adds words again.
                    wordsList.Clear();

                    gr.SpeechRecognized -= new EventHandler<SpeechRecognizedEventArgs>(gr_SpeechRecognized);

                    bStatus = false;
                }));
                st.Start();
                
                SpeechEngine = null;



                
            }
        }

        /// <summary>
        /// bInclude true merges words into wordsList, and false removes every entry equal to one of
        /// them, ignoring case. Example: {"Play", "Stop"} with words {"stop"} and bInclude false
        /// leaves {"Play"}. Returns true whenever an engine exists, whatever the dispatcher step
        /// below does.
        /// </summary>
        public bool UpdateSpeechGrammar(string[] words, bool bInclude)
        {
            if (SpeechEngine != null)
            {
                if (wordsList == null)
                    wordsList = new List<string>();

                if (bInclude)
                {
                    List<string> addList = new List<string>();
                    addList.AddRange(wordsList);
                    addList.AddRange(words);

                    // Distinct uses the default string comparer, so "Play" and "play" are both
                    // kept.
                    var result = addList.Distinct();

                    wordsList.Clear();
                    wordsList.AddRange(result);

                    addList.Clear();
                }
                else
                {
                    wordsList.RemoveAll(w => words.Where(w2 => { return string.Compare(w, w2, true) == 0; }).Count() > 0);
                }

                if (wordsList.Count > 0)
                {
                    GrammarBuilder gb = new GrammarBuilder(new Choices(wordsList.ToArray()));
                    gr = new Grammar(gb);

                    // The grammars of an earlier update are unloaded before the new one loads.
                    if (SpeechEngine.Grammars.Count > 0)
                        SpeechEngine.UnloadAllGrammars();

                    gr.Enabled = true;

                    SpeechEngine.LoadGrammar(gr);

                    try
                    {
                        // The dictation grammar is loaded and the handler attached on the
                        // application's UI thread. If Invoke throws, the word grammar stays loaded
                        // but without the handler.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new NoArgumentDelegate(() =>
                        {
                            DictationGrammar dg = new DictationGrammar();                               
                            dg.Enabled = true;
                            dg.Name = "default";
                            
                            SpeechEngine.LoadGrammar(dg);                              
                            gr.SpeechRecognized += new EventHandler<SpeechRecognizedEventArgs>(gr_SpeechRecognized);                              
                        }));
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // With no words left, every grammar, the dictation one included, is unloaded.
                    SpeechEngine.UnloadAllGrammars();
                }
                

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Only the word grammar's event is subscribed, so dictation results are not passed on.
        /// </summary>
        void gr_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            if (OnProcessCommand != null)
            {
                OnProcessCommand(e.Result.Text);
            }
        }
    }
}
