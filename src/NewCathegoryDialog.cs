/*
 * Asks for the name, colours and font of a new category in a Glade dialog and hands them back
 * through static fields on AmicEditor. Show runs a nested main loop that blocks until OK or Cancel
 * calls Application.Quit. After that the caller can read CreateNewCat to know whether values were
 * given.
 */
using System;
using Gtk;
using Gdk;
using Glade;
using Mono.Unix;

namespace AmicEditor {
	public class NewCathegoryDialog : Gtk.Dialog
	{	
		#pragma warning disable 169
		#region Designer control widgets
		[Widget] private Gtk.Dialog NewCathegory;
		[Widget] private Gtk.Entry CatName;
		[Widget] private Gtk.ColorButton CatColor;
		[Widget] private Gtk.Button BtCancel;
		[Widget] private Gtk.Button BtOk;
		[Widget] private Gtk.FontButton CatFont;
		[Widget] private Gtk.ColorButton CatFontColor;
		#endregion		
		#pragma warning restore 169

		public NewCathegoryDialog (Gallery Gal) {

			Application.Init ();
			MyGallery=Gal;

			// Autoconnect fills the [Widget] fields by matching their names to widgets in the
			// Glade file.
			Glade.XML gxml = new Glade.XML (null, "NewCathegoryDialog.glade", "NewCathegory", null);
			gxml.Autoconnect (this);
			
			BtCancel.Clicked += new EventHandler (HandleBtCancelClicked);
			BtOk.Clicked += new EventHandler (HandleBtOkClicked);

		}	
		
		private Gallery MyGallery {
            		get;set;
		}

		/// <summary>
		/// An empty name, or one already in the gallery by exact, case-sensitive match, shows an
		/// error and keeps the dialog open.
		/// </summary>
		private void HandleBtOkClicked (object sender, EventArgs e)
		{
			if ( CatName.Text == string.Empty ) {
				MessageDialog emptyname = new MessageDialog (NewCathegory, 
    				   DialogFlags.DestroyWithParent,
				   MessageType.Error, 
		      		   ButtonsType.Ok,
				   Catalog.GetString("The Cathegory should have any name. Please, write it before saving."));
				emptyname.Run ();
				emptyname.Destroy();
			} else
			if ( MyGallery.Exists(CatName.Text) ) {
				MessageDialog existingname = new MessageDialog (NewCathegory, 
    				   DialogFlags.DestroyWithParent,
				   MessageType.Error, 
		      		   ButtonsType.Ok,
				   Catalog.GetString("This Cathegory already exists. Please, select another name."));
				existingname.Run ();
				existingname.Destroy();
			} else {
				AmicEditor.CreateNewCat=true;
				AmicEditor.CreatedCathegoryColor=CatColor.Color;
				AmicEditor.CreatedCathegoryName=CatName.Text;
				AmicEditor.CreatedCathegoryFont=CatFont.FontName;
				AmicEditor.CreatedCathegoryFontColor=CatFontColor.Color;

				// Ends the loop Show started, then closes the window.
				Application.Quit();
				NewCathegory.Destroy();			
			}
		}

		private void HandleBtCancelClicked (object sender, EventArgs e)
		{
			
			AmicEditor.CreateNewCat=false;
			Application.Quit();
			NewCathegory.Destroy();

		}
		
		public void Show () {
			NewCathegory.ShowAll ();
			Application.Run ();
		}
	}
}
