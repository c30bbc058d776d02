using System;
using System.Drawing;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// An abstract base class for all widgets.
    /// </summary>
    public abstract class BaseWidget : IDisposable
    {
        #region Private fields
        
        /// <summary>
        /// Set the first time Dispose(bool) runs, so that any later call does nothing more.
        /// </summary>
        private bool disposed;
        private Size widgetSize;
        private Point widgetLocation;

        #endregion


        #region Ctors and Dtor

        /// <summary>
        /// The finalizer passes false, which tells overrides that the call comes from the garbage
        /// collector rather than from an explicit Dispose.
        /// </summary>
        ~BaseWidget()
        {
            Dispose(false);
        }

        #endregion


        #region Public properties

        public Size Size
        {
            get
            {
                return widgetSize;
            }
            set
            {
                widgetSize = value;

                UpdateWidgetLayout();
            }
        }

        public int Height
        {
            get
            {
                return widgetSize.Height;
            }
            set
            {
                // Changes only the height inside the stored size, then runs the same layout hook
                // that the Size setter uses.
                widgetSize.Height = value;

                UpdateWidgetLayout();
            }
        }

        public int Width
        {
            get
            {
                return widgetSize.Width;
            }
            set
            {
                widgetSize.Width = value;

                UpdateWidgetLayout();
            }
        }

        public Point Location
        {
            get
            {
                return widgetLocation;
            }
            set
            {
                widgetLocation = value;

                UpdateWidgetLayout();
            }
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Passes true to show that disposal was asked for explicitly.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Stops the finalizer from running a second disposal once the object has been disposed
            // explicitly.
            GC.SuppressFinalize(this);
        }

        #endregion


        #region Protected methods

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed	= true;
            }
        }

        /// <summary>
        /// Empty here, and called after each change to Size, Width, Height or Location. By the time
        /// it runs, the new value is already stored, so an override reads the current layout.
        /// </summary>
        protected virtual void UpdateWidgetLayout()
        {
        }
        #endregion
    }
}
