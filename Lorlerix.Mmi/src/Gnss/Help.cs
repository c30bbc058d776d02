using System.Reflection;
using Lorlerix.Mmi.BaseClasses;
using System.Resources;


namespace Lorlerix.Mmi.Gnss
{
	/// <summary>
	/// The GNSS Help Menu, this explains the GNSS menus.
	/// </summary>
	public class Help: HelpMenu
	{
        /// <summary>
        /// The constructor for this menu
        /// </summary>
        public Help(MmiMenu previousForm): base(previousForm)
        {
            // The resource base name is spelled "Lorlerix.MMI" here, while the GNSS menu uses
            // "Lorlerix.Mmi".
            Resource = new ResourceManager("Lorlerix.MMI.Gnss.Help.Strings", Assembly.GetExecutingAssembly());
            HelpMessage = LocaleGetString("Help");
        }
	}
}
