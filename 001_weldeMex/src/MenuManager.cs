/*
 * Builds the main form's tray context menu from the configurator's module lists, and rebuilds it
 * after every configuration pass. Items for automatic modules carry an existing form in Tag. Other
 * items carry the module's configuration bytes, which are later matched by reference against the
 * configurator's list to find or create the form slot for that module. Exit first checks the
 * project control forms for unsaved changes, then asks for confirmation before freeing the main
 * form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using weldeMex.ProjectControl;

namespace weldeMex
{
    /// <summary>
    /// Менеджер управляет частью интерфейса weldeMexForm, 
    /// </summary>
    class MenuManager
    {
        weldeMexForm _form;
		/// <summary>
		/// Last project control form opened from the menu; each click replaces it with a new
		/// instance.
		/// </summary>
		public ModulesConfigForm _modulesForm;

        public MenuManager(weldeMexForm form)
        {
            _form = form;

            _menu.ImageList = Images.ImageList;

            // Menu contents depend on the configuration, so they are recreated each time
            // configuration finishes; nothing is built before the first PostConfigure.
            configurator.PostConfigure += (sender, e) => createMenuItems();
        }

        void addProjectControl()
        {
            ToolStripMenuItem item = new ToolStripMenuItem("Управление проектом");
            _menu.Items.Add(item);
            item.Click += (sender, e) =>
            {
                try
                {
                    _modulesForm = new ModulesConfigForm();
                    _modulesForm.Show();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
        }

        /// <summary>
        /// The numbers passed to createItem are image indices that select module kinds, and items
        /// appear in the order of these calls.
        /// </summary>
        void createMenuItems()
        {
            _menu.Items.Clear();
            addProjectControl();
            // Holds the item count at the last separator, so a separator is added only when a
            // group added items. It starts at 0 while the project control item is already in the
            // menu, so the first check always adds one.
            int counter = 0;

			createItem(26);

            createItem(18); // MnemoEditor
            if (counter != _menu.Items.Count)
            {
                _menu.Items.Add("-");
                counter = _menu.Items.Count;
            }

            createItem(25);
            createItem(12);
            createItem(10);
            createItem(11);
            createItem(13);
            if (counter != _menu.Items.Count)
            {
                _menu.Items.Add("-");
                counter = _menu.Items.Count;
            }

            createItem(21);
            createItem(19);
            createItem(20);
            createItem(27);
            createItem(28);

            if (counter != _menu.Items.Count)
            {
                _menu.Items.Add("-");
                counter = _menu.Items.Count;
            }

            // О программе
            ToolStripMenuItem item = createMenuItem("О программе", -1, null);
            item.Click += (sender, e) =>
            {
                _form.ShowWindow();
            };
            // This separator is always added, so two separators can end up with only the About
            // item between them.
            _menu.Items.Add("-");

            // Выход
            item = createMenuItem("Выход", 22, null);
            item.Click += (sender, e) =>
            {
				// Any project control form with unsaved changes blocks exit: it is shown with a
				// warning and the handler returns without asking.
				foreach( ModulesConfigForm mcf in configurator._projectControls)
					if (mcf != null && mcf.isChanged())
					{
                        mcf.Show();
						MessageBox.Show("Чтобы выйти, закройте сначала форму конфигурации проекта.", 
							"Имеются несохраненные изменения", 
							MessageBoxButtons.OK, 
							MessageBoxIcon.Warning);
						return;
					}
                if (MessageBox.Show("Действительно завершить работу?",
                    "Необходимо подтверждение",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    weldeMexForm.Instance.addLogLine("Пользователь закрывает приложение.");
                    _form.Free();
                }
            };
        }

        void createItem( int imageIndex)
        {
            // Automatic modules already have forms, so their items point to the form itself; the
            // others point to their configuration bytes and create the form on demand.
            if (configurator.isAutomaticModule( imageIndex))
            {
                foreach( Form frm in configurator.getForms( imageIndex))
                {
                    ToolStripMenuItem item = createMenuItem(frm.Text, imageIndex, frm);
                    item.Click += itemClick;
                }
            }
            else
            {
                foreach (byte[] bytes in configurator.getConfigs(imageIndex))
                {
                    ToolStripMenuItem item = createMenuItem(getModuleName( bytes), imageIndex, bytes);
                    // Editor items (index 18) create a fresh form on every click instead of
                    // reusing one.
                    if( imageIndex == 18) //Если мнемосхема, то не запускать аватоматически (!!!). Способ не очень.
                        item.Click += mnemoEditorClick;
                    else
                        item.Click += itemClick2;
                }
            }
        }

        private string getModuleName(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            using (BinaryReader reader = new BinaryReader(ms))
            {
                // The blob starts with a string and an Int32 that are skipped; the next string is
                // the name shown in the menu.
                reader.ReadString();
                reader.ReadInt32();
                return reader.ReadString();
            }
        }

        ToolStripMenuItem createMenuItem(string text, int imageIndex, object obj)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            _menu.Items.Add(item);
            item.ImageIndex = imageIndex;
            item.Tag = obj;
            return item;
        }

        void itemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            Form form = (Form)item.Tag;
            // OnFirstShow is called on every click before the form is shown, not only the first
            // time.
            IOnFirstShow onFirstShow = form as IOnFirstShow;
            if( onFirstShow != null)
                onFirstShow.OnFirstShow();
            form.Show();
            form.BringToFront();
        }

        void itemClick2(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            List<Form> list = configurator.getForms( item.ImageIndex);
            // Position of this item's configuration in the configurator's list, which also indexes
            // the form list for the same image index.
            int index = getIndex(item.Tag, item.ImageIndex);
            // Any exception while showing, such as a null slot or a disposed form, falls back to
            // creating a new form in that slot.
            try
            {
                show(list[index]);
            }
            catch
            {
                createForm(list, index, item);
            }
        }


        void mnemoEditorClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            List<Form> list = configurator.getForms(item.ImageIndex);
            int index = getIndex(item.Tag, item.ImageIndex);
            createForm(list, index, item);
        }
        
        void createForm(List<Form> list, int index, ToolStripMenuItem item)
        {
            byte[] bytes = (byte[])item.Tag;
            Form form = configurator.createForm( bytes, item.ImageIndex);
            // The new form is stored in the slot so later clicks reuse it. A null result is stored
            // too, and the next click then tries to create the form again.
            list[index] = form;
            if (form != null) 
                form.Show();
        }

        void show(Form form)
        {
            // Restores a minimized form so that BringToFront makes it visible.
            if (form.WindowState == FormWindowState.Minimized)
                form.WindowState = FormWindowState.Normal;
            form.Show();
            form.BringToFront();
        }

        int getIndex(object obj, int imageIndex)
        {
            // List.IndexOf on byte arrays compares references, so Tag must be the same array
            // instance the configurator returns; an equal copy gives -1.
            return configurator.getConfigs(imageIndex).IndexOf((byte[])obj);
        }

        /// <summary>
        /// Tray menu owned by the main form; every item is added to it directly.
        /// </summary>
        ContextMenuStrip _menu { get { return _form.trayMenu; } }

        Configurator configurator { get { return Configurator.Instance; } }
    }
}
