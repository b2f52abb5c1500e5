using System;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoViewer
{
    public class ksView : Document
    {
        /// <summary>
        /// Gets or sets the draft to display.
        /// </summary>
        public Draft Draft
        {
            get { return DraftView.Draft; }
            set { SetDraft(value); }
        }

        /// <summary>
        /// Gets the draft view.
        /// </summary>
        public DraftView DraftView { get; private set; }
        /// <summary>
        /// Refreshed on every draft change; holds the parameterized blocks of the current draft.
        /// </summary>
        protected ParameterizedBlock[] _paramBlocks;
        private SizeDialog _sizeDialog;

        /// <summary>
        /// Initializes a new instance of the ksView class.
        /// </summary>
        public ksView(Viewer viewer) : base(viewer)
        {
            DoubleBuffered = true;
            BackColor = System.Drawing.Color.White;
            Dock = DockStyle.Fill;

            // create view
            DraftView = new DraftView(this);
            DraftView.Alignment = System.Drawing.ContentAlignment.MiddleCenter;
            DraftView.AreaInfoIsNecessary = false;
            // Rectangle and clipping region track the client area, then the drawing is refitted,
            // so resizing discards any wheel zoom.
            this.Resize += (sender, e) =>
            {
                // adjust draft view according to resized control
                DraftView.Rectangle = ClientRectangle;
                DraftView.Region = new System.Drawing.Region(ClientRectangle);
                Fit();
            };
            this.MouseWheel += (sender, e) =>
            {
                // Wheel input outside the drawing region is ignored.
                if (DraftView.Region.IsVisible(e.Location))
                {
                    // Each notch multiplies or divides the scale by 1.1 around the cursor; two
                    // notches in from 1.0 give 1.21.
                    DraftView.ScaleAtPoint(new System.Drawing.PointF(e.X, e.Y),
                        DraftView.Scale * (e.Delta > 0 ? 1.1f : 1f / 1.1f));

                    // If zooming out left the drawing smaller than it could be, snap back to the
                    // fitted size instead of shrinking further.
                    if (DraftView.CanBeLarger())
                    {
                        Fit();
                    }
                    else
                    {
                        Invalidate();
                    }
                }
            };
        }

        public Viewer GetViewer()
        {
            return (Viewer)Viewer;
        }

        /// <summary>
        /// Opens the draft from a file.
        /// </summary>
        public override void Open(string fileName)
        {
            Draft = new Draft(fileName);
        }

        /// <summary>
        /// Saves the draft to a bitmap file.
        /// </summary>
        public override void Save(string fileName)
        {
            // The bitmap reproduces the current view: window size, zoom and pan.
            Draft.SaveAsBitmap(fileName, ClientRectangle.Width, ClientRectangle.Height,
                DraftView.Scale, DraftView.Offset);
        }

        /// <summary>
        /// Prints preview of the draft at single page.
        /// </summary>
        public override void Preview()
        {
            Draft.PrintPreviewSinglePage();
        }

        /// <summary>
        /// Prints the draft at single page.
        /// </summary>
        public override void Print()
        {
            Draft.PrintSinglePage(Viewer.printDialog);
        }

        /// <summary>
        /// Prints preview of the draft at multiple pages.
        /// </summary>
        public void PreviewMultiPage()
        {
            // One dialog is kept and reused, so the last entered size is offered again.
            if (_sizeDialog == null)
            {
                _sizeDialog = new SizeDialog();
            }
            if (_sizeDialog.ShowDialog() == DialogResult.OK)
            {
                Draft.PrintPreviewMultiPage(_sizeDialog.Size);
            }
        }

        /// <summary>
        /// Prints the draft at multiple pages.
        /// </summary>
        public void PrintMultiPage()
        {
            if (_sizeDialog == null)
            {
                _sizeDialog = new SizeDialog();
            }
            if (_sizeDialog.ShowDialog() == DialogResult.OK)
            {
                Draft.PrintMultiPage(_sizeDialog.Size, Viewer.printDialog);
            }
        }

        /// <summary>
        /// Fits the view info according to the draft logic size.
        /// </summary>
        public override void Fit()
        {
            DraftView.Fit();
            Invalidate();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources. 
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // call base dispose method
            base.Dispose(disposing);

            // release contained and other managed resources if required
            if (disposing)
            {
                // Detaching before the view is disposed stops the draft from calling into a
                // disposed view.
                if ((Draft != null) && (Draft.Events != null))
                {
                    Draft.Events.Deactivate(DraftView);
                }

                // release disposable member (do not set to null, because it could be still used)
                DraftView.Dispose();
            }
        }

        /// <summary>
        /// Is called only when the draft is changed by Draft property.
        /// </summary>
        protected virtual void SetDraft(Draft draft)
        {
            // Reference comparison, so assigning the same draft again does nothing: no re-fit, no
            // second set of handlers and no second Activate.
            if ((object)DraftView.Draft != (object)draft)
            {
                // disconnect old draft?
                if ((Draft != null) && (Draft.Events != null))
                {
                    Draft.Events.Deactivate(DraftView);
                }

                DraftView.Draft = draft;
                DraftView.Fit();

                // enables print
                Viewer.printMenuItem.Enabled = true;

                // block parameters
                _paramBlocks = draft.GetParamBlocks();

                // connect draft?
                if (draft.Events != null)
                {
                    draft.Events.PostTimer += PostEvent;
                    draft.Events.PostMouseEnter += PostEvent;
                    draft.Events.PostMouseLeave += PostEvent;
                    draft.Events.PostKeyPress += PostEvent;
                    draft.Events.PostMouseClick += PostEvent;
                    draft.Events.PostMouseDblClick += PostEvent;

                    // Activated only after all handlers are attached, so no early event is missed.
                    draft.Events.Activate(DraftView);
                }

                Focus();
            }
        }

        /// <summary>
        /// Shared by all six draft events; the flag makes DraftView redraw its content on the next
        /// paint rather than only repainting.
        /// </summary>
        private void PostEvent(object sender, EventArgs e)
        {
            DraftView.NeedsRefresh = true;
            Invalidate();
        }
    }
}
