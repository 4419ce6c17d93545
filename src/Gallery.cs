/*
 * Keeps the list of categories found in one gallery directory and mirrors renames and removals on
 * their XML files. The constructor loads each "*.xml" file there that passes xsd/cathegory.xsd. It
 * takes the category name from the root's first child and lets Cathegory.Add read the pictograms.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Collections.Generic;

using Gtk;

namespace AmicEditor {
	public class Gallery {
		private string dir_gallery;
		List<Cathegory> cathegories;

		/// <summary>
		/// Leaves both the directory and the category list null.
		/// </summary>
		public Gallery (){}

		public Gallery (string _dir_gallery) {
			dir_gallery=_dir_gallery;
			cathegories = new List <Cathegory>();
			Console.WriteLine("dir_gallery val: "+_dir_gallery);			
			// This call is outside the try, so a missing directory throws out of the constructor.
			string [] xml_files = Directory.GetFiles(_dir_gallery,"*.xml");			
			// Files that fail the schema are skipped, but one exception ends the whole loop, so no
			// file after it is loaded.
			try {
					
			for (int i=0;i<xml_files.Length;i++) {
				Cathegory cat = new Cathegory();
				Console.WriteLine("categoria a carregar val: "+_dir_gallery+"/xsd/cathegory.xsd");
				if (XmlUtils.ValidaXSD(xml_files[i],_dir_gallery+"/xsd/cathegory.xsd")) {
					XmlDocument doc = new XmlDocument();
					doc.Load(xml_files[i]);
					XmlElement root = doc.DocumentElement;			
					// In the layout Cathegory.Save writes, the first child of the root is
					// cathegoryname.
					cat.Add(root.FirstChild.InnerText,xml_files[i],_dir_gallery);
					cathegories.Add(cat);
				}
			}

			} catch (Exception e) {
				Console.WriteLine(e);
			}
		}

		public void Add(Cathegory cat) {
			cathegories.Add(cat);
		}
		
		public void Remove(string CatName) {
			Cathegory RemovedCat = null;

			foreach (Cathegory Cat in cathegories) {
				if (Cat.cathegoryname==CatName) { RemovedCat=Cat; }
			}
			// When no name matches, Remove(null) finds nothing and the list is unchanged, but the
			// file is still deleted if present.
			cathegories.Remove(RemovedCat);

			if (System.IO.File.Exists(dir_gallery+"/"+CatName+".xml")) {
				System.IO.File.Delete(dir_gallery+"/"+CatName+".xml");		
			}
		}
		
		public List <Cathegory> getCathegories() {
			return cathegories;
		}
		
		public Cathegory GetPictogramsFrom(string actualSelectedItem) {
			foreach (Cathegory c in cathegories) {
				if (c.cathegoryname==actualSelectedItem) { return c; }
			}
			return null;
		}
		
		public bool Exists(string catname) {
			foreach (Cathegory c in cathegories) {
				if (c.cathegoryname==catname) { return true; }
			}
			return false;
		}

		/// <summary>
		/// Returns false for an unchanged name, or for a name already taken after showing a modal
		/// error. Otherwise the file is rewritten under the new name and the old one is deleted.
		/// In-memory names change only when the old file exists, yet true is returned either way.
		/// </summary>
		public bool Rename(string OldName, string NewName) {
			if (OldName!=NewName) {

				if (this.Exists(NewName)) {
					MessageDialog errorRename = new MessageDialog (null, DialogFlags.DestroyWithParent,
					                                      MessageType.Error, 
					                                      ButtonsType.Close, Mono.Unix.Catalog.GetString("This Cathegoty name already exists."));
					errorRename.Run ();
					errorRename.Destroy();
					return false;
				}
				
				
				Console.WriteLine("Category "+OldName+" renamed to "+NewName);

				if (System.IO.File.Exists(dir_gallery+"/"+OldName+".xml")) {
			Console.WriteLine(dir_gallery+"/"+OldName+".xml");
			XmlDocument cat = new XmlDocument();
			// No external resources are resolved while loading.
			cat.XmlResolver=null;
			cat.Load(dir_gallery+"/"+OldName+".xml");
			XPathNavigator nav = cat.CreateNavigator();
			XPathNodeIterator xn_categoryname = nav.Select("cathegory/cathegoryname");
			xn_categoryname.MoveNext();
			XmlNode category = ((IHasXmlNode)xn_categoryname.Current).GetNode();
			category.InnerText=NewName;
			Console.WriteLine("CatName: "+xn_categoryname.Current.Value);
			cat.Save(dir_gallery+"/"+NewName+".xml");	

			System.IO.File.Delete(dir_gallery+"/"+OldName+".xml");

				foreach (Cathegory c in cathegories) {
					if (c.cathegoryname==OldName) { c.cathegoryname=NewName; }
				}
				}

				return true;
			}		
			return false;
		}
	}
}
