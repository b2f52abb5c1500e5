/*
 * Builds one shared ImageList the first time it is accessed and returns that same instance
 * afterwards, so every tree that uses it shares one icon set.
 */
using System.Windows.Forms;

namespace weldeMex
{
	public class Images
	{
		private static ImageList _images;

		public static ImageList ImageList
		{
			get
			{
				if (_images == null)
				{
					_images = new ImageList();
					// Array order sets the indices other code passes as image indices: for example
					// 6 is folder, 8 is box and 12 is database. Inserting or reordering entries
					// shifts them, and folder appears twice, at 6 and 16.
					_images.Images.AddRange(new System.Drawing.Image[]
					{
						Properties.Resources.blue,
						Properties.Resources.green,
						Properties.Resources.black,
						Properties.Resources.yellow,
						Properties.Resources.red,
						Properties.Resources.calc,
						Properties.Resources.folder,
						Properties.Resources.OpcServer,
						Properties.Resources.box,
						Properties.Resources.computer,
						Properties.Resources.translator,
						Properties.Resources.retranslator,
						Properties.Resources.database,
						Properties.Resources.compress,
						Properties.Resources.email_write,
						Properties.Resources.right,
						Properties.Resources.folder,
						Properties.Resources.control_fastforward,
						Properties.Resources.ocv_edit,
						Properties.Resources.ocv,
						Properties.Resources.chart_line,
						Properties.Resources.email_open,
						Properties.Resources.exit,
						Properties.Resources.user,
						Properties.Resources.picture_empty,
						Properties.Resources.database_gear,
						Properties.Resources.key,
						Properties.Resources.bullet_error,
						Properties.Resources.comment_edit,
						Properties.Resources.pensil
					});
				}
				return _images;
			}
		}
	}
}
