/*
 * Panel hosting one document in a multi-document viewer; the file, print and fit operations do
 * nothing here until a subclass overrides them.
 */
using System.Windows.Forms;

namespace weldeMex.drasaVoViewer
	{
	public class Document : Panel
		{
		public Document (MultiDocViewer viewer)
			{
			Viewer = viewer;
			MouseDown += (sender, e) => ((Control)sender).Focus();
			}

		public string Name { get; set; }

		protected MultiDocViewer Viewer { get; set; }

		public virtual void Open (string fileName)
			{}
		public virtual void Save (string fileName)
			{}
		public virtual void Preview ()
			{}
		public virtual void Print ()
			{}
		public virtual void Fit ()
			{}
		}
	}
