using System;
using System.Drawing;
using System.Resources;
using System.Globalization;
using System.Windows.Forms;
namespace Lorlerix.Mmi.BaseClasses
{
  /// <summary>
  /// The base class for all Mmi menus. A menu must be a child of this class to work
  /// correctly.
  /// </summary>
  public abstract class MmiMenu : Form
  {
    #region Fields

    // Parent/base class fields
    protected const int ScreenWidth = 320;
    protected const int ScreenHeight = 240;

    // Static fields
    private static MmiMenu homeMenu;
    /// <summary>
    /// Holds the most recently created or shown menu; it is reassigned on construction, on ShowMenu
    /// and on CloseMenu.
    /// </summary>
    public static MmiMenu thisMenu;

    private MmiMenu previousMenu;

    private ResourceManager resource;

    #endregion

    #region Events

    public event System.EventHandler OnRestoreFocus;

    #endregion

    #region Properties

    public static MmiMenu HomeMenu
    {
      get { return homeMenu; }
      set { homeMenu = value; }
    }

    public MmiMenu PreviousMenu
    {
      get { return previousMenu; }
    }

    public ResourceManager Resource
    {
      get { return resource; }
      set { resource = value; }
    }

    #endregion

    #region Construction

    /// <summary>
    /// Creates a new instance of a menu.
    /// </summary>
    public MmiMenu()
    {
      InitializeMenu();
      thisMenu = this;
    }

    /// <summary>
    /// Creates a new instance of a menu, taking in a reference of its previous menu.
    /// </summary>
    /// <param name="previousMenu"></param>
    public MmiMenu( MmiMenu previousMenu )
    {
      InitializeMenu();

      this.previousMenu = previousMenu;
      thisMenu = this;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Shows this menu. It will disable the restore focus function of the specified menu.
    /// Sets up the RenderTarget and DrawSurface.
    /// </summary>
    /// <param name="previousMenu"></param>
    public void ShowMenu( MmiMenu previousMenu )
    {
      thisMenu = this;

      // Stops the menu underneath from pulling focus back while this menu is on screen.
      if (previousMenu != null)
      {
        previousMenu.EnableRestoreFocus ( false );
      }

      EnableRestoreFocus ( true );
      // The palette follows the current day or night setting, and blur is cleared, each time a
      // menu is shown.
      OffScreen.Instance.RedrawAll = true;

      if (Style.Instance.Day)
      {
        Style.Instance.Palette = Style.ColorPalette.Day;
      }
      else
      {
        Style.Instance.Palette = Style.ColorPalette.Night;
      }
      Style.Instance.Blur = false;

      base.Show();
    }

    public virtual void CloseMenu()
    {
      // Return to previous menu, or home menu when there is no previous menu
      thisMenu = (previousMenu != null) ? previousMenu : homeMenu;

      // Disable restoring focus to this close window and dispose it
      this.LostFocus -= new System.EventHandler(this.MenuLostFocus);
      // Unsubscribing with a new delegate works because delegate removal matches on target and
      // method.
      this.OnRestoreFocus -= new System.EventHandler(this.MenuRestoreFocus);

      // Kill this form
      this.Dispose();
    }

    public string LocaleGetString(string name)
    {
      if (resource != null)
        return resource.GetString(name, System.Globalization.CultureInfo.CurrentCulture);
      else
        return string.Empty;
    }

    public void EnableRestoreFocus( bool enable )
    {
      if ( enable )
      {
        // Calling this twice with true subscribes the handlers twice, so enable and disable calls
        // should be paired.
        this.LostFocus += new System.EventHandler( this.MenuLostFocus );
        this.OnRestoreFocus += new System.EventHandler( this.MenuRestoreFocus );
      }
      else
      {
        this.LostFocus -= new System.EventHandler( this.MenuLostFocus );
        this.OnRestoreFocus -= new System.EventHandler( this.MenuRestoreFocus );
      }
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Initializes this Menu.  This includes preparing everything so that the menu will
    /// draw when Show is called.
    /// </summary>
    protected void InitializeMenu()
    {
      SuspendLayout();

      this.ClientSize = new Size(ScreenWidth, ScreenHeight);
      this.ControlBox = false;
      this.FormBorderStyle = FormBorderStyle.None;
      // Every menu covers the screen from its top left corner, as on the unit; screens such as
      // the station page place their controls from the menu's Location.
      this.StartPosition = FormStartPosition.Manual;
      // KeyPreview lets the form see key presses before its child controls.
      this.KeyPreview = true;
      this.Name = "Menu";
      this.Text = "Menu";

      this.BackColor = Color.Black;

      ResumeLayout( false );
    }
    #endregion

    #region Private Methods
    private void MenuLostFocus(object sender, System.EventArgs e)
    {
      if (this.Visible)
      {
        // Raises OnRestoreFocus only while visible; this handler is attached only together with a
        // handler on OnRestoreFocus, so the event is never empty here.
        this.OnRestoreFocus(sender, e);
      }
    }

    private void MenuRestoreFocus(object sender, System.EventArgs e)
    {
      if (this.Visible)
      {
        // Re-activates the form so it keeps input focus whenever something else takes it.
        this.Activate();
      }
    }
    #endregion
  }
}
