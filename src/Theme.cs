/*
 * A theme's name and description, as held in the list that Themes reads and writes.
 */
namespace AmicEditor {
	public class Theme {
		public Theme (string _name, string _desc) {
			this.name=_name;
			this.description=_desc;
		}

		#region public properties
		public string name
		{
			get;set;
		}
		
		public string description
		{
			get;set;
		}
		#endregion
	}
}
