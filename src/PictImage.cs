/*
 * One image of a pictogram: theme name, source file and loaded pixbuf.
 */
namespace AmicEditor {
	public class PictImage {

		public PictImage() {}

		public string theme
		{
			get;set;
		}

		public string source
		{
			get;set;
		}
	
		public Gdk.Pixbuf image
		{
			get;set;
		}	
	}
}
