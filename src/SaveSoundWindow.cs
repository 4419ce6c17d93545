using System;
using Gtk;
using Glade;
using Mono.Unix;
using System.IO;


namespace AmicEditor
{
	/// <summary>
	/// Save sound window. This is a custom gtk dialog to choose a new sound file.
	/// </summary>
	public class SaveSoundWindow : Gtk.Dialog
	{
		// Interface components.
		
		[Widget] Gtk.Dialog ChooseFile;
		[Widget] Gtk.Button btCancel;
		[Widget] Gtk.Button BtOk;
		
		[Widget] Gtk.Button BtPlay;
		[Widget] Gtk.Button BtStop;
		
		//File chooser
		[Widget] Gtk.FileChooserWidget SoundSelectorWidget = new FileChooserWidget(FileChooserAction.Open);
		
		/// <summary>
		/// Only the directory part of this path is used, to decide whether the chosen file is
		/// already in the gallery and where to copy it.
		/// </summary>
		string orig_audio = String.Empty;

	    /// <summary>
	    /// Initializes a new instance of the <see cref="SaveSoundWindow"/> class, which contains a custom dialog to load a new soundfile.
	    /// </summary>
	    /// <param name='path'>
	    /// Path to the actual sound file
	    /// </param>
		public SaveSoundWindow (string path)
		{
			// Each dialog runs its own nested main loop, so the toolkit is initialised here and
			// Show blocks until a handler calls Application.Quit.
			Application.Init ();
			Glade.XML gxml = new Glade.XML (null, "SaveSoundWindow.glade", "ChooseFile", null);

			Console.WriteLine (path);
			
			// Autoconnect binds the [Widget] fields by name from the glade file, so the widgets
			// must not be used before this line and field names must match the glade ids.
			gxml.Autoconnect (this);
			orig_audio = path;

			// Preselects the current sound, so its directory is where the chooser opens.
			SoundSelectorWidget.SetFilename (path);

			// Signals
			btCancel.Clicked += HandleBtCancelClicked;
			BtOk.Clicked += HandleBtOkClicked;
			BtPlay.Clicked += HandleBtPlayClicked;
			BtStop.Clicked += HandleBtStopClicked;
		}

        /// <summary>
        /// Handles the BtStopClicked event. It does nothing.
        /// </summary>
        /// <param name='sender'>
        /// Sender.
        /// </param>
        /// <param name='e'>
        /// Event arguments.
        /// </param>
		void HandleBtStopClicked (object sender, EventArgs e)
		{
		}

        /// <summary>
        /// Handles the BtPlayClicked event, which writes to the console whether the selected file is an audio file.
        /// </summary>
        /// <param name='sender'>
        /// Sender.
        /// </param>
        /// <param name='e'>
        /// Event arguments.
        /// </param>
		void HandleBtPlayClicked (object sender, EventArgs e)
		{
			Magic m = new Magic();
			Console.WriteLine("Play... " + SoundSelectorWidget.Filename);
			if (m.isAudioFile(SoundSelectorWidget.Filename)){
				Console.WriteLine(SoundSelectorWidget.Filename + " és un arxiu d'audio!");
			}else{
				Console.WriteLine(SoundSelectorWidget.Filename + " NO és un arxiu d'àudio!");
			}
		}

        /// <summary>
        /// Handles the BtOkClicked event, which copies a valid audio file into the directory of the actual sound file and selects it.
        /// </summary>
        /// <param name='sender'>
        /// Sender.
        /// </param>
        /// <param name='e'>
        /// Event arguments.
        /// </param>
		void HandleBtOkClicked (object sender, EventArgs e)
		{
			// Outside the try, so an exception from the header check is not caught by the handler
			// below.
			Magic m = new Magic();
						
			// The file chosen is an audio file
			if (m.isAudioFile(SoundSelectorWidget.Filename)){
				// Every failure in the copy path ends up in the catch below and only reaches the
				// console, so the dialog stays open with no message.
				try{
					// The file is in a different directory from the actual sound
					if (SoundSelectorWidget.Filename.Substring(0, SoundSelectorWidget.Filename.LastIndexOf("/")) != orig_audio.Substring(0, orig_audio.LastIndexOf("/"))){
						// Extracts the file name, with its leading separator
						int startindex = SoundSelectorWidget.Filename.LastIndexOf("/");
						int totallength = SoundSelectorWidget.Filename.Length;
						// The length starts at the last "/", so the slash is kept: for
						// "/home/a/dog.ogg" the index is 7 and the length 15, so the result is
						// "/dog.ogg", which appends straight onto path.
						int restlength = totallength-startindex;
						string filename = SoundSelectorWidget.Filename.Substring(startindex, restlength);
						string path = orig_audio.Substring(0, orig_audio.LastIndexOf("/"));
												
						// Another file with the same name in path
						if (System.IO.File.Exists (path + filename)) {
							
							MessageDialog md = new MessageDialog (ChooseFile, DialogFlags.DestroyWithParent, MessageType.Warning, ButtonsType.YesNo,
							                                      Catalog.GetString ("The audio file is already in the Gallery. Do you want to overwrite it?"));
							// Run blocks until the user answers, and md is destroyed before the
							// branch, so answering No leaves the chooser open for another pick.
							ResponseType result = (ResponseType)md.Run ();
							md.Destroy ();	
							
							// Delete comes first because File.Copy without the overwrite flag
							// throws when the target exists.
							if (result == ResponseType.Yes) {		
								// Delete old file
								System.IO.File.Delete (path + filename);
								Console.WriteLine ("Copiant " + SoundSelectorWidget.Filename + " a " + path + filename);
								System.IO.File.Copy (SoundSelectorWidget.Filename, path + filename);
								
								// Drops the leading "/" so the shared selection holds only the
								// bare file name, the same form as the same-directory branch.
								AmicEditor.SelectedSoundFile = filename.Substring(1, filename.Length - 1);
								// Quit must precede Destroy so the nested loop started in Show
								// returns once the dialog is gone.
								Gtk.Application.Quit();
								ChooseFile.Destroy ();
							}
							
						}else{
							MessageDialog md = new MessageDialog (ChooseFile, DialogFlags.DestroyWithParent, MessageType.Question, ButtonsType.YesNo,
							                                      Catalog.GetString ("The audio file is not included in the Gallery. Do you want to import it there?"));
							ResponseType result = (ResponseType)md.Run ();
							md.Destroy ();	
							
							if (result == ResponseType.Yes) {		
								Console.WriteLine ("Copiant " + SoundSelectorWidget.Filename + " a " + path + filename);
								System.IO.File.Copy (SoundSelectorWidget.Filename, path + filename);
								
								AmicEditor.SelectedSoundFile = filename.Substring(1, filename.Length - 1);
								Gtk.Application.Quit();
								ChooseFile.Destroy ();
							}

						}
					}else{	
						// Else, the sound is in the same directory as the original
						int totallength = SoundSelectorWidget.Filename.Length;
						int startindex = SoundSelectorWidget.Filename.LastIndexOf("/");
						// The name runs from just past the last "/" to the end: "/g/cat.wav" gives
						// "cat.wav".
						AmicEditor.SelectedSoundFile = SoundSelectorWidget.Filename.Substring(startindex + 1, totallength - (startindex + 1) );
						Gtk.Application.Quit();
						ChooseFile.Destroy ();
					}
				}catch(Exception er){
					System.Console.WriteLine("LliureX-Amic Exception: " + er);
				}
					
			}else{
				MessageDialog md = new MessageDialog (ChooseFile, DialogFlags.DestroyWithParent, MessageType.Warning, ButtonsType.Close,
				                                      Catalog.GetString ("You need to select a valid audio file."));
				md.Run ();
				md.Destroy ();
			}

		}

        /// <summary>
        /// Handles the BtCancelClicked event, which closes the window.
        /// </summary>
        /// <param name='sender'>
        /// Sender.
        /// </param>
        /// <param name='e'>
        /// Event arguments.
        /// </param>
		void HandleBtCancelClicked (object sender, EventArgs e)
		{
			// Cancel leaves SelectedSoundFile untouched, so the caller keeps the previous sound.
			Application.Quit();
			ChooseFile.Destroy ();
		}

        /// <summary>
        /// Shows the SaveSoundWindow object created, with the GTK dialog and the filechooser.
        /// </summary>
		public void Show ()
		{
			// Blocks until one of the handlers quits the loop.
			ChooseFile.ShowAll ();
			Application.Run ();
		}

	}
}
