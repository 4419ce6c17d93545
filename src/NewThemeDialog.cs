using System;
using Gtk;
using Glade;
using Mono.Unix;

namespace AmicEditor
{
	/// <summary>
	/// New theme dialog, a custom gtk dialog to insert a new theme into LliureX-Amic
	/// </summary>
	public class NewThemeDialog : Gtk.Dialog
	{
		
		[Widget] Gtk.Dialog NewTheme;
		[Widget] Gtk.Entry ThemeName;
		[Widget] Gtk.TextView Desc;
		[Widget] Gtk.Button BtCancel;
		[Widget] Gtk.Button BtOk;
		
		Themes MyThemes;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewThemeDialog"/> class, with a custom gtk dialog
        /// </summary>
        /// <param name='llistaTemes'>
        /// Llista temes, the actual theme list.
        /// </param>
	    public NewThemeDialog (Themes llistaTemes)
		{
	    	// Init runs before Autoconnect, and Show blocks in Application.Run until OK or Cancel
	    	// quits.
	    	Application.Init ();
			MyThemes = llistaTemes;
			Glade.XML gxml = new Glade.XML (null, "NewThemeDialog.glade", "NewTheme", null);

			
			gxml.Autoconnect (this);

			// Signals
			BtCancel.Clicked += HandleBtCancelClicked;
			BtOk.Clicked += HandleBtOkClicked;
		}

        /// <summary>
        /// Handles the BtOkClicked event, which adds a new theme to LliureX-Amic.
        /// </summary>
        /// <param name='sender'>
        /// Sender.
        /// </param>
        /// <param name='e'>
        /// Event arguments.
        /// </param>
		void HandleBtOkClicked (object sender, EventArgs e)
		{
			// A name of only spaces passes this check, since only the exact empty string is
			// rejected.
			if (ThemeName.Text == String.Empty){
				MessageDialog md = new MessageDialog (NewTheme, DialogFlags.DestroyWithParent, MessageType.Error, ButtonsType.Ok,
				                                      Catalog.GetString ("The Theme should have any name. Please, write it before saving."));
				// Each rejection only closes the message box, so the dialog stays open and the
				// user can correct the name.
				md.Run ();
				md.Destroy ();
			}else if (MyThemes.Exists(ThemeName.Text)){
				MessageDialog md = new MessageDialog (NewTheme, DialogFlags.DestroyWithParent, MessageType.Error, ButtonsType.Ok,
				                                      Catalog.GetString ("The Theme name already exists. Please, select another name."));
				md.Run ();
				md.Destroy ();
			}else{
				// The flag tells the caller the three shared fields hold a new theme; Cancel never
				// sets it, so it has to be read only after Show returns.
				AmicEditor.CreateNewTheme = true;
				AmicEditor.CreatedThemeName = ThemeName.Text;
				// The description may be empty; only the name is required.
				AmicEditor.CreatedThemeDesc = Desc.Buffer.Text;

				Gtk.Application.Quit();
				NewTheme.Destroy ();
			}
		}

        /// <summary>
        /// Handles the BtCancelClicked event, which closes the window without creating a theme.
        /// </summary>
        /// <param name='sender'>
        /// Sender.
        /// </param>
        /// <param name='e'>
        /// Event arguments.
        /// </param>
		void HandleBtCancelClicked (object sender, EventArgs e)
		{
			Gtk.Application.Quit();
			NewTheme.Destroy ();
		}

        /// <summary>
        /// Simply shows the gtk dialog.
        /// </summary>
		public void Show ()
		{
			NewTheme.ShowAll ();
			Gtk.Application.Run ();
		}
	}

}
